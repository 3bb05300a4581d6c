/*
 * Shows where an item can be obtained. ShowGettingInfo checks the item exists, clears the old rows
 * and restarts the ResetDatas coroutine. A frame later that coroutine fills in the name and icon
 * and adds one row per source dungeon. ItemIndex carries the choice from the call to the
 * coroutine, and OnClose destroys the rows and hides the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TGUIItemGettingInfo : MonoBehaviour
{
	public GameObject ItemGettingInfoWizPrefab;
	public GameObject GridRoot;
	public GameObject GettingInfoRoot;
	public UISprite ItemIcon;
	public UILabel ItemName;

	public List<GameObject> GettingInfos = new List<GameObject>();

	public int ItemIndex = -1;

	private static TGUIItemGettingInfo s_Instance;

	/// <summary>
	/// Found lazily with FindObjectOfType on first access; it stays null if no such component
	/// exists in the scene.
	/// </summary>
	static public TGUIItemGettingInfo Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof(TGUIItemGettingInfo)) as TGUIItemGettingInfo;
				
				if (s_Instance)
				{
					s_Instance.Init();
				}
			}
			
			return s_Instance;
		}
	}

	private void Init()
	{
	}

	private void Awake() 
	{
		GettingInfoRoot.SetActive(false);
	}

	public void ShowGettingInfo(int InItemIndex)
	{
		TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem(InItemIndex);
		// An unknown index returns here, leaving the panel and its current rows untouched.
		if(ItemTable == null)
		{
			return;
		}

		for(int i=0; i<GettingInfos.Count; ++i)
		{
			Destroy(GettingInfos[i]);
		}
		GettingInfos.Clear();

		ItemIndex = InItemIndex;
		// Stopping by name first means repeated calls within one frame build the list only once,
		// for the last index stored.
		StopCoroutine("ResetDatas");
		StartCoroutine("ResetDatas");
	}

	private IEnumerator ResetDatas()
	{
		yield return TGUtil.WaitForEndOfFrame;

		TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem(ItemIndex);

		GettingInfos.Clear();
		GettingInfoRoot.SetActive(true);

		ItemName.text = ItemTable.NameSID;
		ItemIcon.spriteName = ItemTable.Icon;

		foreach (TGItemsTable.Item.sGettingDungeon.sDungeon GetDungeonInfo in ItemTable.GettingDungeon.Dungeons)
		{
			GameObject GettingInfo = Instantiate(ItemGettingInfoWizPrefab) as GameObject;
			GettingInfo.transform.parent = GridRoot.transform;
			GettingInfo.transform.localPosition = Vector3.zero;
			GettingInfo.transform.localScale = Vector3.one;

			TGDungeonsTable.Dungeon dungeonTable = TGDungeonsTable.Instance.GetDungeon(GetDungeonInfo.Dindex);
			TGStagesTable.Stage stage = TGStagesTable.Instance.GetStage(GetDungeonInfo.Stage);
			GettingInfo.transform.FindChild("lblDungeon").GetComponent<UILabel>().text = Localization.Get (dungeonTable.NameSID);
			// When the stage is missing from the stage table, the row shows the localized "Stage"
			// text, a space and the raw number, e.g. stage 12 ends in " 12".
			if(stage != null)
			{
				GettingInfo.transform.FindChild("lblStage").GetComponent<UILabel>().text = TGStagesTable.Instance.GetStageName(stage.Index);
			}
			else
			{
				GettingInfo.transform.FindChild("lblStage").GetComponent<UILabel>().text = Localization.Get("Stage") + " " + GetDungeonInfo.Stage;
			}

			GettingInfos.Add(GettingInfo);
		}

		// Asks the grid to lay out the new rows on its next update and scrolls the list back to
		// its start.
		GridRoot.GetComponent<UIGrid>().repositionNow = true;
		GetComponentInChildren<UIScrollBar>().value = 0f;
	}

	public void OnClose()
	{
		for(int i=0; i<GettingInfos.Count; ++i)
		{
			Destroy(GettingInfos[i]);
		}
		GettingInfos.Clear();

		GettingInfoRoot.SetActive(false);
	}
}
