using System;


namespace RalnoNor
{
	//!< note!! java 클라 참조:
	//!< 패킷 압축/압축해제 수행 클래스
	public class CompressManager
	{
		//!< 버퍼매니저
		private IBufferManager m_bufferManager;


		//!< 생성자
		public CompressManager()
		{
			// GCBufferManager hands out a fresh array on every Take and never reuses one.
			m_bufferManager = new GCBufferManager();	//!< 내가 짠 IBufferManger 클래스 인스턴스
		}


		//!< singleton
		public static CompressManager INSTANCE = new CompressManager();


		//!< 버퍼매니저 리드온리 프로퍼티
		public IBufferManager BufferManager
		{
			get { return m_bufferManager; }
		}


		//!< 버퍼매니저를 통해 버퍼 할당
		private byte[] Allocate()
		{
			return BufferManager.Take(4096);
		}


		//!< 버퍼 매니저를 통해 size만큼 버퍼를 할당해주는 함수
		private byte[] Allocate(int size)
		{
			return BufferManager.Take(size);
		}


		//!< 버퍼 매니저를 통해 버퍼 할당 해제
		private void Deallocate(byte[] buffer, int size = 0)
		{
			// A size of 0 clears the whole buffer; otherwise only the first size bytes are cleared
			// before the buffer is returned.
			if (0 == size)
			{
				Array.Clear(buffer, 0, buffer.Length);
			}
			else
			{
				Array.Clear(buffer, 0, size);
			}

			BufferManager.Return(buffer);
		}


		//!< buffer를 압축한다.
		public void Compress(byte[] srcBuf, out byte[] destBuf)
		{
			// Output starts at twice the input size and doubles while the coder returns 0. For
			// example, a 100-byte input tries 200, then 400, then 800.
			int defaultsize = srcBuf.Length * 2;
			byte[] recvBuf = Allocate(srcBuf.Length * 2);
			
			int length = CLZF2.lzf_compress(srcBuf, ref recvBuf);

			while (0 == length)
			{
				Deallocate(recvBuf);

				defaultsize *= 2;
				recvBuf = Allocate(defaultsize);

				length = CLZF2.lzf_compress(srcBuf, ref recvBuf);
			}

			// destBuf gets only the bytes produced, not the oversized work buffer.
			destBuf = new byte[length];
			Buffer.BlockCopy(recvBuf, 0, destBuf, 0, length);

			Deallocate(recvBuf);
		}
		
		
		//!< buffer를 압축 해제한다.
		public void Decompress(byte[] srcBuf, out byte[] destBuf)
		{
			// Grows the work buffer the same way Compress does.
			int defaultsize = srcBuf.Length * 2;
			byte[] recvBuf = Allocate(defaultsize);
			
			int length = CLZF2.lzf_decompress(srcBuf, ref recvBuf);

			while (0 == length)
			{
				Deallocate(recvBuf);

				defaultsize *= 2;
				recvBuf = Allocate(defaultsize);

				length = CLZF2.lzf_decompress(srcBuf, ref recvBuf);
			}

			destBuf = new byte[length];
			Buffer.BlockCopy(recvBuf, 0, destBuf, 0, length);
		}
	}
} // namespace RalnoNor
