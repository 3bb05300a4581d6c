/*
 * Runs the holy tower popup, a vertical reel of buff labels that spins to the buff the server
 * picked. Show or Restore turns the root on and lays the reel out at a random entry.
 * OnReqStartSpin checks the tower's cooldown and then sends the action request. On success,
 * OnRecvHolyTowerAction starts the StartSpin coroutine, which scrolls the reel in three eased
 * phases, then shows the result and applies the server data. NowPlayingAni is set for the whole
 * spin and blocks both back navigation and a second request.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class TGUIWndHolyTower : TGWndBase
{
    /// <summary>
    /// Holds the last instance created in Awake without keeping it alive, so Instance is null
    /// before any Awake or after the object is collected.
    /// </summary>
    private static WeakReference s_Instance = new WeakReference(null);

    private GameObject RootObject;
    private GameObject EffectRoot;

    private TGHolyTownManager.HolyTownBuildingData BuildingData;

    private bool NowPlayingAni = false;

    public List<GameObject> Items = new List<GameObject>();
    public int ItemsGap = 80;
    /// <summary>
    /// Index into Actions of the entry shown at the reel's centre. While spinning it goes far
    /// negative, and ResetItems wraps it back into range.
    /// </summary>
    private int CurIndex = -1;

    #region MonoBehaviour 함수

    void Awake()
    {
        s_Instance.Target = this;

        IsPopup = true;

        RootObject = TGUtil.GetChild(transform, "root");
        EffectRoot = TGUtil.GetChild(transform, "EffectRoot");
    }

    void OnDestroy()
    {

    }

    #endregion MonoBehaviour 함수

    public void Show(GameObject InPrevWindow, TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
    {
        base.Show();

        BuildingData = InHolyTownBuildingData;

        RootObject.SetActive(true);

        Refresh();
    }

    public override void Hide()
    {
        // 비활성화
        base.Hide();

        RootObject.SetActive(false);
    }

    /// <summary>
    /// Back is ignored while the spin runs, so the window cannot close before its result is shown
    /// and applied.
    /// </summary>
    public override void OnBack()
    {
        if (NowPlayingAni)
            return;

        Close();
    }

    public override void Restore()
    {
        base.Restore();

        RootObject.SetActive(true);

        Refresh();
    }

    public void Close()
    {
        TGUITopBar.Instance.OnBackCallback();
    }

    /// <summary>
    /// A positive remaining cooldown shows a time-limit message instead of sending the request.
    /// </summary>
    public void OnReqStartSpin()
    {
        if (NowPlayingAni)
            return;

        EffectRoot.SetActive(false);

        TimeSpan ts = TGHolyTownManager.Instance.GetRemainHolyTowerTime();
        if (ts.Ticks > 0)
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd("UIHolyInfo",
                    string.Format(Localization.Get("UIMsgCantUseDueToTimeLimit"), TGGlobal.GetRemainTime(ts)),
                    TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0,
                    TGUIMsg.MoneyViewTpye.None, null);
            return;
        }

        TGHolyTownManager.Instance.ReqHolyTowerAction(
            BuildingData.BuildingID,
            OnRecvHolyTowerAction);
    }

    /// <summary>
    /// Failures are ignored here. On success, only the first building whose table index equals the
    /// configured holy tower index gets its action state reset.
    /// </summary>
    private void OnRecvHolyTowerAction(bool success, TGHolyTownManager.HolyTownBuildingData buildingData, string action, JsonData Recv)
    {
        if (success)
        {
            // 타워 버튼을 다시 enable 시킴
            foreach (GameObject aObj in TGHolyTownSystem.Instance.BuildingDatas.Values)
            {
                TGHolyTownBuilding aBuilding = aObj.GetComponentInChildren<TGHolyTownBuilding>();
                if (aBuilding != null)
                {
                    if (aBuilding.HolyTownBuildingData.Table.Index == TGHolytownconstTable.Instance.MainConsts.HolyTowerIndex)
                    {
                        aBuilding.ResetActionState();
                        break;
                    }
                }
            }

            // Enum.Parse throws if the action name is not a HolyTowerBuffs member. The enum's
            // numeric value is then used as the index into Actions.
            TGEnums.HolyTowerBuffs aHolyTowerActionType = (TGEnums.HolyTowerBuffs)Enum.Parse(typeof(TGEnums.HolyTowerBuffs), action);

            StartCoroutine(StartSpin((int)aHolyTowerActionType, Recv));
        }
    }

    private void Refresh()
    {
        // Unity's integer Random.Range excludes the upper bound, so this picks a valid index from
        // 0 to Count - 1.
        CurIndex = UnityEngine.Random.Range(0, TGHolytownconstTable.Instance.MainConsts.HolyTowerActions.Actions.Count);

        ResetItems(CurIndex, 0f);
    }

    /// <summary>
    /// Item i is placed at y = 2*gap - i*gap - AddY, so item 2 sits at y = 0 and shows the entry at
    /// InIndex. With needResetText false, only positions change and the labels keep their text.
    /// </summary>
    private void ResetItems(int InIndex, float AddY, bool needResetText = true)
    {
        int aIndex = InIndex - 2;
        // C# % keeps the sign of the dividend, so negative values need one correction. For
        // example, Count 10 and InIndex -35 give -37 % 10 = -7, which becomes 3.
        aIndex %= TGHolytownconstTable.Instance.MainConsts.HolyTowerActions.Actions.Count;
        if (aIndex < 0)
            aIndex += TGHolytownconstTable.Instance.MainConsts.HolyTowerActions.Actions.Count;

        for (int i = 0; i < Items.Count; i++)
        {
            if (needResetText)
            {
                TGHolytownconstTable.Consts.sHolyTowerActions.sAction aAction = TGHolytownconstTable.Instance.MainConsts.HolyTowerActions.Actions[aIndex];

                Items[i].GetComponentInChildren<UILabel>().text = GetHolyTowerBuffString(aAction, null);
            }
            Items[i].transform.localPosition = Vector3.up * ItemsGap * 2 + Vector3.down * ItemsGap * i + Vector3.down * AddY;

            ++aIndex;
            if (aIndex >= TGHolytownconstTable.Instance.MainConsts.HolyTowerActions.Actions.Count)
                aIndex = 0;
        }
    }

    /// <summary>
    /// Writes into the shared TGUtil.sb1 builder after clearing it, and returns a fresh string.
    /// </summary>
    private string GetHolyTowerBuffString(TGHolytownconstTable.Consts.sHolyTowerActions.sAction InAction, JsonData Recv)
    {
        TGUtil.sb1.Length = 0;
        switch (InAction.Type)
        {
            case TGEnums.HolyTowerBuffs.ADDGOLD:              // 크론  : ConsHolyTowerActions "Count"
                TGUtil.sb1.Append(TGUtil.GetThousandComma(InAction.Count));
                TGUtil.sb1.Append(" ");
                TGUtil.sb1.Append(Localization.Get("UICrone"));
                TGUtil.sb1.Append("!");
                break;
            case TGEnums.HolyTowerBuffs.ADDGODSTONE:          // 신석 :  ConsHolyTowerActions "Count"
                TGUtil.sb1.Append(TGUtil.GetThousandComma(InAction.Count));
                TGUtil.sb1.Append(" ");
                TGUtil.sb1.Append(Localization.Get("UIGodStone"));
                TGUtil.sb1.Append("!");
                break;
            case TGEnums.HolyTowerBuffs.ADDSUPERGODSTONE:      // 만돌 :  ConsHolyTowerActions "Count"
                TGUtil.sb1.Append(TGUtil.GetThousandComma(InAction.Count));
                TGUtil.sb1.Append(" ");
                TGUtil.sb1.Append(Localization.Get("UIMandole"));
                TGUtil.sb1.Append("!");
                break;
            case TGEnums.HolyTowerBuffs.ADDFRIENDSHIPONE:       // 1명 우정도 :  서버에서 온 캐릭명
                string aCharName = string.Empty;

                // Recv["heros"] is itself a JSON string. Only the first hero's characterindex is
                // read. The reel labels pass a null Recv, so they always show the generic text
                // without a name.
                if (Recv != null && Recv.HasValue("heros"))
                {
                    JsonData aHeros = JsonMapper.ToObject((string)Recv["heros"]);
                    int aCharIndex = (int)(aHeros[0]["characterindex"]);
                    if (TGCharsTable.Instance.GetCharacter(aCharIndex) != null)
                        aCharName = Localization.Get(TGCharsTable.Instance.GetCharacter(aCharIndex).NameSID);
                }

                if(string.IsNullOrEmpty(aCharName))
                    TGUtil.sb1.Append(string.Format(Localization.Get("UITowerBuffFriendOne"), TGHolytownconstTable.Instance.MainConsts.HolyTowerActions.Actions[3].Count));
                else
                    TGUtil.sb1.Append(string.Format(Localization.Get("UITowerBuffFriendOneResult"), aCharName, TGHolytownconstTable.Instance.MainConsts.HolyTowerActions.Actions[3].Count));
                break;
            case TGEnums.HolyTowerBuffs.ADDFRIENDSHIPALL:        // 모든 캐릭터 우정도 증가
                TGUtil.sb1.Append(string.Format(Localization.Get("UITowerBuffFriendAll"), TGHolytownconstTable.Instance.MainConsts.HolyTowerActions.Actions[4].Count));
                break;
            case TGEnums.HolyTowerBuffs.ADDAP:     // AP 회복
                TGUtil.sb1.Append(string.Format(Localization.Get("UITowerBuffGetAP"), InAction.Count));
                break;
            case TGEnums.HolyTowerBuffs.ADDBP:     // BP 회복
                TGUtil.sb1.Append(string.Format(Localization.Get("UITowerBuffGetBP"), InAction.Count));
                break;
            case TGEnums.HolyTowerBuffs.ADDGOLDBUFF:     // 골드획득량 버프
                TGUtil.sb1.Append(Localization.Get("UITowerBuffGoldBuff"));
                break;
            case TGEnums.HolyTowerBuffs.ADDEXPBUFF:     // 경험치획득량 버프
                TGUtil.sb1.Append(Localization.Get("UITowerBuffExpBuff"));
                break;
            case TGEnums.HolyTowerBuffs.ADDDROPRATE:     // 장비 드랍율 버프
                TGUtil.sb1.Append(Localization.Get("UITowerBuffDropRate"));
                break;
        }
        
        return TGUtil.sb1.ToString();
    }

    /// <summary>
    /// processedTime advances by half of deltaTime per frame, so phases one and two each take about
    /// four seconds and phase three about 0.6 seconds.
    /// </summary>
    private IEnumerator StartSpin(int InSelIndex, JsonData Recv)
    {
        NowPlayingAni = true;

        TGEventManager.Instance.EnableEventUI();
        
        int ActionCount = TGHolytownconstTable.Instance.MainConsts.HolyTowerActions.Actions.Count;

        float processedTime = 0f;
        int StartIndex = CurIndex;

        // Int32.MaxValue never equals an index, so the first frame of each phase always rewrites
        // the labels.
        int lastItemIndex = Int32.MaxValue;
        while (true)
        {
            // Distance grows as t squared, so the reel speeds up. For example, with Count 10 and
            // gap 80, t = 1 gives 800, which is ten entries back from StartIndex with no sub-gap
            // offset.
            float curDist = processedTime * processedTime * ActionCount * ItemsGap;
            CurIndex = StartIndex - (int)(curDist / ItemsGap);
            if (lastItemIndex != CurIndex)
                ResetItems(CurIndex, curDist % ItemsGap, true);
            else
                ResetItems(CurIndex, curDist % ItemsGap, false);

            yield return null;

            if (processedTime >= 2f)
                break;
            processedTime += Time.deltaTime * 0.5f;

            lastItemIndex = CurIndex;
        }

        lastItemIndex = Int32.MaxValue;
        // Starting at t = -2 makes the slope of (4 - t²) equal 4 at the start, matching phase
        // one's final slope 2t = 4, so the speed carries over. It falls to zero at t = 0.
        processedTime = -2f + Time.deltaTime * 0.5f;
        float TotalDist = 4 * ActionCount * ItemsGap;
        CurIndex = StartIndex - (int)(TotalDist / ItemsGap);
        // The extra travel needed to reach InSelIndex, plus Count - 1 entries so that it stays
        // positive.
        int LastDist = ((StartIndex - InSelIndex) + ActionCount - 1) * ItemsGap;
        while (true)
        {
            float curDist = TotalDist +
                            (4f - (processedTime * processedTime)) * ActionCount * ItemsGap +
                            LastDist * (2f + processedTime) / 2f +
                            ItemsGap + (4.5f / 10) * ItemsGap * (2f + processedTime) / 2f;
            CurIndex = StartIndex - (int)(curDist / ItemsGap);
            if (lastItemIndex != CurIndex)
                ResetItems(CurIndex, curDist % ItemsGap, true);
            else
                ResetItems(CurIndex, curDist % ItemsGap, false);

            yield return null;

            if (processedTime >= 0f)
                break;
            processedTime += Time.deltaTime * 0.5f;

            lastItemIndex = CurIndex;
        }

        processedTime = -0.3f;
        while (true)
        {
            // t goes from -0.3 to 0, so the t² * 5 * gap term shrinks from 0.45 gap to 0 and the
            // reel eases back slightly. The sum of the other terms is a whole number of gaps, so
            // AddY ends at exactly 0.
            float curDist = TotalDist + LastDist +
                            4 * ActionCount * ItemsGap +
                            (processedTime * processedTime) * 5f * ItemsGap;
            CurIndex = StartIndex - (int)(curDist / ItemsGap);
            ResetItems(CurIndex, curDist % ItemsGap, false);

            yield return null;

            if (processedTime >= 0f)
                break;
            processedTime += Time.deltaTime * 0.5f;

            lastItemIndex = CurIndex;
        }

        // Snaps the centre entry to the chosen action before its text is built and the reel is
        // redrawn.
        CurIndex = InSelIndex;

        string aMsg = GetHolyTowerBuffString(TGHolytownconstTable.Instance.MainConsts.HolyTowerActions.Actions[CurIndex], Recv);

        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,
                                                aMsg + "\n" + Localization.Get("UIMsgHolyTowerMsg"),
                                                TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0,
                                                TGUIMsg.MoneyViewTpye.None, null);

        ResetItems(CurIndex, 0, true);

        EffectRoot.SetActive(true);

        // Pairs with EnableEventUI at the start of the spin. After this, the flag is cleared and
        // the server data is applied.
        TGEventManager.Instance.DisableEventUI();
        
        NowPlayingAni = false;

        TGHolyTownManager.Instance.ApplyTowerActionData(Recv);
    }

    #region 외부 노출 변수

    public static TGUIWndHolyTower Instance
    {
        get { return (TGUIWndHolyTower)s_Instance.Target; }
    }

    #endregion 외부 노출 변수
}
