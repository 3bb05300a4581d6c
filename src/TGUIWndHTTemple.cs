/*
 * Popup window that shows which hero is assigned to a holy town temple building and lets the
 * player assign, change or clear that hero. Show stores the building data and calls Refresh, which
 * takes the assigned hero's ID from the building's first related action and fills in the hero's
 * icon, rarity, name and leader skill text, or blanks them if there is none. OnChangeHero opens
 * hero selection, and the chosen hero comes back through SelectSlotUpdate, which sends
 * ReqUpdateTemple. The reply handler refreshes the window and, on success, resets the building
 * object's action state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class TGUIWndHTTemple : TGWndBase
{
	/// <summary>
	/// A weak reference does not keep the window alive, so Instance returns null once the window is
	/// collected. Awake sets it.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference(null);

	private TGHolyTownManager.HolyTownBuildingData BuildingData;

	private GameObject		RootObject;
	/// <summary>
	/// -1 means no hero is assigned. Refresh rebuilds this value from BuildingData every time it
	/// runs.
	/// </summary>
	private long			SelectedID = -1;

	public TGUIWndHTTemple()
	{
	}
	
	public static TGUIWndHTTemple Instance
	{
		get { return (TGUIWndHTTemple)s_Instance.Target; }
	}
	
	void Awake()
	{
		s_Instance.Target = this;
		IsPopup = true;

		RootObject = TGUtil.GetChild(transform, "root");
	}
	
	void OnDestroy()
	{
		BuildingData = null;
	}

	/// <summary>
	/// With null data the window hides and clears its data instead of showing. Refresh reads
	/// BuildingData, so the data has to be stored before Refresh is called.
	/// </summary>
	public void Show(GameObject InPrevWindow, TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		if(InHolyTownBuildingData == null)
		{
			Hide();
			BuildingData = null;
			return;
		}

		BuildingData = InHolyTownBuildingData;

		Show();

		RootObject.SetActive(true);

		Refresh();
	}

	/// <summary>
	/// The root is switched off along with the base hide, and Show and Restore switch it back on.
	/// </summary>
	public override void Hide()
	{
		base.Hide();

		RootObject.SetActive(false);
	}
	
	public override void OnBack()
	{
		Close();
	}

	public override void Restore()
	{
		base.Restore();
		RootObject.SetActive(true);
		Refresh();
	}
	
	public void Close()
	{
		TGUITopBar.Instance.OnBackCallback();
	}
	
	void Refresh()
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, IsPopup, false);

		TGUtil.GetChild(transform, "lblTitle").GetComponent<UILabel>().text = BuildingData.Table.NameSID;

		SelectedID = -1;

		// The hero ID is the first value of the first related action. With no related actions the
		// ID stays at -1.
		if (BuildingData.RelActions.Count > 0)
			SelectedID = BuildingData.RelActions[0].Values[0];

		TGHeroes.TGHeroSlot tHero = null;

		if(SelectedID != -1)
			tHero = TGHeroes.Instance.GetHero(SelectedID);

		// With an ID above zero, the confirm button moves to x=120 to make room for the sub button
		// and gets the change label. Otherwise it is centred at x=0 with the register label.
		if(SelectedID > 0)
		{
			TGUtil.GetChild(transform, "btn_Confirm").transform.localPosition = new Vector3(120f, -360f, 0f);
			TGUtil.GetChild(transform, "btn_ConfirmSub").gameObject.SetActive(true);
			TGUtil.GetChild(transform, "btn_Confirm").GetComponentInChildren<UILabel>().text = "UIHolyChangeGod";
		}
		else
		{
			TGUtil.GetChild(transform, "btn_Confirm").transform.localPosition = new Vector3(0f, -360f, 0f);
			TGUtil.GetChild(transform, "btn_ConfirmSub").gameObject.SetActive(false);
			TGUtil.GetChild(transform, "btn_Confirm").GetComponentInChildren<UILabel>().text = "UIHolyRegistGod";
		}

		if(tHero != null)
		{
			GetComponentInChildren<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(tHero.CharacterInfo.CharacterPrefab);

			TGUtil.GetChild(transform, "sprRarity").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(tHero.CharacterInfo.Table.Rarity);

			TGUtil.GetChild(transform, "lblName").GetComponent<UILabel>().text = tHero.CharacterInfo.Table.NameSID;

			TGLeaderskillsTable.LeaderSkill tLeaderSkill = TGLeaderskillsTable.Instance.GetLeaderSkill(tHero.CharacterInfo.Table.Skills.LeaderSkill);

			if(tLeaderSkill != null)
			{
				// Effect values are multiplied by 100 and truncated, so 0.15 becomes 15, and fill
				// one or two placeholders in the localized description. With no effects, Desc is
				// shown as it is, without localization.
				if(tLeaderSkill.Effects.Count > 1)
					TGUtil.GetChild(transform, "lblDesc").GetComponent<UILabel>().text = string.Format(Localization.Get(tLeaderSkill.Desc), (int)(tLeaderSkill.Effects[0].Value*100), (int)(tLeaderSkill.Effects[1].Value*100));
				else if(tLeaderSkill.Effects.Count > 0)
					TGUtil.GetChild(transform, "lblDesc").GetComponent<UILabel>().text = string.Format(Localization.Get(tLeaderSkill.Desc), (int)(tLeaderSkill.Effects[0].Value*100));
				else
					TGUtil.GetChild(transform, "lblDesc").GetComponent<UILabel>().text = tLeaderSkill.Desc;
			}
			else
				TGUtil.GetChild(transform, "lblDesc").GetComponent<UILabel>().text = string.Empty;
		}
		else
		{
			GetComponentInChildren<UITexture>().mainTexture = null;

			TGUtil.GetChild(transform, "sprRarity").GetComponent<UISprite>().spriteName = string.Empty;

			TGUtil.GetChild(transform, "lblName").GetComponent<UILabel>().text = string.Empty;
			
			TGUtil.GetChild(transform, "lblDesc").GetComponent<UILabel>().text = string.Empty;
		}
	}

	public void OnChangeHero()
	{
		List<long>	tDisable = new List<long>();
		
		for(int i = 0; i<TGHeroes.Instance.Heroes.Count; i++)
		{
			// Heroes that are not GodsAngel, or that are in the training list, are passed to hero
			// selection as disabled.
			if(TGHeroes.Instance.Heroes[i].CharacterInfo.Table.Race != eCharacterRace.GodsAngel || TGHolyTownManager.Instance.TrainingChars.Contains(TGHeroes.Instance.Heroes[i].SpawnID))
				tDisable.Add(TGHeroes.Instance.Heroes[i].SpawnID);	
		}

		TGScreenTransition.Instance.StartTransition(delegate() {
			TGWndOpenHelper.Instance.ShowHeroSelect(this.gameObject, tDisable, null, false);
			// This window hides inside the transition callback, after hero selection has opened.
			Hide();
		}, false, false);
	}

	public void OnClearHero()
	{
		// Sending -1 as the hero clears the temple, and this only happens while a hero is
		// assigned.
		if(SelectedID > 0)
			TGHolyTownManager.Instance.ReqUpdateTemple(BuildingData.BuildingID, -1, OnRecvUpdateTemple);
	}

	public void SelectSlotUpdate(long InHeroID)
	{
		// Picking the hero who is already assigned just hides the window and sends no request.
		if(SelectedID != InHeroID)
			SelectedID = InHeroID;
		else
		{
			Hide();
			return;
		}

		TGHolyTownManager.Instance.ReqUpdateTemple(BuildingData.BuildingID, SelectedID, OnRecvUpdateTemple);
	}

	private void OnRecvUpdateTemple(bool success, TGHolyTownManager.HolyTownBuildingData buildingData)
	{
		// The window refreshes whether or not the request succeeded. Refresh reads the
		// BuildingData field, not the buildingData parameter.
		Refresh();

		if(success)
		{
			GameObject go = TGHolyTownSystem.Instance.GetBuildingObject(buildingData.BuildingID);

			// The action state is reset only if the building object has a TGHolyTownBuilding
			// component.
			if(go.GetComponent<TGHolyTownBuilding>())
				go.GetComponent<TGHolyTownBuilding>().ResetActionState();
		}
	}

}
