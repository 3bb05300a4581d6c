/*
 * Covers equipment, gacha, scouting, the item shop, AP and BP recharge and store purchases against
 * a rebuilt in-memory world. World resets the host and builds item, character and economy tables,
 * the singletons, the wait ring, an opener put away before any popup, a screen transition, and one
 * hero 7 with nothing equipped. Each test then feeds a server answer to a window, top bar or
 * billing component by reflection and checks the bag, equipment, currencies and wait ring. Equip
 * and Hero build the item and hero rows; Quote nests JSON inside answers; Window and TopBar create
 * components whose Awake has not run.
 */
using System.Reflection;
using LitJson;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Items and equipment (equip, limit exceed, sell, decompose), gacha and scouting, the item shop,
	// AP recharge and the store purchase. The windows are whole scenes of wired widgets, so their
	// server answers go to the response method that TGWWW calls back, on a window whose Awake has
	// not run; popups that would load prefabs are started on an inactive helper and stay closed.
	public class ItemShopTests
	{
		/// <summary>
		/// Resolved by name from the game assembly; Assembly.GetType returns null if no type has
		/// that name.
		/// </summary>
		static readonly System.Type WaitRing = typeof(TGHeroes).Assembly.GetType("TGWaitRing");

		static void World()
		{
			EngineHost.Reset();
			TGItemsTable items = ScriptableObject.CreateInstance<TGItemsTable>();
			// A stackable, sellable jewel used as material and as shop and decompose output.
			items.m_Items.Add(new TGItemsTable.Item { Index = 501, Type = TGEnums.ItemTypes.Jewel, isStackable = true, isSellable = true, priceSell = 10 });
			// The only equipment index: an arms item of rarity 2 with MaxLv 10 and 100 base ATK.
			TGItemsTable.Item sword = new TGItemsTable.Item { Index = 2001, Type = TGEnums.ItemTypes.Equipment, EquipPart = TGEnums.EquipItemPartTypes.Arms, Rarity = 2, MaxLv = 10 };
			sword.Effects.Statss.Add(new TGItemsTable.Item.sEffects.sStats { IDX = (int)TGEnums.StatTypes.ATK, Base = 100 });
			items.m_Items.Add(sword);
			items.ResetDictionary();

			TGItemexpsTable itemExps = ScriptableObject.CreateInstance<TGItemexpsTable>();
			// Index 2 matches the sword's Rarity; level lv spans exp (lv-1)*10 to lv*10-1, and 20
			// levels leave room above MaxLv 10 for a limit exceed.
			TGItemexpsTable.ItemExpTable rarity2 = new TGItemexpsTable.ItemExpTable { Index = 2 };
			for (int lv = 1; lv <= 20; lv++)
				rarity2.Lvs.Add(new TGItemexpsTable.ItemExpTable.sLv { Lvl = lv, ExpMin = (lv - 1) * 10, ExpMax = lv * 10 - 1 });
			itemExps.m_ItemExpTables.Add(rarity2);
			itemExps.ResetDictionary();

			TGCharsTable chars = ScriptableObject.CreateInstance<TGCharsTable>();
			// NameSID is the text the scout card is expected to show, and CharPrefab 1011 matches
			// the prefab row the scout test adds.
			chars.m_Characters.Add(new TGCharsTable.Character { Index = 1011, Base = 1011, GrowthType = 1, MaxLv = 1, Rarity = 3, NameSID = "CharAlice", CharPrefab = 1011, EquipSlotFlag = true });
			chars.ResetDictionary();
			TGCharexpsTable exps = ScriptableObject.CreateInstance<TGCharexpsTable>();
			TGCharexpsTable.ExpTable growth = new TGCharexpsTable.ExpTable { Index = 1 };
			growth.Lvs.Add(new TGCharexpsTable.ExpTable.sLv { Lvl = 1, ExpMin = 0, ExpMax = 9 });
			exps.m_ExpTables.Add(growth);
			exps.ResetDictionary();
			// One-level exp tables, just enough for hero 7 to load.
			TGTranscendexpsTable texps = ScriptableObject.CreateInstance<TGTranscendexpsTable>();
			TGTranscendexpsTable.ExpTable tgrowth = new TGTranscendexpsTable.ExpTable { Index = 1 };
			tgrowth.Lvs.Add(new TGTranscendexpsTable.ExpTable.sLv { Lvl = 0, ExpMin = 0, ExpMax = 9 });
			texps.m_ExpTables.Add(tgrowth);
			texps.ResetDictionary();
			TGEconomyconstsTable consts = ScriptableObject.CreateInstance<TGEconomyconstsTable>();
			consts.MainConsts = new TGEconomyconstsTable.Consts();

			new GameObject("MasterInfos").AddComponent<TGMasterInfos>();
			new GameObject("Heroes").AddComponent<TGHeroes>();
			new GameObject("Bagage").AddComponent<TGBagage>();
			new GameObject("Equipments").AddComponent<TGEquipments>();
			new GameObject("Achievement").AddComponent<TGAchievement>();
			Component ring = new GameObject("WaitRing").AddComponent(WaitRing);
			WaitRing.GetField("RingPanel").SetValue(ring, new GameObject("panel"));
			WaitRing.GetField("LabelRoot").SetValue(ring, new GameObject("label"));
			WaitRing.GetField("RingImgRoot").SetValue(ring, new GameObject("img"));
			WaitRing.GetField("RingInfo").SetValue(ring, new GameObject("info").AddComponent<UILabel>());
			// awake, then put away: popups it would open stay closed
			new GameObject("OpenHelper").AddComponent<TGWndOpenHelper>().gameObject.SetActive(false);
			// The transition root starts inactive, so tests can see whether an answer started the
			// fade.
			TGScreenTransition transition = new GameObject("ScreenTransition").AddComponent<TGScreenTransition>();
			transition.TransitionRoot = new GameObject("TransitionRoot");
			transition.TransitionRoot.AddComponent<UIPanel>();
			transition.TransitionRoot.SetActive(false);

			// Hero 7 starts with nothing equipped (arms, armor and pendant all 0).
			TGHeroes.Instance.SetInventory("[{\"hero_id\":7,\"characterindex\":1011,\"good\":0,\"exp\":0,\"friendship\":0,\"arms\":0,\"armor\":0,\"pendant\":0," +
				"\"upgrade\":0,\"texp\":0,\"overlap\":0,\"tpoint0\":0,\"tpoint1\":0,\"tpoint2\":0,\"tpoint3\":0,\"tpoint4\":0,\"interaction_time\":\"2026-01-02 03:04:05\"}]");
		}

		static int RingCount()
		{
			object ring = WaitRing.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
			return (int)WaitRing.GetField("ShowCount").GetValue(ring);
		}

		static string Equip(long id, long owner, int exp = 0, int upgrade = 0)
		{
			// Every equipment row uses index 2001, the sword.
			return "{\"item_id\":" + id + ",\"itemindex\":2001,\"owner\":" + owner + ",\"exp\":" + exp + ",\"upgrade\":" + upgrade +
				",\"base0\":0,\"add_value0\":0,\"base1\":0,\"add_value1\":0}";
		}

		static string Quote(string json)
		{
			return "\"" + json.Replace("\"", "\\\"") + "\"";
		}

		// as TGWWW.RequestCoroutine calls the window back: Success is the answer's "ret"
		static void Answer(object window, string method, string json)
		{
			// Unlike the hero tests, a missing "ret" is read as false, so answers without it go
			// down the failure path.
			JsonData recv = JsonMapper.ToObject(json);
			window.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.Invoke(window, new object[] { recv.HasValue("ret") && (bool)recv["ret"], recv });
		}

		static T Window<T>() where T : MonoBehaviour
		{
			GameObject go = new GameObject(typeof(T).Name);
			// Inactive before AddComponent, so Unity does not run Awake on an unwired window.
			go.SetActive(false);
			return go.AddComponent<T>();
		}

		// the top bar is internal to the game assembly
		static Component TopBar()
		{
			GameObject go = new GameObject("TopBar");
			go.SetActive(false);
			// The top bar is created through its System.Type on an inactive object, so its Awake
			// does not run either.
			return go.AddComponent(typeof(TGHeroes).Assembly.GetType("TGUITopBar"));
		}

		static string Hero(long arms)
		{
			// Hero 7's row with the given equipment id in the arms slot.
			return "[{\"hero_id\":7,\"characterindex\":1011,\"good\":0,\"exp\":0,\"friendship\":0,\"arms\":" + arms + ",\"armor\":0,\"pendant\":0," +
				"\"upgrade\":0,\"texp\":0,\"overlap\":0,\"tpoint0\":0,\"tpoint1\":0,\"tpoint2\":0,\"tpoint3\":0,\"tpoint4\":0,\"interaction_time\":\"2026-01-02 03:04:05\"}]";
		}

		[Fact]
		public void EquipAnswerPutsTheItemOnTheHeroAndItsAttackCountsUntilItIsRemoved()
		{
			World();
			TGEquipments.Instance.SetBagage("[" + Equip(20, 0) + "]");
			TGCharacterInfo info = TGHeroes.Instance.GetHero(7).CharacterInfo;
			// Unequipped sword 20 is in the bag, so the hero reports a better item available.
			Assert.True(info.HasBetterEquipItem());

			// what the equip window applies from the "equip_equipitem" answer
			TGHeroes.Instance.UpgradeHero(Hero(20));
			TGEquipments.Instance.UpdateItems("[" + Equip(20, 7) + "]");

			Assert.Equal(7, TGEquipments.Instance.GetItem(20).Owner);
			Assert.Equal(20, info.EquipItems[(int)TGEnums.EquipItemPartTypes.Arms].ItemID);
			// 100 is the sword's base ATK.
			Assert.Equal(100, info.ItemATK);
			// The only sword is now owned, so no unequipped arms remain.
			Assert.Equal(0, TGEquipments.Instance.GetEquipItemCount(TGEnums.EquipItemPartTypes.Arms));
			Assert.False(info.HasBetterEquipItem());

			// an equipped item that goes away leaves the hero's slot empty
			TGEquipments.Instance.RemoveItem(20);
			Assert.Equal(0, info.EquipItems[(int)TGEnums.EquipItemPartTypes.Arms].ItemID);
			Assert.Equal(0, info.ItemATK);
		}

		[Fact]
		public void EquipmentLimitExceedAnswerRaisesItsMaxLevelAndSpendsTheMaterials()
		{
			World();
			// Exp 95 is level 10 (90..99), the sword's MaxLv, so it is at max exp.
			TGEquipments.Instance.SetBagage("[" + Equip(20, 0, 95) + "]");
			TGBagage.Instance.SetBagage("[{\"item_id\":10,\"itemindex\":501,\"count\":3},{\"item_id\":11,\"itemindex\":501,\"count\":1}]");
			TGEquipments.TGEquipmentData sword = TGEquipments.Instance.GetItem(20);
			Assert.Equal(10, sword.MaxLevel);
			Assert.True(sword.IsMaxExp());

			TGWndEquipLimitExceed window = Window<TGWndEquipLimitExceed>();
			Answer(window, "OnResponseLimitExceed1", "{\"cmd\":\"upgrade_equipitem\",\"ret\":true,\"deleted_items\":\"[11]\"," +
				"\"updated_items\":" + Quote("[{\"item_id\":10,\"itemindex\":501,\"count\":1}]") + ",\"equipitem\":" + Quote(Equip(20, 0, 95, 1)) + "}");

			// The existing equipment object is updated in place, not replaced.
			Assert.Same(sword, TGEquipments.Instance.GetItem(20));
			Assert.Equal(1, sword.Upgrade);
			Assert.Equal(15, sword.MaxLevel);
			// Exp 95 is no longer the cap once the level limit is 15.
			Assert.False(sword.IsMaxExp());
			Assert.Equal(1, TGBagage.Instance.GetItemCount(501));

			// a refusal only takes the wait ring down
			object ring = WaitRing.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
			// One Show before the refusal, so a ring count of 0 shows the handler took it down.
			WaitRing.GetMethod("Show").Invoke(ring, new object[] { "", true });
			Answer(window, "OnResponseLimitExceed1", "{\"cmd\":\"upgrade_equipitem\",\"ret\":false}");
			Assert.Equal(0, RingCount());
			Assert.Equal(1, sword.Upgrade);
		}

		[Fact]
		public void EquipmentLevelUpPopupRunsTheBarFromTheOldExpToTheNewLevel()
		{
			World();
			// This test sets the item limit exceed constants itself.
			TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.LevelUp = 5;
			TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.MaxCount = 2;
			TGEquipments.Instance.SetBagage("[" + Equip(20, 0, 5) + "]");
			// the forge's answer: 30 exp more
			TGEquipments.Instance.UpdateItem(Equip(20, 0, 35));
			TGEquipments.TGEquipmentData sword = TGEquipments.Instance.GetItem(20);
			Assert.Equal(5, sword.PrevExp);
			Assert.Equal(4, sword.Level);

			// the popup prefab as the scene holds it
			GameObject popupObject = new GameObject("UIWnd_EquipLevelUp");
			popupObject.SetActive(false);
			TGUIWndEquipLevelUp popup = popupObject.AddComponent<TGUIWndEquipLevelUp>();
			popup.Root = new GameObject("Root");
			popup.Root.transform.parent = popupObject.transform;
			popup.Root.SetActive(false);
			popup.PopupRoot = new GameObject("PopupRoot");
			popup.PopupRoot.transform.parent = popup.Root.transform;
			new GameObject("EffectRoot").transform.parent = popupObject.transform;
			foreach (string label in new[] { "lbl_title", "lblStat", "Opts1", "Opts1_1", "Opts_add", "lbl_nextExp", "llbLevel" })
				new GameObject(label).AddComponent<UILabel>().transform.parent = popup.PopupRoot.transform;
			foreach (string sprite in new[] { "IconType", "sprRank", "lvExpGuage" })
				new GameObject(sprite).AddComponent<UISprite>().transform.parent = popup.PopupRoot.transform;
			foreach (string texture in new[] { "texIcon", "sprCharicon_Portrait" })
				new GameObject(texture).AddComponent<UITexture>().transform.parent = popup.PopupRoot.transform;
			new GameObject("OwnerSlot").transform.parent = popup.PopupRoot.transform;
			popupObject.SetActive(true);

			popup.Show(sword, true);
			Assert.True(popup.IsShow());
			// 60 frames of 0.05 s, three seconds, for the bar to run to the new level.
			for (int i = 0; i < 60; i++)
				EngineHost.Frame(0.05f);

			UILabel level = TGUtil.GetChild(popup.PopupRoot.transform, "llbLevel").GetComponent<UILabel>();
			Assert.Equal(TGUtil.GetLevelString(4), level.text);
			// The next level after 4.
			Assert.Equal("Next : 5", TGUtil.GetChild(popup.PopupRoot.transform, "lbl_nextExp").GetComponent<UILabel>().text);
			// The owner slot stays hidden because the sword's owner is 0.
			Assert.False(TGUtil.GetChild(popup.PopupRoot.transform, "OwnerSlot").activeSelf);
			// played once: the next popup starts from here
			Assert.Equal(35, sword.PrevExp);
			popup.OnClose();
			Assert.False(popup.IsShow());
		}

		[Fact]
		public void SellAnswerPaysTheGoldAndRemovesOnlyTheItemsTheServerSold()
		{
			World();
			TGMasterInfos.Instance.MasterGold = 100;
			TGEquipments.Instance.SetBagage("[" + Equip(20, 0) + "," + Equip(21, 0) + "]");
			TGWndEquipmentBase window = Window<TGWndEquipmentBase>();

			// Gold becomes the answer's 160, and only the ids in itemids are removed.
			Answer(window, "OnResponseSell", "{\"cmd\":\"sell_equipitem\",\"ret\":true,\"gold\":160,\"itemids\":\"[20]\"}");

			Assert.Equal(160, TGMasterInfos.Instance.MasterGold);
			Assert.Null(TGEquipments.Instance.GetItem(20));
			Assert.NotNull(TGEquipments.Instance.GetItem(21));

		}

		[Fact]
		public void DecomposeAnswerDestroysTheEquipmentAndAddsItsMaterials()
		{
			World();
			TGEquipments.Instance.SetBagage("[" + Equip(20, 0) + "," + Equip(21, 0) + "]");
			// the top bar of the scene, with no window open
			Component topBar = TopBar();
			((System.WeakReference)topBar.GetType().GetField("s_Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Target = topBar;
			TGWndEquipmentBase window = Window<TGWndEquipmentBase>();

			// The answer deletes both swords and returns stack 10 of jewel 501 with count 4.
			Answer(window, "OnResponseDescomp", "{\"cmd\":\"decompose_equipitem\",\"ret\":true," +
				"\"deleted_items\":" + Quote("[{\"item_id\":20},{\"item_id\":21}]") + "," +
				"\"items\":" + Quote("[{\"item_id\":10,\"itemindex\":501,\"count\":4}]") + ",\"item_results\":\"[501]\",\"item_counts\":\"[4]\"}");

			Assert.Empty(TGEquipments.Instance.ItemDatas);
			Assert.Equal(4, TGBagage.Instance.GetItemCount(501));
			// The stack created from the answer is marked new.
			Assert.True(TGBagage.Instance.GetItem(10).IsNew);
		}

		[Fact]
		public void ItemGachaAnswerAddsTheEquipmentTakesTheStonesAndFreesTheButton()
		{
			World();
			TGMasterInfos.Instance.MasterGodStone = 50;
			TGWndGacha window = Window<TGWndGacha>();
			// The private flag is set as if a draw request were pending.
			FieldInfo sending = typeof(TGWndGacha).GetField("sendReqGacha", BindingFlags.Instance | BindingFlags.NonPublic);
			sending.SetValue(window, true);

			// The answer adds equipment 30 and sets god stones to 45.
			Answer(window, "OnResponseItemSeal", "{\"cmd\":\"gacha_item\",\"ret\":true,\"equipitem\":" + Quote(Equip(30, 0)) + "," +
				"\"equipitem_result\":2001,\"userinfo\":" + Quote("{\"godstone\":45}") + "}");

			Assert.Equal(2001, TGEquipments.Instance.ItemDatas[0].ItemIndex);
			Assert.True(TGEquipments.Instance.HasNewItem);
			Assert.Equal(45, TGMasterInfos.Instance.MasterGodStone);
			Assert.False((bool)sending.GetValue(window));
			// the result window opens behind the fade
			Assert.True(TGScreenTransition.Instance.IsShow());

			// a refused draw changes nothing but frees the button
			sending.SetValue(window, true);
			Answer(window, "OnResponseItemSeal", "{\"cmd\":\"gacha_item\",\"ret\":false}");
			Assert.False((bool)sending.GetValue(window));
			// Only the first draw's equipment is in the list.
			Assert.Single(TGEquipments.Instance.ItemDatas);
		}

		[Fact]
		public void NewEquipmentWhoseIndexTheItemTableLacksIsLeftOutAsAtLogin()
		{
			World();
			TGEquipments.Instance.SetBagage("[" + Equip(20, 0) + "]");

			// The copy names index 2999, which the items table lacks.
			TGEquipments.Instance.AddItem(Equip(21, 0).Replace("\"itemindex\":2001", "\"itemindex\":2999"));

			Assert.Single(TGEquipments.Instance.ItemDatas);
			Assert.Null(TGEquipments.Instance.GetItem(21));
		}

		[Fact]
		public void ScoutShowsTheDrawnHeroCardAndClosingItGoesBack()
		{
			World();
			// The prefab row matching the hero's CharPrefab.
			TGCharprefabsTable prefabs = ScriptableObject.CreateInstance<TGCharprefabsTable>();
			prefabs.m_CharPrefabs.Add(new TGCharprefabsTable.CharPrefab { Index = 1011 });
			prefabs.ResetDictionary();
			TGSceneManager scenes = new GameObject("scenes").AddComponent<TGSceneManager>();
			bool backInTown = false;
			// The callback sets a flag when the host loads the TGHolyTown scene.
			EngineHost.RegisterScene("TGHolyTown", () => backInTown = true);

			// the gacha scene as it is built
			GameObject procedureObject = new GameObject("GachaProcedure");
			// The procedure is wired while inactive and only activated once the draw state is set.
			procedureObject.SetActive(false);
			TGGachaProcedure procedure = procedureObject.AddComponent<TGGachaProcedure>();
			procedure.GachaEffectRoot = new GameObject("effect");
			procedure.Symbol = new GameObject("symbol");
			procedure.CenterLights = new GameObject("lights");
			procedure.Compass = new GameObject("compass");
			procedure.EffectTime = 0.5f;
			TGUIWndScoutResult card = new GameObject("ScoutResult").AddComponent<TGUIWndScoutResult>();
			card.InText = new GameObject("text").AddComponent<UILabel>();
			card.Rank = new GameObject("rank").AddComponent<UISprite>();
			card.Rarity = new GameObject("rarity").AddComponent<UITexture>();
			card.NewMark = new GameObject("new").AddComponent<UITexture>();
			card.BGPanel = new GameObject("bg");
			procedure.ScoutResult = card;
			GameObject tenObject = new GameObject("Gacha10");
			tenObject.SetActive(false);
			procedure.Gacha10 = tenObject.AddComponent<TGUIWndGacha10>();

			// a hero drawn in the mercenary camp of the holy town: the gacha scene starts with it
			scenes.PrevScene = TGSceneManager.TGScene.TG_HOLYTOWN;
			TGMasterInfos.Instance.IsHeroGacha = true;
			TGMasterInfos.Instance.IsMercenaryCampGacha = true;
			TGMasterInfos.Instance.LastGachaInfos.Add(1011);
			procedureObject.SetActive(true);
			// Right after activation the card is still hidden.
			Assert.False(card.gameObject.activeSelf);
			EngineHost.Frame(0.02f);
			Assert.True(procedure.IsShow());

			// 30 frames of 0.02 s, 0.6 s, pass the 0.5 s effect time.
			for (int i = 0; i < 30; i++)
				EngineHost.Frame(0.02f);
			Assert.True(card.gameObject.activeSelf);
			// The card's text is the character's NameSID as the table gives it.
			Assert.Equal("CharAlice", card.InText.text);

			// Closing the card hides it, ends the procedure and clears the draw list.
			card.OnNext();
			Assert.False(card.gameObject.activeSelf);
			Assert.False(procedure.IsShow());
			Assert.Empty(TGMasterInfos.Instance.LastGachaInfos);
			// A few frames later the host has loaded the holy town scene.
			for (int i = 0; i < 5; i++)
				EngineHost.Frame(0.02f);
			Assert.True(backInTown);
		}

		[Fact]
		public void ItemShopAnswerChargesTheBuyerAndFillsTheBag()
		{
			World();
			TGMasterInfos.Instance.MasterGold = 500;
			TGWndItemShop window = Window<TGWndItemShop>();

			// The answer sets gold to 300 and carries five jewels and equipment 40 as quoted
			// lists.
			Answer(window, "OnResponseBuyShopItem", "{\"cmd\":\"buy_shop_item\",\"ret\":true,\"userinfo\":" + Quote("{\"gold\":300}") + "," +
				"\"item\":" + Quote("[{\"item_id\":10,\"itemindex\":501,\"count\":5}]") + ",\"equipitem\":" + Quote("[" + Equip(40, 0) + "]") + "}");

			Assert.Equal(300, TGMasterInfos.Instance.MasterGold);
			Assert.Equal(5, TGBagage.Instance.GetItemCount(501));
			Assert.NotNull(TGEquipments.Instance.GetItem(40));

			// an error answer buys nothing
			Answer(window, "OnResponseBuyShopItem", "{\"cmd\":\"error\",\"ret\":true,\"userinfo\":" + Quote("{\"gold\":0}") + "}");
			Assert.Equal(300, TGMasterInfos.Instance.MasterGold);
		}

		[Fact]
		public void ApRechargeAnswerRefillsTheApAndTakesTheStones()
		{
			World();
			TGMasterInfos.Instance.APoint = 3;
			TGMasterInfos.Instance.MasterFreeSuperGodStone = 20;
			Component topBar = TopBar();

			// AP becomes 60, and free super god stones are set to the answer's 10.
			Answer(topBar, "OnResponsePurchaseAP", "{\"cmd\":\"recharge_apoint\",\"ret\":true,\"userinfo\":" +
				Quote("{\"apoint\":60,\"apoint_update_time\":\"2026-01-02 03:04:05\",\"supergodstone\":10}") + "}");

			Assert.Equal(60, TGMasterInfos.Instance.APoint);
			// The update time string becomes a DateTime with the same fields.
			Assert.Equal(new System.DateTime(2026, 1, 2, 3, 4, 5), TGMasterInfos.Instance.APointUpdateTime);
			Assert.Equal(10, TGMasterInfos.Instance.MasterFreeSuperGodStone);

			// BP becomes 5 and free super god stones 0.
			Answer(topBar, "OnResponsePurchaseBP", "{\"cmd\":\"recharge_bpoint\",\"ret\":true,\"userinfo\":" +
				Quote("{\"bpoint\":5,\"bpoint_update_time\":\"2026-01-02 03:04:05\",\"supergodstone\":0}") + "}");
			Assert.Equal(5, TGMasterInfos.Instance.BPoint);
			Assert.Equal(0, TGMasterInfos.Instance.MasterFreeSuperGodStone);
		}

		[Fact]
		public void CashPurchaseWaitsForTheStoreAndGrantsNothingWithoutItsAnswer()
		{
			World();
			TGShopsTable shops = ScriptableObject.CreateInstance<TGShopsTable>();
			// A cash offer with index 1, priced 120, with a store product code.
			TGShopsTable.Item offer = new TGShopsTable.Item { Index = 1, AndroidShopCode = "supergodstone120" };
			offer.Price.Type = TGEnums.ShopItemType.Cash;
			offer.Price.Value = 120;
			shops.m_Items.Add(offer);
			shops.ResetDictionary();
			// Packet handler and billing components for the purchase path.
			new GameObject("PacketHandler").AddComponent<TGWWWPacketHandler>();
			TGMobileBilling billing = new GameObject("Billing").AddComponent<TGMobileBilling>();
			TGWndShopDetail window = Window<TGWndShopDetail>();
			// The private ShopIndex is set to 1 so the window refers to the offer above.
			typeof(TGWndShopDetail).GetField("ShopIndex", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(window, 1);

			// the offer goes to the store, which has not answered
			typeof(TGWndShopDetail).GetMethod("OnPurchaseOK", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);
			Assert.Equal(1, RingCount());
			// Five frames with no store answer grant nothing.
			for (int i = 0; i < 5; i++)
				EngineHost.Frame(0.02f);
			Assert.Equal(0, TGMasterInfos.Instance.MasterSuperGodStone);

			// the store gives up: the wait ends and nothing is granted
			billing.OnBuyItemResponse(string.Empty);
			Assert.Equal(0, RingCount());
			Assert.Equal(0, TGMasterInfos.Instance.MasterSuperGodStone);

			// the game server rejects a receipt: nothing is granted either
			Answer(billing, "OnResponsePurchase", "{\"cmd\":\"check_and_inapp_billing\",\"ret\":false,\"token\":\"t\"," +
				"\"userinfo\":" + Quote("{\"supergodstone\":120}") + "}");
			Assert.Equal(0, TGMasterInfos.Instance.MasterSuperGodStone);
		}
	}
}
