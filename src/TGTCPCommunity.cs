/*
 * Community server client: it keeps a channel list parsed from JSON and logs in after each socket
 * connect. After the login it enters channel commServerId, answers pings and shows invites and
 * system messages. Changing channel goes through an HTTP request. Its response either re-enters
 * over the same server or stores a new address, which the worker then reconnects to. Until a
 * channel enter is confirmed, only login and enter packets are sent. While in a channel, OnUpdate
 * reconnects when no login, enter or ping packet has arrived for over a minute.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

// 커뮤니티 서버 소켓
class TGTCPCommunity : TGTCPBase
{
    public delegate void OnConnectChannel(bool success, int channelNum);

    [NonSerialized]
    [HideInInspector]
    public int commServerId = -1;

    public OnConnectChannel OnConnectChannelCallback;

    public class ChannelInfo
    {
        public int Id;
        public int Capacity;
        public int Weight;
        public string Addr;
        public int Port;
    }

    public List<ChannelInfo> ChannelList = new List<ChannelInfo>();

    /// <summary>
    /// Becomes true only on a successful enter response and false on the disconnect hooks. It gates
    /// SendPacketInThread and the ping timeout.
    /// </summary>
    private bool _IsChannelConnected = false;

    /// <summary>
    /// The channel id to restore when an HTTP channel change fails.
    /// </summary>
    private int PrevCommServerId = -1;
    
    DateTime LastPingTime = DateTime.Now;

    /// <summary>
    /// Holds the last instance that ran OnAwake without keeping it reachable, so Instance can
    /// return null.
    /// </summary>
    static System.WeakReference s_Instance = new System.WeakReference(null);

    public override void OnAwake()
    {
        s_Instance.Target = this;
        base.OnAwake();
    }
    
    public static TGTCPCommunity Instance
    {
        get {
            return (TGTCPCommunity)s_Instance.Target;
        }
    }

    public bool IsChannelConnected
    {
        get
        {
            return _IsChannelConnected;
        }
    }

    public void SetChannelInfos(string InChannelInfos)
    {
        ChannelList.Clear();

        // The argument is a JSON array. Each element must carry all five keys with matching types
        // for the casts below to succeed.
        JsonData jsonData = JsonMapper.ToObject(InChannelInfos);

        for (int i = 0; i < jsonData.Count; i++)
        {
            ChannelInfo ch = new ChannelInfo();
            JsonData json = jsonData[i];

            ch.Id = (int)json["channel_id"];
            ch.Capacity = (int)json["channel_capacity"];
            ch.Weight = (int)json["channel_weight"];
            ch.Addr = (string) json["channel_addr"];
            ch.Port = (int) json["channel_port"];

            ChannelList.Add(ch);
        }

        // Sorted by Id ascending, so ids 3, 1, 2 end up as 1, 2, 3.
        ChannelList.Sort((s1, s2) => s1.Id.CompareTo(s2.Id));
    }

    ChannelInfo GetChannelInfo(int channelNum)
    {
        for (int i = 0; i < ChannelList.Count; i++)
        {
            if (channelNum == ChannelList[i].Id)
            {
                return ChannelList[i];
            }
        }

        return null;
    }

    public void OnResponseGetChannelInfo(bool Success, JsonData Recv)
    {
        if (!Success)
            return;

        bool Return = (bool)Recv["ret"];
        if (Return == false)
            return;

        // Channels are stored only when the HTTP call succeeds and "ret" is true. The "channels"
        // value is itself a JSON string.
        if (Recv.HasValue("channels"))
        {
            SetChannelInfos((string) Recv["channels"]);
        }
    }

    public override string ToString()
    {
        return "TGTCPCommunity " + base.ToString();
    }

    public void ResetConnection()
    {
        // -1 together with the cleared address means no automatic reconnect until a new address is
        // set.
        commServerId = -1;
        Disconnect();
    }

    protected override void OnReqDisconnect()
    {
        _IsChannelConnected = false;
    }

    protected override void OnResDisconnect()
    {
        _IsChannelConnected = false;
    }

    public override void OnSocketConnected()
    {
        TGHeroes.TGHeroSlot heroInfo = TGHeroes.Instance.GetHero(TGMasterInfos.Instance.DefaultRaidcharacterIndex);

        // This is the default raid hero's CharacterID, or -1 if there is no such hero.
        int raidTeamSlot = -1;
        if (heroInfo != null)
        {
            raidTeamSlot = heroInfo.CharacterInfo.CharacterID;
        }

        SendPacket((int)C2SPacketEnum.CMD_TGPacketC2SReqLoginCommunity, new TGPacketC2SReqLoginCommunity(TGMasterInfos.Instance.UserUID, TGMasterInfos.Instance.NickName, raidTeamSlot));
    }

    protected override void HandlePackets(PacketData packet)
    {
        switch ((C2SPacketEnum)packet.PacketCode)
        {
            // Every login response is followed by an enter request for the current commServerId.
            case C2SPacketEnum.CMD_TGPacketS2CResLoginCommunity:
                LastPingTime = TGUtil.CurTime();

                ReqEnterChannel(commServerId);
            
                break;
        
            case C2SPacketEnum.CMD_TGPacketS2CResEnterChannel:
                LastPingTime = TGUtil.CurTime();

                TGPacketS2CResEnterChannel packetS2CResEnterChannel = (TGPacketS2CResEnterChannel) packet.PacketBody;
            
                // A failed enter leaves the flag false and does not invoke the callback.
                if (packetS2CResEnterChannel.ret)
                {
                    _IsChannelConnected = true;
                
                    if (OnConnectChannelCallback != null)
                        OnConnectChannelCallback(true, commServerId);
                }
                break;
            
            case C2SPacketEnum.CMD_TGPacketS2CReqPing:
                LastPingTime = TGUtil.CurTime();

                TGPacketS2CReqPing packetS2CReqPing = (TGPacketS2CReqPing) packet.PacketBody;
                SendPacket((int)C2SPacketEnum.CMD_TGPacketC2SResPing, new TGPacketC2SResPing(packetS2CReqPing.pingCount));
                break;
            
            case C2SPacketEnum.CMD_TGPacketS2CNotiUserState:
                break;

            case C2SPacketEnum.CMD_TGPacketS2CNotiRaidInviteFriend:
                if (TGUIWndChat.Instance != null)
                    TGUIWndChat.Instance.AddData((TGPacketS2CNotiRaidInviteFriend) packet.PacketBody);
                break;
            
            case C2SPacketEnum.CMD_TGPacketS2CSystemMessage:
                TGPacketS2CSystemMessage packetS2CSystemMessage = (TGPacketS2CSystemMessage) packet.PacketBody;

                if (packetS2CSystemMessage == null || string.IsNullOrEmpty(packetS2CSystemMessage.message))
                    return;
                
                if (TGUISystemMessage.Instance != null)
                {
                    // The message is added under key 1000. A coroutine on the scene manager then
                    // removes it, with a delay argument of 30.
                    TGUISystemMessage.Instance.AddMsg(1000, packetS2CSystemMessage.message);
                    TGSceneManager.Instance.StartCoroutine(TGUISystemMessage.Instance.DelayRemoveMsg(1000, 30));
                }
                break;
        }
    }

    protected override void OnUpdate()
    {
        if (_IsChannelConnected == false)
            return;
        
        // Example: with the last ping at t, a check at t+61s reconnects. Disconnect clears the
        // address, so it is saved and restored here. The worker then closes the socket, reconnects
        // to the same server and logs in again.
        if (TGUtil.CurTime() - LastPingTime > System.TimeSpan.FromMinutes(1.0))
        {
            string CurrentServerIP = ServerIP;
            int CurrentServerPort = ServerPort;

            Disconnect();

            ServerIP = CurrentServerIP;
            ServerPort = CurrentServerPort;
        }
    }

    public void OnResponseEnterChannel(bool Success, JsonData Recv)
    {
        if (Success == false)
        {
            // Puts back the channel id that ReqConnectChannel replaced.
            commServerId = PrevCommServerId;
            return;
        }

        bool Return = (bool)Recv["ret"];
        if (Return == false)
        {
            commServerId = PrevCommServerId;
            return;
        }

        if (Recv.HasValue("target_channel"))
        {
            int TargetChannelNum = (int)Recv["target_channel"];
            
            // commServerId still holds the requested channel here. When the server assigns a
            // different one and the chat window is shown, the user is told the assigned number.
            if (commServerId > 0 && commServerId != TargetChannelNum)
            {
                if (TGUIWndChat.Instance.IsShow())
                {
                    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, string.Format(Localization.Get("UITextChatEnterFull"), TargetChannelNum), TGUIMsg.MsgType.OK, null, null);
                }
            }

            ChannelInfo targetChannelInfo = GetChannelInfo(TargetChannelNum);

            // For a target missing from ChannelList nothing further happens, and commServerId
            // stays at the requested value.
            if (targetChannelInfo != null)
            {
                // On the same server the channel is entered over the existing connection.
                // Otherwise the address is replaced after Disconnect. The reconnect's login
                // response then enters the target, because commServerId is set to it here.
                if (ServerIP == targetChannelInfo.Addr && ServerPort == targetChannelInfo.Port)
                {
					ReqEnterChannel(TargetChannelNum);
					commServerId = TargetChannelNum;
                }
                else
                {
                    Disconnect();
                    ServerIP = targetChannelInfo.Addr;
                    ServerPort = targetChannelInfo.Port;
                    commServerId = TargetChannelNum;
                }
            }
        }
    }

    public void ReqConnectChannel(int channelNum)
    {
        // 채널 변경
        // 이미 입장한 상태에서는 다른 서버에 접속해야 한다.
        // 먼저 채널 정보를 받아서 서버 정보를 변경시킨다.

        if (commServerId == channelNum)
        {
            TGUIWndChat.Instance.ChannelInputRoot.SetActive(false);
        }
        else
        {
            PrevCommServerId = commServerId;
            commServerId = channelNum;
            TGWWW.Instance.RequestHttp(new TGPacketEnterChannel(channelNum), OnResponseEnterChannel, false);
        }
    }

    public void ReqEnterChannel(int channelNum)
    {
        commServerId = channelNum;
        SendPacket((int)C2SPacketEnum.CMD_TGPacketC2SReqEnterChannel, new TGPacketC2SReqEnterChannel((short)channelNum));
    }

    protected override bool InitSocketInThread()
    {
        if (string.IsNullOrEmpty(ServerIP))
            return false;

        if (Socket.Connect(ServerIP, ServerPort) == false)
        {
            return false;
        }

        return true;
    }

    protected override void SendPacketInThread()
    {
        // Before a channel is confirmed, at most one packet goes out per pass: the first login or
        // enter packet in the queue. For a queue of [X, login], login is sent and X waits until
        // the channel is confirmed.
        if (_IsChannelConnected == false)
        {
            for (int i = 0; i < SendPacketsQue.Count; i++)
            {
                PacketData packet = SendPacketsQue[i];

                if (packet.PacketCode == (int) C2SPacketEnum.CMD_TGPacketC2SReqLoginCommunity ||
                    packet.PacketCode == (int) C2SPacketEnum.CMD_TGPacketC2SReqEnterChannel)
                {
                    Socket.Send(packet.PacketCode, packet.PacketBody);
                    SendPacketsQue.RemoveAt(i);
                    break;
                }
            }
        }
        else
        {
            for (int i = 0; i < SendPacketsQue.Count; i++)
            {
                PacketData packet = SendPacketsQue[i];

                Socket.Send(packet.PacketCode, packet.PacketBody);
            }

            SendPacketsQue.Clear();
        }
    }
}
