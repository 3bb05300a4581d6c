/*
 * Component holding a thread field, initially null, and a TCP client socket.
 */
using System.Threading;
using UnityEngine;

public class TGScriptHolder : MonoBehaviour
{
	private Thread m_Thread = null;

	private RalnoNor.TCPClientSocket Socket = new RalnoNor.TCPClientSocket();
}
