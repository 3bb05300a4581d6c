/*
 * Take asks for a byte array of a given size, and Return hands a byte array back.
 */
namespace RalnoNor
{
	public interface IBufferManager
	{
		byte[] Take(int size);

		void Return(byte[] buffer);
	}
}
