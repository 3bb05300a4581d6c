using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

class TGStart : MonoBehaviour, TGWeblGL.IWebGLInputHandler
{
	public UIPanel			EnterPanel;
	public GameObject		StartUIRoot;
	public GameObject		LogoEffect;
	public Camera			Scene2DCamera;

	public TGDMMLink		TORVATRALink;

	static WeakReference s_Instance = new WeakReference(null);
	public void SendInputHandler(string inputValue)
	{
		if(NamingInput != null)
			NamingInput.value = inputValue;
	}
	public string GetInputType { get { return "Nick"; } }

	UITexture		TexBackground;
	UITexture		SpriteTitle;
	UILabel			LabelCopyright;
	GameObject		LinkWindow;
	GameObject		SelPlatform;
	GameObject		GuestLogin;
	UISprite		SpriteTouch;
	GameObject		NamingPanel;
	UIInput			NamingInput;
	GameObject		EndServicePopup1;
	GameObject		EndServicePopup2;
	bool			AutoStart;

	[NonSerialized][HideInInspector] public bool AlreadyRequest = false;

	void Awake()
	{
		s_Instance.Target = this;

		Scene2DCamera.enabled = false;
		TexBackground = TGUtil.GetChild(transform, "Bg", "Background").GetComponent<UITexture>();
		LinkWindow = TGUtil.GetChild(transform, "LinkAccount");
		SelPlatform = TGUtil.GetChild(transform, "SelPlatformRoot");
		GuestLogin = TGUtil.GetChild(transform, "GuestLogin");
		SpriteTitle = TGUtil.GetChild(transform, "Logo").GetComponent<UITexture>();
		LabelCopyright = TGUtil.GetChild(transform, "lblCopyright").GetComponent<UILabel>();
		SpriteTouch = TGUtil.GetChild(transform, "TouchTheScreen").GetComponent<UISprite>();

		TweenScale.Begin(TexBackground.gameObject, 10f, new Vector3(1.6f, 1.6f, 1.6f)).ignoreTimeScale = false;
		TexBackground.GetComponent<BoxCollider>().enabled = false;

		TGUtil.GetChild(transform, "btnNewAccount").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnNewAccout"));
		TGUtil.GetChild(transform, "btnLinkAccout").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnLinkAccout"));

		NamingPanel = TGUtil.GetChild(transform, "UIWnd_Naming_Popup");
		NamingInput = TGUtil.GetChild(NamingPanel.transform, "Input_Name").GetComponent<UIInput>();

		TGUtil.GetChild(NamingPanel.transform, "btn_Decision").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnSetName"));
		TGUtil.GetChild(NamingPanel.transform, "btn_Data_Succession").GetComponent<UIButton>().isEnabled = false;
		TGUtil.GetChild(SelPlatform.transform, "btnLinkGuest").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnLinkGuest"));
		TGUtil.GetChild(GuestLogin.transform, "btnLogin").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnValidateAccount"));

		LogoEffect.SetActive(false);
		SelPlatform.SetActive(false);
		GuestLogin.SetActive(false);
		
		TGSoundManager.Instance.ChangeLoginBGM();

		TGMasterInfos.Instance.Identifier = SystemInfo.deviceUniqueIdentifier;
	}

	void OnDestroy()
	{
		if(StartUIRoot)
			UnityEngine.Object.Destroy(StartUIRoot);
	}

	// Use this for initialization
	void Start() 
	{
		TGUIWndScrLoading.Instance.Hide();
		StartRoutine();
	}

	public void StartRoutine()
	{
		AlreadyRequest = false;

		if(TGLoader.Instance == null)
			TGSoundManager.Instance.ChangeBGM(TGGlobal.BGMLogin);

		if ( TGWWW.Instance.AuthKeyFailed)
		{
			AutoStart = false;
			TGWWW.Instance.AuthKeyFailed = false;
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgAuthFail", TGUIMsg.MsgType.OK);
		}

		LinkWindow.SetActive(false);

		SpriteTitle.alpha = 0f;
		LabelCopyright.alpha = 0f;
		SpriteTouch.alpha = 0f;

		StartCoroutine("ShowStartAni");
		LogoEffect.SetActive(true);
	}

