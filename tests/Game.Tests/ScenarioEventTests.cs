using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Scenario (ADV) player, events, cinematics and movies, tutorial.
	public class ScenarioEventTests
	{
		static string NewResources()
		{
			EngineHost.Reset();
			string folder = Path.Combine(Path.GetTempPath(), "scenariotests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			EngineHost.ResourcesFolder = folder;
			return folder;
		}

		// TGUtil.CurTime keeps one value a frame, so the server clock is set and a new frame begun.
		static void ServerClock(DateTime time)
		{
			TGUtil.InitServerTime(time);
			EngineHost.Frame(0.01f);
			TGUtil.CurTime();
			EngineHost.Frame(0.01f);
		}

		static void Write(string folder, string path, string text)
		{
			string file = Path.Combine(folder, path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
		}

		// The story screen finds a scene's ADV script through the scenario table; the ADV system reads
		// the script (one step a line, Command picks the step class) into its steps.
		[Fact]
		public void ScenarioRowNamesTheAdvScriptAndTheSystemBuildsItsSteps()
		{
			string folder = NewResources();
			try
			{
				Write(folder, "Table/scenario.xml", "<Scenario><ADVFile Index=\"3\" Chapter=\"1\" ADV=\"chapter01_intro\" NameSID=\"ADV_Intro\"/></Scenario>");
				Write(folder, "ADV/Scripts/chapter01_intro.txt",
					"Command,Delay,Duration,1.5,Wait,true,Line,1\n" +
					"Command,NoSuchStep,Line,2\n" +
					"Line,3\n" +
					"Command,Goto,Target,7,Line,4\n" +
					"Command,ChangeCharColor,Target,2,Color,\"255,0,0,255\",Line,5\n");
				TGScenarioTable table = ScriptableObject.CreateInstance<TGScenarioTable>();
				table.PopulateDataTable();
				table.ResetDictionary();

				GameObject go = new GameObject("ADVSystem");
				go.SetActive(false);
				TGADVSystem adv = go.AddComponent<TGADVSystem>();
				adv.SkDataTables = new List<GameObject>();
				go.SetActive(true);
				Assert.Same(adv, TGADVSystem.Instance);

				adv.LoadADV(TGScenarioTable.Instance.GetADVFile(3).ADV);

				// unknown commands and lines without a command are dropped
				Assert.Equal(3, adv.ADVElements.Count);
				TGADVDelayElement delay = Assert.IsType<TGADVDelayElement>(adv.ADVElements[0]);
				Assert.Equal(1.5f, delay.Duration);
				Assert.True(delay.Wait);
				Assert.Equal(1, delay.Line);
				Assert.Same(adv, delay.ParentSystem);
				Assert.Equal(7, Assert.IsType<TGADVGotoElement>(adv.ADVElements[1]).Target);
				// a colour is written as 0-255 channels
				Assert.Equal(Color.red, Assert.IsType<TGADVChangeCharColorElement>(adv.ADVElements[2]).Color);

				// a script that is not there leaves no steps from the one before
				adv.LoadADV("no_such_script");
				Assert.Empty(adv.ADVElements);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		// An ADV system as a script step sees it: the dialog roots that closing a choice hides.
		static TGADVSystem AdvRoots()
		{
			EngineHost.Reset();
			GameObject go = new GameObject("ADVSystem");
			go.SetActive(false);
			TGADVSystem adv = go.AddComponent<TGADVSystem>();
			adv.NarrationRoot = new GameObject("narrationRoot");
			adv.PointingHand = new GameObject("PointingHand");
			adv.SelButtonssRoot = new GameObject("btns");
			adv.InputRoot = new GameObject("Input");
			adv.DialogMark = new GameObject("btnDialog_Mark");
			return adv;
		}

		// With the middle answer empty the choice shows two buttons, the second holding the third
		// answer: picking it goes to the third answer's line and logs that answer.
		[Fact]
		public void SelectDialogButtonPastAnEmptyAnswerTakesTheAnswerItShows()
		{
			TGADVSystem adv = AdvRoots();
			TGADVSelectDialogElement select = new TGADVSelectDialogElement { ParentSystem = adv, Answer1 = "Stay", Answer3 = "Leave", Target1 = 20, Target2 = 30, Target3 = 40 };
			System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
			typeof(TGADVSystem).GetField("CurADVElement", hidden).SetValue(adv, select);
			typeof(TGADVSystem).GetField("LogsIndex", hidden).SetValue(adv, 1);
			var logs = (Dictionary<int, TGADVSystem.LogPrefab>)typeof(TGADVSystem).GetField("DialogLogs", hidden).GetValue(adv);
			logs.Add(0, new TGADVSystem.LogPrefab(0, "Guide", "Which way?"));

			adv.OnSelect("btnSel2");
			Assert.Equal(40, adv.TargetLine);
			Assert.EndsWith("Leave", logs[0].Message);
			Assert.False(adv.SelButtonssRoot.activeSelf);
		}

		// A comment step shows nothing and waits for nothing.
		[Fact]
		public void CommentStepEndsAtOnce()
		{
			TGADVCommentElement comment = new TGADVCommentElement { ParentSystem = AdvRoots(), CommentMessage = "// the bridge scene", Wait = true };
			Assert.False(comment.Execute().MoveNext());
		}

		// A cinematic file: Initials move the cinematic root, each EventSequence plays its entities' Do
		// steps in order (here a delay, then hiding the camera rig), and the cinematic ends.
		[Fact]
		public void CinematicPlaysItsSequenceInOrderAndEnds()
		{
			string folder = NewResources();
			try
			{
				Write(folder, "Events/Scripts/Cinematic/Tog_Test.xml",
					"<Cinematic><Initials CinematicPos=\"1,2,3\"/>" +
					"<EventSequence SequenceIndex=\"0\"><Entity EntityType=\"Camera\" EntityName=\"Cam\">" +
					"<Do Action=\"Delay\" Delay=\"1\"/><Do Action=\"SetActive\" Active=\"false\"/>" +
					"</Entity></EventSequence></Cinematic>");
				GameObject rig = new GameObject("CameraRig");
				GameObject cam = new GameObject("MainCamera");
				cam.tag = "MainCamera";
				cam.AddComponent<Camera>();
				cam.transform.parent = rig.transform;
				TGCinematicManager manager = new GameObject("CinematicManager").AddComponent<TGCinematicManager>();

				manager.PlayCinematic("Tog_Test");
				for (int i = 0; i < 5; i++)
				{
					EngineHost.Frame(0.1f);
				}
				Assert.True(TGCinematic.isPlaying);
				Assert.True(rig.activeSelf);
				Assert.Equal(new Vector3(1, 2, 3), manager.CinematicRoot.transform.position);

				for (int i = 0; i < 10; i++)
				{
					EngineHost.Frame(0.1f);
				}
				Assert.False(rig.activeSelf);
				Assert.False(TGCinematic.isPlaying);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		// A cinematic whose file is missing, or whose file has no Initials, ends at once: the wait
		// ring its load showed goes away and no cinematic is left playing.
		[Fact]
		public void CinematicWithoutFileOrInitialsEndsAndHidesTheWaitRing()
		{
			string folder = NewResources();
			try
			{
				Write(folder, "Events/Scripts/Cinematic/Tog_NoInitials.xml", "<Cinematic><EventSequence SequenceIndex=\"0\"/></Cinematic>");
				Type ringType = typeof(TGHeroes).Assembly.GetType("TGWaitRing");
				Component ring = new GameObject("WaitRing").AddComponent(ringType);
				foreach (string field in new[] { "RingPanel", "LabelRoot", "RingImgRoot" })
					ringType.GetField(field).SetValue(ring, new GameObject(field));
				ringType.GetField("RingInfo").SetValue(ring, new GameObject("RingInfo").AddComponent<UILabel>());
				TGCinematicManager manager = new GameObject("CinematicManager").AddComponent<TGCinematicManager>();

				manager.PlayCinematic("Tog_NoSuchFile");
				for (int i = 0; i < 5; i++) EngineHost.Frame(0.1f);
				Assert.Equal(0, (int)ringType.GetField("ShowCount").GetValue(ring));

				manager.PlayCinematic("Tog_NoInitials");
				for (int i = 0; i < 5; i++) EngineHost.Frame(0.1f);
				Assert.Equal(0, (int)ringType.GetField("ShowCount").GetValue(ring));
				Assert.False(TGCinematic.isPlaying);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		// A background prefab that does not load leaves the cinematic without a backdrop; the
		// Initials' own entities still play and the cinematic ends.
		[Fact]
		public void CinematicWhoseBackgroundDoesNotLoadStillPlaysAndEnds()
		{
			string folder = NewResources();
			try
			{
				Write(folder, "Events/Scripts/Cinematic/Tog_NoBackground.xml",
					"<Cinematic><Initials BackGroundPrefab=\"Events/Backgrounds/Bridge\"><Entity EntityType=\"Camera\" EntityName=\"Cam\">" +
					"<Do Action=\"SetActive\" Active=\"false\"/></Entity></Initials></Cinematic>");
				GameObject rig = new GameObject("CameraRig");
				GameObject cam = new GameObject("MainCamera");
				cam.tag = "MainCamera";
				cam.AddComponent<Camera>();
				cam.transform.parent = rig.transform;
				TGCinematicManager manager = new GameObject("CinematicManager").AddComponent<TGCinematicManager>();

				manager.PlayCinematic("Tog_NoBackground");
				for (int i = 0; i < 10; i++) EngineHost.Frame(0.1f);
				Assert.False(rig.activeSelf);
				Assert.False(TGCinematic.isPlaying);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		// A movie: its tracks start at their times on their actors, its events fire once at their
		// times, and at the end the track restores the actor and the movie reports completion.
		[Fact]
		public void MoviePlaysTracksAndEventsOnTimeAndCompletes()
		{
			EngineHost.Reset();
			TGMovieData data = ScriptableObject.CreateInstance<TGMovieData>();
			data.name = "Cast";
			data.ObjectActiveTracks.Add(new TGObjectActiveTrack { ActorInTrack = "Sword", StartTime = 0.5f, Duration = 1f, IsActive = true, NeedResetOriValue = true });
			data.Events.Add("1:Hit");
			GameObject owner = new GameObject("Hero");
			GameObject sword = new GameObject("Sword");
			sword.transform.parent = owner.transform;
			sword.SetActive(false);
			TGMovie movie = owner.AddComponent<TGMovie>();
			movie.MovieDatas.Add(data);
			List<string> events = new List<string>();
			int completed = 0;
			movie.OnEvent = e => events.Add(e);
			movie.OnComplete = () => completed++;

			movie.Play("Cast");
			Assert.True(movie.IsPlayingAnimation("Cast"));
			EngineHost.Frame(0.3f);
			Assert.False(sword.activeSelf);
			EngineHost.Frame(0.3f);
			Assert.True(sword.activeSelf);
			Assert.Empty(events);
			EngineHost.Frame(0.5f);
			EngineHost.Frame(0.3f);
			Assert.Equal(new[] { "Hit" }, events);
			Assert.True(movie.isPlaying);
			EngineHost.Frame(0.3f);
			Assert.False(sword.activeSelf);
			Assert.False(movie.isPlaying);
			Assert.Equal(1, completed);
			Assert.Equal(new[] { "Hit" }, events);
		}

		// Events due in the frame that passes a movie's end still fire, and a looping movie fires its
		// events again on every pass.
		[Fact]
		public void MovieFiresEventsDueAtItsEndAndOnEveryLoop()
		{
			EngineHost.Reset();
			TGMovieData data = ScriptableObject.CreateInstance<TGMovieData>();
			data.name = "Swing";
			data.ObjectActiveTracks.Add(new TGObjectActiveTrack { ActorInTrack = "Blade", StartTime = 0f, Duration = 1f, IsActive = true });
			data.Events.Add("1:Return");
			GameObject owner = new GameObject("Hero");
			new GameObject("Blade").transform.parent = owner.transform;
			TGMovie movie = owner.AddComponent<TGMovie>();
			movie.MovieDatas.Add(data);
			List<string> events = new List<string>();
			movie.OnEvent = e => events.Add(e);

			movie.Play("Swing");
			for (int i = 0; i < 4; i++) EngineHost.Frame(0.3f);
			Assert.False(movie.isPlaying);
			Assert.Equal(new[] { "Return" }, events);

			events.Clear();
			movie.IsLoop = true;
			movie.Play("Swing");
			for (int i = 0; i < 7; i++) EngineHost.Frame(0.3f);
			Assert.True(movie.isPlaying);
			Assert.Equal(new[] { "Return", "Return" }, events);
		}

		// A time-scale track on an actor with a legacy Animation sets its clips' speed while the
		// track runs, as it does a skeleton's time scale, and puts it back at the end.
		[Fact]
		public void MovieTimeScaleTrackSlowsALegacyAnimationWhileItRuns()
		{
			EngineHost.Reset();
			TGMovieData data = ScriptableObject.CreateInstance<TGMovieData>();
			data.name = "Slow";
			data.AnimPlayTracks.Add(new TGAnimPlayTrack { ActorInTrack = "Golem", StartTime = 0.2f, Duration = 1f, animPlayType = TGAnimPlayTrack.AnimPlayType.TIMESCALE, timeScaleVal = 0.5f });
			GameObject owner = new GameObject("Boss");
			GameObject golem = new GameObject("Golem");
			golem.transform.parent = owner.transform;
			Animation animation = golem.AddComponent<Animation>();
			animation.AddClip(new AnimationClip { length = 1f }, "Idle");
			animation.Play("Idle");
			TGMovie movie = owner.AddComponent<TGMovie>();
			movie.MovieDatas.Add(data);

			movie.Play("Slow");
			EngineHost.Frame(0.3f);
			Assert.Equal(0.5f, animation["Idle"].speed);
			Assert.True(animation.IsPlaying("Idle"));
			for (int i = 0; i < 5; i++) EngineHost.Frame(0.3f);
			Assert.False(movie.isPlaying);
			Assert.Equal(1f, animation["Idle"].speed);
		}

		// The bag-full guidance's sell button: an item overflow opens the sell list (which loads
		// behind the wait ring first); a hero overflow only closes the window.
		[Fact]
		public void FullGuidanceSellOpensTheSellListOnlyForAnItemOverflow()
		{
			EngineHost.Reset();
			Type ringType = typeof(TGHeroes).Assembly.GetType("TGWaitRing");
			Component ring = new GameObject("WaitRing").AddComponent(ringType);
			foreach (string field in new[] { "RingPanel", "LabelRoot", "RingImgRoot" })
				ringType.GetField(field).SetValue(ring, new GameObject(field));
			ringType.GetField("RingInfo").SetValue(ring, new GameObject("RingInfo").AddComponent<UILabel>());
			new GameObject("OpenHelper").AddComponent<TGWndOpenHelper>();
			TGScreenTransition transition = new GameObject("ScreenTransition").AddComponent<TGScreenTransition>();
			transition.TransitionRoot = new GameObject("TransitionRoot");
			transition.TransitionRoot.AddComponent<UIPanel>();
			transition.TransitionRoot.SetActive(false);

			GameObject wnd = new GameObject("UIFullGuidance");
			GameObject root = new GameObject("root");
			root.transform.parent = wnd.transform;
			new GameObject("lbl_title").AddComponent<UILabel>().transform.parent = root.transform;
			new GameObject("lbl_text").AddComponent<UILabel>().transform.parent = root.transform;
			TGUIFullGuidance guidance = wnd.AddComponent<TGUIFullGuidance>();
			TGWndBase bag = new GameObject("Bag").AddComponent<TGWndBase>();

			guidance.ShowExtentionMsg(bag, string.Empty, TGUIFullGuidance.ExceedType.Hero);
			guidance.OnGoSell();
			Assert.False(root.activeSelf);
			for (int i = 0; i < 5; i++) EngineHost.Frame(0.05f);
			Assert.Equal(0, (int)ringType.GetField("ShowCount").GetValue(ring));

			guidance.ShowExtentionMsg(bag, string.Empty, TGUIFullGuidance.ExceedType.Item);
			guidance.OnGoSell();
			for (int i = 0; i < 5; i++) EngineHost.Frame(0.05f);
			Assert.Equal(1, (int)ringType.GetField("ShowCount").GetValue(ring));
		}

		// The event manager reads its quest scripts (CSV) and event actors (XML) on Start; an actor
		// plays the events of its first condition that holds (here: quest 1000 finished, as the server
		// reports it), or its Default when none does.
		[Fact]
		public void EventActorPlaysTheConditionThatHoldsElseItsDefault()
		{
			EngineHost.Reset();
			GameObject go = new GameObject("EventManager");
			go.SetActive(false);
			TGEventManager events = go.AddComponent<TGEventManager>();
			events.MainUICamera = new GameObject("UICamera").AddComponent<UICamera>();
			events.QuestAssets.Add(new TGEventManager.EventAsset { TextAsset = new TextAsset("QuestIndex,1000,Name,Q_Intro\n") });
			events.EventActorAssets.Add(new TGEventManager.EventAsset { TextAsset = new TextAsset(
				"<EventActors><EventActor Type=\"Town\" TownIndex=\"2\">" +
				"<Condition Type=\"FinishQuest\" QuestIndex=\"1000\" Value=\"true\"><Event Type=\"SetValue\" Key=\"Gate\" Value=\"Open\"/></Condition>" +
				"<Default><Event Type=\"SetValue\" Key=\"Gate\" Value=\"Shut\"/></Default>" +
				"</EventActor></EventActors>") });
			go.SetActive(true);
			EngineHost.Frame(0.1f);

			Assert.NotNull(events.GetSenario(1000));
			TGEventActor town = events.GetEventActor(TGEventActor.EventActorType.Town, TGEventActor.ComposeKey(2));
			Assert.NotNull(town);
			Assert.Null(events.GetEventActor(TGEventActor.EventActorType.Town, TGEventActor.ComposeKey(3)));

			events.StartCoroutine(town.ProcessEvent());
			EngineHost.Frame(0.1f);
			Assert.Equal("Shut", town.GetString("Gate"));
			Assert.False(events.NowEventPlaying);
			Assert.False(events.IsEventUIEnable());

			events.StartCoroutine(events.DecryptQuestInfos("[{\"questindex\":1000,\"progress\":0,\"complete\":1}]"));
			EngineHost.Frame(0.1f);
			Assert.True(events.IsFinished(1000));
			events.StartCoroutine(town.ProcessEvent());
			EngineHost.Frame(0.1f);
			Assert.Equal("Open", town.GetString("Gate"));
		}

		// An event step that moves the player, run until it waits on the server's answer.
		static IEnumerator MoveStep(string type, RaidChatTests.HttpPeer server)
		{
			EngineHost.Reset();
			new GameObject("MasterInfos").AddComponent<TGMasterInfos>();
			new GameObject("Heroes").AddComponent<TGHeroes>();
			new GameObject("Location").AddComponent<TGMasterLocationInfo>();
			ScriptableObject.CreateInstance<TGTownsTable>().ResetDictionary();
			ScriptableObject.CreateInstance<TGDungeonsTable>().ResetDictionary();
			new GameObject("PacketHandler").AddComponent<TGWWWPacketHandler>();
			GameObject community = new GameObject("Community");
			community.AddComponent(Type.GetType("TGTCPCommunity, Game", true));
			RaidChatTests.Http(server);
			TGEventElementEvent step = new TGEventElementEvent();
			step.ParseCSV(new Dictionary<string, string> { { "Type", type }, { "FieldIndex", "3" }, { "TownIndex", "7" }, { "DestFieldIndex", "4" } });
			IEnumerator run = step.Execute(null);
			Assert.True(run.MoveNext());
			return run;
		}

		// A move to a town, or a field move, that the server refuses ends the step that waits on it,
		// with no scene change (there is no scene manager here, so starting one would throw).
		[Theory]
		[InlineData("LoadTown", "move")]
		[InlineData("ReqFieldMove", "field_move")]
		public void RefusedMoveEndsTheEventStep(string type, string command)
		{
			using (RaidChatTests.HttpPeer server = new RaidChatTests.HttpPeer())
			{
				IEnumerator run = MoveStep(type, server);
				Assert.Equal(command, (string)server.Answer("{\"ret\":false}")["cmd"]);
				RaidChatTests.Pump(() => !run.MoveNext());
			}
		}

		// A guerrilla event's reward popup: one slot a reward, in order, an empty reward type leaves
		// no slot, and the grid lays the slots out.
		[Fact]
		public void GuerrillaEventPopupListsTheRewards()
		{
			EngineHost.Reset();
			TGItemsTable items = ScriptableObject.CreateInstance<TGItemsTable>();
			items.m_Items.Add(new TGItemsTable.Item { Index = 1, Type = TGEnums.ItemTypes.Using });
			items.m_Items.Add(new TGItemsTable.Item { Index = 501, Type = TGEnums.ItemTypes.Equipment });
			items.ResetDictionary();

			GameObject wnd = new GameObject("UIWiz_Guerrilla_Event_popup");
			GameObject root = Child(wnd, "root");
			UIGrid grid = Child(root, "Grid").AddComponent<UIGrid>();
			GameObject box = Child(root, "ItemBox");
			Child(box, "texIcon").AddComponent<UITexture>();
			Child(box, "sprRank").AddComponent<UISprite>();
			Child(box, "sprFrame_BG").AddComponent<UISprite>();
			Child(box, "lblCount").AddComponent<UILabel>();
			Child(root, "HideObject");
			UILabel title = Child(root, "lbl_title").AddComponent<UILabel>();
			Child(root, "lbl_text").AddComponent<UILabel>();
			TGUIGuerrillaEvent popup = wnd.AddComponent<TGUIGuerrillaEvent>();
			Assert.False(popup.IsActive());

			popup.Show("Weekend bonus", "Thanks", new List<string> { "Gold", "", "Item" }, new List<int> { 0, 0, 501 }, new List<int> { 1000, 1, 3 });
			EngineHost.Frame(0.2f);

			Assert.True(popup.IsActive());
			Assert.Equal("Weekend bonus", title.text);
			Assert.False(box.activeSelf);
			Assert.Equal(2, grid.transform.childCount);
			Transform gold = grid.transform.GetChild(0);
			Transform item = grid.transform.GetChild(1);
			Assert.Equal("X1000", TGUtil.GetChild(gold, "lblCount").GetComponent<UILabel>().text);
			Assert.Equal("X3", TGUtil.GetChild(item, "lblCount").GetComponent<UILabel>().text);
			Assert.Equal((Color)new Color32(255, 216, 146, 255), TGUtil.GetChild(item, "sprFrame_BG").GetComponent<UISprite>().color);
			Assert.NotEqual(gold.localPosition, item.localPosition);
			popup.Hide();
			Assert.False(popup.IsActive());
		}

		// A tutorial step points at a spot and waits for the player's tap there: the first tap while
		// the narrator is still typing only completes the text, the next one runs the step's callback;
		// a hold does not count for a tap step.
		[Fact]
		public void TutorialNarratorWaitsForTheTapOnTheHighlight()
		{
			EngineHost.Reset();
			new GameObject("UI Root").AddComponent<UIRoot>();
			new GameObject("SoundManager").AddComponent<TGSoundManager>();
			new GameObject("MasterInfos").AddComponent<TGMasterInfos>();
			GameObject go = new GameObject("UIWiz_TutorialNarrator");
			go.SetActive(false);
			TGUIWizTutorialNarrator narrator = go.AddComponent<TGUIWizTutorialNarrator>();
			Child(go, "DragArrow");
			narrator.Erin = Child(go, "Erin");
			narrator.TutoNarRoot = Child(go, "TutoNarRoot");
			narrator.TutoLabelBG = Child(narrator.TutoNarRoot, "sprBalloon").AddComponent<UISprite>();
			GameObject text = Child(narrator.TutoNarRoot, "lblText");
			narrator.label = text.AddComponent<UILabel>();
			narrator.texDirector = text.AddComponent<TGLabelTextDirector>();
			GameObject block = Child(go, "BlockTex");
			narrator.BlockTex = block.AddComponent<UITexture>();
			block.AddComponent<BoxCollider>();
			narrator.ColliderSphere = Child(go, "Sphere").AddComponent<SphereCollider>();
			narrator.ColliderBox = Child(go, "Box").AddComponent<BoxCollider>();
			narrator.HandObject = Child(go, "HandObject");
			GameObject hand = Child(narrator.HandObject, "Hand");
			GameObject arrow = Child(narrator.HandObject, "Arrow");
			narrator.AppearEffect = Child(go, "AppearEffect");
			go.SetActive(true);
			TutorialStep step = new GameObject("QuestProcedure").AddComponent<TutorialStep>();

			narrator.SetTutoData("Tap the gate", new Vector3(0.2f, 0.1f, 0f), Vector3.zero, 50f, new EventDelegate(step, "OnTap"), null,
				TGUIWizTutorialNarrator.PointType.Hand, TGUIWizTutorialNarrator.Align.LeftTop, TGQuestProcedure.TouchType.Click);
			Assert.True(narrator.TutoNarRoot.activeSelf);
			Assert.True(hand.activeSelf);
			Assert.False(arrow.activeSelf);
			Assert.True(narrator.ColliderSphere.enabled);
			Assert.Equal(100f, narrator.ColliderSphere.radius);

			EngineHost.Frame(0.05f);
			Assert.True(narrator.texDirector.IsInProgress);
			List<EventDelegate> tap = narrator.ColliderSphere.GetComponent<UIEventTrigger>().onClick;
			EventDelegate.Execute(tap);
			Assert.Equal("Tap the gate", narrator.label.text);
			Assert.Equal(0, step.Taps);
			EventDelegate.Execute(narrator.ColliderSphere.GetComponent<UIEventTrigger>().onHold);
			Assert.Equal(0, step.Taps);
			EventDelegate.Execute(tap);
			Assert.Equal(1, step.Taps);
		}

		class TutorialStep : MonoBehaviour
		{
			public int Taps;

			void OnTap(GameObject narrator)
			{
				Taps++;
			}
		}

		static GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}

		// Scheduled event dungeons: a schedule open now is active until its slot ends; one closed today
		// waits for its next day and slot.
		[Fact]
		public void EventDungeonSchedulesGiveTheActiveDungeonsAndTheNextStart()
		{
			EngineHost.Reset();
			TGDungeonsTable dungeons = ScriptableObject.CreateInstance<TGDungeonsTable>();
			dungeons.m_Dungeons.Add(new TGDungeonsTable.Dungeon { Index = 10, Type = TGEnums.DungeonTypes.Event });
			dungeons.m_Dungeons.Add(new TGDungeonsTable.Dungeon { Index = 20, Type = TGEnums.DungeonTypes.Event });
			dungeons.ResetDictionary();
			TGDungeonscheduleTable schedules = ScriptableObject.CreateInstance<TGDungeonscheduleTable>();
			TGDungeonscheduleTable.Schedule open = new TGDungeonscheduleTable.Schedule { Index = 1, DungeonIndex = 10, Event = TGEnums.ScheduleEventScheduleType.Time, DungeonType = TGEnums.ScheduleEventDungeonType.Weekly, Wed = true };
			open.Times.Times.Add(new TGDungeonscheduleTable.Schedule.sTimes.sTime { StartTime = 9, EndTime = 12 });
			TGDungeonscheduleTable.Schedule friday = new TGDungeonscheduleTable.Schedule { Index = 2, DungeonIndex = 20, Event = TGEnums.ScheduleEventScheduleType.Time, DungeonType = TGEnums.ScheduleEventDungeonType.Weekly, Fri = true };
			friday.Times.Times.Add(new TGDungeonscheduleTable.Schedule.sTimes.sTime { StartTime = 20, EndTime = 24 });
			schedules.m_Schedules.Add(open);
			schedules.m_Schedules.Add(friday);
			schedules.ResetDictionary();
			// a Wednesday, 10:30 by the server's clock
			ServerClock(new DateTime(2026, 12, 16, 10, 30, 0));

			TGEventDungeonManager manager = new GameObject("EventDungeonManager").AddComponent<TGEventDungeonManager>();
			manager.UpdateEventDungeonInfo();

			TGEventDungeonManager.EventDungeon active = Assert.Single(manager.GetActiveEventDungeons(TGEnums.DungeonTypes.Event));
			Assert.Equal(10, active.DungeonIndex);
			Assert.Equal(new DateTime(2026, 12, 16, 9, 0, 0), active.StartTime);
			Assert.Equal(new DateTime(2026, 12, 16, 12, 0, 0), active.EndTime);
			TGEventDungeonManager.EventDungeon later = manager.GetEventDungeon(20);
			Assert.Equal(new DateTime(2026, 12, 18, 20, 0, 0), later.StartTime);
			// a slot to 24:00 ends at midnight
			Assert.Equal(new DateTime(2026, 12, 19, 0, 0, 0), later.EndTime);
			Assert.Equal(later.StartTime.AddMinutes(-5), later.WillStartTime[0].Time);
			Assert.Empty(manager.GetActiveEventDungeons(TGEnums.DungeonTypes.Raid));
			ServerClock(DateTime.UtcNow);
		}

		// A manager over the given schedules, each on its own dungeon of Event type.
		static TGEventDungeonManager EventDungeonManager(params TGDungeonscheduleTable.Schedule[] list)
		{
			EngineHost.Reset();
			TGDungeonsTable dungeons = ScriptableObject.CreateInstance<TGDungeonsTable>();
			TGDungeonscheduleTable schedules = ScriptableObject.CreateInstance<TGDungeonscheduleTable>();
			foreach (TGDungeonscheduleTable.Schedule schedule in list)
			{
				dungeons.m_Dungeons.Add(new TGDungeonsTable.Dungeon { Index = schedule.DungeonIndex, Type = TGEnums.DungeonTypes.Event });
				schedules.m_Schedules.Add(schedule);
			}
			dungeons.ResetDictionary();
			schedules.ResetDictionary();
			return new GameObject("EventDungeonManager").AddComponent<TGEventDungeonManager>();
		}

		// One pass of the manager's Update for a dungeon: the schedules are read again, then its notices raised.
		static void RaiseNotices(TGEventDungeonManager manager, int dungeonIndex)
		{
			manager.UpdateEventDungeonInfo();
			typeof(TGEventDungeonManager).GetMethod("UpdateEventDungeon", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(manager, new object[] { manager.GetEventDungeon(dungeonIndex) });
		}

		// A monthly schedule for a month already past ends with that month, so it does not start now.
		[Fact]
		public void MonthlyEventDungeonOfAnotherMonthEndsWithThatMonth()
		{
			TGEventDungeonManager manager = EventDungeonManager(new TGDungeonscheduleTable.Schedule { Index = 1, DungeonIndex = 10, Event = TGEnums.ScheduleEventScheduleType.Date, DungeonType = TGEnums.ScheduleEventDungeonType.Monthly, Month = TGEnums.MonthType.Mar });
			ServerClock(new DateTime(2026, 12, 16, 10, 30, 0));
			int started = 0;
			manager.OnEventStarted += dungeon => started++;

			RaiseNotices(manager, 10);

			Assert.Equal(new DateTime(2026, 4, 1, 0, 0, 0), manager.GetEventDungeon(10).EndTime);
			Assert.Equal(0, started);
			ServerClock(DateTime.UtcNow);
		}

		// A daily slot raises its start, closing and end notices again for the next day's slot.
		[Fact]
		public void DailyEventDungeonRaisesItsNoticesAgainTheNextDay()
		{
			TGDungeonscheduleTable.Schedule daily = new TGDungeonscheduleTable.Schedule { Index = 1, DungeonIndex = 10, Event = TGEnums.ScheduleEventScheduleType.Time, DungeonType = TGEnums.ScheduleEventDungeonType.Weekly, Mon = true, Tue = true, Wed = true, Thu = true, Fri = true, Sat = true, Sun = true };
			daily.Times.Times.Add(new TGDungeonscheduleTable.Schedule.sTimes.sTime { StartTime = 9, EndTime = 12 });
			TGEventDungeonManager manager = EventDungeonManager(daily);
			List<string> notices = new List<string>();
			manager.OnEventStarted += dungeon => notices.Add("start " + dungeon.StartTime.Day);
			manager.OnEventWillInactive += dungeon => notices.Add("closing " + dungeon.EndTime.Day);
			manager.OnEventFinished += dungeon => notices.Add("end " + dungeon.EndTime.Day);

			foreach (int day in new int[] { 16, 17 })
			{
				foreach (int minutes in new int[] { 10 * 60 + 30, 11 * 60 + 52, 12 * 60 + 30 })
				{
					ServerClock(new DateTime(2026, 12, day).AddMinutes(minutes));
					RaiseNotices(manager, 10);
				}
			}

			Assert.Equal(new string[] { "start 16", "closing 16", "end 16", "start 17", "closing 17", "end 17" }, notices);
			ServerClock(DateTime.UtcNow);
		}

		// A weekly slot asked after today's last slot starts on the next open weekday, not tomorrow.
		[Fact]
		public void WeeklySlotPastTodaysLastStartsOnTheNextOpenDay()
		{
			TGDungeonscheduleTable.Schedule weekly = new TGDungeonscheduleTable.Schedule { Index = 1, DungeonIndex = 10, Event = TGEnums.ScheduleEventScheduleType.Time, DungeonType = TGEnums.ScheduleEventDungeonType.Weekly, Mon = true, Wed = true };
			weekly.Times.Times.Add(new TGDungeonscheduleTable.Schedule.sTimes.sTime { StartTime = 9, EndTime = 12 });
			TGEventDungeonManager manager = EventDungeonManager(weekly);
			// a Monday, 13:30
			ServerClock(new DateTime(2026, 12, 14, 13, 30, 0));

			manager.UpdateEventDungeonInfo();

			Assert.Equal(new DateTime(2026, 12, 16, 9, 0, 0), manager.GetEventDungeon(10).StartTime);
			ServerClock(DateTime.UtcNow);
		}
	}
}
