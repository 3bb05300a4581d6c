/*
 * Shows one tooltip panel, MsgRoot, for either a regular skill or a leader skill, filled from the
 * skill tables and placed at a given local position. Awake caches the child labels and sprites by
 * name and hides the panel, and both show methods depend on that cache. Both show methods let the
 * panel's collider take input only when no tutorial narrator is active. Hide just deactivates the
 * panel.
 */
using UnityEngine;

class TGSkillTooltip : MonoBehaviour
{
	private const float MaxY = 300;
	/// <summary>
	/// Local x limit for leader skill tooltips; ShowLeaderSkillInfo moves any larger x back to this
	/// value.
	/// </summary>
	private const float MaxX = 486;

	//Instance
	private static System.WeakReference s_Instance = new System.WeakReference(null);

	//Variables
	public GameObject MsgRoot = null;
	private UILabel LabelName = null;
	private UILabel LabelCool = null;
	private UILabel LabelDesc = null;
	private UISprite SpriteType = null;
	private UISprite SpriteRange = null;
	private UILabel LabelEffectDesc = null;
	public UISprite SpriteBG;

	//초기화
	private void Awake()
	{
		// Later calls reach the tooltip through the static Instance.
		s_Instance.Target = this;

		LabelName = TGUtil.GetChild(transform, "lbl_Name").GetComponent<UILabel>();
		LabelCool = TGUtil.GetChild(transform, "lbl_CoolTime").GetComponent<UILabel>();
		LabelDesc = TGUtil.GetChild(transform, "lbl_Desc").GetComponent<UILabel>();
		LabelEffectDesc = TGUtil.GetChild(transform, "lbl_EffectDesc").GetComponent<UILabel>();
		SpriteType = TGUtil.GetChild(transform, "spr_SkillTypeIcon").GetComponent<UISprite>();
		SpriteRange = TGUtil.GetChild(transform, "spr_SkillRange").GetComponent<UISprite>();
		// The tooltip starts hidden and appears only through a show call.
		MsgRoot.SetActive(false);
	}

	//Show
	public void ShowSkillInfo(Vector3 InPosition, int InSkillIndex, int InCasterIndex, int InExp, bool IsUlti)
	{
		TGSkillsTable.Skill skillTable = TGSkillsTable.Instance.GetSkill(InSkillIndex);

		LabelName.text = skillTable.NameSID;

		// The localized format string gets the skill's turn count, which is its cooldown.
		LabelCool.text = string.Format(Localization.Get("SkillCoolTime"), skillTable.Turn);

		// When the skill is in the master character's first or second skill slot during a battle,
		// the turn-count text is replaced by the item-skill cooldown text.
		if (TGBattle.Instance != null && TGBattle.Instance.MasterCharacter != null
			&& ((TGBattle.Instance.MasterCharacter.Skills[0] != null && TGBattle.Instance.MasterCharacter.Skills[0].SkillTable.Index == InSkillIndex)
			|| (TGBattle.Instance.MasterCharacter.Skills[1] != null && TGBattle.Instance.MasterCharacter.Skills[1].SkillTable.Index == InSkillIndex)))
        {
			LabelCool.text = Localization.Get("ItemSkillCoolTime");
		}

		SpriteType.spriteName = TGUtil.GetSkillTypeIcon(skillTable);
		SpriteRange.spriteName = TGUtil.GetSkillRangeIcon(skillTable);

		// The intensity is shown as a whole percent: a Calc of 1.25 is shown as 125.
		LabelDesc.text = string.Format(Localization.Get(skillTable.Desc), Mathf.RoundToInt(skillTable.Intensity.Calc * 100));
		// PowerUp is a multiplier shown as its gain, so 1.3 gives 30; prob 0.25 gives 25.
		LabelEffectDesc.text = string.Format(Localization.Get(skillTable.EffectDesc),
			Mathf.RoundToInt((skillTable.LinkEffect.PowerUp - 1) * 100),
			Mathf.RoundToInt(skillTable.ContEffect.prob * 100));

		// Unlike the leader skill tooltip, this position is used as given, with no clamping.
		MsgRoot.transform.localPosition = InPosition;
		MsgRoot.SetActive(true);
		// While a tutorial narrator object is active, the collider is disabled so the tooltip does
		// not take input.
		MsgRoot.GetComponent<BoxCollider>().enabled = TGUIWizTutorialNarrator.Instance == null || !TGUIWizTutorialNarrator.Instance.gameObject.activeSelf;
	}

	//Show
	public void ShowLeaderSkillInfo(Vector3 InPosition, int InSkillIndex)
	{
		//포지션이 화면 밖이다 싶은거 다시하기
		if (InPosition.x > MaxX)
			InPosition = new Vector3(MaxX, InPosition.y, InPosition.z);

		// Leader skills have no cooldown, type icon, range icon or effect line, so those fields
		// are cleared.
		TGLeaderskillsTable.LeaderSkill skillTable = TGLeaderskillsTable.Instance.GetLeaderSkill(InSkillIndex);

		// Each field that a regular skill tooltip may have filled is reset, so no text from an
		// earlier skill remains.
		LabelName.text = skillTable.NameSID;
		LabelCool.text = string.Empty;
		SpriteType.spriteName = string.Empty;
		SpriteRange.spriteName = string.Empty;
		LabelEffectDesc.text = string.Empty;
		// The description is set as stored, without the Localization.Get lookup that ShowSkillInfo
		// uses.
		LabelDesc.text = skillTable.Desc;

		MsgRoot.transform.localPosition = InPosition;
		MsgRoot.SetActive(true);
		MsgRoot.GetComponent<BoxCollider>().enabled = TGUIWizTutorialNarrator.Instance == null || !TGUIWizTutorialNarrator.Instance.gameObject.activeSelf;
	}

	//Hide
	public void Hide()
	{
		MsgRoot.SetActive(false);
	}

	//Get
	public static TGSkillTooltip Instance
	{
		// Null until a tooltip has run Awake.
		get { return s_Instance.Target as TGSkillTooltip; }
	}

	private void Init()
	{
	}
}