	IEnumerator ShowStartAni()
	{
		yield return TGUtil.GetWaitForSeconds(1f);
		TweenAlpha.Begin(SpriteTitle.gameObject, 2f, 1f).ignoreTimeScale = false;
		TweenAlpha.Begin(LabelCopyright.gameObject, 2f, 1f).ignoreTimeScale = false;
		TweenColor.Begin(TexBackground.gameObject, 3f, Color.gray).ignoreTimeScale = false;
		yield return TGUtil.GetWaitForSeconds(3f);

		TGCharsTable.Character voiceCharacter = GetRandomVoiceCharacter();
		if(voiceCharacter == null)
		{
			TweenAlpha.Begin(SpriteTouch.gameObject, 1f, 1f).ignoreTimeScale = false;
			yield return TGUtil.GetWaitForSeconds(0.8f);
			TexBackground.GetComponent<BoxCollider>().enabled = true;
		}
		else
		{
			int voiceid = TGCharsTable.Instance.Characters[voiceCharacter.Base].VoicePass;
			string charactername = TGCharsTable.Instance.Characters[voiceCharacter.Base].VoiceFile;
			string voiceName = string.Format("{0}_{1}/S{2}_F1_002", voiceid.ToString("000"), charactername, voiceid.ToString("000"));
			string path = string.Format("Sound/Voice/{0}", voiceName);

			yield return TGSoundManager.Instance.PreLoadVoice(path, true);
			TGSoundManager.Instance.PlayVoice(voiceCharacter.Base, 2);

			yield return TGUtil.GetWaitForSeconds(1f);

			TweenAlpha.Begin(SpriteTouch.gameObject, 1f, 1f).ignoreTimeScale = false;
			yield return TGUtil.GetWaitForSeconds(0.8f);
			TexBackground.GetComponent<BoxCollider>().enabled = true;
		}

		TORVATRALink.OnActiveLinkBtn();
	}

	public TGCharsTable.Character GetRandomVoiceCharacter()
	{
		int Num = 1;

		foreach(TGCharsTable.Character voiceCharacter in TGCharsTable.Instance.Characters.Values)
		{
			if(string.IsNullOrEmpty(voiceCharacter.VoiceFile))
				continue;

			++Num;
		}

		int pickIndex = UnityEngine.Random.Range(0, Num-1);

		foreach(TGCharsTable.Character voiceCharacter in TGCharsTable.Instance.Characters.Values)
		{
			if(string.IsNullOrEmpty(voiceCharacter.VoiceFile))
				continue;

			if(pickIndex == 0)
				return voiceCharacter;

			pickIndex--;
		}

		return null;
	}

	public void OnStart()
	{
		DoStart();
	}

	public void DoEndServicePopup()
	{
		EndServicePopup1 = TGUtil.GetChild(transform, "EndServicePopup_1");
		EndServicePopup2 = TGUtil.GetChild(transform, "EndServicePopup_2");

		EndServicePopup1.SetActive(true);

		EventDelegate.Set(TGUtil.GetChild(EndServicePopup1.transform, "btnOK").GetComponent<UIButton>().onClick , () => {
			EndServicePopup1.SetActive(false);
			EndServicePopup2.SetActive(true);
		});

		EventDelegate.Set(TGUtil.GetChild(EndServicePopup2.transform, "btnOK").GetComponent<UIButton>().onClick , () => {
			EndServicePopup2.SetActive(false);
			TGBaseHandler<TGDMMHandler>.Instance.OpenContact();
			AlreadyRequest = false;
		});

		TGUtil.GetChild(EndServicePopup2.transform, "UIEndService2Content").GetComponent<UILabel>().text
			= Localization.Format("UIEndService2Content", TGMasterInfos.Instance.NickName,
				TGMasterInfos.Instance.UserUID.ToString(),
				TGMasterInfos.Instance._MasterAndroidSuperGodStone.ToString() + Localization.Get("UICount")
				);
	}

	public void OnNewAccout()
	{
		if (AlreadyRequest)
			return;

		TGWWW.Instance.RequestHttp(new TGPacketCreateGuestAccount(), OnResponseCheckAccout , false);
		AlreadyRequest = true;
	}

	public void OnLinkAccout()
	{
		SelPlatform.SetActive(true);
	}

	public void OnLinkGuest()
	{
		SelPlatform.SetActive(false);
		GuestLogin.SetActive(true);
	}

	public void OnLinkGoogle()
	{
		Debug.Log("link google");

		TGBaseHandler<TGGoogleHandler>.Instance.GoogleLogin();
	}

	public void OnLinkTwitter()
	{
		Debug.Log("link twitter");
		TGBaseHandler<TGTwitterHandler>.Instance.TwitterLogin();
	}

