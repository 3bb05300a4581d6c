/*
 * Drives the battle-ready window: it shows the current party's hero slots and the support (friend)
 * slot with their stats, describes the active formation, leader skill and friend skill, lets the
 * player switch party presets, and starts a battle once cost and inventory checks pass.
 * ShowBattleReady and Restore record the friend, rebuild the support slot and call Refresh, which
 * rebuilds every party slot from the party data. Each SlotPrefabClass reads shared window state
 * through the static Instance, namely PartyNum, IsInfoMode and SupportMember, to compute its stat
 * lines. The attack button saves the party and runs OnGoBattle, which adjusts AP or BP costs for
 * time events and then has OnGoBattleGo send the stage-start request and set ReqStageStart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGWndBattleReady : TGWndBase
{
	/// <summary>
	/// Wraps one slot prefab and fills it from either a party hero (slotdata) or a friend's data
	/// (userdata). Each constructor does the child lookups and fills the widgets in one pass, so
	/// Refresh builds a fresh wrapper whenever the data changes.
	/// </summary>
	public class SlotPrefabClass
	{
		/// <summary>
		/// Scene object of the slot, reused across rebuilds; every child lookup in this class
		/// searches under it.
		/// </summary>
		public GameObject gameObject;
		public TGUserData userdata;
		public TGHeroes.TGHeroSlot slotdata;

		private GameObject EmptyRoot;
		private GameObject IllustRoot;
		private GameObject GrpLeader;
		private GameObject Grp_HeroInfo;
		private TGUICharIllust Heroillust;
		private UILabel HeroName;
        private UILabel levelText;
        private UILabel UpgradeText; 
		private UILabel Herostat;
		private UILabel HerostatInfo;
		private UISprite Rarity;
		private UISprite Job;
		private UISprite Attribute;
		private UILabel EmptyLabel;
		private GameObject FormationIcon;
		private GameObject SprDisable;
		private UISprite sprHelperState;

		/// <summary>
		/// Position in the party member array, or -1 for the support slot. RefreshStat and
		/// SetFormation use -1 to ask the party for the friend's grid position instead of mapping a
		/// member index.
		/// </summary>
		int SlotIndex = -1;

		/// <summary>
		/// Placeholder constructor used by Awake and the field initializer. It does no child
		/// lookups, so Herostat stays null and RefreshStat returns at once on this object.
		/// </summary>
		public SlotPrefabClass(int InSlotIndex)
		{
			SlotIndex = InSlotIndex;
		}

		/// <summary>
		/// Builds the support slot. HeroActive must run after IllustRoot is found and before Init,
		/// and userdata must be set before Init because Init shows the empty label only when
		/// userdata is null. When friend is null the info group is hidden and nothing else is
		/// filled. While this constructor runs, Instance.SupportMember still refers to the previous
		/// object, because the new one is assigned only after construction.
		/// </summary>
		public SlotPrefabClass(GameObject obj, TGUserData friend, int InSlotIndex)
		{
			SlotIndex = InSlotIndex;
			userdata = friend;
			gameObject = obj;

			IllustRoot = TGUtil.GetChild(gameObject.transform, "IllustRoot");		
			HeroActive(friend != null);
			Init();

			if (friend == null)
			{
				Grp_HeroInfo.SetActive (false);
				return;
			}

            TGUtil.SetIllustImage(Heroillust, friend.CharacterInfo.CharacterPrefab, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE, true);
			HeroName.text = friend.nickName;
            if (levelText != null)
            {
                levelText.text = friend.CharacterInfo.LevelString;				
            }
            if(UpgradeText != null)
            {
                UpgradeText.text = TGUtil.GetCharUpgradeString(friend.CharacterInfo);
            }

			RefreshStat(friend, null);

			Rarity.spriteName = TGUtil.GetRankIcon(friend.CharacterInfo.Table.Rarity);
            // The job sprite is set only when the prefab has an spr_IconJob child; Init also
            // leaves Job unassigned when that child is absent.
            if(TGUtil.GetChild(gameObject.transform, "spr_IconJob") != null)
         Job.spriteName = TGUtil.GetJobIcon(friend.CharacterInfo.Table.Job);

			Attribute.spriteName = TGUtil.GetAttrIcon(friend.CharacterInfo.Attribute);

			TGMasterInfos.PartyInfo CurPartyInfo = TGMasterInfos.Instance.GetCurrentPartyInfo();
			TGFormationsTable.Formation CurFormation = TGFormationsTable.Instance.GetFormation(CurPartyInfo.PartyFormation);
			// Friend grid position in a 3-column layout: Point / 3 is the row and Point % 3 the
			// column. For example, Point 5 gives row 1, column 2.
			int Point = TGFormationsTable.Instance.GetFriendSlot(TGMasterInfos.Instance.GetCurrentPartyInfo().PartyFormation);

			// The friend counts as eligible when its character can fight in the job required by
			// that formation cell. An eligible friend hides the not-match overlay and gets the
			// collar_6 back sprite; otherwise the overlay is shown and collar_7 is used.
			if (friend.CharacterInfo.IsAvailableBattle(CurFormation.Rows[Point / 3].Cols[Point % 3].Job))
            {
                SprDisable.SetActive (false);
                TGUtil.GetChild(IllustRoot.transform, "spr_formationback").GetComponent<UISprite>().spriteName = "UI_Icon_collar_6";
            }
			else
            {
                SprDisable.SetActive (true);
                TGUtil.GetChild(IllustRoot.transform, "spr_formationback").GetComponent<UISprite>().spriteName = "UI_Icon_collar_7";
            }

			SetFormation(FormationIcon);
		}

		/// <summary>
		/// Builds a party member slot from a hero slot entry. The leader badge is toggled before
		/// Init, and an empty slot hides the info group and returns early. Unlike the friend
		/// constructor, the illustration is loaded with the final flag set to false, and the name
		/// comes from the localized table name rather than a nickname.
		/// </summary>
		public SlotPrefabClass(GameObject obj, TGHeroes.TGHeroSlot Slot, int InSlotIndex, bool IsLeader)
		{
			SlotIndex = InSlotIndex;
			slotdata = Slot;
			gameObject = obj;
			IllustRoot = TGUtil.GetChild(gameObject.transform, "IllustRoot");
			HeroActive(Slot != null);
			GrpLeader = TGUtil.GetChild(gameObject.transform, "grpLeader");
			GrpLeader.SetActive(IsLeader);
			Init();
			
			if (Slot == null)
			{
				Grp_HeroInfo.SetActive(false);
				return;
			}
			TGUtil.SetIllustImage(Heroillust, Slot.CharacterInfo.CharacterPrefab, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE, false);
			HeroName.text = Localization.Get(Slot.CharacterInfo.Table.NameSID);
            if (levelText != null)
            {
                levelText.text = Slot.CharacterInfo.LevelString;
            }
            if (UpgradeText != null)
            {
                UpgradeText.text = TGUtil.GetCharUpgradeString(Slot.CharacterInfo);
            }

			TGHeroes.TGHeroSlot hero = Slot;
			RefreshStat(null, hero);

			Rarity.spriteName = TGUtil.GetRankIcon(Slot.CharacterInfo.Table.Rarity);
			Job.spriteName = TGUtil.GetJobIcon(Slot.CharacterInfo.Table.Job);
			Attribute.spriteName = TGUtil.GetAttrIcon(Slot.CharacterInfo.Attribute);

			TGMasterInfos.PartyInfo CurPartyInfo = TGMasterInfos.Instance.GetCurrentPartyInfo();
			TGFormationsTable.Formation CurFormation = TGFormationsTable.Instance.GetFormation(CurPartyInfo.PartyFormation);
			// GetSlotIndex maps this member index to its formation grid cell, and the cell's job
			// decides eligibility the same way it does for the friend slot.
			if (Slot.CharacterInfo.IsAvailableBattle(CurFormation.Rows[CurPartyInfo.GetSlotIndex(InSlotIndex) / 3].Cols[CurPartyInfo.GetSlotIndex(InSlotIndex) % 3].Job))
            {
                SprDisable.SetActive (false);
                TGUtil.GetChild(IllustRoot.transform, "spr_formationback").GetComponent<UISprite>().spriteName = "UI_Icon_collar_6";
            }
			else
            {
                SprDisable.SetActive (true);
                TGUtil.GetChild(IllustRoot.transform, "spr_formationback").GetComponent<UISprite>().spriteName = "UI_Icon_collar_7";
            }
			SetFormation(FormationIcon);
		}

		/// <summary>
		/// Shows or hides the hero image and formation markers under IllustRoot, and sets the back
		/// sprite to match an occupied or empty slot. Only the empty branch also hides the
		/// not-match overlay and resets the attribute sprite.
		/// </summary>
		void HeroActive(bool state)
		{
			if (state)
			{
				TGUtil.GetChild(IllustRoot.transform, "grp_HeroImage").SetActive(true);
				TGUtil.GetChild(IllustRoot.transform, "spr_formation_pos").SetActive(true);
				TGUtil.GetChild(IllustRoot.transform, "spr_formation").SetActive(true);
				TGUtil.GetChild(IllustRoot.transform, "spr_IconJob").SetActive(true);
				TGUtil.GetChild(IllustRoot.transform, "spr_formationback").GetComponent<UISprite>().spriteName = "UI_Icon_collar_6";
			}
			else
			{
				TGUtil.GetChild(IllustRoot.transform, "grp_HeroImage").SetActive(false);
				TGUtil.GetChild(IllustRoot.transform, "spr_formation_pos").SetActive(false);
				TGUtil.GetChild(IllustRoot.transform, "spr_formation").SetActive(false);
				TGUtil.GetChild(IllustRoot.transform, "spr_formation_not_match").SetActive(false);
				TGUtil.GetChild(IllustRoot.transform, "spr_IconJob").SetActive(false);
				TGUtil.GetChild(IllustRoot.transform, "spr_formationback").GetComponent<UISprite>().spriteName = "UI_Icon_collar_7";
                TGUtil.GetChild(IllustRoot.transform, "spr_Attri").GetComponent<UISprite>().spriteName = "UI_Icon_collar_7";
			}
		}

		/// <summary>
		/// Looks up the slot's labels and sprites by child name. The level, upgrade, job and
		/// empty-label children are optional and stay null when missing, which is why the
		/// constructors null-check levelText and UpgradeText before writing to them.
		/// </summary>
		void Init()
		{
			Heroillust = TGUtil.GetChild(gameObject.transform, "spr_HeroImage").GetComponent<TGUICharIllust>();
			HeroName = TGUtil.GetChild(gameObject.transform, "lbl_HeroName").GetComponent<UILabel>();
            if(TGUtil.GetChild(gameObject.transform, "lbl_HeroLv") != null)
                levelText = TGUtil.GetChild(gameObject.transform, "lbl_HeroLv").GetComponent<UILabel>();
            if(TGUtil.GetChild(gameObject.transform, "lbl_Upgrade") != null)
                UpgradeText = TGUtil.GetChild(gameObject.transform, "lbl_Upgrade").GetComponent<UILabel>();
			Herostat = TGUtil.GetChild(gameObject.transform, "lbl_HeroDesc1").GetComponent<UILabel>();
			HerostatInfo = TGUtil.GetChild(gameObject.transform, "lbl_HeroDesc2").GetComponent<UILabel>();
			Grp_HeroInfo = TGUtil.GetChild(gameObject.transform, "grp_Info");
			Rarity = TGUtil.GetChild(gameObject.transform, "spr_Rank").GetComponent<UISprite>();
			if(TGUtil.GetChild(gameObject.transform, "spr_IconJob") != null)
            Job = TGUtil.GetChild(gameObject.transform, "spr_IconJob").GetComponent<UISprite>();
			Attribute = TGUtil.GetChild(gameObject.transform, "spr_Attri").GetComponent<UISprite>();
			if (TGUtil.GetChild(gameObject.transform, "lbl_Empty") != null)
			{
				EmptyLabel = TGUtil.GetChild(gameObject.transform, "lbl_Empty").GetComponent<UILabel>();
				// The label receives the key text as written, without a Localization.Get call.
				EmptyLabel.text = "UINoSupporter";
				EmptyLabel.gameObject.SetActive(userdata == null);
			}
			FormationIcon = TGUtil.GetChild(gameObject.transform, "formation_pos");
			SprDisable = TGUtil.GetChild(gameObject.transform, "spr_formation_not_match");
		}

		/// <summary>
		/// Writes the slot's stat text. When both inputs are null or the widgets were never looked
		/// up, nothing changes. It first shows the base value of the stat currently selected in the
		/// support-select window. When the party has a leader hero, it then replaces that with nine
		/// coloured stat lines in Herostat and their values in HerostatInfo. Without a leader hero,
		/// only the single base number remains.
		/// </summary>
		public void RefreshStat(TGUserData FriendData = null, TGHeroes.TGHeroSlot SlotData = null)
		{
			if (Herostat == null || (FriendData == null && SlotData == null))
			{
				return;
			}

			int Base = TGWndBattleSupportSelect.Instance.GetStatBase(TGWndBattleSupportSelect.Instance.eCurStat, FriendData, SlotData);
			Herostat.text = Base.ToString();

			// Instance.IsInfoMode is the window-wide toggle flipped by OnStatToggle, which calls
			// back into this method on every slot.
			if (TGWndBattleReady.Instance.IsInfoMode)
			{
				Grp_HeroInfo.SetActive(true);
			}
			else
			{
				Grp_HeroInfo.SetActive(false);
			}

			// Reads the party at Instance.PartyNum rather than the current party. Refresh sets
			// PartyNum from CurrentParty before building slots, so the two agree during a refresh.
			TGMasterInfos.PartyInfo CurPartyInfo = TGMasterInfos.Instance.GetPartyInfo(TGWndBattleReady.Instance.PartyNum);
			TGFormationsTable.Formation CurFormation = TGFormationsTable.Instance.GetFormation(CurPartyInfo.PartyFormation);
			TGHeroes.TGHeroSlot LeaderHero = TGHeroes.Instance.GetHero(TGMasterInfos.Instance.GetPartyInfo(TGWndBattleReady.Instance.PartyNum).PartyMembers[TGMasterInfos.Instance.GetPartyInfo(TGWndBattleReady.Instance.PartyNum).Leader]);

			if (LeaderHero != null)
			{
				TGLeaderskillsTable.LeaderSkill CurSkill = TGLeaderskillsTable.Instance.GetLeaderSkill(LeaderHero.CharacterInfo.Table.Skills.LeaderSkill);
				TGLeaderskillsTable.LeaderSkill FriendSkill = null;

				// The friend's leader skill counts only if the support friend can fight in the job
				// of the friend cell; otherwise FriendSkill stays null and is still passed to
				// LeaderEffect.
				if (TGWndBattleReady.Instance.SupportMember.userdata != null)
				{
					int Point = TGFormationsTable.Instance.GetFriendSlot(CurPartyInfo.PartyFormation);
					if (TGWndBattleReady.Instance.SupportMember.userdata.CharacterInfo.IsAvailableBattle(CurFormation.Rows[Point / 3].Cols[Point % 3].Job))
					{
						FriendSkill = TGLeaderskillsTable.Instance.GetLeaderSkill(TGWndBattleReady.Instance.SupportMember.userdata.CharacterInfo.Table.Skills.LeaderSkill);
					}
				}

				Herostat.text = string.Empty;
				HerostatInfo.text = string.Empty;

				// Stat types 1 to 9 are cast from the loop counter, so the order of
				// TGEnums.StatTypes fixes the line order. The first line has no leading newline.
				for (int i = 1; i <= 9; i++)
				{
					// The grow-up bonus and each effect below are taken from whichever source is
					// present, with slot data preferred over friend data.
					float GrowUpBonus = 0;
					if (SlotData != null)
					{
						GrowUpBonus = TGHolyTownManager.Instance.GetGodStat(SlotData.CharacterInfo.Table.Stats.ATTR, (TGEnums.StatTypes)i, false);
					}
					else if (FriendData != null)
					{
						GrowUpBonus = TGHolyTownManager.Instance.GetGodStat(FriendData.CharacterInfo.Table.Stats.ATTR, (TGEnums.StatTypes)i, false);
					}

					int Point = TGFormationsTable.Instance.GetFriendSlot(CurPartyInfo.PartyFormation);
					float LeaderEffect = 0;
					if (SlotData != null)
					{
						LeaderEffect = TGUtil.LeaderEffect(CurSkill, SlotData.CharacterInfo.Table.Stats.ATTR, (TGEnums.StatTypes)i);
					}
					else if (FriendData != null)
					{
						LeaderEffect = TGUtil.LeaderEffect(CurSkill, FriendData.CharacterInfo.Table.Stats.ATTR, (TGEnums.StatTypes)i);
					}

					float FriendEffect = 0;
					if (SlotData != null)
					{
						FriendEffect = TGUtil.LeaderEffect(FriendSkill, SlotData.CharacterInfo.Table.Stats.ATTR, (TGEnums.StatTypes)i);
					}
					else if (FriendData != null)
					{
						FriendEffect = TGUtil.LeaderEffect(FriendSkill, FriendData.CharacterInfo.Table.Stats.ATTR, (TGEnums.StatTypes)i);
					}

					// Support slot (-1) uses the party's friend grid index; a member slot maps its
					// own index through GetSlotIndex.
					int tmpSlotIndex = -1;
					if (SlotIndex == -1)
					{
						tmpSlotIndex = CurPartyInfo.GetFriendSlotIndex();
					}
					else
					{
						tmpSlotIndex = CurPartyInfo.GetSlotIndex(SlotIndex);
					}

					float FormationValue = TGUtil.FormationEffect(CurPartyInfo.PartyFormation, (TGEnums.StatTypes)i, tmpSlotIndex, false);

					// A line turns green when any of the leader, formation, friend or grow-up
					// bonuses is positive. The passive bonus added below does not change the
					// colour.
					bool bUp = false;
					if (LeaderEffect > 0 || FormationValue > 0 || FriendEffect > 0 || GrowUpBonus > 0)
					{
						bUp = true;
					}

					string ColorSet = "[ffffff]";

					if (bUp)
					{
						ColorSet = "[88ff44]";
					}

					Herostat.text += ((i != 1) ? "\n" : string.Empty) + ColorSet + TGUtil.GetStatText((TGEnums.StatTypes)i);

					int addValue = TGWndBattleSupportSelect.Instance.GetStatBase((TGEnums.StatTypes)i, FriendData, SlotData);

					float CreatedBonus = 0f;
					if (SlotData != null)
					{
						CreatedBonus = SlotData.CharacterInfo.GetPassiveBonus((TGEnums.StatTypes)i);
					}
					else if (FriendData != null)
					{
						CreatedBonus = FriendData.CharacterInfo.GetPassiveBonus((TGEnums.StatTypes)i);
					}

					// Stats 8 and 9 add the summed bonuses as flat points scaled by 100: a base of
					// 5 with a 0.1 leader effect shows 5 + 10 = 15. The other stats scale the
					// base: a base of 1000 with a 0.2 leader effect and a 0.1 formation effect
					// shows 1000 + RoundToInt(200 + 100) = 1300.
					if (i == 8 || i == 9)
					{
						HerostatInfo.text += ((i != 1) ? "\n" : string.Empty) + ColorSet + TGUtil.GetStatValueText((TGEnums.StatTypes)i, addValue + Mathf.RoundToInt((100 * GrowUpBonus) + (100 * LeaderEffect) + (100 * FriendEffect) + (100 * FormationValue) + (100 * CreatedBonus)));
					}
					else
					{
						HerostatInfo.text += ((i != 1) ? "\n" : string.Empty) + ColorSet + TGUtil.GetStatValueText((TGEnums.StatTypes)i, addValue + Mathf.RoundToInt((addValue * GrowUpBonus) + (addValue * LeaderEffect) + (addValue * FriendEffect) + (addValue * FormationValue) + (addValue * CreatedBonus)));
					}
				}
			}
		}

		/// <summary>
		/// Places the slot's spr_formation_pos marker to show the hero's cell in the 3x3 grid. The
		/// cell is centred so that position 4 is (0,0), then rotated by -45 degrees into a diamond
		/// layout.
		/// </summary>
		private void SetFormation(GameObject SlotObj)
		{
			if (SlotObj == null)
			{
				return;
			}
			int tmpPos = 0;
			TGMasterInfos.PartyInfo CurPartyInfo = TGMasterInfos.Instance.GetCurrentPartyInfo();
			if (SlotIndex == -1)
			{
				tmpPos = CurPartyInfo.GetFriendSlotIndex();
			}
			else
			{
				tmpPos = CurPartyInfo.GetSlotIndex(SlotIndex);
			}
			// Position 0 gives (-9, 9), and position 8 gives (9, -9), before rotation.
			Vector2 tmpcell = new Vector2(((tmpPos % 3) * 9) - 9, ((tmpPos / 3) * -9) + 9);
			Vector2 tmpCellpos = Vector2.zero;

			float sinV = Mathf.Sin(-45f * Mathf.Deg2Rad);
			float cosV = Mathf.Cos(-45f * Mathf.Deg2Rad);
			// With sin = -0.7071 and cos = 0.7071, position 0 at (-9, 9) rotates to about (0,
			// 12.73) at the top, and position 2 at (9, 9) rotates to about (12.73, 0) on the
			// right.
			tmpCellpos.x = cosV * tmpcell.x - sinV * tmpcell.y;
			tmpCellpos.y = sinV * tmpcell.x + cosV * tmpcell.y;

			// 캐릭터 위치 아이콘 표시.
			TGUtil.GetChild(SlotObj.transform, "spr_formation_pos").transform.localPosition = tmpCellpos;
			return;
		}
	}

	[NonSerialized]
	[HideInInspector]
	public GameObject BattleReadyRoot;

	UIButton BtnInfoToggle;
	UIButton BtnMakeTeam;
	UIButton BtnAttack;
	/// <summary>
	/// One button per party preset, indexed by party number.
	/// </summary>
	UIButton[] BtnMultiFormation = new UIButton[TGGlobal.MaxParty];

	UILabel FormationDesc;
	UILabel LeaderDesc;
	UILabel FriendDesc;
	UILabel SupporterDesc;

	/// <summary>
	/// Holds one wrapper per party member slot. Awake fills it with placeholders, and Refresh
	/// replaces every entry with a filled wrapper built on the same scene object.
	/// </summary>
	public SlotPrefabClass[] PartyMembers = new SlotPrefabClass[TGGlobal.MaxMember - 1];
	/// <summary>
	/// Support slot wrapper, rebuilt by ShowBattleReady, Refresh and Restore from FriendData. Party
	/// slots read its userdata to find the friend's leader skill.
	/// </summary>
	public SlotPrefabClass SupportMember = new SlotPrefabClass(-1);

	/// <summary>
	/// Party index shown by the window, copied from CurrentParty at the start of Refresh and read
	/// by the slots through Instance.
	/// </summary>
	int PartyNum = 0;

	/// <summary>
	/// Friend chosen for this battle as passed to ShowBattleReady; every support slot rebuild reads
	/// it.
	/// </summary>
	TGUserData FriendData;
	bool IsInfoMode;

	/// <summary>
	/// Holds the window without keeping it alive. Instance returns null until Awake runs or after
	/// the object is collected.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	/// <summary>
	/// Registers the instance and wires every button before any slot data exists. Party slots get
	/// placeholder wrappers here, and their real contents come from Refresh.
	/// </summary>
	void Awake()
	{
		s_Instance.Target = this;

		BattleReadyRoot = TGUtil.GetChild(this.transform, "root");

		BtnInfoToggle = TGUtil.GetChild(this.transform, "btn_StatToggle").GetComponent<UIButton>();
		EventDelegate.Set(BtnInfoToggle.onClick, delegate (){ OnStatToggle(); });

		BtnMakeTeam = TGUtil.GetChild(this.transform, "btn_MakeTeam").GetComponent<UIButton>();
		EventDelegate.Set(BtnMakeTeam.onClick, delegate () { OnMakeTeam(); });

		UIButton BtnEquipUsingItem = TGUtil.GetChild(this.transform, "btn_EquipUsingItem").GetComponent<UIButton>();
		BtnEquipUsingItem.onClick.Add(new EventDelegate(this, "OnEquipUsingItem"));

		BtnAttack = TGUtil.GetChild(this.transform, "btn_Attack").GetComponent<UIButton>();
		// The attack button checks the party with a popup, saves it, and only then starts the cost
		// checks in OnGoBattle.
		EventDelegate.Set(BtnAttack.onClick, delegate ()
		{
			bool IsAccess = TGUtil.PartyCheckOnPopup(false, -1, true);

			if (IsAccess)
			{
				TGGlobal.SaveParty();
				OnGoBattle();
			}
		});

		FormationDesc = TGUtil.GetChild(this.transform, "lbl_Formation_Effect2").GetComponent<UILabel>();
		LeaderDesc = TGUtil.GetChild(this.transform, "lbl_Leader_Effect").GetComponent<UILabel>();
		FriendDesc = TGUtil.GetChild(this.transform, "lbl_Formation_Effect").GetComponent<UILabel>();

		for (int i = 0; i < PartyMembers.Length; ++i)
		{
			PartyMembers[i] = new SlotPrefabClass(i);
			// Slot objects must be named UI_VerticalHero_Slot0 up to the last member index.
			PartyMembers[i].gameObject = TGUtil.GetChild(this.transform, "UI_VerticalHero_Slot" + i);

			// List Hold를 위한 Eletment 설정
			if (PartyMembers[i].gameObject.GetComponent<UIEventTrigger>() == null)
			{
				PartyMembers[i].gameObject.AddComponent<UIEventTrigger>();
			}

			// Hold Event를 받는다
			EventDelegate eventDele = new EventDelegate(this, "OnHoldHero");
			// Passes the slot index to OnHoldHero so that one handler serves every slot.
			eventDele.parameters[0] = new EventDelegate.Parameter(i);
			PartyMembers[i].gameObject.GetComponent<UIEventTrigger>().onHold.Add(eventDele);
		}

		SupportMember.gameObject = TGUtil.GetChild(this.transform, "UI_Supporter_Slot");

		// List Hold를 위한 Eletment 설정
		if (SupportMember.gameObject.GetComponent<UIEventTrigger>() == null)
		{
			SupportMember.gameObject.AddComponent<UIEventTrigger>();
		}

		// Hold Event를 받는다
		EventDelegate eventFriend = new EventDelegate(this, "OnHoldUser");
		SupportMember.gameObject.GetComponent<UIEventTrigger>().onHold.Add(eventFriend);

		// 서포터 클릭시 서포터 선택창으로 돌아간다.
		EventDelegate.Set(SupportMember.gameObject.GetComponent<UIButton>().onClick, delegate ()
		{
			TGGlobal.SaveParty();

			OnBack();
		});

		// 편성 프리셋 버튼
		GameObject obj_formation = TGUtil.GetChild(this.transform, "formation");
		// Each preset button is the i-th child of the formation object.
		for (int i = 0; i < TGGlobal.MaxParty; ++i)
		{
			// Copies the loop counter into a local so that each click delegate captures its own
			// index instead of the single shared loop variable.
			int idx = i;
			BtnMultiFormation[i] = obj_formation.transform.GetChild(i).GetComponent<UIButton>();
			EventDelegate.Set(BtnMultiFormation[i].onClick, delegate () { SetCurrentParty(idx); });
		}
	}

	/// <summary>
	/// Switches the current party, then reloads illustrations for it before refreshing.
	/// </summary>
	void SetCurrentParty(int index)
	{
		TGMasterInfos.Instance.CurrentParty = index;
		StartCoroutine(RefreshIllust(index));
	}

	/// <summary>
	/// Waits for the party illustrations to load, then refreshes only if the window is still shown,
	/// because it may have been hidden while loading.
	/// </summary>
	IEnumerator RefreshIllust(int InPartyNum)
	{
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadPartyIllustImgs(InPartyNum, false));
		if (BattleReadyRoot.activeSelf == true)
		{
			Refresh();
		}
	}

	/// <summary>
	/// Entry point for opening the window with a chosen friend. It resets the selected stat to HP
	/// so that slots show HP as their base number, builds the support slot and refreshes. It then
	/// loads illustrations, which triggers a second Refresh once loading finishes.
	/// </summary>
	public void ShowBattleReady(GameObject InPrevWindow, TGUserData friend)
	{
		TGScreenTransition.Instance.EndTransition();

		Show();

		FriendData = friend;

		BattleReadyRoot.SetActive(true);

		TGWndBattleSupportSelect.Instance.eCurStat = TGEnums.StatTypes.HP;

		SupportMember = new SlotPrefabClass(SupportMember.gameObject, FriendData, -1);

		Refresh();

		StartCoroutine(RefreshIllust(TGMasterInfos.Instance.CurrentParty));
	}

	/// <summary>
	/// Works out the AP or BP cost of the selected stage, applying time-event halving, and checks
	/// it against the player's limits before sending the start request. Passing isContinue as true
	/// skips the inventory capacity check.
	/// </summary>
	public void OnGoBattle(bool isContinue = false)
	{
		//이중 체크
		if(TGWWWPacketHandler.Instance.ReqStageStart == true)
		{
			return;
		}

		//인벤 체크
		if (!isContinue)
		{
			if (CheckInventory() == false)
			{
				return;
			}
		}


		TGStagesTable.Stage stage = TGWndBattleSupportSelect.Instance.GetReadyStage();
		if (stage == null)
		{
			return;
		}
		int AP = stage.APoint;
		int BP = stage.BPoint;

		// When the location's dungeon ID finds nothing, the dungeon is looked up by mode instead:
		// instance dungeon or stage ID for battles, the field event ID for field events, or the
		// event stage's dungeon for events.
		TGDungeonsTable.Dungeon curdungeon = TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.DungeonID);
		if (curdungeon == null)
		{
			if (TGWndBattleSupportSelect.Instance.CurMode == TGWndBattleSupportSelect.FriendInfoMode.BattleSelect)
			{
				if (TGMasterLocationInfo.Instance.IsInInsDungeon)
				{
					curdungeon = TGDungeonsTable.Instance.GetDungeon(TGMasterInfos.Instance.InsDungeonID);
				}
				else
				{
					curdungeon = TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.StageID);
				}
			}
			else if (TGWndBattleSupportSelect.Instance.CurMode == TGWndBattleSupportSelect.FriendInfoMode.FieldEventSelect)
			{
                TGFieldEventManager.FieldEventInfo FEInfo = TGFieldEventManager.Instance.GetFieldEventInfo(TGMasterLocationInfo.Instance.CurFieldIndex, 
                                                                                                            TGMasterLocationInfo.Instance.CurFieldNodeIndex);
				if (FEInfo != null)
				{
					curdungeon = TGDungeonsTable.Instance.GetDungeon((int)FEInfo.id);
				}

			}
			else if (TGWndBattleSupportSelect.Instance.CurMode == TGWndBattleSupportSelect.FriendInfoMode.EventSelect)
			{
				curdungeon = TGDungeonsTable.Instance.GetDungeon(TGUIWndEventDungeonInfo.Instance.Stage.Dungeon);
			}
		}

		if (curdungeon != null)
		{
			// A stage with a positive AP cost can have only its AP halved; otherwise only BP is
			// considered. Halving rounds up, so 15 becomes 8 and 1 stays 1.
			if (stage.APoint > 0)
			{
				if (stage.Type == TGEnums.DungeonTypes.Normal)
				{
					// For normal and instance stages, the event area comes from the dungeon's
					// AttachField: 200 checks the first area and 400 the second, and any other
					// value leaves the cost unchanged.
					if (curdungeon.AttachField == 200)
					{
						if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field1, TGEnums.TimeEventType.AP))
						{
							AP = Mathf.CeilToInt((float)AP * 0.5f);
						}
					}
					else if (curdungeon.AttachField == 400)
					{
						if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field2, TGEnums.TimeEventType.AP))
						{
							AP = Mathf.CeilToInt((float)AP * 0.5f);
						}
					}
				}
				else if (stage.Type == TGEnums.DungeonTypes.Instance)
				{
					if (curdungeon.AttachField == 200)
					{
						if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Instance1, TGEnums.TimeEventType.AP))
						{
							AP = Mathf.CeilToInt((float)AP * 0.5f);
						}
					}
					else if (curdungeon.AttachField == 400)
					{
						if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Instance2, TGEnums.TimeEventType.AP))
						{
							AP = Mathf.CeilToInt((float)AP * 0.5f);
						}
					}
				}
				else
				{
					if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.Instance.GetTimeEventAreaType(stage.Index), TGEnums.TimeEventType.AP))
					{
						AP = Mathf.CeilToInt((float)AP * 0.5f);
					}
				}
			}
			else
			{
				if (stage.Type == TGEnums.DungeonTypes.Normal)
				{
					if (curdungeon.AttachField == 200)
					{
						if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field1, TGEnums.TimeEventType.BP))
						{
							BP = Mathf.CeilToInt((float)BP * 0.5f);
						}
					}
					else if (curdungeon.AttachField == 400)
					{
						if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field2, TGEnums.TimeEventType.BP))
						{
							BP = Mathf.CeilToInt((float)BP * 0.5f);
						}
					}
				}
				else if (stage.Type == TGEnums.DungeonTypes.Instance)
				{
					if (curdungeon.AttachField == 200)
					{
						if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Instance1, TGEnums.TimeEventType.BP))
						{
							BP = Mathf.CeilToInt((float)BP * 0.5f);
						}
					}
					else if (curdungeon.AttachField == 400)
					{
						if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Instance2, TGEnums.TimeEventType.BP))
						{
							BP = Mathf.CeilToInt((float)BP * 0.5f);
						}
					}
				}
				else
				{
					if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.Instance.GetTimeEventAreaType(stage.Index), TGEnums.TimeEventType.BP))
					{
						BP = Mathf.CeilToInt((float)BP * 0.5f);
					}
				}
			}
		}
		else
		{
			// Without a resolved dungeon, only the per-stage event area is checked.
			if (stage.APoint > 0)
			{
				if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.Instance.GetTimeEventAreaType(stage.Index), TGEnums.TimeEventType.AP))
				{
					AP = Mathf.CeilToInt((float)AP * 0.5f);
				}
			}
			else
			{
				if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.Instance.GetTimeEventAreaType(stage.Index), TGEnums.TimeEventType.BP))
				{
					BP = Mathf.CeilToInt((float)BP * 0.5f);
				}
			}
		}

		// 액션포인트나 배틀포인트 최대치인지 먼저 체크
		if (AP > TGMasterInfos.Instance.MaxAPoint)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIMsgNotEnoughMaxAPoint"), TGUIMsg.MsgType.OK);
			return;
		}
		else if (BP > TGMasterInfos.Instance.MaxBPoint)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIMsgNotEnoughMaxBPoint"), TGUIMsg.MsgType.OK);
			return;
		}

		// 소모되는 포인트 체크
		if (AP > 0)
		{
			if (!TGUtil.APCheckOnPopup(AP))
			{
				return;
			}
		}
		else if (BP > 0)
		{
			if (!TGUtil.BPCheckOnPopup(BP))
			{
				return;
			}
		}

		OnGoBattleGo();
	}

	/// <summary>
	/// Returns false and opens the matching storage-extension window when equipment or material
	/// storage has reached its limit, checking equipment first.
	/// </summary>
	bool CheckInventory()
	{
		if (TGMasterInfos.Instance.EquipStorageExceed <= TGEquipments.Instance.ItemDatas.Count)
		{
			TGWndOpenHelper.Instance.ShowExtendWnd(this, "UIExtendEquipBattle", 2);
			return false;
		}
		else if (TGMasterInfos.Instance.MaterialStorageExceed <= TGBagage.Instance.GetMaterialItemCount())
		{
			TGWndOpenHelper.Instance.ShowExtendWnd(this, "UIExtendMaterialBattle", 3);
			return false;
		}

		return true;

	}

	/// <summary>
	/// Sends the stage-start request for the current support-select mode. Event characters go out
	/// with friend ID -1 and helper type None and are stored as CurrentEventFriend. Regular friends
	/// go out with their user ID and helper type and are added to the friend manager.
	/// </summary>
	void OnGoBattleGo()
	{
		// 서버에 전투 시작에 대한 패킷을 보낸다.
		TGUserData friend = TGWndBattleSupportSelect.Instance.GetSelectedFriend();
		long FriUUID = -1;
        TGEnums.TGHelperType helperType = TGEnums.TGHelperType.None;
		if (friend != null)
		{
			if (friend.EventCharacter == true)
			{
				FriUUID = -1;
				TGUserManager.Instance.CurrentEventFriend = friend;
                helperType = TGEnums.TGHelperType.None;
            }
			else
			{
				TGUserManager.Instance.CurrentEventFriend = null;
				FriUUID = friend.UserUID;
				TGUserManager.Instance.AddFriend(friend);
				
                helperType = friend.HelperType;
			}
		}
		else
		{
			TGUserManager.Instance.CurrentEventFriend = null;
		}

		// A second pending-request check, reached through OnGoBattle, that shows a message instead
		// of returning silently.
		if (TGWWWPacketHandler.Instance.ReqStageStart == true)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIMsgTryingStartDungeon"), TGUIMsg.MsgType.OK);
			return;
		}

		if (TGWndBattleSupportSelect.Instance.CurMode == TGWndBattleSupportSelect.FriendInfoMode.BattleSelect)
		{
			if (TGMasterLocationInfo.Instance.IsInInsDungeon)
			{
				TGWWW.Instance.RequestHttp(new TGPacketInstanceStageStart(
					TGMasterInfos.Instance.InsDungeonID, TGMasterLocationInfo.GetMDTileIndex(), TGMasterLocationInfo.GetMDNodeIndex(), FriUUID, (byte)helperType),
					TGWWWPacketHandler.Instance.OnResponseStageStart);

				// The flag is set after queuing the request, so OnGoBattle ignores further attack
				// taps while it stays true.
				TGWWWPacketHandler.Instance.ReqStageStart = true;
			}
			else
			{
				TGWWW.Instance.RequestHttp(new TGPacketStageStart(TGMasterLocationInfo.Instance.StageID, TGMasterLocationInfo.Instance.DungeonID, FriUUID, (byte)helperType),
					TGWWWPacketHandler.Instance.OnResponseStageStart);

				TGWWWPacketHandler.Instance.ReqStageStart = true;
			}
		}
		else if (TGWndBattleSupportSelect.Instance.CurMode == TGWndBattleSupportSelect.FriendInfoMode.FieldEventSelect)
		{
            TGFieldEventManager.FieldEventInfo FEInfo = TGFieldEventManager.Instance.GetFieldEventInfo(TGMasterLocationInfo.Instance.CurFieldIndex, 
                                                                                                        TGMasterLocationInfo.Instance.CurFieldNodeIndex);
			if (FEInfo != null)
			{
				TGWWW.Instance.RequestHttp(new TGPacketFieldEventStart(FEInfo.id, FEInfo.FieldIndex, FEInfo.FieldNodeIndex, FriUUID, (byte)helperType),
					TGWWWPacketHandler.Instance.OnStartFieldEvent);

				TGWWWPacketHandler.Instance.ReqStageStart = true;
			}
			else
			{
				// Without field event info no request is sent and ReqStageStart stays unchanged.
				TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIMsgEventScheduleIsNotValid"), TGUIMsg.MsgType.OK);
			}
		}
		else if (TGWndBattleSupportSelect.Instance.CurMode == TGWndBattleSupportSelect.FriendInfoMode.EventSelect)
		{
			// Copies the event stage into the location info before sending, so later code that
			// reads StageID and DungeonID sees the event stage.
			TGMasterLocationInfo.Instance.StageID = TGUIWndEventDungeonInfo.Instance.Stage.Index;
			TGMasterLocationInfo.Instance.DungeonID = TGUIWndEventDungeonInfo.Instance.Stage.Dungeon;

			TGWWW.Instance.RequestHttp(new TGPacketStageStart(TGUIWndEventDungeonInfo.Instance.Stage.Index, TGUIWndEventDungeonInfo.Instance.Stage.Dungeon, FriUUID, (byte)helperType),
				TGWWWPacketHandler.Instance.OnResponseStageStart);

			TGWWWPacketHandler.Instance.ReqStageStart = true;
		}
	}

	/// <summary>
	/// Shows the wait ring and the sub gauge for half a second, then hides both.
	/// </summary>
	public IEnumerator OnGoBattleReadyRoutine()
	{
		TGWaitRing.Instance.Show(string.Empty, false);

		TGUITopBar.Instance.SetSubGaugeUse(true);

		yield return new WaitForSeconds(0.5f);

		TGUITopBar.Instance.SetSubGaugeUse(false);

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Flips info mode and refreshes every slot so that each one shows or hides its info group. The
	/// support slot is passed only its userdata, matching how the constructors choose their source.
	/// </summary>
	public void OnStatToggle()
	{
		IsInfoMode = !IsInfoMode;

		for (int i = 0; i < PartyMembers.Length; ++i)
		{
			PartyMembers[i].RefreshStat(null, PartyMembers[i].slotdata);
		}

		SupportMember.RefreshStat(SupportMember.userdata);

		if (IsInfoMode == true)
		{
			BtnInfoToggle.GetComponentInChildren<UILabel>().text = Localization.Get("UICloseInfo");
		}
		else
		{
			BtnInfoToggle.GetComponentInChildren<UILabel>().text = Localization.Get("UIChangeInfo");
		}
	}

	public void OnMakeTeam()
	{
		// The window is hidden and the team-building window is opened only once the scene
		// transition calls back.
		WndSceneTransitionStart(delegate
		{
			Hide();

			TGWndOpenHelper.Instance.ShowMakeTeam(this.gameObject, TGWndMakeTeam.MakeTemMode.Normal);
		});
	}

	/// <summary>
	/// Opens hero details for a held slot, but only when the slot has a hero whose SpawnID is
	/// positive. The held index comes from the parameter bound in Awake.
	/// </summary>
	void OnHoldHero(int InSlotIndex)
	{
		if (InSlotIndex != -1)
		{
			if (PartyMembers[InSlotIndex].slotdata != null)
			{
				if (PartyMembers[InSlotIndex].slotdata.SpawnID > 0)
				{
					WndSceneTransitionStart(delegate
					{
						Hide();

						TGWndOpenHelper.Instance.ShowHeroInfo(this.gameObject, PartyMembers[InSlotIndex].slotdata.SpawnID);
					});
				}
			}
		}
	}

	/// <summary>
	/// Opens details for the support friend by passing its user data with ID 0 instead of a spawn
	/// ID.
	/// </summary>
	void OnHoldUser()
	{
		if (SupportMember.userdata != null)
		{
			WndSceneTransitionStart(delegate
			{
				Hide();

				TGWndOpenHelper.Instance.ShowHeroInfo(this.gameObject, 0, SupportMember.userdata);
			});
		}
	}

	// 사용아이템 편성창 
	void OnEquipUsingItem()
	{
		WndSceneTransitionStart(OnEquipUsingItemCallback);
	}

	void OnEquipUsingItemCallback()
	{
		Hide();
		TGWndOpenHelper.Instance.ShowInventorySelect(this.gameObject, TGEnums.ItemTypes.BattleUsing);
	}
	/// <summary>
	/// Rebuilds everything shown for the current party: the top bar, the formation, leader and
	/// friend effect texts, every slot wrapper and the preset buttons. The isSetHero parameter is
	/// not read.
	/// </summary>
	void Refresh(long isSetHero = 0)
	{
		PartyNum = TGMasterInfos.Instance.CurrentParty;

		TGUITopBar.Instance.UpdateSubBarResources(true, 
                                                    "UICheckBattleReady", 
                                                    "UICheckBattleReady", 
                                                    string.Empty, 
                                                    TGUITopBar.SubType.Type1);

		TGMasterInfos.PartyInfo CurPartyInfo = TGMasterInfos.Instance.GetPartyInfo(PartyNum);
		TGFormationsTable.Formation CurFormation = TGFormationsTable.Instance.GetFormation(CurPartyInfo.PartyFormation);
		TGFormation.Formation cf = TGFormation.Instance.GetFormation(CurPartyInfo.PartyFormation);

		// 포메이션 레벨에 따른 효과.
		int FormationHPValue = (int)(Mathf.Lerp(CurFormation.Effects[0].MinValue, CurFormation.Effects[0].MaxValue, (float)(cf.Level) / (float)(cf.MaxLevel - 1)) * 100f);
		// A formation with a single effect supplies 0 as the second format argument.
		int FormationSPValue = (CurFormation.Effects.Count <= 1) ? 0 : (int)(Mathf.Lerp(CurFormation.Effects[1].MinValue, CurFormation.Effects[1].MaxValue, (float)(cf.Level) / (float)(cf.MaxLevel - 1)) * 100f);
		FormationDesc.text = "[55AAFF]" + 
                            Localization.Get(CurFormation.NameSID) + "[-] : " + string.Format(Localization.Get(CurFormation.StatDesc), 
                                                                                                FormationHPValue, 
                                                                                                FormationSPValue);

		if (!CurPartyInfo.IsActiveFormationEffect)
		{
			FormationDesc.text += "[ff8800](" + Localization.Get("UINotApplyEffect") + ")";
		}

		// The leader is found through the party's Leader index into PartyMembers. When no hero
		// matches, LeaderDesc keeps its previous text.
		TGHeroes.TGHeroSlot LeaderHero = TGHeroes.Instance.GetHero(TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[TGMasterInfos.Instance.GetPartyInfo(PartyNum).Leader]);

		if (LeaderHero != null)
		{
			TGLeaderskillsTable.LeaderSkill LeaderSkill = TGLeaderskillsTable.Instance.GetLeaderSkill(LeaderHero.CharacterInfo.Table.Skills.LeaderSkill);

			if (LeaderSkill != null)
			{
				// The number of effects decides how many percentage arguments go into the
				// localized description: two, one or none.
				if (LeaderSkill.Effects.Count > 1)
				{
					LeaderDesc.text = "[22FF22]" + Localization.Get(LeaderSkill.NameSID) + "[-] : " + string.Format(Localization.Get(LeaderSkill.Desc), (int)(LeaderSkill.Effects[0].Value * 100), (int)(LeaderSkill.Effects[1].Value * 100));
				}
				else
				{
					if (LeaderSkill.Effects.Count > 0)
					{
						LeaderDesc.text = "[22FF22]" + Localization.Get(LeaderSkill.NameSID) + "[-] : " + string.Format(Localization.Get(LeaderSkill.Desc), (int)(LeaderSkill.Effects[0].Value * 100));
					}
					else
					{
						LeaderDesc.text = "[22FF22]" + Localization.Get(LeaderSkill.NameSID) + "[-] : " + Localization.Get(LeaderSkill.Desc);
					}
				}
			}
			else
			{
				LeaderDesc.text = string.Empty;
			}
		}

		if (SupportMember.userdata != null)
		{
			TGLeaderskillsTable.LeaderSkill LeaderSkill = TGLeaderskillsTable.Instance.GetLeaderSkill(SupportMember.userdata.CharacterInfo.Table.Skills.LeaderSkill);
			// Friend grid cell, used below to mark the friend skill as not applied when the friend
			// cannot fight in that cell's job.
			int Point = TGFormationsTable.Instance.GetFriendSlot(CurPartyInfo.PartyFormation);

			if (LeaderSkill != null)
			{
				FriendDesc.text = "[DD8888]" + Localization.Get(LeaderSkill.NameSID) + "[-] : " + Localization.Get(LeaderSkill.Desc);
				if (LeaderSkill.Effects.Count > 1)
				{
					FriendDesc.text = "[22FF22]" + Localization.Get(LeaderSkill.NameSID) + "[-] : " + string.Format(Localization.Get(LeaderSkill.Desc), (int)(LeaderSkill.Effects[0].Value * 100), (int)(LeaderSkill.Effects[1].Value * 100));
				}
				else
				{
					if (LeaderSkill.Effects.Count > 0)
					{
						FriendDesc.text = "[22FF22]" + Localization.Get(LeaderSkill.NameSID) + "[-] : " + string.Format(Localization.Get(LeaderSkill.Desc), (int)(LeaderSkill.Effects[0].Value * 100));
					}
					else
					{
						FriendDesc.text = "[22FF22]" + Localization.Get(LeaderSkill.NameSID) + "[-] : " + Localization.Get(LeaderSkill.Desc);
					}
				}

				if (!SupportMember.userdata.CharacterInfo.IsAvailableBattle(CurFormation.Rows[Point / 3].Cols[Point % 3].Job))
				{
					FriendDesc.text += "[ff8800](" + Localization.Get("UINotApplyEffect") + ")";
				}
			}
			else
			{
				FriendDesc.text = string.Empty;
			}
		}
		else
		{
			FriendDesc.text = string.Empty;
		}

		// Party slots are rebuilt before the support slot, so their friend-skill bonus comes from
		// the SupportMember that existed before this refresh.
		for (int i = 0; i < (TGGlobal.MaxMember - 1); ++i)
		{
			long HeroUid = 0;
			HeroUid = TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[i];
			TGHeroes.TGHeroSlot Slot = TGHeroes.Instance.GetHero(HeroUid);

			// Each rebuild reuses the existing scene object, so the placeholders from Awake must
			// already be in place.
			PartyMembers[i] = new SlotPrefabClass(PartyMembers[i].gameObject, Slot, i, i == TGMasterInfos.Instance.GetPartyInfo(PartyNum).Leader);
		}

		SupportMember = new SlotPrefabClass(SupportMember.gameObject, FriendData, -1);

		// 멀티형식 진형 표시
		for (int i = 0; i < TGGlobal.MaxParty; ++i)
		{
			string suffix = (i + 1).ToString();

			if (PartyNum == i)
			{
				BtnMultiFormation[i].normalSprite = "UI_bnt_Character_formation_on_" + suffix;
				BtnMultiFormation[i].isEnabled = false;
			}
			else
			{
				if(TGUtil.PartyCheckOnPopup(false, i, false) == false)
				{
				    BtnMultiFormation[i].normalSprite = "UI_bnt_Character_formation_disabled_" + suffix;
				    BtnMultiFormation[i].isEnabled = false;	
				}
				else
				{
				    BtnMultiFormation[i].normalSprite = "UI_bnt_Character_formation_off_" + suffix;
				    BtnMultiFormation[i].isEnabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Saves the party before leaving for home.
	/// </summary>
	public override void OnHome()
	{
		TGGlobal.SaveParty();
		base.OnHome();
	}

	public void OnClose()
	{
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1);
		BattleReadyRoot.SetActive(false);
	}

	/// <summary>
	/// Keeps the window's contents when the quality selector reports enough memory; only otherwise
	/// does it run the base cleanup.
	/// </summary>
	public override void Clear()
	{
		if (TGQualitySelector.Instance.HasEnoughMem == true)
		{
			return;
		}

		base.Clear();
	}

	/// <summary>
	/// Reshows the window after another window closes, rebuilding the support slot from the stored
	/// FriendData before refreshing.
	/// </summary>
	public override void Restore()
	{
		TGScreenTransition.Instance.EndTransition();

		BattleReadyRoot.SetActive(true);
		SupportMember = new SlotPrefabClass(SupportMember.gameObject, FriendData, -1);
		Refresh();
	}

	/// <summary>
	/// Hides only the window root and the sub bar, without calling the base Hide.
	/// </summary>
	public override void Hide()
	{
		BattleReadyRoot.SetActive(false);
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1);
	}

	public static TGWndBattleReady Instance
	{
		get { return( ( TGWndBattleReady ) s_Instance.Target ); }
	}
}
