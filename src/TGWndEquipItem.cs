/*
 * Drives a window where the player picks one piece of equipment for one hero and equips or
 * unequips it. Show stores the hero, a one-shot part filter and the suitable categories, then
 * calls Refresh. Refresh can resort the shared item list, rebuilds SlotList through Initialize,
 * and then updates the list view and the hero's stat panel. That panel previews the selected item
 * against whatever the hero has in the same part. Slots report clicks to OnSelectItem, which
 * changes SelectedItemIDs and refreshes again. The equip and unequip buttons send an HTTP request,
 * and the response updates the equipment and hero stores before a final Refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TGWndEquipItem : TGWndEquipmentBase
{
	/// <summary>
	/// Root object of the window. It is found in OnAwake, and IsShow, Show/Restore and Hide read or
	/// toggle it.
	/// </summary>
	[NonSerialized]
	[HideInInspector]
	public GameObject EquipmentSelectRoot;

	/// <summary>
	/// Slot prefab loaded once in OnAwake and handed to the list view as its item template.
	/// </summary>
	private GameObject EquipmentSelectItemPrefab;

	/// <summary>
	/// Public, so it has to be assigned before OnAwake runs, because OnAwake writes its prefab and
	/// callbacks without a null check.
	/// </summary>
	public TGListView m_ListView;

	/// <summary>
	/// Hero whose equipment is being edited. Initialize uses it to keep items owned by this hero,
	/// Refresh uses it to load the stat panel, and both requests send it.
	/// </summary>
	private long HeroID;

	[NonSerialized]
	[HideInInspector]
	public List<TGEquipments.TGEquipmentData> SlotList = new List<TGEquipments.TGEquipmentData>();

	private UILabel lblEmptyText;

	[NonSerialized]
	[HideInInspector]
	public bool IsSlotPrefabLoaded;

	private UILabel lblEquipCnt;

	private UILabel lblSortMark;

	/// <summary>
	/// Part filter used by Initialize. Show sets it only for its first Refresh and then puts it
	/// back to NA, so later refreshes show every part.
	/// </summary>
	private TGEnums.EquipItemPartTypes TmpFilter = TGEnums.EquipItemPartTypes.NA;

	private UIButton BtnFilterWeapon;

	private UIButton BtnFilterArmor;

	private UIButton BtnFilterPendant;

	public UIButton BtnEquipOk;

	private UIButton BtnUnEquipOk;

	private UIButton BtnInfoChange;

	private UIButton BtnSortChange;

	/// <summary>
	/// Show resets this to 1. With the value 1, OnSelectItem replaces the current selection instead
	/// of toggling it.
	/// </summary>
	private int SelectMaxCount = 1;

	private bool isFilterAll;

	private UILabel lblHP;

	private UILabel lblATK;

	private UILabel lblDEF;

	private UILabel lblDPEN;

	private UILabel lblACT;

	private UILabel lblCRIT;

	private UILabel lblCRITBONUS;

	private UILabel lblDAA;

	private UILabel lblDAR;

	/// <summary>
	/// When false, Initialize reverses SlotList after filtering. OnSortToggled flips it.
	/// </summary>
	private bool IsAscending = true;

	/// <summary>
	/// The instance is held weakly, so Instance returns null until OnAwake has run, or after the
	/// object has been collected.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	public static TGWndEquipItem Instance => (TGWndEquipItem)s_Instance.Target;

	public bool IsShow()
	{
		// Reports activeInHierarchy, so the result is also false when a parent object is inactive,
		// even if the root itself is active.
		return EquipmentSelectRoot.activeInHierarchy;
	}

	private void OnDestroy()
	{
		m_ListView = null;
	}

	public override void OnAwake()
	{
		// The instance is registered before base.OnAwake so it can be reached from there.
		s_Instance.Target = this;
		base.OnAwake();
		EquipmentSelectRoot = TGUtil.GetChild(base.transform, "root");
		lblEmptyText = TGUtil.GetChild(base.transform, "lbl_Empty").GetComponent<UILabel>();
		lblSortMark = TGUtil.GetChild(base.transform, "grp_SortDisplay").GetComponentInChildren<UILabel>();
		lblEquipCnt = TGUtil.GetChild(base.transform, "grp_Equip_Cnt", "lbl_Text").GetComponent<UILabel>();
		BtnEquipOk = TGUtil.GetChild(base.transform, "btn_EquipOk").GetComponent<UIButton>();
		// NGUI's EventDelegate finds the handler by its method name, so renaming OnEquipOK or
		// OnUnEquipOK breaks these bindings without a compile error.
		BtnEquipOk.onClick.Add(new EventDelegate(this, "OnEquipOK"));
		BtnUnEquipOk = TGUtil.GetChild(base.transform, "btn_Uninst").GetComponent<UIButton>();
		BtnUnEquipOk.onClick.Add(new EventDelegate(this, "OnUnEquipOK"));
		BtnSortChange = TGUtil.GetChild(base.transform, "btn_Sort_Change").GetComponent<UIButton>();
		BtnSortChange.onClick.Add(new EventDelegate(this, "OnSortConfig"));
		// The slot prefab is loaded before the list view is configured at the end of this method,
		// which assigns it as the item template.
		EquipmentSelectItemPrefab = TGLoader.Load("UI/UI_new/UIWiz_ItemEquip", "prf") as GameObject;
		BtnInfoChange = TGUtil.GetChild(base.transform, "btn_Information_Change").GetComponent<UIButton>();
		EventDelegate.Set(BtnInfoChange.onClick, delegate
		{
			OnBtnInfoChange();
		});
		lblHP = TGUtil.GetChild(base.transform, "lbl_StatHP").GetComponent<UILabel>();
		lblATK = TGUtil.GetChild(base.transform, "lbl_StatAtk").GetComponent<UILabel>();
		lblDEF = TGUtil.GetChild(base.transform, "lbl_StatDef").GetComponent<UILabel>();
		lblDPEN = TGUtil.GetChild(base.transform, "lbl_StatDpen").GetComponent<UILabel>();
		lblACT = TGUtil.GetChild(base.transform, "lbl_StatAct").GetComponent<UILabel>();
		lblCRIT = TGUtil.GetChild(base.transform, "lbl_StatCrit").GetComponent<UILabel>();
		lblCRITBONUS = TGUtil.GetChild(base.transform, "lbl_StatCritBonus").GetComponent<UILabel>();
		lblDAA = TGUtil.GetChild(base.transform, "lbl_StatDaa").GetComponent<UILabel>();
		lblDAR = TGUtil.GetChild(base.transform, "lbl_StatDar").GetComponent<UILabel>();
		// From here on the list view pulls its row count and row contents from this window,
		// through OnGetItemCount and OnUpdateItem.
		m_ListView.m_pfItem = EquipmentSelectItemPrefab;
		m_ListView.OnUpdateItem = new Action<int, GameObject>(OnUpdateItem);
		m_ListView.OnGetItemCount = new Func<int>(OnGetItemCount);
	}

	public override void Clear()
	{
	}

	private void OnClear()
	{
		SelectedItemIDs.Clear();
		RecoverPrevScene();
	}

	private void OnSelect()
	{
		if (SelectedItemIDs.Count != 0)
		{
		}
	}

	private void SelectEquipment()
	{
	}

	private void OnSellMode()
	{
		Refresh();
	}

	/// <summary>
	/// Rebuilds SlotList from the shared ItemDatas and keeps that list's current order. An item is
	/// kept when its part passes TmpFilter and it is either unowned (Owner 0) or owned by HeroID.
	/// Items owned by other heroes never appear.
	/// </summary>
	public void Initialize()
	{
		EquipmentSelectRoot.SetActive(value: true);
		SlotList.Clear();
		for (int i = 0; i < TGEquipments.Instance.ItemDatas.Count; i++)
		{
			TGEquipments.TGEquipmentData item = TGEquipments.Instance.ItemDatas[i];
			// IsEquipFilter returning true means the item is excluded, which is why the result is
			// negated here.
			if (!TGSortPopup.IsEquipFilter(item.ItemTable.EquipPart, TmpFilter) && (item.Owner == 0L || item.Owner == HeroID))
			{
				SlotList.Add(TGEquipments.Instance.ItemDatas[i]);
			}
		}
		if (!IsAscending)
		{
			// The list is reversed after filtering, so descending order is the exact mirror of the
			// sorted ascending order.
			SlotList.Reverse();
		}
		int count = SlotList.Count;
		lblEquipCnt.text = count.ToString();
	}

	/// <summary>
	/// Entry point for opening the window. It clears the selection, disable list and stat mode,
	/// copies InProperCategory into ProperEquipments, and runs a resorting Refresh while _TmpFilter
	/// is still in force.
	/// </summary>
	public void Show(GameObject InPrevWindow, long InHeroID, List<TGEnums.EquipItemCategory> InProperCategory, TGEnums.EquipItemPartTypes _TmpFilter = TGEnums.EquipItemPartTypes.NA)
	{
		base.Show();
		HeroID = InHeroID;
		TmpFilter = _TmpFilter;
		SelectedItemIDs.Clear();
		SelectMaxCount = 1;
		ProperEquipments.Clear();
		using List<TGEnums.EquipItemCategory>.Enumerator enumerator = InProperCategory.GetEnumerator();
		while (enumerator.MoveNext())
		{
			TGEnums.EquipItemCategory current = enumerator.Current;
			ProperEquipments.Add(current);
		}
		DisableList.Clear();
		CurrentStat = TGEnums.StatTypes.NA;
		Refresh(InResort: true);
		// The filter is cleared only after Refresh, so it limits the first listing and no later
		// ones.
		TmpFilter = TGEnums.EquipItemPartTypes.NA;
	}

	public void SetHeroID(long InHeroID)
	{
		HeroID = InHeroID;
	}

	public override void Hide()
	{
		base.Hide();
		TGUITopBar.Instance.UpdateSubBarResources(false);
		EquipmentSelectRoot.SetActive(value: false);
	}

	/// <summary>
	/// Brings the window back, for example after another window closes. It drops the selection and
	/// disabled items, but keeps HeroID and ProperEquipments from the last Show.
	/// </summary>
	public override void Restore()
	{
		base.Restore();
		SelectedItemIDs.Clear();
		DisableList.Clear();
		CurrentStat = TGEnums.StatTypes.NA;
		EquipmentSelectRoot.SetActive(value: true);
		Refresh();
	}

	/// <summary>
	/// Full redraw. It optionally resorts, rebuilds SlotList, updates the list view in the cheapest
	/// way that is still correct, and then fills the stat panel and button states from
	/// SelectedItemIDs.
	/// </summary>
	public override void Refresh(bool InResort = false, bool SelectChanged = false)
	{
		TGUITopBar.Instance.UpdateSubBarResources(isActive: true, Localization.Get("UIEquipItem"), Localization.Get("UIEquipItem"), type: TGUITopBar.SubType.Type2);
		if (InResort)
		{
			// Sorts TGEquipments.Instance.ItemDatas in place, so the new order is shared with
			// every other reader of that list. The return value becomes the sort label.
			lblSortMark.text = TGSortPopup.EquipDataSort(ref TGEquipments.Instance.ItemDatas, TGSettings.Instance.EquipItemSortType);
		}
		// The row count is read before and after Initialize. If it changed, for example from 12 to
		// 11 after an item was removed, the list is fully reset rather than refreshed in place.
		int itemCount = OnGetItemCount();
		Initialize();
		if (InResort || itemCount != OnGetItemCount())
		{
			m_ListView.Reset();
		}
		else if (SelectChanged)
		{
			m_ListView.RefreshItems();
		}
		else
		{
			m_ListView.Refresh();
		}
		int sellPrice = 0;
		for (int i = 0; i < SelectedItemIDs.Count; i++)
		{
			sellPrice += TGEquipments.Instance.GetItem(SelectedItemIDs[i]).ItemTable.priceSell;
		}
		// Assumes HeroID is a hero known to TGHeroes. There is no null check before CharacterInfo
		// is read.
		TGHeroes.TGHeroSlot hero = TGHeroes.Instance.GetHero(HeroID);
		TGUtil.GetChild(base.transform, "sprHero").GetComponent<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(hero.CharacterInfo.CharacterPrefab);
		// The StatNumB labels always show the hero's current stats. The StatNumA labels are
		// cleared below and filled only while an item is selected.
		TGUtil.GetChild(lblHP.transform, "lbl_StatNumB").GetComponent<UILabel>().text = hero.CharacterInfo.HP.ToString();
		TGUtil.GetChild(lblATK.transform, "lbl_StatNumB").GetComponent<UILabel>().text = hero.CharacterInfo.ATK.ToString();
		TGUtil.GetChild(lblDEF.transform, "lbl_StatNumB").GetComponent<UILabel>().text = hero.CharacterInfo.DEF.ToString();
		TGUtil.GetChild(lblDPEN.transform, "lbl_StatNumB").GetComponent<UILabel>().text = hero.CharacterInfo.DPEN.ToString();
		TGUtil.GetChild(lblACT.transform, "lbl_StatNumB").GetComponent<UILabel>().text = hero.CharacterInfo.ACT.ToString();
		TGUtil.GetChild(lblCRIT.transform, "lbl_StatNumB").GetComponent<UILabel>().text = hero.CharacterInfo.CRIT.ToString();
		TGUtil.GetChild(lblCRITBONUS.transform, "lbl_StatNumB").GetComponent<UILabel>().text = hero.CharacterInfo.CRITBonus.ToString();
		TGUtil.GetChild(lblDAA.transform, "lbl_StatNumB").GetComponent<UILabel>().text = hero.CharacterInfo.DAA.ToString();
		TGUtil.GetChild(lblDAR.transform, "lbl_StatNumB").GetComponent<UILabel>().text = hero.CharacterInfo.DAR.ToString();
		TGUtil.GetChild(lblHP.transform, "lbl_StatNumA").GetComponent<UILabel>().text = string.Empty;
		TGUtil.GetChild(lblATK.transform, "lbl_StatNumA").GetComponent<UILabel>().text = string.Empty;
		TGUtil.GetChild(lblDEF.transform, "lbl_StatNumA").GetComponent<UILabel>().text = string.Empty;
		TGUtil.GetChild(lblDPEN.transform, "lbl_StatNumA").GetComponent<UILabel>().text = string.Empty;
		TGUtil.GetChild(lblACT.transform, "lbl_StatNumA").GetComponent<UILabel>().text = string.Empty;
		TGUtil.GetChild(lblCRIT.transform, "lbl_StatNumA").GetComponent<UILabel>().text = string.Empty;
		TGUtil.GetChild(lblCRITBONUS.transform, "lbl_StatNumA").GetComponent<UILabel>().text = string.Empty;
		TGUtil.GetChild(lblDAA.transform, "lbl_StatNumA").GetComponent<UILabel>().text = string.Empty;
		TGUtil.GetChild(lblDAR.transform, "lbl_StatNumA").GetComponent<UILabel>().text = string.Empty;
		if (SelectedItemIDs.Count > 0)
		{
			// First every StatNumA label gets the unchanged current value. Only stats touched by
			// the selected item are overwritten below with a coloured preview.
			TGUtil.GetChild(lblHP.transform, "lbl_StatNumA").GetComponent<UILabel>().text = hero.CharacterInfo.HP.ToString();
			TGUtil.GetChild(lblATK.transform, "lbl_StatNumA").GetComponent<UILabel>().text = hero.CharacterInfo.ATK.ToString();
			TGUtil.GetChild(lblDEF.transform, "lbl_StatNumA").GetComponent<UILabel>().text = hero.CharacterInfo.DEF.ToString();
			TGUtil.GetChild(lblDPEN.transform, "lbl_StatNumA").GetComponent<UILabel>().text = hero.CharacterInfo.DPEN.ToString();
			TGUtil.GetChild(lblACT.transform, "lbl_StatNumA").GetComponent<UILabel>().text = hero.CharacterInfo.ACT.ToString();
			TGUtil.GetChild(lblCRIT.transform, "lbl_StatNumA").GetComponent<UILabel>().text = hero.CharacterInfo.CRIT.ToString();
			TGUtil.GetChild(lblCRITBONUS.transform, "lbl_StatNumA").GetComponent<UILabel>().text = hero.CharacterInfo.CRITBonus.ToString();
			TGUtil.GetChild(lblDAA.transform, "lbl_StatNumA").GetComponent<UILabel>().text = hero.CharacterInfo.DAA.ToString();
			TGUtil.GetChild(lblDAR.transform, "lbl_StatNumA").GetComponent<UILabel>().text = hero.CharacterInfo.DAR.ToString();
			TGEquipments.TGEquipmentData selectedItem = TGEquipments.Instance.GetItem(SelectedItemIDs[0]);
			// The equipped item is found by using the selected item's part as an index into the
			// hero's EquipItems. A null result means nothing is available to compare against, and
			// the null branches are taken.
			TGEquipments.TGEquipmentData equippedItem = TGEquipments.Instance.GetItem(hero.CharacterInfo.EquipItems[(int)selectedItem.ItemTable.EquipPart].ItemID);
			bool hpDone = false;
			bool atkDone = false;
			bool defDone = false;
			bool dpenDone = false;
			bool actDone = false;
			bool critDone = false;
			bool critBonusDone = false;
			bool daaDone = false;
			bool darDone = false;
			// Base stats (Statss) are previewed only for items not already owned by this hero. For
			// an owned item only the option pass below runs.
			if (selectedItem.Owner != HeroID)
			{
				for (int j = 0; j < selectedItem.ItemTable.Effects.Statss.Count; j++)
				{
					if (equippedItem != null)
					{
						int k;
						for (k = 0; k < equippedItem.ItemTable.Effects.Statss.Count; k++)
						{
							if (selectedItem.ItemTable.Effects.Statss[j].IDX != equippedItem.ItemTable.Effects.Statss[k].IDX)
							{
								continue;
							}
							// With an equipped item, a stat is previewed only when both items list
							// the same stat index. A stat found only on the selected item keeps
							// the unchanged value written above.
							switch ((TGEnums.StatTypes)selectedItem.ItemTable.Effects.Statss[j].IDX)
							{
							case TGEnums.StatTypes.HP:
								TGUtil.GetChild(lblHP.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.HP, selectedItem.GetTotal(TGEnums.StatTypes.HP), equippedItem.GetTotal(TGEnums.StatTypes.HP));
								hpDone = true;
								break;
							case TGEnums.StatTypes.ATK:
								TGUtil.GetChild(lblATK.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.ATK, selectedItem.GetTotal(TGEnums.StatTypes.ATK), equippedItem.GetTotal(TGEnums.StatTypes.ATK));
								atkDone = true;
								break;
							case TGEnums.StatTypes.DEF:
								TGUtil.GetChild(lblDEF.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DEF, selectedItem.GetTotal(TGEnums.StatTypes.DEF), equippedItem.GetTotal(TGEnums.StatTypes.DEF));
								defDone = true;
								break;
							case TGEnums.StatTypes.DPEN:
								TGUtil.GetChild(lblDPEN.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DPEN, selectedItem.GetTotal(TGEnums.StatTypes.DPEN), equippedItem.GetTotal(TGEnums.StatTypes.DPEN));
								dpenDone = true;
								break;
							case TGEnums.StatTypes.ACT:
								TGUtil.GetChild(lblACT.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.ACT, selectedItem.GetTotal(TGEnums.StatTypes.ACT), equippedItem.GetTotal(TGEnums.StatTypes.ACT));
								actDone = true;
								break;
							case TGEnums.StatTypes.CRIT:
								TGUtil.GetChild(lblCRIT.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.CRIT, selectedItem.GetTotal(TGEnums.StatTypes.CRIT), equippedItem.GetTotal(TGEnums.StatTypes.CRIT));
								critDone = true;
								break;
							case TGEnums.StatTypes.CRITBonus:
								TGUtil.GetChild(lblCRITBONUS.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.CRITBonus, selectedItem.GetTotal(TGEnums.StatTypes.CRITBonus), equippedItem.GetTotal(TGEnums.StatTypes.CRITBonus));
								critBonusDone = true;
								break;
							case TGEnums.StatTypes.DAA:
								TGUtil.GetChild(lblDAA.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DAA, selectedItem.GetTotal(TGEnums.StatTypes.DAA), equippedItem.GetTotal(TGEnums.StatTypes.DAA));
								daaDone = true;
								break;
							case TGEnums.StatTypes.DAR:
								TGUtil.GetChild(lblDAR.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DAR, selectedItem.GetTotal(TGEnums.StatTypes.DAR), equippedItem.GetTotal(TGEnums.StatTypes.DAR));
								darDone = true;
								break;
							}
						}
					}
					else
					{
						// With nothing equipped in that part, each stat on the selected item is
						// compared against 0, so it reads as a plain gain.
						switch ((TGEnums.StatTypes)selectedItem.ItemTable.Effects.Statss[j].IDX)
						{
						case TGEnums.StatTypes.HP:
							TGUtil.GetChild(lblHP.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.HP, selectedItem.GetTotal(TGEnums.StatTypes.HP));
							hpDone = true;
							break;
						case TGEnums.StatTypes.ATK:
							TGUtil.GetChild(lblATK.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.ATK, selectedItem.GetTotal(TGEnums.StatTypes.ATK));
							atkDone = true;
							break;
						case TGEnums.StatTypes.DEF:
							TGUtil.GetChild(lblDEF.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DEF, selectedItem.GetTotal(TGEnums.StatTypes.DEF));
							defDone = true;
							break;
						case TGEnums.StatTypes.DPEN:
							TGUtil.GetChild(lblDPEN.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DPEN, selectedItem.GetTotal(TGEnums.StatTypes.DPEN));
							dpenDone = true;
							break;
						case TGEnums.StatTypes.ACT:
							TGUtil.GetChild(lblACT.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.ACT, selectedItem.GetTotal(TGEnums.StatTypes.ACT));
							actDone = true;
							break;
						case TGEnums.StatTypes.CRIT:
							TGUtil.GetChild(lblCRIT.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.CRIT, selectedItem.GetTotal(TGEnums.StatTypes.CRIT));
							critDone = true;
							break;
						case TGEnums.StatTypes.CRITBonus:
							TGUtil.GetChild(lblCRITBONUS.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.CRITBonus, selectedItem.GetTotal(TGEnums.StatTypes.CRITBonus));
							critBonusDone = true;
							break;
						case TGEnums.StatTypes.DAA:
							TGUtil.GetChild(lblDAA.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DAA, selectedItem.GetTotal(TGEnums.StatTypes.DAA));
							daaDone = true;
							break;
						case TGEnums.StatTypes.DAR:
							TGUtil.GetChild(lblDAR.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DAR, selectedItem.GetTotal(TGEnums.StatTypes.DAR));
							darDone = true;
							break;
						}
					}
				}
			}
			// Option pass. It writes the same GetTotal-based preview, but only for stats the
			// Statss pass did not already set, so a stat listed in both places is written once.
			for (int l = 0; l < selectedItem.ItemTable.Effects.Options.Count; l++)
			{
				if (equippedItem != null)
				{
					int m;
					for (m = 0; m < equippedItem.ItemTable.Effects.Options.Count; m++)
					{
						if (selectedItem.ItemTable.Effects.Options[l].Idx != equippedItem.ItemTable.Effects.Options[m].Idx)
						{
							continue;
						}
						switch ((TGEnums.StatTypes)selectedItem.ItemTable.Effects.Options[l].Idx)
						{
						case TGEnums.StatTypes.HP:
							if (!hpDone)
							{
								TGUtil.GetChild(lblHP.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.HP, selectedItem.GetTotal(TGEnums.StatTypes.HP), equippedItem.GetTotal(TGEnums.StatTypes.HP));
							}
							break;
						case TGEnums.StatTypes.ATK:
							if (!atkDone)
							{
								TGUtil.GetChild(lblATK.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.ATK, selectedItem.GetTotal(TGEnums.StatTypes.ATK), equippedItem.GetTotal(TGEnums.StatTypes.ATK));
							}
							break;
						case TGEnums.StatTypes.DEF:
							if (!defDone)
							{
								TGUtil.GetChild(lblDEF.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DEF, selectedItem.GetTotal(TGEnums.StatTypes.DEF), equippedItem.GetTotal(TGEnums.StatTypes.DEF));
							}
							break;
						case TGEnums.StatTypes.DPEN:
							if (!dpenDone)
							{
								TGUtil.GetChild(lblDPEN.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DPEN, selectedItem.GetTotal(TGEnums.StatTypes.DPEN), equippedItem.GetTotal(TGEnums.StatTypes.DPEN));
							}
							break;
						case TGEnums.StatTypes.ACT:
							if (!actDone)
							{
								TGUtil.GetChild(lblACT.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.ACT, selectedItem.GetTotal(TGEnums.StatTypes.ACT), equippedItem.GetTotal(TGEnums.StatTypes.ACT));
							}
							break;
						case TGEnums.StatTypes.CRIT:
							if (!critDone)
							{
								TGUtil.GetChild(lblCRIT.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.CRIT, selectedItem.GetTotal(TGEnums.StatTypes.CRIT), equippedItem.GetTotal(TGEnums.StatTypes.CRIT));
							}
							break;
						case TGEnums.StatTypes.CRITBonus:
							if (!critBonusDone)
							{
								TGUtil.GetChild(lblCRITBONUS.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.CRITBonus, selectedItem.GetTotal(TGEnums.StatTypes.CRITBonus), equippedItem.GetTotal(TGEnums.StatTypes.CRITBonus));
							}
							break;
						case TGEnums.StatTypes.DAA:
							if (!daaDone)
							{
								TGUtil.GetChild(lblDAA.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DAA, selectedItem.GetTotal(TGEnums.StatTypes.DAA), equippedItem.GetTotal(TGEnums.StatTypes.DAA));
							}
							break;
						case TGEnums.StatTypes.DAR:
							if (!darDone)
							{
								TGUtil.GetChild(lblDAR.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DAR, selectedItem.GetTotal(TGEnums.StatTypes.DAR), equippedItem.GetTotal(TGEnums.StatTypes.DAR));
							}
							break;
						}
					}
					// Skips the no-equipped-item switch below, because the comparison has already
					// been handled for this option.
					continue;
				}
				switch ((TGEnums.StatTypes)selectedItem.ItemTable.Effects.Options[l].Idx)
				{
				case TGEnums.StatTypes.HP:
					if (!hpDone)
					{
						TGUtil.GetChild(lblHP.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.HP, selectedItem.GetTotal(TGEnums.StatTypes.HP));
					}
					break;
				case TGEnums.StatTypes.ATK:
					if (!atkDone)
					{
						TGUtil.GetChild(lblATK.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.ATK, selectedItem.GetTotal(TGEnums.StatTypes.ATK));
					}
					break;
				case TGEnums.StatTypes.DEF:
					if (!defDone)
					{
						TGUtil.GetChild(lblDEF.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DEF, selectedItem.GetTotal(TGEnums.StatTypes.DEF));
					}
					break;
				case TGEnums.StatTypes.DPEN:
					if (!dpenDone)
					{
						TGUtil.GetChild(lblDPEN.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DPEN, selectedItem.GetTotal(TGEnums.StatTypes.DPEN));
					}
					break;
				case TGEnums.StatTypes.ACT:
					if (!actDone)
					{
						TGUtil.GetChild(lblACT.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.ACT, selectedItem.GetTotal(TGEnums.StatTypes.ACT));
					}
					break;
				case TGEnums.StatTypes.CRIT:
					if (!critDone)
					{
						TGUtil.GetChild(lblCRIT.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.CRIT, selectedItem.GetTotal(TGEnums.StatTypes.CRIT));
					}
					break;
				case TGEnums.StatTypes.CRITBonus:
					if (!critBonusDone)
					{
						TGUtil.GetChild(lblCRITBONUS.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.CRITBonus, selectedItem.GetTotal(TGEnums.StatTypes.CRITBonus));
					}
					break;
				case TGEnums.StatTypes.DAA:
					if (!daaDone)
					{
						TGUtil.GetChild(lblDAA.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DAA, selectedItem.GetTotal(TGEnums.StatTypes.DAA));
					}
					break;
				case TGEnums.StatTypes.DAR:
					if (!darDone)
					{
						TGUtil.GetChild(lblDAR.transform, "lbl_StatNumA").GetComponent<UILabel>().text = getStatString(hero.CharacterInfo.DAR, selectedItem.GetTotal(TGEnums.StatTypes.DAR));
					}
					break;
				}
			}
		}
		// The arrows between the current and preview columns appear only while something is
		// selected.
		TGUtil.GetChild(lblHP.transform, "sprArrow").gameObject.SetActive(SelectedItemIDs.Count > 0);
		TGUtil.GetChild(lblATK.transform, "sprArrow").gameObject.SetActive(SelectedItemIDs.Count > 0);
		TGUtil.GetChild(lblDEF.transform, "sprArrow").gameObject.SetActive(SelectedItemIDs.Count > 0);
		TGUtil.GetChild(lblDPEN.transform, "sprArrow").gameObject.SetActive(SelectedItemIDs.Count > 0);
		TGUtil.GetChild(lblACT.transform, "sprArrow").gameObject.SetActive(SelectedItemIDs.Count > 0);
		TGUtil.GetChild(lblCRIT.transform, "sprArrow").gameObject.SetActive(SelectedItemIDs.Count > 0);
		TGUtil.GetChild(lblCRITBONUS.transform, "sprArrow").gameObject.SetActive(SelectedItemIDs.Count > 0);
		TGUtil.GetChild(lblDAA.transform, "sprArrow").gameObject.SetActive(SelectedItemIDs.Count > 0);
		TGUtil.GetChild(lblDAR.transform, "sprArrow").gameObject.SetActive(SelectedItemIDs.Count > 0);
		BtnEquipOk.isEnabled = (SelectedItemIDs.Count > 0);
		BtnEquipOk.GetComponent<UISprite>().alpha = ((!BtnEquipOk.isEnabled) ? 0.5f : 1f);
		// Equip is offered when nothing is selected or the selected item is unowned. For an owned
		// item the unequip button replaces it on the next line, so exactly one of the two is
		// active.
		BtnEquipOk.gameObject.SetActive(SelectedItemIDs.Count == 0 || TGEquipments.Instance.GetItem(SelectedItemIDs[0]).Owner == 0);
		BtnUnEquipOk.gameObject.SetActive(!BtnEquipOk.gameObject.activeSelf);
		// Disabled with an empty list, when there is nothing to inspect. The empty-list label at
		// the end follows the same count.
		BtnInfoChange.isEnabled = SlotList.Count != 0;
		BtnSortChange.isEnabled = true;
		lblEmptyText.gameObject.SetActive(SlotList.Count == 0);
	}

	/// <summary>
	/// List view callback for row index. It binds SlotList[index] to the slot and marks it
	/// selected, disabled or suitable from the current selection, the disable list and
	/// ProperEquipments.
	/// </summary>
	public void OnUpdateItem(int index, GameObject go)
	{
		TGItemSelSlot slot = go.GetComponent<TGItemSelSlot>();
		slot.TargetObj = base.gameObject;
		// The slot is given this object and the method name OnSelectItem as its click target, so
		// the name has to stay in step with the method below.
		slot.TargetFunction = "OnSelectItem";
		TGEquipments.TGEquipmentData equipmentData = SlotList[index];
		slot.SetEquipmentInfo(equipmentData, SelectedItemIDs.Contains(equipmentData.ItemID), IsDisableID(equipmentData.ItemID), ProperEquipments.Contains(equipmentData.ItemTable.EquipCategory), -1L);
	}

	public int OnGetItemCount()
	{
		return SlotList.Count;
	}

	/// <summary>
	/// Sums GetOption once for each option entry whose Idx equals stattype. With no matching entry
	/// the result is 0. Two entries for the same stat add GetOption's value twice.
	/// </summary>
	private int GetOptionStat(TGEquipments.TGEquipmentData EquipmentData, TGEnums.StatTypes stattype)
	{
		int num = 0;
		for (int i = 0; i < EquipmentData.ItemTable.Effects.Options.Count; i++)
		{
			if (EquipmentData.ItemTable.Effects.Options[i].Idx == (int)stattype)
			{
				num += EquipmentData.GetOption((TGEnums.StatTypes)EquipmentData.ItemTable.Effects.Options[i].Idx);
			}
		}
		return num;
	}

	/// <summary>
	/// Applies a newly chosen sort. HP, Atk, Def and Act map to CurrentStat, and any other sort
	/// type leaves CurrentStat as it was. The list is then resorted, refiltered with the part
	/// filter cleared, and fully reset.
	/// </summary>
	public void OnChangeSort()
	{
		if (TGSettings.Instance.EquipItemSortType == TGSortPopup.SortBtnTotalType.HP)
		{
			CurrentStat = TGEnums.StatTypes.HP;
		}
		else if (TGSettings.Instance.EquipItemSortType == TGSortPopup.SortBtnTotalType.Atk)
		{
			CurrentStat = TGEnums.StatTypes.ATK;
		}
		else if (TGSettings.Instance.EquipItemSortType == TGSortPopup.SortBtnTotalType.Def)
		{
			CurrentStat = TGEnums.StatTypes.DEF;
		}
		else if (TGSettings.Instance.EquipItemSortType == TGSortPopup.SortBtnTotalType.Act)
		{
			CurrentStat = TGEnums.StatTypes.ACT;
		}
		TmpFilter = TGEnums.EquipItemPartTypes.NA;
		lblSortMark.text = TGSortPopup.EquipDataSort(ref TGEquipments.Instance.ItemDatas, TGSettings.Instance.EquipItemSortType);
		Initialize();
		m_ListView.Reset();
		lblEmptyText.gameObject.SetActive(SlotList.Count == 0);
	}

	public void OnSortConfig()
	{
		// Opens the shared sort popup for this window type with the saved sort type. Applying a
		// choice is expected to come back through OnChangeSort.
		TGWndOpenHelper.Instance.ShowSortPopup(base.gameObject, TGSortPopup.PopupType.TGWndEquipItem, TGSettings.Instance.EquipItemSortType, TGSortPopup.SortBtnTotalType.HP);
	}

	/// <summary>
	/// Builds the preview text: a colour prefix and then the stat after swapping items. Example:
	/// hero 100, new 30, previous 20 gives the positive colour and 110. New 10 with previous 20
	/// gives the negative colour and 90. Equal values get no prefix and show 100.
	/// </summary>
	private string getStatString(int Characterstat, int newitemstat, int previtemstat = 0)
	{
		string text = string.Empty;
		if (newitemstat < previtemstat)
		{
			text = TGColors.StrNegative;
		}
		else if (newitemstat > previtemstat)
		{
			text = TGColors.StrPositive;
		}
		return text + (Characterstat + newitemstat - previtemstat);
	}

	private void RefreshSellMode()
	{
		int sellPrice = 0;
		for (int i = 0; i < SelectedItemIDs.Count; i++)
		{
			sellPrice += TGEquipments.Instance.GetItem(SelectedItemIDs[i]).ItemTable.priceSell;
		}
	}

	/// <summary>
	/// Flips between ascending and descending and refreshes without resorting. Initialize applies
	/// the reversal.
	/// </summary>
	public void OnSortToggled()
	{
		IsAscending = !IsAscending;
		Refresh();
	}

	/// <summary>
	/// Click handler reached from the slots. Items in DisableList are ignored. In single-select
	/// mode a click replaces the current choice, and clicking the selected item again keeps it
	/// selected. In multi-select mode a click toggles the item and adds it only while under
	/// SelectMaxCount.
	/// </summary>
	public void OnSelectItem(long InItemID)
	{
		if (DisableList.Contains(InItemID))
		{
			return;
		}
		if (SelectMaxCount == 1)
		{
			if (SelectedItemIDs.Count == 1)
			{
				SelectedItemIDs[0] = InItemID;
			}
			else
			{
				SelectedItemIDs.Add(InItemID);
			}
		}
		else if (SelectedItemIDs.Contains(InItemID))
		{
			SelectedItemIDs.Remove(InItemID);
		}
		else if (SelectedItemIDs.Count < SelectMaxCount)
		{
			SelectedItemIDs.Add(InItemID);
		}
		// SelectChanged makes Refresh redraw rows in place. The list is reset only if the item
		// count changed.
		Refresh(InResort: false, SelectChanged: true);
	}

	public void RecoverPrevScene()
	{
		OnBack();
	}

	private bool IsDisableID(long InItemID)
	{
		return DisableList.Contains(InItemID);
	}

	/// <summary>
	/// Collects the distinct non-zero values from GetMembers across all TGGlobal.MaxParty parties.
	/// Zero entries are skipped and each value appears once.
	/// </summary>
	public List<long> GetUsedIDs()
	{
		List<long> list = new List<long>();
		for (int i = 0; i < TGGlobal.MaxParty; i++)
		{
			for (int y = 0; y < TGMasterInfos.Instance.GetMembers(i).Length; y++)
			{
				if (TGMasterInfos.Instance.GetMembers(i)[y] != 0L && !list.Contains(TGMasterInfos.Instance.GetMembers(i)[y]))
				{
					list.Add(TGMasterInfos.Instance.GetMembers(i)[y]);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Equips the first selected item on HeroID. Nothing happens during a screen transition or
	/// without a selection, and items listed in ReinforceItems only produce a message.
	/// </summary>
	public void OnEquipOK()
	{
		if (TGScreenTransition.Instance != null && TGScreenTransition.Instance.IsShow())
		{
			return;
		}
		if (SelectedItemIDs.Count <= 0)
		{
			return;
		}
		if (TGHolyTownManager.Instance.ReinforceItems.Contains(SelectedItemIDs[0]))
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgDisableOnEquip");
		}
		else
		{
			// The button is disabled so repeated clicks send no duplicate requests.
			// OnResponseEquipItem turns it back on whatever the outcome.
			BtnEquipOk.isEnabled = false;
			TGWWW.Instance.RequestHttp(new TGPacketEquipItem(HeroID, SelectedItemIDs[0]), OnResponseEquipItem);
		}
	}

	private void OnUnEquipOK()
	{
		if (TGScreenTransition.Instance != null && TGScreenTransition.Instance.IsShow())
		{
			return;
		}
		if (SelectedItemIDs.Count <= 0)
		{
			return;
		}
		// The request is sent only from the YES callback of the confirm dialog, and it reads
		// SelectedItemIDs[0] at that moment.
		TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgUIUnEquip", TGUIMsg.MsgType.YES_NO, delegate
		{
			BtnUnEquipOk.isEnabled = false;
			TGWWW.Instance.RequestHttp(new TGPacketUnEquipItem(HeroID, SelectedItemIDs[0]), OnResponseEquipItem);
		});
	}

	/// <summary>
	/// Shared response handler for equip and unequip. The buttons are re-enabled even on failure.
	/// On success the deleted item, hero and item data are applied before Refresh, so the redraw
	/// reads the updated stores.
	/// </summary>
	private void OnResponseEquipItem(bool Success, LitJson.JsonData Recv)
	{
		BtnEquipOk.isEnabled = true;
		BtnUnEquipOk.isEnabled = true;
		if (Success)
		{
			if (Recv.HasValue("deleted_item"))
			{
				// deleted_item arrives as a JSON string, so it is parsed a second time to read
				// item_id.
				LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject((string)Recv["deleted_item"]);
				TGEquipments.Instance.RemoveItem((long)jsonData["item_id"]);
			}
			if (Recv.HasValue("hero"))
			{
				TGHeroes.Instance.UpgradeHero((string)Recv["hero"]);
			}
			if (Recv.HasValue("item"))
			{
				TGEquipments.Instance.UpdateItems((string)Recv["item"]);
			}
			Refresh();
		}
	}
}
