namespace RalnoNor
{
	/// <summary>
	/// Shares one FastCRC whose lookup table is built in the constructor, before any GetCRC call.
	/// </summary>
	public class CRCChecker
	{
		private FastCRC m_crc;

		public CRCChecker()
		{
			if (null == m_crc)
			{
				m_crc = new FastCRC();
				m_crc.Init();
			}
		}


		public static CRCChecker INSTANCE = new CRCChecker();


		/// <summary>
		/// crc를 체계산 하기.
		/// </summary>
		/// <param name="buffer">crc를 계산할 버퍼</param>
		/// <param name="length">crc를 계산할 버퍼 길이</param>
		/// <param name="CRC">계산된 crc</param>
		/// <returns>true/false</returns>
		public bool GetCRC(byte[] buffer, int length, ref uint CRC)
		{
			// Always returns true; the checksum comes back through the ref parameter.
			return m_crc.GetCRC(buffer, length, ref CRC);
		}
	}
} // namespace RalnoNor
