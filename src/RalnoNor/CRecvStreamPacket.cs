using System;
using System.Collections.Generic;
using System.Text;
using System.IO;


namespace RalnoNor
{
	/// <summary>
	/// CRecvStreamPacket 클래스 
	/// </summary>
	public sealed class CRecvStreamPacket
	{
		public byte[] mStreamBody;						//!< 스트림 바디
		public Stream mStreamBuffer;					//!< 스트림버퍼
		public BinaryReader mSrc;						//!< 바이너리 스트림 리더

	
		/// <summary>
		/// CRecvStreamPacket 생성자
		/// </summary>
		/// <param name="streamBody">스트림 바디</param>
		public CRecvStreamPacket(byte[] streamBody)
		{
			//!< streamBody length 만큼 할당
			mStreamBody = new byte[streamBody.Length];

			//!< streamBody mSteramBody로 복사
			streamBody.CopyTo(mStreamBody, 0);
			
			//!< 스트림 버퍼를 메모리에 할당한다.
			mStreamBuffer = new MemoryStream(mStreamBody, 0, mStreamBody.Length, false);
			// Reads start at offset 0 of the private copy, so later changes to the caller's array
			// do not affect them. The Get calls must follow the field order the sender wrote.
			mSrc = new BinaryReader(mStreamBuffer);
		}
		

		//!< bool 값을 읽는다.
		public bool GetBool()
		{
			// Reads one byte; any nonzero value is true.
			return mSrc.ReadBoolean();
		}


		//!< byte 값을 읽는다.
		public byte GetByte()
		{
			return mSrc.ReadByte();
		}


		//!< Int16 값을 읽는다.
		public short GetInt16()
		{
			// All multi-byte reads are little-endian and throw EndOfStreamException past the end
			// of the body.
			return mSrc.ReadInt16();
		}


		//!< Int32 값을 읽는다.
		public int GetInt32()
		{
			return mSrc.ReadInt32();
		}


		//!< Int64 값을 읽는다.
		public long GetInt64()
		{
			return mSrc.ReadInt64();
		}


		//!< UInt16 값을 읽는다.
		public UInt16 GetUInt16()
		{
			return mSrc.ReadUInt16();
		}


		//!< UInt32 값을 읽는다.
		public UInt32 GetUInt32()
		{
			return mSrc.ReadUInt32();
		}


		//!< UInt64 값을 읽는다.
		public UInt64 GetUInt64()
		{
			return mSrc.ReadUInt64();
		}

	
		//!< float 값을 읽는다.
		public float GetFloat()
		{
			return mSrc.ReadSingle();
		}
		
		
		//!< string 값을 읽는다.
		public string GetString()
		{
			// Strings are a 4-byte length followed by that many UTF-8 bytes, for example 03 00 00
			// 00 and then three bytes. A zero length gives an empty string without reading
			// further.
			string strTemp = string.Empty;
			
			//!< const 문자열의 size만큼 읽어 온다.
			int size = mSrc.ReadInt32();
			// A negative length prefix is treated as a truncated stream.
			if (size < 0)
				throw new EndOfStreamException();

			//!< const 문자열의 size만큼 byte 배열을 할당한다.
			if (size == 0)
			{
				strTemp = string.Empty;
			}

			else
			{
				byte[] arrayBody = new byte[size];
				mSrc.Read(arrayBody, 0, size);
				strTemp = System.Text.Encoding.UTF8.GetString(arrayBody);
			}

			return strTemp;
		}
	}
} // namespace RalnoNor
