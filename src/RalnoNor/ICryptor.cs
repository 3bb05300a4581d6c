/*
 * Encrypt and Decrypt take the array by ref, so either may replace it, and both return a bool.
 */
namespace RalnoNor
{
	public interface ICryptor
	{
		bool Encrypt(ref byte[] data, int length);
		bool Decrypt(ref byte[] data, int lentgth);
	}
}
