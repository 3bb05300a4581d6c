/*
 * Shows the current stage's name and battle progress in a panel, reached through a weakly
 * referenced static Instance set in Awake. Awake finds both labels under the StageInfo child,
 * clears them and hides InfoRoot. ShowDungeonInfo and StartBattle reveal the panel, and EndBattle
 * hides it.
 */
using UnityEngine;

class TGDungeonInfo : MonoBehaviour
{

	protected static System.WeakReference s_Instance = new System.WeakReference(null);

	public GameObject InfoRoot = null;

	UILabel LabelBattle = null;

	UILabel LabelName = null;

	void Awake()
	{
		s_Instance.Target = this;

		LabelName = TGUtil.GetChild(TGUtil.GetChild(transform, "StageInfo").transform, "lbl_Name").GetComponent<UILabel>();
		LabelBattle = TGUtil.GetChild(TGUtil.GetChild(transform, "StageInfo").transform, "lbl_Text").GetComponent<UILabel>();

		LabelName.text = string.Empty;
		LabelBattle.text = string.Empty;
		InfoRoot.SetActive(false);
	}

	public void ShowDungeonInfo()
	{
		InfoRoot.SetActive(true);
		LabelName.text = TGBattleStageManager.Instance.stage.NameSID;
	}

	public void StartBattle(int InBattleCount)
	{
		InfoRoot.SetActive(true);
		// InBattleCount is zero-based, so 0 with three battles shows "1 / 3".
		LabelBattle.text = (InBattleCount+1).ToString() + " / " +  TGBattleStageManager.Instance.stage.Battles.Battles.Count;
	}
	
	public void EndBattle(int InBattleCount)
	{
		InfoRoot.SetActive(false);
	}

	public static TGDungeonInfo Instance
	{
		get{ return (TGDungeonInfo)s_Instance.Target; }
	}
}
