using System;

namespace RalnoNor
{
	class FastCRC
	{
		/// <summary>
		/// This is the non-reflected CRC-32 polynomial, and bits are processed most significant
		/// first.
		/// </summary>
		public readonly System.UInt32 POLYNOMIAL = 0x4c11db7;
		public readonly System.UInt32 MASK = 0x80000000;

		public FastCRC()
		{

		}

		//!< CRC_32_Table을 이용해 crc를 계산한다.
		public static uint[] crc_table = new uint[256];

		/// <summary>
		/// CRC 테이블을 초기화 한다.
		/// </summary>
		/// <returns>true/false</returns>
		public bool Init()
		{
			this.generate();
			return true;
		}


		/// <summary>
		/// Fills the shared static table. Entry 1 ends as POLYNOMIAL itself, because its single set
		/// bit reaches MASK on the eighth shift.
		/// </summary>
		public void generate()
		{
			
			for (int i=0;i<256;i++)
			{
				int j;
				uint c = (uint)(i << 24);
				for (j = 0; j < 8; j ++)
				{
					if ((c & MASK) == 0)
					{
						c = (uint)(c << 1);
					}
					else
					{
						c = (uint)((c << 1) ^ POLYNOMIAL);
					}
				}
				crc_table[i] = c;
			}
		}

		/// <summary>
		/// crc를 CRC_32_Table 을 이용해 계산한다.
		/// </summary>
		/// <param name="buffer">crc를 계산할 버퍼</param>
		/// <param name="length">crc를 계산할 버퍼 길이</param>
		/// <param name="crc">buff로 계산된 crc 값</param>
		/// <returns>true/false</returns>
		public bool GetCRC(byte[] buffer, int length, ref uint crc)
		{
			// Starts from 0 with no final inversion, so a length of 0 gives 0. length must not
			// exceed buffer.Length.
			int index = 0;
			int posOfData = 0;
			uint _crc = 0;
			for (int j = 0; j < length; j ++)
			{
				index = (((int)(_crc >> 24)) ^ (buffer[posOfData++])) & 0xff;
				_crc = (_crc << 8) ^ crc_table[index];
			}
			crc = _crc;
			return true;
		}
	}

}
