/*
 * Applies server replies for stages, instance stages, raids, the arena, field events, shop
 * purchases, movement, dungeon entry and exit, treasure boxes and mail onto the client's singleton
 * state, then starts scene changes or reward popups. Most callbacks take a success flag plus a
 * LitJson reply and do nothing beyond clearing their request flag unless both the flag and the
 * reply's "ret" are true. Reward handlers work out what was gained by subtracting local totals
 * from the server's totals, so each subtraction must run before UpdateUserGoods overwrites those
 * totals. The handler is found through a static weak reference that Awake fills.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System;

/// <summary>
/// One MonoBehaviour whose public callbacks are reached through the static Instance property once
/// Awake has run.
/// </summary>
public class TGWWWPacketHandler : MonoBehaviour {
    /// <summary>
    /// Cleared by OnResponseStageStart, OnResposeArenaBegin, OnStartFieldEvent and Reset; each of
    /// these clears it before looking at the reply, so a failed reply also releases it.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public bool ReqStageStart = false;
    /// <summary>
    /// Cleared only by OnResponseFieldMove and Reset, whatever the reply says.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public bool ReqFieldMove = false;
    /// <summary>
    /// In this class only Reset clears it.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public bool ReqExitTown = false;
    /// <summary>
    /// Cleared by OnReceiveEnterTownPacket, OnReceiveEnterDungeonPacket and Reset.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public bool ReqEnterFieldNode = false;
    /// <summary>
    /// Cleared by OnReceiveExitDungeonPacket and Reset.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public bool ReqEnterDungeonFieldNode = false;
    [NonSerialized]
    [HideInInspector]
    public int RaidGetGold;
    [NonSerialized]
    [HideInInspector]
    public int RaidGetRP;

    /// <summary>
    /// Set to true by the stage end, instance stage end and raid end handlers once the reply passes
    /// its success and "ret" checks; Reset leaves it as it is.
    /// </summary>
    public bool getStageEnd = false;

    // 싱글톤 처리
    static private System.WeakReference s_Instance = new System.WeakReference(null);

    /// <summary>
    /// Registers this component as the instance; if another handler wakes later, it replaces this
    /// one as the target.
    /// </summary>
    void Awake()
    {
        s_Instance.Target = this;
    }

    /// <summary>
    /// Clears the five request flags only; getStageEnd and the raid values keep their values. Unity
    /// also calls a method with this name in the editor when the component is added or reset.
    /// </summary>
    public void Reset()
    {
        ReqStageStart = false;
        ReqFieldMove = false;
        ReqEnterFieldNode = false;
        ReqEnterDungeonFieldNode = false;
        ReqExitTown = false;
    }

    /// <summary>
    /// Clears ReqStageStart first, so the flag is released on transport failure and on a "ret" of
    /// false as well.
    /// </summary>
    public void OnResponseStageStart(bool Success, JsonData Recv)
    {
        ReqStageStart = false;

        if (!Success)
        {
            return;
        }

        if ((bool)Recv["ret"])
        {
            TGUserData SupportUser = null;
            // The support friend is read before ClearResource runs, because clearing the window's
            // resources comes next and the selection is taken before that.
            if (TGWndBattleSupportSelect.Instance)
            {
                SupportUser = TGWndBattleSupportSelect.Instance.GetSelectedFriend();
               
                TGWndBattleSupportSelect.Instance.ClearResource();
            }
            // Stamps the chosen friend with the current time and marks it as used, so the same
            // support is recorded as spent.
            if (SupportUser != null)
            {
                SupportUser.UseBattleTime = TGUtil.CurTime();
                SupportUser.UseBattle = true;
            }


            // 스태미너 설정
            TGMasterInfos.Instance.APoint = (int)Recv["apoint"];
            // Both stamina values and their update times are replaced outright with the server's
            // numbers. DateTime.Parse throws if the time strings are not in a parseable format.
            TGMasterInfos.Instance.BPoint = (int)Recv["bpoint"];
            TGMasterInfos.Instance.APointUpdateTime = DateTime.Parse((string)Recv["apoint_update_time"]);
            TGMasterInfos.Instance.BPointUpdateTime = DateTime.Parse((string)Recv["bpoint_update_time"]);
            TGStageInfos.Instance.ParseBattleInfo((string)Recv["battle_info"], false);

            // If a battle object already exists, it is told the stage changed instead of loading
            // the battle scene again.
            if (TGBattle.Instance)
                TGBattle.Instance.StageChanged();
            else
                TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_BATTLE));
        }
    }

    /// <summary>
    /// Ends a normal stage and merges every optional reward block the reply carries into local
    /// state.
    /// </summary>
    public void OnResponseStageEnd(bool Success, JsonData Recv)
    {
        if (!Success)
            return;

        if (!(bool)Recv["ret"])
        {
            return;
        }

        // Set as soon as "ret" is true, before any reward parsing, so it stays true even if a
        // later block throws.
        getStageEnd = true;

        // A cleared stage records its clear info under "stageid" and adds one StageComplete
        // achievement step.
        if (Recv.HasValue("clear"))
        {
            if ((bool)Recv["clear"])
            {
                int stageid = (int)Recv["stageid"];
                TGStageInfos.Instance.SetStageClearInfo(stageid, true);
                TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.StageComplete, 1);
            }
        }

        if (Recv.HasValue("formation"))
            TGFormation.Instance.UpdateFormation((string)Recv["formation"]);

        // Unlike most keys, "levelup" is read without a HasValue check, so this reply must always
        // carry it.
        if ((bool)Recv["levelup"])
        {
            // On level up the new maximums are added to the current points and also become the new
            // caps. Example: APoint 5 and max_apoint 60 give APoint 65 and MaxAPoint 60.
            TGMasterInfos.Instance.APoint += (int)Recv["max_apoint"];
            TGMasterInfos.Instance.BPoint += (int)Recv["max_bpoint"];
            TGMasterInfos.Instance.MaxAPoint = (int)Recv["max_apoint"];
            TGMasterInfos.Instance.MaxBPoint = (int)Recv["max_bpoint"];
        }

        if (Recv.HasValue("exp"))
        {
             // The reply carries the total experience, which overwrites the local total rather
             // than adding to it.
             TGMasterInfos.Instance.MasterTotalExp = (int)Recv["exp"];
        }

        if (Recv.HasValue("userinfo"))
        {
            JsonData UserData = JsonMapper.ToObject((string)Recv["userinfo"]);

            if (UserData.HasValue("gold"))
            {
                // The gold gain is the server's gold minus local gold, taken before
                // UpdateUserGoods below replaces it. Example: 1200 from the server against 1000
                // locally adds 200 to GainGold.
                TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.GainGold, (int)UserData["gold"] - TGMasterInfos.Instance.MasterGold);
            }

            // The "userinfo" string is parsed a second time here; UserData above is used only for
            // the gold difference.
            TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));
        }

        // Both the "heros" and "heroes" spellings are accepted and each goes to AddHeroes;
        // "item"/"items" and "equipitem"/"equipments" are treated the same way below.
        if (Recv.HasValue("heros"))
        {
            TGHeroes.Instance.AddHeroes((string)Recv["heros"]);
        }
        if (Recv.HasValue("updateexp"))
        {
            TGHeroes.Instance.UpgradeHero((string)Recv["updateexp"]);
        }

        if (Recv.HasValue("update_items"))
        {
            TGEquipments.Instance.UpdateItems((string)Recv["update_items"]);
        }

        if (Recv.HasValue("item"))
        {
            TGBagage.Instance.AddItems((string)Recv["item"]);
        }
        if (Recv.HasValue("equipitem"))
        {
            TGEquipments.Instance.AddItems((string)Recv["equipitem"]);
        }

        if (Recv.HasValue("heroes"))
        {
            TGHeroes.Instance.AddHeroes((string)Recv["heroes"]);
        }
        if (Recv.HasValue("items"))
        {
            TGBagage.Instance.AddItems((string)Recv["items"]);
        }
        if (Recv.HasValue("equipments"))
        {
            TGEquipments.Instance.AddItems((string)Recv["equipments"]);
        }

        // When present, the special reward also needs "specialreward_count", "specialreward_type"
        // and "stageid", which are read without HasValue checks.
        if (Recv.HasValue("specialreward_index"))
        {
            int specialRewardIndex = (int)Recv["specialreward_index"];
            TGRewardInfo.Instance.SpecialRewardIndex = specialRewardIndex;
            TGRewardInfo.Instance.SpecialRewardCount = (int)Recv["specialreward_count"];
            TGRewardInfo.Instance.SpecialRewardType = (string)Recv["specialreward_type"];

            // The three excluded indices add nothing to inventory here. For any other index, an
            // "exchange_hero" entry means "special_hero" and "exchange_item" are added; without
            // it, the item table decides between equipment and bag.
            if (specialRewardIndex != TGGlobal.CroneIndex && specialRewardIndex != TGGlobal.SuperGodStoneIndex && specialRewardIndex != TGGlobal.GodStoneIndex)
            {
                if (Recv.HasValue("exchange_hero"))
                {
                    JsonData exchangeData = JsonMapper.ToObject((string)Recv["exchange_hero"]);

                    if (Recv.HasValue("special_hero"))
                        TGHeroes.Instance.AddHero((string)Recv["special_hero"]);

                    if (Recv.HasValue("exchange_item"))
                        TGBagage.Instance.AddItem((string)Recv["exchange_item"]);
                }
                else
                {
                    // The table lookup is used without a null check, so every special index that
                    // reaches here must exist in the item table.
                    TGItemsTable.Item itemTable = TGItemsTable.Instance.GetItem(specialRewardIndex);
                    if (itemTable.Type == TGEnums.ItemTypes.Equipment)
                    {
                        if (Recv.HasValue("specialreward"))
                            TGEquipments.Instance.AddItems((string)Recv["specialreward"]);
                    }
                    else
                    {
                        if (Recv.HasValue("specialreward"))
                            TGBagage.Instance.AddItems((string)Recv["specialreward"]);
                    }
                }
            }

            //보상을 수령하면 Clear상태도 갱신하여 Reward아이콘이 안뜨도록 처리
            int stageId = (int)Recv["stageid"];
            // The reward flag is set for every special reward index, including the excluded ones;
            // an unknown stage is skipped.
            if (TGStageInfos.Instance.GetStageInfo(stageId) != null)
                TGStageInfos.Instance.GetStageInfo(stageId).IsGetReward = true;
        }

        if (Recv.HasValue("dungeon_data"))
        {
            TGDungeonReward.Instance.UpdateDungeonReward((string)Recv["dungeon_data"]);
        }
    }

    /// <summary>
    /// Same flow as OnResponseStageEnd for instance dungeon stages, but it has no special reward
    /// block and checks "levelup" with HasValue.
    /// </summary>
    public void OnResponseInsStageEnd(bool Success, JsonData Recv)
    {
        if (!Success)
        {
            return;
        }

        if (!(bool)Recv["ret"])
        {
            return;
        }

        getStageEnd = true;

        if (Recv.HasValue("clear"))
        {
            if ((bool)Recv["clear"])
            {
                // The cleared node is found from the current location's tile and node indices, and
                // missing dungeon or node info is skipped. The clear is counted for StageComplete
                // and for InstanceStageComplete.
                TGMasterInfos.InsDungeon insDungeon = TGMasterInfos.Instance.GetInsDungeonInfo(TGMasterLocationInfo.GetMDTileIndex());
                if (insDungeon != null)
                {
                    TGMasterInfos.InsDungeon.NodeInfo nodeInfo = insDungeon.GetNodeInfo(TGMasterLocationInfo.GetMDNodeIndex());
                    if (nodeInfo != null)
                        nodeInfo.IsCleared = true;
                }

                TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.StageComplete, 1);
                TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.InstanceStageComplete, 1);
            }
        }

        if (Recv.HasValue("levelup"))
        {
            if ((bool)Recv["levelup"])
            {
                // Same level-up rule as the normal stage end: the maximums are added to the
                // current points, then stored as the caps.
                TGMasterInfos.Instance.APoint += (int)Recv["max_apoint"];
                TGMasterInfos.Instance.BPoint += (int)Recv["max_bpoint"];
                TGMasterInfos.Instance.MaxAPoint = (int)Recv["max_apoint"];
                TGMasterInfos.Instance.MaxBPoint = (int)Recv["max_bpoint"];
                
            }
        }

        if (Recv.HasValue("exp"))
        {
            TGMasterInfos.Instance.MasterTotalExp = (int)Recv["exp"];
        }

        if (Recv.HasValue("userinfo"))
        {
            JsonData UserData = JsonMapper.ToObject((string)Recv["userinfo"]);

            if (UserData.HasValue("gold"))
            {
                // The gold difference is taken before UpdateUserGoods, just as in the normal stage
                // end.
                TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.GainGold, (int)UserData["gold"] - TGMasterInfos.Instance.MasterGold);
            }

            TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));
        }

        // Hero, item and equipment keys are handled as in OnResponseStageEnd, but "update_items"
        // comes after the adds here.
        if (Recv.HasValue("heros"))
        {
            
            TGHeroes.Instance.AddHeroes((string)Recv["heros"]);
        }
        if (Recv.HasValue("updateexp"))
        {
            TGHeroes.Instance.UpgradeHero((string)Recv["updateexp"]);
        }

        if (Recv.HasValue("item"))
        {
            TGBagage.Instance.AddItems((string)Recv["item"]);
        }
        if (Recv.HasValue("equipitem"))
        {
           TGEquipments.Instance.AddItems((string)Recv["equipitem"]);
        }

        if (Recv.HasValue("heroes"))
        {
            TGHeroes.Instance.AddHeroes((string)Recv["heroes"]);
        }
        if (Recv.HasValue("items"))
        {
            TGBagage.Instance.AddItems((string)Recv["items"]);
        }
        if (Recv.HasValue("update_items"))
        {
            TGEquipments.Instance.UpdateItems((string)Recv["update_items"]);
        }
        if (Recv.HasValue("equipments"))
        {
            TGEquipments.Instance.AddItems((string)Recv["equipments"]);
        }



        if (Recv.HasValue("formation"))
            TGFormation.Instance.UpdateFormation((string)Recv["formation"]);

        if (Recv.HasValue("dungeon_data"))
        {
            TGDungeonReward.Instance.UpdateDungeonReward((string)Recv["dungeon_data"]);
        }
    }

    /// <summary>
    /// Builds the opponent's party from "party_info" and switches to the arena scene. A failed or
    /// rejected reply returns before any arena state is changed.
    /// </summary>
    public void OnResposeArenaBegin(bool Success, JsonData Recv)
    {
        // Released before the checks, so a rejected arena request also frees ReqStageStart.
        ReqStageStart = false;

        if (!Success || !(bool)Recv["ret"])
            return;

        // The old opponent's characters are cleared first; if parsing below throws, the list stays
        // empty.
        TGArenaManager.Instance.CharInfos.Clear();

        JsonData PartyData = JsonMapper.ToObject((string)Recv["party_info"]);
        // EnemyName and EnemyNick both come from "usernick".
        TGArenaManager.Instance.EnemyName = (string)PartyData["usernick"];
        if (PartyData["usernick"] != null)
            TGArenaManager.Instance.EnemyNick = (string)PartyData["usernick"];

        // "party" has the form formation|leader,member,member,... Example: "3|7,101,0,102" gives
        // formation 3, leader 7 and members 101, 0 and 102 in slots 0 to 2. PartyMembers must have
        // room for every member token.
        string[] partyTokens = ((string)PartyData["party"]).Split('|');
        TGArenaManager.Instance.PartyInfo.PartyFormation = int.Parse(partyTokens[0]);
        partyTokens = partyTokens[1].Split(',');
        TGArenaManager.Instance.PartyInfo.Leader = int.Parse(partyTokens[0]);
        for (int i = 1; i < partyTokens.Length; i++)
        {
            TGArenaManager.Instance.PartyInfo.PartyMembers[i - 1] = long.Parse(partyTokens[i]);
        }

        // Slots are keyed by hero_id; a repeated id in "heros" makes Dictionary.Add throw.
        Dictionary<long, TGHeroes.TGHeroSlot> heroSlots = new Dictionary<long, TGHeroes.TGHeroSlot>();
        JsonData HeroData = PartyData["heros"];
        for (int i = 0; i < HeroData.Count; i++)
        {
            // Each hero carries five values, read from the keys tpoint0 through tpoint4.
            int[] tpoints = new int[5];
            for (int t = 0; t < 5; t++)
            {
                tpoints[t] = (int)HeroData[i]["tpoint" + t.ToString()];
            }

            TGHeroes.TGHeroSlot heroSlot = new TGHeroes.TGHeroSlot((long)HeroData[i]["hero_id"], (int)HeroData[i]["characterindex"], (int)HeroData[i]["good"], (int)HeroData[i]["exp"], (int)HeroData[i]["friendship"], 0, 0, 0, (int)HeroData[i]["upgrade"], (long)HeroData[i]["texp"], (int)HeroData[i]["overlap"], tpoints, true);
            heroSlots.Add((long)HeroData[i]["hero_id"], heroSlot);
        }

        TGMasterLocationInfo.Instance.StageID = 11;
        TGMasterLocationInfo.Instance.DungeonID = 10;

        TGMasterInfos.PartyInfo partyInfo = TGArenaManager.Instance.PartyInfo;
        TGFormationsTable.Formation formationTable = TGFormationsTable.Instance.GetFormation(partyInfo.PartyFormation);
        int memberIndex = 0;
        // Walks the formation row by row and column by column. Cells with Job 0 or flagged
        // IsFriend are skipped without using a member. Every other cell uses the next PartyMembers
        // entry in order. An id of 0 leaves that cell empty, and any other id must be in heroSlots
        // or the lookup throws. Example: cells [Job 0, Job 2, friend, Job 1] with members [101, 0]
        // place 101 in the second cell and leave the fourth empty.
        for (int row = 0; row < formationTable.Rows.Count; row++)
        {
            for (int col = 0; col < formationTable.Rows[row].Cols.Count; col++)
            {
                if (formationTable.Rows[row].Cols[col].Job == 0 || formationTable.Rows[row].Cols[col].IsFriend)
                    continue;

                long heroId = partyInfo.PartyMembers[memberIndex];
                if (heroId != 0)
                    TGArenaManager.Instance.CharInfos.Add(heroId, heroSlots[heroId].CharacterInfo);

                memberIndex++;
            }
        }

        TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_ARENA));
    }

    /// <summary>
    /// Ends a raid and also gathers the gains into TGRewardInfo for display, on top of updating
    /// inventory.
    /// </summary>
    public void OnResponseRaidEnd(bool Success, JsonData Recv)
    {
        if (!Success)
        {
            return;
        }

        if (!(bool)Recv["ret"])
        {
            return;
        }
        getStageEnd = true;

        if (Recv.HasValue("clear"))
        {
            if ((bool)Recv["clear"])
            {
                int stageid = (int)Recv["stageid"];
                TGStageInfos.Instance.SetRaidClearInfo(stageid);
            }
        }

        if (Recv.HasValue("formation"))
            TGFormation.Instance.UpdateFormation((string)Recv["formation"]);

        // "levelup" is required here too, and on level up the maximums are added to the points and
        // then stored as the caps.
        if ((bool)Recv["levelup"])
        {
            TGMasterInfos.Instance.APoint += (int)Recv["max_apoint"];
            TGMasterInfos.Instance.BPoint += (int)Recv["max_bpoint"];
            TGMasterInfos.Instance.MaxAPoint = (int)Recv["max_apoint"];
            TGMasterInfos.Instance.MaxBPoint = (int)Recv["max_bpoint"];
        }

        if (Recv.HasValue("exp"))
        {
            TGMasterInfos.Instance.MasterTotalExp = (int)Recv["exp"];
        }

        if (Recv.HasValue("userinfo"))
        {
            JsonData UserData = JsonMapper.ToObject((string)Recv["userinfo"]);

            // The "userinfo" here must hold all five tokens and gold. Each gain is the server
            // total minus the local total, taken before UpdateUserGoods. Example: dark_token 15
            // against MasterDT 12 records 3.
            int NewDT = (int)UserData["dark_token"] - TGMasterInfos.Instance.MasterDT;
            int NewLT = (int)UserData["light_token"] - TGMasterInfos.Instance.MasterLT;
            int NewFT = (int)UserData["fire_token"] - TGMasterInfos.Instance.MasterFT;
            int NewAT = (int)UserData["aqua_token"] - TGMasterInfos.Instance.MasterAT;
            int NewET = (int)UserData["earth_token"] - TGMasterInfos.Instance.MasterET;

            // 토큰 보상
            TGRewardInfo.Instance.AddRewardToken(NewDT, NewLT, NewFT, NewAT, NewET);
            
            // 소탕 보상
            int NewGold = (int)UserData["gold"] - TGMasterInfos.Instance.MasterGold;
            TGRewardInfo.Instance.AddRewardGold(NewGold);
            TGMasterInfos.Instance.UpdateUserGoods(UserData);
        }

        if (Recv.HasValue("heros"))
        {
            TGHeroes.Instance.AddHeroes((string)Recv["heros"]);
        }
        if (Recv.HasValue("updateexp"))
        {
            TGHeroes.Instance.UpgradeHero((string)Recv["updateexp"]);
        }

        if (Recv.HasValue("update_items"))
        {
            TGEquipments.Instance.UpdateItems((string)Recv["update_items"]);
        }

        if (Recv.HasValue("item"))
        {
            TGBagage.Instance.AddItems((string)Recv["item"]);
        }
        // Result indices and counts are paired by position. If the two arrays differ in length, no
        // item rewards are recorded, though "item" above still reached the bag.
        if (Recv.HasValue("item_results") && Recv.HasValue("item_counts"))
        {
            JsonData ResultJsonData = JsonMapper.ToObject((string)Recv["item_results"]);
            JsonData CountJsonData = JsonMapper.ToObject((string)Recv["item_counts"]);
            if (ResultJsonData.Count == CountJsonData.Count)
            {
                for (int i = 0; i < ResultJsonData.Count; i++)
                {
                    TGRewardInfo.Instance.AddRewardItem((int)ResultJsonData[i], (int)CountJsonData[i]);
                }
            }
        }
        if (Recv.HasValue("equipitem"))
        {
            TGEquipments.Instance.AddItems((string)Recv["equipitem"]);
        }
        // Each equipment result is recorded as one unit, so a repeated index is passed to
        // AddRewardItem once per occurrence.
        if (Recv.HasValue("equipitem_results"))
        {
            JsonData jsonData = JsonMapper.ToObject((string)Recv["equipitem_results"]);
            for (int i = 0; i < jsonData.Count; i++)
            {
                TGRewardInfo.Instance.AddRewardItem((int)jsonData[i], 1);
            }
        }

        if (Recv.HasValue("specialreward_index"))
        {
            int specialRewardIndex = (int)Recv["specialreward_index"];
            TGRewardInfo.Instance.SpecialRewardIndex = specialRewardIndex;
            TGRewardInfo.Instance.SpecialRewardCount = (int)Recv["specialreward_count"];

            // Gold, super god stone and god stone special rewards arrive through "userinfo". Only
            // other indices add an item or an equipment.
            if (specialRewardIndex != TGGlobal.CroneIndex && specialRewardIndex != TGGlobal.SuperGodStoneIndex && specialRewardIndex != TGGlobal.GodStoneIndex)
            {

                {
                    // Unlike the stage end handler, there is no "exchange_hero" branch and no
                    // HasValue check on "specialreward", so the key must be present for any index
                    // that gets past the filter.
                    TGItemsTable.Item itemTable = TGItemsTable.Instance.GetItem(specialRewardIndex);
                    if (itemTable.Type == TGEnums.ItemTypes.Equipment)
                    {
                        TGEquipments.Instance.AddItems((string)Recv["specialreward"]);
                    }
                    else
                    {
                        TGBagage.Instance.AddItems((string)Recv["specialreward"]);
                    }
                }
            }
        }

        Instance.getStageEnd = true;
    }

    /// <summary>
    /// Casts the weak reference's target, so it is null before any Awake has run or once the target
    /// is gone.
    /// </summary>
    public static TGWWWPacketHandler Instance
    {
        get { return (TGWWWPacketHandler)(s_Instance.Target); }
    }

    private void OnResponseUpgradeSpawn(bool Success, JsonData Recv)
    {
    }

    /// <summary>
    /// Starts a field event battle. Apart from the event-specific fields, it follows the same
    /// stamina and support-friend steps as OnResponseStageStart, and clears ReqStageStart on any
    /// reply.
    /// </summary>
    public void OnStartFieldEvent(bool Success, JsonData Recv)
    {
        ReqStageStart = false;

        if (Success && (bool)Recv["ret"])
        {
            // The friend is read before ClearResource runs below, and the window is hidden only
            // after the scene change has started.
            TGUserData SupportUser = TGWndBattleSupportSelect.Instance ? TGWndBattleSupportSelect.Instance.GetSelectedFriend() : null;
            if (SupportUser != null)
            {
                SupportUser.UseBattleTime = TGUtil.CurTime();
                SupportUser.UseBattle = true;
            }

            if (TGWndBattleSupportSelect.Instance)
            {
                TGWndBattleSupportSelect.Instance.ClearResource();
            }

            // 스태미너 설정
            TGMasterInfos.Instance.APoint = (int)Recv["apoint"];
            TGMasterInfos.Instance.BPoint = (int)Recv["bpoint"];
            TGMasterInfos.Instance.APointUpdateTime = DateTime.Parse((string)Recv["apoint_update_time"]);
            TGMasterInfos.Instance.BPointUpdateTime = DateTime.Parse((string)Recv["bpoint_update_time"]);

            // The event id and stage come from the reply, and the matching field node's event is
            // marked cleared if it is known locally.
            TGFieldEventManager.Instance.CurFileEventID = (long)Recv["fieldeventid"];
            TGFieldEventManager.Instance.CurEventStage = (int)Recv["stage"];

            TGFieldEventManager.FieldEventInfo fieldEventInfo = TGFieldEventManager.Instance.GetFieldEventInfo((int)Recv["field_index"], (int)Recv["field_node_index"]);
            if (fieldEventInfo != null)
                fieldEventInfo.IsCleared = true;

            TGMasterLocationInfo.Instance.StageID = TGFieldEventManager.Instance.CurEventStage;

            // The dungeon comes from the stage table. When the stage is not in the table,
            // DungeonID falls back to 20000.
            TGStagesTable.Stage stageTable = TGStagesTable.Instance.GetStage(TGMasterLocationInfo.Instance.StageID);
            if (stageTable == null)
                TGMasterLocationInfo.Instance.DungeonID = 20000;
            else
                TGMasterLocationInfo.Instance.DungeonID = stageTable.Dungeon;

            TGStageInfos.Instance.ParseBattleInfo((string)Recv["battle_info"], false);

            TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_BATTLE));

            TGSceneEffectManager.Instance.Stop();

            if (TGWndBattleSupportSelect.Instance)
            {
                TGWndBattleSupportSelect.Instance.Hide();
            }
        }
    }

    /// <summary>
    /// Takes no success flag, so Recv must already be a successful reply carrying "userinfo". Gains
    /// are collected per index for one popup, and silent suppresses both popups but none of the
    /// inventory updates.
    /// </summary>
    public void HandlePurchaseItem(JsonData Recv, bool silent = false)
    {
        JsonData UserData = JsonMapper.ToObject((string)Recv["userinfo"]);
        TGWndShopDetail.Instance.PurchaseItemAdjustCheck();
        // Gold and stone gains are computed before UpdateUserGoods below, because that call
        // replaces the local totals they subtract.
        int GetGold = (int)UserData["gold"] - TGMasterInfos.Instance.MasterGold;
        int GetCashStone = 0;

        Dictionary<int, int> getItems = new Dictionary<int, int>();
        // The paid stone total is the shared "supergodstone" plus the platform's own field:
        // Android, iOS, or "torvatra_supergodstone" for every other platform. Example: 10 + 50 with a
        // local total of 40 gives 20 stones gained.
        if (TGUtil.GetDevicePlatform() == TGEnums.TGDevicePlatform.Android)
        {
            GetCashStone = (int)UserData["supergodstone"] + (int)UserData["and_supergodstone"] - TGMasterInfos.Instance.MasterSuperGodStone;
        }
        else if (TGUtil.GetDevicePlatform() == TGEnums.TGDevicePlatform.iOS)
        {
            GetCashStone = (int)UserData["supergodstone"] + (int)UserData["ios_supergodstone"] - TGMasterInfos.Instance.MasterSuperGodStone;
        }
        else
        {
            GetCashStone = (int)UserData["supergodstone"] + (int)UserData["torvatra_supergodstone"] - TGMasterInfos.Instance.MasterSuperGodStone;
        }

        TGMasterInfos.Instance.UpdateUserGoods(UserData);

        // Only positive gains are shown, stone under key 3 and gold under key 1.
        if (GetCashStone > 0)
        {
            getItems.Add(3, GetCashStone);
        }

        if (GetGold > 0)
        {
            getItems.Add(1, GetGold);
        }

        if (Recv.HasValue("item"))
        {
            TGBagage.Instance.AddItems((string)Recv["item"]);
        }

        if (Recv.HasValue("equipitem"))
        {
            TGEquipments.Instance.AddItems((string)Recv["equipitem"]);
        }

        // Repeated equipment indices add up. Example: [50, 50, 51] gives 50→2 and 51→1.
        if (Recv.HasValue("equipitem_results"))
        {
            JsonData EquipitemResults = JsonMapper.ToObject((string)Recv["equipitem_results"]);
            for (int i = 0; i < EquipitemResults.Count; i++)
            {
                if (!getItems.ContainsKey((int)EquipitemResults[i]))
                {
                    getItems.Add((int)EquipitemResults[i], 1);
                }

                else
                    getItems[(int)EquipitemResults[i]] += 1;
            }
        }

        // When "item_results" is present, "item_counts" must be too; they are paired by position,
        // and a repeated index sums its counts.
        if (Recv.HasValue("item_results"))
        {
            JsonData ItemResult = JsonMapper.ToObject((string)Recv["item_results"]);
            JsonData ItemCounts = JsonMapper.ToObject((string)Recv["item_counts"]);

            for (int i = 0; i < ItemResult.Count; i++)
            {
                if (!getItems.ContainsKey((int)ItemResult[i]))
                {
                    getItems.Add((int)ItemResult[i], (int)ItemCounts[i]);
                }
                else
                    getItems[(int)ItemResult[i]] += (int)ItemCounts[i];
            }
        }
        if (Recv.HasValue("boostitem"))
        {
            // The boost item string is parsed here only for the popup's "itemindex"; AddBoostItem
            // receives the raw string.
            JsonData ItemResult = JsonMapper.ToObject((string)Recv["boostitem"]);

            TGBoostItem.Instance.AddBoostItem((string)Recv["boostitem"]);
            if (!silent)
            {
                TGWndOpenHelper.Instance.ShowGetBoostItem((int)ItemResult["itemindex"], Localization.Get("UICompleteBuy"));
            }
        }

        if (!silent && getItems.Count > 0)
        {
            StartCoroutine(TGWndOpenHelper.Instance.ShowGetItems(getItems, "UICompleteBuy"));
        }
    }

    /// <summary>
    /// Clears ReqFieldMove on any reply. A "ret" of false shows the server's error text and leaves
    /// the location unchanged.
    /// </summary>
    public void OnResponseFieldMove(bool Success, JsonData Recv)
    {
        ReqFieldMove = false;

        if (Success)
        {
            if (!(bool)Recv["ret"])
            {
                // Fail
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, (string)Recv["error_string"]);
                return;
            }

            // The old field is kept before it is overwritten, because WarpTown needs both the
            // source and the destination.
            int beforeField = TGMasterLocationInfo.Instance.CurFieldIndex;
            // "dest_field" and "dest_field_node_index" arrive as strings and go through int.Parse,
            // while "town_location" is read as a number.
            TGMasterLocationInfo.Instance.CurFieldIndex = int.Parse((string)Recv["dest_field"]);
            TGMasterLocationInfo.Instance.CurFieldNodeIndex = int.Parse((string)Recv["dest_field_node_index"]);
            TGMasterLocationInfo.Instance.CurTownNodeIndex = (int)Recv["town_location"];

            // In town, an existing town object warps in place; otherwise the town scene is loaded.
            // A move outside town always loads the field scene.
            if ((bool)Recv["isintown"])
            {
                // Town	
                if (TGTown.Instance)
                    TGTown.Instance.WarpTown(beforeField, TGMasterLocationInfo.Instance.CurFieldIndex);
                else
                    TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_TOWN));
                return;
            }

            TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_FIELD));
        }
    }

    /// <summary>
    /// Leaves the dungeon field, puts the dungeon node back to the gate index, and changes scene
    /// only when the target scene is not already the current one.
    /// </summary>
    public void OnReceiveExitDungeonPacket(bool Success, JsonData Recv)
    {
        ReqEnterDungeonFieldNode = false;

        if (Success && (bool)Recv["ret"])
        {
            TGMasterLocationInfo.Instance.IsInDungeonField = false;
            TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = TGDungeonFieldNode.GateNodeIndex;
            if (TGMasterLocationInfo.Instance.IsInTown)
            {
                if (TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_TOWN)
                    TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_TOWN));
            }
            else
            {
                if (TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_FIELD)
                    TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_FIELD));
            }
        }
    }

    public void OnReceiveEnterTownPacket(bool Success, JsonData Recv)
    {
        ReqEnterFieldNode = false;

        if (Success && (bool)Recv["ret"])
        {
            TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_TOWN));
        }
    }

    /// <summary>
    /// The reply is ignored while a scene change is in progress or when the current scene is
    /// neither field nor town. The dungeon row for the current DungeonID must exist, and its
    /// isMassive flag picks the scene.
    /// </summary>
    public void OnReceiveEnterDungeonPacket(bool Success, JsonData Recv)
    {
        ReqEnterFieldNode = false;

        if (Success && (bool)Recv["ret"])
        {
            if (TGSceneManager.Instance.NowChangingScene)
                return;
            if (TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_FIELD && TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_TOWN)
                return;

            TGDungeonsTable.Dungeon dungeonTable = TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.DungeonID);
            if (dungeonTable.isMassive)
            {
                TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_MASSIVEDUNGEONFIELD));
            }
            else
            {
                TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_DUNGEONFIELD));
            }
        }
    }

    /// <summary>
    /// StartCoroutine runs the reward coroutine up to its first yield at once, so inventory and
    /// goods are updated before the node is marked cleared.
    /// </summary>
    public void OnOpenTreasureBox(bool Success, JsonData Recv)
    {
        if (Success && (bool)Recv["ret"])
        {
            StartCoroutine(ShowOpenTreasureReward(Recv));

            TGMasterInfos.InsDungeon insDungeon = TGMasterInfos.Instance.GetInsDungeonInfo(TGMasterLocationInfo.GetMDTileIndex());
            if (insDungeon != null)
            {
                TGMasterInfos.InsDungeon.NodeInfo nodeInfo = insDungeon.GetNodeInfo(TGMasterLocationInfo.GetMDNodeIndex());
                if (nodeInfo != null)
                {
                    nodeInfo.IsCleared = true;

                    // When the node manager exists, the opened node resets its data and
                    // reachability, and so does each non-null linked node.
                    if (TGMDungeonFieldNodeManager.Instance)
                    {
                        TGMDungeonFieldNode fieldNode = TGMDungeonFieldNodeManager.Instance.GetNode(TGMasterLocationInfo.GetMDNodeIndex());
                        if (fieldNode)
                        {
                            fieldNode.ResetNodeData();
                            fieldNode.ResetReachable();

                            for (int i = 0; i < fieldNode.linkedNodes.Count; i++)
                            {
                                if (fieldNode.linkedNodes[i])
                                    ((TGMDungeonFieldNode)fieldNode.linkedNodes[i]).ResetReachable();
                            }
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Builds a map from index to count for the reward popup and applies each reward block to
    /// inventory along the way.
    /// </summary>
    public System.Collections.IEnumerator ShowOpenMailReward(JsonData Recv)
    {
        Dictionary<int, int> GetItems = new Dictionary<int, int>();

        if (Recv.HasValue("item"))
        {
            // The map returned by the bag's AddItems replaces the empty one, so the bag's result
            // is the starting point.
            GetItems = TGBagage.Instance.AddItems((string)Recv["item"]);
        }

        //장비 착용 인벤토리에 미리 추가, 장비는 합쳐서 보여준다
        if (Recv.HasValue("equipitem"))
        {
            JsonData JsonData = JsonMapper.ToObject((string)Recv["equipitem"]);
            TGEquipments.Instance.AddItems((string)Recv["equipitem"]);

            for (int i = 0; i < JsonData.Count; i++)
            {
                if (!GetItems.ContainsKey((int)JsonData[i]["itemindex"]))
                {
                    GetItems.Add((int)JsonData[i]["itemindex"], 1);
                }
                else
                    GetItems[(int)JsonData[i]["itemindex"]] += 1;
            }
        }


        if (Recv.HasValue("hero"))
        {
            JsonData JsonData = JsonMapper.ToObject((string)Recv["hero"]);

            for (int i = 0; i < JsonData.Count; i++)
            {
                // Heroes are keyed by their base character index. A new hero leaves that entry at
                // 0. A hero already owned lowers it by 1 and lowers the entry of the rarity's
                // reduction item by 1, removing it at 0. Example: a rarity 3 duplicate reads
                // Raritys[2], and an entry of 1 for that item is removed.
                TGCharsTable.Character charTable = TGCharsTable.Instance.GetCharacter((int)JsonData[i]["characterindex"]);
                if (charTable != null)
                {
                    TGCharsTable.Character basecharTable = TGCharsTable.Instance.GetCharacter(charTable.Base);
                    bool isNew = TGHeroes.Instance.GetHero((long)JsonData[i]["hero_id"]) == null;

                    TGHeroes.Instance.AddHero(JsonData[i]);

                    int characterindex = basecharTable.Index;
                    if (!GetItems.ContainsKey(characterindex))
                    {
                        GetItems.Add(characterindex, 0);
                    }

                    if (!isNew)
                    {
                        GetItems[characterindex] -= 1;

                        int getOverItem = TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[basecharTable.Rarity-1];
                        if (GetItems.ContainsKey(getOverItem))
                        {
                            GetItems[getOverItem] -= 1;

                            if (GetItems[getOverItem] == 0)
                                GetItems.Remove(getOverItem);
                        }
                    }
                }
            }
        }

        if (Recv.HasValue("userinfo"))
        {
            JsonData UserData = JsonMapper.ToObject((string)Recv["userinfo"]);

            // Only currencies that grew are added, each as the server value minus the local one.
            // "supergodstone" is compared with the free stone total. UpdateUserGoods runs only
            // after every difference is taken.
            if ((int)UserData["gold"] > TGMasterInfos.Instance.MasterGold)
                GetItems.Add(TGGlobal.CroneIndex, (int)UserData["gold"] - TGMasterInfos.Instance.MasterGold);

            if ((int)UserData["supergodstone"] > TGMasterInfos.Instance.MasterFreeSuperGodStone)
                GetItems.Add(3, (int)UserData["supergodstone"] - TGMasterInfos.Instance.MasterFreeSuperGodStone);

            if ((int)UserData["godstone"] > TGMasterInfos.Instance.MasterGodStone)
                GetItems.Add(4, (int)UserData["godstone"] - TGMasterInfos.Instance.MasterGodStone);

            if ((int)UserData["dark_token"] > TGMasterInfos.Instance.MasterDT)
                GetItems.Add(TGGlobal.DarkTokenIndex, (int)UserData["dark_token"] - TGMasterInfos.Instance.MasterDT);

            if ((int)UserData["light_token"] > TGMasterInfos.Instance.MasterLT)
                GetItems.Add(TGGlobal.LightTokenIndex, (int)UserData["light_token"] - TGMasterInfos.Instance.MasterLT);

            if ((int)UserData["fire_token"] > TGMasterInfos.Instance.MasterFT)
                GetItems.Add(TGGlobal.FireTokenIndex, (int)UserData["fire_token"] - TGMasterInfos.Instance.MasterFT);

            if ((int)UserData["aqua_token"] > TGMasterInfos.Instance.MasterAT)
                GetItems.Add(TGGlobal.AquaTokenIndex, (int)UserData["aqua_token"] - TGMasterInfos.Instance.MasterAT);

            if ((int)UserData["earth_token"] > TGMasterInfos.Instance.MasterET)
                GetItems.Add(TGGlobal.EarthTokenIndex, (int)UserData["earth_token"] - TGMasterInfos.Instance.MasterET);

            TGMasterInfos.Instance.UpdateUserGoods(UserData);
        }

        // The popup is waited on as part of this coroutine, with -1L as its last argument.
        yield return TGWndOpenHelper.Instance.ShowGetItems(GetItems, "UITextGetItem", -1L);
    }

    /// <summary>
    /// Builds the treasure box popup map, using the same difference rule for gold and the two stone
    /// kinds as the mail reward.
    /// </summary>
    public System.Collections.IEnumerator ShowOpenTreasureReward(JsonData Recv)
    {
        Dictionary<int, int> GetItems = new Dictionary<int, int>();

        if (Recv.HasValue("hero"))
        {
            JsonData JsonData = JsonMapper.ToObject((string)Recv["hero"]);

            // Every hero is added to the collection, but each character index appears once in the
            // map, with the value -1.
            for (int i = 0; i < JsonData.Count; i++)
            {
                TGHeroes.Instance.AddHero(JsonData[i]);
                int characterindex = (int)JsonData[i]["characterindex"];
                if (!GetItems.ContainsKey(characterindex))
                {
                    GetItems.Add((int)JsonData[i]["characterindex"], -1);
                }
            }
        }

        if (Recv.HasValue("item"))
        {
            TGBagage.Instance.AddItems((string)Recv["item"]);
        }

        // Item results count only when both arrays have the same length, and the first count for
        // an index is kept, unlike equipment below, where repeats are summed.
        if (Recv.HasValue("item_results")&& Recv.HasValue("item_counts"))
        {
            JsonData JsonData = JsonMapper.ToObject((string)Recv["item_results"]);
            JsonData JsonDataCount = JsonMapper.ToObject((string)Recv["item_counts"]);
            if(JsonData.Count == JsonDataCount.Count)
            { 
                for (int i = 0; i < JsonData.Count; i++)
                {
                    if (!GetItems.ContainsKey((int)JsonData[i]))
                    {
                        GetItems.Add((int)JsonData[i], (int)JsonDataCount[i]);
                    }
                }
            }
        }

        if (Recv.HasValue("equipitem"))
        {
            TGEquipments.Instance.AddItems((string)Recv["equipitem"]);
        }

        if (Recv.HasValue("equipitem_results"))
        {
            JsonData JsonData = JsonMapper.ToObject((string)Recv["equipitem_results"]);
            for (int i = 0; i < JsonData.Count; i++)
            {
                if (!GetItems.ContainsKey((int)JsonData[i]))
                {
                    GetItems.Add((int)JsonData[i], 1);
                }
                else
                    GetItems[(int)JsonData[i]] += 1;
            }
        }

        // Only gold and the two stone kinds are shown here, and each difference is taken before
        // UpdateUserGoods.
        if (Recv.HasValue("userinfo"))
        {
            JsonData UserData = JsonMapper.ToObject((string)Recv["userinfo"]);

            if ((int)UserData["gold"] > TGMasterInfos.Instance.MasterGold)
                GetItems.Add(TGGlobal.CroneIndex, (int)UserData["gold"] - TGMasterInfos.Instance.MasterGold);

            if ((int)UserData["supergodstone"] > TGMasterInfos.Instance.MasterFreeSuperGodStone)
                GetItems.Add(3, (int)UserData["supergodstone"] - TGMasterInfos.Instance.MasterFreeSuperGodStone);

            if ((int)UserData["godstone"] > TGMasterInfos.Instance.MasterGodStone)
                GetItems.Add(4, (int)UserData["godstone"] - TGMasterInfos.Instance.MasterGodStone);

            TGMasterInfos.Instance.UpdateUserGoods(UserData);
        }

        yield return TGWndOpenHelper.Instance.ShowGetItems(GetItems, "UITextGetItem", -1L);
    }
}
