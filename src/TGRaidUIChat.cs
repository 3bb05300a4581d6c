/*
 * Shows fixed-phrase chat balloons for up to four raid party slots, in the raid room window or in
 * battle, depending on which component sits on the same object. OnAwake finds the chat toggle and
 * the phrase buttons and numbers the phrases from 1. Tapping a phrase calls SendChat, which relays
 * the number through TGRaidManager and shows it locally through OnRecv. OnRecv also receives
 * relayed messages: it sets the balloon text and restarts the slot's OnChat coroutine. That
 * coroutine pops the balloon in, keeps it for five seconds (following the party slot in battle),
 * then shrinks and hides it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGRaidUIChat : MonoBehaviour {
    private enum OnWndType {
        NONE = 0,
        WndRaidRoom = 1,
        InGame = 2,
    }

    /// <summary>
    /// Set once in OnAwake. With NONE, InitBalloon binds no balloons and FindMyIndex returns -1, so
    /// nothing is sent.
    /// </summary>
    private OnWndType CurWndType;

    private UIButton ChatOnBtn;
    public GameObject ChatSelectWnd;
    private List<UIButton> Chatpatterns = new List<UIButton>();
    /// <summary>
    /// Phrase number of the last tapped phrase button, or -1 when none is pending; OnRecv puts it
    /// back to -1.
    /// </summary>
    private int SelectPattern = -1;

    private const int MAXSLOT = 4;
    public GameObject[] BalloonObj = new GameObject[MAXSLOT];
    /// <summary>
    /// One iterator per slot, kept so OnRecv can stop a slot's running balloon before starting a
    /// new one.
    /// </summary>
    private IEnumerator[] BalloonRoutine = new IEnumerator[MAXSLOT];

    /// <summary>
    /// Not a Unity message: it runs only when InitBalloon finds ChatSelectWnd still null, so the
    /// first InitBalloon call performs this setup.
    /// </summary>
    private void OnAwake() {
        if (gameObject.transform.GetComponent<TGWndRaidRoom>())
            CurWndType = OnWndType.WndRaidRoom;
        else if (gameObject.transform.GetComponent<TGRaidUI>())
            CurWndType = OnWndType.InGame;
        else
            CurWndType = OnWndType.NONE;

        // Creating OnChat iterators does not run their bodies, so BalloonObj may still be empty
        // here; this only gives StopCoroutine in OnRecv a value for slots that never chatted.
        for (int i = 0; i < BalloonRoutine.Length; ++i)
            BalloonRoutine[i] = OnChat(i);

        ChatOnBtn = TGUtil.GetChild(transform, "ChatIcon_back").GetComponent<UIButton>();
        ChatOnBtn.gameObject.SetActive(true);

        ChatSelectWnd = TGUtil.GetChild(transform, "Chat_back");
        ChatSelectWnd.transform.parent.gameObject.SetActive(true);
        ChatSelectWnd.gameObject.SetActive(false);

        EventDelegate.Set(ChatOnBtn.onClick, delegate () {
            ChatSelectWnd.SetActive(!ChatSelectWnd.activeSelf);
        });

        // Only children with a UIButton take a number, so children [button, label, button] give
        // phrases 1 and 2.
        int stringTableOffset = 0;
        for (int i = 0; i < ChatSelectWnd.transform.childCount; ++i) {
            UIButton temp = ChatSelectWnd.transform.GetChild(i).GetComponent<UIButton>();
            if (temp == null)
                continue;
            Chatpatterns.Add(temp);
            Chatpatterns[Chatpatterns.Count - 1].GetComponentInChildren<UILabel>().text = string.Format("RaidFixChatting_{0}", ++stringTableOffset);

            // Copied into a loop-local so each click handler keeps its own number; capturing
            // stringTableOffset, declared outside the loop, would give every button the final
            // count.
            int selectn = stringTableOffset;
            EventDelegate.Set(Chatpatterns[Chatpatterns.Count - 1].onClick, delegate () {
                SelectPattern = selectn;
                SendChat();
            });
        }
    }

    /// <summary>
    /// Binds BalloonObj to the current window's four balloons and hides them, removing any leftover
    /// TweenScale so an old tween cannot resize them.
    /// </summary>
    public void InitBalloon() {
        if (ChatSelectWnd == null)
            OnAwake();

        ChatSelectWnd.gameObject.SetActive(false);

        switch (CurWndType) {
            case OnWndType.WndRaidRoom:
                for (int i = 0; i < MAXSLOT; ++i) {
                    BalloonObj[i] = TGUtil.GetChild(TGWndRaidRoom.Instance.RaidUsers[i].GrpHeroInfo.transform.parent.transform, "Chat_TextBox").gameObject;
                    Destroy(BalloonObj[i].GetComponent<TweenScale>());
                    BalloonObj[i].SetActive(false);
                }
                break;
            case OnWndType.InGame:
                for (int i = 0; i < MAXSLOT; ++i) {
                    // In battle, slot i uses child i of "Grp_Chat_TextBox".
                    Transform GrpChatBox = TGUtil.GetChild(TGBattleUI.Instance.UIWndBattleRoot.transform, "Grp_Chat_TextBox").transform;
                    BalloonObj[i] = GrpChatBox.GetChild(i).gameObject;
                    Destroy(BalloonObj[i].GetComponent<TweenScale>());
                    BalloonObj[i].SetActive(false);
                }
                break;
        }
    }

    /// <summary>
    /// Returns the local player's position in the current window's user list, or -1 when not found;
    /// that position is also the balloon slot.
    /// </summary>
    private int FindMyIndex() {
        int myIndex = -1;
        switch (CurWndType) {
            case OnWndType.WndRaidRoom:
                for (int i = 0; i < TGWndRaidRoom.Instance.RaidUsers.Count; ++i)
                    if (TGWndRaidRoom.Instance.RaidUsers[i].UserUID == TGMasterInfos.Instance.UserUID) {
                        myIndex = i;
                        break;
                    }
                break;
            case OnWndType.InGame:
                for (int i = 0; i < TGRaidManager.Instance.RaidRoomUsers.Count; ++i)
                    if (TGRaidManager.Instance.RaidRoomUsers[i].userUid == TGMasterInfos.Instance.UserUID) {
                        myIndex = i;
                        break;
                    }
                break;
        }
        return myIndex;
    }

    /// <summary>
    /// Shows the phrase on the player's own balloon at once instead of waiting for the relay to
    /// return it.
    /// </summary>
    private void SendChat() {
        if (SelectPattern >= 0) {
            ChatOnBtn.gameObject.SetActive(true);
            ChatSelectWnd.SetActive(false);
            int myIndex = FindMyIndex();
            if (myIndex == -1)
                return;
            TGRaidManager.Instance.ReqC2CSendRelayRaidChat(myIndex, SelectPattern);
            OnRecv(myIndex, SelectPattern);
        }
    }

    private IEnumerator OnChat(int UserIndex = -1) {
        int AssignIndex = UserIndex;
        // Destroy takes effect at the end of the frame, so the wait below lets the old tween go
        // before TweenScale.Begin runs on the object.
        Destroy(BalloonObj[AssignIndex].GetComponent<TweenScale>());

        yield return TGUtil.WaitForEndOfFrame;

        Vector3 slotPos = Vector3.zero;

        BalloonObj[AssignIndex].transform.localScale = Vector3.zero;
        BalloonObj[AssignIndex].SetActive(true);
        TweenScale ScaleTween = TweenScale.Begin(BalloonObj[AssignIndex].gameObject, 0.6f, Vector3.one);
        ScaleTween.animationCurve = TGCurves.Instance.RaidChatCurve;
        ScaleTween.method = UITweener.Method.BounceIn;

        float waittime = 0.0f;
        // Unscaled time keeps the five-second display independent of Time.timeScale.
        while (waittime < 5.0f) {
            waittime += Time.unscaledDeltaTime;

            //위치변경이 필요하다면 (인게임일 경우만) 슬롯위치를 대입함.
            if (CurWndType == OnWndType.InGame) {
                Vector3 offset = new Vector3(0, 6, 0);
                slotPos = TGBattleSlotManager.Instance.GetSlotPos(TGSlotPosition.PartyPositions[AssignIndex]) + offset;
                Vector3 screenPos = TGUtil.GetPosInScreen(slotPos);

                //타원 형태로 잘라서 조정
                float Scale = Screen.height / TGGlobal.DefaultScreenHeight;
                // Radii are 0.75 and 0.35 of Screen.height / Scale; if that value is 720, they are
                // 540 and 252.
                float LongRadius = (Screen.height / Scale) * 0.75f;
                float shortRadius = (Screen.height / Scale) * 0.35f;
                float shortRadiusSq = shortRadius * shortRadius;
                float longRadiusSq = LongRadius * LongRadius;

                // A point outside the ellipse is pulled back along its ray onto it, since weight =
                // ab / sqrt(a²y² + b²x²). With radii 540 and 252, the point (1080, 0) gets weight
                // 540·252 / (252·1080) = 0.5 and lands at (540, 0).
                if (screenPos.x * screenPos.x / longRadiusSq + screenPos.y * screenPos.y / shortRadiusSq > 1.0f) {
                    float weight = (LongRadius * shortRadius) / Mathf.Sqrt(longRadiusSq * screenPos.y * screenPos.y + shortRadiusSq * screenPos.x * screenPos.x);
                    screenPos.x *= weight;
                    screenPos.y *= weight;
                }

                BalloonObj[AssignIndex].transform.localPosition = screenPos;
            }
            yield return TGUtil.WaitForEndOfFrame;
        }

        BalloonObj[AssignIndex].transform.localScale = Vector3.one;
        TweenScale EndScaleTween = TweenScale.Begin(BalloonObj[AssignIndex].gameObject, 0.33f, Vector3.zero);
        EndScaleTween.method = UITweener.Method.EaseInOut;
        EventDelegate.Set(EndScaleTween.onFinished, delegate () {
            Destroy(BalloonObj[AssignIndex].GetComponent<TweenScale>());
            BalloonObj[AssignIndex].SetActive(false);
        });
    }

    public void OnRecv(int UserIdx, int SelectPattern) {
        if (isActiveAndEnabled) {
            int curIdx = UserIdx;
            switch (CurWndType) {
                case OnWndType.WndRaidRoom:
                    BalloonObj[curIdx].GetComponentInChildren<UILabel>().text = string.Format("RaidFixChatting_{0}", SelectPattern);
                    break;
                case OnWndType.InGame:
                    TGUtil.GetChild(BalloonObj[curIdx].transform, "sprBG").GetComponentInChildren<UILabel>().text = string.Format("RaidFixChatting_{0}", SelectPattern);
                    TGUtil.GetChild(BalloonObj[curIdx].transform, "grp_user_name").GetComponentInChildren<UILabel>().text = TGRaidManager.Instance.RaidRoomUsers[curIdx].userName;
                    break;
            }

            this.SelectPattern = -1;

            // Replacing the iterator restarts the slot's five-second timer, so a new message from
            // the same player replaces the current balloon instead of stacking.
            StopCoroutine(BalloonRoutine[curIdx]);
            BalloonRoutine[curIdx] = OnChat(curIdx);
            StartCoroutine(BalloonRoutine[curIdx]);
        }
    }
}
