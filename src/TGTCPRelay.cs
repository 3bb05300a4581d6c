/*
 * Raid relay server client built on the same worker thread. After each connect it logs in with the
 * user's UID, nickname and the community's current channel id. It reports the login response
 * through OnLoginSuccess, answers pings, and reports disconnects through OnServerDisconnected.
 * Unlike the community client, it sends everything queued on each pass without gating.
 */
using LitJson;
using System;

// 레이드 전용 서버 소켓
class TGTCPRelay : TGTCPBase
{
    /// <summary>
    /// OnLoginSuccess receives the login response body. OnServerDisconnected is invoked with null
    /// from Update after the socket disconnects.
    /// </summary>
    public TCPPacketDelegate OnLoginSuccess;
    public TCPPacketDelegate OnServerDisconnected;

    static System.WeakReference s_Instance = new System.WeakReference(null);

    public override void OnAwake()
    {
        s_Instance.Target = this;
        base.OnAwake();
    }

    public static TGTCPRelay Instance
    {
        get {
            return (TGTCPRelay)s_Instance.Target;
        }
    }

    public override string ToString()
    {
        return "TGTCPRelay " + base.ToString();
    }

    protected override void OnReqDisconnect()
    {
        // 종료 요청은 따로 없음
    }

    protected override void OnResDisconnect()
    {
        if (OnServerDisconnected != null)
            OnServerDisconnected(null);
    }

    public void ResetConnection()
    {
        // Disconnect clears the address, so the worker stays unconnected until ServerIP is set
        // again.
        Disconnect();
    }

    public override void OnSocketConnected()
    {
		// Needs a live TGTCPCommunity instance. The channel id sent is whatever it holds at
		// connect time, -1 if none.
		SendPacket((int)C2SPacketEnum.CMD_TGPacketC2LReqLoginRelayServer, new TGPacketC2LReqLoginRelayServer(TGMasterInfos.Instance.UserUID,  TGMasterInfos.Instance.NickName, TGTCPCommunity.Instance.commServerId));
    }

    protected override void HandlePackets(PacketData packet)
    {
        switch ((C2SPacketEnum)packet.PacketCode)
        {
            case C2SPacketEnum.CMD_TGPacketL2CResLoginRelayServer:
                TGPacketL2CResLoginRelayServer packetResLogin = (TGPacketL2CResLoginRelayServer)packet.PacketBody;

                if (OnLoginSuccess != null)
                    OnLoginSuccess(packetResLogin);
                break;

            case C2SPacketEnum.CMD_TGPacketS2CReqPing:
                TGPacketS2CReqPing packetS2CReqPing = (TGPacketS2CReqPing)packet.PacketBody;
                SendPacket((int)C2SPacketEnum.CMD_TGPacketC2SResPing, new TGPacketC2SResPing(packetS2CReqPing.pingCount));
                break;
        }
    }

    protected override bool InitSocketInThread()
    {
        if (string.IsNullOrEmpty(ServerIP))
            return false;

        // An empty address means no attempt is made.
        return Socket.Connect(ServerIP, ServerPort);
    }

    protected override void SendPacketInThread()
    {
        // Runs under m_Handle. All queued packets go out in queue order, and then the queue is
        // emptied.
        for (int i = 0; i < SendPacketsQue.Count; i++)
        {
            PacketData packet = SendPacketsQue[i];

            Socket.Send(packet.PacketCode, packet.PacketBody);
        }

        SendPacketsQue.Clear();
    }

}
