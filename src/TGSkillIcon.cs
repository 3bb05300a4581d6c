/*
 * Drives one skill icon widget. Awake adds a click trigger and a collider and finds the child
 * sprites and label by name; SetInfo or SetLeaderSkillInfo then fill them from the skill tables. A
 * click sends ReturnIndex to TargetFunction on TargetObj through SendMessage. EnableTooltip adds
 * press, release and hover-out handlers that show a skill or leader-skill tooltip above the icon
 * and hide it again.
 */
using System;
using UnityEngine;

internal class TGSkillIcon : MonoBehaviour
{
	private void Awake()
	{
		// The handler is bound by method name, so renaming OnSelected breaks the click.
		base.gameObject.AddComponent<UIEventTrigger>().onClick.Add(new EventDelegate(this, "OnSelected"));
		this.SpriteIcon = base.GetComponent<UISprite>();
		// These child names must match the prefab hierarchy for the lookups to find them.
		this.LabelLevel = TGUtil.GetChild(base.transform, "lbl_Level").GetComponent<UILabel>();
		this.SpriteSelected = TGUtil.GetChild(base.transform, "sprSelect");
		this.SpriteFrame = TGUtil.GetChild(base.transform, "sprColorFrame").GetComponent<UISprite>();
		this.SpriteSkillType = TGUtil.GetChild(base.transform, "sprIconType").GetComponent<UISprite>();
		this.SpriteSkillRange = TGUtil.GetChild(base.transform, "sprIconBlock").GetComponent<UISprite>();
		// A 120×120 collider lets the icon receive UI input events.
		base.gameObject.AddComponent<BoxCollider>().size = new Vector3(120f, 120f, 1f);
	}

	public void EnableTooltip()
	{
		// Adds a separate trigger component on each call, so calling it twice registers the
		// handlers twice.
		UIEventTrigger uieventTrigger = base.gameObject.AddComponent<UIEventTrigger>();
		uieventTrigger.onPress.Add(new EventDelegate(this, "OnPressed"));
		uieventTrigger.onRelease.Add(new EventDelegate(this, "OnReleased"));
		uieventTrigger.onHoverOut.Add(new EventDelegate(this, "OnHoverOut"));
	}

	private void OnPressed()
	{
		if (this.IsLeaderSkill)
		{
			Vector3 uiPosition = TGUtil.GetUIPosition(base.transform.position);
			// X is held at no less than −435 in UI space and the tooltip is raised 150 units; an
			// icon at x −500 gets its tooltip at x −435.
			TGWndOpenHelper.Instance.ShowLeaderSkillTooltip(new Vector3(Mathf.Max(-435f, uiPosition.x), uiPosition.y, 0f) + new Vector3(0f, 150f, 0f), this.SkillIndex);
		}
		else
		{
			Vector3 uiPosition2 = TGUtil.GetUIPosition(base.transform.position);
			TGWndOpenHelper.Instance.ShowSkillTooltip(new Vector3(Mathf.Max(-435f, uiPosition2.x), uiPosition2.y, 0f) + new Vector3(0f, 150f, 0f), this.SkillIndex, -1, -1, false);
		}
	}

	private void OnReleased()
	{
		TGWndOpenHelper.Instance.HideSkillTooltip();
	}

	private void OnHoverOut()
	{
		TGWndOpenHelper.Instance.HideSkillTooltip();
	}

	public void OnSelected()
	{
		// Dispatches only when both a target object and a non-empty function name are set.
		if (this.TargetObj && this.TargetFunction != string.Empty)
		{
			this.TargetObj.SendMessage(this.TargetFunction, this.ReturnIndex);
		}
	}

	public void SetInfo(int InSkillIndex, int InSkillLevel, bool IsSelected, TGEnums.AttrTypes InAttr, int InReturnIndex = -1)
	{
		// An unknown index shows an error window and returns before any field or sprite changes,
		// so the icon keeps its previous content.
		if (TGSkillsTable.Instance.GetSkill(InSkillIndex) == null)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "Invalid Skill Index = " + InSkillIndex, TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
			return;
		}
		this.SkillIndex = InSkillIndex;
		// −1 means the click reports the skill index itself.
		if (InReturnIndex == -1)
		{
			this.ReturnIndex = this.SkillIndex;
		}
		else
		{
			this.ReturnIndex = InReturnIndex;
		}
		if (TGBattleiconsTable.Instance.GetBattleIcon(TGSkillsTable.Instance.GetSkill(InSkillIndex).Icon) != null)
		{
			this.SpriteIcon.spriteName = TGBattleiconsTable.Instance.GetBattleIcon(TGSkillsTable.Instance.GetSkill(InSkillIndex).Icon).Name;
		}
		else
		{
			// A skill without a battle icon entry shows an empty sprite.
			this.SpriteIcon.spriteName = string.Empty;
		}
		this.LabelLevel.gameObject.SetActive(true);
		this.SpriteFrame.spriteName = TGUtil.GetSkillIconFrame(InAttr);
		this.SpriteSkillType.spriteName = TGUtil.GetSkillTypeIcon(TGSkillsTable.Instance.GetSkill(this.SkillIndex));
		this.SpriteSkillRange.spriteName = TGUtil.GetSkillRangeIcon(TGSkillsTable.Instance.GetSkill(this.SkillIndex));
		if (this.SpriteSelected != null)
		{
			if (IsSelected)
			{
				this.SpriteSelected.SetActive(true);
			}
			else
			{
				this.SpriteSelected.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Marks the icon as a leader skill so OnPressed shows the leader tooltip, and hides the level
	/// label and the type and range sprites.
	/// </summary>
	public void SetLeaderSkillInfo(int InSkillIndex, bool IsSelected, TGEnums.AttrTypes InAttr, int InReturnIndex = -1)
	{
		this.IsLeaderSkill = true;
		this.SkillIndex = InSkillIndex;
		if (InReturnIndex == -1)
		{
			this.ReturnIndex = this.SkillIndex;
		}
		else
		{
			this.ReturnIndex = InReturnIndex;
		}
		if (TGBattleiconsTable.Instance.GetBattleIcon(TGLeaderskillsTable.Instance.GetLeaderSkill(InSkillIndex).Icon) != null)
		{
			this.SpriteIcon.spriteName = TGBattleiconsTable.Instance.GetBattleIcon(TGLeaderskillsTable.Instance.GetLeaderSkill(InSkillIndex).Icon).Name;
		}
		else
		{
			this.SpriteIcon.spriteName = string.Empty;
		}
		this.LabelLevel.gameObject.SetActive(false);
		this.SpriteFrame.spriteName = TGUtil.GetSkillIconFrame(InAttr);
		this.SpriteSkillType.gameObject.SetActive(false);
		this.SpriteSkillRange.gameObject.SetActive(false);
		if (this.SpriteSelected != null)
		{
			if (IsSelected)
			{
				this.SpriteSelected.SetActive(true);
			}
			else
			{
				this.SpriteSelected.SetActive(false);
			}
		}
	}

	private UISprite SpriteIcon;

	private GameObject SpriteSelected;

	private UILabel LabelLevel;

	private UISprite SpriteFrame;

	private UISprite SpriteSkillType;

	private UISprite SpriteSkillRange;

	public GameObject TargetObj;

	/// <summary>
	/// Stays −1 until SetInfo or SetLeaderSkillInfo runs.
	/// </summary>
	private int SkillIndex = -1;

	private int ReturnIndex = -1;

	/// <summary>
	/// Left empty, clicks send nothing.
	/// </summary>
	public string TargetFunction = string.Empty;

	private bool IsLeaderSkill;
}
