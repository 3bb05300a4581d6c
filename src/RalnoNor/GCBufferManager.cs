namespace RalnoNor
{
	/// <summary>
	/// Take allocates a new zeroed array each time, and Return keeps nothing, leaving reclamation
	/// to the garbage collector.
	/// </summary>
	public class GCBufferManager : IBufferManager
	{
		//!< 생성자
		public GCBufferManager()
		{
		}


		//!< 버퍼 할당함수
		public byte[] Take(int size)
		{
			return new byte[size];
		}


		//!< 버퍼 할당 해제 함수
		public void Return(byte[] buffer)
		{
			buffer = null;
		}
	}
}
