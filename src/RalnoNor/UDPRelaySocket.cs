using System;
using System.Net;
using System.Net.Sockets;



namespace RalnoNor
{
	//!< relay server를 통해 메시지를 주고받는 UDP 통신 전용 소켓
	public sealed class UDPRelaySocket
	{
		/// <summary>
		/// Upper bound for one datagram in either direction; SendTo refuses anything larger.
		/// </summary>
		private const int mPacketBufferSize = 4096;

		private Socket mSocket;						//!< UDP 소켓
		private IPEndPoint mPeerAddress;			//!< relay server ip/port

		private byte[] mSendPacketBuffer;			//!< send용 packet 버퍼
		private byte[] mRecvPacketBuffer;			//!< recv용 packet 버퍼

		private int mPlayerIndex;					//!< 클라이언트 플레이어 고유 id
		private int mRoomNum;						//!< 현재 접속한 방 번호


		//!< 생성자
		public UDPRelaySocket()
		{
			mSocket = null;
			mPeerAddress = null;

			mSendPacketBuffer = new byte[mPacketBufferSize];
			mRecvPacketBuffer = new byte[mPacketBufferSize];

			Init();
		}


		//!< 멤버 초기화
		private void Init()
		{
			mSendPacketBuffer.Initialize();
			mRecvPacketBuffer.Initialize();
			mPlayerIndex = 0;
			mRoomNum = 0;
		}


		//!< UDP 소켓 시작하기
		public bool Start(string relayServerIP, int relayServerPort, int bindPort, int playerIndex, int roomNum)
		{
			// Binds bindPort first. If any step fails, the socket is closed and one more attempt
			// is made on bindPort + 3. Returns false only when both attempts fail.
			try
			{
				//!< 중복 초기화 방지
				if (null != mSocket)
					Stop();

				//!< UDP 소켓 초기화
				mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				// IPAddress.Parse throws on a malformed address, which lands in the catch.
				mPeerAddress = new IPEndPoint(IPAddress.Parse(relayServerIP), relayServerPort);

				//!< note!! udp 전용 서버는 왼쪽의 형태로 바인딩 해준다.
	 			IPEndPoint bindEP = new IPEndPoint(IPAddress.Any, bindPort);
				mSocket.Bind(bindEP);

				// Non-blocking, so ReceiveFrom returns at once instead of waiting for a datagram.
				mSocket.Blocking = false;

				// Init zeroes the player index and room number, so they must be assigned after it.
				Init();
				
				mPlayerIndex = playerIndex;
				mRoomNum = roomNum;

				return true;
			}
			catch (Exception e)
			{
				ClientErrorLogger.PrintLog("UDPRelaySocket.Start() exception : " + e.Message);

				if (null != mSocket)
				{
					mSocket.Close();
					mSocket = null;
					mPeerAddress = null;
				}
			}

			try
			{
				//!< UDP 소켓 초기화
				mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				mPeerAddress = new IPEndPoint(IPAddress.Parse(relayServerIP), relayServerPort);

				//!< note!! udp 전용 서버는 왼쪽의 형태로 바인딩 해준다.
				IPEndPoint bindEP = new IPEndPoint(IPAddress.Any, bindPort+3);
				mSocket.Bind(bindEP);

				mSocket.Blocking = false;

				Init();

				mPlayerIndex = playerIndex;
				mRoomNum = roomNum;
			}
			catch (Exception e)
			{
				ClientErrorLogger.PrintLog("UDPRelaySocket.Start() exception Again : " + e.Message);

				if (null != mSocket)
				{
					mSocket.Close();
					mSocket = null;
					mPeerAddress = null;
				}

				return false;
			}

			return true;
		}


		//!< UDP 소켓 종료하기
		public void Stop()
		{
			// Leaves the object ready for another Start call.
			if (null != mSocket)
			{
				mSocket.Close();
				mSocket = null;
			}

			mPeerAddress = null;
			Init();
		}


