/*
 * Runs the defeat dialog with two panels: Continue1 offers a paid rebirth and lists the rewards
 * gathered so far, and Continue2 offers retreat. Awake registers the weak static Instance, hides
 * everything and wires the four buttons; each cancel button switches to the other panel. A rebirth
 * sends a request, and on a successful reply it flags TGBattle for rebirth, updates the user's
 * goods and hides the dialog.
 */
using UnityEngine;
using System.Collections.Generic;

class TGEliminated : MonoBehaviour
{

	public GameObject Root = null;
	
	public GameObject Continue1 = null;
	
	public GameObject Continue2 = null;
	
	public GameObject ItemTemplate = null;

	public GameObject hideLabel = null;

	public int ItemBoxGap = 0;
	
	private List<GameObject> ItemObjects = new List<GameObject>();

	public UILabel stonecnt;

	protected static System.WeakReference s_Instance = new System.WeakReference(null);

	void Awake()
	{
		s_Instance.Target = this;
		
		Hide();
		
		TGUtil.GetChild(Continue1.transform, "btn_Blue").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnRebirth"));
		
		TGUtil.GetChild(Continue1.transform, "btn_RED").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnRebirthCancel"));

		stonecnt = TGUtil.GetChild(Continue1.transform, "lbl_stonecount").GetComponent<UILabel>();

		TGUtil.GetChild(Continue2.transform, "btn_Blue").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnRetreat"));
		
		TGUtil.GetChild(Continue2.transform, "btn_RED").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnRetreatCancel"));
		
		// The template itself is slot 0 of the row pool, so it is reused for the first reward row
		// rather than cloned.
		ItemObjects.Add(ItemTemplate);

	}
	
	/// <summary>
	/// This flag is cleared while a rebirth request is pending, so repeated clicks send one
	/// request; it is reset when the reply arrives.
	/// </summary>
	bool OnReply = true;
	
	public void OnRebirth()
	{
		if(!OnReply)
		{
			return;
		}
		
		// A MasterSuperGodStone count below 5 only shows a notice and sends no request.
		if (TGMasterInfos.Instance.MasterSuperGodStone < 5)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd("", Localization.Get("UIMsgChargeStone"), TGUIMsg.MsgType.OK,
				                                        null, null, "", "", 0, TGUIMsg.MoneyViewTpye.None);
			return;
		}
		
		
		OnReply = false;
		
