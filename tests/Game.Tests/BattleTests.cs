using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Battle and the screens before and after it: stage infos, parties, formations, make team,
	// formation select, support select, the stage start answer; damage, turn order, skills, combo
	// bonus, ultimate gauge, drops, boss gauge and the win screen.
	public class BattleTests
	{
		// TGBattle, its panels, the reward info and the win window are internal to the game
		// assembly: the tests reach them through reflection.
		static readonly Assembly Game = typeof(TGHeroes).Assembly;
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		static Component Add(GameObject go, string type)
		{
			return go.AddComponent(Game.GetType(type));
		}

		static object Get(object target, string name)
		{
			System.Type type = target as System.Type ?? target.GetType();
			FieldInfo field = type.GetField(name, Members);
			return field != null ? field.GetValue(target is System.Type ? null : target) : type.GetProperty(name, Members).GetValue(target is System.Type ? null : target);
		}

		static void Set(object target, string name, object value)
		{
			target.GetType().GetField(name, Members).SetValue(target, value);
		}

		static object Call(object target, string name, params object[] args)
		{
			return target.GetType().GetMethod(name, Members).Invoke(target, args);
		}

		static List<Dictionary<TGSlotPosition, TGBattleCharacter>> Allies(Component battle)
		{
			return (List<Dictionary<TGSlotPosition, TGBattleCharacter>>)Get(battle, "m_allies");
		}

		static Dictionary<TGSlotPosition, TGBattleCharacter> Enemies(Component battle)
		{
			return (Dictionary<TGSlotPosition, TGBattleCharacter>)Get(battle, "m_enemies");
		}

		// One growth curve, no transcend bonus, a defence correction row for level 1, and the
		// battle constants the damage formula reads (one fixed random multiplier, one synergy pair).
		static void BattleTables()
		{
			TGCharexpsTable exps = ScriptableObject.CreateInstance<TGCharexpsTable>();
			exps.m_ExpTables.Add(new TGCharexpsTable.ExpTable { Index = 1, Lvs = { new TGCharexpsTable.ExpTable.sLv { Lvl = 1, ExpMin = 0, ExpMax = 100 } } });
			exps.ResetDictionary();
			TGTranscendstatsTable transcend = ScriptableObject.CreateInstance<TGTranscendstatsTable>();
			transcend.m_TranscendStats.Add(new TGTranscendstatsTable.TranscendStat { Index = 1, Stat = TGEnums.StatTypes.NA });
			transcend.ResetDictionary();
			TGDefcorrectionTable def = ScriptableObject.CreateInstance<TGDefcorrectionTable>();
			def.m_Defcorrections.Add(new TGDefcorrectionTable.Defcorrection { Index = 1, Grades = { 200, 400 } });
			def.ResetDictionary();
			TGBattleconstsTable consts = ScriptableObject.CreateInstance<TGBattleconstsTable>();
			consts.MainConsts = new TGBattleconstsTable.Consts();
			// CRITBonus is kept in hundredths: 15000 is a 150 % critical
			consts.MainConsts.Critical.Bonus = 15000;
			consts.MainConsts.DamageTable.Damages.Add(new TGBattleconstsTable.Consts.sDamageTable.sDamage { Prob = 1f, Multiply = 1f });
			consts.MainConsts.Synastry.Pairss.Add(new TGBattleconstsTable.Consts.sSynastry.sPairs { Caster = "Fire", Target = "Earth", Multiply = 1.5f });
			ScriptableObject.CreateInstance<TGCharsTable>();
			new GameObject("ContEffects").AddComponent<TGContinousEffectManager>();
		}

		static TGCharsTable.Character Character(int index, TGEnums.AttrTypes attr, int hp, int atk, int def, int dpen, int rarity)
		{
			TGCharsTable.Character c = new TGCharsTable.Character { Index = index, MaxLv = 1, GrowthType = 1, Rarity = rarity };
			c.Stats.ATTR = attr;
			c.Stats.HP.Base = hp;
			c.Stats.ATK.Base = atk;
			c.Stats.DEF.Base = def;
			c.Stats.DPEN.Base = dpen;
			c.Stats.CRIT.Base = 0;
			c.Stats.CRITBonus.Base = 0;
			c.Stats.CRITBonus.Ratio = 0;
			c.Stats.ACT.Base = 100;
			c.Transcend.Skills.AddRange(new[] { 1, 1, 1, 1, 1 });
			TGCharsTable.Instance.m_Characters.Add(c);
			TGCharsTable.Instance.ResetDictionary();
			return c;
		}

		// The master unit as TGBattle.CreateMasterCharacter sets it up.
		static TGBattleCharacter Master(TGCharsTable.Character table)
		{
			TGBattleCharacter unit = new GameObject("Master").AddComponent<TGBattleCharacter>();
			unit.IsFriendly = true;
			unit.IsMaster = true;
			unit.HelperCharacterInfo = new TGCharacterInfo(table.Index, 0, 0, 0L, 0L, 0L, 0, 0L, 0, null, false);
			unit.CharacterTable = table;
			return unit;
		}

		// An enemy as TGBattle.CreateNPC sets it up (no boss adjustment).
		static TGBattleCharacter Enemy(TGCharsTable.Character table)
		{
			TGBattleCharacter unit = new GameObject("Enemy").AddComponent<TGBattleCharacter>();
			unit.IsFriendly = false;
			unit.CharacterTable = table;
			return unit;
		}

		// The battle panel and the hero portrait bar, as the battle scene wires them (portraits
		// stay hidden, so no portrait art is needed).
		static Component Battle()
		{
			GameObject go = new GameObject("Battle");
			go.SetActive(false);
			Component battle = Add(go, "TGBattle");
			Set(battle, "Scene2DCamera", go.AddComponent<Camera>());
			go.SetActive(true);
			GameObject heroes = new GameObject("HeroUI");
			heroes.SetActive(false);
			new GameObject("root").transform.parent = heroes.transform;
			for (int i = 0; i < TGGlobal.MaxMember; i++)
			{
				GameObject slot = new GameObject("Character" + i);
				slot.SetActive(false);
				slot.transform.parent = heroes.transform;
			}
			Add(heroes, "TGBattleHeroUIManager");
			heroes.SetActive(true);
			return battle;
		}

		// A friend's helper hero, as TGBattle.CreateHelperCharacter adds it to the first corps.
		static TGBattleCharacter Helper(Component battle, TGCharsTable.Character table, TGSlotPosition slot)
		{
			TGBattleCharacter unit = new GameObject("Helper").AddComponent<TGBattleCharacter>();
			unit.IsFriendly = true;
			unit.IsHelper = true;
			unit.HelperCharacterInfo = new TGCharacterInfo(table.Index, 0, 0, 0L, 0L, 0L, 0, 0L, 0, null, false);
			unit._SlotPosition = slot;
			unit.CharacterTable = table;
			if (Allies(battle).Count == 0) Allies(battle).Add(new Dictionary<TGSlotPosition, TGBattleCharacter>());
			Allies(battle)[0].Add(slot, unit);
			unit.SetHP(unit.MAXHP, null, null, false, false, 0, false, -1, -1, -1, false, -2);
			unit.ReservedHP = unit.MAXHP;
			return unit;
		}

		// The slot grid as TGBattle.Loading builds it from the slot prefab, the skill factory, one
		// melee skill (index 100, two turns of cool time) and one ultimate (index 200, 3 points), a
		// hero in the middle of party A and an enemy in the middle of the enemy block.
		static TGBattleSlotManager SkillBattle(Component battle, out TGBattleCharacter hero, out TGBattleCharacter enemy)
		{
			TGBattleSlotManager slots = battle.gameObject.AddComponent<TGBattleSlotManager>();
			GameObject slotPrefab = new GameObject("Slot");
			slotPrefab.AddComponent<TGBattleSlot>();
			foreach (string part in new[] { "Plane", "PlaneAlly", "PlaneFoe" }) new GameObject(part).transform.parent = slotPrefab.transform;
			slots.AddSlotColliders(slotPrefab, new GameObject("SlotRoot"));
			new GameObject("SkillFactory").AddComponent<TGSkillFactory>();
			TGSkillsTable skills = ScriptableObject.CreateInstance<TGSkillsTable>();
			foreach (int index in new[] { 100, 200 })
			{
				TGSkillsTable.Skill skill = new TGSkillsTable.Skill { Index = index, SkillType = TGEnums.SkillTypes.MeleeAttack, ApplyType = TGEnums.SkillApplyTypes.Attack, CastType = TGEnums.SkillCastTypes.Active, Turn = 2 };
				skill.Targetting.Target = TGEnums.TargettingDests.Char;
				skill.Targetting.Type = TGEnums.TargettingApplyTypes.Norm;
				skill.Targetting.Faction = TGEnums.TargettingFactions.Foe;
				skill.Targetting.Range = 3;
				skill.ConsumeUltiPoint = 3;
				skill.StartDelay = 0;
				skills.m_Skills.Add(skill);
			}
			skills.ResetDictionary();

			hero = Helper(battle, Character(1, TGEnums.AttrTypes.Fire, 1000, 100, 0, 0, 1), slots.GetSlotByIndex(TGSlotPosition.BattleLocation.PartyA, 4));
			slots.SetLinkedCharacter(hero.SlotPosition, hero);
			enemy = Enemy(Character(2, TGEnums.AttrTypes.Dark, 1000, 100, 0, 0, 1));
			enemy._SlotPosition = slots.GetSlotByIndex(TGSlotPosition.BattleLocation.Enemy, 4);
			enemy.SetHP(enemy.MAXHP, null, null, false, false, 0, false, -1, -1, -1, false, -2);
			enemy.ReservedHP = enemy.MAXHP;
			Enemies(battle).Add(enemy.SlotPosition, enemy);
			slots.SetLinkedCharacter(enemy.SlotPosition, enemy);
			return slots;
		}

		static string TempResources(Dictionary<string, string> files)
		{
			string folder = Path.Combine(Path.GetTempPath(), "battletests-" + System.Guid.NewGuid().ToString("N"));
			foreach (KeyValuePair<string, string> file in files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file.Key)));
				File.WriteAllText(Path.Combine(folder, file.Key), file.Value);
			}
			EngineHost.ResourcesFolder = folder;
			return folder;
		}

		// Formation 1 (index) is a 3x3 grid: Knight, empty, Archer / Front, friend, Rear / empty,
		// Middle, empty; formation 2 puts everyone in one row. Formation levels are read from exp
		// table 1.
		const string FormationsXml =
			"<Formations>" +
			"<Formation Index=\"1\" NameSID=\"F_Wedge\"><MaxLv>5</MaxLv>" +
			"<Effect><EffectType>ATK</EffectType><MinValue>0.05</MinValue><MaxValue>0.15</MaxValue></Effect>" +
			"<Row><Col><Job>Knight</Job><IsLeader>true</IsLeader></Col><Col><Job>None</Job></Col><Col><Job>Archer</Job></Col></Row>" +
			"<Row><Col><Job>Front</Job></Col><Col><Job>All</Job><IsFriend>TRUE</IsFriend></Col><Col><Job>Rear</Job></Col></Row>" +
			"<Row><Col><Job>None</Job></Col><Col><Job>Middle</Job></Col><Col><Job>None</Job></Col></Row>" +
			"</Formation>" +
			"<Formation Index=\"2\" NameSID=\"F_Line\"><MaxLv>1</MaxLv>" +
			"<Row><Col><Job>All</Job><IsFriend>true</IsFriend></Col><Col><Job>All</Job></Col><Col><Job>All</Job></Col></Row>" +
			"</Formation>" +
			"</Formations>";

		static string FormationTables()
		{
			string folder = TempResources(new Dictionary<string, string> { { "Table/formations.xml", FormationsXml } });
			TGFormationsTable table = ScriptableObject.CreateInstance<TGFormationsTable>();
			table.PopulateDataTable();
			table.ResetDictionary();
			TGFormationexpsTable exps = ScriptableObject.CreateInstance<TGFormationexpsTable>();
			TGFormationexpsTable.FormationExpTable curve = new TGFormationexpsTable.FormationExpTable { Index = 1 };
			for (int lv = 1; lv <= 9; lv++)
				curve.Lvs.Add(new TGFormationexpsTable.FormationExpTable.sLv { Lvl = lv, ExpMin = (lv - 1) * 100, ExpMax = lv * 100 - 1 });
			exps.m_FormationExpTables.Add(curve);
			exps.ResetDictionary();
			return folder;
		}

		// The player's heroes (spawn ids 101 up) as the login answer fills the roster: knight,
		// archer, warrior, cleric, archer, and a rarer knight.
		static TGHeroes OwnHeroes()
		{
			TGEconomyconstsTable economy = ScriptableObject.CreateInstance<TGEconomyconstsTable>();
			economy.MainConsts = new TGEconomyconstsTable.Consts();
			TGHeroes heroes = new GameObject("Heroes").AddComponent<TGHeroes>();
			TGEnums.CharJobTypes[] jobs = { TGEnums.CharJobTypes.Knight, TGEnums.CharJobTypes.Archer, TGEnums.CharJobTypes.Warrior, TGEnums.CharJobTypes.Cleric, TGEnums.CharJobTypes.Archer, TGEnums.CharJobTypes.Knight };
			int[] rarities = { 1, 2, 3, 2, 1, 5 };
			for (int i = 0; i < jobs.Length; i++)
			{
				TGCharsTable.Character table = Character(10 + i, TGEnums.AttrTypes.Fire, 100, 10, 0, 0, rarities[i]);
				table.Job = (int)jobs[i];
				heroes.Heroes.Add(new TGHeroes.TGHeroSlot(101 + i, 10 + i, 0, 0, 0, 0L, 0L, 0L, 0, 0L, 0, null, false));
			}
			return heroes;
		}

		[Fact]
		public void DamageTakesDefenceCriticalAndSynergyIntoAccount()
		{
			EngineHost.Reset();
			BattleTables();
			TGBattleCharacter master = Master(Character(1, TGEnums.AttrTypes.Fire, 1000, 1000, 0, 0, 1));
			// rarity 2 reads the second grade of the level-1 correction row: 400
			TGBattleCharacter earth = Enemy(Character(2, TGEnums.AttrTypes.Earth, 5000, 300, 400, 0, 2));
			TGBattleCharacter aqua = Enemy(Character(3, TGEnums.AttrTypes.Aqua, 5000, 300, 400, 0, 2));
			TGBattleCharacter fireFoe = Enemy(Character(4, TGEnums.AttrTypes.Fire, 5000, 300, 400, 0, 2));
			TGDamageCalculator.ForcedCritical = false;
			try
			{
				// DEF 400 against correction 400 keeps half; fire on earth is worth 1.5
				TGDamageCalculator.DamageInfo hit = TGDamageCalculator.CalcDamage(master, earth, TGEnums.StatTypes.ATK, TGEnums.IntensityAdjTypes.Multiply, 1f, 0f);
				Assert.Equal(750, hit.damage);
				Assert.Equal(TGDamageCalculator.DamageInfo.DamageType.NORMAL, hit.damageType);
				Assert.Equal(500, TGDamageCalculator.CalcDamage(master, aqua, TGEnums.StatTypes.ATK, TGEnums.IntensityAdjTypes.Multiply, 1f, 0f).damage);

				// a critical multiplies by CRITBonus 150 %; a crit bonus of 1 always crits
				TGDamageCalculator.DamageInfo crit = TGDamageCalculator.CalcDamage(master, aqua, TGEnums.StatTypes.ATK, TGEnums.IntensityAdjTypes.Multiply, 1f, 1f);
				Assert.Equal(TGDamageCalculator.DamageInfo.DamageType.CRITICAL, crit.damageType);
				Assert.Equal(750, crit.damage);

				// enemies get no synergy, fire on earth included; HP-based damage skips defence; nothing hits for less than 1
				Assert.Equal(150, TGDamageCalculator.CalcDamage(fireFoe, earth, TGEnums.StatTypes.ATK, TGEnums.IntensityAdjTypes.Multiply, 1f, 0f).damage);
				Assert.Equal(500, TGDamageCalculator.CalcDamage(master, aqua, TGEnums.StatTypes.HP, TGEnums.IntensityAdjTypes.Multiply, 0.1f, 0f).damage);
				Assert.Equal(1, TGDamageCalculator.CalcDamage(master, aqua, TGEnums.StatTypes.ATK, TGEnums.IntensityAdjTypes.Multiply, 0f, 0f).damage);
			}
			finally
			{
				TGDamageCalculator.ForcedCritical = false;
			}
		}

		[Fact]
		public void EventAdjustmentScalesAnEnemysMaxHpOnceAndLeavesTheMasters()
		{
			EngineHost.Reset();
			BattleTables();
			TGBattleCharacter foe = Enemy(Character(2, TGEnums.AttrTypes.Dark, 1000, 100, 0, 0, 1));
			foe.EventCharADJ = 1.5f;
			Assert.Equal(1500, foe.MAXHP);
			TGBattleCharacter master = Master(Character(1, TGEnums.AttrTypes.Fire, 1000, 100, 0, 0, 1));
			master.EventCharADJ = 1.5f;
			Assert.Equal(1000, master.MAXHP);
		}

		[Fact]
		public void ComboBonusIsReadFromItsTableAndTheComboBannerShowsItsKind()
		{
			EngineHost.Reset();
			string folder = TempResources(new Dictionary<string, string>
			{
				{ "Table/combobonus.xml", "<ComboBonuses><ComboBonus Index=\"2\"><Bonus><Type>SP</Type><Value>2</Value></Bonus><Bonus><Type>Redo</Type></Bonus></ComboBonus></ComboBonuses>" },
				{ "Table/combobonus_1.xml", "<ComboBonuses><ComboBonus Index=\"3\"><Bonus><Type>CoolReset</Type><Value>1</Value></Bonus></ComboBonus></ComboBonuses>" },
			});
			try
			{
				TGCombobonusTable table = ScriptableObject.CreateInstance<TGCombobonusTable>();
				table.PopulateDataTable();
				table.ResetDictionary();
				TGCombobonusTable.ComboBonus two = TGCombobonusTable.Instance.GetComboBonus(2);
				Assert.Equal(TGEnums.ComboBonusType.SP, two.Bonuss[0].Type);
				Assert.Equal(2, two.Bonuss[0].Value);
				Assert.Equal(TGEnums.ComboBonusType.Redo, two.Bonuss[1].Type);
				Assert.Equal(-1, two.Bonuss[1].Value);
				Assert.Equal(TGEnums.ComboBonusType.CoolReset, TGCombobonusTable.Instance.GetComboBonus(3).Bonuss[0].Type);
				Assert.Null(TGCombobonusTable.Instance.GetComboBonus(4));

				// the banner as the battle scene holds it: root, count label, effect sprite
				GameObject go = new GameObject("Combo");
				go.SetActive(false);
				GameObject root = new GameObject("root");
				root.transform.parent = go.transform;
				new GameObject("BGtop_1").AddComponent<UILabel>().transform.parent = root.transform;
				new GameObject("BG").AddComponent<UISprite>().transform.parent = root.transform;
				Component banner = Add(go, "TGBattleComboEffect");
				go.SetActive(true);
				Assert.False(root.activeSelf);

				Call(banner, "ShowCombo", 3, TGCombobonusTable.Instance.GetComboBonus(3).Bonuss[0]);
				EngineHost.Frame(0.1f);
				Assert.True(root.activeSelf);
				Assert.Equal("3", TGUtil.GetChild(go.transform, "BGtop_1").GetComponent<UILabel>().text);
				Assert.Equal("UI_Battle_combo_font_1", TGUtil.GetChild(go.transform, "BG").GetComponent<UISprite>().spriteName);

				// a lower count arriving late does not roll the banner back
				Call(banner, "ShowCombo", 2, two.Bonuss[0]);
				EngineHost.Frame(0.1f);
				Assert.Equal("3", TGUtil.GetChild(go.transform, "BGtop_1").GetComponent<UILabel>().text);

				// the banner hides itself two seconds after the last combo
				for (int i = 0; i < 21; i++) EngineHost.Frame(0.1f);
				Assert.False(root.activeSelf);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void TurnOrderPreviewQueuesUnitsByRemainingTimeOverSpeed()
		{
			EngineHost.Reset();
			BattleTables();
			Component battle = Battle();
			TGCharsTable.Character fast = Character(1, TGEnums.AttrTypes.Fire, 1000, 100, 0, 0, 1);
			TGCharsTable.Character slow = Character(2, TGEnums.AttrTypes.Fire, 1000, 100, 0, 0, 1);
			slow.Stats.ACT.Base = 50;
			TGCharsTable.Character quick = Character(3, TGEnums.AttrTypes.Dark, 1000, 100, 0, 0, 1);
			quick.Stats.ACT.Base = 200;
			TGBattleCharacter a = Helper(battle, fast, new TGSlotPosition(1, 0));
			TGBattleCharacter b = Helper(battle, slow, new TGSlotPosition(1, 1));
			TGBattleCharacter e = Enemy(quick);
			e.SetHP(e.MAXHP, null, null, false, false, 0, false, -1, -1, -1, false, -2);
			e.ReservedHP = e.MAXHP;
			Enemies(battle).Add(TGSlotPosition.EnemyCenter, e);
			a.RemainActionTime = 50;
			b.RemainActionTime = 50;
			e.RemainActionTime = 150;

			// waits 0.5, 1 and 0.75 of a turn; each unit that acts goes back GlobalActTime (100)
			Assert.Equal(new[] { a, e, b, e, a, e }, ((List<TGBattleCharacter>)Get(battle, "BattleCharacterOrder")).ToArray());
			Assert.Equal(2, Call(battle, "GetTurnOrder", b));
			// the preview runs on copies: the real timers stay
			Assert.Equal(50f, a.RemainActionTime);
			Assert.Equal(150f, e.RemainActionTime);

			// a unit whose reserved damage kills it drops out of the preview
			b.ReservedHP = 0;
			Assert.DoesNotContain(b, (List<TGBattleCharacter>)Get(battle, "BattleCharacterOrder"));
			Assert.Equal(-1, Call(battle, "GetTurnOrder", b));
		}

		[Fact]
		public void UltimateGaugeLightsOneSlotPerPointAndTurnsOverflowRed()
		{
			EngineHost.Reset();
			GameObject go = new GameObject("UltiGauge");
			go.SetActive(false);
			TGUltiGauge gauge = go.AddComponent<TGUltiGauge>();
			gauge.UltiRoot = new GameObject("UltiRoot");
			gauge.m_Gages = new UITexture[5];
			for (int i = 0; i < 6; i++)
			{
				GameObject point = new GameObject("Point" + i);
				point.transform.parent = gauge.UltiRoot.transform;
				point.transform.position = new Vector3(i * 10f, 0f, 0f);
				if (i < 5) gauge.m_Gages[i] = new GameObject("Gage" + i).AddComponent<UITexture>();
			}
			gauge.m_blueGage = Texture2D.whiteTexture;
			gauge.m_redGage = Texture2D.blackTexture;
			gauge.LabelGauge = new GameObject("Label").AddComponent<UILabel>();
			go.SetActive(true);
			Assert.Same(gauge, TGUltiGauge.Instance);
			Assert.False(gauge.m_Gages[0].gameObject.activeSelf);

			gauge.SetGauge(3);
			Assert.Equal("3", gauge.LabelGauge.text);
			Assert.True(gauge.m_Gages[2].gameObject.activeSelf);
			Assert.False(gauge.m_Gages[3].gameObject.activeSelf);
			Assert.Same(gauge.m_blueGage, gauge.m_Gages[0].mainTexture);
			// the next point flies to the slot after the lit ones
			Assert.Equal(30f, gauge.GetNextUltiPos().x);

			// past five points the first slots turn red, one per point over
			gauge.SetGauge(7);
			Assert.True(gauge.m_Gages[4].gameObject.activeSelf);
			Assert.Same(gauge.m_redGage, gauge.m_Gages[1].mainTexture);
			Assert.Same(gauge.m_blueGage, gauge.m_Gages[2].mainTexture);
			Assert.Equal(20f, gauge.GetNextUltiPos().x);
		}

		[Fact]
		public void BossGaugeShowsTheBossAndSlidesItsBarToTheNewHp()
		{
			EngineHost.Reset();
			BattleTables();
			TGBattleCharacter boss = Enemy(Character(9, TGEnums.AttrTypes.Dark, 1000, 100, 0, 0, 1));
			TGCharsTable.Instance.GetCharacter(9).NameSID = "Boss_Name";

			GameObject go = new GameObject("BossGauge");
			go.SetActive(false);
			new GameObject("ContEffIcons").transform.parent = go.transform;
			Component gauge = Add(go, "TGBossGauge");
			GameObject info = new GameObject("Info");
			UILabel name = new GameObject("Name").AddComponent<UILabel>();
			UISprite hp = new GameObject("HP").AddComponent<UISprite>();
			Set(gauge, "InfoRoot", info);
			Set(gauge, "LabelName", name);
			Set(gauge, "SpriteHPGauge", hp);
			go.SetActive(true);
			Assert.False(info.activeSelf);
			Assert.Same(gauge, Get(gauge.GetType(), "Instance"));

			Call(gauge, "ShowBossGauge", boss, 800);
			Assert.True(info.activeSelf);
			Assert.Equal("Boss_Name", name.text);
			Assert.Equal(0.8f, hp.fillAmount, 3);

			// the bar slides over half a second, and lands exactly on the new HP
			Call(gauge, "SetHP", 400);
			for (int i = 0; i < 3; i++) EngineHost.Frame(0.1f);
			Assert.InRange(hp.fillAmount, 0.41f, 0.79f);
			for (int i = 0; i < 5; i++) EngineHost.Frame(0.1f);
			Assert.Equal(0.4f, hp.fillAmount, 3);

			Call(gauge, "HideBossGauge");
			Assert.False(info.activeSelf);
		}

		[Fact]
		public void EnemyHpFollowsTheAdjustmentOfTheStageNowLoaded()
		{
			EngineHost.Reset();
			BattleTables();
			TGBattleStageManager stages = new GameObject("Stage").AddComponent<TGBattleStageManager>();
			TGStagesTable.Stage Stage(float adj)
			{
				TGStagesTable.Stage stage = new TGStagesTable.Stage();
				stage.Battles.Battles.Add(new TGStagesTable.Stage.sBattles.sBattle { AIAdj = adj });
				return stage;
			}
			TGBattleCharacter foe = Enemy(Character(2, TGEnums.AttrTypes.Dark, 1000, 100, 0, 0, 1));
			stages.stage = Stage(2f);
			Assert.Equal(2000, foe.MAXHP);

			// the next stage on another map clears the old one; one on the same map only resets
			Set(stages, "dungeonObject", new GameObject("Dungeon"));
			stages.stage = Stage(1.5f);
			stages.Clear();
			Assert.Equal(1500, foe.MAXHP);
			stages.stage = Stage(3f);
			stages.Reset();
			Assert.Equal(3000, foe.MAXHP);
		}

		[Fact]
		public void StageInfosReadTheServersClearsAndAchievementBits()
		{
			EngineHost.Reset();
			TGStageInfos infos = new GameObject("StageInfos").AddComponent<TGStageInfos>();
			infos.DecryptStageInfos("[{\"stageid\":101,\"isclear\":1,\"isreward\":1,\"achievement\":7}," +
				"{\"stageid\":102,\"isclear\":1,\"isreward\":0,\"achievement\":5}," +
				"{\"stageid\":103,\"isclear\":0,\"isreward\":0}]");

			Assert.True(TGStageInfos.Instance.IsClearStage(101));
			Assert.True(TGStageInfos.Instance.IsGetAllAchieve(101));
			Assert.True(TGStageInfos.Instance.GetStageInfo(101).IsGetReward);
			// 5 is bits 0 and 2: the middle achievement is still open
			Assert.False(TGStageInfos.Instance.IsGetAllAchieve(102));
			Assert.True(TGStageInfos.Instance.GetStageInfo(102).Achivement[2]);
			Assert.False(TGStageInfos.Instance.IsClearStage(103));
			Assert.False(TGStageInfos.Instance.IsClearStage(104));
			Assert.Null(TGStageInfos.Instance.GetStageInfo(104));

			// a win clears a stage for good: a later loss does not take it back
			TGStageInfos.Instance.SetStageClearInfo(103, true);
			TGStageInfos.Instance.SetStageClearInfo(103, false);
			Assert.True(TGStageInfos.Instance.IsClearStage(103));
		}

		[Fact]
		public void DefeatedEnemyDropsWhatTheServerAssignedToItsSlot()
		{
			EngineHost.Reset();
			BattleTables();
			Component battle = Battle();
			Add(battle.gameObject, "TGBattleDropManager");
			new GameObject("Users").AddComponent<TGUserManager>();
			new GameObject("Stage").AddComponent<TGBattleStageManager>();
			Component reward = Add(new GameObject("Reward"), "TGRewardInfo");
			TGItemsTable items = ScriptableObject.CreateInstance<TGItemsTable>();
			items.m_Items.Add(new TGItemsTable.Item { Index = 501, Type = TGEnums.ItemTypes.Jewel, isStackable = true });
			items.m_Items.Add(new TGItemsTable.Item { Index = 701, Type = TGEnums.ItemTypes.Equipment });
			items.ResetDictionary();

			// the battle info the server answers a stage start with; a target is
			// battle * 9 + (y + 1) * 3 + x + 1, -1 for the stage's own reward
			TGStageInfos infos = new GameObject("StageInfos").AddComponent<TGStageInfos>();
			infos.ParseBattleInfo("{\"helper\":-1,\"droplist\":\"1001\",\"droplist_target\":\"4\"," +
				"\"itemlist\":\"501,701,501,601\",\"itemlist_target\":\"4,4,4,7\"," +
				"\"goldlist\":\"300,50\",\"goldlist_target\":\"4,-1\"," +
				"\"godstonelist\":\"2\",\"godstonelist_target\":\"13\"}");
			Assert.True(infos.HasBattleInfo());
			Assert.Equal(50, Call(reward, "GetStageGold"));

			TGBattleCharacter enemy = Enemy(Character(5, TGEnums.AttrTypes.Dark, 100, 10, 0, 0, 1));
			enemy._SlotPosition = new TGSlotPosition(0, 0);
			enemy.SpawnDropItem();

			// the hero, the gold and the items of slot 4 in battle 0; the god stone waits for battle 1
			Assert.Equal(300, Get(reward, "DestGold"));
			Assert.Equal(0, Get(reward, "DestSuperGodStone"));
			System.Collections.IList got = (System.Collections.IList)Get(reward, "Items");
			Assert.Equal(3, got.Count);
			Assert.Equal(1001, Get(got[0], "HeroIndex"));
			Assert.Equal(701, Get(got[1], "Index"));
			Assert.Equal(1, Get(got[1], "Count"));
			// stackable items of one kind come as one pickup with their total
			Assert.Equal(501, Get(got[2], "Index"));
			Assert.Equal(2, Get(got[2], "Count"));
		}

		[Fact]
		public void FormationSlotsSkipEmptyAndFriendCellsAndLevelsFollowExp()
		{
			EngineHost.Reset();
			string folder = FormationTables();
			try
			{
				TGFormationsTable table = TGFormationsTable.Instance;
				Assert.Equal("F_Wedge", table.GetFormation(1).NameSID);
				Assert.Equal(TGEnums.CharFormationTypes.Front, table.GetFormation(1).Rows[1].Cols[0].Job);
				Assert.True(table.GetFormation(2).Rows[0].Cols[0].IsFriend);
				Assert.Equal(4, table.GetFriendSlot(1));
				Assert.Equal(0, table.GetFriendSlot(2));
				// members count only filled, non-friend cells: slot 5 holds the fourth member
				Assert.Equal(3, table.GetMemberIndexUsingSlotIndex(1, 5));
				Assert.Equal(-1, table.GetMemberIndexUsingSlotIndex(1, 1));
				Assert.Equal(-1, table.GetMemberIndexUsingSlotIndex(1, 4));

				// the owned formations as the server lists them, then an exp update after a battle
				TGFormation owned = new GameObject("Formation").AddComponent<TGFormation>();
				owned.SetFormation("[{\"formation_id\":11,\"formation_index\":1,\"exp\":150},{\"formation_id\":12,\"formation_index\":2,\"exp\":0}]");
				TGFormation.Formation wedge = TGFormation.Instance.GetFormation(1);
				Assert.Same(wedge, TGFormation.Instance.GetFormationByID(11));
				Assert.Equal(2, wedge.Level);
				Assert.Equal("50/99", wedge.ExpString);
				Assert.False(TGFormation.Instance.HasFormation(3));

				TGFormation.Instance.UpdateFormation("[{\"formation_index\":1,\"exp\":250},{\"formation_index\":3,\"exp\":500},{\"formation_index\":2,\"exp\":500}]");
				Assert.Equal(150, wedge.OriExp);
				Assert.Equal(3, wedge.Level);
				// no level past the formation's own MaxLv
				Assert.Equal(1, TGFormation.Instance.GetFormation(2).Level);
				Assert.Equal(2, TGFormation.Instance.GetCount());
				// exp past the exp table's last band is the top level
				TGFormation.Instance.UpdateFormation("[{\"formation_index\":1,\"exp\":5000}]");
				Assert.Equal(5, wedge.Level);
				Assert.Equal(400, wedge.ExpMin);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void PartiesFromTheServerMapMembersToFormationSlotsAndSaveBack()
		{
			EngineHost.Reset();
			string folder = FormationTables();
			try
			{
				BattleTables();
				OwnHeroes();
				new GameObject("Formation").AddComponent<TGFormation>().SetFormation("[{\"formation_id\":11,\"formation_index\":1,\"exp\":0},{\"formation_id\":12,\"formation_index\":2,\"exp\":0}]");
				TGMasterInfos master = new GameObject("Master").AddComponent<TGMasterInfos>();

				// party 1 on the wedge (id 11); party 2 names an unknown formation id and hero 555, no longer owned
				LitJson.JsonData parties = new LitJson.JsonData();
				parties["current_party"] = 0;
				parties["current_raid_party"] = 1;
				for (int p = 1; p <= TGGlobal.MaxParty; p++)
				{
					parties["party" + p + "_formation"] = (long)(p == 1 ? 11 : p == 2 ? 99 : 12);
					parties["party" + p + "_leader"] = 0;
					for (int m = 0; m < TGGlobal.MaxMember - 1; m++)
						parties["party" + p + "_" + m] = (long)(p == 1 ? 101 + m : p == 2 && m == 0 ? 555 : 0);
				}
				// the login answer carries the parties as a JSON string
				master.DecryptParties(new LitJson.JsonData(parties.ToJson()));

				TGMasterInfos.PartyInfo party = TGMasterInfos.Instance.GetCurrentPartyInfo();
				Assert.Equal(1, party.PartyFormation);
				Assert.Equal(new long[] { 101, 102, 103, 104, 105, 0 }, party.PartyMembers);
				Assert.True(party.IsLeaderValid());
				Assert.Equal(0, TGMasterInfos.Instance.GetParty(103));
				// the third member stands in the Front cell, slot 3; the friend cell takes no member
				Assert.Equal(3, party.GetSlotIndex(2));
				Assert.Equal(3, party.GetMemberIndex(5));
				Assert.Equal(-1, party.GetMemberIndex(4));
				Assert.Equal(4, party.GetFriendSlotIndex());
				Assert.Equal(3, TGFormationsTable.Instance.GetAllyIndex(TGFormationsTable.HeroType.Ally3));
				Assert.Equal(4, TGFormationsTable.Instance.GetAllyIndex(TGFormationsTable.HeroType.Friend));
				// every cell holds a hero of its job, so the formation bonus is on
				Assert.True(party.IsActiveFormationEffect);
				Assert.True(TGMasterInfos.Instance.GetPartyInfo(1).IsEmpty());

				// what the save-party packet carries back: formation id | leader | members
				Assert.Equal("11|0|101,102,103,104,105,0", TGMasterInfos.Instance.EncryptMembers(0));

				// an archer in the knight's cell turns the formation bonus off
				party.PartyMembers[0] = 102;
				Assert.False(party.IsActiveFormationEffect);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void SkillFromTheFactoryTargetsLiveEnemiesAndCoolsDownAfterUse()
		{
			EngineHost.Reset();
			BattleTables();
			Component battle = Battle();
			TGBattleSlotManager slots = SkillBattle(battle, out TGBattleCharacter hero, out TGBattleCharacter enemy);
			TGBattleCharacter master = Master(Character(3, TGEnums.AttrTypes.Light, 1000, 100, 0, 0, 1));
			Set(battle, "MasterCharacter", master);
			// filled up as its Start does
			master.SetHP(master.MAXHP, null, null, false, false, 0, false, -1, -1, -1, false, -2);

			// the table's skill type picks the class
			TGSkillBase skill = TGSkillFactory.Instance.CreateSkill(100, "attack", hero);
			Assert.IsType<TGSkillMeleeAttack>(skill);
			Assert.Null(TGSkillFactory.Instance.CreateSkill(999, "attack", hero));

			Assert.True(skill.IsUsable());
			Assert.Equal(new[] { enemy.SlotPosition }, skill.GetAvailableSlots().ToArray());
			// used, it waits out its cool time
			skill.Used();
			Assert.Equal(2, skill.RemainTurn);
			Assert.False(skill.IsUsable());

			// an enemy already doomed by reserved damage is no target
			skill.RemainTurn = 0;
			enemy.ReservedHP = 0;
			Assert.False(skill.IsUsable());
			enemy.ReservedHP = enemy.MAXHP;

			// an area heal aimed at the party's slots takes the empty slots too
			TGSkillsTable.Skill heal = new TGSkillsTable.Skill { Index = 300, SkillType = TGEnums.SkillTypes.Cast, ApplyType = TGEnums.SkillApplyTypes.Heal, CastType = TGEnums.SkillCastTypes.Active };
			heal.Targetting.Target = TGEnums.TargettingDests.Slot;
			heal.Targetting.Type = TGEnums.TargettingApplyTypes.Entireness;
			heal.Targetting.Faction = TGEnums.TargettingFactions.Ally;
			TGSkillsTable.Instance.m_Skills.Add(heal);
			TGSkillsTable.Instance.ResetDictionary();
			TGSkillBase areaHeal = TGSkillFactory.Instance.CreateSkill(300, "heal", hero);
			Assert.True(areaHeal.IsUsable());
			Assert.Equal(TGGlobal.MaxSlots, areaHeal.GetAvailableSlots().Count);

			// the master's item skill serves once per battle and takes no cool time
			TGSkillBase item = TGSkillFactory.Instance.CreateSkill(100, string.Empty, master);
			master.Skills.Add(item);
			Assert.True(item.IsUsable());
			item.Used();
			Assert.Equal(0, item.RemainTurn);
			Assert.False(item.IsUsable());
		}

		[Fact]
		public void WinScreenShowsTheStageTheGoldAndNewlyEarnedStarsUntilClosed()
		{
			EngineHost.Reset();
			Component battle = Battle();
			Set(battle, "BeforeAchivements", new System.Collections.BitArray(new[] { true, false, false }));
			ScriptableObject.CreateInstance<TGDungeonsTable>();
			new GameObject("Location").AddComponent<TGMasterLocationInfo>();
			TGStagesTable stages = ScriptableObject.CreateInstance<TGStagesTable>();
			stages.m_Stages.Add(new TGStagesTable.Stage { Index = 7, NameSID = "Stage_Seven", Difficulty = TGEnums.DungeonDifficulty.Hard });
			stages.ResetDictionary();
			new GameObject("Stage").AddComponent<TGBattleStageManager>().stage = TGStagesTable.Instance.GetStage(7);
			Add(new GameObject("Reward"), "TGRewardInfo");
			// this clear earned the second star too
			new GameObject("StageInfos").AddComponent<TGStageInfos>().SetAchivement(7, new System.Collections.BitArray(new[] { true, true, false }));

			GameObject go = new GameObject("WndWin");
			go.SetActive(false);
			Component wnd = Add(go, "TGWndWin");
			Dictionary<string, GameObject> steps = new Dictionary<string, GameObject>();
			foreach (string name in new[] { "ClearStarStep", "ClearSpecialRewardStep", "ClearHeroStep", "ClearMaterialStep", "ClearGetNewMaterialStep",
				"ClearPlayerRankStep", "ClearPlayerRankRewardStep", "ClearFormationExpStep", "ClearAddFriendStep", "WinRoot" })
			{
				steps[name] = new GameObject(name);
				steps[name].transform.parent = go.transform;
				Set(wnd, name, steps[name]);
			}
			steps["WinRoot"].SetActive(false);
			foreach (string name in new[] { "ClearStarStep", "ClearMaterialStep" })
			{
				foreach (string label in new[] { "lbl_stagename", "lbl_stagerank", "lbl_getcrone" })
					new GameObject(label).AddComponent<UILabel>().transform.parent = steps[name].transform;
				new GameObject("deco (1)").AddComponent<UISprite>().transform.parent = steps[name].transform;
			}
			Transform starStep = steps["ClearStarStep"].transform;
			for (int i = 1; i <= 3; i++)
			{
				GameObject star = new GameObject("Star" + i);
				star.transform.parent = starStep;
				new GameObject("Ui_ClearStar").transform.parent = star.transform;
			}
			go.SetActive(true);

			object noRewards = System.Activator.CreateInstance(typeof(List<>).MakeGenericType(Game.GetType("TGRewardItem")));
			Call(Get(wnd.GetType(), "Instance"), "SetWinInfo", noRewards, 300, 0, 0, 0, 0, 0, 0, 60f);
			Assert.True(steps["WinRoot"].activeSelf);
			Assert.False(steps["ClearAddFriendStep"].activeSelf);
			((MonoBehaviour)wnd).StartCoroutine((System.Collections.IEnumerator)Call(wnd, "WinProcedure"));
			for (int i = 0; i < 20; i++) EngineHost.Frame(0.1f);

			Assert.True(starStep.gameObject.activeSelf);
			Assert.Equal("Stage_Seven", TGUtil.GetChild(starStep, "lbl_stagename").GetComponent<UILabel>().text);
			Assert.Equal("Hard", TGUtil.GetChild(starStep, "lbl_stagerank").GetComponent<UILabel>().text);
			Assert.Equal("+300", TGUtil.GetChild(starStep, "lbl_getcrone").GetComponent<UILabel>().text);
			Assert.True(TGUtil.GetChild(starStep, "Star1").activeSelf);
			// the new star pops in with its effect; the third stays dark
			Assert.True(TGUtil.GetChild(starStep, "Star2").activeSelf);
			Assert.True(TGUtil.GetChild(TGUtil.GetChild(starStep, "Star2").transform, "Ui_ClearStar").activeSelf);
			Assert.False(TGUtil.GetChild(starStep, "Star3").activeSelf);
			Assert.False(TGUtil.GetChild(TGUtil.GetChild(starStep, "Star1").transform, "Ui_ClearStar").activeSelf);

			// the step waits for the close button, then the gold moves on to the materials step
			Assert.False(steps["ClearMaterialStep"].activeSelf);
			Call(wnd, "OnCloseBtnClicked");
			EngineHost.Frame(0.1f);
			EngineHost.Frame(0.1f);
			Assert.False(starStep.gameObject.activeSelf);
			Assert.Equal("Stage_Seven", TGUtil.GetChild(steps["ClearMaterialStep"].transform, "lbl_stagename").GetComponent<UILabel>().text);
		}

		[Fact]
		public void StageStartAnswerSetsStaminaKeepsTheBattleInfoAndLoadsTheBattleScene()
		{
			EngineHost.Reset();
			TGMasterInfos master = new GameObject("Master").AddComponent<TGMasterInfos>();
			TGStageInfos infos = new GameObject("StageInfos").AddComponent<TGStageInfos>();
			new GameObject("Users").AddComponent<TGUserManager>();
			new GameObject("Scenes").AddComponent<TGSceneManager>();
			TGWWWPacketHandler handler = new GameObject("Handler").AddComponent<TGWWWPacketHandler>();
			EngineHost.RegisterScene("TGBattle", () => new GameObject("BattleScene"));

			// battle ready sent the start request; a refusal only frees the button again
			handler.ReqStageStart = true;
			handler.OnResponseStageStart(true, LitJson.JsonMapper.ToObject("{\"ret\":false}"));
			Assert.False(handler.ReqStageStart);
			Assert.False(infos.HasBattleInfo());

			handler.ReqStageStart = true;
			handler.OnResponseStageStart(true, LitJson.JsonMapper.ToObject("{\"ret\":true,\"apoint\":42,\"bpoint\":3," +
				"\"apoint_update_time\":\"2026-12-13 10:00:00\",\"bpoint_update_time\":\"2026-12-13 10:05:00\"," +
				"\"battle_info\":\"{\\\"helper\\\":77,\\\"droplist\\\":\\\"\\\",\\\"droplist_target\\\":\\\"\\\"," +
				"\\\"itemlist\\\":\\\"\\\",\\\"itemlist_target\\\":\\\"\\\",\\\"goldlist\\\":\\\"120\\\",\\\"goldlist_target\\\":\\\"-1\\\"," +
				"\\\"godstonelist\\\":\\\"\\\",\\\"godstonelist_target\\\":\\\"\\\"}\"}"));
			Assert.False(handler.ReqStageStart);
			Assert.Equal(42, master.APoint);
			Assert.Equal(3, master.BPoint);
			Assert.Equal(new System.DateTime(2026, 12, 13, 10, 5, 0), master.BPointUpdateTime);
			Assert.True(infos.HasBattleInfo());
			Assert.Equal(77L, infos.HelperID);
			Assert.Equal(120, infos.GetStageGold());

			// with no battle running yet, the answer moves to the battle scene
			EngineHost.Frame(0.1f);
			EngineHost.Frame(0.1f);
			Assert.Equal(TGSceneManager.TGScene.TG_BATTLE, TGSceneManager.Instance.GetCurrentScene());
			Assert.NotNull(GameObject.Find("BattleScene"));
		}

		[Fact]
		public void MakeTeamPlacesSwapsAndAutoFillsHeroesByTheirFormationCell()
		{
			EngineHost.Reset();
			string folder = FormationTables();
			try
			{
				BattleTables();
				OwnHeroes();
				Add(new GameObject("Settings"), "TGSettings");
				TGMasterInfos master = new GameObject("Master").AddComponent<TGMasterInfos>();
				TGMasterInfos.PartyInfo party = master.GetCurrentPartyInfo();
				party.Leader = -1;
				Assert.False(TGUtil.PartyCheckOnPopup(false, -1, false));

				// the window's own edits; its scene widgets are not needed for them
				GameObject go = new GameObject("MakeTeam");
				go.SetActive(false);
				TGWndMakeTeam team = go.AddComponent<TGWndMakeTeam>();
				team.CurrentMode = TGWndMakeTeam.MakeTemMode.Normal;
				// the first hero into an empty party leads it
				team.SelectedSlot = 2;
				team.SetHero(103);
				Assert.Equal(2, party.Leader);
				team.SelectedSlot = 0;
				team.SetHero(101);
				// picking a hero already in the party swaps the two slots
				team.SetHero(103);
				Assert.Equal(new long[] { 103, 0, 101, 0, 0, 0 }, party.PartyMembers);
				Assert.True(TGUtil.PartyCheckOnPopup(false, -1, false));
				party.PartyMembers[2] = 0;
				Assert.False(TGUtil.PartyCheckOnPopup(false, -1, false));

				// auto: the rarest hero of each cell's job, cell by cell, then anyone left
				team.OnAutoMakeTeam();
				Assert.Equal(new long[] { 106, 102, 103, 104, 105, 0 }, party.PartyMembers);
				Assert.True(party.IsActiveFormationEffect);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void SupportListPutsEventAndRestedHelpersFirstAndOnlyTheyCanBePicked()
		{
			EngineHost.Reset();
			string folder = FormationTables();
			try
			{
				BattleTables();
				OwnHeroes();
				TGEconomyconstsTable.Instance.MainConsts.HelperSummon.Cooltime = 60;
				Add(new GameObject("Settings"), "TGSettings");
				new GameObject("Master").AddComponent<TGMasterInfos>();
				TGUserManager users = new GameObject("Users").AddComponent<TGUserManager>();
				TGUserData Friend(long uid, int hero)
				{
					return new TGUserData { UserUID = uid, DefaultCharacter = hero };
				}
				// a friend sent out a moment ago rests for 60 minutes
				TGUserData rested = Friend(1, 10), tired = Friend(2, 11), stranger = Friend(3, 12), eventFriend = Friend(4, 13);
				tired.UseBattle = true;
				tired.UseBattleTime = TGUtil.CurTime();
				eventFriend.EventCharacter = true;
				users.Friends.Add(tired.UserUID, tired);
				users.Friends.Add(rested.UserUID, rested);
				users.RecommendedFriends.Add(stranger.UserUID, stranger);
				// a recommended player who is already a friend is listed once
				users.RecommendedFriends.Add(rested.UserUID, rested);
				users.EventFriends.Add(eventFriend);
				Assert.True(rested.UsableBattle);
				Assert.False(tired.UsableBattle);

				GameObject go = new GameObject("SupportSelect");
				go.SetActive(false);
				TGWndBattleSupportSelect wnd = go.AddComponent<TGWndBattleSupportSelect>();
				Set(wnd, "lblSortInfo", new GameObject("Sort").AddComponent<UILabel>());
				wnd.CurMode = TGWndBattleSupportSelect.FriendInfoMode.BattleSelect;
				wnd.Initialize();

				// row 0 is "no helper"; the event character and rested helpers come before tired ones
				Assert.Null(wnd.SlotList[0]);
				Assert.Equal(5, wnd.SlotList.Count);
				Assert.Same(eventFriend, wnd.SlotList[1]);
				Assert.Same(tired, wnd.SlotList[4]);
				Assert.Contains(stranger, wnd.SlotList);

				TGWndBattleSupportSelect.SupporterPrefabClass Row(TGUserData friend)
				{
					GameObject row = new GameObject("Row");
					row.SetActive(false);
					TGWndBattleSupportSelect.SupporterPrefabClass slot = row.AddComponent<TGWndBattleSupportSelect.SupporterPrefabClass>();
					slot.FriendData = friend;
					return slot;
				}
				Assert.False(wnd.CanToggleThis(Row(tired)));
				Assert.Null(wnd.GetSelectedFriend());
				Assert.True(wnd.CanToggleThis(Row(rested)));
				Assert.True(wnd.CanToggleThis(Row(eventFriend)));
				// one helper at a time: the later pick replaces the earlier one
				Assert.Same(eventFriend, wnd.GetSelectedFriend());
				// the plain friend list picks no one
				wnd.CurMode = TGWndBattleSupportSelect.FriendInfoMode.Normal;
				Assert.False(wnd.CanToggleThis(Row(rested)));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void FormationBoughtInTheSelectWindowJoinsTheOwnedFormations()
		{
			EngineHost.Reset();
			string folder = FormationTables();
			try
			{
				TGMasterInfos master = new GameObject("Master").AddComponent<TGMasterInfos>();
				TGFormation owned = new GameObject("Formation").AddComponent<TGFormation>();
				owned.SetFormation("[{\"formation_id\":11,\"formation_index\":1,\"exp\":0}]");
				GameObject go = new GameObject("FormationSelect");
				go.SetActive(false);
				TGWndFormationSelect wnd = go.AddComponent<TGWndFormationSelect>();

				// the server's answer to buying the free formation 2
				Call(wnd, "OnResBuyZeroFormation", true, LitJson.JsonMapper.ToObject("{\"ret\":true," +
					"\"formation\":\"{\\\"formation_id\\\":12,\\\"formation_index\\\":2}\"," +
					"\"userinfo\":\"{\\\"gold\\\":500,\\\"godstone\\\":40}\"}"));
				Assert.True(TGFormation.Instance.HasFormation(2));
				Assert.Same(TGFormation.Instance.GetFormation(2), TGFormation.Instance.GetFormationByID(12));
				Assert.Equal(1, TGFormation.Instance.GetFormation(2).Level);
				Assert.Equal("F_Line", TGFormation.Instance.GetFormation(2).FormationTable.NameSID);
				Assert.Equal(40, master.MasterGodStone);
				Assert.Equal(500, master.MasterGold);

				// a refusal adds nothing, but the goods the server reports still apply
				Call(wnd, "OnResBuyZeroFormation", true, LitJson.JsonMapper.ToObject("{\"ret\":false," +
					"\"formation\":\"{\\\"formation_id\\\":13,\\\"formation_index\\\":3}\"," +
					"\"userinfo\":\"{\\\"godstone\\\":35}\"}"));
				Assert.False(TGFormation.Instance.HasFormation(3));
				Assert.Equal(35, master.MasterGodStone);
				Assert.Equal(2, TGFormation.Instance.GetCount());
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void UltimateSpendsTheSharedGaugeAndWaitsUntilThereIsEnough()
		{
			EngineHost.Reset();
			BattleTables();
			TGBattleconstsTable.Instance.MainConsts.UltimateSkill.GaugeMax = 10;
			Component battle = Battle();
			SkillBattle(battle, out TGBattleCharacter hero, out TGBattleCharacter enemy);
			new GameObject("Master").AddComponent<TGMasterInfos>();
			new GameObject("Heroes").AddComponent<TGHeroes>();
			new GameObject("HolyTown").AddComponent<TGHolyTownManager>();
			new GameObject("WndOpenHelper").AddComponent<TGWndOpenHelper>();
			GameObject panel = new GameObject("SkillButtons");
			panel.SetActive(false);
			Set(Add(panel, "TGSkillButtonPanel"), "PanelRoot", new GameObject("PanelRoot"));
			panel.SetActive(true);
			GameObject gaugeObject = new GameObject("UltiGauge");
			gaugeObject.SetActive(false);
			TGUltiGauge gauge = gaugeObject.AddComponent<TGUltiGauge>();
			gauge.UltiRoot = new GameObject("UltiRoot");
			gauge.m_Gages = new UITexture[0];
			gaugeObject.SetActive(true);
			// the ultimate as TGBattleCharacter.CreateSkills sets it up
			hero.UltiSkill = TGSkillFactory.Instance.CreateSkill(200, "ulti", hero);
			hero.UltiSkill.IsUltiSkill = true;
			hero.UltiSkill.RemainTurn = hero.UltiSkill.SkillTable.StartDelay;

			// two points are not enough for a three-point ultimate
			battle.GetType().GetProperty("UltiGauge").SetValue(battle, 2);
			hero.UseUlti();
			Assert.Equal(2, Get(battle, "UltiGauge"));
			Assert.Empty((List<TGSkillBase>)Get(battle, "ReservedUltiSkill"));

			// with five it is queued once, and the gauge shows what is left
			battle.GetType().GetProperty("UltiGauge").SetValue(battle, 5);
			hero.UseUlti();
			hero.UseUlti();
			Assert.Equal(2, Get(battle, "UltiGauge"));
			Assert.Equal(2, gauge.CurGage);
			Assert.Equal(new[] { hero.UltiSkill }, ((List<TGSkillBase>)Get(battle, "ReservedUltiSkill")).ToArray());

			// the gauge takes no more than its maximum
			battle.GetType().GetProperty("UltiGauge").SetValue(battle, 11);
			Assert.Equal(2, Get(battle, "UltiGauge"));
		}
	}
}
