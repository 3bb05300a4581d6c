using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using LitJson;

public class TGWWW :  MonoBehaviour {
    [NonSerialized][HideInInspector]
    public bool AuthKeyFailed;
    TGAES m_Aes;

    private bool ReqReLogin;
    private string requestURL;
    private bool ForceShowRing;
    private int ForceShowRingPacketID = -1;
    private bool IsPacketSendingQueWorking;
    private bool IsConnectSuccess;
    private bool GetUserCheckMsg;
    private List<PacketQueData> PacketQue = new List<PacketQueData>();

    #region Singleton Class Members

    private static WeakReference s_Instance = new WeakReference(null);

    static public TGWWW Instance {
        get
        {
            return ((TGWWW) s_Instance.Target);
        }
    }

    public TGWWW() : base()
    {
        m_Aes   =   new TGAES();
    }

    void Awake() {
        s_Instance.Target = this;
    }

    #endregion

    public delegate void OnResponseDelegate(bool Success, JsonData Recv);

    private struct PacketQueData
    {
        private static int PacketID = 0;
        public int ID;
        public TGPacketBase PacketBase;
        public OnResponseDelegate Delegate;
        public bool ShowRing;

        public static int GetNewID() { if (PacketID >= int.MaxValue) PacketID = 0; return ++PacketID; }
    }

    void Start() {
        PrepareGameServer();
    }

    /// <summary>
    /// 게임 서버 정보 체크.
    /// </summary>
    void PrepareGameServer(){
        requestURL = "http://" + RalnoNorInterface.Instance.ServerIP + ":" + RalnoNorInterface.Instance.ServerPort.ToString();
    }

    string GetData (WWW www) {
        return www.text;
    }

    bool IsCanSendMultiple(string InCommand)
    {
        if (InCommand.Equals("move")) return true;
        if (InCommand.Equals("cheat_one")) return true;
        if (InCommand.Equals("save_party")) return true;
        if (InCommand.Equals("sync_battle")) return true;
        if (InCommand.Equals("quest_update")) return true;
        
        return false;
    }

    bool IsIgnoreError(string InCommand)
    {
        if (InCommand.Equals("sync_battle")) return true;
        return false;
    }

    public void RequestHttp (TGPacketBase InPacketBase, OnResponseDelegate InDelegate = null, bool InShowRing = false)
    {
        if (AuthKeyFailed) {
#if UNITY_EDITOR
            TGLogHandler.DebugLog ("AuthKeyFailed <TGWWW.cs>", TGLog.LogType.Packet);
#endif
            return;
        }

        if (!IsCanSendMultiple(InPacketBase.Command))
            for (int i = 0; i < PacketQue.Count; i++)
                if (PacketQue[i].PacketBase.Command.Equals(InPacketBase.Command)) return;

        PacketQueData NewPacketQueData = new PacketQueData();
        NewPacketQueData.ID = PacketQueData.GetNewID();
        NewPacketQueData.PacketBase = InPacketBase;
        NewPacketQueData.Delegate = InDelegate;

        if (InShowRing && IsPacketSendingQueWorking)
        {
            if (!TGWaitRing.Instance.IsShow()) TGWaitRing.Instance.Show("UIMsgCommWithServer", true);

            ForceShowRing = true;
            ForceShowRingPacketID = NewPacketQueData.ID;
        }
        NewPacketQueData.ShowRing = InShowRing;

        PacketQue.Add(NewPacketQueData);

        if (!IsPacketSendingQueWorking) StartCoroutine(PacketSendingRoutine());
    }

