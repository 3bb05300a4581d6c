/*
 * These tests drive game systems inside one shared engine world. Most tests begin with
 * EngineHost.Reset, build their GameObjects and components by hand, and advance time with
 * EngineHost.Frame, with server time set through the ServerClock helper. Components are often
 * added while their GameObject is inactive, so their fields are set before activation starts them.
 * Tests that write files use a unique temp folder and delete it in a finally block. FindsRow and
 * Holds search a loaded table for the marker value 4242 that every test file carries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Data tables, local push notifications, error logs, quality settings, time of day, fishing.
	public class SystemTests
	{
		// Every TG*Table reads its file from Resources/Table through TGLoader (PopulateDataTable), the
		// scene's TGTableValidator indexes it on Awake (ResetDictionary), and the row is then found by its key.
		[Fact]
		public void EveryTableLoadsItsXmlAndFindsTheRow()
		{
			// Starts from an empty world, since every test shares the one process-wide engine.
			EngineHost.Reset();
			// Each row gives a table type, its file name under Table, and the XML placed inside a
			// Root element. Every fragment carries 4242, as an Index attribute or, for the last
			// three Consts tables, as element text or a Count attribute; FindsRow later looks for
			// exactly that value.
			object[,] tables =
			{
				{ typeof(TGAchievementsTable), "achievements", "<Achievement Index=\"4242\"/>" },
				{ typeof(TGAddeffectsTable), "addeffects", "<AddEff Index=\"4242\"/>" },
				{ typeof(TGAdvbgsTable), "advbgs", "<BG Index=\"4242\"/>" },
				{ typeof(TGAdvcharsTable), "advchars", "<ADVCharacter Index=\"4242\"/>" },
				{ typeof(TGBalconstsTable), "balconsts", "<Const Index=\"4242\"/>" },
				{ typeof(TGBattleiconsTable), "battleicons", "<BattleIcon Index=\"4242\"/>" },
				{ typeof(TGBgmsTable), "bgms", "<BGM Index=\"4242\"/>" },
				{ typeof(TGBoostitemsTable), "boostitems", "<BoostItem Index=\"4242\"/>" },
				{ typeof(TGBossadjsTable), "bossadjs", "<BossAdj Index=\"4242\"/>" },
				{ typeof(TGCharbonusTable), "charbonus", "<CharBonus Index=\"4242\"/>" },
				{ typeof(TGCharenchantTable), "charenchant", "<CharEnchant Index=\"4242\"/>" },
				{ typeof(TGCharexpsTable), "charexps", "<ExpTable Index=\"4242\"/>" },
				{ typeof(TGCharprefabsTable), "charprefabs", "<CharPrefab Index=\"4242\"/>" },
				{ typeof(TGCharracesTable), "charraces", "<CharRace Index=\"4242\"/>" },
				{ typeof(TGCharsTable), "chars", "<Character Index=\"4242\"/>" },
				{ typeof(TGCombobonusTable), "combobonus", "<ComboBonus Index=\"4242\"/>" },
				{ typeof(TGConteffectsTable), "conteffects", "<ContEff Index=\"4242\"/>" },
				{ typeof(TGDefcorrectionTable), "defcorrection", "<Defcorrection Index=\"4242\"/>" },
				{ typeof(TGDroppeditemsTable), "droppeditems", "<DroppedItem Index=\"4242\"/>" },
				{ typeof(TGDungeonsTable), "dungeons", "<Dungeon Index=\"4242\"/>" },
				{ typeof(TGDungeonscheduleTable), "dungeonschedule", "<Schedule Index=\"4242\"/>" },
				{ typeof(TGEffectsTable), "effects", "<Effect Index=\"4242\"/>" },
				{ typeof(TGFieldeventsTable), "fieldevents", "<FieldEvent Index=\"4242\"/>" },
				{ typeof(TGFieldobjsTable), "fieldobjs", "<FieldObj Index=\"4242\"/>" },
				{ typeof(TGFieldsTable), "fields", "<Field Index=\"4242\"/>" },
				{ typeof(TGFormationexpsTable), "formationexps", "<FormationExpTable Index=\"4242\"/>" },
				{ typeof(TGFormationsTable), "formations", "<Formation Index=\"4242\"/>" },
				{ typeof(TGGachanoticeTable), "gachanotice", "<gachanotice Index=\"4242\"/>" },
				{ typeof(TGHerodialogsTable), "herodialogs", "<Dialog Index=\"4242\"/>" },
				{ typeof(TGHolyTownStatsTable), "holytownstats", "<HolyTownStat Index=\"4242\"/>" },
				{ typeof(TGHolytownbuildingsTable), "holytownbuildings", "<HolyTownBuilding Index=\"4242\"/>" },
				{ typeof(TGItemexpsTable), "itemexps", "<ItemExpTable Index=\"4242\"/>" },
				{ typeof(TGItemgachaTable), "itemgacha", "<ItemGacha Index=\"4242\"/>" },
				{ typeof(TGItemsTable), "items", "<Item Index=\"4242\"/>" },
				{ typeof(TGJobsTable), "jobs", "<Job Index=\"4242\"/>" },
				{ typeof(TGLeaderskillsTable), "leaderskills", "<LeaderSkill Index=\"4242\"/>" },
				{ typeof(TGLootsTable), "loots", "<Loot Index=\"4242\"/>" },
				{ typeof(TGLootsetsTable), "lootsets", "<Lootset Index=\"4242\"/>" },
				{ typeof(TGMandoleshopTable), "mandoleshop", "<ShopGroup Index=\"4242\"/>" },
				{ typeof(TGMassivedungeonfieldsTable), "massivedungeonfields", "<MassiveDungeonField Index=\"4242\"/>" },
				{ typeof(TGMasterTable), "master", "<Master Index=\"4242\"/>" },
				{ typeof(TGNpcsTable), "npcs", "<NPC Index=\"4242\"/>" },
				{ typeof(TGPassiveskillsTable), "passiveskills", "<Passive Index=\"4242\"/>" },
				{ typeof(TGQuestbuildingsTable), "questbuildings", "<QuestBuilding Index=\"4242\"/>" },
				{ typeof(TGQuestrewardsTable), "questrewards", "<QuestReward Index=\"4242\"/>" },
				{ typeof(TGRacesTable), "races", "<Race Index=\"4242\"/>" },
				{ typeof(TGRaidbotherolistTable), "raidbotherolist", "<Stage Index=\"4242\"/>" },
				{ typeof(TGRaritiesTable), "rarities", "<Rarity Index=\"4242\"/>" },
				{ typeof(TGScenarioTable), "scenario", "<ADVFile Index=\"4242\"/>" },
				{ typeof(TGScoutsTable), "scouts", "<Scout Index=\"4242\"/>" },
				{ typeof(TGShopTable), "shop", "<ShopGroup Index=\"4242\"/>" },
				{ typeof(TGShopsTable), "shops", "<Item Index=\"4242\"/>" },
				{ typeof(TGSkillsTable), "skills", "<Skill Index=\"4242\"/>" },
				{ typeof(TGSoundsTable), "sounds", "<Sound Index=\"4242\"/>" },
				{ typeof(TGStagebgsTable), "stagebgs", "<StageBg Index=\"4242\"/>" },
				{ typeof(TGStagesTable), "stages", "<Stage Index=\"4242\"/>" },
				{ typeof(TGStagesetTable), "stageset", "<StageSet Index=\"4242\"/>" },
				{ typeof(TGStepsetsTable), "stepsets", "<StepSets Index=\"4242\"/>" },
				{ typeof(TGTownbuildingsTable), "townbuildings", "<TownBuilding Index=\"4242\"/>" },
				{ typeof(TGTownobjsTable), "townobjs", "<TownObj Index=\"4242\"/>" },
				{ typeof(TGTownsTable), "towns", "<Town Index=\"4242\"/>" },
				{ typeof(TGTranscendexpsTable), "transcendexps", "<ExpTable Index=\"4242\"/>" },
				{ typeof(TGTranscendstatsTable), "transcendstats", "<TranscendStat Index=\"4242\"/>" },
				{ typeof(TGLoading_tipTable), "loading_tip", "<Loadingtip Index=\"4242\"/>" },
				{ typeof(TGStatmatrixTable), "statmatrix", "<CharLevel Index=\"4242\"/>" },
				{ typeof(TGVoiceconditionTable), "voicecondition", "<VoiceCondition Index=\"4242\"/>" },
				{ typeof(TGBattleconstsTable), "battleconsts", "<Consts><ACT><Min>4242</Min></ACT></Consts>" },
				{ typeof(TGEconomyconstsTable), "economyconsts", "<Consts><APCharge><SuperGodStone>4242</SuperGodStone></APCharge></Consts>" },
				{ typeof(TGHolytownconstTable), "holytownconst", "<Consts><AddGoods><AddGood Count=\"4242\"/></AddGoods></Consts>" },
			};
			// A fresh folder per run keeps files from other runs out, and pointing ResourcesFolder
			// at it makes Table/name.xml the file the tables load.
			string folder = Path.Combine(Path.GetTempPath(), "systemtests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "Table"));
			EngineHost.ResourcesFolder = folder;
			try
			{
				// the scene's table assets, and the tables that read their file when first built (Instance)
				List<TGTableBase> assets = new List<TGTableBase>();
				List<object> loaded = new List<object>();
				for (int i = 0; i < tables.GetLength(0); i++)
				{
					// The file must exist before its table is built, because both kinds of table
					// read it at creation time below.
					File.WriteAllText(Path.Combine(folder, "Table", (string)tables[i, 1] + ".xml"), "<Root>" + (string)tables[i, 2] + "</Root>");
					Type type = (Type)tables[i, 0];
					// TGTableBase types are ScriptableObjects, so they come from CreateInstance
					// rather than a constructor and load through PopulateDataTable. The other
					// types read their file when Activator constructs them, and they are not given
					// to the validator.
					if (typeof(TGTableBase).IsAssignableFrom(type))
					{
						TGTableBase table = (TGTableBase)ScriptableObject.CreateInstance(type);
						table.PopulateDataTable();
						assets.Add(table);
						loaded.Add(table);
					}
					else
					{
						loaded.Add(Activator.CreateInstance(type));
					}
				}
				// Tables must be assigned before activation, because activating the object runs
				// the validator's Awake, which indexes the list it finds at that moment.
				GameObject go = new GameObject("Tables");
				go.SetActive(false);
				go.AddComponent<TGTableValidator>().Tables = assets;
				go.SetActive(true);

				// Every table without its row is collected, so one failure reports all missing
				// tables at once instead of stopping at the first.
				List<string> missing = new List<string>();
				foreach (object table in loaded)
				{
					if (!FindsRow(table))
					{
						missing.Add(table.GetType().Name);
					}
				}
				Assert.Empty(missing);
			}
			finally
			{
				// The recursive delete also removes the Table subfolder and every written XML
				// file.
				Directory.Delete(folder, true);
			}
		}

		// The AP/BP reminder: the time the stamina is full again goes to the device's notification list.
		[Fact]
		public void ApReminderIsScheduledForWhenStaminaIsFullAndPastTimesAreRefused()
		{
			EngineHost.Reset();
			// Empties the notification list, so Assert.Single below sees only what this test
			// schedules.
			LocalNotification.CancelAllNotifications();
			TGEconomyconstsTable economy = ScriptableObject.CreateInstance<TGEconomyconstsTable>();
			economy.MainConsts = new TGEconomyconstsTable.Consts();
			// Stamina.Min = 5 is the minutes-per-point interval behind the 3000-second expectation
			// below.
			economy.MainConsts.Stamina.Min = 5;
			// Fixes the server time and starts a new frame, so CurTime in the lines below returns
			// it.
			ServerClock(DateTime.Now);
			TGMasterInfos master = new GameObject("MasterInfos").AddComponent<TGMasterInfos>();
			master.MaxAPoint = 100;
			master.APoint = 90;
			// The last update is now, so a full interval remains before the next point.
			master.APointUpdateTime = TGUtil.CurTime();
			master.MaxBPoint = 10;
			// BP at its maximum means no BP reminder, which is why exactly one notification is
			// expected.
			master.BPoint = 10;

			TGUtil.RegisterPushAPBPRemainTime();

			// 9 more points after the next one at 5 minutes each, plus the 5 minutes to the next: 3000 s; BP is full
			LocalNotification.Scheduled ap = Assert.Single(LocalNotification.Notifications);
			Assert.Equal((int)LocalPushManager.LocalPushID.RegisterPushAPRemainTime, ap.Id);
			// The two-second range tolerates time that passes between reading CurTime and
			// scheduling.
			Assert.InRange(ap.DelaySeconds, 2998, 3000);
			Assert.Equal(0, ap.RepeatSeconds);

			// a time already past schedules nothing, even for a repeating reminder; a weekly one repeats every 7 days
			LocalPushManager.NotificationMessage(5, "t", "m", TGUtil.CurTime().AddSeconds(-1), false, true);
			Assert.DoesNotContain(LocalNotification.Notifications, n => n.Id == 5);
			// The expected repeat of 604800 seconds is 7 × 24 × 3600, one week.
			LocalPushManager.NotificationMessage(6, "t", "m", TGUtil.CurTime().AddHours(1), false, true);
			Assert.Equal(604800, LocalNotification.Notifications.Find(n => n.Id == 6).RepeatSeconds);
			// Cleaning through LocalPushManager must leave the device list empty, including the
			// repeating entry with id 6.
			LocalPushManager.CleanAllLocalNotifications();
			Assert.Empty(LocalNotification.Notifications);
		}

		// Quality: the first run picks the best tier and saves it; a saved tier is applied on the next start.
		[Fact]
		public void QualitySelectorAppliesTheSavedTier()
		{
			EngineHost.Reset();
			string folder = Path.Combine(Path.GetTempPath(), "systemtests-" + Guid.NewGuid().ToString("N"));
			// The data folder is empty, so the first selector finds no saved tier and picks
			// Fantastic at 60 frames per second.
			Directory.CreateDirectory(folder);
			EngineHost.DataFolder = folder;
			try
			{
				TGQualitySelector first = new GameObject("Quality").AddComponent<TGQualitySelector>();
				Assert.Equal(TGQualitySelector.QualityType.Fantastic, first.Quality);
				Assert.Equal(60, Application.targetFrameRate);
				// Setting Quality is what gets saved. The Reset below drops the first selector but
				// keeps the folder, as a restart would.
				first.Quality = TGQualitySelector.QualityType.Fastest;

				EngineHost.Reset();
				TGQualitySelector next = new GameObject("Quality").AddComponent<TGQualitySelector>();
				// After the reset, Instance refers to the newly added selector and not the first
				// one.
				Assert.Same(next, TGQualitySelector.Instance);
				Assert.Equal(TGQualitySelector.QualityType.Fastest, next.Quality);
				// The Fastest tier gives 15 frames per second, where Fantastic gave 60.
				Assert.Equal(15, Application.targetFrameRate);
				next.SetMaxTexLOD(1);
				next.SetMaxTexLOD(1);
				Assert.Equal(3, QualitySettings.maximumLODLevel);
			}
			finally
			{
				// The data folder goes back to '.', so later tests do not save into the deleted
				// temp folder.
				EngineHost.Reset();
				EngineHost.DataFolder = ".";
				Directory.Delete(folder, true);
			}
		}

		// A chat or raid socket that cannot connect writes the failure to socket_error.log.
		[Fact]
		public void FailedSocketConnectIsWrittenToTheErrorLog()
		{
			string folder = Path.Combine(Path.GetTempPath(), "systemtests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string saved = Directory.GetCurrentDirectory();
			// The log is written relative to the working directory. That directory is
			// process-wide, so the original is saved and restored in finally.
			Directory.SetCurrentDirectory(folder);
			try
			{
				// Port 0 lets the OS choose a free port. Stopping the listener at once leaves a
				// port that nothing listens on, so the connect below fails.
				System.Net.Sockets.TcpListener closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
				closed.Start();
				int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
				closed.Stop();

				Assert.False(new RalnoNor.TCPClientSocket().Connect("127.0.0.1", port));
				// An unparsable host gives the second failure, which also goes to the same log.
				Assert.False(new RalnoNor.TCPClientSocket().Connect("not an address", port));

				string[] lines = File.ReadAllLines(Path.Combine(folder, "socket_error.log"));
				Assert.Equal(2, lines.Length);
				// Only the refused connect is required to report an ErrorCode. The second line is
				// checked just for its bracketed time and prefix.
				Assert.Matches(@"^\[\d+:\d+:\d+\] TCPClientSocket\.Connect\(\) exception : .*se\.ErrorCode = ", lines[0]);
				Assert.StartsWith("[", lines[1]);
				Assert.Contains("TCPClientSocket.Connect() exception : ", lines[1]);
			}
			finally
			{
				Directory.SetCurrentDirectory(saved);
				Directory.Delete(folder, true);
			}
		}

		// Time of day from the server clock (minutes / gap, in turns of day, evening, night) is shown by
		// the scene's reactors and listeners; a forced time wins until it is cleared.
		[Fact]
		public void TimeOfDayFollowsTheServerClockAndSwitchesTheScene()
		{
			EngineHost.Reset();
			GameObject manager = new GameObject("EventManager");
			// The manager stays inactive until its UI camera is assigned, so it starts with the
			// camera already set.
			manager.SetActive(false);
			manager.AddComponent<TGEventManager>().MainUICamera = new GameObject("UICamera").AddComponent<UICamera>();
			manager.SetActive(true);
			TGEnvSystem env = new GameObject("EnvSystem").AddComponent<TGEnvSystem>();
			GameObject scene = new GameObject("Town");
			// The reactor and listener get their roots and material entries while Town is
			// inactive, so they are filled in before the scene starts them.
			scene.SetActive(false);
			TGEnvSystemReactor reactor = scene.AddComponent<TGEnvSystemReactor>();
			reactor.DayRoot = new GameObject("Day");
			reactor.EveningRoot = new GameObject("Evening");
			reactor.NightRoot = new GameObject("Night");
			Material water = new Material((Shader)null);
			// The material starts white, so restoring it when the scene is destroyed can be
			// checked at the end.
			water.SetColor("_Color", Color.white);
			water.SetColor(Shader.PropertyToID("_Color"), Color.white);
			TGEnvSystemListener listener = scene.AddComponent<TGEnvSystemListener>();
			// In this entry night maps to black and day to red, which are the colours the asserts
			// below expect.
			listener.TODInfos.Add(new TGEnvSystemListener.MatTODInfo { Material = water, MatColorProp = "_Color", NightColor = Color.black, DayColor = Color.red });
			scene.SetActive(true);

			// 10:12 is minute 612: 612 / 5 = 122, and 122 % 3 is night
			ServerClock(new DateTime(2026, 12, 16, 10, 12, 0));
			// ResetTimeOfDay recomputes the turn from the clock and returns it. PopulateTOD then
			// applies it to the reactor roots and the listener's material.
			Assert.Equal(TGEnvSystem.TimeOfDay.NIGHT, env.ResetTimeOfDay());
			env.PopulateTOD();
			Assert.True(reactor.NightRoot.activeSelf);
			Assert.False(reactor.DayRoot.activeSelf);
			Assert.Equal(Color.black, water.GetColor(Shader.PropertyToID("_Color")));

			// SetTOD forces day regardless of the clock, but nothing in the scene changes until
			// PopulateTOD is called again.
			env.SetTOD(TGEnvSystem.TimeOfDay.DAY);
			env.PopulateTOD();
			Assert.True(reactor.DayRoot.activeSelf);
			Assert.False(reactor.NightRoot.activeSelf);
			Assert.Equal(Color.red, water.GetColor(Shader.PropertyToID("_Color")));
			// ClearTOD drops the forced value, so GetTimeOfDay reports the clock's night again.
			env.ClearTOD();
			Assert.Equal(TGEnvSystem.TimeOfDay.NIGHT, env.GetTimeOfDay());

			// leaving the scene puts the shared material's colour back
			UnityEngine.Object.DestroyImmediate(scene);
			Assert.Equal(Color.white, water.GetColor(Shader.PropertyToID("_Color")));
			// The clock goes back to the present, so later tests do not inherit the fixed time.
			ServerClock(DateTime.UtcNow);
		}

		// The fishing sea: tiles of one FFT wave mesh around the ocean, the waves move each frame, and
		// a beach fades them out toward the far edge.
		[Fact]
		public void FishingOceanBuildsItsTilesAndMovesTheWaves()
		{
			EngineHost.Reset();
			GameObject go = new GameObject("Ocean");
			go.SetActive(false);
			TGFishingOcean ocean = go.AddComponent<TGFishingOcean>();
			ocean.OceanMat = new Material((Shader)null);
			// HeightCount 16 gives 17 vertices per side of a tile, so 17 × 17 = 289, as
			// vertexCount confirms.
			ocean.HeightCount = 16;
			ocean.Length = 16;
			ocean.m_waveAmp = 0.01f;
			// A nonzero wind is set so that the waves change between frames.
			ocean.WindSpeed = new Vector2(10f, 5f);
			// Activation builds the four child tiles that share the wave mesh.
			go.SetActive(true);

			Assert.Equal(4, go.transform.childCount);
			Mesh mesh = go.transform.Find("Ocean grid 3").GetComponent<MeshFilter>().mesh;
			Assert.Equal(17 * 17, mesh.vertexCount);
			// Tile 3 sits at (8, 0, 8), half of the Length of 16 along x and along z.
			Assert.Equal(new Vector3(8f, 0f, 8f), go.transform.Find("Ocean grid 3").localPosition);
			// Heights stay flat until a frame has run the wave update.
			Assert.All(mesh.vertices, v => Assert.Equal(0f, v.y));

			// The first 0.1 s frame must give some nonzero heights, and a second frame must give
			// different ones, showing the waves move with time.
			EngineHost.Frame(0.1f);
			float[] first = Array.ConvertAll(mesh.vertices, v => v.y);
			EngineHost.Frame(0.1f);
			float[] second = Array.ConvertAll(mesh.vertices, v => v.y);
			Assert.Contains(first, h => h != 0f);
			Assert.NotEqual(first, second);
			// rows from 0.8 of the way out are flat on a beach
			for (int x = 0; x < 16; x++)
			{
				// Row 14 starts at index 14 × 17 = 238. Since 14 / 16 = 0.875 is past 0.8, the
				// first 16 vertices of that row must be zero.
				Assert.Equal(0f, second[14 * 17 + x]);
			}
		}

		// TGUtil.CurTime keeps one value a frame, so the server clock is set and a new frame begun.
		static void ServerClock(DateTime time)
		{
			TGUtil.InitServerTime(time);
			EngineHost.Frame(0.01f);
			TGUtil.CurTime();
			EngineHost.Frame(0.01f);
		}

		// A table with a dictionary must hold the key 4242 there; one without must hold the value in its data.
		static bool FindsRow(object table)
		{
			List<IDictionary> dicts = new List<IDictionary>();
			// DeclaredOnly limits the search to fields the table type declares itself, not ones
			// inherited from a base class.
			foreach (FieldInfo f in table.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.GetValue(table) is IDictionary d)
				{
					dicts.Add(d);
				}
			}
			if (dicts.Count > 0)
			{
				// Keys may be int or string, so both are tried; the string lookup runs only on a
				// non-empty dictionary. A table keyed by the text "4242" passes through the second
				// test.
				return dicts.Exists(d => d.Contains(4242) || (d.Count > 0 && d.Contains("4242")));
			}
			// A table with no dictionary is searched through its fields, up to six levels deep.
			return Holds(table, 6);
		}

		static bool Holds(object o, int depth)
		{
			// Each level of nesting costs one unit of depth, so deep or cyclic object graphs end
			// the search instead of recursing without end.
			if (o == null || depth < 0)
			{
				return false;
			}
			if (o is int n)
			{
				return n == 4242;
			}
			// Strings are excluded because they enumerate as characters, which can never equal the
			// int 4242.
			if (o is IEnumerable list && !(o is string))
			{
				foreach (object e in list)
				{
					if (Holds(e, depth - 1))
					{
						return true;
					}
				}
				return false;
			}
			// Only types from the game's own assembly are walked field by field. Framework objects
			// and enums end the search as not holding the value.
			if (o.GetType().Assembly != typeof(TGTableBase).Assembly || o.GetType().IsEnum)
			{
				return false;
			}
			foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (Holds(f.GetValue(o), depth - 1))
				{
					return true;
				}
			}
			return false;
		}
	}
}