		//!< 패킷 보내기
		public bool SendTo(int pktCode, int targetID, object pktBody)
		{
			// The datagram is the encoded header followed directly by the body. A null body sends
			// only a header with body size 0.
			int bodySize = 0;
			int lengthToSend = 0;
			byte[] bodyBuffer = null;
			byte[] headerBuffer = null;

			try
			{
				//!< 유효하지 않은 소켓
				if (null == mSocket)
				{
					ClientErrorLogger.PrintLog("UDPRelaySocket.SendTo() : socket closed");
					return false;
				}
				
				//!< body encoding
				if (null == pktBody)
				{
					bodySize = 0;
				}
				
				else
				{
					bodyBuffer = RelayPacketCoder.EncodeBody(pktCode, pktBody);
					if (null == bodyBuffer)
					{
						ClientErrorLogger.PrintLog("UDPRelaySocket.SendTo() : failed to encode body packet");
						return false;
					}

					bodySize = bodyBuffer.Length;
				}
				
				//!< header encoding
				RelayPacketHeader header = new RelayPacketHeader(mPlayerIndex, mRoomNum, pktCode, targetID, bodySize);
				headerBuffer = RelayPacketCoder.EncodeHeader(header);
				
				int headerSize = headerBuffer.Length;

				//!< 패킷 버퍼 size 조정, 버퍼 사이즈 초과시 서버 오류 or 패킷 짤림 오류
				lengthToSend = headerSize + bodySize;
				// Header plus body must fit the 4096-byte buffer, because the datagram is sent
				// from it.
				if (lengthToSend > mSendPacketBuffer.Length)
				{
					ClientErrorLogger.PrintLog("UDPRelaySocket.SendTo() : packet size가 큼 " + lengthToSend);
					return false;
				}

				//!< send packet 버퍼 셋팅 : packet == header + body
				mSendPacketBuffer.Initialize();
				
				//!< packet 버퍼에 메시지 복사
				headerBuffer.CopyTo(mSendPacketBuffer, 0);
				if (bodySize > 0)
					bodyBuffer.CopyTo(mSendPacketBuffer, headerSize);

				// Only lengthToSend bytes go out, so leftover bytes from earlier packets beyond
				// that point are never sent.
				mSocket.SendTo(mSendPacketBuffer, 0, lengthToSend, SocketFlags.None, mPeerAddress);
			}
			catch (Exception e)
			{
				ClientErrorLogger.PrintLog("UDPRelaySocket.SendTo() exception : " + e.Message);
				return false;
			}

			return true;
		}


		//!< 패킷 받기(논 블록킹)
		public byte ReceiveFrom(ref int pktCode, ref object pktBody)
		{
			// Returns 0 when a packet was decoded (pktBody is null for a header-only packet), 1
			// when the datagram was skipped or an error occurred, and 2 when no datagram was
			// waiting.
			try
			{
				//!< 유효하지 않은 소켓
				if (null == mSocket)
				{
					ClientErrorLogger.PrintLog("UDPRelaySocket.ReceiveFrom() : socket closed");
					return 1;
				}

				IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
				EndPoint recvEP = ep;

				//!< packet 버퍼 초기화
				mRecvPacketBuffer.Initialize();
				
				//!< packet 받기
				int lengthRead = mSocket.ReceiveFrom(mRecvPacketBuffer, 0, mRecvPacketBuffer.Length, SocketFlags.None, ref recvEP);

				//!< note!! recvfrom은 데이터가 없는 경우 SocketError.WouldBlock 예외 발생

				//!< 최소 header size 이상인지 체크
				if (lengthRead < 20)
				{
					ClientErrorLogger.PrintLog("UDPRelaySocket.ReceiveFrom() : not enough received packet size " + lengthRead);
					return 1;			//!< skip
				}

				//!< recv packet 버퍼에서 header 추출
				byte[] headerBuffer = new byte[20];
				// The header is a fixed 20 bytes at the start of the datagram, and the body begins
				// at offset 20.
				System.Array.Copy(mRecvPacketBuffer, 0, headerBuffer, 0, 20);

				//!< header buffer decoding
				RelayPacketHeader header = RelayPacketCoder.DecodeHeader(headerBuffer);
			
				//!< body data size 체크
				if (header.bodySize < 0 || header.bodySize > mRecvPacketBuffer.Length)
				{
					ClientErrorLogger.PrintLog("UDPRelaySocket.ReceiveFrom() : invalid body packet size " + header.bodySize);
					return 1;			//!< skip
				}

				//!< header 데이터만 있는 경우
				if (0 == header.bodySize)
				{
					pktCode = header.packetCode;
					pktBody = null;
					return 0;
				}

				//!< recv packet 버퍼에서 body 추출
				byte[] bodyBuffer = new byte[header.bodySize];
				System.Array.Copy(mRecvPacketBuffer, 20, bodyBuffer, 0, header.bodySize);

				//!< body buffer decoding
				object pktBodyObj = RelayPacketCoder.DecodeBody(header.packetCode, bodyBuffer);
				if (null == pktBodyObj)
				{
					ClientErrorLogger.PrintLog("UDPRelaySocket.ReceiveFrom() : failed to decode body packet");
					return 1;			//!< skip
				}

				//!< 수신한 패킷 정보 uitl로 넘김
				pktCode = header.packetCode;
				pktBody = pktBodyObj;
			}
			catch (SocketException se)
			{
				//!< 조사 결과 NON_BLOCKING 방식의 recvfrom 함수는 데이터가 없으면 SocketException을 발생시키기 때문에
				//!< ErrorCode가 10035라면 데이터가 없다는 뜻이므로 데이터 없음 값을 리턴한다.
				if (10035 != se.ErrorCode)
				{
					ClientErrorLogger.PrintLog("UDPRelaySocket.ReceiveFrom() exception : " + se.Message);
					return 1;
				}

				else
				{
					return 2;
				}
			}
			catch (Exception e)
			{
				ClientErrorLogger.PrintLog("UDPRelaySocket.ReceiveFrom() exception : " + e.Message);
				return 1;
			}

			return 0;
		}
	}
}