    IEnumerator PacketSendingRoutine()
    {
        IsPacketSendingQueWorking = true;

        while (PacketQue.Count > 0)
        {
            IsConnectSuccess = false;
            yield return StartCoroutine(RequestCoroutine(PacketQue[0].PacketBase, PacketQue[0].Delegate, PacketQue[0].ShowRing));

            if (ForceShowRing)
            {
                if (ForceShowRingPacketID == PacketQue[0].ID)
                {
                    TGWaitRing.Instance.Hide();
                    ForceShowRing = false;
                    ForceShowRingPacketID = -1;
                }
            }

            if (AuthKeyFailed) {
                IsPacketSendingQueWorking = false;
                PacketQue.Clear();
                yield break;
            }

            if (IsConnectSuccess) {
                PacketQue.RemoveAt(0);
            } else {
                if (IsIgnoreError(PacketQue[0].PacketBase.Command))
                {
                    PacketQue.RemoveAt(0);
                    continue;
                }
                GetUserCheckMsg = false;
                OnReConnect();
                while (!GetUserCheckMsg) yield return TGUtil.WaitForEndOfFrame;

                if (ReqReLogin) {
                    IsPacketSendingQueWorking = false;
                    PacketQue.Clear();
                    ReqReLogin = false;
                    yield break;
                }

                PacketQueData DelayPacketQueData = PacketQue[0];
                DelayPacketQueData.ShowRing = true;
                PacketQue[0] = DelayPacketQueData;
            }
        }

        IsPacketSendingQueWorking = false;
    }

    public void OnOkReconnect() {
        GetUserCheckMsg = true;
    }
    public void OnCancelReconnect() {
        TGWndOpenHelper.Instance.ShowConfirmWnd("",
                                                Localization.Get("UIMsgReStart"),
                                                TGUIMsg.MsgType.OK_CANCEL,
                                                OnReStart, OnReConnect,
                                                Localization.Get("UIOk"), Localization.Get("UINo"), 0, TGUIMsg.MoneyViewTpye.None,
                                                OnReConnect);
    }
    public void OnReStart() {
        TGSceneManager.Instance.OnLogout(false);
        GetUserCheckMsg = true;
        ReqReLogin = true;
    }
    public void OnReConnect() {
        TGWndOpenHelper.Instance.ShowConfirmWnd("",
                                                "UIMsgCheckReconnectServer",
                                                TGUIMsg.MsgType.OK_CANCEL,
                                                OnOkReconnect, OnCancelReconnect,
                                                Localization.Get("UIReconnect"), Localization.Get("UICancel"), 0, TGUIMsg.MoneyViewTpye.None,
                                                OnCancelReconnect);
    }

    public IEnumerator RequestCoroutine (TGPacketBase InPacketBase, OnResponseDelegate InDelegate, bool InShowRing)
    {
        if (InShowRing)
            TGWaitRing.Instance.Show("UIMsgCommWithServer", true);

        if (ForceShowRing && !TGWaitRing.Instance.IsShow()) TGWaitRing.Instance.Show("UIMsgCommWithServer", true);

        JsonWriter json = new JsonWriter();

        json.WriteObjectStart();
        InPacketBase.Encrypt(ref json);
        json.WriteObjectEnd();

        TGLogHandler.DebugLog("[HTTP Send] " + json.ToString(), TGLog.LogType.Packet);

        byte[] Data = System.Text.Encoding.UTF8.GetBytes (m_Aes.Encrypt (json.ToString ()));
        using (WWW www = new WWW (requestURL, Data)) {

            yield return www;

            try {
                if (InShowRing) TGWaitRing.Instance.Hide();

                if (www.error != null)
                {
                    IsConnectSuccess = false;
                }
                else {
                    IsConnectSuccess = true;

                    string RecvData = GetData (www);
                    JsonData JsonData = JsonMapper.ToObject (m_Aes.Decrypt (RecvData));

                    if (ProcessError (JsonData)) {
                        AuthKeyFailed   =   true;
                        TGSceneManager.Instance.OnLogout(false);
                        yield break;
                    }

                    if (AuthKeyFailed) {
                        yield break;
                    }

                    if (InDelegate != null) {
                        if (JsonData.HasValue("servertime"))     TGUtil.InitServerTime(DateTime.Parse((string)JsonData["servertime"]));
                        if (!JsonData.HasValue("ret")) InDelegate.Invoke(false, JsonData);
                        else                           InDelegate.Invoke((bool)JsonData["ret"], JsonData);
                    }

                }
            }
            catch {
                if (InShowRing) TGWaitRing.Instance.Hide();
                if (InDelegate != null) InDelegate.Invoke(false, new JsonData());
            }
        }
    }