	public void OnLinkS1Guest()
	{
		SLogin("GUEST_ID_PLACEHOLDER_1", "AUTH_KEY_PLACEHOLDER_1");
	}

	public void OnLinkS2Guset()
	{
		SLogin("GUEST_ID_PLACEHOLDER_2", "AUTH_KEY_PLACEHOLDER_2");
	}

	void SLogin(string _id, string _authkey)
	{
		string userID = _id;
		string password = _authkey.ToLower();

		if(userID.Length < 2 || password.Length < 4)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgInvalidArgument", TGUIMsg.MsgType.OK);
			return;
		}

		string head = userID.Substring(0,2).ToUpper();
		string tail = userID.Substring(2).ToLower();
		
		TGWWW.Instance.RequestHttp(new TGPacketValidateAccount(head+tail, password, 0, string.Empty, SystemInfo.deviceName), OnResponseCheckAccout, true);

		SelPlatform.SetActive(false);
		GuestLogin.SetActive(false);
	}

	public void OnValidateAccount()
	{	
		string userID = TGUtil.GetChild(GuestLogin.transform, "InputID").GetComponent<UIInput>().value;
		string password = TGUtil.GetChild(GuestLogin.transform, "InputAuthKey").GetComponent<UIInput>().value.ToLower();

		if(userID.Length < 2 || password.Length < 4)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgInvalidArgument", TGUIMsg.MsgType.OK);
			return;
		}

		string head = userID.Substring(0,2).ToUpper();
		string tail = userID.Substring(2).ToLower();
		
		TGWWW.Instance.RequestHttp(new TGPacketValidateAccount(head+tail, password, 0, string.Empty, SystemInfo.deviceName), OnResponseCheckAccout, true);

		SelPlatform.SetActive(false);
		GuestLogin.SetActive(false);
	}
	
	void DoStart()
	{
		if (AlreadyRequest)
			return;
	
		TweenAlpha.Begin(SpriteTouch.gameObject, 0.3f, 0f);

		if(PlayerPrefs.GetInt("Platform") == 0 || PlayerPrefs.GetInt("Platform") == -1)
		{
			string strUserID = PlayerPrefs.GetString("UserID");
			string strAuthkey = PlayerPrefs.GetString("Authkey");
			int iPlatform = PlayerPrefs.GetInt("Platform", -1);
			if(!string.IsNullOrEmpty(strAuthkey) && !string.IsNullOrEmpty(strUserID) && iPlatform != -1)
			{
				TGWWW.Instance.RequestHttp(new TGPacketValidateAccount(strUserID, strAuthkey, iPlatform, string.Empty, SystemInfo.deviceName), OnResponseCheckAccout, true);
				AlreadyRequest = true;
			}
			else
			{
				OnNewAccout();
			}
		}
		else if(PlayerPrefs.GetInt("Platform") == 1)
		{
			TGBaseHandler<TGDMMHandler>.Instance.TORVATRALogin(true);
		}
	}

	public void OnResponseCheckAccout(bool Success, JsonData RecvJsonData)
	{
		if (!Success || !(bool)RecvJsonData["ret"])
		{
			if (Success && !(bool)RecvJsonData["ret"])
			{
				PlayerPrefs.DeleteAll();
				PlayerPrefs.Save();
			}

			if (RecvJsonData.HasValue("error_string"))
			{
				// 계정이 없을 때 삭제
				if ((string)RecvJsonData["error_string"] == "UIMsgAccountNotExist")
				{
					PlayerPrefs.DeleteAll();
					PlayerPrefs.Save();					
				}
				else if ((string)RecvJsonData["error_string"] == "UIMsgAccountNotExistCode"
					|| (string)RecvJsonData["error_string"] == "InvalidCodeLength"
					|| (string)RecvJsonData["error_string"] == "InvalidPasswordLength")
				{
					TGUIMsg.Instance.ShowMsg(string.Empty, "UIMsgInputLinkCode", TGUIMsg.MsgType.OK);
				}
				else if ((string)RecvJsonData["error_string"] == "preregist")
				{
					TGWndOpenHelper.Instance.ShowConfirmWnd("UIWarrning", "UIMsgErrCheckServer", TGUIMsg.MsgType.OK, () =>
					{ 
						Application.Quit(); 
					});
					return;
				}
				else if((string)RecvJsonData["error_string"] == "maintenance")
				{
					string strMsg = "UIMsgErrCheckServer"; //기본 점검 메시지
					if(RecvJsonData.HasValue("maintenance_msg"))
					{
						strMsg = (string)RecvJsonData["maintenance_msg"]; //점검 사유 메시지
					}

					TGWndOpenHelper.Instance.ShowConfirmWnd("UIWarrning", strMsg, TGUIMsg.MsgType.OK, () =>
					{ 
						Application.Quit(); 
					});
					return;
				}
			}
			AlreadyRequest = false;
			return;
		}

		TORVATRALink.HideLinkButton();


		TGMasterInfos.Instance.SessionKey = (string)RecvJsonData["session_key"];
		JsonData newAccountData = JsonMapper.ToObject((string)RecvJsonData["account_data"]);
		bool isCreated = ((int)newAccountData["iscreated"]) == 0 ? true : false;
		TGMasterInfos.Instance.AccountPlatform = (TGEnums.TGAccoutPlatform)((int)newAccountData["platform"]);
		TGMasterInfos.Instance.UserID = (string)newAccountData["exposeid"];
		TGMasterInfos.Instance.AuthKey = (string)newAccountData["authkey"];
		TGMasterInfos.Instance.UserUID = (long)newAccountData["uid"];

		PlayerPrefs.SetString("UserID", TGMasterInfos.Instance.UserID);
		PlayerPrefs.SetString("Authkey", TGMasterInfos.Instance.AuthKey);
		PlayerPrefs.SetInt("Platform", (int)TGMasterInfos.Instance.AccountPlatform);

		TGWWW.Instance.RequestHttp(new TGPacketLogin(), OnResponseLogin , true);	
	}

	public void SetNickName()
	{
		StartCoroutine(OnSetNickRoutine());
	}

	IEnumerator OnSetNickRoutine()
	{
		TGEventManager.Instance.EnableEventUI();
		TGMasterInfos.Instance.NickName = Localization.Get("FieldUINewbie");
		yield return StartCoroutine(TGADVSystem.Instance.PlayADVCoroutine("mainquest_chapter01_1001a", true));
		TGEventManager.Instance.DisableEventUI();
		
		NamingPanel.SetActive(true);		

		TGUtil.Adjust("0102_play_movie_start");
		Handheld.PlayFullScreenMovie("Kamihora_OP.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
		TGUtil.Adjust("0103_play_movie_end");

		TGUtil.Adjust("0104_input_nick_start");
	}

	public void OnResponseLogin(bool Success, JsonData RecvJsonData)
	{
		if (!Success)
		{
			TGGlobalNotification.Instance.AddNotification("UIMsgErrCheckServer", Color.red);
			AlreadyRequest = false;
			TGDMMLink.Instance.OnActiveLinkBtn();
			return;
		}

		if ((string)RecvJsonData["cmd"] == "error")
		{
			AlreadyRequest = false;
			return;
		}

		bool useCompress = (bool)RecvJsonData["ret"];

		if (useCompress)
		{
			AlreadyRequest = true;
			StartCoroutine(ParseLoginData(RecvJsonData));
		}
	}

	IEnumerator ParseLoginData(JsonData RecvJsonData)
	{
		#region Decrypt MasterRecvData
		JsonData userData = JsonMapper.ToObject((string)RecvJsonData["userinfo"]);
		JsonData userLocationData = JsonMapper.ToObject((string)RecvJsonData["userlocation"]);
		JsonData userDigestData = JsonMapper.ToObject((string)RecvJsonData["user_digest_info"]);

		TGMasterInfos.Instance.UserUID = (long)userData["uid"];
		TGMasterInfos.Instance.NickName = (string)userData["nick"];

		if (RecvJsonData.HasValue("servertime"))
		{
			TGUtil.InitServerTime(DateTime.Parse((string)RecvJsonData["servertime"]));
		}

		TGBagage.Instance.SetBagage((string)RecvJsonData["item"]);
		TGEquipments.Instance.SetBagage((string)RecvJsonData["equipitem"]);
		TGHeroes.Instance.SetInventory((string)RecvJsonData["heros"]);
		TGMasterInfos.Instance.APoint = (int)userData["apoint"];
		TGMasterInfos.Instance.BPoint = (int)userData["bpoint"];
		TGMasterInfos.Instance.APointUpdateTime = DateTime.Parse((string)userData["apoint_update_time"]);
		TGMasterInfos.Instance.BPointUpdateTime = DateTime.Parse((string)userData["bpoint_update_time"]);
		
		if (userData.HasValue("battleitem1"))
		{
			if (userData["battleitem1"] != null)
			{
				TGMasterInfos.Instance.BattleItems[0] = (long)userData["battleitem1"];
				TGMasterInfos.Instance.BattleItems[1] = (long)userData["battleitem2"];
			}
		}

		TGMasterInfos.Instance.UpdateUserGoods(userData);
				
		TGMasterLocationInfo.Instance.CurFieldIndex = (int)userLocationData["field_index"];
		TGMasterLocationInfo.Instance.CurFieldNodeIndex = (int)userLocationData["field_location"];
		TGMasterLocationInfo.Instance.CurRotation = (byte)(int)userLocationData["rotation"];
		TGMasterLocationInfo.Instance.IsInDungeonField = (int)userLocationData["isdungeon"] == 0 ? false : true;

		if (TGMasterLocationInfo.Instance.IsInDungeonField)
		{
			if (TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.CurFieldNodeIndex) == null)
			{
				TGMasterLocationInfo.Instance.IsInDungeonField = false;
			}
			else
			{
				TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = (int)userLocationData["dungeon_location"];
				TGMasterLocationInfo.Instance.DungeonID = TGMasterLocationInfo.Instance.CurFieldNodeIndex;
			}
		}

		TGMasterLocationInfo.Instance.IsInTown = (int)userLocationData["istown"] == 0 ? false : true;

		if (TGMasterLocationInfo.Instance.IsInTown)
		{
			TGDungeonsTable.Dungeon dungeonTable = null;

			if (TGMasterLocationInfo.Instance.IsInDungeonField)
				dungeonTable = TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.CurFieldNodeIndex);

			if (dungeonTable == null || dungeonTable.LinkTown == -1)
			{
				if (TGTownsTable.Instance.GetTown(TGMasterLocationInfo.Instance.CurFieldNodeIndex) != null)
				{
					TGMasterLocationInfo.Instance.CurTownNodeIndex = (long)userLocationData["town_location"];
				}
				else
				{
					TGMasterLocationInfo.Instance.IsInTown = false;
				}
			}
			else if (TGTownsTable.Instance.GetTown(dungeonTable.LinkTown) == null)
			{
				TGMasterLocationInfo.Instance.IsInTown = false;
			}
			else
			{
				TGMasterLocationInfo.Instance.CurTownNodeIndex = (long)userLocationData["town_location"];
			}
		}
		TGMasterInfos.Instance.DecryptInsDungeonInfo(RecvJsonData, true);
		TGMasterInfos.Instance.isTutorialGacha = System.Convert.ToBoolean((int)userDigestData["tutorial_gacha"]);
		TGMasterInfos.Instance.isTutorialGachaItem = System.Convert.ToBoolean((int)userDigestData["tutorial_item_gacha"]);
		
		TGBoostItem.Instance.SetBoostItems((string)RecvJsonData["boost"]);
		TGDungeonReward.Instance.SetDungeonRewards((string)RecvJsonData["dungeon_reward"]);
		TGLoginReward.Instance.SetLoginRewardTable((string)RecvJsonData["login_reward_table"]);
		TGLoginReward.Instance.SetLoginRewards((string)RecvJsonData["login_reward"]);
		TGAchievement.Instance.SetCompleteMissions((string)RecvJsonData["mission"]);
		
		TGAchievement.Instance.SetUserDigestInfo((string)RecvJsonData["user_digest_info"]);
		
		TGAchievement.Instance.SetDailyMissions((string)RecvJsonData["dailymission"]);
		TGAchievement.Instance.SetWeeklyMissions((string)RecvJsonData["weeklymission"]);
		
		TGFormation.Instance.SetFormation((string)RecvJsonData["formation"]);

		if(RecvJsonData.HasValue("battle_info"))
		{
			TGStageInfos.Instance.ParseBattleInfo((string)RecvJsonData["battle_info"], true);
			JsonData BattleInfoData = JsonMapper.ToObject((string)RecvJsonData["battle_info"]);
			int tmpStageID = (int)BattleInfoData["on_stageid"];
			int tmpDungeonID = (int)BattleInfoData["on_dungeonid"];
			
			if (TGDungeonsTable.Instance.GetDungeon(tmpDungeonID) != null &&
				TGStagesTable.Instance.GetStage(tmpStageID) != null)
			{
				TGMasterLocationInfo.Instance.StageID = tmpStageID;
				TGMasterLocationInfo.Instance.DungeonID = tmpDungeonID;
			}
			else if (TGMasterLocationInfo.Instance.IsInInsDungeon)
			{
				int nodeIndex = tmpStageID;
				int tileid = tmpDungeonID;
				
				TGMasterInfos.InsDungeon InsDungeonInfo = TGMasterInfos.Instance.GetInsDungeonInfo(tileid);
				
				if (InsDungeonInfo != null)
				{
					TGMasterInfos.InsDungeon.NodeInfo NodeInfo = InsDungeonInfo.GetNodeInfo(nodeIndex);
					
					if (NodeInfo != null)
					{
						TGMasterLocationInfo.Instance.StageID = NodeInfo.NodeIndex;
						TGMasterLocationInfo.Instance.DungeonID = TGMasterInfos.Instance.InsDungeonID;
					}
				}
			}
			else
			{
				TGMasterLocationInfo.Instance.StageID = tmpStageID;
				TGMasterLocationInfo.Instance.DungeonID = tmpDungeonID;
			}
		}

		Dictionary<long, TGUserData> FriendsAddInfo = new Dictionary<long, TGUserData>();
		if (RecvJsonData.HasValue("follows"))
		{
			JsonData follows = JsonMapper.ToObject((string)RecvJsonData["follows"]);
			for (int i = 0; i < follows.Count; ++i)
			{
				TGUserData newUserData = new TGUserData();
				newUserData.UserUID = (long)follows[i]["friend_uid"];
				newUserData.UseBattle = Convert.ToBoolean((int)follows[i]["use_battle"]);
				newUserData.UseBattleTime = DateTime.Parse((string)follows[i]["use_battle_time"]);
				newUserData.SendPoint = Convert.ToBoolean((int)follows[i]["send_point"]);
				newUserData.SendPointTime = DateTime.Parse((string)follows[i]["send_point_time"]);
				newUserData.CreateTime =  DateTime.Parse((string)follows[i]["create_time"]);
				newUserData.HelperType = TGEnums.TGHelperType.Follow;
				FriendsAddInfo.Add(newUserData.UserUID, newUserData);
			}
		}
		if (RecvJsonData.HasValue("followers"))
		{
			JsonData followers = JsonMapper.ToObject((string)RecvJsonData["followers"]);
			for (int i = 0; i < followers.Count; ++i)
			{
				TGUserData newUserData = new TGUserData();
				newUserData.UserUID = (long)followers[i]["uid"];
				newUserData.UseBattle = Convert.ToBoolean((int)followers[i]["follow_use_battle"]);
				newUserData.UseBattleTime = DateTime.Parse((string)followers[i]["follow_use_battle_time"]);
				newUserData.SendPoint = Convert.ToBoolean((int)followers[i]["send_point"]);
				newUserData.SendPointTime = DateTime.Parse((string)followers[i]["send_point_time"]);
				newUserData.CreateTime =  DateTime.Parse((string)followers[i]["create_time"]);
				newUserData.HelperType = TGEnums.TGHelperType.Follower;

				//페어
				if (!FriendsAddInfo.ContainsKey(newUserData.UserUID))
					FriendsAddInfo.Add(newUserData.UserUID, newUserData);
				else
					FriendsAddInfo[newUserData.UserUID].HelperType = TGEnums.TGHelperType.Pair;
			}
		}

		if (RecvJsonData.HasValue("helper_info"))
		{
			JsonData helperinfo = JsonMapper.ToObject((string)RecvJsonData["helper_info"]);
			TGUserData friendData = TGUserManager.Instance.decryptUserDataUserData(helperinfo);

			if (PlayerPrefs.HasKey("UseBattleTime" + friendData.UserUID))
			{
				string FullUseBattleTimeString = PlayerPrefs.GetString("UseBattleTime" + friendData.UserUID);
				DateTime UseBattleTime = DateTime.Parse(FullUseBattleTimeString.Split(new char[] { '#' })[0]);
				bool UseBattle = bool.Parse(FullUseBattleTimeString.Split(new char[] { '#' })[1]);

				if (DateTime.Compare(friendData.UseBattleTime, UseBattleTime) == -1)
				{
					friendData.UseBattleTime = UseBattleTime;
					friendData.UseBattle = UseBattle;
				}
				else
				{
					PlayerPrefs.DeleteKey("UseBattleTime" + friendData.UserUID);
				}
			}

			TGUserManager.Instance.AddFriend(friendData);
		}
		if (RecvJsonData.HasValue("friend_infos"))
		{
			JsonData friendinfos = JsonMapper.ToObject((string)RecvJsonData["friend_infos"]);
			for (int i = 0; i < friendinfos.Count; ++i)
			{
				JsonData friendinfo = friendinfos[i];
				TGUserData friendData = TGUserManager.Instance.decryptUserDataUserData(friendinfo);

				//친구추가 정보 합치기
				if (FriendsAddInfo.ContainsKey(friendData.UserUID))
				{
					TGUserData newUserDataADD = FriendsAddInfo[friendData.UserUID];
					friendData.UseBattle = newUserDataADD.UseBattle;
					friendData.UseBattleTime = newUserDataADD.UseBattleTime;
					friendData.SendPoint = newUserDataADD.SendPoint;
					friendData.SendPointTime = newUserDataADD.SendPointTime;
					friendData.CreateTime = newUserDataADD.CreateTime;
					friendData.HelperType = newUserDataADD.HelperType;


					TGUserManager.Instance.AddFriend(friendData);
				}
			}
		}

		TGMasterInfos.Instance.MasterTotalExp = (int)userData["exp"];
		TGMasterInfos.Instance.DecryptParties(RecvJsonData["party"]);
		yield return StartCoroutine(TGLoader.LoadPartyIllustImgs(-1, false));
		
		TGStageInfos.Instance.DecryptStageInfos((string)RecvJsonData["stages"]);
		
		if (RecvJsonData.HasValue("raids"))
			TGStageInfos.Instance.DecryptRaidInfos((string)RecvJsonData["raids"]);

		if(RecvJsonData.HasValue("events"))
		{
			TGMasterInfos.Instance.SetCurrentEvent((string)RecvJsonData["events"]);
		}

		if (RecvJsonData.HasValue("field_events"))
		{
			TGFieldEventManager.Instance.DecryptFieldEvent((string)RecvJsonData["field_events"]);
			TGFieldEventManager.Instance.DecryptFieldEventInfos((string)RecvJsonData["field_events_info"]);
		}

		if (RecvJsonData.HasValue("dailyquest"))
			TGEventManager.Instance.DecryptDailyQuestInfos((string)RecvJsonData["dailyquest"]);

		if (RecvJsonData.HasValue("quest"))
			yield return StartCoroutine(TGEventManager.Instance.DecryptQuestInfos((string)RecvJsonData["quest"]));

		if(RecvJsonData.HasValue("event_status")) {
			JsonData eventStatus = JsonMapper.ToObject((string)RecvJsonData["event_status"]);
			TGAchievement.Instance.ShowEventMission = (int)eventStatus["is_show_event_mission"] == 1 ? true : false;
			TGMasterInfos.Instance.IsShowEventPopup = (int)eventStatus["is_event_view_on"] == 1 ? true : false;
		}
		
		
		if (TGStageInfos.Instance.HasBattleInfo())
		{
			TGUserManager.Instance.RefreshEventFriends();
			long eventCharacter = -1;
			long.TryParse(PlayerPrefs.GetString("CurrentEventFriend"), out eventCharacter);

			if (eventCharacter != -1)
			{
				for (int i = 0; i < TGUserManager.Instance.EventFriends.Count; ++i)
				{
					if (TGUserManager.Instance.EventFriends[i].UserUID.Equals(eventCharacter))
					{
						TGUserManager.Instance.CurrentEventFriend = TGUserManager.Instance.EventFriends[i];
						break;
					}
				}
			}
		}
		#endregion

		#region Decrypt Options
		if(RecvJsonData.HasValue("buildings"))
			TGHolyTownManager.Instance.DecryptBuildingDatas((string)RecvJsonData["buildings"]);

		if(RecvJsonData.HasValue("building_actions"))
			TGHolyTownManager.Instance.DecryptBuildingActions((string)RecvJsonData["building_actions"]);

		if (RecvJsonData.HasValue("channels"))
		{
			TGTCPCommunity.Instance.SetChannelInfos((string)RecvJsonData["channels"]);
			TGTCPCommunity.Instance.ReqConnectChannel((int)userData["channel_info"]);
		}

		if (RecvJsonData.HasValue("gachaweight"))
			TGUIWndGachaInfo.UpdateGachaWeight((string)RecvJsonData["gachaweight"]);

		if(RecvJsonData.HasValue("limitshop"))
			yield return TGMasterInfos.Instance.OnLimitInfo(RecvJsonData["limitshop"]);

		yield return TGEventDungeonManager.Instance.ReqEventDungeonsRoutine();

