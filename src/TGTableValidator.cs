/*
 * Prepares the loaded tables at startup and derives per-stage loot data. Awake registers the
 * component as Instance and rebuilds the lookup dictionary of each assigned table. Start, which
 * Unity runs after Awake, uses those lookups to walk every stage's battles. It recomputes which
 * characters can be purified and which items can be looted in each stage, and it records on each
 * item the dungeon and stage that drop it. The items, stages, loots and characters tables need
 * their dictionaries built before Start runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TGTableValidator : MonoBehaviour {

	public List<TGTableBase> Tables = new List<TGTableBase>();

	public TGTableValidator() {
	}

    /// <summary>
    /// This is a weak reference, so the static field alone does not keep the component alive;
    /// Instance reads its Target.
    /// </summary>
    private static WeakReference s_Instance = new WeakReference(null);

    private void Awake() {
        s_Instance.Target = this;

		for (int i = 0; i < Tables.Count; i++) {
			// Unity's bool conversion skips unassigned or destroyed entries.
			if (Tables[i]) {
			    Tables[i].ResetDictionary();
			}
		}
    }
    
	private void Start() {
        // Clears the drop locations first so the loop below rebuilds them from scratch for every
        // item.
        foreach (var item in TGItemsTable.Instance.Items) {
            item.Value.GettingDungeon.Dungeons.Clear();
        }
        foreach (var item in TGStagesTable.Instance.Stages) {
            var stage = item.Value;

            stage.Purifiables.Purifiables.Clear();
            stage.LootableItems.Items.Clear();

            var purifiables = new List<int>();
            var lootableitems = new List<int>();

            for (int bi = 0; bi < stage.Battles.Battles.Count; bi++) {
                var battle = stage.Battles.Battles[bi];
                // An AI adjustment of 0 is written back as 1.
                if (battle.AIAdj == 0) {
                    battle.AIAdj = 1f;
                }
                for (int ri = 0; ri < battle.AIParty.Rows.Count; ri++) {
                    for (int ci = 0; ci < battle.AIParty.Rows[ri].Cols.Count; ci++) {
                        var col = battle.AIParty.Rows[ri].Cols[ci];
                        // A value of -1 marks an empty cell or a cell with no loot; loot indices
                        // with no record are skipped as well.
                        if (col.Value == -1) {
                            continue;
                        }
                        if (col.Loot == -1) {
                            continue;
                        }
                        var loot = TGLootsTable.Instance.GetLoot(col.Loot);
                        if (loot == null) {
                            continue;
                        }
                        // A character counts only with a positive probability, and each index is
                        // added once per stage.
                        if ((loot.Char != null) &&
                            (loot.Char.prob > 0) &&
                            (purifiables.Contains(loot.Char.CharIndex) == false)) {

                            purifiables.Add(loot.Char.CharIndex);
                        }

                        foreach (var itemset in loot.Item.ItemSets) {
                            for (int k = 0; k < itemset.ItemInfos.Count; k++) {
                                if (itemset.ItemInfos[k].prob > 0) {
                                    var itemInfo = TGItemsTable.Instance.GetItem(itemset.ItemInfos[k].Value);
                                    // An item already seen in this stage is skipped, so each item
                                    // gets at most one dungeon record per stage, though it can
                                    // collect records from several stages.
                                    if ((itemInfo != null) &&
                                        (lootableitems.Contains(itemInfo.Index) == true)) {

                                        continue;
                                    }
                                    if (itemInfo != null) {
                                        lootableitems.Add(itemInfo.Index);
                                        var dungeon = new TGItemsTable.Item.sGettingDungeon.sDungeon();
                                        dungeon.Dindex = stage.Dungeon;
                                        dungeon.Stage = stage.Index;
                                        itemInfo.GettingDungeon.Dungeons.Add(dungeon);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Comparing s2 to s1 sorts by descending rarity; rarities 1, 3, 2 end up as 3, 2, 1.
            purifiables.Sort(delegate(int s1, int s2) {
                return TGCharsTable.Instance.GetCharacter(s2).Rarity.CompareTo(TGCharsTable.Instance.GetCharacter(s1).Rarity);
            });
            stage.Purifiables.Purifiables = purifiables;
            stage.LootableItems.Items = lootableitems;
        }
	}

    public static TGTableValidator Instance {
        get {
            return (TGTableValidator)s_Instance.Target;
        }
    }
}
