/*
 * Exercises the holy town manager without its windows. Town builds a small buildings table, a
 * constants table with one locked area, and the singleton components, then loads a level-1 town
 * hall. Each test then feeds server answers straight to the manager's non-public handlers through
 * Answer. Answer stores a capturing callback in the manager's private callback slot, as a request
 * would, so the test receives the building data the handler reports. Building and Action format
 * the building and action rows those answers carry.
 */
using System.Reflection;
using LitJson;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The holy town rests on TGHolyTownManager: the login answer's buildings, the 30x30 grid the
	// construction mode asks, and the server answers to construct, upgrade, altar, temple, training
	// and forge requests. The windows (TGUIWndHT*) and buildings need dozens of wired UI objects and
	// prefabs, so the tests feed the manager the answers its Req* methods hand to TGWWW.
	public class HolyTownTests
	{
		/// <summary>
		/// Table indices for the buildings these tests place.
		/// </summary>
		const int Hall = 100, House = 110, Altar = 400, Temple = 500, TrainingHall = 300, Forge = 304;
		/// <summary>
		/// Action time used in every building and action row.
		/// </summary>
		const string Time0 = "2026-01-01 10:00:00";

		/// <summary>
		/// sizeX and sizeY are the footprint in cells; need is the workers the building takes,
		/// populate the room it gives, and bonus what each further level adds.
		/// </summary>
		static TGHolytownbuildingsTable.HolyTownBuilding Row(int index, int sizeX, int sizeY, int need, int populate, int bonus,
			TGEnums.HolyTownFunctionSelect function = TGEnums.HolyTownFunctionSelect.None)
		{
			TGHolytownbuildingsTable.HolyTownBuilding row = new TGHolytownbuildingsTable.HolyTownBuilding { Index = index, FunctionSelect = function };
			row.BuildInfo.BuildScaleX = sizeX;
			row.BuildInfo.BuildScaleY = sizeY;
			row.Populate.NeedPopulateCount = need;
			row.Populate.PopulateCount = populate;
			row.Populate.LevelBonus = bonus;
			return row;
		}

		// A town hall of level 1 at 1-based (1,1), 3x3; columns x 20..29 stay locked until hall level 2.
		static TGHolyTownManager Town()
		{
			// Resets the host before the tables and the town root are built.
			EngineHost.Reset();
			TGHolytownbuildingsTable buildings = ScriptableObject.CreateInstance<TGHolytownbuildingsTable>();
			buildings.m_HolyTownBuildings.Add(Row(Hall, 3, 3, 0, 10, 5));
			buildings.m_HolyTownBuildings.Add(Row(House, 2, 1, 2, 0, 0));
			TGHolytownbuildingsTable.HolyTownBuilding altar = Row(Altar, 1, 1, 1, 0, 0, TGEnums.HolyTownFunctionSelect.Attribute);
			altar.AltarAttr = TGEnums.AttrTypes.Fire;
			buildings.m_HolyTownBuildings.Add(altar);
			buildings.m_HolyTownBuildings.Add(Row(Temple, 1, 1, 1, 0, 0, TGEnums.HolyTownFunctionSelect.Reverence));
			buildings.m_HolyTownBuildings.Add(Row(TrainingHall, 1, 1, 1, 0, 0, TGEnums.HolyTownFunctionSelect.Training));
			buildings.m_HolyTownBuildings.Add(Row(Forge, 1, 1, 1, 0, 0, TGEnums.HolyTownFunctionSelect.Forge));
			buildings.ResetDictionary();

			TGHolytownconstTable consts = ScriptableObject.CreateInstance<TGHolytownconstTable>();
			consts.MainConsts = new TGHolytownconstTable.Consts { TownHallIndex = Hall, HolyTowerIndex = 900, UltiLabIndex = 800 };
			// An area unlocked at hall level 2 starting at 1-based (21,1) and 10x30 in size, i.e.
			// 0-based columns 20..29 over the full height.
			consts.MainConsts.AreaInfos.AreaInfos.Add(new TGHolytownconstTable.Consts.sAreaInfos.sAreaInfo { Level = 2, StartPoint = new Vector2(21, 1), Size = new Vector2(10, 30) });

			GameObject root = new GameObject("HolyTown");
			root.AddComponent<TGMasterInfos>();
			root.AddComponent<TGBagage>();
			root.AddComponent<TGHeroes>();
			root.AddComponent<TGEquipments>();
			TGHolyTownManager town = root.AddComponent<TGHolyTownManager>();
			// Loads the town hall with building id 1 at 1-based (1,1), level 1 and no action
			// running.
			town.DecryptBuildingDatas("[" + Building(1, Hall, 1, 1, 0, 0, 1) + "]");
			return town;
		}

		static string Building(long id, int index, int x, int y, int rotate, int action, int level)
		{
			// The position is encoded by TGNavGridHelper.ComposePos, the same helper the game uses
			// to compose a grid position.
			return "{\"building_id\":" + id + ",\"buildingindex\":" + index + ",\"position\":" + TGNavGridHelper.ComposePos(x, y)
				+ ",\"rotate\":" + rotate + ",\"action\":" + action + ",\"action_time\":\"" + Time0 + "\",\"level\":" + level + "}";
		}

		static string Action(long building, params long[] values)
		{
			// Values fill value1, value2 and so on, and any the caller omits up to
			// ActionValueCount are written as 0, so Action(3) is an action with all values zero.
			string json = "{\"action_id\":7,\"building_id\":" + building + ",\"action_time\":\"" + Time0 + "\"";
			for (int i = 0; i < TGHolyTownManager.ActionValueCount; i++)
				json += ",\"value" + (i + 1) + "\":" + (i < values.Length ? values[i] : 0);
			return json + "}";
		}

		static string Quote(string json)
		{
			return "\"" + json.Replace("\"", "\\\"") + "\"";
		}

		// The server answer as TGWWW hands it to the handler a Req* method names; the window's callback
		// is put in the manager's slot as Req* puts it.
		static TGHolyTownManager.HolyTownBuildingData Answer(TGHolyTownManager town, string handler, string recv)
		{
			// The callback copies the data the handler passes, which Answer returns after one
			// frame.
			TGHolyTownManager.HolyTownBuildingData got = null;
			TGHolyTownManager.HTPacketCallback callback = (ok, data) => got = data;
			typeof(TGHolyTownManager).GetField("CurEventCallback", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(town, callback);
			typeof(TGHolyTownManager).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(town, new object[] { true, JsonMapper.ToObject(recv) });
			// One frame of 0.02 s passes before the result is read.
			EngineHost.Frame(0.02f);
			return got;
		}

		[Fact]
		public void ConstructionTakesFreeCellsOnlyAndTheFinishedBuildingCountsItsPopulation()
		{
			TGHolyTownManager town = Town();
			TGHolytownbuildingsTable.HolyTownBuilding house = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(House);
			// Id 1 is the hall loaded by Town.
			Assert.Equal(1, town.TownHallID);

			// 0-based cells: the hall covers 0..2, columns 20.. are locked at hall level 1, the edge is 29
			Assert.False(town.IsCanConstruct(2, 2, house, 0));
			// Unrotated, the house spans columns 19..20, and column 20 is locked; quarter-turned
			// it becomes 1x2, covers column 19 only at rows 5..6, and fits.
			Assert.False(town.IsCanConstruct(19, 5, house, 0));
			Assert.True(town.IsCanConstruct(19, 5, house, 1));
			// Quarter-turned at row 29 it needs rows 29..30, past the edge.
			Assert.False(town.IsCanConstruct(5, 29, house, 1));
			// Columns 3..4 at row 0 sit right beside the hall.
			Assert.True(town.IsCanConstruct(3, 0, house, 0));

			// the server's answer to construct_building: a quarter-turned house at 1-based (5,1)
			TGHolyTownManager.HolyTownBuildingData built = Answer(town, "OnRecvConstructing",
				"{\"ret\":true,\"building\":" + Quote(Building(2, House, 5, 1, 1, 1, 3)) + "}");
			Assert.Equal(0, built.Level);
			Assert.True(built.NowConstructing);
			Assert.Same(built, town.BuildingDatas[2]);
			// The turned house covers 0-based column 4, rows 0..1, so (4,1) is taken and (5,0) is
			// free.
			Assert.False(town.IsCanConstruct(4, 1, house, 1));
			Assert.True(town.IsCanConstruct(5, 0, house, 1));
			// a building under construction already takes its workers, but gives no room yet
			Assert.Equal(10, town.TotalPopulation);
			Assert.Equal(2, town.WorkingPopulation);

			TGHolyTownManager.HolyTownBuildingData done = Answer(town, "OnRecvCompleteConstructing",
				"{\"ret\":true,\"userinfo\":" + Quote("{\"gold\":90}") + ",\"building\":" + Quote(Building(2, House, 5, 1, 1, 0, 0)) + "}");
			Assert.Same(built, done);
			Assert.Equal(1, done.Level);
			Assert.Equal(TGHolyTownManager.ActionType.None, done.Action);
			Assert.Equal(90, TGMasterInfos.Instance.MasterGold);
			// 10 room minus 2 workers; the finished house adds none of its own.
			Assert.Equal(8, town.RemainPopulation);
			Assert.Equal(1, town.GetConstructedCount(House));
		}

		[Fact]
		public void UpgradeRaisesTheLevelOnlyWhenCompleteAndAHigherHallUnlocksItsArea()
		{
			TGHolyTownManager town = Town();
			TGHolytownbuildingsTable.HolyTownBuilding house = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(House);

			TGHolyTownManager.HolyTownBuildingData hall = Answer(town, "OnRecvUpgradeBuilding",
				"{\"ret\":true,\"building\":" + Quote(Building(1, Hall, 1, 1, 0, 2, 1)) + "}");
			Assert.True(hall.NowUpgrading);
			Assert.Equal(1, hall.Level);

			Answer(town, "OnRecvCompleteUpgradeBuilding",
				"{\"ret\":true,\"userinfo\":\"{}\",\"building\":" + Quote(Building(1, Hall, 1, 1, 0, 0, 2)) + "}");
			Assert.Equal(2, hall.Level);
			Assert.Equal(2, town.GetTownHallLevel());
			// 15 = the hall's 10 plus its LevelBonus of 5 at level 2.
			Assert.Equal(15, town.TotalPopulation);

			// the building re-validates the grid once its upgrade is shown
			Assert.False(town.IsCanConstruct(25, 5, house, 0));
			town.ValidateGrid();
			Assert.True(town.IsCanConstruct(25, 5, house, 0));
			// The hall's own cells stay refused.
			Assert.False(town.IsCanConstruct(0, 0, house, 0));
		}

		[Fact]
		public void AltarPointsPickTheStatTableValueForItsAttributeOnly()
		{
			TGHolyTownManager town = Town();
			TGHolyTownStatsTable stats = ScriptableObject.CreateInstance<TGHolyTownStatsTable>();
			// One stat row per altar stat type, with point values 0, 10, 25 and 50 scaled by i +
			// 1.
			for (int i = 0; i < TGHolyTownManager.AltarStatTypes.Length; i++)
			{
				TGHolyTownStatsTable.HolyTownStat row = new TGHolyTownStatsTable.HolyTownStat { Index = i, Stat = TGHolyTownManager.AltarStatTypes[i] };
				row.Values.AddRange(new float[] { 0, 10 * (i + 1), 25 * (i + 1), 50 * (i + 1) });
				stats.m_HolyTownStats.Add(row);
			}
			stats.ResetDictionary();
			// An altar with id 3 at level 3.
			town.DecryptBuildingDatas("[" + Building(3, Altar, 10, 10, 0, 0, 3) + "]");

			// 2 points in ATK and 1 in CRIT
			TGHolyTownManager.HolyTownBuildingData altar = Answer(town, "OnRecvUpdateAltar",
				"{\"ret\":true,\"building_action\":" + Quote(Action(3, 0, 2, 0, 0, 1, 0)) + "}");
			Assert.Single(altar.RelActions);
			Assert.Equal(50, town.GetBonusStat(TGEnums.AttrTypes.Fire, TGEnums.StatTypes.ATK));
			Assert.Equal(50, town.GetBonusStat(TGEnums.AttrTypes.Fire, TGEnums.StatTypes.CRIT));
			Assert.Equal(0, town.GetBonusStat(TGEnums.AttrTypes.Fire, TGEnums.StatTypes.HP));
			// Only the altar's own attribute, Fire, gets any bonus.
			Assert.Equal(0, town.GetBonusStat(TGEnums.AttrTypes.Aqua, TGEnums.StatTypes.ATK));
			Assert.Equal(0, town.GetBonusStat(TGEnums.AttrTypes.Neutral, TGEnums.StatTypes.ATK));

			// a reset answer rewrites the one action in place
			Answer(town, "OnRecvUpdateAltar", "{\"ret\":true,\"building_action\":" + Quote(Action(3)) + "}");
			Assert.Single(altar.RelActions);
			Assert.Equal(0, town.GetBonusStat(TGEnums.AttrTypes.Fire, TGEnums.StatTypes.ATK));
		}

		[Fact]
		public void TempleTrainingAndForgeTakeTheirHeroOrItemFromTheAnswer()
		{
			TGHolyTownManager town = Town();
			town.DecryptBuildingDatas("[" + Building(4, Temple, 10, 10, 0, 0, 1) + "," + Building(5, TrainingHall, 12, 10, 0, 0, 2)
				+ "," + Building(6, Forge, 14, 10, 0, 0, 3) + "]");
			// A fresh items table with no rows, set up before the answers that mention items.
			ScriptableObject.CreateInstance<TGItemsTable>().ResetDictionary();
			// Hero 77 and equipment 88 with exp 100 are put straight into the lists the answers
			// refer to.
			TGHeroes.Instance.Heroes.Add(new TGHeroes.TGHeroSlot { SpawnID = 77 });
			TGEquipments.Instance.ItemDatas.Add(new TGEquipments.TGEquipmentData(new RalnoNor.ItemInfo()) { ItemID = 88, Exp = 100 });

			Answer(town, "OnRecvUpdateTemple", "{\"ret\":true,\"building_action\":" + Quote(Action(4, 77)) + "}");
			Assert.Equal(77, town.TempleCharID);

			TGHolyTownManager.HolyTownBuildingData training = Answer(town, "OnRecvStartTraining",
				"{\"ret\":true,\"updated_items\":\"[]\",\"deleted_items\":\"[]\",\"building_action\":" + Quote(Action(5, 77)) + "}");
			Assert.Equal(77, training.RelActions[0].Values[0]);
			Assert.Contains(77L, town.TrainingChars);
			// 2 matches the training hall's level 2, and one hero is training.
			Assert.Equal(2, town.TotalTrainingHero);
			Assert.Equal(1, town.CurrentTrainingHero);

			Answer(town, "OnRecvStartReinforceItem",
				"{\"ret\":true,\"updated_items\":\"[]\",\"deleted_items\":\"[]\",\"building_action\":" + Quote(Action(6, 88)) + "}");
			Assert.Contains(88L, town.ReinforceItems);
			// 3 matches the forge's level 3.
			Assert.Equal(3, town.TotalEnchantItem);
			Assert.Equal(1, town.CurrentEnchantItem);

			// the forge's end answer: the slot is freed and the window is told the exp gained
			int gained = 0;
			// The end callback goes into its own private slot, as the request would set it.
			TGHolyTownManager.HTTrainingEndCallback end = (ok, data, item, exp) => gained = exp;
			typeof(TGHolyTownManager).GetField("CurTrainingEndCallback", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(town, end);
			Answer(town, "OnRecvEndReinforceItem", "{\"ret\":true,\"userinfo\":\"{}\",\"remove_action\":" + Quote(Action(6, 88))
				+ ",\"equip_item\":" + Quote("{\"item_id\":88,\"itemindex\":5,\"owner\":0,\"exp\":150,\"upgrade\":0,\"base0\":1,\"add_value0\":0,\"base1\":1,\"add_value1\":0}") + "}");
			// 50 = the new exp of 150 minus the 100 the item had.
			Assert.Equal(50, gained);
			Assert.Equal(150, TGEquipments.Instance.GetItem(88).Exp);
			Assert.Empty(town.ReinforceItems);
			// The remove_action answer clears the forge's action as well as the item slot.
			Assert.Empty(town.BuildingDatas[6].RelActions);
			Assert.Equal(0, town.CurrentEnchantItem);
		}
	}
}
