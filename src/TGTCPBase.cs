/*
 * Abstract TCP client that does connecting, sending and receiving on one background thread and
 * hands received packets to the Unity main thread in Update. Both threads share the send queue,
 * the receive list and the NeedDisconnect and NeedBroadcastSocketConnected flags, all guarded by
 * m_Handle. ConnectServer starts the worker once. On each pass the worker closes the socket if
 * asked, or connects through the subclass's InitSocketInThread. Once connected and the connect
 * notice has been taken, it sends through SendPacketInThread and queues decoded received packets.
 * Update raises the disconnect and connect hooks, passes each packet to HandlePackets and then to
 * any listener for its code, and finally calls OnUpdate.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RalnoNor;
using UnityEngine;

// TCP 소켓 통신 베이스 클래스
// MonoBehavior 를 상속해야 한다. (메인 스레드에서 패킷을 받을 수 있어야 하기 때문)
// 싱글톤은 하위 클래스에서 정의한다.
abstract class TGTCPBase : MonoBehaviour
{
    public delegate void TCPPacketDelegate(object go);

    /// <summary>
    /// For received entries the body is the already decoded object. For queued sends it is whatever
    /// was passed to SendPacket.
    /// </summary>
    protected struct PacketData
    {
        public int PacketCode;
        public object PacketBody;

        public PacketData(int InPacketCode, object InPacketBody)
        {
            PacketCode = InPacketCode;
            PacketBody = InPacketBody;
        }
    }

    private Thread m_Thread;
    private Dictionary<C2SPacketEnum, TCPPacketDelegate> PacketReceivers = new Dictionary<C2SPacketEnum, TCPPacketDelegate>();
    /// <summary>
    /// The worker fills this list and Update drains it and clears it, both under m_Handle.
    /// </summary>
    protected List<PacketData> ReceivePackets = new List<PacketData>();
    protected List<PacketData> SendPacketsQue = new List<PacketData>();

    [NonSerialized]
    [HideInInspector]
    protected TCPClientSocket Socket = new TCPClientSocket();
    
    [NonSerialized]
    [HideInInspector]
    public string ServerIP;

    [NonSerialized]
    [HideInInspector]
    public int ServerPort;

    [NonSerialized]
    [HideInInspector]
    public bool IsDestroyed;

    [NonSerialized]
    [HideInInspector]
    private bool IsDisconnected = false;

    /// <summary>
    /// Set by the worker after a connect. While it stays true the worker neither sends nor
    /// receives, so packets queued by OnSocketConnected are already in the queue before the first
    /// send pass.
    /// </summary>
    protected bool NeedBroadcastSocketConnected = false;
    protected bool NeedDisconnect = false;

    private object m_Handle = new object();

    private void Awake()
    {
        OnAwake();
    }

    public override string ToString()
    {
        return "ServerIP = " + ServerIP + ", ServerPort = " + ServerPort;
    }

    public virtual void OnAwake()
    {
        // A subclass override that skips base.OnAwake leaves socket disconnects unreported to
        // Update.
        Socket.DelegateOnDisconnect += OnDisconnect;
    }

    /// <summary>
    /// IsDestroyed is set first so other code can tell the object is going away; the socket thread
    /// ends at its next pass when it sees it.
    /// </summary>
    void OnDestroy()
    {
        IsDestroyed = true;

        if (Socket.NetSocketIsConnected)
        {
            Socket.Disconnect();
        }

        if (m_Thread != null)
        {
            m_Thread = null;
        }

        ServerIP = string.Empty;
        ServerPort = 0;
    }

    // 메인에서 접속 해제된 경우
    void OnDisconnect()
    {
        // Unsent packets are dropped. IsDisconnected makes the next Update call OnResDisconnect.
        // If the socket still reports connected, the worker is asked to close it.
        lock (m_Handle)
        {
            SendPacketsQue.Clear();
            NeedDisconnect = false;

            IsDisconnected = true;
            
            if (Socket.NetSocketIsConnected)
            {
                NeedDisconnect = true;
            }
        }
    }
    
    public void ConnectServer()
    {
        lock (m_Handle)
        {
            // This forces one disconnect pass first, so the pass after it connects to the current
            // ServerIP and ServerPort. For example, after changing the address, calling this
            // closes the old socket and then opens the new one.
            NeedDisconnect = true;
        }

        if (m_Thread == null)
        {
            m_Thread = new Thread(TCPHandleConnect);
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }
    }

    public void Disconnect()
    {
        lock (m_Handle)
        {
            // With the address empty, InitSocketInThread returns false in both subclasses, so the
            // worker stays disconnected until a new address is set.
            ServerIP = string.Empty;
            ServerPort = 0;	

            NeedDisconnect = true;
			
            if (IsConnected())
			{
                OnReqDisconnect();
            }
        }
    }

	public bool IsConnected()
	{
        if (Socket.NetSocketIsConnected)
            return true;

        return false;
    }

    /// <summary>
    /// Worker loop, one pass per roughly 1 ms: a pending disconnect comes first, then connecting,
    /// then send and receive. It ends once the object is destroyed.
    /// </summary>
    void TCPHandleConnect()
    {
        int ReceivePacketCode = 0;
        object ReceivePacketBody = null;

        while (!IsDestroyed)
        {
            bool bNeedDisconnect = false;
            
            lock (m_Handle)
            {
                 bNeedDisconnect = NeedDisconnect;
            }
            
            // A disconnect request takes priority and ends the pass, so reconnecting happens no
            // earlier than the next pass.
            if (bNeedDisconnect)
            {
                if (Socket.NetSocketIsConnected)
                {
                    Socket.Disconnect();
                }
                
                lock (m_Handle)
                {
                    NeedDisconnect = false;
                }

                Thread.Sleep(1);
                continue;
            }

            if (!Socket.NetSocketIsConnected)
            {
                // While unconnected, every pass retries. Success only raises the flag, and the
                // main thread does the rest.
                if(InitSocketInThread())
                {
                    lock (m_Handle)
                    {
                        NeedBroadcastSocketConnected = true;
                    }
                }
            }
            else if (!NeedBroadcastSocketConnected)   // 접속되어있으면서 메인 스레드에 접속 완료 정보가 가지 않은 상황에서는 아래 패킷 송수신을 하지 않는다. (꼬임방지)
            {
                lock (m_Handle)
                {
                    SendPacketInThread();
                }

                Socket.ReceiveBuffer();

                lock (m_Handle)
                {

                    // Every complete packet available is decoded by its code before being queued,
                    // so Update only sees decoded bodies.
                    while (Socket.Receive(ref ReceivePacketCode, ref ReceivePacketBody) == RalnoNor.EError.RECV_ERROR_OK)
                    {
                        ReceivePackets.Add(new PacketData(ReceivePacketCode, C2SPacketCoder.Decode(ReceivePacketCode, ((CRecvStreamPacket)ReceivePacketBody).mStreamBody)));
                    }
                }
            }

            Thread.Sleep(1);
        }
    }

    public void SendPacket(int Code, object Packet)
    {
        lock (m_Handle)
        {
            SendPacketsQue.Add(new PacketData(Code, Packet));
        }
    }

    void Update()
    {
        if (IsDisconnected)
        {
            OnResDisconnect();

            IsDisconnected = false;
        }

        if (NeedBroadcastSocketConnected)
        {
            OnSocketConnected();

            lock (m_Handle)
            {
                NeedBroadcastSocketConnected = false;
            }
        }
        
        // Handlers run while m_Handle is held, and the worker is blocked meanwhile. A handler's
        // call to SendPacket re-enters the same lock on the same thread, which C# lock allows.
        lock (m_Handle)
        {
            // Process recv packects here...
            for (int i = 0; i < ReceivePackets.Count; i++)
            {
                PacketData PacketSet = ReceivePackets[i];

                HandlePackets(PacketSet);
                
                // HandlePackets always runs first. The listener, if one is set for the code, runs
                // after it.
                if (PacketReceivers.ContainsKey((C2SPacketEnum) PacketSet.PacketCode) &&
                    PacketReceivers[(C2SPacketEnum) PacketSet.PacketCode] != null)
                {
                    PacketReceivers[(C2SPacketEnum) PacketSet.PacketCode].Invoke(PacketSet.PacketBody);
                }
            }

            ReceivePackets.Clear();
        }

        OnUpdate();
    }

    protected virtual void OnUpdate()
    {
    }

    public void SetListener(C2SPacketEnum packetEnum, TCPPacketDelegate packetReceiver)
    {
        if (PacketReceivers == null || packetReceiver == null)
            return;

        // There is one listener per code, and a new one replaces the old. A null listener is
        // ignored.
        if (PacketReceivers.ContainsKey(packetEnum))
            PacketReceivers[packetEnum] = packetReceiver;
        else
            PacketReceivers.Add(packetEnum, packetReceiver);
    }

    public void RemoveListener(C2SPacketEnum packetEnum, TCPPacketDelegate packetReceiver)
    {
        // The entry is removed only if the stored delegate equals the given one, so a stale caller
        // cannot remove a newer listener.
        if (PacketReceivers != null && PacketReceivers.ContainsKey(packetEnum) && PacketReceivers[packetEnum] == packetReceiver)
            PacketReceivers.Remove(packetEnum);
    }

    protected abstract void OnReqDisconnect();
    protected abstract void OnResDisconnect();
    public abstract void OnSocketConnected();
    protected abstract void HandlePackets(PacketData packet);

    /// <summary>
    /// Both run on the worker thread. SendPacketInThread is called under m_Handle and is expected
    /// to remove from SendPacketsQue the packets it sends.
    /// </summary>
    protected abstract bool InitSocketInThread();
    protected abstract void SendPacketInThread();
}
