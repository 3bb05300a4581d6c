/*
 * Drives one portrait slot of the battle party bar. It binds to a battle character, shows its HP
 * and ultimate-skill gauges, greys out on death, and turns taps on the slot into using or
 * reserving the ultimate. Awake caches the child widgets and their starting colors, so it must run
 * before SetCharacter, which fills every widget and ends by calling RefreshUltiGauge. After that,
 * the manager sends RefreshHP, RefreshUltiGauge and RefreshUltiRemainTurn to every slot. Gauge
 * changes animate through coroutines started by name while everything is visible, and snap
 * straight to the new value otherwise.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

class TGBattleHeroUI : MonoBehaviour
{
	[NonSerialized]
	[HideInInspector]
	public TGBattleCharacter LinkedCharacter = null;

	/// <summary>
	/// CharIndex and IsHelper are copied in SetCharacter so the manager's Refresh can find this
	/// slot again by table index and helper flag.
	/// </summary>
	[NonSerialized]
	[HideInInspector]
	public int CharIndex;

	[NonSerialized]
	[HideInInspector]
	public bool IsHelper = false;
	
	List<GameObject> SpriteStars = new List<GameObject>();

	UITexture SpriteIcon;
	UITexture SpriteIconGray;
	UISprite SpriteHP;
	UILabel LabelHP;
	UITexture SpriteUP;
	UILabel LabelUP;

	GameObject GroupUltiSkill;
	UISprite SprUltiSkillBase;

	GameObject GrpEnabled;

	UISprite UltiGage;
    /// <summary>
    /// Gauge is the ultimate points divided by the skill's cost, where 1 means the skill is
    /// affordable.
    /// </summary>
    float Gauge;
    float gageSize = 94f;

	/// <summary>
	/// Colors saved in Awake are the base that the death tint multiplies and that SetCharacter
	/// restores; a widget missing from these tables falls back to white.
	/// </summary>
	Dictionary<UISprite, Color> SpriteOriColor = new Dictionary<UISprite, Color>();
	Dictionary<UITexture, Color> TextureOriColor = new Dictionary<UITexture, Color>();
	Dictionary<UILabel, Color> LabelOriColor = new Dictionary<UILabel, Color>();

	UILabel LabelRemains;
	int PreHP = 0;

	void Awake()
	{
		for (int slotIdx = 0; slotIdx < 7; ++slotIdx)
		{
			SpriteStars.Add(TGUtil.GetChild(transform, "sprStar_" + (slotIdx + 1).ToString()));
		}
		
		SpriteIcon = TGUtil.GetChild(transform, "texHero").GetComponent<UITexture>();
		SpriteIconGray = TGUtil.GetChild(transform, "texHero_Gray").GetComponent<UITexture>();
		SpriteHP = TGUtil.GetChild(transform, "Gage_HP").GetComponent<UISprite>();
		LabelHP = TGUtil.GetChild(transform, "Number_hp").GetComponent<UILabel>();
		// The ultimate gauge is drawn as the hero icon's own fill, so SpriteUP and SpriteIcon are
		// the same widget.
		SpriteUP = SpriteIcon;
		LabelUP = TGUtil.GetChild(transform, "Number_sp").GetComponent<UILabel>();

		UltiGage = TGUtil.GetChild(transform, "Mask").GetComponentInChildren<UISprite>();
		UltiGage.gameObject.SetActive(false);

		SprUltiSkillBase = TGUtil.GetChild(transform, "Lethal_Circle").GetComponent<UISprite>();
		// Both delegates are bound by method name, so renaming OnUlti or OnHold breaks the tap and
		// hold handling.
		SprUltiSkillBase.gameObject.AddComponent<UIEventTrigger>().onClick.Add(new EventDelegate(this, "OnUlti"));
		SprUltiSkillBase.gameObject.GetComponent<UIEventTrigger>().onHold.Add(new EventDelegate(this, "OnHold"));

		LabelRemains = TGUtil.GetChild(transform, "lblRemains").GetComponent<UILabel>();
		
		GrpEnabled = TGUtil.GetChild(transform, "EF_grpUlti");
		GrpEnabled.SetActive(false);

		//애니메이션을 위해 처음 값 백업해둠

		foreach (var spr in GetComponentsInChildren<UISprite>(true))
		{
			SpriteOriColor.Add(spr, spr.color);
		}
		foreach (var tex in GetComponentsInChildren<UITexture>(true))
		{
			TextureOriColor.Add(tex, tex.color);
		}
		foreach (var lbl in GetComponentsInChildren<UILabel>(true))
		{
			LabelOriColor.Add(lbl, lbl.color);
		}

        // The marker moves along the height of the icon's parent panel, and ConvertSpriteUPGage
        // uses that same height in its ratio.
        gageSize = SpriteIcon.parent.GetComponent<UIPanel>().height;
    }

	/// <summary>
	/// Eases the HP fill over about 0.2 seconds and then snaps exactly to the target. The blend
	/// factor is 0.5 minus the time left, so it starts at 0.3 and rises toward 0.5; for example,
	/// going from 1.0 to 0.5, the first frame gives 0.85.
	/// </summary>
	IEnumerator UpdateHPGauge(float InTargetPercent)
	{
		for (float UpdateTime = 0.2f; UpdateTime > 0f; UpdateTime -= Time.deltaTime)
		{
			yield return TGUtil.WaitForEndOfFrame;

			SpriteHP.fillAmount = Mathf.Lerp(SpriteHP.fillAmount, InTargetPercent, 0.5f - UpdateTime);
		}

		SpriteHP.fillAmount = InTargetPercent;

		yield return null;
	}

	/// <summary>
	/// The manager sends every HP change to every slot, so these checks drop calls meant for other
	/// characters.
	/// </summary>
	public void RefreshHP(TGBattleCharacter InCharacter)
	{
		if (InCharacter == null)
		{
			return;
		}

		if (LinkedCharacter != InCharacter)
		{
			return;
		}

		// A coroutine cannot start on an inactive object, so when the slot, battle UI or party
		// group is inactive, or the UI is fading out, the values are set directly.
		if (!gameObject.activeSelf || !TGBattleUI.Instance.gameObject.activeSelf || !TGBattleHeroUIManager.Instance.GroupFriend.activeSelf || TGBattle.Instance.IsUIFadeOut)
		{
			StopCoroutine("UpdateHPGauge");

			LabelHP.text = LinkedCharacter.HP.ToString();

			SpriteHP.fillAmount = (float)LinkedCharacter.HP / (float)LinkedCharacter.MAXHP;

			return;
		}

		// StopCoroutine by name only matches coroutines that were started by name, so these two
		// calls must stay string-based.
		StopCoroutine("UpdateHPGauge");
		StartCoroutine("UpdateHPGauge", (float)LinkedCharacter.HP / (float)LinkedCharacter.MAXHP);
		
		LabelHP.text = LinkedCharacter.HP.ToString();
		
		if (PreHP > InCharacter.HP)
		{
			PreHP = InCharacter.HP;
		}

		// At zero HP every child widget, including inactive ones, tweens over 0.3 seconds to gray
		// times its saved color. SetCharacter tweens them back.
		if (LinkedCharacter.HP <= 0)
		{
			foreach (var spr in GetComponentsInChildren<UISprite>(true))
			{
				TweenColor.Begin(spr.gameObject, 0.3f, Color.gray * (SpriteOriColor.ContainsKey(spr) ? SpriteOriColor[spr] : Color.white), false);
			}
			foreach (var tex in GetComponentsInChildren<UITexture>(true))
			{
				TweenColor.Begin(tex.gameObject, 0.3f, Color.gray * (TextureOriColor.ContainsKey(tex) ? TextureOriColor[tex] : Color.white), false);
			}
			foreach (var lbl in GetComponentsInChildren<UILabel>(true))
			{
				TweenColor.Begin(lbl.gameObject, 0.3f, Color.gray * (LabelOriColor.ContainsKey(lbl) ? LabelOriColor[lbl] : Color.white), false);
			}

			UltiGage.gameObject.SetActive(false);
			LabelRemains.gameObject.SetActive(false);
		}
	}

	IEnumerator UpdateActGauge(float InTargetPercent)
	{
		for (float UpdateTime = 0.2f; UpdateTime > 0f; UpdateTime -= Time.deltaTime)
		{
			yield return TGUtil.WaitForEndOfFrame;
			SpriteUP.fillAmount = Mathf.Lerp(SpriteUP.fillAmount, InTargetPercent, 0.5f - UpdateTime);
			SetUltiGage();
		}

		SpriteUP.fillAmount = InTargetPercent;
		SetUltiGage();

		yield break;
	}

	/// <summary>
	/// Places the marker at Gauge times the panel height and scales it by 0.82 × (1 − |Gauge −
	/// 0.5|). Gauge 0.5 gives 0.82 and Gauge 0.9 gives 0.492. The marker is shown only strictly
	/// between 0 and 1.
	/// </summary>
	void SetUltiGage()
	{
        UltiGage.transform.localPosition = Vector3.up * gageSize * Gauge;
		UltiGage.gameObject.SetActive(Gauge > 0 && Gauge < 1);
        UltiGage.transform.localScale = Vector3.one * .82f * (1 - Mathf.Abs(Gauge - .5f));
    }

    public void RefreshUltiGauge()
    {
		if (LinkedCharacter == null)
		{
			return;
		}

		// For example, 30 points against a cost of 60 gives 0.5; points above the cost give more
		// than 1.
		Gauge = (float)TGBattle.Instance.UltiGauge / (float)LinkedCharacter.UltiSkill.SkillTable.ConsumeUltiPoint;
		if (!gameObject.activeSelf || !TGBattleHeroUIManager.Instance.GroupFriend.activeSelf || TGBattle.Instance.IsUIFadeOut)
		{
			SpriteUP.fillAmount = ConvertSpriteUPGage(Gauge);

			SetUltiGage();

			return;
		}
		if (TGBattle.Instance.GetCurrentCharacters().Contains(LinkedCharacter))
		{
			Gauge = 1;
		}

		StopCoroutine("UpdateActGauge");
		// Only increases animate; a decrease, such as after points are spent, snaps to the new
		// fill at once.
		if (SpriteUP.fillAmount < ConvertSpriteUPGage(Gauge))
		{
			StartCoroutine("UpdateActGauge", ConvertSpriteUPGage(Gauge));
		}
		else
		{
			SpriteUP.fillAmount = ConvertSpriteUPGage(Gauge);
			SetUltiGage();
		}
	}
	
	/// <summary>
	/// Maps a gauge value to the icon fill, with r equal to the panel height divided by the icon
	/// height: (Gauge + (1 − r) / 2) × r. With a panel of 94 and an icon of 100, r is 0.94, so
	/// Gauge 0 gives about 0.028 and Gauge 1 about 0.968.
	/// </summary>
	float ConvertSpriteUPGage(float Gauge)
	{
		float result = 0f;

		//실제로 gauge의 size와 UI 스프라이트의 size가 다르므로 실제 size의 ratio만큼 gauge를 먼저 조절하고,
		//늘어진 gauge가 조절되는 양만큼 offset을 조정한다.
        result = (Gauge + (1 - gageSize / SpriteIcon.height) * .5f) * (gageSize / SpriteIcon.height);

		return result;
	}

    public void SetCharacter(TGBattleCharacter InCharacter)
	{
		LinkedCharacter = InCharacter;

		CharIndex = InCharacter.CharacterTable.Index;
		IsHelper = InCharacter.IsHelper;

		SpriteIcon.mainTexture = TGUtil.GetCharacterIconTexture(LinkedCharacter.CharacterPrefab.IconSquare);
		
		SpriteIconGray.mainTexture = SpriteIcon.mainTexture;
		SpriteHP.fillAmount = (float)LinkedCharacter.HP / (float)LinkedCharacter.MAXHP;
		LabelHP.text = LinkedCharacter.HP.ToString();
		// The fill starts at 0 so that the RefreshUltiGauge call at the end of this method
		// animates it up from empty.
		SpriteUP.fillAmount = 0;
		LabelUP.text = LinkedCharacter.UltiSkill.SkillTable.ConsumeUltiPoint.ToString();

		if (LinkedCharacter.UltiSkill.RemainTurn <= 0)
		{
			LabelRemains.transform.gameObject.SetActive(false);
		}
		else
		{
			LabelRemains.transform.gameObject.SetActive(true);
			LabelRemains.text = LinkedCharacter.UltiSkill.RemainTurn.ToString();
		}

		// Color.white times the saved color equals the saved color, so this undoes the death tint
		// from RefreshHP.
		foreach (var spr in GetComponentsInChildren<UISprite>(true))
		{
			TweenColor.Begin(spr.gameObject, 0.3f, Color.white * (SpriteOriColor.ContainsKey(spr) ? SpriteOriColor[spr] : Color.white), false);
		}
		foreach (var tex in GetComponentsInChildren<UITexture>(true))
		{
			TweenColor.Begin(tex.gameObject, 0.3f, Color.white * (TextureOriColor.ContainsKey(tex) ? TextureOriColor[tex] : Color.white), false);
		}
		foreach (var lbl in GetComponentsInChildren<UILabel>(true))
		{
			TweenColor.Begin(lbl.gameObject, 0.3f, Color.white * (LabelOriColor.ContainsKey(lbl) ? LabelOriColor[lbl] : Color.white), false);
		}
		
		PreHP = InCharacter.HP;

		RefreshUltiGauge();
	}

	public void OnUlti()
	{
		if (LinkedCharacter == null)
		{
			return;
		}

		if (LinkedCharacter.IsDeath() || LinkedCharacter.IsReservationDeath())
		{
			return;
		}

		LinkedCharacter.UseUlti();
	}

	/// <summary>
	/// Opens the ultimate's tooltip 340 units right of and 50 below the slot, with x clamped to at
	/// least −435.
	/// </summary>
	public void OnHold()
	{
		TGBattle.Instance.IsSkillInfoMode = true;
		TGBattle.Instance.InfoSkill = LinkedCharacter.UltiSkill;

		LinkedCharacter.UltiSkill.CalcAvailableSlots();

		float posX = 340 + transform.localPosition.x;
		float posY = -50 + transform.localPosition.y;
		TGWndOpenHelper.Instance.ShowSkillTooltip(new Vector3(Mathf.Max(-435, posX), posY, 0), LinkedCharacter.UltiSkill.SkillTable.Index, -1, -1, false);
	}

	/// <summary>
	/// Reserves the ultimate only when it is usable and not already in ReservedUltiSkill, so a
	/// skill is never queued twice. A disabled reservation on either party blocks it.
	/// </summary>
	public void OnClicked()
	{
		if (LinkedCharacter == null)
		{
			return;
		}

		if (LinkedCharacter.IsDeath() || LinkedCharacter.IsReservationDeath())
		{
			return;
		}

		if (TGBattle.Instance.IsAllyPartyReservedDisabled(-1) || TGBattle.Instance.IsEnemyPartyReservedDisabled())
		{
			return;
		}

		if (LinkedCharacter.IsUltiEnable(false) && !TGBattle.Instance.ReservedUltiSkill.Contains(LinkedCharacter.UltiSkill))
		{
			if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
			{
				// In a raid, the client that controls the battle deducts the cost from both the
				// corps gauge and the battle gauge and reserves locally. Other clients only send a
				// relay request with the slot position.
				if (TGBattle.Instance.NeedControlBattle)
				{
					TGRaid.raidInstance.SetUltiGauge(LinkedCharacter.CorpsNum, TGRaid.raidInstance.UltiGauges[LinkedCharacter.CorpsNum] - LinkedCharacter.UltiSkill.SkillTable.ConsumeUltiPoint);
					TGBattle.Instance.UltiGauge -= LinkedCharacter.UltiSkill.SkillTable.ConsumeUltiPoint;
					TGUltiGauge.Instance.SetGauge(TGBattle.Instance.UltiGauge);
					TGBattle.Instance.ReservedUltiSkill.Add(LinkedCharacter.UltiSkill);
				}
				else
				{
					TGRaidManager.Instance.ReqC2CSendRelayReqUseUlti(LinkedCharacter.SlotPosition);
				}
			}
			else
			{
				TGBattle.Instance.UltiGauge -= LinkedCharacter.UltiSkill.SkillTable.ConsumeUltiPoint;
				TGUltiGauge.Instance.SetGauge(TGBattle.Instance.UltiGauge);
				TGBattle.Instance.ReservedUltiSkill.Add(LinkedCharacter.UltiSkill);
			}
		}
	}

	void Update()
	{
		if (LinkedCharacter == null)
		{
			return;
		}

		if (LinkedCharacter.UltiSkill == null)
		{
			return;
		}

		if (!LinkedCharacter.IsFriendly)
		{
			return;
		}

		if (!gameObject.activeSelf || !TGBattleHeroUIManager.Instance.GroupFriend.activeSelf || TGBattle.Instance.IsUIFadeOut)
		{
			return;
		}

		// The activeSelf checks keep this from calling SetActive on every frame.
		if (LinkedCharacter.IsUltiEnable(false))
		{
			if (!GrpEnabled.activeSelf)
			{
				GrpEnabled.SetActive(true);
			}
		}
		else
		{
			if (GrpEnabled.activeSelf)
			{
				GrpEnabled.SetActive(false);
			}
		}
	}

	IEnumerator AnimRemainActionTime(float InGauge)
	{
		yield break;
	}

	public void RefreshUltiRemainTurn(TGBattleCharacter InCharacter)
	{
		if (LinkedCharacter == null)
		{
			return;
		}

		if (LinkedCharacter != InCharacter)
		{
			return;
		}

		if (LinkedCharacter.UltiSkill == null)
		{
			return;
		}

		if (!LinkedCharacter.IsFriendly)
		{
			return;
		}

		// Uses the same rule as SetCharacter: the label is hidden at zero or fewer turns and shows
		// the count otherwise.
		if (LinkedCharacter.UltiSkill.RemainTurn <= 0)
		{
			LabelRemains.gameObject.SetActive(false);
		}
		else
		{
			LabelRemains.gameObject.SetActive(true);
			LabelRemains.text = LinkedCharacter.UltiSkill.RemainTurn.ToString();
		}
	}
}
