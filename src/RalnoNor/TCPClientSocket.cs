/*
 * Keeps one TCP connection to a server, sends framed client packets over it and reassembles the
 * packets that come back. Connect opens a blocking connection and then switches the socket to
 * non-blocking. Send and SendStream frame a body behind a header after optional compression,
 * encryption and CRC, queue it in a fixed send buffer and push out as much as the socket takes.
 * ReceiveBuffer appends whatever the socket has to a receive buffer. The caller then calls Receive
 * to cut out one complete packet at a time, which reverses the CRC, decryption and decompression
 * steps. The disconnect delegate fires at most once per successful Connect, through OnDisconnect.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace RalnoNor
{
    public sealed class TCPClientSocket
    {
        /// <summary>
        /// Both sizes are 64 KiB. RECV_PACKET_BUF_SIZE also caps the body size that Receive
        /// accepts, and the send size bounds how many framed bytes can wait in the send queue.
        /// </summary>
        private const int RECV_PACKET_BUF_SIZE = 65536;
        private const int SEND_PACKET_BUF_SIZE = 65536;

        private Socket m_socket = null;
        private IPEndPoint m_serverAddress = null;

        /// <summary>
        /// These are the send queue cursors: the bytes in m_sendBuffer from mSendPacketOUTIndex up
        /// to mSendPacketINIndex are framed but not yet accepted by the socket. New packets append
        /// at IN and sends start at OUT. Both cursors drop to 0 only when OUT catches up with IN,
        /// so space freed by a partial send is not reused until the queue drains.
        /// </summary>
        private int mSendPacketINIndex = 0;
        private int mSendPacketOUTIndex = 0;
        private byte[] m_recvedBuffer;
        private byte[] m_sendBuffer;

        /// <summary>
        /// m_recvedBufferSize counts unread bytes and does not mark the end of the data; the unread
        /// bytes start at m_readBufferOffset. m_tempRecvBuffer receives each raw socket read before
        /// it is appended.
        /// </summary>
        private int m_recvedBufferSize = 0;
        private int m_readBufferOffset = 0;
        private byte[] m_tempRecvBuffer = new byte[RECV_PACKET_BUF_SIZE];

        /// <summary>
        /// Records whether a disconnect callback is still owed for the current connection. Connect
        /// sets it to CONNECTED, and OnDisconnect clears it after invoking the delegate.
        /// </summary>
        private PREV_STATUS m_prev = PREV_STATUS.DISCONNECT;
        public System.Net.Sockets.Socket NetSocket
        {
            get { return this.m_socket; }
        }

        public bool NetSocketIsConnected
        {
            get { return this.m_socket != null && this.m_socket.Connected; }
        }

        /// <summary>
        /// Code and body length of the last packet that Receive decoded, used only in error logs to
        /// show what came before a bad packet.
        /// </summary>
        private int m_prevPacketCode = 0;
        private int m_prevPacketBodyLength = 0;

        public delegate void OnDisconnectDelegate();
        /// <summary>
        /// Invoked synchronously from OnDisconnect, both on an explicit Disconnect and when
        /// ReceiveBuffer sees the peer close or hits an error, so it runs on the thread that called
        /// those methods.
        /// </summary>
        public OnDisconnectDelegate DelegateOnDisconnect = null;

        private enum PREV_STATUS
        {
            DISCONNECT = 0,
            CONNECTED  =  1
        };

        public TCPClientSocket()
        {
            this.m_socket = null;
            this.m_serverAddress = null;

            this.m_sendBuffer = new byte[SEND_PACKET_BUF_SIZE];
            // The receive buffer is twice the temp-read size, so a full 64 KiB read still fits
            // behind up to 64 KiB of unread bytes left over from a partial packet.
            this.m_recvedBuffer = new byte[RECV_PACKET_BUF_SIZE * 2];

            this.Init();
        }

        /// <summary>
        /// Resets both cursor pairs and sets the status to DISCONNECT. Connect and Disconnect call
        /// this after changing the socket, so any queued sends or partially received bytes from an
        /// older connection are dropped.
        /// </summary>
        private void Init()
        {
            this.m_sendBuffer.Initialize();
            this.mSendPacketINIndex     = 0;
            this.mSendPacketOUTIndex    = 0;

            Array.Clear(this.m_recvedBuffer, 0, this.m_recvedBuffer.Length);
            this.m_recvedBufferSize = 0;
            this.m_readBufferOffset = 0;
            this.m_prev = PREV_STATUS.DISCONNECT;
        }

        public bool Connect(string serverIP, int serverPort)
        {
            try
            {
                // IPAddress.Parse accepts only a literal address, not a host name. A malformed
                // string throws FormatException, which the general catch below logs before
                // returning false.
                this.m_serverAddress = new IPEndPoint(IPAddress.Parse(serverIP), serverPort);

                this.m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                this.m_socket.Connect(this.m_serverAddress);
                // Only the connect itself blocks; the socket is non-blocking from here on, so Send
                // and ReceiveBuffer treat WouldBlock as "try later" rather than as a failure.
                this.m_socket.Blocking = false;

                // Init resets m_prev to DISCONNECT, so it has to run before the status is set to
                // CONNECTED at the end of the method.
                this.Init();
            }
            catch (SocketException se)
            {
                // On failure the half-made socket is closed and both fields are cleared, so
                // NetSocketIsConnected reports false and Send logs and refuses to run.
                if (this.m_socket != null)
                {
                    this.m_socket.Close();
                    this.m_socket = null;
                    this.m_serverAddress = null;
                }

                ClientErrorLogger.PrintLog("TCPClientSocket.Connect() exception : " + se.Message + ", se.ErrorCode = " + se.ErrorCode);
                return false;
            }
            catch (Exception e)
            {
                if (this.m_socket != null)
                {
                    this.m_socket.Close();
                    this.m_socket = null;
                    this.m_serverAddress = null;
                }
                ClientErrorLogger.PrintLog("TCPClientSocket.Connect() exception : " + e.Message);
                return false;
            }

            this.m_prev = PREV_STATUS.CONNECTED;
            return true;
        }

        public void Disconnect()
        {
            if (this.m_socket != null)
            {
                // Shutdown throws if the socket is not connected or is already closed. Either
                // catch then only drops the reference, and the teardown below still runs.
                try
                {
                    this.m_socket.Shutdown(SocketShutdown.Both);
                    this.m_socket.Close();
                    this.m_socket = null;
                }
                catch (SocketException se)
                {
                    this.m_socket = null;
                }
                catch (Exception e)
                {
                    this.m_socket = null;
                }
            }

            this.m_serverAddress = null;

            // The callback has to run before Init, because Init resets m_prev to DISCONNECT, which
            // would stop OnDisconnect from firing.
            this.OnDisconnect();
            this.Init();
        }

        private void OnDisconnect()
        {
            // Fires only when a delegate is set and the status is CONNECTED. m_prev is cleared
            // only when the delegate actually ran, so with no delegate registered the status stays
            // CONNECTED.
            if (this.DelegateOnDisconnect != null && this.m_prev == PREV_STATUS.CONNECTED)
            {
                this.DelegateOnDisconnect();
                this.m_prev = PREV_STATUS.DISCONNECT;
            }
        }

        /// <summary>
        /// Returns true once the framed packet is queued, even if the socket has not accepted any
        /// of it yet. Returns false when the packet was not queued (no socket, encoding failure,
        /// full queue) or when an exception was logged. The header carries target -1.
        /// </summary>
        public bool Send(int pktCode, object pktBody)
        {
            int bodyPktSize = 0;
            int readStartPos = 0;
            
            byte[] packetBodyBytes = null;
            byte[] readBuf = null;
            try
            {
                if (this.m_socket == null)
                {
                    ClientErrorLogger.PrintLog("TCPClientSocket.Send() : socket closed");
                    return false;
                }

                uint crcValue = 0;

                // Each processing step that does not apply clears its bit from the option, so the
                // header tells the receiver which of compression, encryption and CRC were applied.
                // A null body is sent as PACKET_OPTION_NONE with no processing.
                ushort packetOption = PacketConstant.PACKET_OPTION_C2S;
                if (pktBody == null)
                {
                    bodyPktSize = 0;
                    packetOption = PacketConstant.PACKET_OPTION_NONE;
                }
                else
                {
                    packetBodyBytes = C2SPacketCoder.Encode(pktCode, pktBody);
                    if (packetBodyBytes == null)
                    {
                        ClientErrorLogger.PrintLog("TCPClientSocket.Send() : failed to encode body packet");
                        return false;
                    }

                    // Compression is used only when the option allows it and the encoded body is
                    // at least PACKET_COMPRESS_LIMIT bytes; bodyPktSize then becomes the
                    // compressed length.
                    if (PacketConstant.IsCompress(packetOption)
                        && packetBodyBytes.Length >= PacketConstant.PACKET_COMPRESS_LIMIT)
                    {
                        byte[] compBytes = null;
                        CompressManager.INSTANCE.Compress(packetBodyBytes, out compBytes);
                        packetBodyBytes = compBytes;
                        bodyPktSize = packetBodyBytes.Length;
                    }
                    else
                    {
                        packetOption = (ushort)(packetOption & ~PacketConstant.PACKET_OPTION_COMPRESS);
                        bodyPktSize = packetBodyBytes.Length;
                    }
                    
                    // The body is compressed first, then encrypted, and the CRC is taken over the
                    // encrypted bytes. Receive undoes this in reverse, checking the CRC before
                    // decrypting and decompressing.
                    if (PacketConstant.IsEncrypt(packetOption))
                    {
                        if (!Encryptor.INSTANCE.Encrypt(ref packetBodyBytes, bodyPktSize))
                        {
                            throw new System.InvalidOperationException("Encrypt Fail !!! pkt " + pktCode);
                        }
                    }
                    else
                    {
                        packetOption = (ushort)(packetOption & ~PacketConstant.PACKET_OPTION_ENCRYPTION);
                    }

                    if (PacketConstant.IsDataCRC(packetOption))
                    {
                        // The CRC covers the first bodyPktSize bytes, a length taken before
                        // encryption, and that same value is written to the header as the body
                        // size.
                        if (!CRCChecker.INSTANCE.GetCRC(packetBodyBytes, bodyPktSize, ref crcValue))
                        {
                            throw new System.InvalidOperationException("Make CRC FAil protocol " + (C2SPacketEnum)pktCode);
                        }
                    }
                    else
                    {
                        packetOption = (ushort)(packetOption & ~PacketConstant.PACKET_OPTION_DATA_CRC);
                    }
                }
            
                C2SPacketHeader packetHead = new C2SPacketHeader(pktCode, -1, bodyPktSize, packetOption, crcValue);
                readBuf = C2SPacketEncoder.EncodeC2SPacketHeader(packetHead);
                readStartPos = readBuf.Length;

                // The header and body are assembled into one array before queueing, so a packet
                // enters the send buffer whole or not at all.
                int totalSendSize = readStartPos + bodyPktSize;
                byte[] totalSendBuf = new byte[totalSendSize];
                readBuf.CopyTo(totalSendBuf, 0);
                if (bodyPktSize > 0)
                {
                    packetBodyBytes.CopyTo(totalSendBuf, readStartPos);
                }
                
                // Free space is measured only from IN to the end of the array. For example, with
                // IN at 65500 a 100-byte packet is rejected, even if OUT has already passed most
                // of the earlier bytes.
                if (this.m_sendBuffer.Length - this.mSendPacketINIndex < totalSendBuf.Length )
                {
                    ClientErrorLogger.PrintLog("TCPClientSocket.Send() : not enough send packet buffer");
                    return false;
                }

                totalSendBuf.CopyTo(this.m_sendBuffer, this.mSendPacketINIndex);
                this.mSendPacketINIndex += totalSendBuf.Length;

                int numBytesSend = 0;
                try
                {
                    // Sends everything still queued, not just this packet, so bytes left over from
                    // an earlier partial send go out first and order is kept. Example: IN 100 and
                    // OUT 0, the socket takes 60, so OUT becomes 60; the next 50-byte packet makes
                    // IN 150, and this send covers bytes 60 to 149.
                    numBytesSend = this.m_socket.Send(this.m_sendBuffer, this.mSendPacketOUTIndex, this.mSendPacketINIndex - this.mSendPacketOUTIndex, SocketFlags.None);
                }
                catch (SocketException se)
                {
                    // WouldBlock leaves numBytesSend at 0, so the packet stays queued and the
                    // method still returns true. Other socket errors reach the outer catch and
                    // return false, with the bytes still queued.
                    if (se.SocketErrorCode != SocketError.WouldBlock)
                    {
                        throw;
                    }
                }
                // Queued bytes leave only during a Send or SendStream call. Once OUT reaches IN
                // the queue is empty, and both cursors return to 0 to reclaim the whole buffer.
                if (numBytesSend > 0)
                {
                    this.mSendPacketOUTIndex += numBytesSend;
                    if (this.mSendPacketINIndex == this.mSendPacketOUTIndex)
                    {
                        this.mSendPacketINIndex = 0;
                        this.mSendPacketOUTIndex = 0;
                    }
                }
            }
            catch (Exception e)
            {
                ClientErrorLogger.PrintLog("TCPClientSocket.Send() exception : " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same framing and queueing as Send, but takes raw bytes and addresses targetID
        /// in the header. For a null body it keeps the C2S option, where Send would use
        /// PACKET_OPTION_NONE.
        /// </summary>
        public bool SendStream(int cmd, int targetID, byte[] streamBuffer)
        {
            int bodyPktSize = 0;
            int readStartPos = 0;
            byte[] readBuf = null;
            ushort packetOption = PacketConstant.PACKET_OPTION_C2S;
            uint crcValue = 0;

            try
            {
                if (this.m_socket == null)
                {
                    ClientErrorLogger.PrintLog("TCPClientSocket.Send() : socket closed");
                    return false;
                }
               
                if (streamBuffer == null)
                {
                    bodyPktSize = 0;
                }
                else
                {
                    bodyPktSize = streamBuffer.Length;

                    // The compression threshold, processing order and option-bit clearing match
                    // Send exactly, so the receiver decodes both kinds of packet the same way.
                    if (PacketConstant.IsCompress(packetOption)
                        && streamBuffer.Length >= PacketConstant.PACKET_COMPRESS_LIMIT)
                    {
                        byte[] compBytes = null;
                        CompressManager.INSTANCE.Compress(streamBuffer, out compBytes);
                        streamBuffer = compBytes;
                        bodyPktSize = streamBuffer.Length;
                    }
                    else
                    {
                        packetOption = (ushort)(packetOption & ~PacketConstant.PACKET_OPTION_COMPRESS);
                        bodyPktSize = streamBuffer.Length;
                    }

                    if (PacketConstant.IsEncrypt(packetOption))
                    {
                        if (!Encryptor.INSTANCE.Encrypt(ref streamBuffer, bodyPktSize))
                        {
                            throw new System.InvalidOperationException("Encrypt Fail !!! pkt " + cmd);
                        }
                    }
                    else
                    {
                        packetOption = (ushort)(packetOption & ~PacketConstant.PACKET_OPTION_ENCRYPTION);
                    }

                    if (PacketConstant.IsDataCRC(packetOption))
                    {
                        if (!CRCChecker.INSTANCE.GetCRC(streamBuffer, bodyPktSize, ref crcValue))
                        {
                            throw new System.InvalidOperationException("Make CRC FAil protocol " + (C2SPacketEnum)cmd);
                        }
                    }
                    else
                    {
                        packetOption = (ushort)(packetOption & ~PacketConstant.PACKET_OPTION_DATA_CRC);
                    }
                }

                C2SPacketHeader packetHead = new C2SPacketHeader(cmd, targetID, bodyPktSize, packetOption, crcValue);
                readBuf = C2SPacketEncoder.EncodeC2SPacketHeader(packetHead);
                readStartPos = readBuf.Length;
                int totalSendSize = readStartPos + bodyPktSize;
                byte[] totalSendBuf = new byte[totalSendSize];
                readBuf.CopyTo(totalSendBuf, 0);
                if (bodyPktSize > 0)
                {
                    streamBuffer.CopyTo(totalSendBuf, readStartPos);
                }

                if (this.m_sendBuffer.Length - this.mSendPacketINIndex < totalSendBuf.Length)
                {
                    ClientErrorLogger.PrintLog("TCPClientSocket.SendStream() : not enough send packet buffer");
                    return false;
                }

                totalSendBuf.CopyTo(this.m_sendBuffer, this.mSendPacketINIndex);
                this.mSendPacketINIndex += totalSendBuf.Length;

                int numBytesSend = 0;
                try
                {
                    numBytesSend = this.m_socket.Send(this.m_sendBuffer, this.mSendPacketOUTIndex, this.mSendPacketINIndex - this.mSendPacketOUTIndex, SocketFlags.None);
                }
                catch (SocketException se)
                {
                    if (se.SocketErrorCode != SocketError.WouldBlock)
                    {
                        throw;
                    }
                }
                if (numBytesSend > 0)
                {
                    this.mSendPacketOUTIndex += numBytesSend;
                    if (this.mSendPacketINIndex == this.mSendPacketOUTIndex)
                    {
                        this.mSendPacketINIndex = 0;
                        this.mSendPacketOUTIndex = 0;
                    }
                }
            }
            catch (Exception e)
            {
                ClientErrorLogger.PrintLog("TCPClientSocket.SendStream() exception : " + e.Message);
                return false;
            }
            return true;
        }

        public void CheckRecvBuffer()
        {
            // When no unread bytes remain, clears the buffer and moves the read offset back to 0,
            // so the next ReceiveBuffer append starts at the front.
            if(this.m_recvedBufferSize == 0)
            {
                Array.Clear(this.m_recvedBuffer, 0, this.m_recvedBuffer.Length);
                this.m_recvedBufferSize = 0;
                this.m_readBufferOffset = 0;
            }
        }

        /// <summary>
        /// Makes one non-blocking read of up to 64 KiB and appends it at index m_recvedBufferSize.
        /// That index is the end of the unread data only while m_readBufferOffset is 0, which holds
        /// after Receive returns 2 or uses up every unread byte. So Receive should be called until
        /// it returns 2 before the next read. A null socket ends in the general catch and returns
        /// false.
        /// </summary>
        public bool ReceiveBuffer()
        {
            try
            {
                var num_bytes = m_socket.Receive(this.m_tempRecvBuffer);
                // A zero-byte read on a stream socket means the peer closed the connection, so the
                // callback fires and false is returned.
                if (num_bytes == 0)
                {
                    if (this.m_prev == PREV_STATUS.CONNECTED)
                    {
                        this.OnDisconnect();
                    }
                    ClientErrorLogger.PrintLog("TCPClientSocket.ReceiveBuffer() : connection closed by remote host");
                    return false;
                }

                Buffer.BlockCopy(m_tempRecvBuffer, 0, m_recvedBuffer, m_recvedBufferSize, num_bytes);
                m_recvedBufferSize += num_bytes;
            }
            catch (SocketException e)
            {
                // WouldBlock (10035 on Windows) means no data arrived yet on the non-blocking
                // socket, so the method falls through and returns true with nothing appended.
                if (e.SocketErrorCode != SocketError.WouldBlock)
                {
                    if (this.m_prev == PREV_STATUS.CONNECTED)
                    {
                        this.OnDisconnect();
                    }
                    ClientErrorLogger.PrintLog("TCPClientSocket.ReceiveBuffer() SocketException : " + e.Message + ", se.ErrorCode = " + e.ErrorCode);
                    return false;
                }
            }
            catch (Exception e)
            {
                if (this.m_prev == PREV_STATUS.CONNECTED)
                {
                    this.OnDisconnect();
                }
                ClientErrorLogger.PrintLog("TCPClientSocket.ReceiveBuffer() exception : " + e.Message + System.Threading.Thread.CurrentThread.ManagedThreadId);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Extracts at most one packet from the unread bytes. Returns 0 with pktCode and pktBody
        /// set (the body is null when empty). Returns 2 when a full header or body has not arrived
        /// yet, after moving the unread bytes to the front. Returns 1 on a bad size, a failed CRC
        /// check, failed decryption or any other exception.
        /// </summary>
        public byte Receive(ref int pktCode, ref object pktBody)
        {
            // read 할 size 가 header 의 크기 18 바이트보다 적을 경우 - return 2 
            if (this.m_recvedBufferSize < 18)
            {
                // Compacts the buffer: the unread bytes are copied out, the buffer is zeroed and
                // the bytes are written back at index 0, so the next ReceiveBuffer append lands
                // right after them.
                byte[] packetData = new byte[this.m_recvedBufferSize];
                Buffer.BlockCopy(this.m_recvedBuffer, this.m_readBufferOffset, packetData, 0, this.m_recvedBufferSize);

                Array.Clear(this.m_recvedBuffer, 0, this.m_recvedBuffer.Length);
                Buffer.BlockCopy(packetData, 0, this.m_recvedBuffer, 0, this.m_recvedBufferSize);
                
                this.m_readBufferOffset = 0;
                return 2;
            }
            
            byte[] packetHeaderBytes, realPacketBytes;
            try
            {
                // 패킷 헤더 정보 (18 바이트) 를 읽음, 패킷 헤더정보 sync
                packetHeaderBytes = new byte[18];
                Buffer.BlockCopy(this.m_recvedBuffer, this.m_readBufferOffset, packetHeaderBytes, 0, 18);
                // The header is consumed before it is checked. If the size check below returns 1,
                // these 18 bytes stay consumed, and the next call reads from the byte that follows
                // them.
                this.m_readBufferOffset += 18;
                this.m_recvedBufferSize -= 18;

                // 패킷 구조 load
                C2SPacketHeader packetHead = C2SPacketDecoder.DecodeC2SPacketHeader(packetHeaderBytes);

                //packet data size  error exception 처리 (PACKET_SIZE_MAX: 65536;)
                if (packetHead.mBodySize < 0 || packetHead.mBodySize > RECV_PACKET_BUF_SIZE)
                {
                    ClientErrorLogger.PrintLog("TCPClientSocket.Receive() : invalid body packet size = " + packetHead.mBodySize + ", packetCode = " + packetHead.mCode
                        + ", prevPacketCode = " + this.m_prevPacketCode + ", prevPacketBodyLength = " + this.m_prevPacketBodyLength);
                    return 1;
                }
                
                // body 패킷이 없는 경우
                if (packetHead.mBodySize == 0)
                {
                    // A header-only packet returns at once. The prev-packet fields are set here
                    // because this path skips the common update at the end.
                    pktCode = packetHead.mCode;
                    pktBody = null;
                    this.m_prevPacketCode = pktCode;
                    this.m_prevPacketBodyLength = 0;
                    this.CheckRecvBuffer();
                    return 0;
                }

                // 100% 완성된 패킷이 아닌경우
                if (this.m_recvedBufferSize < packetHead.mBodySize)
                {
                    // For an incomplete body, the two header adjustments are undone and the unread
                    // bytes are compacted as above. Example: 30 unread bytes at offset 0 and a
                    // header saying 20; after the header 12 remain, and 12 < 20, so the offset
                    // returns to 0, the size returns to 30, and the method returns 2.
                    this.m_readBufferOffset -= 18;
                    this.m_recvedBufferSize += 18;
                    
                    byte[] packetData = new byte[this.m_recvedBufferSize];
                    Buffer.BlockCopy(this.m_recvedBuffer, this.m_readBufferOffset, packetData, 0, this.m_recvedBufferSize);

                    Array.Clear(this.m_recvedBuffer, 0, this.m_recvedBuffer.Length);
                    Buffer.BlockCopy(packetData, 0, this.m_recvedBuffer, 0, this.m_recvedBufferSize);

                    this.m_readBufferOffset = 0;
                    return 2;
                }

                realPacketBytes = new byte[packetHead.mBodySize];
                Buffer.BlockCopy(this.m_recvedBuffer, this.m_readBufferOffset, realPacketBytes, 0, packetHead.mBodySize);
                // Offset and size both advance past the body, so any bytes of a following packet
                // stay unread for the next call.
                this.m_readBufferOffset += packetHead.mBodySize;
                this.m_recvedBufferSize -= packetHead.mBodySize;

                uint packetOption = packetHead.mOption;
                if (PacketConstant.IsDataCRC(packetOption))
                {
                    uint calcCRC = 0;
                    if (!CRCChecker.INSTANCE.GetCRC(realPacketBytes, realPacketBytes.Length, ref calcCRC))
                    {
                        throw new System.InvalidOperationException("Decode CRC Function Error cmd " + packetHead.mCode);
                    }

                    // A mismatch throws into the catch below and returns 1. The body bytes are
                    // already consumed, so the next call starts at the following header.
                    if (packetHead.mCRC != calcCRC)
                    {
                        throw new System.InvalidOperationException("Incorrect CRC Data cmd " + packetHead.mCode);
                    }
                }

                if (PacketConstant.IsEncrypt(packetOption) 
                    && !Encryptor.INSTANCE.Decrypt(ref realPacketBytes, realPacketBytes.Length))
                {
                    throw new System.InvalidOperationException("Decode Decrypt Fail Error cmd " + packetHead.mCode);
                }

                if (PacketConstant.IsCompress(packetOption))
                {
                    byte[] decompBytes = null;
                    CompressManager.INSTANCE.Decompress(realPacketBytes, out decompBytes);
                    // The decompressed array replaces the body, so the length recorded at the end
                    // is the uncompressed length.
                    realPacketBytes = decompBytes;
                }

                // body packet 의 decode 를 수행
                CRecvStreamPacket decodedBodyPacket = new CRecvStreamPacket(realPacketBytes);
                pktCode = packetHead.mCode;
                pktBody = decodedBodyPacket;
            }
            catch (Exception e)
            {
                ClientErrorLogger.PrintLog("TCPClientSocket.Receive() exception : " + e.Message);
                ClientErrorLogger.PrintLog("TCPClientSocket.Receive() : Error!!  prevPacketCode = " + this.m_prevPacketCode + ", prevPacketBodyLength = " + this.m_prevPacketBodyLength);
                return 1;
            }

            // Only packets with a body reach this point. CheckRecvBuffer then resets the offset if
            // this packet used up every unread byte.
            this.m_prevPacketCode = pktCode;
            this.m_prevPacketBodyLength = realPacketBytes.Length;
            this.CheckRecvBuffer();
            return 0;
        }
    }
}
