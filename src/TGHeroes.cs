/*
 * Keeps the player's hero roster as a list of slots and provides lookups, counts and in-place
 * sorts over it. The list is built and patched from JSON strings parsed with LitJson. SetInventory
 * replaces the whole list, while AddHero, AddHeroes, UpdateHero and UpgradeHero change it in place
 * and then recompute HasNewPromoAbleChar through CheckHasPromoteAbleChar. Party membership comes
 * from TGMasterInfos and filter and sort-direction choices come from TGSettings, so every sort
 * result depends on the current state of those singletons. The component's constructor stores it
 * as the static Instance, and OnDestroy clears it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

public class TGHeroes : MonoBehaviour
{
    public enum TGHeroSortAttribute
    {
        Fire = 0, Aqua, Earth, Dark, Light, None
    }

    public enum TGHeroSortClass
    {
        /// <summary>
        /// Each member is the matching TGEnums.Jobs value divided by 10 with integer truncation. It
        /// therefore names a job's tens group rather than the job code itself, the same grouping
        /// that IsSellable and HasOwnHero apply to character indices.
        /// </summary>
        Warrior = (int)TGEnums.Jobs.Warrior / 10, Knight = (int)TGEnums.Jobs.Knight / 10, Archer = (int)TGEnums.Jobs.Archer / 10, Assassin = (int)TGEnums.Jobs.Assassin / 10, Wizard = (int)TGEnums.Jobs.Wizard / 10, Cleric = (int)TGEnums.Jobs.Cleric / 10
    }
    public enum TGHeroSort
    {
        Get = 0, Level, Name, Rarity, HP, Def, Atk, None
    }

    /// <summary>
    /// One owned hero: its server spawn id, the New flag, the last interaction time, its
    /// CharacterInfo and a lazily cached biography quest.
    /// </summary>
    public class TGHeroSlot
    {
        public bool IsEventCharacter;

        public long SpawnID;
        /// <summary>
        /// Defaults to the moment the slot is created; every JSON path that builds or updates a
        /// slot overwrites it with the parsed "interaction_time" string.
        /// </summary>
        public DateTime InteractionTime = DateTime.Now;

        public bool New;
        public TGCharacterInfo CharacterInfo;

        /// <summary>
        /// Cache filled by BiographyQuest on first successful lookup and never reset afterwards.
        /// </summary>
        [System.NonSerialized, HideInInspector]
        private TGQuest mBiographyQuest;

        public TGHeroSlot()
        {

        }

        /// <summary>
        /// Builds CharacterInfo from the given values with a final argument of true; callers set
        /// InteractionTime separately after construction.
        /// </summary>
        public TGHeroSlot(long InSpawnID, int InCharacterID, int InGood, int InExp, int InFriendship, long InWeapon, long InArmor, long InPendant, int InUpgrade, long InTExp, int InOverlap, int[] InTPoints, bool InNew)
        {
            SpawnID = InSpawnID;
            New = InNew;
            CharacterInfo = new TGCharacterInfo(InCharacterID, InExp, InFriendship, InWeapon, InArmor, InPendant, InUpgrade, InTExp, InOverlap, InTPoints, true);
        }

        /// <summary> ½áÈ¥°¡´É ¿©ºÎ Ã¼Å© </summary>
        public bool IsSellable()
        {
            // Any party lookup result other than -1 means the hero sits in a party, so it cannot
            // be sold.
            if (!(TGMasterInfos.Instance.GetParty(SpawnID) == -1))
            {
                return false;
            }
            else if (CharacterInfo.CharacterID / 10 == TGGlobal.KailCharacterIndex / 10 || (CharacterInfo.Table.IsSellable == false))
            {
                // Reached when the character shares a tens group with TGGlobal.KailCharacterIndex
                // (e.g. indices 1203 and 1207 both give 120) or its table marks it unsellable.
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary> ÇØ´ç ÆÄÆ¼¿¡ ÀüÅõ¸â¹ö·Î µî·ÏµÇ¾îÀÖ´Â Ä³¸¯ÅÍÀÎÁö ¿©ºÎ </summary>
        /// <param name="InPartyIndex"></param>
        public bool IsPartyMember(int InPartyIndex)
        {
            // Delegates to TGMasterInfos, which owns the party rosters; the slot only supplies its
            // SpawnID.
            return TGMasterInfos.Instance.IsPartyMember(InPartyIndex, SpawnID);
        }

        /// <summary> bookÀÌº¥Æ® Äù½ºÆ® </summary>
        public TGQuest BiographyQuest
        {
            get
            {
                // Heroes without a biography return null before any lookup, so the cache stays
                // empty for them.
                if (!CharacterInfo.Table.HasBiography)
                {
                    return null;
                }

                // If GetQuest returns null the field stays null and the lookup is repeated on the
                // next access.
                if (mBiographyQuest == null)
                {
                    mBiographyQuest = TGEventManager.Instance.GetQuest(CharacterInfo.Table.Biography);
                }

                return mBiographyQuest;
            }
        }

        /// <summary> bookÀÌº¥Æ® Àü½ÃÁß¿¡ ÇöÀç stageÀÇ Å¸°Ù Á¶°Ç </summary>
        public TGEventElementCondition ClosestCondition
        {
            get
            {
                // The first start condition whose Progress is at or above the quest's CurProgress
                // is the current target; no quest or a finished quest gives null.
                if (BiographyQuest == null)
                {
                    return null;
                }

                if (BiographyQuest.IsFinished())
                {
                    return null;
                }

                TGEventElementCondition closestCondition = null;

                // Conditions are scanned in list order, so they are expected to be sorted by
                // Progress. For example, CurProgress 5 with Progress values 2, 5, 9 selects the
                // one at 5, and CurProgress 10 selects none and returns null.
                for (int i = 0; i < BiographyQuest.BiographyStartConditions.Count; i++)
                {
                    if (BiographyQuest.CurProgress <= BiographyQuest.BiographyStartConditions[i].Progress)
                    {
                        closestCondition = BiographyQuest.BiographyStartConditions[i];
                        break;
                    }
                }

                return closestCondition;
            }
        }

        /// <summary> bookÀÌº¥Æ® Å¬¸®¾îÇØ¾ßÇÏ´Â È½¼ö </summary>
        public int ClearBiographyCount
        {
            get
            {
                if (BiographyQuest == null)
                {
                    return 0;
                }

                if (BiographyQuest.IsFinished())
                {
                    // A finished quest counts every start condition as cleared.
                    return BiographyQuest.BiographyStartConditions.Count;
                }

                // The count is the index of the first condition not yet passed, e.g. CurProgress 5
                // with Progress values 2, 5, 9 gives 1. If every condition is passed, the loop
                // never breaks and the result is the full condition count.
                int clearBiogorphyCount = BiographyQuest.BiographyStartConditions.Count;

                for (int i = 0; i < BiographyQuest.BiographyStartConditions.Count; i++)
                {
                    if (BiographyQuest.CurProgress <= BiographyQuest.BiographyStartConditions[i].Progress)
                    {
                        clearBiogorphyCount = i;
                        break;
                    }
                }

                return clearBiogorphyCount;
            }
        }

        /// <summary> bookÀÌº¥Æ® ÀÖ´ÂÁö È®ÀÎ </summary>
        public bool HasAvailableBioography()
        {
            // Compares the condition's "FriendShip" requirement with friendship as an integer
            // percentage of the configured maximum. For example, FriendShip 300 with Max 1000
            // gives 30, so a requirement of 25 passes and one of 40 fails. A missing key reads as
            // -1, which passes whenever the percentage is zero or more.
            TGEventElementCondition closestCondition = ClosestCondition;
            if (closestCondition == null)
            {
                return false;
            }

            if (closestCondition.GetInt("FriendShip", -1) <= CharacterInfo.FriendShip * 100 / TGEconomyconstsTable.Instance.MainConsts.Friendship.Max)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Set to true by AddHero and AddHeroes, and cleared by SetInventory and
    /// ResetIndicatorConditions.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public bool HasNewChar;
    /// <summary>
    /// Mirrors IsPromotable as of the last CheckHasPromoteAbleChar call; ResetIndicatorConditions
    /// can clear it in between.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public bool HasNewPromoAbleChar;

    /// <summary>
    /// Slot order is changed by every Sort method and by AddHero, which inserts at the front, so
    /// indices into this list are only valid until the next such call.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public List<TGHeroSlot> Heroes = new List<TGHeroSlot>();

    private static TGHeroes s_Instance;
    /// <summary>
    /// Unity constructs the component, and the most recently constructed one becomes Instance.
    /// </summary>
    public TGHeroes()
    {
        s_Instance = this;
    }

    /// <summary>
    /// Empties the roster only; HasNewChar and HasNewPromoAbleChar keep their values.
    /// </summary>
    public void Reset()
    {
        Heroes.Clear();
    }

    public int GetNewCount()
    {
        int NewCounter = 0;
        for (int i = 0; i < Heroes.Count; ++i)
        {
            if (Heroes[i].New)
            {
                ++NewCounter;
            }
        }
        return NewCounter;
    }

    public bool IsPromotable()
    {
        // Stops at the first hero whose CharacterInfo reports an available promotion; an empty
        // roster gives false.
        for (int i = 0; i < Heroes.Count; ++i)
        {
            if (Heroes[i].CharacterInfo.AvailablePromotion())
            {
                return true;
            }
        }

        return false;
    }

    public void CheckHasPromoteAbleChar()
    {
        // Recomputes the indicator from the whole roster on each call, so the add and update paths
        // rescan every hero.
        if (IsPromotable())
        {
            HasNewPromoAbleChar = true;
        }
        else
        {
            HasNewPromoAbleChar = false;
        }
    }

    /// <summary> ÇØ´ç Ä³¸¯ÅÍ¸¦ º¸À¯ÇÏ°í ÀÖ´ÂÁö È®ÀÎ </summary>
    /// <param name="InHeroIndex">ÀÎµ¦½º</param>
    /// <returns>º¸À¯ ¿©ºÎ</returns>
    public bool HasOwnHero(int InHeroIndex)
    {
        for (int i = 0; i < Heroes.Count; ++i)
        {
            // Matches a hero in the same tens group whose index is at or above the requested one.
            // For example, a request for 1032 is met by an owned 1035 (103 equals 103 and 1035 is
            // at least 1032) but not by an owned 1031.
            if (Heroes[i].CharacterInfo.Table.Index / 10 == InHeroIndex / 10 && Heroes[i].CharacterInfo.Table.Index >= InHeroIndex)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary> ÇØ´ç Ä³¸¯ÅÍ¸¦ ¹ÝÈ¯ </summary>
    /// <param name="InInventoryID">spawnid</param>
    public TGHeroSlot GetHero(long InInventoryID)
    {
        // Linear search by SpawnID; returns null when no slot matches, which the remove methods
        // pass straight to List.Remove.
        for (int i = 0; i < Heroes.Count; ++i)
        {
            TGHeroSlot slot = Heroes[i];
            if (slot.SpawnID == InInventoryID)
            {
                return slot;
            }
        }

        return null;
    }

    /// <summary> ¿µ¿õ ÀÎµ¦½º·Î Ä³¸¯ÅÍ¸¦ ¹ÝÈ¯ </summary>
    /// <param name="InCharacterIndex">¿µ¿õ ÀÎµ¦½º = index</param>
    public TGHeroSlot GetHeroByIndex(int InCharacterIndex)
    {
        for (int i = 0; i < Heroes.Count; ++i)
        {
            TGHeroSlot slot = Heroes[i];
            // Exact match on the table Index, unlike HasOwnHero's tens-group match; the first
            // match in current list order wins.
            if (slot.CharacterInfo.Table.Index == InCharacterIndex)
            {
                return slot;
            }
        }

        return null;
    }

    /// <summary> base ÀÎµ¦½º·Î Ä³¸¯ÅÍ¸¦ ¹ÝÈ¯ </summary>
    /// <param name="InCharacterIndex">¿µ¿õ ÀÎµ¦½º</param>
    public TGHeroSlot GetHeroByBaseIndex(int InCharacterIndex)
    {
        for (int i = 0; i < Heroes.Count; ++i)
        {
            TGHeroSlot slot = Heroes[i];
            // Matches the table's Base field rather than its Index; the first match in current
            // list order is returned.
            if (slot.CharacterInfo.Table.Base == InCharacterIndex)
            {
                return slot;
            }
        }

        return null;
    }

    /// <summary> ½ºÅä¸®¿Ï·á ÇÑ Ä³¸¯Å¸ÀÇ ¼ö </summary>
    public int GetTotalClearBiographyCount()
    {
        int clearBiographyCount = 0;

        // Counts only heroes that have a biography quest and whose quest reports finished.
        for (int i = 0; i < Heroes.Count; ++i)
        {
            if (Heroes[i].BiographyQuest != null)
            {
                if (Heroes[i].BiographyQuest.IsFinished())
                {
                    clearBiographyCount++;
                }
            }
        }

        return clearBiographyCount;
    }

    /// <summary> ½ºÅä¸® ÀÌº¥Æ®°¡ ÀÖ´Â Ä³¸¯Å¸ÀÇ ¼ö </summary>
    public int GetAvailableBiographyCount()
    {
        int availableBiographyCount = 0;
        // Each slot is checked through HasAvailableBioography, which resolves the quest and the
        // friendship threshold for that hero.
        foreach (TGHeroSlot slot in Heroes)
        {
            if (slot.HasAvailableBioography())
            {
                availableBiographyCount++;
            }
        }

        return availableBiographyCount;
    }

    #region SorterFilter

    /// <summary>
    /// Returns true when the hero's job or attribute has its TGSettings filter switched off. Job
    /// settings are checked before attribute settings and the first disabled match wins. A job or
    /// attribute outside the listed values is never filtered.
    /// </summary>
    public bool IsFiltered(int InJob, TGEnums.AttrTypes InAttr)
    {
        if (TGSettings.Instance.FilterKnight == false && InJob == (int)TGEnums.Jobs.Knight)
        {
            return true;
        }
        else if (TGSettings.Instance.FilterWarrior == false && InJob == (int)TGEnums.Jobs.Warrior)
        {
            return true;
        }
        else if (TGSettings.Instance.FilterThief == false && InJob == (int)TGEnums.Jobs.Assassin)
        {
            return true;
        }
        else if (TGSettings.Instance.FilterArcher == false && InJob == (int)TGEnums.Jobs.Archer)
        {
            return true;
        }
        else if (TGSettings.Instance.FilterWizard == false && InJob == (int)TGEnums.Jobs.Wizard)
        {
            return true;
        }
        else if (TGSettings.Instance.FilterCleric == false && InJob == (int)TGEnums.Jobs.Cleric)
        {
            return true;
        }
        else if (TGSettings.Instance.FilterFire == false && InAttr == TGEnums.AttrTypes.Fire)
        {
            return true;
        }
        else if (TGSettings.Instance.FilterAqua == false && InAttr == TGEnums.AttrTypes.Aqua)
        {
            return true;
        }
        else if (TGSettings.Instance.FilterEarth == false && InAttr == TGEnums.AttrTypes.Earth)
        {
            return true;
        }
        else if (TGSettings.Instance.FilterLight == false && InAttr == TGEnums.AttrTypes.Light)
        {
            return true;
        }
        else if (TGSettings.Instance.FilterDark == false && InAttr == TGEnums.AttrTypes.Dark)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool IsFiltered(TGHeroSlot InSlot)
    {
        // Uses the table's Job together with CharacterInfo.Attribute, which may differ from the
        // table's Stats values used by SortJob and SortAttr.
        return IsFiltered(InSlot.CharacterInfo.Table.Job, InSlot.CharacterInfo.Attribute);
    }

    public void SortFilter()
    {
        // Pairwise swaps move every unfiltered hero ahead of every filtered one, but order inside
        // each group may change. For example, [F, U1, U2] becomes [U1, F, U2] at i=0, j=1, then
        // [U1, U2, F] at i=1, j=2.
        for (int i = 0; i < Heroes.Count - 1; ++i)
        {
            for (int j = i + 1; j < Heroes.Count; ++j)
            {
                if (IsFiltered(Heroes[i]) == true && IsFiltered(Heroes[j]) == false)
                {
                    TGHeroSlot temp = Heroes[i];
                    Heroes[i] = Heroes[j];
                    Heroes[j] = temp;
                }
            }
        }
    }

    public void SortJob()
    {
        // Orders by Stats.Job with the direction from CheckUpAscending; equal jobs fall back to
        // ascending SpawnID regardless of direction.
        Heroes.Sort((TGHeroSlot s1, TGHeroSlot s2) =>
        {
            if (s1.CharacterInfo.Table.Stats.Job != s2.CharacterInfo.Table.Stats.Job)
            {
                return s1.CharacterInfo.Table.Stats.Job.CompareTo(s2.CharacterInfo.Table.Stats.Job) * CheckUpAscending();
            }
            return s1.SpawnID.CompareTo(s2.SpawnID);
        });
    }

    public void SortAttr()
    {
        // Same scheme as SortJob, keyed on Stats.ATTR.
        Heroes.Sort((TGHeroSlot s1, TGHeroSlot s2) =>
        {
            if (s1.CharacterInfo.Table.Stats.ATTR != s2.CharacterInfo.Table.Stats.ATTR)
            {
                return s1.CharacterInfo.Table.Stats.ATTR.CompareTo(s2.CharacterInfo.Table.Stats.ATTR) * CheckUpAscending();
            }
            return s1.SpawnID.CompareTo(s2.SpawnID);
        });
    }
    /// <summary>
    /// Puts New heroes first when InIsCheckNew is set, then members of InCurrentParty, then sorts
    /// on Rarity*100+Level. Rarity dominates while Level stays under 100: rarity 5 at level 30
    /// gives 530 and outranks rarity 4 at level 80, which gives 480.
    /// </summary>
    public void SortRarity(int InCurrentParty, bool InIsCheckNew = true)
    {
        Heroes.Sort((TGHeroSlot s1, TGHeroSlot s2) =>
        {
            if (InIsCheckNew == true && s1.New != s2.New)
            {
                // Comparing s2 against s1 on a bool places true before false, so New heroes lead;
                // the party check below uses the same trick.
                return s2.New.CompareTo(s1.New);
            }
            bool IsMember1 = s1.IsPartyMember(InCurrentParty);
            bool IsMember2 = s2.IsPartyMember(InCurrentParty);

            if (IsMember1 != IsMember2)
            {
                return IsMember2.CompareTo(IsMember1);
            }

            if (s2.CharacterInfo.Table.Rarity * 100 + s2.CharacterInfo.Level == s1.CharacterInfo.Table.Rarity * 100 + s1.CharacterInfo.Level)
            {
                // Equal rarity-level keys fall back to SpawnID, and this tie-break also follows
                // the sort direction.
                return s1.SpawnID.CompareTo(s2.SpawnID) * CheckUpAscending();
            }
            // The base order is descending, because s2 is compared against s1; CheckUpAscending
            // returning -1 makes it ascending.
            return (s2.CharacterInfo.Table.Rarity * 100 + s2.CharacterInfo.Level).CompareTo(s1.CharacterInfo.Table.Rarity * 100 + s1.CharacterInfo.Level) * CheckUpAscending();
        });
    }

    /// <summary>
    /// Orders by acquisition through SpawnID, ascending by default and descending when
    /// CheckUpAscending gives -1. New heroes and party members are always placed first.
    /// </summary>
    public void SortGet(int InCurrentParty)
    {
        Heroes.Sort((TGHeroSlot s1, TGHeroSlot s2) =>
        {
            if (s1.New != s2.New)
            {
                return s2.New.CompareTo(s1.New);
            }
            bool IsMember1 = s1.IsPartyMember(InCurrentParty);
            bool IsMember2 = s2.IsPartyMember(InCurrentParty);

            if (IsMember1 != IsMember2)
            {
                return IsMember2.CompareTo(IsMember1);
            }
            // Unlike the stat sorts, the base comparison here is s1 against s2, so the shared
            // setting reverses in meaning relative to them.
            return s1.SpawnID.CompareTo(s2.SpawnID) * CheckUpAscending();
        });
    }

    public void SortLevel(int InCurrentParty)
    {
        Heroes.Sort((TGHeroSlot s1, TGHeroSlot s2) =>
        {
            if (s1.New != s2.New)
            {
                return s2.New.CompareTo(s1.New);
            }
            bool IsMember1 = s1.IsPartyMember(InCurrentParty);
            bool IsMember2 = s2.IsPartyMember(InCurrentParty);

            if (IsMember1 != IsMember2)
            {
                return IsMember2.CompareTo(IsMember1);
            }
            // Higher level comes first by default.
            return s2.CharacterInfo.Level.CompareTo(s1.CharacterInfo.Level) * CheckUpAscending();
        });
    }

    public void SortName(int InCurrentParty)
    {
        Heroes.Sort((TGHeroSlot s1, TGHeroSlot s2) =>
        {
            if (s1.New != s2.New)
            {
                return s2.New.CompareTo(s1.New);
            }
            bool IsMember1 = s1.IsPartyMember(InCurrentParty);
            bool IsMember2 = s2.IsPartyMember(InCurrentParty);

            if (IsMember1 != IsMember2)
            {
                return IsMember2.CompareTo(IsMember1);
            }
            // Compares localized display names with string.CompareTo, which is culture-sensitive,
            // so the result follows the current culture's collation.
            return Localization.Get(s1.CharacterInfo.Table.NameSID).CompareTo(Localization.Get(s2.CharacterInfo.Table.NameSID)) * CheckUpAscending();
        });
    }

    public void SortHP(int InCurrentParty)
    {
        Heroes.Sort((TGHeroSlot s1, TGHeroSlot s2) =>
        {
            if (s1.New != s2.New)
            {
                return s2.New.CompareTo(s1.New);
            }
            bool IsMember1 = s1.IsPartyMember(InCurrentParty);
            bool IsMember2 = s2.IsPartyMember(InCurrentParty);

            if (IsMember1 != IsMember2)
            {
                return IsMember2.CompareTo(IsMember1);
            }
            // Higher HP comes first by default.
            return s2.CharacterInfo.HP.CompareTo(s1.CharacterInfo.HP) * CheckUpAscending();
        });
    }

    public void SortAtk(int InCurrentParty)
    {
        Heroes.Sort((TGHeroSlot s1, TGHeroSlot s2) =>
        {
            if (s1.New != s2.New)
            {
                return s2.New.CompareTo(s1.New);
            }
            bool IsMember1 = s1.IsPartyMember(InCurrentParty);
            bool IsMember2 = s2.IsPartyMember(InCurrentParty);

            if (IsMember1 != IsMember2)
            {
                return IsMember2.CompareTo(IsMember1);
            }
            // Higher ATK comes first by default.
            return s2.CharacterInfo.ATK.CompareTo(s1.CharacterInfo.ATK) * CheckUpAscending();
        });
    }

    public void SortDef(int InCurrentParty)
    {
        Heroes.Sort((TGHeroSlot s1, TGHeroSlot s2) =>
        {
            if (s1.New != s2.New)
            {
                return s2.New.CompareTo(s1.New);
            }
            bool IsMember1 = s1.IsPartyMember(InCurrentParty);
            bool IsMember2 = s2.IsPartyMember(InCurrentParty);

            if (IsMember1 != IsMember2)
            {
                return IsMember2.CompareTo(IsMember1);
            }
            // Higher DEF comes first by default.
            return s2.CharacterInfo.DEF.CompareTo(s1.CharacterInfo.DEF) * CheckUpAscending();
        });
    }

    /// <summary>
    /// Every sort multiplies its main comparison by this value. Returning -1 when
    /// FilterHeroSortisUpAsc is set reverses that comparison, while 1 keeps it as written.
    /// </summary>
    public int CheckUpAscending()
    {
        if (TGSettings.Instance.FilterHeroSortisUpAsc)
        {
            return -1;
        }
        else
        {
            return 1;
        }
    }

    /// <summary> sort´ë»óÀ» µî·ÏµÈ Ä³¸¯ÅÍ, ´ëÇ¥ÆÀ ¿©ºÎ¿¡ ÀÇÇØ sort </summary>
    /// <param name="DisableIDs">sort´ë»ó spawnid</param>
    public void SortEnable(List<long> DisableIDs)
    {
        // Heroes whose SpawnID is in DisableIDs sink below the rest, and within each group a
        // higher Rarity*100+Level comes first. This sort ignores the direction setting and has no
        // tie-break, so equal keys compare as 0. Because List.Sort is unstable, their relative
        // order may change.
        Heroes.Sort((TGHeroSlot s1, TGHeroSlot s2) =>
        {
            int disableSort = 0;
            if (DisableIDs.Contains(s1.SpawnID) && !DisableIDs.Contains(s2.SpawnID))
            {
                disableSort = 1;
            }
            else if (!DisableIDs.Contains(s1.SpawnID) && DisableIDs.Contains(s2.SpawnID))
            {
                disableSort = -1;
            }

            if (disableSort == 0 && s2.CharacterInfo.Table.Rarity * 100 + s2.CharacterInfo.Level < s1.CharacterInfo.Table.Rarity * 100 + s1.CharacterInfo.Level)
            {
                disableSort = -1;
            }
            else if (disableSort == 0 && s2.CharacterInfo.Table.Rarity * 100 + s2.CharacterInfo.Level > s1.CharacterInfo.Table.Rarity * 100 + s1.CharacterInfo.Level)
            {
                disableSort = 1;
            }

            return disableSort;
        });
    }

    #endregion
    public void RemoveInventory(string InRemoveList)
    {
        // Expects a JSON array of spawn ids. An id with no matching slot makes GetHero return
        // null, and List.Remove then finds nothing to remove.
        JsonData RemoveList = JsonMapper.ToObject(InRemoveList);
        for (int i = 0; i < RemoveList.Count; ++i)
        {
            Heroes.Remove(GetHero((long)RemoveList[i]));
        }
    }

    public void RemoveHero(long InInventoryID)
    {
        // Unlike the add and update paths, removal does not recompute HasNewPromoAbleChar.
        Heroes.Remove(GetHero(InInventoryID));
    }

    public void UpdateHero(JsonData InJsonData)
    {
        // Applies one JSON hero object to the slot with the same "hero_id". When none matches,
        // nothing changes except the promotion flag being recomputed; the New flag is never
        // touched here.
        for (int i = 0; i < Heroes.Count; ++i)
        {
            TGHeroSlot slot = Heroes[i];
            if ((long)InJsonData["hero_id"] == slot.SpawnID)
            {
                // The five training points come from keys "tpoint0" to "tpoint4".
                int[] tpoints = new int[5];
                for (int j = 0; j < 5; ++j)
                {
                    tpoints[j] = (int)InJsonData["tpoint" + j.ToString()];
                }
                slot.InteractionTime = DateTime.Parse((string)InJsonData["interaction_time"]);
                slot.CharacterInfo.Update((int)InJsonData["characterindex"], (int)InJsonData["exp"], (int)InJsonData["friendship"], (long)InJsonData["arms"], (long)InJsonData["armor"], (long)InJsonData["pendant"], (int)InJsonData["upgrade"], (long)InJsonData["texp"], (int)InJsonData["overlap"], tpoints, true);
                break;
            }
        }

        CheckHasPromoteAbleChar();
    }

    public void UpdateHero(string InInventory)
    {
        JsonData JsonData = JsonMapper.ToObject(InInventory);
        UpdateHero(JsonData);
    }

    /// <summary>
    /// Takes a JSON array of hero objects. The gains are computed before CharacterInfo.Update
    /// overwrites Exp, TExp and FriendShip, so they are the difference between the server value and
    /// the stored one. For example, a stored Exp of 1200 and a server exp of 1500 give
    /// CurrentGetExp 300.
    /// </summary>
    public void UpgradeHero(string InInventory)
    {
        JsonData JsonData = JsonMapper.ToObject(InInventory);
        for (int i = 0; i < JsonData.Count; ++i)
        {
            for (int j = 0; j < Heroes.Count; ++j)
            {
                TGHeroSlot slot = Heroes[j];
                if ((long)JsonData[i]["hero_id"] == slot.SpawnID)
                {
                    // At max level the exp gain is forced to 0, and any negative difference is
                    // clamped to 0 below.
                    if (slot.CharacterInfo.MaxLevel == slot.CharacterInfo.Level)
                    {
                        slot.CharacterInfo.CurrentGetExp = 0;
                    }
                    else
                    {
                        slot.CharacterInfo.CurrentGetExp = (int)JsonData[i]["exp"] - slot.CharacterInfo.Exp;
                    }
                    if (slot.CharacterInfo.CurrentGetExp < 0)
                    {
                        slot.CharacterInfo.CurrentGetExp = 0;
                    }

                    // TExp gets the same treatment against the transcend level cap.
                    if (slot.CharacterInfo.TranscendMaxLevel == slot.CharacterInfo.TranscendLevel)
                    {
                        slot.CharacterInfo.CurrentGetTExp = 0;
                    }
                    else
                    {
                        slot.CharacterInfo.CurrentGetTExp = (long)JsonData[i]["texp"] - slot.CharacterInfo.TExp;
                    }
                    if (slot.CharacterInfo.CurrentGetTExp < 0)
                    {
                        slot.CharacterInfo.CurrentGetTExp = 0;
                    }

                    // Friendship has no cap check, only the clamp at 0.
                    slot.CharacterInfo.CurrentGetFriendShip = (int)JsonData[i]["friendship"] - slot.CharacterInfo.FriendShip;
                    if (slot.CharacterInfo.CurrentGetFriendShip < 0)
                    {
                        slot.CharacterInfo.CurrentGetFriendShip = 0;
                    }
                    int[] tpoints = new int[5];
                    for (int k = 0; k < 5; ++k)
                    {
                        tpoints[k] = (int)JsonData[i]["tpoint" + k.ToString()];
                    }
                    slot.InteractionTime = DateTime.Parse((string)JsonData[i]["interaction_time"]);
                    slot.CharacterInfo.Update((int)JsonData[i]["characterindex"], (int)JsonData[i]["exp"], (int)JsonData[i]["friendship"], (long)JsonData[i]["arms"], (long)JsonData[i]["armor"], (long)JsonData[i]["pendant"], (int)JsonData[i]["upgrade"], (int)JsonData[i]["texp"], (int)JsonData[i]["overlap"], tpoints, true);
                    break;
                }
            }
        }

        CheckHasPromoteAbleChar();
    }

    public TGHeroSlot AddHero(string InInventory)
    {
        JsonData JsonData = JsonMapper.ToObject(InInventory);
        return AddHero(JsonData);
    }

    /// <summary>
    /// A "hero_id" already in the roster is routed to UpdateHero and its existing slot is returned.
    /// That path sets no HasNewChar and counts no achievement.
    /// </summary>
    public TGHeroSlot AddHero(JsonData JsonData)
    {
        int[] tpoints = new int[5];
        for (int i = 0; i < 5; ++i)
        {
            tpoints[i] = (int)JsonData["tpoint" + i.ToString()];
        }

        TGHeroSlot existSlot = GetHero((long)JsonData["hero_id"]);
        if (existSlot != null)
        {
            UpdateHero(JsonData);
            return existSlot;
        }

        // Newly added slots start with New set to true, which puts them first in the sorts that
        // check New.
        TGHeroSlot slot = new TGHeroSlot((long)JsonData["hero_id"], (int)JsonData["characterindex"], (int)JsonData["good"], (int)JsonData["exp"], (int)JsonData["friendship"], (long)JsonData["arms"], (long)JsonData["armor"], (long)JsonData["pendant"], (int)JsonData["upgrade"], (long)JsonData["texp"], (int)JsonData["overlap"], tpoints, true);
        slot.InteractionTime = DateTime.Parse((string)JsonData["interaction_time"]);

        // Inserting at index 0 keeps the newest hero at the front until the next sort.
        Heroes.Insert(0, slot);
        // Only newly added heroes of rarity 4 or 5 increase an achievement counter, by 1 each;
        // other rarities count nothing.
        switch (slot.CharacterInfo.Table.Rarity)
        {
            case 4:
                TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.HeroGetRarity4, 1);
                break;
            case 5:
                TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.HeroGetRarity5, 1);
                break;
        }

        HasNewChar = true;
        CheckHasPromoteAbleChar();

        return slot;
    }

    /// <summary>
    /// Each array element goes through AddHero, so duplicates become updates. HasNewChar is set to
    /// true afterwards even when the array is empty or every element already existed.
    /// </summary>
    public void AddHeroes(string InInventories)
    {
        JsonData JsonData = JsonMapper.ToObject(InInventories);
        for (int i = 0; i < JsonData.Count; i++)
        {
            AddHero(JsonData[i]);
        }

        HasNewChar = true;
        CheckHasPromoteAbleChar();
    }
    /// <summary>
    /// Replaces the whole roster with the JSON array. Entries whose "characterindex" has no entry
    /// in TGCharsTable are skipped.
    /// </summary>
    public void SetInventory(string InInventory)
    {
        JsonData JsonData = JsonMapper.ToObject(InInventory);
        Heroes.Clear();
        for (int i = 0; i < JsonData.Count; ++i)
        {
            JsonData JsonDatum = JsonData[i];
            if (TGCharsTable.Instance.GetCharacter((int)JsonDatum["characterindex"]) == null)
            {
                continue;
            }

            int[] tpoints = new int[5];
            for (int j = 0; j < 5; ++j)
            {
                tpoints[j] = (int)JsonDatum["tpoint" + j.ToString()];
            }

            // Slots loaded here start with New set to false, and HasNewChar is cleared after the
            // loop.
            TGHeroSlot slot = new TGHeroSlot((long)JsonDatum["hero_id"], (int)JsonDatum["characterindex"], (int)JsonDatum["good"], (int)JsonDatum["exp"], (int)JsonDatum["friendship"], (long)JsonDatum["arms"], (long)JsonDatum["armor"], (long)JsonDatum["pendant"], (int)JsonDatum["upgrade"], (long)JsonDatum["texp"], (int)JsonDatum["overlap"], tpoints, false);
            slot.InteractionTime = DateTime.Parse((string)JsonDatum["interaction_time"]);
            Heroes.Add(slot);
        }
        HasNewChar = false;
        CheckHasPromoteAbleChar();
    }

    /// <summary>
    /// Clears both indicator flags without touching the roster; the next add or update recomputes
    /// HasNewPromoAbleChar.
    /// </summary>
    public void ResetIndicatorConditions()
    {
        HasNewChar = false;
        HasNewPromoAbleChar = false;
    }

    /// <summary>
    /// Collects every spawn id seated in parties 0 to TGGlobal.MaxParty - 1, skipping 0 entries and
    /// duplicates. This means a hero in two parties appears once.
    /// </summary>
    public List<long> GetUsedIDs()
    {
        List<long> UsedIDs = new List<long>();
        for (int i = 0; i < TGGlobal.MaxParty; ++i)
        {
            for (int j = 0; j < TGMasterInfos.Instance.GetMembers(i).Length; ++j)
            {
                if (TGMasterInfos.Instance.GetMembers(i)[j] == 0)
                {
                    continue;
                }
                if (!UsedIDs.Contains(TGMasterInfos.Instance.GetMembers(i)[j]))
                {
                    UsedIDs.Add(TGMasterInfos.Instance.GetMembers(i)[j]);
                }
            }
        }
        return UsedIDs;
    }

    /// <summary> Ä³¸¯Å¸ ¸®½ºÆ®ÀÇ ÀÎµ¦½º¸¦ ÀÌ¿ëÇÏ¿© ±×°Å ¼ü´Ù¿îÁÐ°ú ¸ÅÄªÇÏ´Â ÀÎµ¦½º </summary>
    public int FindSlotIndex(int InCharacterID)
    {
        // Returns the position in the current list order, or -1 when absent, so the result is
        // stale after any sort, insert or removal.
        for (int i = 0; i < Heroes.Count; ++i)
        {
            if (Heroes[i].CharacterInfo.CharacterID == InCharacterID)
            {
                return i;
            }
        }
        return -1;
    }

    void OnDestroy()
    {
        // Sets Instance to null once this component is destroyed.
        s_Instance = null;
    }

    public static TGHeroes Instance
    {
        get
        {
            return s_Instance;
        }
    }
}
