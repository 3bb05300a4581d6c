using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Version check, terms, nickname rules, link code, menu, settings, login rewards, the message box
	// and the global notices, each through the game's own components as their scenes join them.
	public class AccountHomeTests : IDisposable
	{
		/// <summary>
		/// The assembly holding TGUIMsg; TGStart and TGSettings are taken from it by name and set
		/// up through reflection rather than by their types.
		/// </summary>
		static readonly Assembly game = typeof(TGUIMsg).Assembly;

		/// <summary>
		/// Read when the instance is made; xUnit makes one instance per test, so this is the folder
		/// in effect before this test, which Dispose puts back.
		/// </summary>
		readonly string dataFolderBefore = EngineHost.DataFolder;

		// Each test's PlayerPrefs folder goes, and the folder before it comes back.
		public void Dispose()
		{
			// Only a folder whose name carries the accounthome- prefix that NewWorld gives is
			// deleted, so a test that never called NewWorld leaves the folder it inherited
			// untouched.
			if (Path.GetFileName(EngineHost.DataFolder).StartsWith("accounthome-") && Directory.Exists(EngineHost.DataFolder))
				Directory.Delete(EngineHost.DataFolder, true);
			EngineHost.DataFolder = dataFolderBefore;
		}

		// A fresh world with its own PlayerPrefs file, reading the project's Resources.
		static void NewWorld()
		{
			EngineHost.Reset();
			// A Guid in "N" form is 32 hex digits with no dashes, so every call gets a folder of
			// its own and no two tests share a PlayerPrefs file.
			EngineHost.DataFolder = Path.Combine(Path.GetTempPath(), "accounthome-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(EngineHost.DataFolder);
			// ThisFolder is tests/Game.Tests, so the two ".." steps climb to the folder above
			// tests and Resources is read from there.
			EngineHost.ResourcesFolder = Path.GetFullPath(Path.Combine(ThisFolder(), "..", "..", "Resources"));
		}

		/// <summary>
		/// CallerFilePath is filled in at build time with the full path of this source file, so the
		/// result is where the file sits in the source tree, not where the tests run from.
		/// </summary>
		static string ThisFolder([CallerFilePath] string file = "")
		{
			return Path.GetDirectoryName(file);
		}

		static GameObject Add(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
				go.transform.parent = parent.transform;
			return go;
		}

		static T Add<T>(GameObject parent, string name) where T : Component
		{
			GameObject go = Add(parent, name);
			// NGUI's UIButton reports isEnabled from a collider on its own object, so buttons get
			// a BoxCollider first and the isEnabled asserts read a real state.
			if (typeof(T) == typeof(UIButton))
				go.AddComponent<BoxCollider>();
			return go.AddComponent<T>();
		}

		static void Run(float seconds)
		{
			// t grows by 0.05 per frame until it reaches seconds, so Run(0.4f) steps about eight
			// frames; float sums of 0.05 may fall just short of the limit and add one frame more.
			for (float t = 0; t < seconds; t += 0.05f)
				EngineHost.Frame(0.05f);
		}

		// A tap, then time for the button's click delay to pass.
		static void Tap(GameObject button)
		{
			// SendMessage calls OnClick on each component of the object that has one, here the
			// UIButton, which then runs its onClick list.
			button.SendMessage("OnClick");
			Run(0.4f);
		}

		static GameObject Find(GameObject root, string name)
		{
			// The name is searched below the root at any depth: lblID sits under IDRow yet is
			// found from the settings window's root.
			return TGUtil.GetChild(root.transform, name);
		}

		static object Field(object target, string name)
		{
			// GetField with no binding flags sees only public fields; a name that is not one makes
			// it return null and the call throw NullReferenceException.
			return target.GetType().GetField(name).GetValue(target);
		}

		// The common message box of the init scene, its buttons joined as the scene joins them.
		static TGUIMsg MessageBox()
		{
			GameObject go = Add(null, "UIMsg");
			// Unity delays Awake for a component added to an inactive object until the object is
			// switched on, so every field below is set before TGUIMsg wakes.
			go.SetActive(false);
			TGUIMsg msg = go.AddComponent<TGUIMsg>();
			msg.MsgRoot = Add(go, "MsgRoot");
			msg.MsgBoxRoot = Add(msg.MsgRoot, "MsgBoxRoot");
			msg.LabelMsg = Add<UILabel>(msg.MsgRoot, "LabelMsg");
			Add<UILabel>(msg.MsgRoot, "lbl_text (4)");
			Add<UISprite>(msg.MsgRoot, "spr_Bg");
			EventDelegate.Add(Add<UIButton>(msg.MsgRoot, "btn_Close").onClick, msg.OnCancel);
			msg.OkRoot = Add(msg.MsgRoot, "OkRoot");
			EventDelegate.Add(Add<UIButton>(msg.OkRoot, "btn_OK").onClick, msg.OnOk);
			msg.OkCancelRoot = Add(msg.MsgRoot, "OkCancelRoot");
			// btn_RED runs OnOk and btn_Blue runs OnCancel; the tests press RED to accept a
			// two-button box and Blue for its No.
			UIButton red = Add<UIButton>(msg.OkCancelRoot, "btn_RED");
			Add<UILabel>(red.gameObject, "lbl_text (1)");
			EventDelegate.Add(red.onClick, msg.OnOk);
			UIButton blue = Add<UIButton>(msg.OkCancelRoot, "btn_Blue");
			Add<UILabel>(blue.gameObject, "lbl_text (1)");
			EventDelegate.Add(blue.onClick, msg.OnCancel);
			msg.YesNoRoot = Add(msg.MsgRoot, "YesNoRoot");
			msg.AlterRoot = Add(msg.MsgRoot, "AlterRoot");
			msg.HeroExceed = Add(msg.MsgRoot, "HeroExceed");
			msg.OtherExceed = Add(msg.MsgRoot, "OtherExceed");
			msg.MoneyView = Add(msg.MsgRoot, "MoneyView");
			// The box starts closed; ShowMsg opens MsgRoot when a message arrives.
			msg.MsgRoot.SetActive(false);
			go.SetActive(true);
			return msg;
		}

		static TGMasterInfos Master()
		{
			TGMasterInfos master = Add(null, "Globals").AddComponent<TGMasterInfos>();
			// The settings window shows this ID in upper case, GU1234ABCD, as the settings test
			// checks.
			master.UserID = "GU1234abcd";
			master.AuthKey = "00ff00ff00ff00ff";
			return master;
		}

		// The message the box shows, read as the player reads it; the box is then closed.
		static string Shown(TGUIMsg msg)
		{
			// Null when nothing is shown, so an expected message never matches a stale label left
			// from an earlier box.
			if (!msg.IsShow())
				return null;
			string text = msg.LabelMsg.text;
			// The tap goes to btn_OK under OkRoot, which closes an OK-type box; the next queued
			// message, if there is one, is shown after it.
			Tap(Find(msg.MsgRoot, "btn_OK"));
			return text;
		}

		// The update scene's updater with its caution and terms windows, holding the notice host's
		// terms as CheckCaution reads them (the last is the "check all" row). Only Awake runs: the
		// update's own Start, which goes to the servers, does not.
		static TGUpdate Updater(params string[] terms)
		{
			GameObject go = Add(null, "TGUpdate");
			go.SetActive(false);
			TGUpdate update = go.AddComponent<TGUpdate>();
			// The maintenance test answers this local server setting on loopback port 19000.
			update.ServerType = TGGlobal.TGServerType.LOCAL_SERVER;
			update.UpdateSceneLocalizationAssets = new TextAsset[0];
			update.StateLabel = Add<UILabel>(go, "StateLabel");
			update.CliInfoLabel = Add<UILabel>(go, "CliInfoLabel");
			update.DownloadGuage = Add<UISlider>(go, "DownloadGuage");
			foreach (string side in new[] { "Up", "Down", "Left", "Right" })
				Add(go, "letterbox" + side);
			update.ConfirmRootCaution = Add(go, "ConfirmRootCaution");
			Add<UILabel>(update.ConfirmRootCaution, "lblCautionInfo");
			Add<UIButton>(update.ConfirmRootCaution, "btnOK");
			update.ConfirmRootTerms = Add(go, "ConfirmRootTerms");
			// A single Term row: with three terms the terms test finds three btnCheck buttons, so
			// the updater makes one row per term from this row.
			GameObject term = Add(Add<UIGrid>(update.ConfirmRootTerms, "Grid").gameObject, "Term");
			Add<UILabel>(term, "lblDesc");
			Add<UISprite>(Add<UIButton>(term, "btnCheck").gameObject, "srCheckBoxChecked");
			Add<UIButton>(term, "btnDetail");
			Add<UIButton>(update.ConfirmRootTerms, "btnOK").gameObject.AddComponent<UITexture>();
			Add<UIButton>(update.ConfirmRootTerms, "btnCancel");
			update.ConfirmRootTermCancel = Add(go, "ConfirmRootTermCancel");
			Add<UIButton>(update.ConfirmRootTermCancel, "btnOK");
			// All three windows start hidden so the tests can see CheckCaution and the buttons
			// open and close them.
			foreach (GameObject root in new[] { update.ConfirmRootCaution, update.ConfirmRootTerms, update.ConfirmRootTermCancel })
				root.SetActive(false);
			foreach (string desc in terms)
				update.Terms.Add(new TGUpdate.TermsInfo { Desc = desc, url = "http://notice-cdn.example/" });
			update.enabled = false;
			go.SetActive(true);
			return update;
		}

		// Needs a ProjectReference to stubs/Player (as StartTests does): the start runs against the
		// server stand-in, whose version file names 1.4.0.2.
		[Fact]
		public void AnOlderClientStopsAtTheVersionCheckAndAsksForTheNewApp()
		{
			// ClientVersion is static and shared by every test, so it is put back in finally even
			// when an assert fails.
			string saved = TGGlobal.ClientVersion;
			try
			{
				TGGlobal.ClientVersion = "1.4.0.1";
				string data = Path.Combine(Path.GetTempPath(), "accounthome-" + Guid.NewGuid().ToString("N"));
				Player.Program.Run(new Player.Options { DataFolder = data, Frames = 3000, Seconds = 60 });

				string message = Localization.Get("UIMsgInvalidClientVersion");
				Assert.Equal(message, TGUpdate.Instance.StateLabel.text);
				Assert.Equal(message, Find(TGUpdate.Instance.ConfirmRoot, "lblDownInfo").GetComponent<UILabel>().text);
				// the terms were agreed, but nothing was downloaded and the game did not start
				Assert.Equal(1, PlayerPrefs.GetInt("FinishCheckCaution", 0));
				// Default 1 with an expected 1 passes whether the key was never written or was
				// left at 1, either of which means the download never cleared it.
				Assert.Equal(1, PlayerPrefs.GetInt("FirstDownload", 1));
				Assert.False(TGUpdate.Instance.IsSceneChanged);
				Assert.Null(TGMasterInfos.Instance);
				Directory.Delete(data, true);
			}
			finally
			{
				TGGlobal.ClientVersion = saved;
				// Put back to false after the run, as later tests read their strings through
				// Localization.
				Localization.UseGlobalLangPackOnly = false;
			}
		}

		// One HTTP answer on a connection: the request is read to its end, the body sent, the
		// connection closed.
		static void AnswerOnce(TcpClient client, string body)
		{
			// Disposing the client closes the connection once the answer is written, which with
			// Connection: close marks the end of the body.
			using (client)
			{
				NetworkStream stream = client.GetStream();
				string head = "";
				// The head is read one byte at a time up to the blank line that ends it, each byte
				// taken as one char.
				while (!head.EndsWith("\r\n\r\n"))
					head += (char)stream.ReadByte();
				int length = 0;
				foreach (string line in head.Split("\r\n"))
					if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
						length = int.Parse(line.Substring(15).Trim());
				// The request body is read and dropped so the whole request is consumed before the
				// answer is sent.
				for (int i = 0; i < length; i++)
					stream.ReadByte();
				// Content-Length counts the UTF-8 bytes of the body, not its characters.
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(body);
				byte[] answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
				stream.Write(answer, 0, answer.Length);
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		[Fact]
		public void MaintenanceIsShownWithItsPeriodAndTheDeveloperTapsLetTheUpdateGoOn()
		{
			NewWorld();
			TGUpdate update = Updater("Agree to all");
			// The updater builder makes no ConfirmRoot; this one gets the label the maintenance
			// text goes to and an OK wired to OnConfirmOK, and starts hidden so the loop below can
			// wait for it to open.
			update.ConfirmRoot = Add(update.gameObject, "ConfirmRoot");
			Add<UILabel>(update.ConfirmRoot, "lblDownInfo");
			EventDelegate.Add(Add<UIButton>(update.ConfirmRoot, "btnOK").onClick, update.OnConfirmOK);
			update.ConfirmRoot.SetActive(false);

			// the login server of the local setting answers check_server with an emergency maintenance,
			// directly or through the start's proxy (the engine's HTTP client takes the proxy setting
			// once, at its first request, so it is set as the start sets it)
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Player.Program.ProxyPort);
			Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + Player.Program.ProxyPort);
			LitJson.JsonData answer = new LitJson.JsonData();
			answer["ret"] = true;
			// server_info is a JSON text inside the JSON answer; the client turns <br> into a line
			// break and %TIME% into the period, so 10:00 to 12:30 appears as "10:00 ～ 12:30" in
			// the label.
			answer["server_info"] = "{\"is_maintenance\":1,\"type\":1,\"emergency\":\"Emergency maintenance<br>%TIME%\","
				+ "\"start_time\":\"2026-12-13 10:00:00\",\"end_time\":\"2026-12-13 12:30:00\"}";
			// One listener stands for the login server on port 19000 and one for the proxy;
			// whichever the client reaches gives the answer.
			TcpListener[] hosts = { new TcpListener(IPAddress.Loopback, 19000), new TcpListener(IPAddress.Loopback, Player.Program.ProxyPort) };
			try
			{
				foreach (TcpListener host in hosts)
				{
					host.Start();
					// Each listener answers only its first connection, on a pool thread, while the
					// test thread keeps stepping frames.
					host.AcceptTcpClientAsync().ContinueWith(t => AnswerOnce(t.Result, answer.ToJson()));
				}
				// Ten developer taps come before the check; with them, OK on the maintenance
				// window must close it without quitting the application.
				for (int i = 0; i < 10; i++)
					update.ClickDEV();
				update.StartCoroutine("CheckServerStatus");
				// At most 200 frames of 0.05 s; the 10 ms sleep gives the pool thread time to
				// answer between frames, and the loop ends as soon as ConfirmRoot opens.
				for (int i = 0; i < 200 && !update.ConfirmRoot.activeSelf; i++)
				{
					EngineHost.Frame(0.05f);
					System.Threading.Thread.Sleep(10);
				}
			}
			finally
			{
				// The listeners stop whether or not an answer was given, freeing both ports for
				// later tests.
				foreach (TcpListener host in hosts)
					host.Stop();
			}
			Run(0.3f);
			Assert.Equal("Emergency maintenance\n12月13日 (日) 10:00 ～ 12:30", Find(update.ConfirmRoot, "lblDownInfo").GetComponent<UILabel>().text);

			Tap(Find(update.ConfirmRoot, "btnOK"));
			Assert.False(update.ConfirmRoot.activeSelf);
			Assert.False(Application.isQuitting);
		}

		[Fact]
		public void OnAScreenOfTheDefaultRatioTheUpdateShowsNoLetterboxBar()
		{
			NewWorld();
			TGUpdate update = Updater();
			foreach (string side in new[] { "Up", "Down", "Left", "Right" })
				Assert.False(Find(update.gameObject, "letterbox" + side).activeSelf);
		}

		[Fact]
		public void CautionAndTermsMustBeAgreedBeforeTheUpdateGoesOnAndAreNotAskedAgain()
		{
			NewWorld();
			TGUpdate update = Updater("Terms of use", "Privacy policy", "Agree to all");
			update.StartCoroutine("CheckCaution");
			Run(0.5f);

			Assert.True(update.ConfirmRootCaution.activeSelf);
			Tap(Find(update.ConfirmRootCaution, "btnOK"));
			Assert.True(update.ConfirmRootTerms.activeSelf);
			// Passing true includes inactive objects; only the btnCheck buttons are kept, one per
			// term in the order given, so index 2 is the "Agree to all" row.
			UIButton[] checks = Array.FindAll(update.ConfirmRootTerms.GetComponentsInChildren<UIButton>(true), b => b.name == "btnCheck");
			Assert.Equal(3, checks.Length);
			Assert.Equal("Privacy policy", checks[1].transform.parent.Find("lblDesc").GetComponent<UILabel>().text);
			GameObject ok = Find(update.ConfirmRootTerms, "btnOK");

			// OK stays off until every real term is checked; cancelling brings the terms back unchecked
			Tap(checks[0].gameObject);
			// One of the two real terms checked leaves OK off; checking the second turns it on
			// without the all row being checked.
			Assert.False(ok.GetComponent<UIButton>().isEnabled);
			Tap(checks[1].gameObject);
			Assert.True(ok.GetComponent<UIButton>().isEnabled);
			Tap(Find(update.ConfirmRootTerms, "btnCancel"));
			Assert.True(update.ConfirmRootTermCancel.activeSelf);
			Tap(Find(update.ConfirmRootTermCancel, "btnOK"));
			Run(0.3f);
			Assert.True(update.ConfirmRootTerms.activeSelf);
			Assert.False(ok.GetComponent<UIButton>().isEnabled);
			// Default 0: cancelling stored no agreement.
			Assert.Equal(0, PlayerPrefs.GetInt("FinishCheckCaution", 0));

			// the last row checks them all, and the agreement is kept
			Tap(checks[2].gameObject);
			// Checking the last row set Checked on both real terms.
			Assert.True(update.Terms[0].Checked && update.Terms[1].Checked);
			Tap(ok);
			Run(0.3f);
			Assert.False(update.ConfirmRootTerms.activeSelf);
			Assert.Equal(1, PlayerPrefs.GetInt("FinishCheckCaution", 0));
		}

		[Fact]
		public void NicknameIsRefusedWhenEmptyTooLongOrHoldingABadWordWithTheCodesOwnMessage()
		{
			NewWorld();
			// a Resources folder with the project's strings and a bad word list
			string folder = Path.Combine(EngineHost.DataFolder, "Resources");
			foreach (string file in Directory.GetFiles(EngineHost.ResourcesFolder, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(folder, Path.GetRelativePath(EngineHost.ResourcesFolder, file));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(file, to);
			}
			// The list holds one word; "MyBadWord" being refused shows the match ignores case and
			// finds the word inside a longer name.
			File.WriteAllText(Path.Combine(folder, "Table", "ngwords.txt"), "badword\n");
			EngineHost.ResourcesFolder = folder;
			// the list is read once per run; this run's list is read afresh
			typeof(TGChatInspection).GetField("NGWords", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			Localization.language = Localization.SupportLanguage.Japanese;
			Master();
			TGUIMsg msg = MessageBox();

			// the title scene's start screen with its naming window
			GameObject go = Add(null, "TGStart");
			go.SetActive(false);
			Add<Camera>(go, "Scene2DCamera");
			Add(go, "LogoEffect");
			Add<UITexture>(Add(go, "Bg"), "Background").gameObject.AddComponent<BoxCollider>();
			Add<UITexture>(go, "Logo");
			Add<UILabel>(go, "lblCopyright");
			Add<UISprite>(go, "TouchTheScreen");
			Add<UIButton>(go, "btnNewAccount");
			Add<UIButton>(go, "btnLinkAccout");
			Add(go, "LinkAccount");
			Add<UIButton>(Add(go, "SelPlatformRoot"), "btnLinkGuest");
			Add<UIButton>(Add(go, "GuestLogin"), "btnLogin");
			GameObject naming = Add(go, "UIWnd_Naming_Popup");
			UIInput input = Add<UIInput>(naming, "Input_Name");
			Add<UIButton>(naming, "btn_Decision");
			Add<UIButton>(naming, "btn_Data_Succession");
			Type startType = game.GetType("TGStart");
			// Added by Type on the inactive object, so its Awake waits until go is switched on
			// with the window's children in place.
			Behaviour start = (Behaviour)go.AddComponent(startType);
			startType.GetField("Scene2DCamera").SetValue(start, Find(go, "Scene2DCamera").GetComponent<Camera>());
			startType.GetField("LogoEffect").SetValue(start, Find(go, "LogoEffect"));
			// only the naming window is used here, not the title's own Start
			start.enabled = false;
			go.SetActive(true);
			GameObject decide = Find(naming, "btn_Decision");

			// One message serves for both: "  " holds only spaces, and "ElevenChars" is 11
			// letters, so the longest name allowed is shorter than that.
			string tooShortOrLong = Localization.Get("UIWndLimitCreateNickName");
			input.value = "  ";
			Tap(decide);
			Assert.Equal(tooShortOrLong, Shown(msg));
			input.value = "ElevenChars";
			Tap(decide);
			Assert.Equal(tooShortOrLong, Shown(msg));

			string badWord = Localization.Get("UINGWordFilter");
			input.value = "MyBadWord";
			Tap(decide);
			Assert.Equal(badWord, Shown(msg));
			// A refusal for a bad word also clears the entry.
			Assert.Equal(string.Empty, input.value);
			input.value = "Bob's";
			// An apostrophe gets the bad-word message too, as a hyphen does in the link code
			// password.
			Tap(decide);
			Assert.Equal(badWord, Shown(msg));
		}

		[Fact]
		public void MessageBoxQueuesMessagesAndAMoreImportantOneGoesFirst()
		{
			NewWorld();
			TGUIMsg msg = MessageBox();
			string order = "";
			msg.ShowMsg(string.Empty, "MsgFirst", TGUIMsg.MsgType.OK, () => order += "1");
			msg.ShowMsg(string.Empty, "MsgSecond", TGUIMsg.MsgType.OK, () => order += "2");
			// The first message shows at once; the second waits in the queue.
			Assert.Equal("MsgFirst", msg.LabelMsg.text);

			// the same message again is not queued twice; an important one replaces the shown one
			msg.ShowMsg(string.Empty, "MsgFirst", TGUIMsg.MsgType.OK, () => order += "x");
			// The trailing 1 is what lifts this message above the shown one; "Go" and "Stay" label
			// the red and blue buttons.
			msg.ShowMsg(string.Empty, "MsgUrgent", TGUIMsg.MsgType.OK_CANCEL, () => order += "U", null, "Go", "Stay", 1);
			Assert.Equal("MsgUrgent", msg.LabelMsg.text);
			Assert.True(msg.OkCancelRoot.activeSelf);
			Assert.False(msg.OkRoot.activeSelf);
			Assert.Equal("Go", Find(Find(msg.OkCancelRoot, "btn_RED"), "lbl_text (1)").GetComponent<UILabel>().text);

			// Accepting the urgent box runs its callback and brings back the message it replaced.
			Tap(Find(msg.OkCancelRoot, "btn_RED"));
			Assert.Equal("MsgFirst", msg.LabelMsg.text);
			Tap(Find(msg.OkRoot, "btn_OK"));
			Assert.Equal("MsgSecond", msg.LabelMsg.text);
			Tap(Find(msg.OkRoot, "btn_OK"));
			Assert.False(msg.IsShow());
			// "x" never ran, as the duplicate was dropped; the callbacks ran in the order the
			// boxes were closed.
			Assert.Equal("U12", order);
		}

		[Fact]
		public void SettingsWindowSavesTheChoicesAndTheNextRunReadsThemBack()
		{
			NewWorld();
			Master();
			Type settingsType = game.GetType("TGSettings");
			Component settings = Add(null, "Settings").AddComponent(settingsType);
			GameObject go = Add(null, "UISetting");
			go.SetActive(false);
			Add(go, "root");
			Add(go, "AuthKey");
			UIScrollBar bgm = Add<UIScrollBar>(go, "sprBgmBG");
			Add<UIScrollBar>(go, "sprEffectBG");
			Add<UIScrollBar>(go, "sprVoiceBG");
			foreach (string name in new[] { "btnFastest", "btnNormal", "btnFantastic", "btnBattleMT", "btnBattleHAT", "btnBattleAT",
				"btnNormalSpeed", "btnFastSpeed", "btnFastestSpeed" })
				Add<UIButton>(go, name);
			GameObject adv = Add(go, "ADVRoot");
			foreach (string name in new[] { "btnNormal", "btnFast", "btnSkip" })
				Add<UIButton>(adv, name);
			Add<UILabel>(Add<UISprite>(go, "IDRow").gameObject, "lblID");
			Add<UILabel>(Add<UISprite>(go, "AuthKeyRow").gameObject, "lblAuthKey");
			// Added last, so when go switches on TGUISetting wakes with all its buttons, bars and
			// rows present.
			go.AddComponent<TGUISetting>();
			go.SetActive(true);

			Assert.Equal("GU1234ABCD", Find(go, "lblID").GetComponent<UILabel>().text);
			Tap(Find(go, "btnBattleAT"));
			// A chosen option is shown by turning its button off.
			Assert.False(Find(go, "btnBattleAT").GetComponent<UIButton>().isEnabled);
			Tap(Find(adv, "btnSkip"));
			Assert.False(Find(adv, "btnSkip").GetComponent<UIButton>().isEnabled);
			Assert.True(Find(go, "btnNormal").GetComponent<UIButton>().isEnabled);
			Tap(Find(go, "btnFastSpeed"));
			// Setting the bar's value changes the sound manager's volume at once.
			bgm.value = 0.8f;
			Assert.Equal(0.8f, TGSoundManager.Instance.BGMVolume);

			// the next run: a new world over the same PlayerPrefs file
			EngineHost.Reset();
			settings = Add(null, "Settings").AddComponent(settingsType);
			Assert.Equal(true, Field(settings, "IsSettingPlay"));
			Assert.Equal(true, Field(settings, "IsSettingAuto"));
			// btnSkip is the third of Normal, Fast and Skip, counted from 0, so it is stored as 2.
			Assert.Equal(2, Field(settings, "IsFastADV"));
			// btnFastSpeed is the second of the three battle speeds, stored as 1.
			Assert.Equal(1, Field(settings, "IsFastBattle"));
			Assert.Equal(0.8f, TGSoundManager.Instance.BGMVolume);

			// a new account's reset: battle choices back to manual, pushes on
			settingsType.GetMethod("Reset").Invoke(settings, null);
			Assert.Equal(false, Field(settings, "IsSettingAuto"));
			Assert.Equal(0, Field(settings, "IsFastADV"));
			Assert.Equal(true, Field(settings, "IsAPBPPush"));
		}

		[Fact]
		public void LinkCodePasswordIsRefusedUnlessBothEntriesMatchAndItIsSixToTwelveLettersOrDigits()
		{
			NewWorld();
			Master();
			TGUIMsg msg = MessageBox();
			GameObject go = Add(null, "UIWnd_LinkAccount");
			go.SetActive(false);
			Add(go, "root");
			Add<UIButton>(go, "btn_TORVATRALink");
			Add<UIButton>(go, "btn_LinkCode");
			GameObject popup = Add(go, "PasswordPopup");
			UIInput first = Add<UIInput>(popup, "sprSearchInput");
			UIInput second = Add<UIInput>(popup, "sprSearchInput (1)");
			Add<UIButton>(popup, "Btn_Regist");
			Add<UIButton>(popup, "Btn_Close");
			GameObject view = Add(go, "ViewLinkCode");
			Add<UILabel>(view, "lblSearchInput");
			Add<UIButton>(view, "Btn_OK");
			Add<UIButton>(view, "Btn_ReLinkCode");
			go.AddComponent<TGUIWndLinkAccount>();
			go.SetActive(true);
			// The window's Awake hides both the password popup and the code view.
			Assert.False(popup.activeSelf);
			Assert.False(view.activeSelf);

			// the shown code (as an answer with a code opens it); asking for a new one opens the
			// password entry with the code's warning
			view.SetActive(true);
			Tap(Find(view, "Btn_ReLinkCode"));
			Assert.True(popup.activeSelf);
			// Shown also closes the warning, so the first case starts with no box open.
			Assert.Equal(Localization.Get("UIRegistLinkCodeWarning"), Shown(msg));

			// Each case is the two entries and the message key expected: a mismatch, 5 characters,
			// 13 characters, a space and a hyphen, so 6 to 12 letters or digits is what passes.
			string[][] cases =
			{
				new[] { "abc123", "abc124", "UIPasswordNotMatched" },
				new[] { "abc12", "abc12", "UIPasswordLenthWarning" },
				new[] { "abcdefghi1234", "abcdefghi1234", "UIPasswordLenthWarning" },
				new[] { "abc 123", "abc 123", "UIPasswordNotEmpty" },
				new[] { "abc-123", "abc-123", "UINGWordFilter" },
			};
			foreach (string[] c in cases)
			{
				first.value = c[0];
				second.value = c[1];
				Tap(Find(popup, "Btn_Regist"));
				Assert.Equal(Localization.Get(c[2]), Shown(msg));
				// The popup stays open after every refusal, so the next case reuses it.
				Assert.True(popup.activeSelf);
			}
		}

		static GameObject Menu()
		{
			GameObject go = Add(null, "UIWnd_Menu");
			go.SetActive(false);
			Add(go, "root");
			GameObject buttons = Add<UIGrid>(Add<UIScrollView>(go, "ScrollView").gameObject, "Buttons").gameObject;
			// Five menu buttons, each with the lbl_text label the menu fills.
			foreach (string name in new[] { "btn_Notice", "btn_Setting", "btn_PushNAccount", "btn_LinkAccount", "btn_GoTitle" })
				Add<UILabel>(Add<UIButton>(buttons, name).gameObject, "lbl_text");
			go.AddComponent<TGUIWndMenu>();
			go.SetActive(true);
			return go;
		}

		[Fact]
		public void MenuOffersTheTermsFromTheUpdateAndTheLinkEntryOnlyToAGuest()
		{
			NewWorld();
			// The updater is made before the menu so the menu can read its terms.
			Updater("Terms of use", "Privacy policy", "Agree to all");
			TGMasterInfos master = Master();
			TGUIMsg msg = MessageBox();
			GameObject go = Menu();
			GameObject buttons = Find(go, "Buttons");

			Assert.True(Find(go, "btn_LinkAccount").activeSelf);
			Assert.False(Find(go, "btn_Notice").activeSelf);
			// Without the true argument only active buttons are found, so btn_Notice, which is
			// hidden, is not among the labels.
			string[] labels = Array.ConvertAll(buttons.GetComponentsInChildren<UIButton>(), b => b.transform.Find("lbl_text").GetComponent<UILabel>().text);
			Assert.Equal(new[] { "Terms of use", "Privacy policy", Localization.Get("UINotice"), Localization.Get("UIMenuHelp"), Localization.Get("UIMenuContactUs") },
				labels[^5..]);

			// going back to the title asks first; No keeps the player here
			Tap(Find(go, "btn_GoTitle"));
			Assert.Equal(Localization.Get("UIMsgMainTitleMove"), msg.LabelMsg.text);
			Tap(Find(msg.OkCancelRoot, "btn_Blue"));
			Assert.False(msg.IsShow());

			// Only a menu built after the platform changes is checked; the first menu is not
			// looked at again.
			master.AccountPlatform = TGEnums.TGAccoutPlatform.TORVATRA;
			Assert.False(Find(Menu(), "btn_LinkAccount").activeSelf);
		}

		[Fact]
		public void LoginRewardsAreReadFromTheLoginAnswerAndAClaimUpdatesTheSameEntry()
		{
			NewWorld();
			TGLoginReward rewards = Add(null, "Globals").AddComponent<TGLoginReward>();
			// as TGStart hands on the login answer's login_reward_table and login_reward
			rewards.SetLoginRewardTable("[" +
				"{\"$\":{\"Index\":\"1\",\"Name\":\"Daily\",\"NameSID\":\"LR_Daily\"},\"Type\":[{\"_\":\"Daily\"}]," +
				"\"Reward\":[{\"RewardType\":[{\"_\":\"Gold\"}],\"Count\":[\"1000\"]},{\"RewardType\":[{\"_\":\"Item\"}],\"Value\":[\"501\"],\"Count\":[\"2\"]}]}," +
				"{\"$\":{\"Index\":\"2\",\"Name\":\"Daily2\",\"NameSID\":\"LR_Daily2\"},\"Type\":[{\"_\":\"Daily\"}],\"Reward\":[]}," +
				"{\"$\":{\"Index\":\"3\",\"Name\":\"Event\",\"NameSID\":\"LR_Event\"},\"Period\":[{\"Start\":[\"1201\"],\"End\":[\"1231\"],\"M_Start\":[\"12\"]}]," +
				"\"Type\":[{\"_\":\"Event\"}],\"Reward\":[{\"RewardType\":[{\"_\":\"GodStone\"}],\"Count\":[\"5\"]}]}]");
			// One claimed daily reward (type 1, table 1) with id 70; the claim below is matched to
			// it by that id and kind.
			rewards.SetLoginRewards("[{\"id\":70,\"type\":1,\"rewardid\":1,\"reward\":1,\"time\":\"2026-12-12 10:00:00\"}]");

			// only the first table of a kind counts
			TGLoginReward.LoginRewardTable daily = rewards.LoginRewardsDict[TGEnums.LoginEventType.Daily];
			Assert.Equal(1, daily.Index);
			Assert.Equal(2, daily.Rewards.Count);
			// The gold reward has no Value element, and a missing value reads as -1.
			Assert.Equal(-1, daily.Rewards[0].Value);
			Assert.Equal(501, daily.Rewards[1].Value);
			// The daily table has no Period, so its start reads as -1; the event table's "1201"
			// reads as 1201.
			Assert.Equal(-1, daily.Period.Start);
			Assert.Equal(1201, rewards.LoginRewardsDict[TGEnums.LoginEventType.Event].Period.Start);

			// the home screen's claim: the answer updates the player's daily entry in place
			TGLoginReward.LoginReward claimed = rewards.UpdateLoginReward("{\"id\":70,\"type\":1,\"reward\":3,\"time\":\"2026-12-13 10:00:00\"}");
			Assert.Same(rewards.GetLoginRewardByType(TGEnums.LoginEventType.Daily), claimed);
			Assert.Equal(3, claimed.Reward);
			Assert.Equal(13, claimed.LastTime.Day);
			// Still one entry: the claim changed the existing one instead of adding another.
			Assert.Single(rewards.LoginRewards);
		}

		[Fact]
		public void AClaimForARewardNotYetListedIsAddedAsItsKind()
		{
			NewWorld();
			TGLoginReward rewards = Add(null, "Globals").AddComponent<TGLoginReward>();
			// the server's login answer listed no claimed rewards, so the first claim adds its entry
			TGLoginReward.LoginReward claimed = rewards.UpdateLoginReward("{\"id\":71,\"type\":1,\"reward\":1,\"time\":\"2026-12-13 10:00:00\"}");
			Assert.Same(claimed, rewards.GetLoginRewardByType(TGEnums.LoginEventType.Daily));
		}

		[Fact]
		public void GlobalNotificationsStackNewestBelowAndGoAwayAfterTheirLifeTime()
		{
			NewWorld();
			GameObject go = Add(null, "Notification");
			go.SetActive(false);
			TGGlobalNotification notes = go.AddComponent<TGGlobalNotification>();
			// ParentPanel is set before go is switched on, so the component's Awake already has
			// it.
			notes.ParentPanel = Add<UIPanel>(go, "ParentPanel");
			go.SetActive(true);

			// The text is a localization key: the label shows its string, while "Second", which
			// has no entry, shows as given.
			notes.AddNotification("UIMsgErrCheckServer", Color.red);
			notes.AddNotification("Second", Color.white);
			Assert.Equal(2, notes.ParentPanel.transform.childCount);
			// Index 0 is the newest; older ones move to higher indexes.
			Assert.Equal("Second", notes.Notifications[0].label.text);
			Assert.Equal(Localization.Get("UIMsgErrCheckServer"), notes.Notifications[1].label.text);
			Assert.Equal(Color.red, notes.Notifications[1].label.color);
			// The older note has moved up to make room for the newer one below it.
			Assert.True(notes.Notifications[1].label.transform.localPosition.y >= 30);

			// Half a second past LifeTime, every note is gone from the list and its object from
			// the panel.
			Run(notes.LifeTime + 0.5f);
			Assert.Empty(notes.Notifications);
			Assert.Equal(0, notes.ParentPanel.transform.childCount);
		}
	}
}
