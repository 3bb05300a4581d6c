namespace RalnoNor
{
	//!< 패킷 encrypt, decrypt 솔루션
	public class Encryptor
	{
		private ICryptor m_cryptor;	//!< 암복호화 인터페이스

		public Encryptor()
		{
			if (null == m_cryptor)
			{
				// All encryption goes through XORCryptor; replacing this ICryptor changes the
				// scheme for every caller of INSTANCE.
				m_cryptor = new XORCryptor();
			}
		}


		public static Encryptor INSTANCE = new Encryptor();


		//!< encryptor 클래스의 인스턴스를 이용해서 encrypt 함수 실행
		public bool Encrypt(ref byte[] data, int length)
		{
			return m_cryptor.Encrypt(ref data, length);
		}

		
		//!< decryptor 클래스의 인스턴스를 이용해서 decrypt를 수행한다.
		public bool Decrypt(ref byte[] data, int length)
		{
			return m_cryptor.Decrypt(ref data, length);
		}
	}
} // namespace RalnoNor
