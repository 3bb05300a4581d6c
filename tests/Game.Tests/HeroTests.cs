/*
 * Builds a small in-memory game world from hand-made data tables and singleton components. It then
 * drives hero state through the entry points that server answers use: SetInventory, UpdateHero,
 * the packet handler and window response methods. The tests check the levels, stats, caps and
 * points that the game derives from those answers. Each test calls World first, because World
 * resets the host and rebuilds the tables and singletons. Row and Quote build the server's JSON,
 * and Answer and Window reach the response methods by reflection on objects whose Awake has not
 * run.
 */
using System.Reflection;
using LitJson;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Heroes: the roster and stats from the server rows, level up from a stage end, promotion, limit
	// exceed, transcend points and the biography chapters. The hero windows are whole scenes of wired widgets, so their server answers
	// are fed to the response method that TGWWW calls back (on a window whose Awake has not run).
	public class HeroTests
	{
		// hero 1011 (max level 3, promotes to 1012 for 100 gold and two 501 jewels), levels of 10 exp
		static void World()
		{
			// Reset runs before anything is created, so the tables and singletons below are built
			// afresh for each test.
			EngineHost.Reset();
			TGCharsTable chars = ScriptableObject.CreateInstance<TGCharsTable>();
			// MaxLv 3 with the 10-exp levels below means any exp from 20 up sits at level 3, which
			// the roster and stage-end tests rely on.
			TGCharsTable.Character hero = new TGCharsTable.Character { Index = 1011, Base = 1011, GrowthType = 1, MaxLv = 3, Rarity = 3, IsSellable = true };
			hero.Promoting.isPromotable = true;
			hero.Promoting.PromoteCharge = 100;
			hero.Promoting.Result = 1012;
			// Two 501 jewels are needed per promotion: the promotion test shows one jewel in the
			// bag fails and two pass.
			hero.Promoting.ReqItems.Items.Add(new TGCharsTable.Character.sPromoting.sReqItems.sItem { Value = 501, Count = 2 });
			// Each of the five skill slots holds 1, the Index of the single transcend stat row
			// built below.
			hero.Transcend.Skills.AddRange(new[] { 1, 1, 1, 1, 1 });
			// ATK runs from 100 to 120 over MaxLv 3, which the roster test expects as 10 per
			// level: 120 at level 3 and 140 before bonuses at level 5.
			hero.Stats.ATK.Base = 100;
			hero.Stats.ATK.Max = 120;
			hero.Stats.ATK.Ratio = 1f;
			chars.m_Characters.Add(hero);
			// The promoted form keeps Base 1011 and raises MaxLv to 5; it has no promotion set up,
			// which the transcend exp check later relies on.
			TGCharsTable.Character promoted = new TGCharsTable.Character { Index = 1012, Base = 1011, GrowthType = 1, MaxLv = 5, Rarity = 4 };
			promoted.Transcend.Skills.AddRange(new[] { 1, 1, 1, 1, 1 });
			chars.m_Characters.Add(promoted);
			// Called once all rows are in, as with each table below, before any test looks a
			// character up.
			chars.ResetDictionary();

			TGCharexpsTable exps = ScriptableObject.CreateInstance<TGCharexpsTable>();
			TGCharexpsTable.ExpTable growth = new TGCharexpsTable.ExpTable { Index = 1 };
			// Level lv spans exp (lv-1)*10 to lv*10-1: level 3 is 20..29, so exp 25 is level 3 and
			// exp 55 would be level 6 before the cap.
			for (int lv = 1; lv <= 10; lv++)
				growth.Lvs.Add(new TGCharexpsTable.ExpTable.sLv { Lvl = lv, ExpMin = (lv - 1) * 10, ExpMax = lv * 10 - 1 });
			exps.m_ExpTables.Add(growth);
			exps.ResetDictionary();

			TGTranscendexpsTable texps = ScriptableObject.CreateInstance<TGTranscendexpsTable>();
			TGTranscendexpsTable.ExpTable tgrowth = new TGTranscendexpsTable.ExpTable { Index = 1 };
			// Transcend level lv spans lv*10 to lv*10+9, so texp 25 lands in level 2.
			for (int lv = 0; lv <= 4; lv++)
				tgrowth.Lvs.Add(new TGTranscendexpsTable.ExpTable.sLv { Lvl = lv, ExpMin = lv * 10, ExpMax = lv * 10 + 9 });
			texps.m_ExpTables.Add(tgrowth);
			texps.ResetDictionary();

			TGTranscendstatsTable tstats = ScriptableObject.CreateInstance<TGTranscendstatsTable>();
			// One ATK row with levels needing 1, 2 and 3 points and giving 0, 5 and 10; a slot
			// raised to step n has spent the NeedPoint of its first n steps, so points 2,1 spend
			// 1+2+1 = 4.
			TGTranscendstatsTable.TranscendStat stat = new TGTranscendstatsTable.TranscendStat { Index = 1, Stat = TGEnums.StatTypes.ATK, MaxLevel = 2 };
			foreach (int need in new[] { 1, 2, 3 })
				stat.Levels.Add(new TGTranscendstatsTable.TranscendStat.sLevel { NeedPoint = need, Value = need * 5 - 5 });
			tstats.m_TranscendStats.Add(stat);
			tstats.ResetDictionary();

			TGEconomyconstsTable consts = ScriptableObject.CreateInstance<TGEconomyconstsTable>();
			consts.MainConsts = new TGEconomyconstsTable.Consts();
			// One limit exceed adds 2 levels (MaxLv 3 becomes 5), at most 2 of them count, and
			// each adds 10% of the base stat, i.e. 10 ATK on base 100.
			consts.MainConsts.CharGetOver.LevelUp = 2;
			consts.MainConsts.CharGetOver.MaxCount = 2;
			consts.MainConsts.CharGetOver.StatBonus = 0.1f;
			consts.MainConsts.Transcend.Exp = 3;

			TGItemsTable items = ScriptableObject.CreateInstance<TGItemsTable>();
			items.m_Items.Add(new TGItemsTable.Item { Index = 501, Type = TGEnums.ItemTypes.Jewel, isStackable = true });
			items.ResetDictionary();

			// Singletons are created after the tables, and the tests reach them only through their
			// Instance properties.
			new GameObject("MasterInfos").AddComponent<TGMasterInfos>();
			new GameObject("Heroes").AddComponent<TGHeroes>();
			new GameObject("Bagage").AddComponent<TGBagage>();
			new GameObject("Achievement").AddComponent<TGAchievement>();
			// the wait ring is internal to the game assembly
			Component ring = new GameObject("WaitRing").AddComponent(WaitRing);
			WaitRing.GetField("RingPanel").SetValue(ring, new GameObject("panel"));
			WaitRing.GetField("LabelRoot").SetValue(ring, new GameObject("label"));
			WaitRing.GetField("RingImgRoot").SetValue(ring, new GameObject("img"));
			WaitRing.GetField("RingInfo").SetValue(ring, new GameObject("info").AddComponent<UILabel>());
		}

		/// <summary>
		/// Resolved by name once per test class; Assembly.GetType returns null if no type has that
		/// name.
		/// </summary>
		static readonly System.Type WaitRing = typeof(TGHeroes).Assembly.GetType("TGWaitRing");

		static int RingCount()
		{
			// Reads the ring's ShowCount by reflection; the limit exceed test expects it back to 0
			// after one Show and a refused answer.
			object ring = WaitRing.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
			return (int)WaitRing.GetField("ShowCount").GetValue(ring);
		}

		/// <summary>
		/// Builds one hero row as the server sends it; tpoints must hold five comma-separated
		/// values or tp[4] throws, and the defaults give a hero with no upgrade, transcend exp,
		/// overlap or points.
		/// </summary>
		static string Row(long id, int index, int exp, int upgrade = 0, long texp = 0, int overlap = 0, string tpoints = "0,0,0,0,0")
		{
			string[] tp = tpoints.Split(',');
			return "{\"hero_id\":" + id + ",\"characterindex\":" + index + ",\"good\":0,\"exp\":" + exp + ",\"friendship\":0," +
				"\"arms\":0,\"armor\":0,\"pendant\":0,\"upgrade\":" + upgrade + ",\"texp\":" + texp + ",\"overlap\":" + overlap + "," +
				"\"tpoint0\":" + tp[0] + ",\"tpoint1\":" + tp[1] + ",\"tpoint2\":" + tp[2] + ",\"tpoint3\":" + tp[3] + ",\"tpoint4\":" + tp[4] + "," +
				"\"interaction_time\":\"2026-01-02 03:04:05\"}";
		}

		static string Quote(string json)
		{
			// Escapes only double quotes, which is enough for these backslash-free texts; the
			// result is a JSON string whose content is the original JSON, the form in which
			// answers carry hero and item lists.
			return "\"" + json.Replace("\"", "\\\"") + "\"";
		}

		// as TGWWW.RequestCoroutine calls the window back: Success is the answer's "ret"
		static void Answer(object window, string method, string json)
		{
			// The answer must contain "ret", since the cast reads it unconditionally; the method
			// is looked up by name across public and non-public instance methods and called with
			// (ret, whole answer).
			JsonData recv = JsonMapper.ToObject(json);
			window.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.Invoke(window, new object[] { (bool)recv["ret"], recv });
		}

		static T Window<T>() where T : MonoBehaviour
		{
			GameObject go = new GameObject(typeof(T).Name);
			// Deactivating before AddComponent keeps Unity from running the window's Awake, so
			// none of its unwired widgets are touched.
			go.SetActive(false);
			return go.AddComponent<T>();
		}

		[Fact]
		public void RosterFromTheServerGivesEachHeroItsLevelAndStatsCappedByMaxLevelAndUpgrades()
		{
			World();
			// Row 10 names index 9999, which no table row has, and the count of 3 shows that row
			// is dropped.
			TGHeroes.Instance.SetInventory("[" + Row(7, 1011, 25) + "," + Row(8, 1011, 55) + "," + Row(9, 1011, 45, 1, 0, 0, "1,0,0,0,0") + "," + Row(10, 9999, 0) + "]");

			Assert.Equal(3, TGHeroes.Instance.Heroes.Count);
			Assert.Null(TGHeroes.Instance.GetHero(10));
			// Exp 25 lies in 20..29, level 3, which is also the cap.
			Assert.Equal(3, TGHeroes.Instance.GetHero(7).CharacterInfo.Level);
			Assert.False(TGHeroes.Instance.GetHero(7).New);
			// experience past the cap is held at the last level's start
			Assert.Equal(3, TGHeroes.Instance.GetHero(8).CharacterInfo.Level);
			// Exp 55 is brought down to 20, the ExpMin of level 3.
			Assert.Equal(20, TGHeroes.Instance.GetHero(8).CharacterInfo.Exp);
			// one limit exceed adds CharGetOver.LevelUp levels
			Assert.Equal(5, TGHeroes.Instance.GetHero(9).CharacterInfo.MaxLevel);
			// Exp 45 is level 5 (40..49), now allowed by the raised cap of 3 + 2.
			Assert.Equal(5, TGHeroes.Instance.GetHero(9).CharacterInfo.Level);
			// attack grows 10 a level from 100, 10% of base for the limit exceed, 5 for one transcend point
			Assert.Equal(120, TGHeroes.Instance.GetHero(7).CharacterInfo.ATK);
			// 155 = 140 for level 5 from base 100 at 10 a level, plus 10 for the limit exceed,
			// plus 5 for the single transcend point.
			Assert.Equal(155, TGHeroes.Instance.GetHero(9).CharacterInfo.ATK);
		}

		[Fact]
		public void AHeroWhoseTableMaxLevelIsOneGetsItsCritAndDodgeInPercent()
		{
			World();
			// the table holds these stats times 100
			TGCharsTable.Character table = TGCharsTable.Instance.GetCharacter(1011);
			// The row returned by GetCharacter is changed in place before SetInventory loads the
			// hero, so the hero is built from MaxLv 1.
			table.MaxLv = 1;
			// 500 and 300 come out as CRIT 5 and DAA 3, a division by 100.
			table.Stats.CRIT.Base = 500;
			table.Stats.CRIT.Ratio = 1;
			table.Stats.DAA.Base = 300;
			table.Stats.DAA.Ratio = 1;
			TGHeroes.Instance.SetInventory("[" + Row(7, 1011, 0) + "]");

			Assert.Equal(5, TGHeroes.Instance.GetHero(7).CharacterInfo.CRIT);
			Assert.Equal(3, TGHeroes.Instance.GetHero(7).CharacterInfo.DAA);
		}

		[Fact]
		public void StageEndLevelsHeroesUpAndRecordsTheExpGained()
		{
			World();
			TGHeroes.Instance.SetInventory("[" + Row(7, 1011, 5) + "," + Row(8, 1011, 20) + "]");
			// A fresh handler whose getStageEnd flag is then checked after the answer.
			TGWWWPacketHandler handler = new GameObject("PacketHandler").AddComponent<TGWWWPacketHandler>();

			// updateexp is a quoted JSON list: hero 7 goes from exp 5 to 25, and hero 8 from 20 to
			// 29.
			handler.OnResponseStageEnd(true, JsonMapper.ToObject("{\"ret\":true,\"levelup\":false,\"updateexp\":" +
				Quote("[" + Row(7, 1011, 25) + "," + Row(8, 1011, 29) + "]") + "}"));

			Assert.True(handler.getStageEnd);
			TGCharacterInfo first = TGHeroes.Instance.GetHero(7).CharacterInfo;
			// 20 = 25 - 5, taking the hero from level 1 to 3.
			Assert.Equal(20, first.CurrentGetExp);
			Assert.Equal(3, first.Level);
			// a hero already at its max level shows no gain
			Assert.Equal(0, TGHeroes.Instance.GetHero(8).CharacterInfo.CurrentGetExp);
		}

		[Fact]
		public void PromotionNeedsTheMaxLevelAndTheMaterials()
		{
			World();
			// Hero 7 at exp 25 is at max level 3; hero 8 at exp 15 is only level 2.
			TGHeroes.Instance.SetInventory("[" + Row(7, 1011, 25) + "," + Row(8, 1011, 15) + "]");
			// One jewel, below the two the promotion needs.
			TGBagage.Instance.SetBagage("[{\"item_id\":10,\"itemindex\":501,\"count\":1}]");

			Assert.False(TGHeroes.Instance.GetHero(7).CharacterInfo.AvailablePromotion());
			// Stack 10 now reads 2, meeting the requirement for the max-level hero only.
			TGBagage.Instance.UpdateItems("{\"item_id\":10,\"itemindex\":501,\"count\":2}");
			Assert.True(TGHeroes.Instance.GetHero(7).CharacterInfo.AvailablePromotion());
			Assert.False(TGHeroes.Instance.GetHero(8).CharacterInfo.AvailablePromotion());
		}

		[Fact]
		public void PromoteAnswerTurnsTheHeroIntoItsNextFormAndTakesGoldAndMaterials()
		{
			World();
			TGHeroes.Instance.SetInventory("[" + Row(7, 1011, 25) + "]");
			// Two 501 stacks, 5 jewels in all, and 500 gold before the promotion.
			TGBagage.Instance.SetBagage("[{\"item_id\":10,\"itemindex\":501,\"count\":3},{\"item_id\":11,\"itemindex\":501,\"count\":2}]");
			TGMasterInfos.Instance.MasterGold = 500;
			// The transition root starts inactive, so the final IsShow check can only pass if the
			// answer started the fade.
			TGScreenTransition transition = new GameObject("ScreenTransition").AddComponent<TGScreenTransition>();
			transition.TransitionRoot = new GameObject("TransitionRoot");
			transition.TransitionRoot.AddComponent<UIPanel>();
			transition.TransitionRoot.SetActive(false);
			TGWndHeroPromote window = Window<TGWndHeroPromote>();

			// The answer sets gold to 400 (500 minus the 100 charge), sends the hero row as index
			// 1012, leaves stack 10 at 1 and deletes stack 11; the test expects these server
			// values and not 5 - 2 jewels.
			Answer(window, "OnResponsePromoting", "{\"cmd\":\"promote_hero\",\"ret\":true,\"gold\":400," +
				"\"hero\":" + Quote(Row(7, 1012, 25)) + "," +
				"\"update_item\":" + Quote("[{\"item_id\":10,\"itemindex\":501,\"count\":1}]") + ",\"delete_item\":\"[11]\"}");

			Assert.Equal(400, TGMasterInfos.Instance.MasterGold);
			TGCharacterInfo info = TGHeroes.Instance.GetHero(7).CharacterInfo;
			// The same hero slot now points at the 1012 row, whose MaxLv is 5.
			Assert.Equal(1012, info.Table.Index);
			Assert.Equal(5, info.MaxLevel);
			Assert.Equal(1, TGBagage.Instance.GetItemCount(501));
			Assert.Null(TGBagage.Instance.GetItem(11));
			// the result screen follows the fade
			Assert.True(transition.IsShow());
		}

		[Fact]
		public void LimitExceedAnswerRaisesTheLevelCapAndARefusalReleasesTheWindow()
		{
			World();
			TGHeroes.Instance.SetInventory("[" + Row(7, 1011, 25) + "]");
			TGBagage.Instance.SetBagage("[{\"item_id\":10,\"itemindex\":501,\"count\":3},{\"item_id\":11,\"itemindex\":501,\"count\":1}]");
			TGWndHeroLimitExceed window = Window<TGWndHeroLimitExceed>();
			// A private flag on the window, written and read by reflection to test that a refusal
			// resets it.
			FieldInfo busy = typeof(TGWndHeroLimitExceed).GetField("LimitExceedIng", BindingFlags.Instance | BindingFlags.NonPublic);

			Assert.Equal(3, TGHeroes.Instance.GetHero(7).CharacterInfo.MaxLevel);
			// The answer carries the hero row with upgrade 1, deletes stack 11 and sets stack 10
			// to 2.
			Answer(window, "OnResponseLimitExceed1", "{\"cmd\":\"upgrade_hero\",\"ret\":true,\"hero\":" + Quote(Row(7, 1011, 25, 1)) + "," +
				"\"deleted_items\":\"[11]\",\"updated_items\":" + Quote("[{\"item_id\":10,\"itemindex\":501,\"count\":2}]") + "}");

			Assert.Equal(1, TGHeroes.Instance.GetHero(7).CharacterInfo.Upgrade);
			// 3 + one limit exceed of 2 levels.
			Assert.Equal(5, TGHeroes.Instance.GetHero(7).CharacterInfo.MaxLevel);
			Assert.Equal(2, TGBagage.Instance.GetItemCount(501));

			// the server refuses: the window is free again and the ring goes
			busy.SetValue(window, true);
			object ring = WaitRing.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
			WaitRing.GetMethod("Show").Invoke(ring, new object[] { "", true });
			Answer(window, "OnResponseLimitExceed2", "{\"cmd\":\"upgrade_hero\",\"ret\":false}");
			Assert.False((bool)busy.GetValue(window));
			Assert.Equal(0, RingCount());
			// The refusal leaves the earlier upgrade as it was.
			Assert.Equal(1, TGHeroes.Instance.GetHero(7).CharacterInfo.Upgrade);
		}

		[Fact]
		public void TranscendPointsComeFromTranscendLevelAndOverlapAndAreSpentByNeedPoint()
		{
			World();
			// transcend level 2 of max 3, one overlap: 3 points; skill 0 at 1 point and skill 1 at 1 point spend 2
			TGHeroes.Instance.SetInventory("[" + Row(7, 1011, 25, 2, 25, 1, "1,1,0,0,0") + "]");
			TGCharacterInfo info = TGHeroes.Instance.GetHero(7).CharacterInfo;
			Assert.Equal(2, info.TranscendLevel);
			Assert.Equal(3, info.TranscendPoint);
			Assert.Equal(2, info.UsedTranscendPoint);

			// the server's answer to transcend skill 0 (its second step costs 2)
			TGHeroes.Instance.UpdateHero(Row(7, 1011, 25, 2, 25, 1, "2,1,0,0,0"));
			Assert.Equal(4, info.UsedTranscendPoint);

			// transcend exp only for a hero that cannot promote, with all limit exceeds and max level
			Assert.False(info.IsCanGetTranscendExp());
			// As 1012 with MaxLv 5 plus 2 limit exceeds of 2 levels, the cap is 9, and exp 85 lies
			// in level 9's range 80..89.
			TGHeroes.Instance.UpdateHero(Row(7, 1012, 85, 2, 45, 0));
			Assert.True(info.IsCanGetTranscendExp());
			Assert.Equal(3, info.TranscendLevel);
		}

		[Fact]
		public void BiographyOpensWhenFriendshipReachesTheNextStartConditionAndCountsWhenFinished()
		{
			World();
			// The character row points its biography at quest 900, the key the event manager is
			// given below.
			TGCharsTable.Instance.GetCharacter(1011).HasBiography = true;
			TGCharsTable.Instance.GetCharacter(1011).Biography = 900;
			TGEconomyconstsTable.Instance.MainConsts.Friendship.Max = 1000;
			GameObject eventObject = new GameObject("EventManager");
			// Inactive while MainUICamera is assigned, so the manager's Awake sees the camera when
			// the object is activated.
			eventObject.SetActive(false);
			eventObject.AddComponent<TGEventManager>().MainUICamera = new GameObject("camera").AddComponent<UICamera>();
			eventObject.SetActive(true);
			// the biography quest as the event CSV gives it: chapters open at 10% and 50% friendship
			TGQuest quest = new TGQuest { Index = 900, Type = TGQuest.QuestType.Biography, CurProgress = 0 };
			// Each pair is the progress value a chapter starts at and the friendship percentage it
			// needs: progress 2 at 10%, progress 5 at 50%.
			foreach (int[] step in new[] { new[] { 2, 10 }, new[] { 5, 50 } })
			{
				TGEventElementCondition condition = new TGEventElementCondition { Progress = step[0], quest = quest };
				condition.AddValue("FriendShip", step[1].ToString());
				quest.BiographyStartConditions.Add(condition);
			}
			TGEventManager.Instance.Biographies.Add(900, quest);
			// Hero 8 is the 1012 form, which has no biography set up.
			TGHeroes.Instance.SetInventory("[" + Row(7, 1011, 25) + "," + Row(8, 1012, 0) + "]");
			TGHeroes.TGHeroSlot hero = TGHeroes.Instance.GetHero(7);

			Assert.Same(quest, hero.BiographyQuest);
			Assert.Null(TGHeroes.Instance.GetHero(8).BiographyQuest);
			Assert.Equal(0, TGHeroes.Instance.GetAvailableBiographyCount());
			// 150 of a maximum 1000 is 15%, past the 10% chapter and short of the 50% one.
			hero.CharacterInfo.FriendShip = 150;
			Assert.Equal(1, TGHeroes.Instance.GetAvailableBiographyCount());

			// the first chapter read: the next one waits for 50%
			quest.CurProgress = 3;
			Assert.Equal(1, hero.ClearBiographyCount);
			Assert.False(hero.HasAvailableBioography());
			// past the last chapter while the quest is still open: all of them read
			quest.CurProgress = 6;
			Assert.Equal(2, hero.ClearBiographyCount);

			quest.State = TGQuest.QuestState.Finished;
			Assert.Equal(2, hero.ClearBiographyCount);
			// The total counts finished biography quests, and only quest 900 is finished.
			Assert.Equal(1, TGHeroes.Instance.GetTotalClearBiographyCount());
			Assert.False(hero.HasAvailableBioography());
		}
	}
}
