/*
 * Pins the packet helpers' behaviour: the CRC of a fixed check string and an XOR cipher that
 * changes only some bytes and restores them on decrypt.
 */
using System.Text;
using RalnoNor;
using Xunit;

namespace Game.Tests
{
	public class TcpPacketTests
	{
		[Fact]
		public void CrcOfTheCheckStringIsTheNonReflectedCrc32WithZeroStart()
		{
			byte[] data = Encoding.ASCII.GetBytes("123456789");
			uint crc = 0;
			// GetCRC reports success as a bool and writes the checksum through the ref, which
			// starts at 0 as the seed.
			Assert.True(CRCChecker.INSTANCE.GetCRC(data, data.Length, ref crc));
			Assert.Equal(0x89A1897Fu, crc);
		}

		[Fact]
		public void XorCryptLeavesTheTailAndRoundTrips()
		{
			byte[] plain = Encoding.ASCII.GetBytes("ABCDEFGHIJ");
			byte[] data = (byte[])plain.Clone();
			var cryptor = new XORCryptor();
			cryptor.Encrypt(ref data, data.Length);
			Assert.NotEqual(plain[0], data[0]);
			// Bytes 1 and 8 stay the same after encryption, so only some positions are changed.
			Assert.Equal(plain[1], data[1]);
			Assert.Equal(plain[8], data[8]);
			cryptor.Decrypt(ref data, data.Length);
			Assert.Equal(plain, data);
		}
	}
}
