/*
 * Popup window that runs up to three hero training slots for one town building, driven by that
 * building's data and level. Show stores the data and calls Init, which fills the slots from the
 * front with the heroes that have a training action and then marks the remaining slots as empty or
 * level-locked. Each TrainingHeroSlot component finds its widgets by child name, sends its button
 * clicks to the window through the static Instance, and shows the material cost for its hero's
 * rarity from the const table. A per-slot coroutine compares the time elapsed since the action
 * began with the configured minutes and moves the slot from TrainingING to TrainingEND.
 * SelectedTrainingSlot holds the slot clicked last, so the later hero-select, start and finish
 * callbacks each update that slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class TGUIWndHTTraining : TGWndBase
{
    /// <summary>
    /// BtnUpdate maps NoRegister to the register button, Wait to start, TrainingING to immediate
    /// finish and TrainingEND to finish; Lock shows none of the four.
    /// </summary>
    public enum SlotState
    {
        Lock,
        NoRegister,
        Wait,
        TrainingING,
        TrainingEND,
    }

    /// <summary>
    /// Slot view added at runtime to each grid child by the window's Awake; every widget lookup
    /// below depends on the child object names.
    /// </summary>
    public class TrainingHeroSlot : MonoBehaviour
    {
        /// <summary>
        /// Null while the slot is empty; replaced on every UpdateSlot call.
        /// </summary>
        public TGHeroes.TGHeroSlot HeroSlot;
        public long TrainingHeroID;
        public SlotState State = SlotState.Lock;
        /// <summary>
        /// Running training action for this slot, or null; its Values[0] is matched against hero
        /// spawn IDs.
        /// </summary>
        public TGHolyTownManager.HolyTownBuildingAction BDAction;

        private UITexture sprHeroImg;
        private GameObject grpTrainingBar;
        private UISprite sprEXP;
        private UILabel lblTime;
        private UILabel lblDesc;
        private UIButton RegBtn;
        private UIButton StartBtn;
        private UIButton ImmediFinishBtn;
        private UIButton FinishBtn;
        private UILabel SlotLock;
        /// <summary>
        /// True when the bag holds fewer than the required count of either material;
        /// OnStartBtnClick refuses to start while it is set.
        /// </summary>
        public bool isImPossible = false;

        /// <summary>
        /// Widgets for one required material; objNull is switched on when the bag is short of it.
        /// </summary>
        public class TrainingMaterials
        {
            public int itemID = 0;
            public UITexture texIcon;
            public UILabel lblCnt;
            public GameObject objNull;
        }
        /// <summary>
        /// Index 0 shows Material1 and index 1 shows Material2 of the rarity's NeedMaterials entry.
        /// </summary>
        private TrainingMaterials[] Materials = new TrainingMaterials[2];

        private void Awake()
        {
            sprHeroImg = TGUtil.GetChild(gameObject.transform, "sprHero").GetComponent<UITexture>();
            Materials[0] = new TrainingMaterials();
            Materials[0].texIcon = TGUtil.GetChild(gameObject.transform, "sprMaterials1").GetComponent<UITexture>();
            Materials[0].lblCnt = TGUtil.GetChild(TGUtil.GetChild(gameObject.transform, "sprMaterialsRoot1").transform, "lblCnt").GetComponent<UILabel>();
            Materials[0].objNull = TGUtil.GetChild(TGUtil.GetChild(gameObject.transform, "sprMaterialsRoot1").transform, "null");
            // Reacts only after UpdateSlot has assigned an item ID and the icon is visible, so a
            // hidden or never-set material does nothing; the window is hidden before the item
            // detail opens.
            EventDelegate.Set(Materials[0].texIcon.transform.parent.GetComponent<UIButton>().onClick, delegate ()
            {
                if(Materials[0].itemID > 0 && Materials[0].texIcon.gameObject.activeSelf)
                {
                    TGUIWndHTTraining.Instance.Hide();
                    TGWndOpenHelper.Instance.ShowBagageItemDetail(null, TGItemsTable.Instance.GetItem(Materials[0].itemID));
                }
            });
            Materials[1] = new TrainingMaterials();
            Materials[1].texIcon = TGUtil.GetChild(gameObject.transform, "sprMaterials2").GetComponent<UITexture>();
            Materials[1].lblCnt = TGUtil.GetChild(TGUtil.GetChild(gameObject.transform, "sprMaterialsRoot2").transform, "lblCnt").GetComponent<UILabel>();
            Materials[1].objNull = TGUtil.GetChild(TGUtil.GetChild(gameObject.transform, "sprMaterialsRoot2").transform, "null");
            EventDelegate.Set(Materials[1].texIcon.transform.parent.GetComponent<UIButton>().onClick, delegate ()
            {
                if (Materials[1].itemID > 0 && Materials[1].texIcon.gameObject.activeSelf)
                {
                    TGUIWndHTTraining.Instance.Hide();
                    TGWndOpenHelper.Instance.ShowBagageItemDetail(null, TGItemsTable.Instance.GetItem(Materials[1].itemID));
                }
            });
            grpTrainingBar = TGUtil.GetChild(gameObject.transform, "GrpTrainingBar");
            sprEXP = TGUtil.GetChild(gameObject.transform, "sprExp").GetComponent<UISprite>();
            lblTime = TGUtil.GetChild(gameObject.transform, "lblTime").GetComponent<UILabel>();
            lblDesc = TGUtil.GetChild(gameObject.transform, "lblDesc").GetComponent<UILabel>();
            RegBtn = TGUtil.GetChild(gameObject.transform, "btn_Register").GetComponent<UIButton>();
            StartBtn = TGUtil.GetChild(gameObject.transform, "btn_Start").GetComponent<UIButton>();
            ImmediFinishBtn = TGUtil.GetChild(gameObject.transform, "btn_ImmediFinish").GetComponent<UIButton>();
            FinishBtn = TGUtil.GetChild(gameObject.transform, "btn_Finish").GetComponent<UIButton>();
            SlotLock = TGUtil.GetChild(gameObject.transform, "SlotLock").GetComponentInChildren<UILabel>();
            // Tapping the hero picture does the same as the register button, and OnRegistBtnClick
            // ignores it outside NoRegister and Wait.
            EventDelegate.Set(sprHeroImg.transform.parent.GetComponent<UIButton>().onClick, delegate ()
            {
                TGUIWndHTTraining.Instance.OnRegistBtnClick(this);
            });
            EventDelegate.Set(RegBtn.onClick, delegate ()
            {
                TGUIWndHTTraining.Instance.OnRegistBtnClick(this);
            });
            EventDelegate.Set(StartBtn.onClick, delegate ()
            {
                TGUIWndHTTraining.Instance.OnStartBtnClick(this);
            });
            EventDelegate.Set(ImmediFinishBtn.onClick, delegate ()
            {
                TGUIWndHTTraining.Instance.OnImmediFinishBtnClick(this);
            });
            EventDelegate.Set(FinishBtn.onClick, delegate ()
            {
                TGUIWndHTTraining.Instance.OnFinishBtnClick(this);
            });

            // State is still the default Lock here, so all four buttons start hidden.
            BtnUpdate();
        }

        /// <summary>
        /// Finds the first action whose Values[0] equals this slot's hero spawn ID and rebinds the
        /// slot to it, keeping the same hero; with no match the slot is left unchanged. HeroSlot
        /// must not be null.
        /// </summary>
        public void UpdateSlotAction(List<TGHolyTownManager.HolyTownBuildingAction> BDActionList)
        {
            for(int i = 0; i < BDActionList.Count; i++)
            {
                if(BDActionList[i].Values[0] == HeroSlot.SpawnID)
                {
                    TGHolyTownManager.HolyTownBuildingAction bdAction = BDActionList[i];
                    UpdateSlot(HeroSlot, -1, bdAction);
                    break;
                }
            }
        }

        /// <summary>
        /// Chooses one of three layouts: LockLv other than -1 locks the slot and shows that level
        /// in the message, a null slot shows an empty NoRegister slot, and a hero shows its icon,
        /// material costs and either Wait or the training progress.
        /// </summary>
        public void UpdateSlot(TGHeroes.TGHeroSlot slot , int LockLv = -1 , TGHolyTownManager.HolyTownBuildingAction InBDAction = null)
        {
            HeroSlot = slot;
            BDAction = InBDAction;

            if (LockLv != -1)
            {
                State = SlotState.Lock;
                SlotLock.gameObject.SetActive(true);
                SlotLock.text = string.Format(Localization.Get("UINeedTrainingLevel"), LockLv);
                sprHeroImg.gameObject.SetActive(false);
                Materials[0].texIcon.transform.parent.gameObject.SetActive(false);
                Materials[1].texIcon.transform.parent.gameObject.SetActive(false);
                grpTrainingBar.gameObject.SetActive(false);
            }
            else
            {
                SlotLock.gameObject.SetActive(false);
                // Clears every texture and hides the icons, shortage markers, counts and bar so
                // nothing from a previous hero stays visible.
                if (slot == null)
                {
                    State = SlotState.NoRegister;
                    sprHeroImg.mainTexture = null;
                    Materials[0].texIcon.mainTexture = null;
                    Materials[1].texIcon.mainTexture = null;
                    sprEXP.spriteName = string.Empty;
                    lblTime.text = string.Empty;

                    sprHeroImg.gameObject.SetActive(false);
                    Materials[0].texIcon.transform.parent.gameObject.SetActive(false);
                    Materials[1].texIcon.transform.parent.gameObject.SetActive(false);

                    Materials[0].texIcon.gameObject.SetActive(false);
                    Materials[1].texIcon.gameObject.SetActive(false);
                    Materials[0].objNull.SetActive(false);
                    Materials[1].objNull.SetActive(false);
                    Materials[0].lblCnt.gameObject.SetActive(false);
                    Materials[1].lblCnt.gameObject.SetActive(false);
                    grpTrainingBar.gameObject.SetActive(false);
                }
                else
                {
                    SlotLock.gameObject.SetActive(false);
                    sprHeroImg.gameObject.SetActive(true);
                    Materials[0].texIcon.transform.parent.gameObject.SetActive(true);
                    Materials[1].texIcon.transform.parent.gameObject.SetActive(true);
                    sprHeroImg.mainTexture = TGUtil.GetCharacterIconTexture(slot.CharacterInfo.CharacterPrefab.IconSquare);
                    // Rarity is 1-based; rarity 1 reads NeedMaterials[0] and Times[0].
                    int rarityIndex = slot.CharacterInfo.Table.Rarity - 1;

                    // Reset before the two checks so a shortage found for the previous hero does
                    // not carry over.
                    isImPossible = false;
                    // Only a material ID above zero is treated as required; otherwise this
                    // material's whole button is hidden.
                    if(TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material1 > 0)
                    {
                        int itemID = TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material1;
                        int itemCnt = TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material1Count;
                        Materials[0].itemID = itemID;
                        Materials[0].texIcon.gameObject.SetActive(true);
                        Materials[0].texIcon.mainTexture = TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(itemID).Icon);
                        Materials[0].lblCnt.text = itemCnt.ToString();
                        Materials[0].lblCnt.gameObject.SetActive(true);
                        // Example: count 5 needed and 3 in the bag, so the shortage marker shows
                        // and the slot cannot start.
                        if (TGBagage.Instance.GetItemCount(itemID) < itemCnt)
                        {
                            Materials[0].objNull.SetActive(true);
                            isImPossible = true;
                        }
                        else
                        {
                            Materials[0].objNull.SetActive(false);
                        }
                    }
                    else
                    {
                        Materials[0].texIcon.gameObject.SetActive(false);
                        Materials[0].texIcon.transform.parent.gameObject.SetActive(false);
                        Materials[0].texIcon.mainTexture = null;
                    }

                    if (TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material2 > 0)
                    {
                        int itemID = TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material2;
                        int itemCnt = TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material2Count;
                        Materials[1].itemID = itemID;
                        Materials[1].texIcon.gameObject.SetActive(true);
                        Materials[1].texIcon.mainTexture = TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(itemID).Icon);
                        Materials[1].lblCnt.text = itemCnt.ToString();
                        Materials[1].lblCnt.gameObject.SetActive(true);
                        if (TGBagage.Instance.GetItemCount(itemID) < itemCnt)
                        {
                            Materials[1].objNull.SetActive(true);
                            isImPossible = true;
                        }
                        else
                        {
                            Materials[1].objNull.SetActive(false);
                        }
                    }
                    else
                    {
                        Materials[1].texIcon.gameObject.SetActive(false);
                        Materials[1].texIcon.transform.parent.gameObject.SetActive(false);
                        Materials[1].texIcon.mainTexture = null;
                    }

                    // The coroutine is started by name so the named StopCoroutine can end a
                    // previous run first. StartCoroutine runs the body up to its first yield, and
                    // processTime starts at 0.1, so the state is normally already TrainingING or
                    // TrainingEND when BtnUpdate runs below.
                    if (BDAction != null)
                    {
                        TrainingHeroID = HeroSlot.SpawnID;
                        StopCoroutine("UpdateSlotProgress");
                        StartCoroutine("UpdateSlotProgress");
                    }
                    else
                    {
                        lblDesc.text = "UIHolyTrainingWait";
                        State = SlotState.Wait;
                    }

                }
            }

            BtnUpdate();
        }

        /// <summary>
        /// Re-reads bag counts for the current hero's two materials and refreshes only the shortage
        /// markers and isImPossible, leaving icons and counts as they are; an empty slot is
        /// skipped.
        /// </summary>
        public void UpdateMaterialsInfo()
        {
            if (HeroSlot != null) {
                int rarityIndex = HeroSlot.CharacterInfo.Table.Rarity - 1;
                
                int Material_1_ID = TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material1;
                int Material_1_Cnt = TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material1Count;
                int Material_2_ID = TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material2;
                int Material_2_Cnt = TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material2Count;
                
                Materials[0].objNull.SetActive((TGBagage.Instance.GetItemCount(Material_1_ID) < Material_1_Cnt));
                Materials[1].objNull.SetActive((TGBagage.Instance.GetItemCount(Material_2_ID) < Material_2_Cnt));
                
                isImPossible = TGBagage.Instance.GetItemCount(Material_1_ID) < Material_1_Cnt || TGBagage.Instance.GetItemCount(Material_2_ID) < Material_2_Cnt;
            }
        }

        /// <summary>
        /// Shows at most one action button, chosen by State; Lock shows none.
        /// </summary>
        public void BtnUpdate()
        {
            SlotState curState = State;
            RegBtn.gameObject.SetActive(curState == SlotState.NoRegister);
            StartBtn.gameObject.SetActive(curState == SlotState.Wait);
            ImmediFinishBtn.gameObject.SetActive(curState == SlotState.TrainingING);
            FinishBtn.gameObject.SetActive(curState == SlotState.TrainingEND);
        }

        /// <summary>
        /// Each frame recomputes elapsed time as now minus ActionTime and the duration as
        /// Times[rarity-1] minutes for the hero in Values[0], redrawing the bar about every 0.1
        /// seconds. It ends when BDAction becomes null or the duration is reached.
        /// </summary>
        IEnumerator UpdateSlotProgress()
        {
            // Starting at the threshold makes the very first pass redraw at once instead of
            // waiting 0.1 seconds.
            float processTime = 0.1f;

            while (true)
            {
                if(BDAction == null)
                {
                    yield break;
                }

                TGHeroes.TGHeroSlot relSlot = TGHeroes.Instance.GetHero(BDAction.Values[0]);
                System.TimeSpan ProgressTime = TGUtil.CurTime() - BDAction.ActionTime;
                System.TimeSpan BuildingTime = System.TimeSpan.FromMinutes(TGHolytownconstTable.Instance.MainConsts.Training.Times[relSlot.CharacterInfo.Table.Rarity - 1]);
                if (BuildingTime > ProgressTime)
                {
                    lblDesc.text = "UIHolyTrainingING";
                    processTime += Time.deltaTime;
                    if (processTime > 0.1f)
                    {
                        grpTrainingBar.gameObject.SetActive(true);
                        Materials[0].texIcon.transform.parent.gameObject.SetActive(false);
                        Materials[1].texIcon.transform.parent.gameObject.SetActive(false);
                        // Example: a 60-minute training with 15 minutes elapsed gives a fill of
                        // 0.25 and 45 minutes shown as remaining.
                        sprEXP.fillAmount = (float)ProgressTime.Ticks / (float)BuildingTime.Ticks;
                        lblTime.text = Localization.Get("UIRemainTime") + " " + TGGlobal.GetRemainTime(BuildingTime - ProgressTime);
                        // BtnUpdate is not called on this path, so the buttons follow this state
                        // only when UpdateSlot or a later BtnUpdate runs.
                        State = SlotState.TrainingING;
                        processTime = 0.0f;
                    }
                }
                else
                {
                    long tmpBuildingID = TGHolyTownUI.Instance.TempCurrentBuildingObject.HolyTownBuildingData.BuildingID;
                    // Completion can come on a later frame, long after UpdateSlot finished, so
                    // this branch draws the full bar and calls BtnUpdate itself before ending.
                    grpTrainingBar.gameObject.SetActive(true);
                    Materials[0].texIcon.transform.parent.gameObject.SetActive(false);
                    Materials[1].texIcon.transform.parent.gameObject.SetActive(false);
                    sprEXP.fillAmount = 1.0f;
                    lblTime.text = string.Empty;
                    lblDesc.text = "UIHolyTrainingEND";
                    State = SlotState.TrainingEND;
                    BtnUpdate();
                    yield break;
                }

                yield return null;
            }        
        }
    }

    /// <summary>
    /// Slot i (0-based) is usable only when the building level is at least i + 1.
    /// </summary>
    const int TRAININGBUILDINGMAXCNT = 3;

    private GameObject RootObject;
    private GameObject TweenRootObject;
    private UIGrid Grid;

    public TGHolyTownManager.HolyTownBuildingData BuildingData = null;
    /// <summary>
    /// Filled in Awake from the grid children named TrainingHeroSlot0 to TrainingHeroSlot2.
    /// </summary>
    private TrainingHeroSlot[] TrainingSlots = new TrainingHeroSlot[TRAININGBUILDINGMAXCNT];

    private int CurTrainingBuildingLv = 0;
    /// <summary>
    /// Slot whose button was pressed last; SelectSlotUpdate, OnStartTraining and OnFinishTraining
    /// all write to it.
    /// </summary>
    private TrainingHeroSlot SelectedTrainingSlot = null;

    /// <summary>
    /// Read by the static Instance getter; a weak reference does not by itself keep the window
    /// alive.
    /// </summary>
    static System.WeakReference s_Instance = new System.WeakReference(null);

    private void Awake()
    {
        // Registered before the slot components are added, so their click handlers can reach
        // Instance.
        s_Instance.Target = this;

        IsPopup = true;
        RootObject = TGUtil.GetChild(this.transform, "root");
        TweenRootObject = TGUtil.GetChild(this.gameObject.transform, "TweenRoot");
        Grid = TGUtil.GetChild(this.transform, "Grid").GetComponent<UIGrid>();
        for (int i = 0; i < TRAININGBUILDINGMAXCNT; i++)
        {
            TrainingSlots[i] = TGUtil.GetChild(Grid.transform, "TrainingHeroSlot" + i).AddComponent<TrainingHeroSlot>();
        }

        // The close button takes the same top-bar back path as OnBack.
        EventDelegate.Add(TGUtil.GetChild(RootObject.transform, "POPUP_Btn_Close").GetComponent<UIButton>().onClick,  () => { Close();});
    }

    void OnDestroy()
    {
        SelectedTrainingSlot = null;
        TrainingSlots = null;
        BuildingData = null;
    }

	/// <summary>
	/// Null building data hides the window and clears the stored data. Otherwise the data is stored
	/// before Refresh(true) so that Init reads it, and the open animation is restarted.
	/// </summary>
	public void Show(GameObject InPrevWindow, TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
        if (InHolyTownBuildingData == null)
        {
            Hide();
            BuildingData = null;
            return;
        }

        BuildingData = InHolyTownBuildingData;
        base.Show();
        RootObject.SetActive(true);
        Refresh(true);

        StopCoroutine("PopupAni");
        StartCoroutine("PopupAni");
    }
    /// <summary>
    /// Collapses the panel's vertical scale to zero and tweens it back to full size over 0.2
    /// seconds with ease-in-out.
    /// </summary>
    public IEnumerator PopupAni()
    {
        TweenRootObject.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
        UITweener tweener = TweenScale.Begin(TweenRootObject, 0.2f, Vector3.one);
        tweener.ignoreTimeScale = false;
        tweener.method = UITweener.Method.EaseInOut;
        yield return TGUtil.GetWaitForSeconds(0.2f);
    }

    public override void Hide()
    {
        base.Hide();
        RootObject.SetActive(false);
    }


    public override void OnBack() 
    {
        Close();
    }

    /// <summary>
    /// Refresh(false) only updates the top bar and skips Init, so slot contents stay as they were,
    /// including a hero placed by SelectSlotUpdate while the window was hidden.
    /// </summary>
    public override void Restore()
    {
        base.Restore();
        RootObject.SetActive(true);
        Refresh(false);
    }

    /// <summary>
    /// Closing goes through the top bar's back callback rather than calling Hide directly.
    /// </summary>
    public void Close()
    {
        TGUITopBar.Instance.OnBackCallback();
    }

    /// <summary>
    /// Fills the slots in order from the building's first three related actions, skipping actions
    /// whose hero cannot be found, then fills the rest as empty or locked. Example: level 2 with
    /// one action gives slot 0 that hero, slot 1 empty, and slot 2 locked with level 3 shown.
    /// </summary>
    private void Init()
    {
        CurTrainingBuildingLv = BuildingData.Level;

        List<TGHolyTownManager.HolyTownBuildingAction> OnTrainingHeroIDs = new List<TGHolyTownManager.HolyTownBuildingAction>();
        for (int i = 0; i < TRAININGBUILDINGMAXCNT; i++)
        {
            if (i < BuildingData.RelActions.Count)
            {
                // Skipped actions leave no gap, so later actions move up one slot.
                TGHeroes.TGHeroSlot relSlot = TGHeroes.Instance.GetHero(BuildingData.RelActions[i].Values[0]);
                if (relSlot == null)
                    continue;
                System.TimeSpan ProgressTime = TGUtil.CurTime() - BuildingData.RelActions[i].ActionTime;
                System.TimeSpan BuildingTime = System.TimeSpan.FromMinutes(TGHolytownconstTable.Instance.MainConsts.Training.Times[relSlot.CharacterInfo.Table.Rarity - 1]);

                OnTrainingHeroIDs.Add(BuildingData.RelActions[i]);
            }
        }

        int posIdx = 0;
        for (int i = 0; i < OnTrainingHeroIDs.Count; i++)
        {
            // posIdx has already been incremented, so it is the 1-based slot number; a slot
            // numbered above the building level is shown locked even when it has an action.
            TrainingSlots[posIdx++].UpdateSlot(TGHeroes.Instance.GetHero(OnTrainingHeroIDs[i].Values[0]), (CurTrainingBuildingLv < posIdx ? posIdx : -1), OnTrainingHeroIDs[i]);
        }

        for (int i = posIdx; i < TRAININGBUILDINGMAXCNT; i++)
        {
            TrainingSlots[i].UpdateSlot(null, (CurTrainingBuildingLv < (i + 1 ) ? (i + 1) : -1));
        }
    }

    /// <summary>
    /// Always updates the top bar's sub-bar using the popup flag; the slots are rebuilt only when
    /// isInit is true.
    /// </summary>
    private void Refresh(bool isInit = false)
    {
        bool PopUp = IsPopup;  
        TGUITopBar.Instance.UpdateSubBarResources(true, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, PopUp, false);

        if (isInit)
        {
            Init();
        }
    }

    /// <summary>
    /// Accepts clicks only from empty or waiting slots. It builds an exclusion list of heroes
    /// already training, heroes waiting in any slot (this one included), heroes at max experience
    /// and the ReverenceChars hero, using Contains to avoid duplicates, then hides the window and
    /// opens hero selection.
    /// </summary>
    public void OnRegistBtnClick(TrainingHeroSlot thisslot)
    {
        if(thisslot.State != SlotState.NoRegister &&
            thisslot.State != SlotState.Wait)
        {
            return;
        }

        List<long> exceptID = new List<long>(TGHolyTownManager.Instance.TrainingChars);
        List<long> exceptTraingHeroID = new List<long>();
        for (int i = 0; i < TRAININGBUILDINGMAXCNT; i++)
        {
            // A Wait slot always has a HeroSlot, because UpdateSlot sets Wait only for a non-null
            // hero.
            if (TrainingSlots[i].State == SlotState.Wait && !exceptID.Contains(TrainingSlots[i].HeroSlot.SpawnID))
            {
                exceptID.Add(TrainingSlots[i].HeroSlot.SpawnID);
            }
        }
        for (int i = 0; i < TGHeroes.Instance.Heroes.Count; i++)
		{
            if (TGHeroes.Instance.Heroes[i].CharacterInfo.IsMaxExp() && !exceptID.Contains(TGHeroes.Instance.Heroes[i].SpawnID))
            {
                exceptID.Add(TGHeroes.Instance.Heroes[i].SpawnID);
            }
		}

        if (!exceptID.Contains(TGHolyTownManager.Instance.ReverenceChars))
        {
            exceptID.Add(TGHolyTownManager.Instance.ReverenceChars);
        }

        for (int i = 0; i < TGHolyTownManager.Instance.TrainingChars.Count; i++)
        {
            if (!exceptID.Contains(TGHolyTownManager.Instance.TrainingChars[i]))
            {
                exceptID.Add(TGHolyTownManager.Instance.TrainingChars[i]);
            }
        }
        // Remembered so that SelectSlotUpdate places the chosen hero into this slot.
        SelectedTrainingSlot = thisslot;
        Hide();
        TGWndOpenHelper.Instance.ShowHeroSelect(this.gameObject, exceptID, exceptTraingHeroID, false);
    }

    /// <summary>
    /// A material shortage shows an OK message and stops. Otherwise a yes/no box lists the rarity's
    /// experience, material costs and duration; a Material2 of -1 lists the first material only.
    /// Answering yes calls StartTraining.
    /// </summary>
    public void OnStartBtnClick(TrainingHeroSlot thisslot)
    {
        SelectedTrainingSlot = thisslot;
        if(SelectedTrainingSlot.isImPossible)
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIMsgNotEnoughTrainingItem"), TGUIMsg.MsgType.OK, null, null);
            return;
        }

        int rarityIndex = thisslot.HeroSlot.CharacterInfo.Table.Rarity - 1;
        if (TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material2 == -1)
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,
                string.Format(Localization.Get("UIMsgTrainingReadyNoti"),
                    TGHolytownconstTable.Instance.MainConsts.Training.Exps[rarityIndex],
                    Localization.Get(TGItemsTable.Instance.GetItem(TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material1).NameSID) + " " +
                    TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material1Count,
                    System.TimeSpan.FromMinutes(TGHolytownconstTable.Instance.MainConsts.Training.Times[rarityIndex])), TGUIMsg.MsgType.YES_NO, () => { StartTraining(thisslot); });
        }
        else
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,
                string.Format(Localization.Get("UIMsgTrainingReadyNoti"),
                    TGHolytownconstTable.Instance.MainConsts.Training.Exps[rarityIndex],
                    Localization.Get(TGItemsTable.Instance.GetItem(TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material1).NameSID) + " "
                    + TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material1Count + ", " +
                    Localization.Get(TGItemsTable.Instance.GetItem(TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material2).NameSID) + " " +
                    TGHolytownconstTable.Instance.MainConsts.Training.NeedMaterials[rarityIndex].Material2Count,
                    System.TimeSpan.FromMinutes(TGHolytownconstTable.Instance.MainConsts.Training.Times[rarityIndex])), TGUIMsg.MsgType.YES_NO, () => { StartTraining(thisslot); });
        }
    }

    /// <summary>
    /// The building ID comes from the town UI's current building object, not from BuildingData; the
    /// reply goes to OnStartTraining.
    /// </summary>
    private void StartTraining(TrainingHeroSlot thisslot)
    {
        long BuildingID = TGHolyTownUI.Instance.TempCurrentBuildingObject.HolyTownBuildingData.BuildingID;
        TGHolyTownManager.Instance.ReqStartTraining(BuildingID, thisslot.HeroSlot.SpawnID, OnStartTraining);
    }

    /// <summary>
    /// Hands the slot to the stone-use window; nothing else changes here.
    /// </summary>
    public void OnImmediFinishBtnClick(TrainingHeroSlot thisslot)
    {
        SelectedTrainingSlot = thisslot;
        TGWndOpenHelper.Instance.ShowUseStone(SelectedTrainingSlot);
    }

    /// <summary>
    /// Requests the end of training for this slot's hero with the flag false; the reply goes to
    /// OnFinishTraining.
    /// </summary>
    public void OnFinishBtnClick(TrainingHeroSlot thisslot)
    {
        SelectedTrainingSlot = thisslot;
        long BuildingID = TGHolyTownUI.Instance.TempCurrentBuildingObject.HolyTownBuildingData.BuildingID;
        TGHolyTownManager.Instance.ReqEndTraining(BuildingID, thisslot.HeroSlot.SpawnID, false, OnFinishTraining);
    }

    /// <summary>
    /// Puts the hero with this ID into the remembered slot with no action, so it shows Wait, or
    /// NoRegister if no hero is found.
    /// </summary>
    public void SelectSlotUpdate(long InHeroID)
    {
        TGHeroes.TGHeroSlot selectedHero = TGHeroes.Instance.GetHero(InHeroID);

        SelectedTrainingSlot.UpdateSlot(selectedHero);
    }

    /// Callback
    public void OnStartTraining(bool success, TGHolyTownManager.HolyTownBuildingData buildingData)
    {
        // Rebinds the started slot to its new action from the returned data, which starts its
        // progress coroutine, then resets the building's action state.
        SelectedTrainingSlot.UpdateSlotAction(buildingData.RelActions);
        TGHolyTownSystem.Instance.BuildingDatas[buildingData.BuildingID].GetComponent<TGHolyTownBuilding>().ResetActionState();

        // Every slot rechecks its shortage markers against the bag as it is now.
        for (int i = 0; i < TRAININGBUILDINGMAXCNT; i++)
        {
            TrainingSlots[i].UpdateMaterialsInfo();
        }
    }
    /// <summary>
    /// Shows the level-up for the finished hero and its gained experience. If the hero has a town
    /// character, a free grid position near it is found and the character walks there, or is
    /// removed and destroyed when more than seven characters exist. The slot is then emptied and
    /// the building's action state reset.
    /// </summary>
    public void OnFinishTraining(bool success, TGHolyTownManager.HolyTownBuildingData buildingData, long Heroid, int GainExp)
    {
        TGWndOpenHelper.Instance.ShowHeroLevelUp(TGHeroes.Instance.GetHero(Heroid), GainExp, true);

        if (TGHTCharacterMGR.Instance.ListCharacters.ContainsKey(Heroid))
        {
            TGHTCharacter tempChar = null;

            tempChar = TGHTCharacterMGR.Instance.ListCharacters[Heroid];
            TGHolyTownManager.Instance.InitCanCreatePos();
            int[] curPos = TGHolyTownSystem.Instance.GetHeroesGridPos(tempChar.transform.position);
            int[] AciveablePos = TGHolyTownManager.Instance.getCanNewPos(curPos);

            // Stops whatever the character was doing before it is given a new walk or destroyed.
            tempChar.StopAllCoroutines();

            if (!TGHTCharacterMGR.Instance.ListCharacters.ContainsKey(tempChar.HeroID))
            {
                if (7 > TGHTCharacterMGR.Instance.ListCharacters.Count)
                {
                    TGHTCharacterMGR.Instance.ListCharacters.Add(tempChar.HeroID, tempChar);
                    tempChar.StartCoroutine(tempChar.StartFollowNode(TGNavGridHelper.ComposePos(AciveablePos[0], AciveablePos[1]), 5.0f, TGHTCharacter.HeroState.Normal));
                }
                else
                {
                    Destroy(tempChar.gameObject);
                }
            }
            else if (7 >= TGHTCharacterMGR.Instance.ListCharacters.Count)
            {
                tempChar.StartCoroutine(tempChar.StartFollowNode(TGNavGridHelper.ComposePos(AciveablePos[0], AciveablePos[1]), 5.0f, TGHTCharacter.HeroState.Normal));
            }
            else
            {
                TGHTCharacterMGR.Instance.ListCharacters.Remove(tempChar.HeroID);
                Destroy(tempChar.gameObject);
            }
        }

        // Returns the slot to the empty NoRegister layout so another hero can be registered.
        SelectedTrainingSlot.UpdateSlot(null);
        TGHolyTownSystem.Instance.BuildingDatas[buildingData.BuildingID].GetComponent<TGHolyTownBuilding>().ResetActionState();
    }

    /// <summary>
    /// Returns the window registered in Awake through the weak reference.
    /// </summary>
    public static TGUIWndHTTraining Instance
    {
        get { return (TGUIWndHTTraining)s_Instance.Target; }
    }
}
