// Stands in for the Unity player's scene files: builds, for each scene the game loads, the objects
// and components the game's scripts reach, with the serialized references an inspector would hold
// (a field is joined to the object of the same name), and no art. Components are named by type
// name, so a scene still builds while parts of the game are missing from it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Player
{
	static class Scenes
	{
		static readonly Assembly game = typeof(UIButton).Assembly;
		static readonly Assembly engine = typeof(GameObject).Assembly;
		static readonly Dictionary<string, GameObject> named = new Dictionary<string, GameObject>();

		public static void Reset()
		{
			named.Clear();
		}

		static readonly List<TGTableBase> tables = new List<TGTableBase>();

		// The table assets the build carries (each TG*Table, filled from its XML as the editor
		// fills it); loading them makes each table's Instance.
		static void LoadTables()
		{
			tables.Clear();
			foreach (Type type in game.GetTypes())
				if (type.IsSubclassOf(typeof(TGTableBase)) && !type.IsAbstract)
				{
					TGTableBase table = (TGTableBase)ScriptableObject.CreateInstance(type);
					try
					{
						table.PopulateDataTable();
					}
					catch (Exception e)
					{
						Console.WriteLine("[player] table " + type.Name + " not filled: " + e.Message);
					}
					tables.Add(table);
				}
		}

		// The first scene: the splash with the updater, and the managers they reach.
		public static void Splash()
		{
			LoadTables();
			Build(
				"Managers:TGDontDestroyOnLoad,RalnoNorInterface,TGWWW,TGQualitySelector,TGSoundManager",
				"TGUpdate:TGUpdate",
				"TGUpdate/letterboxUp", "TGUpdate/letterboxDown", "TGUpdate/letterboxLeft", "TGUpdate/letterboxRight",
				"TGUpdate/DownloadGuage:UISlider",
				"TGUpdate/StateLabel:UILabel",
				"TGUpdate/CliInfoLabel:UILabel",
				"-TGUpdate/ConfirmRoot", "TGUpdate/ConfirmRoot/lblDownInfo:UILabel", "TGUpdate/ConfirmRoot/btnOK:UIButton",
				"-TGUpdate/ConfirmRootAll", "TGUpdate/ConfirmRootAll/lblDownInfo:UILabel", "TGUpdate/ConfirmRootAll/btnOK:UIButton", "TGUpdate/ConfirmRootAll/btnAll:UIButton",
				"-TGUpdate/ConfirmRootCaution", "TGUpdate/ConfirmRootCaution/lblCautionInfo:UILabel", "TGUpdate/ConfirmRootCaution/btnOK:UIButton",
				"-TGUpdate/ConfirmRootTerms", "TGUpdate/ConfirmRootTerms/Grid:UIGrid",
				"TGUpdate/ConfirmRootTerms/Grid/Term", "TGUpdate/ConfirmRootTerms/Grid/Term/lblDesc:UILabel",
				"TGUpdate/ConfirmRootTerms/Grid/Term/btnCheck:UIButton", "-TGUpdate/ConfirmRootTerms/Grid/Term/btnCheck/srCheckBoxChecked:UISprite",
				"TGUpdate/ConfirmRootTerms/Grid/Term/btnDetail:UIButton",
				"TGUpdate/ConfirmRootTerms/btnOK:UIButton,UITexture", "TGUpdate/ConfirmRootTerms/btnCancel:UIButton",
				"-TGUpdate/ConfirmRootTermCancel", "TGUpdate/ConfirmRootTermCancel/btnOK:UIButton",
				"-TGUpdate/ConfirmRootQuit", "TGUpdate/ConfirmRootQuit/btnOK:UIButton", "TGUpdate/ConfirmRootQuit/btnNo:UIButton",
				"TGSplash:TGSplash",
				"TGSplash/TORVATRALogo:UITexture", "TGSplash/DMMBG:UITexture",
				"TGSplash/ElrivexLogo", "TGSplash/ElrivexLogo/ElrivexLogoAni:Animator",
				"TGSplash/ElrivexBG:UITexture", "TGSplash/ElrivexCI:AudioSource", "TGSplash/SplashVoice:TGSplashVoice");

			// The inspector's settings of the updater: the local server, and the update scene's
			// string packs, one per Localization.SupportLanguage.
			TGUpdate update = Object("TGUpdate").GetComponent<TGUpdate>();
			update.ServerType = TGGlobal.TGServerType.LOCAL_SERVER;
			Array languages = Enum.GetValues(typeof(Localization.SupportLanguage));
			update.UpdateSceneLocalizationAssets = new TextAsset[languages.Length];
			for (int i = 0; i < languages.Length; i++)
				update.UpdateSceneLocalizationAssets[i] = Resources.Load("UpdateStrings/" + languages.GetValue(i)) as TextAsset;
			// The buttons the scene joins to the updater's handlers.
			OnClick("ConfirmRoot/btnOK", update, "OnConfirmOK");
			OnClick("ConfirmRootAll/btnOK", update, "OnConfirmOK");
			OnClick("ConfirmRootAll/btnAll", update, "OnConfirmAllOK");
			Activate("Managers", "TGUpdate", "TGSplash");
		}

		// The init scene: one object holding the game's managers, the tables and the common
		// windows (TGSceneManager keeps it across scenes, and a logout destroys it and loads this
		// scene again), and the title.
		public static void Init()
		{
			Build(
				"Globals:TGMasterInfos,TGMasterLocationInfo,TGSceneManager,TGWndOpenHelper,TGWWWPacketHandler,TGEventManager,"
					+ "TGEventDungeonManager,TGFieldEventManager,TGEquipments,TGHeroes,TGBagage,TGBoostItem,TGDungeonReward,TGLoginReward,TGAchievement,"
					+ "TGFormation,TGStageInfos,TGHolyTownManager,TGTCPCommunity,TGSettings,TGGlobalNotification,TGDMMHandler,TGWebPageHandler",
				"Globals/Tables",
				"Globals/MainUICamera:Camera,UICamera", "Globals/ParentPanel:UIPanel",
				"Globals/UIMsg:TGUIMsg",
				"-Globals/UIMsg/MsgRoot", "Globals/UIMsg/MsgRoot/MsgBoxRoot", "Globals/UIMsg/MsgRoot/LabelMsg:UILabel", "Globals/UIMsg/MsgRoot/lbl_text (4):UILabel",
				"Globals/UIMsg/MsgRoot/spr_Bg:UISprite", "Globals/UIMsg/MsgRoot/btn_Close:UIButton",
				"Globals/UIMsg/MsgRoot/OkRoot", "Globals/UIMsg/MsgRoot/OkRoot/btn_OK:UIButton",
				"Globals/UIMsg/MsgRoot/OkCancelRoot", "Globals/UIMsg/MsgRoot/OkCancelRoot/btn_RED:UIButton", "Globals/UIMsg/MsgRoot/OkCancelRoot/btn_RED/lbl_text (1):UILabel",
				"Globals/UIMsg/MsgRoot/OkCancelRoot/btn_Blue:UIButton", "Globals/UIMsg/MsgRoot/OkCancelRoot/btn_Blue/lbl_text (1):UILabel",
				"Globals/UIMsg/MsgRoot/YesNoRoot", "Globals/UIMsg/MsgRoot/AlterRoot", "Globals/UIMsg/MsgRoot/HeroExceed", "Globals/UIMsg/MsgRoot/OtherExceed",
				"Globals/UIMsg/MsgRoot/MoneyView", "Globals/UIMsg/MsgRoot/MoneyView/stone:UISprite", "Globals/UIMsg/MsgRoot/MoneyView/lbl_stonecount:UILabel",
				"Globals/WaitRing:TGWaitRing",
				"-Globals/WaitRing/RingPanel", "Globals/WaitRing/RingPanel/RingImgRoot", "Globals/WaitRing/RingPanel/LabelRoot", "Globals/WaitRing/RingPanel/LabelRoot/RingInfo:UILabel",
				"Globals/ScreenTransition:TGScreenTransition", "-Globals/ScreenTransition/TransitionRoot:UIPanel",
				"Globals/ScrLoading:TGUIWndScrLoading",
				"Globals/ScrLoading/BlockRoot", "Globals/ScrLoading/ImgRoot:UIPanel", "Globals/ScrLoading/ImgRoot/StartAnimation:SkeletonAnimation",
				"Globals/ScrLoading/ImgRoot/sprRank:UISprite", "Globals/ScrLoading/ImgRoot/sprCharacter:TGUICharIllust", "Globals/ScrLoading/ImgRoot/sprIcon_HeroJob:UISprite",
				"Globals/ScrLoading/ImgRoot/sprIcon_Simbol:UISprite", "Globals/ScrLoading/ImgRoot/lblName:UILabel", "Globals/ScrLoading/ImgRoot/Tip_Bar",
				"Globals/ScrLoading/ImgRoot/Tip_Bar/lblTIP", "Globals/ScrLoading/ImgRoot/Tip_Bar/lblTIP/text:UILabel",
				"Globals/ScrLoading/ImgRoot/downloading", "Globals/ScrLoading/ImgRoot/downloading/guage:UISprite",
				"Globals/ScrLoading/ImgRoot/grp_Loading:UISlider", "Globals/ScrLoading/ImgRoot/grp_Loading/lblLoadingProgress:UILabel",
				"Globals/ScrLoading/ImgRoot/StartBG", "Globals/ScrLoading/ImgRoot/Normal", "Globals/ScrLoading/ImgRoot/GachaBG", "Globals/ScrLoading/ImgRoot/RaidLoading");

			TGUIMsg msg = Object("UIMsg").GetComponent<TGUIMsg>();
			OnClick("OkRoot/btn_OK", msg, "OnOk");
			OnClick("OkCancelRoot/btn_RED", msg, "OnOk");
			OnClick("OkCancelRoot/btn_Blue", msg, "OnCancel");
			OnClick("btn_Close", msg, "OnCancel");

			// The validator of the table assets.
			named["Globals/Tables"].AddComponent<TGTableValidator>().Tables.AddRange(tables);
			Activate("Globals");
			Title();
		}

		// The title: the start screen with its account windows.
		public static void Title()
		{
			Build(
				"TGStart:TGStart,UIPanel",
				"TGStart/StartUIRoot", "TGStart/LogoEffect", "TGStart/Scene2DCamera:Camera", "TGStart/EnterPanel:UIPanel",
				"TGStart/Bg", "TGStart/Bg/Background:UITexture,UIButton",
				"TGStart/Logo:UITexture", "TGStart/lblCopyright:UILabel", "TGStart/TouchTheScreen:UISprite",
				"TGStart/btnNewAccount:UIButton", "TGStart/btnLinkAccout:UIButton",
				"-TGStart/LinkAccount",
				"-TGStart/SelPlatformRoot", "TGStart/SelPlatformRoot/btnLinkGuest:UIButton",
				"-TGStart/GuestLogin", "TGStart/GuestLogin/btnLogin:UIButton", "TGStart/GuestLogin/InputID:UIInput", "TGStart/GuestLogin/InputAuthKey:UIInput",
				"-TGStart/UIWnd_Naming_Popup", "TGStart/UIWnd_Naming_Popup/Input_Name:UIInput",
				"TGStart/UIWnd_Naming_Popup/btn_Decision:UIButton", "TGStart/UIWnd_Naming_Popup/btn_Data_Succession:UIButton",
				"-TGStart/EndServicePopup_1", "TGStart/EndServicePopup_1/btnOK:UIButton",
				"-TGStart/EndServicePopup_2", "TGStart/EndServicePopup_2/btnOK:UIButton", "TGStart/EndServicePopup_2/UIEndService2Content:UILabel",
				"TGStart/TORVATRALink:TGDMMLink",
				"TGStart/TORVATRALink/btn_dmmlink:UIButton", "TGStart/TORVATRALink/btn_torvatra:UIButton",
				"TGStart/TORVATRALink/btn_linkcode:UIButton", "TGStart/TORVATRALink/btn_loginlinkcode:UIButton",
				"-TGStart/TORVATRALink/TORVATRAConnectPopup", "TGStart/TORVATRALink/TORVATRAConnectPopup/btn_close:UIButton",
				"-TGStart/TORVATRALink/TORVATRAAccountPopup", "TGStart/TORVATRALink/TORVATRAAccountPopup/btn_close:UIButton",
				"-TGStart/TORVATRALink/TORVATRAInputLinkCodePopup", "TGStart/TORVATRALink/TORVATRAInputLinkCodePopup/btn_close:UIButton");
			OnClick("Bg/Background", Object("TGStart").GetComponent(game.GetType("TGStart")), "OnStart");
			Activate("TGStart");
		}

		// ---- building ----

		// Each spec is "path:Component,Component"; a leading '-' makes the last object start inactive.
		static void Build(params string[] specs)
		{
			foreach (string spec in specs)
			{
				bool inactive = spec.StartsWith("-");
				string[] parts = spec.TrimStart('-').Split(new[] { ':' }, 2);
				string[] path = parts[0].Split('/');
				Transform parent = null;
				GameObject go = null;
				for (int i = 0; i < path.Length; i++)
				{
					string key = string.Join("/", path, 0, i + 1);
					if (!named.TryGetValue(key, out go) || !go)
					{
						go = new GameObject(path[i]);
						// roots stay inactive until the whole scene is built and joined
						if (parent == null)
							go.SetActive(false);
						else
							go.transform.parent = parent;
						named[key] = go;
					}
					parent = go.transform;
				}
				if (inactive)
					go.SetActive(false);
				if (parts.Length > 1)
					foreach (string typeName in parts[1].Split(','))
					{
						Type type = game.GetType(typeName) ?? engine.GetType("UnityEngine." + typeName);
						if (type == null)
						{
							Console.WriteLine("[player] scene: no component type " + typeName + " (" + parts[0] + ")");
							continue;
						}
						go.AddComponent(type);
						// NGUI buttons take their taps through a collider
						if (type == typeof(UIButton))
							go.AddComponent<BoxCollider>();
					}
			}
		}

		// Joins the scene's serialized references by name, then wakes the roots in order.
		static void Activate(params string[] roots)
		{
			foreach (string root in roots)
				foreach (Component c in named[root].GetComponentsInChildren<Component>(true))
					if (c != null && c.GetType().Name.StartsWith("TG"))
						Join(c, root);
			foreach (string root in roots)
				named[root].SetActive(true);
		}

		static void Join(Component c, string root)
		{
			for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
						continue;
					bool isObject = f.FieldType == typeof(GameObject);
					if (!isObject && !typeof(Component).IsAssignableFrom(f.FieldType))
						continue;
					if (f.GetValue(c) as UnityEngine.Object)
						continue;
					GameObject go = Find(root, f.Name);
					if (go == null)
						continue;
					object value = isObject ? (object)go : go.GetComponent(f.FieldType);
					if (value as UnityEngine.Object)
						f.SetValue(c, value);
				}
		}

		// An object of the scene by name: first under the root, then anywhere built.
		static GameObject Find(string root, string name)
		{
			foreach (Transform t in named[root].GetComponentsInChildren<Transform>(true))
				if (t.name == name)
					return t.gameObject;
			foreach (KeyValuePair<string, GameObject> p in named)
				if (p.Value && p.Value.name == name)
					return p.Value;
			return null;
		}

		// The windows a player sees open and close: the popups and confirm roots of every scene.
		public static List<GameObject> Windows()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in named.Values)
				if (go && (go.name.StartsWith("ConfirmRoot") || go.name.Contains("Popup") || go.name == "MsgRoot"
					|| go.name == "SelPlatformRoot" || go.name == "GuestLogin" || go.name == "LinkAccount"))
					list.Add(go);
			return list;
		}

		public static GameObject Object(string path)
		{
			foreach (KeyValuePair<string, GameObject> p in named)
				if (p.Value && (p.Key == path || p.Key.EndsWith("/" + path)))
					return p.Value;
			return null;
		}

		static void OnClick(string button, Component target, string method)
		{
			GameObject go = Object(button);
			if (go && target is MonoBehaviour mb)
				go.GetComponent<UIButton>().onClick.Add(new EventDelegate(mb, method));
		}
	}
}
