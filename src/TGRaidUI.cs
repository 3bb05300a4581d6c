/*
 * Drives the raid battle HUD. Awake binds named child widgets (boss gauge, timer, three buff
 * icons, and HP and attack panels for four corps of five heroes) and names each corps from
 * TGRaidManager room users. Enabling starts InitProcedure, which waits for a boss at EnemyCenter,
 * sets its name, portrait and boost icons, then runs LoopProcedure every frame. That loop updates
 * the boss gauge and, while the party panel is shown, the hero HP gauges and each corps' damage
 * share. LateUpdate separately refreshes the countdown and the boss's buff icons.
 * ShowPartyCondition fills the HPGageIcons maps that the HP update and DieHPGage read.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using System.Linq;

public class TGRaidUI : TGBattleUI
{
	/// <summary>
	/// HP panel bindings for one corps: five hero portraits and death markers, plus HPGageIcons,
	/// which maps a character table index to that hero's gauge sprite.
	/// </summary>
	public class HPStat
	{
        public UILabel MasterName;
		public bool IsEmpty = false;
		public int MaxHP;
		public UITexture[] MasterIcon = new UITexture[5];
		public GameObject[] DieIcon = new GameObject[5];
		public Dictionary<int, UISprite> HPGageIcons = new Dictionary<int, UISprite>();

		public HPStat()
        { }
	}
	
	/// <summary>
	/// Attack-share panel bindings for one corps: leader portrait, share bar, an "own/total" label
	/// and a percent label.
	/// </summary>
	public class AtkStat
	{
		public UITexture MasterIcon;
		public UISprite MasterAtkGauge;
		public UILabel MasterAtk;
        public UILabel MasterName;
		public UILabel MasterPercent;
		public int MaxpAtk = 0;

        public AtkStat()
        { }
	}
	
	private GameObject GroupParty;
	private GameObject RaidPartyInfoRoot;

	private GameObject GroupHP;
	private GameObject GroupAtk;
	
	[NonSerialized][HideInInspector]
	public TGRaidUIChat RaidUIChat;
	[NonSerialized][HideInInspector]
	public TGRaidLoadingProgressPopup RaidLoadingProgress;

	private GameObject ContEffIcons;
	private UIButton HPButton;
	private UIButton AtkButton;
	
	private GameObject BtnPartyCondition;
	private GameObject BossGuage;
	private UITexture texBossImage;
	private UISprite sprUpdateGage;
	private UISprite sprUpdateGageBack;
	private UILabel lblUpdateGagePercent;
	private UILabel lblBossName;
	private UILabel lblRemainTime;

	private bool ShowUI = false;

	private TGBuffIndicator[] BuffIndicators = new TGBuffIndicator[3];

	private HPStat[] HPStats = new HPStat[4];
	private AtkStat[] AtkStats = new AtkStat[4];

	private int totalBossHP = 0;

	private float LastAlertTime = 0; 
	private bool IsAlertRed = false;

	private TGBattleCharacter LinkedCharacter;

	/// <summary>
	/// The weak reference means the static accessor does not keep the HUD alive by itself, and
	/// RaidInstance yields null once the object is collected.
	/// </summary>
	private static WeakReference s_RaidInstance = new WeakReference(null);
	public new static TGRaidUI RaidInstance { get { return (TGRaidUI)s_RaidInstance.Target; } }
	
	public override void Awake()
	{
		base.Awake();
		s_RaidInstance.Target = this;
	
		RaidUIChat = GetComponent<TGRaidUIChat>();
		RaidLoadingProgress = TGUtil.GetChild(transform, "UIWiz_RaidLoadingProgressPopup").GetComponent<TGRaidLoadingProgressPopup>();

        RaidPartyInfoRoot = TGUtil.GetChild(transform, "RaidPartyInfoRoot");
		GroupParty = TGUtil.GetChild(transform, "grp_PartyCondition");
		
		GroupHP = TGUtil.GetChild(transform, "grp_HpCondition");
		GroupAtk = TGUtil.GetChild(transform, "grp_ATKCondition");
		
		ContEffIcons = TGUtil.GetChild(transform, "RaidPartyCondition_01", "ContEffIcons");
		for (int i = 0; i < BuffIndicators.Length; i++)
		{
			BuffIndicators[i] = TGUtil.GetChild(ContEffIcons.transform, "Item_" + i).GetComponent<TGBuffIndicator>();
		}

		HPButton = TGUtil.GetChild(transform, "btn_Tab_HpCondition").GetComponent<UIButton>();
		HPButton.onClick.Add(new EventDelegate(this, "OnTapHP"));
		
		AtkButton = TGUtil.GetChild(transform, "btn_Tab_ATKCondition").GetComponent<UIButton>();
		AtkButton.onClick.Add(new EventDelegate(this, "OnTapAtk"));

		BossGuage = TGUtil.GetChild(transform, "BossGuage");
		texBossImage = TGUtil.GetChild(BossGuage.transform, "Icon_Boss").GetComponent<UITexture>();
		sprUpdateGage = TGUtil.GetChild(BossGuage.transform, "sprGauge").GetComponent<UISprite>();
		sprUpdateGageBack = TGUtil.GetChild(BossGuage.transform, "sprGauge_back").GetComponent<UISprite>();
		lblUpdateGagePercent = TGUtil.GetChild(BossGuage.transform, "lblBossHP").GetComponent<UILabel>();
		lblBossName = TGUtil.GetChild(BossGuage.transform, "lblName").GetComponent<UILabel>();
		lblRemainTime = TGUtil.GetChild(transform, "RemainTime").GetComponent<UILabel>();

		// Four corps and five hero slots match the array sizes above.
		// TGRaidManager.Instance.RaidRoomUsers must hold at least four entries when Awake runs.
		for (int i = 0; i < 4; i++)
		{
			HPStats[i] = new HPStat();
			AtkStats[i] = new AtkStat();

			GameObject SubGroup = TGUtil.GetChild(GroupHP.transform, "grp_PartyHP" + i);
			HPStats[i].MasterName = TGUtil.GetChild(SubGroup.transform, "lbl_Name").GetComponent<UILabel>();
			
			for (int j = 0; j < 5; j++)
			{
				GameObject SubSubGroup = TGUtil.GetChild(SubGroup.transform, "HeroSlot" + j);
				HPStats[i].MasterIcon[j] = TGUtil.GetChild(SubSubGroup.transform, "sprHeroImage01").GetComponent<UITexture>();
				HPStats[i].DieIcon[j] = TGUtil.GetChild(SubSubGroup.transform, "sprHeroImage_die");
				HPStats[i].DieIcon[j].SetActive(false);
				if (j == 0)
				{
					HPStats[i].MasterName.mAutoSetLocalizedString = false;
					// A positive mercenaryIndex means userName is passed through Localization.Get;
					// otherwise it is shown as is. Auto-localization is switched off first so the
					// label keeps this text.
					if (TGRaidManager.Instance.RaidRoomUsers[i].mercenaryIndex > 0)
					{
                        HPStats[i].MasterName.text = Localization.Get(TGRaidManager.Instance.RaidRoomUsers[i].userName);
					}
					else
					{
						HPStats[i].MasterName.text = TGRaidManager.Instance.RaidRoomUsers[i].userName;
					}
				}
			}
			
			SubGroup = TGUtil.GetChild(GroupAtk.transform, "grp_PartyARK" + i);
			AtkStats[i].MasterIcon = TGUtil.GetChild(SubGroup.transform, "sprHeroImage").GetComponent<UITexture>();
			AtkStats[i].MasterAtkGauge = TGUtil.GetChild(SubGroup.transform, "sprATKBar").GetComponent<UISprite>();
			AtkStats[i].MasterAtk = TGUtil.GetChild(SubGroup.transform, "lbl_Text").GetComponent<UILabel>();
			AtkStats[i].MasterPercent = TGUtil.GetChild(SubGroup.transform, "lbl_Percent").GetComponent<UILabel>();
			AtkStats[i].MasterPercent.text = "0%";
            
			AtkStats[i].MasterName = TGUtil.GetChild(SubGroup.transform, "lbl_Name").GetComponent<UILabel>();
			AtkStats[i].MasterName.mAutoSetLocalizedString = false;

			if (TGRaidManager.Instance.RaidRoomUsers[i].mercenaryIndex > 0)
			{
                AtkStats[i].MasterName.text = Localization.Get(TGRaidManager.Instance.RaidRoomUsers[i].userName);
			}
			else
			{
				AtkStats[i].MasterName.text = TGRaidManager.Instance.RaidRoomUsers[i].userName;
			}
		}
		
		OnTapHP();
		
		BtnPartyCondition = TGUtil.GetChild(transform, "btn_TogglePartyCondition");
        BtnPartyCondition.AddComponent<UIEventTrigger>().onClick.Add(new EventDelegate(this, "OnTogglePartyCondition"));
		BtnPartyCondition.SetActive(false);

		HidePartyCondition();
		
		ShowUI = false;
		// A zero-length tween snaps the party info root to its hidden position at once.
		TogglePartyConditionUI(0f);
		
		TGUtil.GetChild(transform, "grp_PlayBtn").gameObject.SetActive(false);
		AttachButton.gameObject.SetActive(false);
		
		GameObject UpDateCircle = TGUtil.GetChild(BossGuage.transform, "Widespread");
		UpDateCircle.SetActive(false);

		GameObject FireEff = TGUtil.GetChild(BossGuage.transform, "Fire");
		FireEff.SetActive(true);
		
		RaidUIChat.InitBalloon();
	}
	
	private void OnEnable()
	{
		// Runs on every enable. The coroutine belongs to this behaviour, so disabling the object
		// stops it.
		StartCoroutine(InitProcedure());
	}

	private void LateUpdate()
	{
		// Nothing is updated, not even the timer, until enemies exist.
		if (TGBattle.Instance.m_enemies.Count == 0)
			return;

		// A boss is searched for only while none is linked. If several enemies have BossAdj, the
		// last one enumerated wins.
		if (LinkedCharacter == null)
		{
			foreach (TGBattleCharacter character in TGBattle.Instance.m_enemies.Values)
			{
				if (character.BossAdj != null)
				{
					LinkedCharacter = character;
				}
			}
		}

		// Update RaidRemainTime
		int ClearTime = TGRaid.raidInstance.RaidBossAdj.Phases[TGRaid.raidInstance.RaidBossAdj.Phases.Count - 1].ConditionTime;
		// Remaining time is the last phase's ConditionTime minus the real time elapsed, excluding
		// StoppedRaidTime. Example: ClearTime 300, realtime 150.4, start 50, stopped 10 gives
		// (int)(300 - 90.4) = 209. Before the raid starts (RaidStartTime 0) the full time is
		// shown, and the result is clamped to 0..ClearTime.
		int RemainTime = (int)(ClearTime - (Time.realtimeSinceStartup - TGRaid.raidInstance.RaidStartTime - TGRaid.raidInstance.StoppedRaidTime));
		if (TGRaid.raidInstance.RaidStartTime == 0)
			RemainTime = ClearTime;
		RemainTime = Mathf.Max(0, Mathf.Min(RemainTime, ClearTime));

		if (RemainTime > 0)
		{
			// 209 seconds splits into 3 and 29 and is shown as "3:29".
			int RealMin = RemainTime / 60;
			int RealSec = RemainTime - RealMin*60;
			// Under one minute the text switches between two NGUI colour codes every half second.
			// It is timed by real time, so it blinks whatever the time scale.
			if (RemainTime < 60)
			{
				if (Time.realtimeSinceStartup - LastAlertTime > 0.5f)
				{
					IsAlertRed = !IsAlertRed;
					LastAlertTime = Time.realtimeSinceStartup;
				}

				if (IsAlertRed)
					lblRemainTime.text = "[ff0000]" + RealMin.ToString("0") + ":" + RealSec.ToString("00");
				else
					lblRemainTime.text = "[fbff00]" + RealMin.ToString("0") + ":" + RealSec.ToString("00");
			}
			else
			{
				lblRemainTime.text = RealMin.ToString("0") + ":" + RealSec.ToString("00");
			}

		}
		else
			lblRemainTime.text = "[ff0000]0:00";

		if (LinkedCharacter == null)
			return;

		List<TGContinousEffect> EffectList = LinkedCharacter.GetContEffectList();

		if (EffectList != null && BuffIndicators != null)
		{
			// Of the three buff slots, any beyond the boss's effect count get SetBuff(null), so
			// icons of effects that have ended are cleared.
			for (int i = 0; i < 3; i++)
			{
				if (i >= EffectList.Count || i >= BuffIndicators.Length)
				{
					BuffIndicators[i].SetBuff(null);
					continue;
				}

				BuffIndicators[i].SetBuff(EffectList[i]);
			}
		}
    }
    
	private void OnTapHP()
	{
		// The button of the active tab is disabled so that it cannot be pressed again.
		HPButton.isEnabled = false;
		AtkButton.isEnabled = true;
		GroupHP.SetActive(true);
		GroupAtk.SetActive(false);
	}
	
	private void OnTapAtk()
	{
		HPButton.isEnabled = true;
		AtkButton.isEnabled = false;
		GroupHP.SetActive(false);
		GroupAtk.SetActive(true);
	}
	
	public void ShowPartyCondition()
	{
		for (int i = 0; i < TGGlobal.RaidCorpsCount; i++)
		{
			// Corps whose first hero index is -1 are skipped, so their panels keep what Awake set.
			if (TGRaidManager.Instance.CorpsDatas[i].heros[0].characterindex == -1)
				continue;
			
			var prefab = TGCharprefabsTable.Instance.GetCharPrefab(TGCharsTable.Instance.GetCharacter(TGRaidManager.Instance.CorpsDatas[i].heros[0].characterindex).CharPrefab);
			AtkStats[i].MasterIcon.mainTexture = TGUtil.GetCharacterIconTexture(prefab);
			
			GameObject SubGroup = TGUtil.GetChild(GroupHP.transform, "grp_PartyHP" + i);
			for (int j = 0; j < HPStats[i].MasterIcon.Length; j++)
			{
				GameObject SubSubGroup = TGUtil.GetChild(SubGroup.transform, "HeroSlot" + j);
				// Slots with no table entry get no portrait and have their "HPGauge" child hidden.
				// Filled slots register their "Gauge" sprite under the character index only once,
				// so repeat calls don't add duplicate keys. LoopProcedure looks gauges up by
				// CharacterTable.Index.
				if (TGCharsTable.Instance.GetCharacter(TGRaidManager.Instance.CorpsDatas[i].heros[j].characterindex) != null)
				{
					var htprefab = TGCharprefabsTable.Instance.GetCharPrefab(TGCharsTable.Instance.GetCharacter(TGRaidManager.Instance.CorpsDatas[i].heros[j].characterindex).CharPrefab);
					HPStats[i].MasterIcon[j].mainTexture = TGUtil.GetCharacterIconTexture(htprefab);
					
					if (!HPStats[i].HPGageIcons.ContainsKey(TGRaidManager.Instance.CorpsDatas[i].heros[j].characterindex))
					{
						HPStats[i].HPGageIcons.Add(TGRaidManager.Instance.CorpsDatas[i].heros[j].characterindex, TGUtil.GetChild(SubSubGroup.transform, "Gauge").GetComponent<UISprite>());
					}
				}
				else
				{
					HPStats[i].MasterIcon[j].mainTexture = null;
					TGUtil.GetChild(SubSubGroup.transform, "HPGauge").SetActive(false);
				}
			}
			
			int totalHP = 0;
			foreach (TGBattleCharacter ACharacter in TGBattle.Instance.m_allies[i].Values)
			{
				totalHP += ACharacter.MAXHP;
			}
			AtkStats[i].MaxpAtk = 10000;
		}
		
		// LoopProcedure updates these panels only while this group is active.
		GroupParty.SetActive(true);
		
		OnTapHP();
		
		BtnPartyCondition.SetActive(true);
	}
	
	public void HidePartyCondition()
	{
		GroupParty.SetActive(false);
		BtnPartyCondition.SetActive(false);
	}
	
	private IEnumerator InitProcedure()
	{
		// Polls every 0.1 s until the center enemy slot is filled. The boss reference is then read
		// once and reused by the loop.
		while (!TGBattle.Instance.m_enemies.ContainsKey(TGSlotPosition.EnemyCenter))
		{
			yield return TGUtil.GetWaitForSeconds(0.1f);
		}

        TGBattleCharacter boss = TGBattle.Instance.m_enemies[TGSlotPosition.EnemyCenter];

        lblBossName.text = TGBattleStageManager.Instance.stage.NameSID;
		
		TGStagesTable.Stage Stage = TGStagesTable.Instance.GetStage(TGBattleStageManager.Instance.stage.Index);
		if (Stage != null)
		{
			texBossImage.mainTexture = TGUtil.GetBossIconTexture(Stage.BossFaceIcon);
		}

		// Boost Setting
		for (int i = 0; i < BoostList.Count; i++)
		{
			// Slots with an index below the boost item count show that item's icon, and the rest
			// are hidden.
			if (i < TGBoostItem.Instance.BoostItems.Count)
			{
				if (!BoostList[i].gameObject.activeSelf)
				{
					BoostList[i].gameObject.SetActive(true);
				}
				BoostList[i].spriteName = TGBoostitemsTable.Instance.GetBoostItem(TGBoostItem.Instance.BoostItems[i].Index).Icon;
			}
			else
			{
				if (BoostList[i].gameObject.activeSelf)
				{
					BoostList[i].gameObject.SetActive(false);
				}
			}
		}

		// Runs the frame loop inline. Once it ends (no enemy at the center slot, or a battle index
		// other than 0), the boss gauge is hidden.
		yield return LoopProcedure(boss);

		if (BossGuage.activeSelf)
			BossGuage.SetActive(false);
	}



	private IEnumerator LoopProcedure(TGBattleCharacter boss)
	{
		while(TGBattle.Instance.m_enemies.Count > 0 && TGBattle.Instance.m_enemies.ContainsKey(TGSlotPosition.EnemyCenter))
		{
			// Only battle index 0 drives the gauge. Any other index ends the loop at once with
			// yield break.
			if (boss != null && TGBattleStageManager.Instance.CurBattleIdx == 0)
			{
				sprUpdateGage.fillAmount = (float)boss.HP / (float)boss.MAXHP;

				if (sprUpdateGage.fillAmount != sprUpdateGageBack.fillAmount)
				{
					// The back gauge eases toward the front one by 10% of the gap each frame, so
					// it trails behind as a damage bar: going from 0.8 toward 0.6 it reads 0.78,
					// then 0.762.
					sprUpdateGageBack.fillAmount = Mathf.Lerp (sprUpdateGageBack.fillAmount, sprUpdateGage.fillAmount, 0.1f);
				}
					  
				// HP above zero but under 1% shows "1%" instead of truncating to "0%". Otherwise
				// the value is truncated, so 0.457 shows "45%".
				if (sprUpdateGage.fillAmount > 0.0f && sprUpdateGage.fillAmount < 0.01f)
				{
					lblUpdateGagePercent.text = "1%";
				}
				else
				{
					lblUpdateGagePercent.text = ((int)(sprUpdateGage.fillAmount * 100.0f)).ToString () + "%";
				}
			}
			else
				yield break;

			if (GroupParty.activeSelf)
			{
				// The total is the sum of StackDamages over all corps, floored at 0.
				int TotalAtk = 0;
				for (int i = 0; i < TGGlobal.RaidCorpsCount; i++)
				{
					TotalAtk += TGRaid.raidInstance.StackDamages[i];
				}
				TotalAtk = Mathf.Max(TotalAtk, 0);
				
				for (int i = 0; i < TGGlobal.RaidCorpsCount; i++)
				{
					int HP = 0;
					int Atk = 0;
					
					foreach (TGBattleCharacter ACharacter in TGBattle.Instance.m_allies[i].Values)
					{
						// Only living heroes update their gauge, so a dead hero's gauge keeps its
						// last value.
						if (ACharacter.HP > 0)
						{
							if (HPStats[i].HPGageIcons.ContainsKey(ACharacter.CharacterTable.Index))
							{
								HPStats[i].HPGageIcons[ACharacter.CharacterTable.Index].fillAmount = (float)ACharacter.HP / (float)ACharacter.MAXHP;
							}
						}
						HP += ACharacter.HP;
					}

					Atk = TGRaid.raidInstance.StackDamages[i];
					AtkStats[i].MasterAtk.text = Atk + "/" + TotalAtk;
					
					if (boss != null)
					{
					 	// A zero total leaves every bar empty instead of dividing by zero. For
					 	// example, 250 of 1000 gives a 0.25 bar and "25%", and shares under 1%
					 	// also show "1%".
					 	if (TotalAtk == 0)
					 	{
							AtkStats[i].MasterAtkGauge.fillAmount = 0;
						 }
						 else
						 {
							 AtkStats[i].MasterAtkGauge.fillAmount = (float)Atk / (float)TotalAtk;
						 }

						if (AtkStats[i].MasterAtkGauge.fillAmount > 0.0f && AtkStats[i].MasterAtkGauge.fillAmount < 0.01f)
						{
							AtkStats[i].MasterPercent.text = "1%";
						}
						else
						{
							AtkStats[i].MasterPercent.text = (int)(AtkStats[i].MasterAtkGauge.fillAmount * 100.0f) + "%";
						}
					}
				}
			}
			
			yield return null;
		}
	}
	
	private void OnToggleCamera()
	{
		if (TGRaid.raidInstance)
		{
			TGRaid.raidInstance.ToggleCamera();
		}
	}
	
	private void OnTogglePartyCondition()
	{
		// Flips the shown state and slides over 0.4 s. Awake starts it hidden.
		ShowUI = ! ShowUI;
		TogglePartyConditionUI(0.4f);
	}
	
	private void TogglePartyConditionUI(float time)
	{
		// Hidden places the root at x 305 and shown at x -80, both at y 50. With ignoreTimeScale
		// false, the slide follows Time.timeScale.
		Vector3 targetPos = Vector3.zero;
		if (! ShowUI)
		{
			BtnPartyCondition.GetComponent<UISprite>().spriteName = "UI_tab05";
			targetPos = new Vector3(305.0f, 50.0f, 0.0f);
		}
		else
		{
			BtnPartyCondition.GetComponent<UISprite>().spriteName = "UI_tab05";
			targetPos = new Vector3(-80.0f, 50.0f, 0.0f);
		}

		UITweener tween = TweenPosition.Begin(RaidPartyInfoRoot, time, targetPos);
		tween.ignoreTimeScale = false;
		tween.method = UITweener.Method.EaseInOut;
	}
	

	public void DieCharacterUI(int corps, int index)
	{
		// Corps at or above 4 and slots at or above 5 are ignored. Only slots that have a portrait
		// are greyed and get the death marker.
		if (corps < 4 && index < 5)
		{
			if (HPStats[corps].MasterIcon[index].mainTexture != null)
			{
				HPStats[corps].MasterIcon[index].color = Color.gray;
				HPStats[corps].DieIcon[index].SetActive(true);
			}
		}
	}

	public void DieHPGage(int corps, int charindex)
	{
		if (HPStats[corps].HPGageIcons.ContainsKey(charindex))
		{
			// Hides the gauge's parent, so the whole bar disappears, not just the fill. Unknown
			// indexes are ignored.
			HPStats[corps].HPGageIcons[charindex].transform.parent.gameObject.SetActive(false);
		}
	} 

	public void StartDangerEffect()
	{
		// Reverses Awake's setup: the "Widespread" effect is shown and "Fire" is hidden. The fill
		// then pulses between white and dark red, ping-ponging every 0.25 s.
		GameObject UpDateCircle = TGUtil.GetChild(BossGuage.transform, "Widespread");
		UpDateCircle.SetActive(true);

		GameObject FireEff = TGUtil.GetChild(BossGuage.transform, "Fire");
		FireEff.SetActive(false);

		GameObject FillSprite = TGUtil.GetChild(BossGuage.transform, "sprGauge");
		FillSprite.GetComponent<UIWidget>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		UITweener tween = TweenColor.Begin(FillSprite, 0.25f, new Color(0.6f, 0.0f, 0.0f, 1.0f), true);
		tween.method = UITweener.Method.EaseInOut;
		tween.style = UITweener.Style.PingPong;
	}
}
