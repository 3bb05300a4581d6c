using System;

namespace RalnoNor
{
    /// <summary>
    /// Results of TCPClientSocket.Receive: RECV_ERROR_OK (0) when a packet was produced.
    /// </summary>
    public class EError
    {
        public const byte RECV_ERROR_OK = 0;
    }
}