    public bool ProcessError(JsonData JsonData) {

        if (JsonData.HasValue("error_string"))
        {
            JsonData Json = JsonData["error_string"];
            if (Json != null && Json.IsString) {
                
                if (((string)JsonData["error_string"]).Equals("UIMsgAuthFail"))
                {
                    // 게임 서버 상태 체크.
                    if (JsonData.HasValue("is_maintenance"))
                    {
                        if ((int)JsonData["is_maintenance"] == 1)
                        {
                            TGWndOpenHelper.Instance.ShowConfirmWnd("UIWarrning", "UIMsgErrCheckServer", TGUIMsg.MsgType.OK, new TGUIMsg.OkDelegate(() => {
                                Application.Quit();
                            }), null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
                            return false;
                        }
                    }

                    return true;
                }
                
                string ErrMsg = (string)JsonData["error_string"];
                TGLogHandler.DebugLog("[HTTP Error] " + ErrMsg, TGLog.LogType.Packet);

                HandleErrorMessages(ErrMsg);
                return false;
            }
        }

        return false;
    }

    void HandleErrorMessages (string ErrorMessage)
    {
        if (ErrorMessage == "UIMsgCanNotFindFriend")
        {
            TGUserData user = TGWndBattleSupportSelect.Instance.GetSelectedFriend();
            if (user != null)
            {
                TGUserManager.Instance.Friends.Remove(user.UserUID);
                TGWndBattleSupportSelect.Instance.Restore();
            }
        }
        else if (ErrorMessage == "UIMsgHeroLimitReached")
        {
            TGWndOpenHelper.Instance.ShowExtendWnd(null, "UIExtendHero", 1);
        }
        else if (ErrorMessage == "UIMsgEquipLimitReached")
        {
            TGWndOpenHelper.Instance.ShowExtendWnd(null, "UIExtendEquip", 2);
        }
        else if (ErrorMessage == "UIMsgMaterialLimitReached")
        {
            TGWndOpenHelper.Instance.ShowExtendWnd(null, "UIExtendMaterial", 3);
        }
        else if (ErrorMessage == "UIMsgNotOnStage")
        {
            if (TGBattle.Instance) TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.GotoWorld(false));
            else
            {
                AuthKeyFailed = true;
                TGSceneManager.Instance.OnLogout(false);
            }
        }
        else if (ErrorMessage == "UIMsgCanNotUseFriend" ||
             ErrorMessage == "UIMsgAccountNotExist" ||
             ErrorMessage == "UIMsgBuildingCountLimit" ||
             ErrorMessage == "UIMsgAlreadyHasForge" ||
             ErrorMessage == "UIMsgMissionNoCondition" ||
             ErrorMessage == "UIMsgEquipItemIncludeEquipped" ||
             ErrorMessage == "UIFriendLimitFollow" ||
             ErrorMessage == "UIFriendLimitFollower" ||
             ErrorMessage == "UIMsgEventScheduleIsNotValid" ||
             ErrorMessage == "UIMsgBlacklist" ||
             ErrorMessage == "UIMsgAlreadyMaxAPoint" ||
             ErrorMessage == "UIMsgAlreadyMaxBPoint")
        {
            TGUIMsg.OkDelegate OpenDelegate = null;
            if (ErrorMessage == "UIFriendLimitFollower" || ErrorMessage == "UIFriendLimitFollow")
            {
                if (TGWndWin.Instance)
                    OpenDelegate = delegate { TGWndWin.Instance.OnCancelAddFollow(); };
            }

            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, ErrorMessage, TGUIMsg.MsgType.OK, OpenDelegate, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
        }
    }
}
