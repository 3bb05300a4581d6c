/*
 * A plain helper for the building-complete popup. LoadWnd instantiates the prefab under
 * TGHolyTownUI and caches its title, icon and text, and it must run before ShowWnd. ShowWnd fills
 * the popup for a building and wires its two buttons to hide it.
 */
using System;
using UnityEngine;

public class cWndBuildComplete
{
    public GameObject LoadPrefab;
    public GameObject Popup;
    public GameObject PopupRoot;

	public UILabel Name;
	public UITexture Image;
	public UILabel Text;


    public cWndBuildComplete()
    {    
    }

    public void LoadWnd() 
    {
		LoadPrefab = TGLoader.Load("UI/HolyTown/UIWnd_HTComplete", "prf") as GameObject;
		Popup = NGUITools.AddChild( TGHolyTownUI.Instance.gameObject, LoadPrefab);
		
		Name  = TGUtil.GetChild(Popup.transform, "lblTitle").GetComponent<UILabel>();
	    Image = TGUtil.GetChild(Popup.transform, "sprIcon").GetComponent<UITexture>();
		Text  = TGUtil.GetChild(Popup.transform, "lblText").GetComponent<UILabel>();

		// The popup stays hidden until ShowWnd activates it.
		Popup.SetActive(false);
    }

    public void ShowWnd(TGHolyTownManager.HolyTownBuildingData BDdata)
    {
		Popup.SetActive(true);

		Name.text = BDdata.Table.NameSID;

		// The town hall uses the same level-suffix icon rule as the building info window. The
		// extra text is shown only when some AreaInfos entry has exactly this level.
		if(BDdata.Index == TGHolytownconstTable.Instance.MainConsts.TownHallIndex)
		{
			const int gap = 5;
			int num = BDdata.Level / gap;
			if(num > 5)
				num = 5;

			string pm = (num == 0) ? string.Empty : string.Format("_{0}", num + 1);
			string image = string.Format("{0}{1}", BDdata.Table.Icon, pm);

			Image.mainTexture = TGUtil.GetHTIconTexture(image);

			bool find = false;
			for(int i = 0; i < TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos.Count; i++)
			{
				if(TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos[i].Level == BDdata.Level)
				{
					find = true;
					break;
				}
			}
			
			Text.gameObject.SetActive(find);
		}
		else
		{
			Image.mainTexture = TGUtil.GetHTIconTexture(BDdata.Table.Icon);

			Text.gameObject.SetActive(false);
		}

		// Both buttons only hide the popup.
		EventDelegate.Add(TGUtil.GetChild(Popup.transform, "btn_Construction").GetComponent<UIButton>().onClick, () => { //건축 버튼
			Popup.SetActive(false);
		});	

		EventDelegate.Add(TGUtil.GetChild(Popup.transform, "POPUP_Btn_Close").GetComponent<UIButton>().onClick, () => { //닫기 버튼
			Popup.SetActive(false);
		});
    }

}