		TGWWW.Instance.RequestHttp(new TGPacketRebirth(), OnRecvRebirth, false);
	}
	
	private void GoShopStone()
	{
		Continue1.SetActive(false);

		TGWndOpenHelper.Instance.ShowShopDetail(this.gameObject, TGWndShopDetail.ShopType.Cash);
	}
	
	public void OnRebirthCancel()
	{
		RefreshContinue2();
	}
	
	public void OnRetreat()
	{
		// This only sets the flag on TGBattle; the dialog stays open.
		TGBattle.Instance.RetreatOnce = true;
	}
	
	public void OnRetreatCancel()
	{
		RefreshContinue1();
	}
	
	private void OnRecvRebirth(bool Success, LitJson.JsonData Recv)
	{
		OnReply = true;
		
		// A false "ret" leaves the dialog open with OnReply already reset, so the player can try
		// again.
		if( !(bool) Recv["ret"] )
		{
			return;
		}
		
		if(TGBattle.Instance)
		{		
			TGBattle.Instance.Rebirth = true;
		}
		
		// The "userinfo" field arrives as a JSON string and is parsed again before goods are
		// updated.
		LitJson.JsonData userinfoData = LitJson.JsonMapper.ToObject((string) Recv["userinfo"] );
		TGMasterInfos.Instance.UpdateUserGoods(userinfoData);
		
		Hide();
	}
	
	
	public void Show()
	{
		Root.SetActive(true);
		RefreshContinue1();
	}
	

	
	public void RefreshContinue1()
	{
		hideLabel.SetActive(false);
		Continue1.SetActive(true);
		Continue2.SetActive(false);
		stonecnt.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterSuperGodStone);
		// Every pooled row is hidden first, so rows left from a longer earlier list don't stay
		// visible.
		for(int i=0; i<ItemObjects.Count; ++i)
		{
			ItemObjects[i].SetActive(false);
		}
	
		if(TGRewardInfo.Instance.Items.Count == 0)
		{
			hideLabel.SetActive(true);
			return ;
		}
		
		// 아이템을 합쳐서 출력해줌
		List<GetItemInfo> FilteredItem = new List<GetItemInfo>();
		// Each equipment entry gets its own row, while other items with the same Index are merged.
		// For example, two rewards of Index 7 with counts 3 and 2 become one "X5" row.
		for(int i=0; i<TGRewardInfo.Instance.Items.Count; ++i)
		{
			TGRewardItem AwardItem = TGRewardInfo.Instance.Items[i];
			TGItemsTable.Item Item = TGItemsTable.Instance.GetItem(AwardItem.Index);
			
			if(Item.Type == TGEnums.ItemTypes.Equipment)
			{
				FilteredItem.Add(new GetItemInfo(AwardItem.Index, AwardItem.Count));
			}
			else
			{
				bool Duplicated = false;
				
				for(int j=0; j<FilteredItem.Count; ++j)
				{
					if(FilteredItem[j].Index == AwardItem.Index)
					{
						FilteredItem[j].Count += AwardItem.Count;
						
						Duplicated = true;
						
						break;
					}
				}
				
				if(!Duplicated)
				{
					FilteredItem.Add(new GetItemInfo(AwardItem.Index, AwardItem.Count));
				}
			}
		}
		
		
		for(int i=0; i<FilteredItem.Count; ++i)
		{
			GetItemInfo GetItem = FilteredItem[i];
			
			GameObject ItemObj;
			// The pool grows only when more rows are needed than exist, cloning the template under
			// the same parent.
			if(ItemObjects.Count <= i)
			{
				ItemObj = GameObject.Instantiate(ItemTemplate);
				ItemObj.transform.parent = ItemTemplate.transform.parent;
				ItemObj.transform.localScale = Vector3.one;
				
				ItemObjects.Add(ItemObj);
			}
			
			TGItemsTable.Item Item = TGItemsTable.Instance.GetItem(GetItem.Index);
			
			ItemObjects[i].SetActive(true);
			
			TGUtil.GetChild(ItemObjects[i].transform, "texIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(Item.Icon);

			// Equipment shows "Lv.1" with its rarity icon; other items show their count and hide
			// the rank sprite.
			if(Item.Type == TGEnums.ItemTypes.Equipment)
			{
				TGUtil.GetChild(ItemObjects[i].transform, "lblCount").GetComponent<UILabel>().text = "Lv.1";
				ItemObjects[i].transform.FindChild("sprRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(Item.Rarity);
				ItemObjects[i].transform.FindChild("sprRank").GetComponent<UISprite>().enabled = true;
			}
			else
			{
				TGUtil.GetChild(ItemObjects[i].transform, "lblCount").GetComponent<UILabel>().text = "X" + GetItem.Count.ToString();
				ItemObjects[i].transform.FindChild("sprRank").GetComponent<UISprite>().enabled = false;
			}
		}
		// The grid is repositioned after rows are toggled so the visible rows are laid out.
		TGUtil.GetChild(Continue1.transform, "Scroll View", "Grid").GetComponent<UIGrid>().Reposition();
	}
	
	public void RefreshContinue2()
	{
		Continue1.SetActive(false);
		Continue2.SetActive(true);
	}
	
	public void Hide()
	{
		Root.SetActive(false);
		Continue1.SetActive(false);
		Continue2.SetActive(false);
	}
	
	public static TGEliminated Instance
	{
		get{ return (TGEliminated)s_Instance.Target; }
	}

	public class GetItemInfo
	{
		public int Index;
		public int Count;
		
		public GetItemInfo(int InIndex, int InCount)
		{
			Index = InIndex;
			Count = InCount;
		}
	}
}