#if UNITY_ANDROID && !UNITY_EDITOR
		AndroidJavaClass androidJC = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = androidJC.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass jc = new AndroidJavaClass("com.torvatra.games.kamihora.TGMainActivity");
		jc.CallStatic("InitBillingHelper", jo);
#endif
		DoEndServicePopup();
#endregion
	}

	public void OnSetName()
	{
		string szText = NamingInput.value.Trim();

		if (Localization.language == Localization.SupportLanguage.Japanese)
		{
			string strNumber = "0-9";
			string strAlhpa = "a-zA-Z";
			string strWide = "腀-臰蒐-蒿!-/:-@";
			string strHira = "\u3040-ゟ";
			string strKata = "゠-ヿ";
			string strKjapan = "㆐-㆟";
			string strEtc = "";

			string strPattern = String.Format(@"^[{0}{1}{2}{3}{4}{5}{6}]*$", strNumber, strWide, strAlhpa, strHira, strKata, strKjapan, strEtc);
			System.Text.RegularExpressions.Regex pattern = new System.Text.RegularExpressions.Regex(strPattern);

			bool isNameOn = !pattern.IsMatch(szText);
			bool isNGWord = TGChatInspection.IsMatched(szText);
			bool hasInvalidChar = szText.Contains("\"") || szText.Contains("'");

			if (isNameOn || isNGWord || hasInvalidChar)
			{
				NamingInput.value = string.Empty;
				TGUIMsg.Instance.ShowMsg(string.Empty, Localization.Get("UINGWordFilter"), TGUIMsg.MsgType.OK, null);
				return;
			}
		}

		if (szText.Length < 2 || szText.Length > 10)
		{
			TGUIMsg.Instance.ShowMsg(string.Empty, Localization.Get("UIWndLimitCreateNickName"), TGUIMsg.MsgType.OK, null);
			return;
		}

		if (TGMasterInfos.Instance.AccountPlatform == TGEnums.TGAccoutPlatform.TORVATRA)
		{
			TGWWW.Instance.RequestHttp(new TGPacketCreateUserTorvatra(szText, TGMasterInfos.Instance.OlgID, PlayerPrefs.GetInt("TORVATRAType")), OnNickChanged, true);
		}
		else
		{
			TGWWW.Instance.RequestHttp(new TGPacketCreateUser(szText, TGMasterInfos.Instance.UserID, TGMasterInfos.Instance.AuthKey, (int)TGMasterInfos.Instance.AccountPlatform), OnNickChanged, true);
		}
	}

	void OnNickChanged(bool Success, JsonData Recv)
	{
		if(Recv.HasValue("error_string"))
		{
			if((string)Recv["error_string"] == "UIMsgDupNick")
			{
				TGUIMsg.Instance.ShowMsg(string.Empty, Localization.Get("UIMsgDupNick"), TGUIMsg.MsgType.OK, null);
			}
			return;
		}
		
		if(Success)
		{
			TGUtil.Adjust("0105_input_nick_end");
			TGWWW.Instance.RequestHttp(new TGPacketLogin(), OnResponseLogin , true);
			TGSettings.Instance.Reset();
		}
	}

	void GameStart()
	{
		TGTCPCommunity.Instance.ConnectServer();

		if (TGWWWPacketHandler.Instance.ReqStageStart)
			return;

		if (TGStageInfos.Instance.HasBattleInfo())
		{
			TGDungeonsTable.Dungeon dungeonTable = TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.DungeonID);
			
			if (dungeonTable == null || TGStagesTable.Instance.GetStage(TGMasterLocationInfo.Instance.StageID) == null)
			{
				TGWWW.Instance.RequestHttp(new TGPacketStageEnd(TGMasterLocationInfo.Instance.StageID, 0, TGMasterLocationInfo.Instance.DungeonID, false, false));
				TGStageInfos.Instance.SetBattleInfo(false);
			}
		}

		if (TGSceneManager.Instance.GetReservationScene() != TGSceneManager.TGScene.TG_BATTLE)
		{
			if (TGStageInfos.Instance.HasBattleInfo())
				StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_BATTLE));
			else
				StartCoroutine(TGSceneManager.Instance.GotoFirstScene());
				

		}

		TGStageInfos.Instance.SetBattleInfo(false);
		LocalPushManager.CleanAllLocalNotifications();
	}

	public static TGStart Instance
	{
		get
		{ 
			return s_Instance.Target as TGStart; 
		}
	}
}
