namespace RalnoNor
{
	/// <summary>
	/// note!! java 클라 참조, ICryptor를 상속한다.
	/// </summary>
	public class XORCryptor : ICryptor
	{
		/// <summary>
		/// The cast to byte keeps only the key's low 8 bits in each XOR.
		/// </summary>
		private static uint ENCRYPTION_KEY = 2948064217;

		//!< 생성자
		public XORCryptor()
		{
		}


		/// <summary>
		/// 인수로 받은 data를 암호화 한다.(Byte)
		/// </summary>
		/// <param name="data">암호화할 데이터</param>
		/// <param name="length">암호화할 데이터 길이</param>
		/// <returns></returns>
		public bool Encrypt(ref byte[] data, int length)
		{
			//!< 4바이트마다 첫 바이트를 섞어준다.
			uint calcLength = (uint)length % 4;
			// Only the first byte of each whole 4-byte group changes, and the trailing length % 4
			// bytes stay as they are. For length 10, bytes 0 and 4 change.
			length -= (int)calcLength;

			for (uint index = 0; index < length; index += 4)
			{
				data[index] = (byte)(data[index] ^ ENCRYPTION_KEY);
			}

			return true;
		}


		/// <summary>
		/// 인수로 받은 data를 복호화 한다.(Byte 단위)
		/// </summary>
		/// <param name="data">복호화할 데이터</param>
		/// <param name="length">복호화할 데이터 길이</param>
		/// <returns></returns>
		public bool Decrypt(ref byte[] data, int length)
		{
			//!< 4바이트마다 첫 바이트를 섞어준다.
			uint calcLength = (uint)length % 4;
			length -= (int)calcLength;

			// Identical to Encrypt, since applying the same XOR twice restores the data.
			for (uint index = 0; index < length; index += 4)
			{
				data[index] = (byte)(data[index] ^ ENCRYPTION_KEY);
			}

			return true;
		}
	}
}
