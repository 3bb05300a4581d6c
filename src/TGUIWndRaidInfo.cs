/*
 * Shows a raid dungeon's info screen. The chosen difficulty number (1–4) picks a stage list from
 * the stage table, and the first stage in that list becomes the raid manager's current stage. That
 * stage fills the AP/BP cost, the boss name, story and textures, and the loot popup. Show reads
 * the saved difficulty from PlayerPrefs under a key built from the dungeon ID, falling back to 1,
 * and Participation writes the choice back. Two flags carry the popups' open state across
 * refreshes, and Refresh reapplies both at its end; the loot popup fills SlotList, which the list
 * view reads through OnGetItemCount and OnUpdateItem.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TGUIWndRaidInfo : TGWndBase
{
    /// <summary>
    /// Hidden in Awake, shown by Show and Restore, hidden again by Hide.
    /// </summary>
    [HideInInspector] [NonSerialized] public GameObject Root;
    UIButton BtnOrganization;
    UIButton BtnParticipation;
    UIButton BtnItem;
    UIButton BtnDiffi;
    UILabel LblBP;
    UILabel LblBossName;
    UILabel LblBossStory;
    UITexture TexBoss;
    UITexture TexBG;
    GameObject ItemPopup;
    GameObject DifficultyPopup;
    GameObject ItemPopupPrefab;   
    GameObject ItemPopupGrid;
    /// <summary>
    /// Open state of the loot and difficulty popups; Refresh re-applies both each time it finds a
    /// stage.
    /// </summary>
    bool isItemPopup = false;
    bool isDiffiPopup = false;
    public TGListView m_ListView;
    /// <summary>
    /// One-based difficulty number (1 Easy, 2 Hero, 3 Abyss, 4 Legend); it stays 0 until Show loads
    /// it.
    /// </summary>
    int selectDiffnum = 0;
    /// <summary>
    /// Item indices shown in the loot popup, rebuilt by Initialize each time the popup is opened.
    /// </summary>
    List<int> SlotList = new List<int>();

    /// <summary>
    /// A WeakReference does not keep the window alive, so Instance is null before Awake and after
    /// the object is collected.
    /// </summary>
    static WeakReference s_Instance = new WeakReference(null);
    public static TGUIWndRaidInfo Instance
    {
        get
        {
            return (TGUIWndRaidInfo)s_Instance.Target;
        }
    }

    /// <summary>
    /// Copies the stage's lootable item indices into SlotList; the stage must not be null, which
    /// holds because ShowItemPopup only calls this when the popup is being opened.
    /// </summary>
    void Initialize(TGStagesTable.Stage stage)
    {
        // Cleared first so reopening the popup does not append the same items a second time.
        SlotList.Clear();

        for (int i = 0; i < stage.LootableItems.Items.Count; ++i )
        {
            SlotList.Add(stage.LootableItems.Items[i]);
        }
    }
    void Awake()
    {
        // Registered first so handlers that go through Instance, such as the difficulty buttons,
        // can reach this window.
        s_Instance.Target = this;

        Root = TGUtil.GetChild(transform, "root");
        Root.SetActive(false);
        
        BtnOrganization = TGUtil.GetChild(transform, "btn_organization").GetComponent<UIButton>();
        BtnParticipation = TGUtil.GetChild(transform, "btn_Participation").GetComponent<UIButton>();
        BtnItem = TGUtil.GetChild(transform, "btn_Item").GetComponent<UIButton>();
        BtnDiffi = TGUtil.GetChild(transform, "btn_Difficulty").GetComponent<UIButton>();
        
        LblBP = TGUtil.GetChild(transform, "lblBP").GetComponent<UILabel>();
        LblBossName = TGUtil.GetChild(transform, "lblBossName").GetComponent<UILabel>();
        LblBossStory = TGUtil.GetChild(transform, "lblBossStory").GetComponent<UILabel>();


        TexBoss = TGUtil.GetChild(transform, "spr_BossImage").GetComponent<UITexture>();
        TexBG = TGUtil.GetChild(transform, "spr_BG").GetComponent<UITexture>();

        ItemPopup = TGUtil.GetChild(transform, "Item_POPUP");
        DifficultyPopup = TGUtil.GetChild(transform, "Grp_Difficulty");
        // Wires the four popup buttons named btn_Difficulty1 to btn_Difficulty4, mapping 1→Easy,
        // 2→Hero, 3→Abyss, 4→Legend.
        for (int i = 0; i < 4; ++i)
        {
            // Copied into a per-iteration local because a for-loop variable is shared by all
            // closures; without it every button would see the final value of i.
            int InselectDiffnum = i + 1;
            TGEnums.DungeonDifficulty select = TGEnums.DungeonDifficulty.Easy;
            switch (InselectDiffnum)
            {
                case 1:
                    select = TGEnums.DungeonDifficulty.Easy;
                    break;
                case 2:
                    select = TGEnums.DungeonDifficulty.Hero;
                    break;
                case 3:
                    select = TGEnums.DungeonDifficulty.Abyss;
                    break;
                case 4:
                    select = TGEnums.DungeonDifficulty.Legend;
                    break;
            }


            // Each button closes the popup, stores its number, makes the first stage of that
            // difficulty the raid stage and redraws the window.
            EventDelegate.Set(TGUtil.GetChild(DifficultyPopup.transform, "btn_Difficulty" + InselectDiffnum).GetComponent<UIButton>().onClick, () =>
            {
                // 팝업 닫기.
                isDiffiPopup = false;
                
                selectDiffnum = InselectDiffnum;
                ShowDifficultyPopup(isItemPopup);
                // 레이드 스테이지 정보 세팅.
                List<TGStagesTable.Stage> stage = TGStagesTable.Instance.GetStages(TGRaidManager.Instance.DungeonID, select);
                // Needs at least one stage for this dungeon and difficulty; an empty list makes
                // stage[0] throw.
                TGRaidManager.Instance.SetRaidStage(TGRaidManager.Instance.DungeonID, stage[0].Index);

                // 레이드 정보 갱신
                TGUIWndRaidInfo.Instance.Refresh(true);
            });
        }

        // Tapping the popup's background closes it without changing the difficulty.
        EventDelegate.Set(TGUtil.GetChild(DifficultyPopup.transform, "grpBG").GetComponent<UIButton>().onClick, () =>
        {
            // 팝업 닫기.
            isDiffiPopup = false;

            ShowDifficultyPopup(isItemPopup);
        });

        // Closing passes no stage, which is fine because the inactive path of ShowItemPopup skips
        // Initialize.
        EventDelegate.Set(TGUtil.GetChild(ItemPopup.transform, "btn_Close").GetComponent<UIButton>().onClick, () =>
        {
            isItemPopup = false;
            ShowItemPopup(isItemPopup);            
        });

        // After the screen transition, hides this window and opens team building in raid mode with
        // this window as its parent.
        EventDelegate.Set(BtnOrganization.onClick, () =>
        {
            TGScreenTransition.Instance.StartTransition(() =>
            {
                this.Hide();
                TGWndOpenHelper.Instance.ShowMakeTeam(base.gameObject, TGWndMakeTeam.MakeTemMode.RaidTeam);
            });
        });

        // Entry runs through party, raid-active and AP/BP checks in order; any failing check
        // returns before the transition to the room list.
        EventDelegate.Set(BtnParticipation.onClick, () =>
		   {
				if(!TGUtil.PartyCheckOnPopup())
				{
					return;
				}

                // Saved before the checks, so the chosen difficulty is remembered even when entry
                // is refused.
                PlayerPrefs.SetInt("RaidDiff" + TGRaidManager.Instance.DungeonID, selectDiffnum);

                // 레이드 던전 내 입장이 가능한지 확인 ,해당 스테이지가 유효한지 AP, BP 소모량 확인 .
                TGStagesTable.Stage stage = TGStagesTable.Instance.GetStage(TGRaidManager.Instance.StageID);

                // If the raid has ended, both the OK action and the last callback send the player
                // home.
                if (!TGRaidManager.Instance.IsActiveRaidDungeon(TGRaidManager.Instance.DungeonID))
                {
                    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgRaidEnd", TGUIMsg.MsgType.OK, () =>
                    {   
                        OnHome();
                    }, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, () =>
                    {                        
                        OnHome();
                    });
                    return;
                }

				int ApPoint;
				int BpPoint;
                // A stage with a positive AP cost is checked against AP; otherwise its BP cost is
                // checked.
                if (stage.APoint > 0)
				{
                    ApPoint = stage.APoint;
                    if (!TGUtil.APBaseMaxCheckOnPopup(ApPoint))
					{
						return;
					}
				}
				else
				{
                    BpPoint = stage.BPoint;
                    if (!TGUtil.BPBaseMaxCheckOnPopup(BpPoint))
					{
						return;
					}
				}

                TGScreenTransition.Instance.StartTransition(() =>
                {
                    this.Hide();
                    TGWndOpenHelper.Instance.ShowRaidRoomList(base.gameObject);
                });
		   });

        // A full Refresh is run rather than only toggling, so ShowItemPopup receives the current
        // stage and rebuilds the loot list.
        EventDelegate.Set(BtnItem.onClick, () =>
        {
            isItemPopup = !isItemPopup;
            TGUIWndRaidInfo.Instance.Refresh(true);
        });

        // Only toggles visibility; the content of the difficulty popup is fixed.
        EventDelegate.Set(BtnDiffi.onClick, () =>
        {
            isDiffiPopup = !isDiffiPopup;
            ShowDifficultyPopup(isDiffiPopup);
        });

        // The list view pulls its row count and fills each row through these callbacks.
        m_ListView.OnUpdateItem = OnUpdateItem;
        m_ListView.OnGetItemCount = OnGetItemCount;
    }

    /// <summary>
    /// Rows are reused by the list view, so the slot component is added only the first time a row
    /// object is seen.
    /// </summary>
    public void OnUpdateItem(int index, GameObject go)
    {
        LootItemSlot slot = go.GetComponent<LootItemSlot>();

        if (slot == null)
        {
            slot = go.AddComponent<LootItemSlot>();
        }

        slot.SetInfo(SlotList[index]);
    }

    public int OnGetItemCount()
    {
        return SlotList.Count;
    }

    public override void Show()
    {
        base.Show();

        Root.SetActive(true);

        // The key is per dungeon: dungeon 5 uses "RaidDiff5".
        if (PlayerPrefs.HasKey("RaidDiff" + TGRaidManager.Instance.DungeonID))
        {
            selectDiffnum = PlayerPrefs.GetInt("RaidDiff" + TGRaidManager.Instance.DungeonID);
        }
        else
        {
            selectDiffnum = 1;
        }

        Refresh(true);
        // Reset after Refresh, so a popup left open by an earlier visit is drawn by this Refresh
        // while the flag now reads false.
        isItemPopup = false;
    }

    public void Refresh(bool isSort)
    {
        TGEnums.DungeonDifficulty Diffi = TGEnums.DungeonDifficulty.Easy;
        // Any number outside 1–4 keeps the Easy default set above.
        switch (selectDiffnum)
        {
            case 1:
                Diffi = TGEnums.DungeonDifficulty.Easy;
                break;
            case 2:
                Diffi = TGEnums.DungeonDifficulty.Hero;
                break;
            case 3:
                Diffi = TGEnums.DungeonDifficulty.Abyss;
                break;
            case 4:
                Diffi = TGEnums.DungeonDifficulty.Legend;
                break;
        }
        List<TGStagesTable.Stage> stage = TGStagesTable.Instance.GetStages(TGRaidManager.Instance.DungeonID, Diffi);
        // The first stage of the chosen difficulty becomes current, and the lookups below read it
        // back through StageID.
        TGRaidManager.Instance.SetRaidStage(TGRaidManager.Instance.DungeonID, stage[0].Index);

        TGStagesTable.Stage Stagedata = TGStagesTable.Instance.GetStage(TGRaidManager.Instance.StageID);
        TGStageInfos.TGStageInfo StageInfodata = TGStageInfos.Instance.GetStageInfo(TGRaidManager.Instance.StageID);
        TGDungeonsTable.Dungeon DungeonData = TGDungeonsTable.Instance.GetDungeon(TGRaidManager.Instance.DungeonID);
        
        
        // Copies the label text and sprite of the matching popup button onto the main button so it
        // shows the current choice; selectDiffnum must be 1–4 for that child to exist.
        TGUIWndRaidInfo.Instance.BtnDiffi.GetComponentInChildren<UILabel>().text = TGUtil.GetChild(DifficultyPopup.transform, "btn_Difficulty" + selectDiffnum).GetComponentInChildren<UILabel>().text;
        TGUIWndRaidInfo.Instance.BtnDiffi.normalSprite = TGUtil.GetChild(DifficultyPopup.transform, "btn_Difficulty" + selectDiffnum).GetComponent<UIButton>().normalSprite;

        // Sets key-like strings such as "UIRaidDiffHeroTEXT_1" directly as label text.
        TGUtil.GetChild(transform, "lblBP (1)").GetComponent<UILabel>().text = "UIRaidDiff" + Diffi.ToString() + "TEXT_1";
        TGUtil.GetChild(transform, "lblBP (2)").GetComponent<UILabel>().text = "UIRaidDiff" + Diffi.ToString() + "TEXT_2";

        // When no stage is found, the cost, boss and popup updates below are all skipped.
        if (Stagedata != null)
        {
            string Name = Localization.Get(Stagedata.NameSID);
            TGUITopBar.Instance.UpdateSubBarResources(true, Name, "UITEXTinfo$UITEXTinfo_5", string.Empty, TGUITopBar.SubType.Type4);
            int APct;
            int BPct;
            // The cost is halved during a matching time event, rounding up: 15 AP becomes
            // CeilToInt(7.5) = 8.
            if (Stagedata.APoint > 0)
            {
                APct = Stagedata.APoint;
                if(TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Raid, TGEnums.TimeEventType.AP))
                {
                    APct = Mathf.CeilToInt(APct * 0.5f);
                }
                LblBP.text = Localization.Get("UINeedAP") + " " + APct.ToString();
            }
            else
            {
                BPct = Stagedata.BPoint;
                if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Raid, TGEnums.TimeEventType.BP))
                {
                    BPct = Mathf.CeilToInt(BPct * 0.5f);
                }
                LblBP.text = Localization.Get("UINeedBP") + " " + BPct.ToString();
            }            

            // Searches every battle's AI party grid for a cell with BossAdj > 0 and a positive
            // Value; break leaves only the innermost loop, so a later matching cell overwrites an
            // earlier one, and -1 stays when none matches.
            int bossId = -1;
            for (int i = 0; i < Stagedata.Battles.Battles.Count; ++i)
            {
                for (int j = 0; j < Stagedata.Battles.Battles[i].AIParty.Rows.Count; ++j)
                {
                    for (int k = 0; k < Stagedata.Battles.Battles[i].AIParty.Rows[j].Cols.Count; ++k)
                    {
                        if (Stagedata.Battles.Battles[i].AIParty.Rows[j].Cols[k].BossAdj > 0 && Stagedata.Battles.Battles[i].AIParty.Rows[j].Cols[k].Value > 0)
                        {
                            bossId = Stagedata.Battles.Battles[i].AIParty.Rows[j].Cols[k].Value;
                            break;
                        }
                    }
                }
            }

            TGCharsTable.Character bossinfo = TGCharsTable.Instance.GetCharacter(bossId);
            // When the lookup returns null, the name and story are cleared and the textures keep
            // their previous images.
            if (bossinfo != null)
            {
                // The name label receives NameSID as is, while the top bar above shows its
                // localized form.
                LblBossName.text = Stagedata.NameSID;
                LblBossStory.text = bossinfo.Desc;
                TexBoss.mainTexture = TGUtil.GetRaidBossTexture(Stagedata.RaidBossADV);
                TexBG.mainTexture = TGUtil.GetBossIconTexture(Stagedata.BossBGADV);

                TGUITopBar.Instance.SetTokenValue(bossinfo.Stats.ATTR);
            }
            else
            {
                LblBossName.text = string.Empty;
                LblBossStory.text = string.Empty;
            }
            // Re-applies both popups; an open loot popup is rebuilt from this stage.
            ShowItemPopup(isItemPopup, Stagedata);
            ShowDifficultyPopup(isDiffiPopup);
        }
    }


    /// <summary>
    /// Clears the top bar's sub bar that Refresh set up, then hides the root.
    /// </summary>
    public override void Hide()
    {
        TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1);
        Root.SetActive(false);
    }

    /// <summary>
    /// Keeps the current selectDiffnum instead of re-reading PlayerPrefs as Show does.
    /// </summary>
    public override void Restore()
    {
        base.Restore();
        Root.SetActive(true);
        Refresh(true);       
    }

    /// <summary>
    /// stage is used only when isActive is true, in which case it must not be null.
    /// </summary>
    void ShowItemPopup(bool isActive, TGStagesTable.Stage stage = null)
    {
        ItemPopup.SetActive(isActive);        
        if (isActive)
        {
            Initialize(stage);
            m_ListView.Reset();
        }
    }

    void ShowDifficultyPopup(bool isActive)
    {
        DifficultyPopup.SetActive(isActive);          
    }

    /// <summary>
    /// Loot row component, added to list rows at runtime by OnUpdateItem.
    /// </summary>
    class LootItemSlot : MonoBehaviour
    {
        UILabel ItemName;
        UILabel ItemDesc;
        UITexture ItemImg;
        UISprite ItemRank;
        bool isAwake = false;

        /// <summary>
        /// OnAwake is not a Unity message, so SetInfo calls it itself; the flag limits the child
        /// lookups to the first call.
        /// </summary>
        void OnAwake()
        {
            if (!isAwake)
            {
                isAwake = true;
                ItemName = TGUtil.GetChild(gameObject.transform, "lbl_text").GetComponent<UILabel>();
                ItemDesc = TGUtil.GetChild(gameObject.transform, "lbl_Desc").GetComponent<UILabel>();
                ItemImg = TGUtil.GetChild(gameObject.transform, "texImg").GetComponent<UITexture>();
                ItemRank = TGUtil.GetChild(gameObject.transform, "sprRank").GetComponent<UISprite>();
            }
        }

        public void SetInfo(int itemindex)
        {
            OnAwake();
            // itemindex is an entry from SlotList, that is, one of the stage's lootable item
            // indices.
            TGItemsTable.Item item = TGItemsTable.Instance.GetItem(itemindex);
            ItemName.text = item.NameSID;
            ItemDesc.text = item.Desc;
            ItemImg.mainTexture = TGUtil.GetCommonItemIconTexture(item.Icon);
            ItemRank.spriteName = TGUtil.GetRankIcon(item.Rarity);
        }
    }
}
