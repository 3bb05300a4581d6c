/*
 * Collects the rewards of a stage run: currency totals, element tokens and a list of items or
 * heroes. AddPreItems walks the parallel reward lists of TGStageInfos. It adds every entry whose
 * target lies below CurBattleIdx * 9, gives each equipment piece its own entry and merges other
 * items by index into one counted entry. Awake stores the component in a weak reference read by
 * Instance, which is null before Awake or once the object is collected.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Either an item (Index and Count set, HeroIndex left at -1) or a hero (HeroIndex set, Index and
/// Count left at 0); neither setter changes RewardType.
/// </summary>
internal class TGRewardItem {
   public enum ItemType {
      Item,
   }

   public int Index = 0;
   public int Count = 0;
   public ItemType RewardType;
   public int HeroIndex = -1;

   public void SetItem(int InIndex, int InCount) {
      this.Index = InIndex;
      this.Count = InCount;
   }

   public void SetHero(int InHeroIndex) {
      this.HeroIndex = InHeroIndex;
   }
}

class TGRewardInfo : MonoBehaviour {
   private static System.WeakReference s_Instance = new System.WeakReference(null);

   /// <summary>
   /// AddRewardGold and AddRewardGodStone add to these Dest values; Gold, Spirit and SuperGodStone
   /// below are not changed by this class.
   /// </summary>
   public int DestGold = 0;
   public int DestSpirit = 0;
   public int DestSuperGodStone = 0;

   public int Gold = 0;
   public int Spirit = 0;
   public int SuperGodStone = 0;
   public int DarkToken = 0;
   public int LightToken = 0;
   public int FireToken = 0;
   public int AquaToken = 0;
   public int EarthToken = 0;
   [System.NonSerialized, HideInInspector]
   public int SpecialRewardCount = 0;

   public List<TGRewardItem> Items = new List<TGRewardItem>();

   [System.NonSerialized, HideInInspector]
   public int SpecialRewardIndex = -1;
   [System.NonSerialized, HideInInspector]
   public string SpecialRewardType = string.Empty;

   public void AddRewardItem(int InIndex, int InCount) {
      TGRewardItem newItem = new TGRewardItem();
      newItem.SetItem(InIndex, InCount);
      Items.Add(newItem);
   }

   public void AddRewardGold(int InCount) {
      this.DestGold += InCount;
   }

   public void AddRewardToken(int InDarkCount, int InLightCount, int InFireCount,
                               int InAquaCount, int InEarthCount) {
      this.DarkToken += InDarkCount;
      this.LightToken += InLightCount;
      this.FireToken += InFireCount;
      this.AquaToken += InAquaCount;
      this.EarthToken += InEarthCount;
   }

   public void AddRewardGodStone(int InCount) {
      this.DestSuperGodStone += InCount;
   }

   public void AddRewardCharacter(int InHeroIndex) {
      TGRewardItem newItem = new TGRewardItem();
      newItem.SetHero(InHeroIndex);

      Items.Add(newItem);
   }

   public int GetStageGold() {
      return TGStageInfos.Instance.GetStageGold();
   }

   public int GetStageSuperGodStone() {
      return TGStageInfos.Instance.GetStageSuperGodStone();
   }

   public void AddPreItems() {
      for (int i = 0; i < TGStageInfos.Instance.GoldListTarget.Count; ++i) {
         // Entries marked -1 are skipped whatever the battle index.
         if (TGStageInfos.Instance.GoldListTarget[i] == -1)
            continue;

         // With CurBattleIdx 2 the limit is 18, so targets 0 to 17 count; GoldList[i] is the
         // amount paired with GoldListTarget[i].
         if (TGStageInfos.Instance.GoldListTarget[i] < TGBattleStageManager.Instance.CurBattleIdx * 9) {
            AddRewardGold(TGStageInfos.Instance.GoldList[i]);
         }
      }

      for (int i = 0; i < TGStageInfos.Instance.GodStoneListTarget.Count; ++i) {
         if (TGStageInfos.Instance.GodStoneListTarget[i] == -1)
            continue;

         if (TGStageInfos.Instance.GodStoneListTarget[i] < TGBattleStageManager.Instance.CurBattleIdx * 9) {
             AddRewardGodStone(TGStageInfos.Instance.GodStoneList[i]);
         }
      }

      // Maps item index to how many times it appears among the reached targets.
      Dictionary<int, int> StackedList = new Dictionary<int, int>();
      for (int i = 0; i < TGStageInfos.Instance.ItemListTarget.Count; ++i) {
         if (TGStageInfos.Instance.ItemListTarget[i] == -1)
            continue;

         if (TGStageInfos.Instance.ItemListTarget[i] < TGBattleStageManager.Instance.CurBattleIdx * 9) {
            // Equipment gets one entry of count 1 per drop. A non-equipment item 500 listed three
            // times becomes one entry of count 3, added after all equipment entries.
            if (TGItemsTable.Instance.GetItem(TGStageInfos.Instance.ItemList[i]).Type == TGEnums.ItemTypes.Equipment) {
               AddRewardItem(TGStageInfos.Instance.ItemList[i], 1);
            } else {
               if (StackedList.ContainsKey(TGStageInfos.Instance.ItemList[i]))
                  StackedList[TGStageInfos.Instance.ItemList[i]]++;
               else StackedList.Add(TGStageInfos.Instance.ItemList[i], 1);
            }
         }
      }

      foreach (KeyValuePair<int, int> item in StackedList)
         AddRewardItem(item.Key, item.Value);
   }

   private void Awake() {
      s_Instance.Target = this;
   }

   public static TGRewardInfo Instance {
      get {
         return (TGRewardInfo)s_Instance.Target;
      }
   }
}
