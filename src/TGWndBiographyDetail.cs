/*
 * Popup showing the biography chapters of one hero. Show resolves the hero and its biography
 * quest, and Refresh fills one slot per start condition, up to MaxBiography, enabling or locking
 * each button. Clicking a slot runs StartBiographyRoutine. If the slot is the hero's closest
 * condition, the quest is advanced from there; otherwise the last ADV scene after that condition
 * is played again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Xml.XPath;

public class TGWndBiographyDetail : TGWndBase
{
    GameObject Root;
    TGQuest RelQuest;
    TGHeroes.TGHeroSlot HeroSlot;
    List<GameObject> Slots = new List<GameObject>();
    long SelectedHeroID = -1;

    #region static
    static System.WeakReference s_Instance = new System.WeakReference(null);
    void Awake()
    {
        // Set before any Show call, so BaseShowRoutine treats this window as a popup and leaves
        // the main render on.
        IsPopup = true;
        s_Instance.Target = this;
        GatherUIs();
    }

    void GatherUIs()
    {
        Root = TGUtil.GetChild(this.transform, "root");

        // Slots are named BiographySlot1 to BiographySlotN, but each passes its zero-based index
        // to OnClickShowBiography. The onClick list is cleared first so handlers do not pile up.
        for (int i = 0; i < TGGlobal.MaxBiography; i++)
        {
            GameObject go = TGUtil.GetChild(this.transform, "BiographySlot" + (i+1));
            go.GetComponentInChildren<UIButton>().onClick.Clear();
            EventDelegate ed = new EventDelegate(this, "OnClickShowBiography");
            ed.parameters[0] = new EventDelegate.Parameter(i);
            go.GetComponentInChildren<UIButton>().onClick.Add(ed);
            Slots.Add(go);
        }
    }

    void OnDestroy()
    {
	}
    #endregion

    public void Show(GameObject InPrevObject, long InSelectedHeroID)
    {
        SelectedHeroID = InSelectedHeroID;
        HeroSlot = TGHeroes.Instance.GetHero(SelectedHeroID);
        // The hero and the quest are resolved before Show and Refresh, which both depend on them.
        RelQuest = TGEventManager.Instance.GetBiography(HeroSlot.CharacterInfo.Table.Biography);
        Show();

        Refresh();
    }

    public void Close()
    {
        TGUITopBar.Instance.OnBackCallback();
    }

    void Refresh()
    {
        // With no biography quest, the slots keep whatever state they already had.
        if (RelQuest == null)
            return;
        
        bool isPossibleBiography = false;
        TGUtil.GetChild(this.transform, "CharIllust").GetComponent<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(HeroSlot.CharacterInfo.CharacterPrefab.IconSquare);
        TGUtil.GetChild(this.transform, "lblName").GetComponent<UILabel>().text = Localization.Get(HeroSlot.CharacterInfo.Table.NameSID);
        for (int i = 0; i < Slots.Count; i++)
        {
            // Slots past the number of start conditions are hidden.
            if (RelQuest.BiographyStartConditions.Count <= i)
            {
                Slots[i].SetActive(false);
                continue;
            }
            Slots[i].SetActive(true);


            TGUtil.GetChild(Slots[i].transform, "lblName").GetComponent<UILabel>().text = HeroSlot.CharacterInfo.Table.NameSID;
            TGUtil.GetChild(Slots[i].transform, "lblDesc").GetComponent<UILabel>().text = RelQuest.BiographyStartConditions[i].GetString("Desc", string.Empty).Trim();
            // Conditions before the current progress, or any condition of a finished quest, stay
            // enabled for replay. Conditions at or after the progress point are locked unless the
            // friendship check passes.
            if (RelQuest.IsFinished() == false && RelQuest.CurProgress <= RelQuest.BiographyStartConditions[i].Progress)
            {
                int needFriendship = RelQuest.BiographyStartConditions[i].GetInt("FriendShip", -1);
                // Friendship is turned into a percent of the maximum: 450 of 1000 gives 45, so a
                // requirement of 50 locks the slot.
                if (needFriendship > HeroSlot.CharacterInfo.FriendShip * 100 / TGEconomyconstsTable.Instance.MainConsts.Friendship.Max)
                {
                    TGUtil.GetChild(Slots[i].transform, "lblDesc").GetComponent<UILabel>().text = string.Format(Localization.Get("UITextBiographyNeedFriendship" ), needFriendship.ToString());
                    Slots[i].GetComponentInChildren<UIButton>().isEnabled = false;
                }
                else if (isPossibleBiography == false)
                {
                    TGUtil.GetChild(Slots[i].transform, "lblDesc").GetComponent<UILabel>().text = "UITextBiographyPossible";
                    isPossibleBiography = true;
                    Slots[i].GetComponentInChildren<UIButton>().isEnabled = true;
                }
                else
                {
                    TGUtil.GetChild(Slots[i].transform, "lblDesc").GetComponent<UILabel>().text = "UITextBiographyNeedPrev";
                    Slots[i].GetComponentInChildren<UIButton>().isEnabled = false;

                }
            }
            else
            {
                Slots[i].GetComponentInChildren<UIButton>().isEnabled = true;
            }
        }
    }

    public override void OnBack()
    {
        TGUITopBar.Instance.OnBackCallback();
    }

    void OnClickShowBiography( int biographyIndex )
    {
        StartCoroutine(StartBiographyRoutine(biographyIndex));
    }
    
    IEnumerator StartBiographyRoutine( int biographyIndex )
    {
        // The selected condition is compared with the hero's closest condition by reference.
        TGEventElementCondition SelectedCondition = RelQuest.BiographyStartConditions[biographyIndex];
        TGEventElementCondition ClosestCondition = HeroSlot.ClosestCondition;

        // 허용된 전기 이벤트는 진행
        if (SelectedCondition == ClosestCondition)
        {
            // 이미 전기가 시작되었을 경우 -> 처음부터가 아닌 진행중인 부분부터 이벤트 트리거
            if (HeroSlot.BiographyQuest.IsProgressing())
            {
                // A quest already in progress resumes from the closest condition instead of
                // starting over.
                yield return TGEventManager.Instance.StartCoroutine(HeroSlot.BiographyQuest.ProcessEvent(HeroSlot.ClosestCondition, false));
            }
            // 전기 시작되지 않았을 경우 -> 처음부터 시작
            else
            {
                yield return TGEventManager.Instance.StartCoroutine(HeroSlot.BiographyQuest.StartQuest());
                yield return TGEventManager.Instance.StartCoroutine(HeroSlot.BiographyQuest.ProcessEvent(HeroSlot.ClosestCondition, false));
            }
            // Refresh runs after the event so the slots reflect the new progress.
            Refresh();
        }

        // 전기에서 메시지가 있을 경우, 읽은 걸로 처리한다.
        else
        {
            // Follows the chain of event elements after the condition and remembers the last
            // PlayADV one; the walk stops at the first element that is not an event.
            TGEventElement CurElement = SelectedCondition;
            TGEventElementEvent LastADVEvent = null;
            while (CurElement.NextElement is TGEventElementEvent)
            {
                TGEventElementEvent CurEvent = CurElement.NextElement as TGEventElementEvent;
                if (CurEvent.type == TGEventElementEvent.EventType.PlayADV)
                    LastADVEvent = CurEvent;

                CurElement = CurEvent;
            }

            if (LastADVEvent != null)
            {
                // The event UI is enabled only while the ADV scene plays.
                TGEventManager.Instance.EnableEventUI();
                yield return TGEventManager.Instance.StartCoroutine(TGADVSystem.Instance.PlayADVCoroutine(LastADVEvent.GetString("ADVName", string.Empty)));
                TGEventManager.Instance.DisableEventUI();
            }
        }
    }

    public static TGWndBiographyDetail Instance { get { return (TGWndBiographyDetail)s_Instance.Target; } }
}
