using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A data table read from Resources through TGLoader, and the bag filled from server rows.
	public class TableTests
	{
		[Fact]
		public void LeaderSkillTableReadsItsXmlFromResourcesAndFindsTheRowByIndex()
		{
			EngineHost.Reset();
			// A GUID in "N" format gives 32 hex digits with no hyphens, so each run gets its own
			// folder.
			string folder = Path.Combine(Path.GetTempPath(), "tabletests-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "Table"));
			// There are two rows, so looking up index 7 has to skip the row with index 3. Row 7 is
			// the only one carrying effects.
			File.WriteAllText(Path.Combine(folder, "Table", "leaderskills.xml"),
				"<LeaderSkills>" +
				"<LeaderSkill Index=\"3\" NameSID=\"LS_Other\"><Condition>All</Condition></LeaderSkill>" +
				"<LeaderSkill Index=\"7\" NameSID=\"LS_Flame\"><Condition>AttrFire</Condition><Desc>LS_FlameDesc</Desc><Icon>12</Icon>" +
				"<Effects><Effect><Stat>ATK</Stat><Value>0.15</Value></Effect><Effect><Stat>DEF</Stat><Value>0.1</Value></Effect></Effects>" +
				"</LeaderSkill>" +
				"</LeaderSkills>");
			// The host points at the folder only after the file exists, so the loader finds
			// Table/leaderskills.xml.
			EngineHost.ResourcesFolder = folder;
			try
			{
				TGLeaderskillsTable table = ScriptableObject.CreateInstance<TGLeaderskillsTable>();
				table.PopulateDataTable();
				// The index lookup is rebuilt from the rows already loaded, so it comes after
				// PopulateDataTable, just as the bag test adds rows before it calls
				// ResetDictionary.
				table.ResetDictionary();

				TGLeaderskillsTable.LeaderSkill skill = TGLeaderskillsTable.Instance.GetLeaderSkill(7);
				Assert.Equal("LS_Flame", skill.NameSID);
				Assert.Equal(12, skill.Icon);
				// An index that matches no row returns null instead of throwing.
				Assert.Null(TGLeaderskillsTable.Instance.GetLeaderSkill(-1));
				// the battle's own use of the row: only fire heroes get the attack bonus
				Assert.Equal(0.15f, TGUtil.LeaderEffect(skill, TGEnums.AttrTypes.Fire, TGEnums.StatTypes.ATK), 3);
				// The skill's condition is AttrFire, so an Aqua hero gets 0 for the same stat.
				Assert.Equal(0f, TGUtil.LeaderEffect(skill, TGEnums.AttrTypes.Aqua, TGEnums.StatTypes.ATK));
			}
			finally
			{
				// The cleanup sits in finally, so the temporary folder is removed even when an
				// assert fails.
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void BattleConstantsReadTheirDecimalPointsOnADeviceThatWritesDecimalCommas()
		{
			EngineHost.Reset();
			string folder = Path.Combine(Path.GetTempPath(), "tabletests-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "Table"));
			File.WriteAllText(Path.Combine(folder, "Table", "battleconsts.xml"),
				"<BattleConsts><Consts><DamageTable><Damage Multiply=\"1.5\" Prob=\"0.25\"/></DamageTable></Consts></BattleConsts>");
			EngineHost.ResourcesFolder = folder;
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			// de-DE writes decimals with a comma, so reading "1.5" with the current culture would
			// go wrong, while a culture-independent parse still gives 1.5.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				ScriptableObject.CreateInstance<TGBattleconstsTable>().PopulateDataTable();
				TGBattleconstsTable.Consts.sDamageTable.sDamage damage = TGBattleconstsTable.Instance.MainConsts.DamageTable.Damages[0];
				Assert.Equal(1.5f, damage.Multiply);
				Assert.Equal(0.25f, damage.Prob);
			}
			finally
			{
				// The culture is restored before the folder is deleted, so later tests on this
				// thread see the original culture.
				System.Globalization.CultureInfo.CurrentCulture = culture;
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void BagAppliesServerRowsAndTheItemScreensReadTheStacksBack()
		{
			EngineHost.Reset();
			TGItemsTable items = ScriptableObject.CreateInstance<TGItemsTable>();
			items.m_Items.Add(new TGItemsTable.Item { Index = 501, Type = TGEnums.ItemTypes.Jewel, isStackable = true });
			items.m_Items.Add(new TGItemsTable.Item { Index = 601, Type = TGEnums.ItemTypes.Using, isStackable = true });
			items.ResetDictionary();

			// Adding the component is what makes this bag TGBagage.Instance.
			TGBagage bag = new GameObject("Bagage").AddComponent<TGBagage>();
			Assert.Same(bag, TGBagage.Instance);
			// Item index 999 has no table row, which is why GetItem(11) returns null later.
			bag.SetBagage("[{\"item_id\":10,\"itemindex\":501,\"count\":3},{\"item_id\":11,\"itemindex\":999,\"count\":1}]");

			// a mail reward: stack 10 grows to 5, stack 12 is new
			Dictionary<int, int> got = TGBagage.Instance.AddItems("[{\"item_id\":10,\"itemindex\":501,\"count\":5},{\"item_id\":12,\"itemindex\":601,\"count\":2}]");
			Assert.Equal(2, got[501]);
			Assert.Equal(2, got[601]);

			// what the bag screen and its item slots read
			Assert.Equal(5, TGBagage.Instance.GetItem(10).ItemCount);
			Assert.Equal(501, TGBagage.Instance.GetItem(10).ItemTable.Index);
			Assert.True(TGBagage.Instance.GetItem(12).IsNew);
			// The new stack is flagged IsNew and placed first in ItemDatas.
			Assert.Same(TGBagage.Instance.GetItem(12), TGBagage.Instance.ItemDatas[0]);
			Assert.Null(TGBagage.Instance.GetItem(11));
			// HasItem passes when the held count covers the amount asked for: 5 is enough for 5
			// but not for 6.
			Assert.True(TGBagage.Instance.HasItem(501, 5));
			Assert.False(TGBagage.Instance.HasItem(501, 6));
			Assert.Equal(1, TGBagage.Instance.GetMaterialItemCount());

			// using the last one of a stack empties it
			got = TGBagage.Instance.AddItems("{\"item_id\":12,\"itemindex\":601,\"count\":0}");
			Assert.Empty(got);
			Assert.Null(TGBagage.Instance.GetItem(12));
			Assert.Equal(0, TGBagage.Instance.GetItemCount(601));
		}
	}
}
