/*
 * Runs a popup for a forge building with up to three slots. In each slot an equipment item is
 * registered, reinforced for a set time using materials from the bag, and then collected. Show
 * stores the building data, and Refresh then Init fill the slots from the building's actions. Each
 * ReinforceItemSlot sends its button clicks back through the static Instance. The window records
 * the clicked slot in SelectedReinforceSlot before it opens the item picker or the stone window,
 * or before it sends a start or finish request. The later callbacks act on whichever slot that
 * field holds, so it must be set before they arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGUIWndHTForge : TGWndBase
{
	/// <summary>
	/// Number of slots. It sizes ReinforceSlots and bounds every slot loop, and Awake expects grid
	/// children with the suffixes 0 to 2.
	/// </summary>
	public const int TRAININGBUILDINGMAXCNT = 3;

	public TGHolyTownManager.HolyTownBuildingData BuildingData;

	/// <summary>
	/// Index i holds the component that Awake adds to grid child "ReinforceItemSlot" + i. The slot
	/// at index i unlocks at building level i + 1.
	/// </summary>
	public TGUIWndHTForge.ReinforceItemSlot[] ReinforceSlots = new TGUIWndHTForge.ReinforceItemSlot[TGUIWndHTForge.TRAININGBUILDINGMAXCNT];

	private GameObject RootObject;

	private GameObject TweenRootObject;

	private UIGrid Grid;

	/// <summary>
	/// Copied from BuildingData.Level in Init. The slot at 1-based position n is locked while this
	/// level is below n.
	/// </summary>
	private int CurForgeBuildingLv;

	/// <summary>
	/// Written by every slot click handler and read by OnItemSelected, OnStartReinforce and
	/// OnFinishReinforce, which update whatever slot it holds when they run.
	/// </summary>
	public TGUIWndHTForge.ReinforceItemSlot SelectedReinforceSlot;

	/// <summary>
	/// A weak reference, so the static accessor does not by itself keep the window object alive.
	/// Instance is null before any Awake has run.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	public static TGUIWndHTForge Instance
	{
		get
		{
			return (TGUIWndHTForge)TGUIWndHTForge.s_Instance.Target;
		}
	}

	/// <summary>
	/// Registers the static instance first, because the slots' click handlers reach the window
	/// through Instance. It then caches the roots, creates the three slot components and routes the
	/// close button to Close.
	/// </summary>
	private void Awake()
	{
		TGUIWndHTForge.s_Instance.Target = this;
		this.IsPopup = true;
		this.RootObject = TGUtil.GetChild(base.transform, "root");
		this.TweenRootObject = TGUtil.GetChild(base.gameObject.transform, "TweenRoot");
		this.Grid = TGUtil.GetChild(base.transform, "Grid").GetComponent<UIGrid>();
		for (int i = 0; i < TGUIWndHTForge.TRAININGBUILDINGMAXCNT; i++)
		{
			this.ReinforceSlots[i] = TGUtil.GetChild(this.Grid.transform, "ReinforceItemSlot" + i).AddComponent<TGUIWndHTForge.ReinforceItemSlot>();
		}
		EventDelegate.Add(TGUtil.GetChild(this.RootObject.transform, "POPUP_Btn_Close").GetComponent<UIButton>().onClick, delegate()
		{
			this.Close();
		});
	}

	/// <summary>
	/// Drops the references to slot and building data when the window object is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		this.SelectedReinforceSlot = null;
		this.BuildingData = null;
		this.ReinforceSlots = null;
	}

	/// <summary>
	/// With null data the window hides and forgets the building instead of showing. Otherwise the
	/// data is stored before Refresh, because Refresh and Init both read BuildingData. The
	/// animation is stopped before it starts, so repeated Show calls never run two tweens at once.
	/// </summary>
	public void Show(GameObject InPrevWindow, TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		if (InHolyTownBuildingData == null)
		{
			this.Hide();
			this.BuildingData = null;
			return;
		}
		this.BuildingData = InHolyTownBuildingData;
		base.Show();
		this.RootObject.SetActive(true);
		this.Refresh(true);
		base.StopCoroutine("PopupAni");
		base.StartCoroutine("PopupAni");
	}

	/// <summary>
	/// Squashes the tween root to zero height, then scales it back to full size over 0.2 seconds
	/// with ease-in-out. ignoreTimeScale is false, so the game's time scale affects the tween.
	/// </summary>
	public IEnumerator PopupAni()
	{
		this.TweenRootObject.transform.localScale = new Vector3(1f, 0f, 1f);
		UITweener tweener = TweenScale.Begin(this.TweenRootObject, 0.2f, Vector3.one);
		tweener.ignoreTimeScale = false;
		tweener.method = UITweener.Method.EaseInOut;
		yield return TGUtil.GetWaitForSeconds(0.2f);
		yield break;
	}

	/// <summary>
	/// Hides the root child as well as doing the base hide. Restore turns the root back on.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		this.RootObject.SetActive(false);
	}

	public override void OnBack()
	{
		this.Close();
	}

	/// <summary>
	/// Calls Refresh(false), which updates the top bar and title but leaves the slots untouched. An
	/// item picked while the window was hidden, already placed by OnItemSelected, therefore
	/// survives the return.
	/// </summary>
	public override void Restore()
	{
		base.Restore();
		this.RootObject.SetActive(true);
		this.Refresh(false);
	}

	/// <summary>
	/// The close button and OnBack both go through the top bar's back callback rather than hiding
	/// this window directly.
	/// </summary>
	public void Close()
	{
		TGUITopBar.Instance.OnBackCallback();
	}

	/// <summary>
	/// Rebuilds every slot from the building. It keeps the first three RelActions whose Values[0]
	/// resolves to an equipment item, so an action with a missing item is skipped and later ones
	/// move up. Kept actions fill slots from index 0, and the remaining slots are emptied. Example
	/// at building level 2: positions 1 and 2 get -1 (unlocked), and position 3 gets 3, because 2
	/// &lt; 3.
	/// </summary>
	private void Init()
	{
		this.CurForgeBuildingLv = this.BuildingData.Level;
		List<TGHolyTownManager.HolyTownBuildingAction> list = new List<TGHolyTownManager.HolyTownBuildingAction>();
		for (int i = 0; i < TGUIWndHTForge.TRAININGBUILDINGMAXCNT; i++)
		{
			if (i < this.BuildingData.RelActions.Count)
			{
				TGEquipments.TGEquipmentData item = TGEquipments.Instance.GetItem(this.BuildingData.RelActions[i].Values[0]);
				if (item != null)
				{
					list.Add(this.BuildingData.RelActions[i]);
				}
			}
		}
		int num = 0;
		for (int j = 0; j < list.Count; j++)
		{
			// The index expression num++ is evaluated before the arguments, so num in the lock
			// test is already the 1-based position of the slot being filled.
			this.ReinforceSlots[num++].UpdateSlot(TGEquipments.Instance.GetItem(list[j].Values[0]), (this.CurForgeBuildingLv < num) ? num : -1, list[j]);
		}
		for (int k = num; k < TGUIWndHTForge.TRAININGBUILDINGMAXCNT; k++)
		{
			// Empty slots use k + 1 as their 1-based position for the same lock rule.
			this.ReinforceSlots[k].UpdateSlot(null, (this.CurForgeBuildingLv < k + 1) ? (k + 1) : -1);
		}
	}

	/// <summary>
	/// Always refreshes the top bar and title. Only isInit rebuilds the slots through Init.
	/// </summary>
	private void Refresh(bool isInit = false)
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, this.IsPopup, false);
		TGUtil.GetChild(base.transform, "lblTitle").GetComponent<UILabel>().text = this.BuildingData.Table.NameSID;
		if (isInit)
		{
			this.Init();
		}
	}

	/// <summary>
	/// Only an empty slot or one waiting to start opens the picker; locked and running slots ignore
	/// the click. The method gathers item IDs into a list that is passed to the selection window
	/// with the forge's part type. The list holds the manager's ReinforceItems, items waiting in
	/// any slot (including this one), items at maximum experience, items with an Owner above zero,
	/// and unowned items of a part other than the forge's.
	/// </summary>
	public void OnRegistBtnClick(TGUIWndHTForge.ReinforceItemSlot thisslot)
	{
		if (thisslot.State != TGUIWndHTForge.SlotState.NoRegister && thisslot.State != TGUIWndHTForge.SlotState.Wait)
		{
			return;
		}
		List<long> list = new List<long>(TGHolyTownManager.Instance.ReinforceItems);
		for (int i = 0; i < TGUIWndHTForge.TRAININGBUILDINGMAXCNT; i++)
		{
			if (this.ReinforceSlots[i].State == TGUIWndHTForge.SlotState.Wait)
			{
				list.Add(this.ReinforceSlots[i].EquipmentData.ItemID);
			}
		}
		for (int j = 0; j < TGEquipments.Instance.ItemDatas.Count; j++)
		{
			if (TGEquipments.Instance.ItemDatas[j].IsMaxExp())
			{
				list.Add(TGEquipments.Instance.ItemDatas[j].ItemID);
			}
		}
		// Stays All when no ForgeInfos entry matches this building's Index.
		TGEnums.EquipItemPartTypes equipItemPartTypes = TGEnums.EquipItemPartTypes.All;
		for (int k = 0; k < TGHolytownconstTable.Instance.MainConsts.ForgeInfos.ForgeInfos.Count; k++)
		{
			if (TGHolytownconstTable.Instance.MainConsts.ForgeInfos.ForgeInfos[k].BuildingIndex == this.BuildingData.Index)
			{
				equipItemPartTypes = TGHolytownconstTable.Instance.MainConsts.ForgeInfos.ForgeInfos[k].Type;
				break;
			}
		}
		for (int l = 0; l < TGEquipments.Instance.ItemDatas.Count; l++)
		{
			if (TGEquipments.Instance.ItemDatas[l].Owner <= 0L)
			{
				if (TGEquipments.Instance.ItemDatas[l].ItemTable.EquipPart != equipItemPartTypes)
				{
					// A Pendant forge treats unowned Rings like its own part and leaves them out
					// of the list. For example, with a Pendant forge an unowned Ring or Pendant is
					// skipped while an unowned Weapon is added.
					if (equipItemPartTypes != TGEnums.EquipItemPartTypes.Pendant || TGEquipments.Instance.ItemDatas[l].ItemTable.EquipPart != TGEnums.EquipItemPartTypes.Ring)
					{
						if (!list.Contains(TGEquipments.Instance.ItemDatas[l].ItemID))
						{
							list.Add(TGEquipments.Instance.ItemDatas[l].ItemID);
						}
					}
				}
			}
			else if (!list.Contains(TGEquipments.Instance.ItemDatas[l].ItemID))
			{
				list.Add(TGEquipments.Instance.ItemDatas[l].ItemID);
			}
		}
		// The slot is recorded before hiding and opening the picker, so OnItemSelected knows which
		// slot to fill.
		this.SelectedReinforceSlot = thisslot;
		this.Hide();
		TGWndOpenHelper.Instance.ShowEquipmentSelect(base.gameObject, list, new TGWndEquipmentSelect.OnSelectDelegate(this.OnItemSelected), equipItemPartTypes);
	}

	/// <summary>
	/// A slot flagged isImPossible only gets a not-enough-materials message. Otherwise a yes/no
	/// confirmation shows the experience gained, the materials with their counts and the duration,
	/// and StartReinforce runs on yes.
	/// </summary>
	public void OnStartBtnClick(TGUIWndHTForge.ReinforceItemSlot thisslot)
	{
		this.SelectedReinforceSlot = thisslot;
		if (this.SelectedReinforceSlot.isImPossible)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIMsgNotEnoughReinforceItem"), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
			return;
		}
		// Rarity is 1-based and the constant tables are 0-based, so rarity 1 reads index 0.
		int num = thisslot.EquipmentData.ItemTable.Rarity - 1;
		// Material2 equal to -1 selects the message that names only the first material.
		if (TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material2 == -1)
		{
			// Times holds minutes. For example, a value of 90 becomes a TimeSpan of 1.5 hours in
			// the formatted text.
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, string.Format(Localization.Get("UIMsgReinforceReadyNoti"), TGHolytownconstTable.Instance.MainConsts.Reinforce.Exps[num], Localization.Get(TGItemsTable.Instance.GetItem(TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material1).NameSID) + " " + TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material1Count.ToString(), TimeSpan.FromMinutes((double)TGHolytownconstTable.Instance.MainConsts.Reinforce.Times[num])), TGUIMsg.MsgType.YES_NO, delegate
			{
				this.StartReinforce(thisslot);
			}, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
		}
		else
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, string.Format(Localization.Get("UIMsgReinforceReadyNoti"), TGHolytownconstTable.Instance.MainConsts.Reinforce.Exps[num], Localization.Get(TGItemsTable.Instance.GetItem(TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material1).NameSID) + " " + TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material1Count.ToString() + ", " + Localization.Get(TGItemsTable.Instance.GetItem(TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material2).NameSID) + " " + TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material2Count.ToString(), TimeSpan.FromMinutes((double)TGHolytownconstTable.Instance.MainConsts.Reinforce.Times[num])), TGUIMsg.MsgType.YES_NO, delegate
			{
				this.StartReinforce(thisslot);
			}, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
		}
	}

	/// <summary>
	/// The building ID comes from the holy town UI's current building object, not from
	/// BuildingData. The reply arrives in OnStartReinforce.
	/// </summary>
	private void StartReinforce(TGUIWndHTForge.ReinforceItemSlot thisslot)
	{
		long buildingID = TGHolyTownUI.Instance.TempCurrentBuildingObject.HolyTownBuildingData.BuildingID;
		TGHolyTownManager.Instance.ReqStartReinforceItem(buildingID, thisslot.EquipmentData.ItemID, new TGHolyTownManager.HTPacketCallback(this.OnStartReinforce));
	}

	/// <summary>
	/// The stone window receives the slot itself.
	/// </summary>
	public void OnImmediFinishBtnClick(TGUIWndHTForge.ReinforceItemSlot thisslot)
	{
		this.SelectedReinforceSlot = thisslot;
		TGWndOpenHelper.Instance.ShowUseStone(this.SelectedReinforceSlot);
	}

	/// <summary>
	/// Requests the end of the reinforcement with the flag set to false. The reply arrives in
	/// OnFinishReinforce.
	/// </summary>
	public void OnFinishBtnClick(TGUIWndHTForge.ReinforceItemSlot thisslot)
	{
		this.SelectedReinforceSlot = thisslot;
		long buildingID = TGHolyTownUI.Instance.TempCurrentBuildingObject.HolyTownBuildingData.BuildingID;
		TGHolyTownManager.Instance.ReqEndReinforceItem(buildingID, thisslot.EquipmentData.ItemID, false, new TGHolyTownManager.HTTrainingEndCallback(this.OnFinishReinforce));
	}

	/// <summary>
	/// Puts the picked item into the selected slot with no action. A found item leaves it in Wait,
	/// and a null lookup leaves it empty in NoRegister.
	/// </summary>
	public void OnItemSelected(long InItemID)
	{
		TGEquipments.TGEquipmentData item = TGEquipments.Instance.GetItem(InItemID);
		this.SelectedReinforceSlot.UpdateSlot(item, -1);
	}

	/// <summary>
	/// The slot finds its own item's action in the returned list, which starts its progress
	/// display. Every slot then rechecks materials, because the bag counts may have changed.
	/// </summary>
	public void OnStartReinforce(bool success, TGHolyTownManager.HolyTownBuildingData buildingData)
	{
		this.SelectedReinforceSlot.UpdateSlotAction(buildingData.RelActions);
		TGHolyTownSystem.Instance.BuildingDatas[buildingData.BuildingID].GetComponent<TGHolyTownBuilding>().ResetActionState();
		for (int i = 0; i < TGUIWndHTForge.TRAININGBUILDINGMAXCNT; i++)
		{
			this.ReinforceSlots[i].UpdateMaterialsInfo();
		}
	}

	/// <summary>
	/// Shows the level-up window only when the item still resolves, then empties the slot so it
	/// returns to NoRegister.
	/// </summary>
	public void OnFinishReinforce(bool success, TGHolyTownManager.HolyTownBuildingData buildingData, long ItemID, int GainExp)
	{
		TGEquipments.TGEquipmentData item = TGEquipments.Instance.GetItem(ItemID);
		if (item != null)
		{
			TGWndOpenHelper.Instance.ShowEquipLevelUp(item, true);
		}
		this.SelectedReinforceSlot.UpdateSlot(null, -1);
		TGHolyTownSystem.Instance.BuildingDatas[buildingData.BuildingID].GetComponent<TGHolyTownBuilding>().ResetActionState();
	}

	/// <summary>
	/// One forge slot. It shows the registered item, its two required materials and the progress,
	/// and a State decides which of the four buttons is visible.
	/// </summary>
	public class ReinforceItemSlot : MonoBehaviour
	{
		/// <summary>
		/// Null means the slot holds no item.
		/// </summary>
		public TGEquipments.TGEquipmentData EquipmentData;

		/// <summary>
		/// Set from EquipmentData whenever UpdateSlot receives an action.
		/// </summary>
		public long ReinforceItemID;

		/// <summary>
		/// Starts at Lock, so a slot shows no button until UpdateSlot runs.
		/// </summary>
		public TGUIWndHTForge.SlotState State = TGUIWndHTForge.SlotState.Lock;

		/// <summary>
		/// The running reinforcement. Values[0] is the item ID and ActionTime is the start time.
		/// Null means nothing has started.
		/// </summary>
		public TGHolyTownManager.HolyTownBuildingAction BDAction;

		private UITexture sprItemImg;

		private GameObject grpReinforceBar;

		private UISprite sprEXP;

		private UILabel lblTime;

		private UILabel lblDesc;

		private UIButton RegBtn;

		private UIButton StartBtn;

		private UIButton ImmediFinishBtn;

		private UIButton FinishBtn;

		private UILabel SlotLock;

		/// <summary>
		/// Entries 0 and 1 match Material1 and Material2 of the rarity's NeedMaterials row.
		/// </summary>
		private TGUIWndHTForge.ReinforceItemSlot.ReinforceMaterials[] Materials = new TGUIWndHTForge.ReinforceItemSlot.ReinforceMaterials[2];

		/// <summary>
		/// True when the bag holds fewer than the required count of either material. It is set by
		/// UpdateSlot and UpdateMaterialsInfo and checked in OnStartBtnClick.
		/// </summary>
		public bool isImPossible;

		/// <summary>
		/// Clicking the item image and clicking the register button both open the picker. A
		/// material icon opens its item detail only when an item ID was assigned and the icon is
		/// active. In that case it first hides the whole forge window. The final BtnUpdate runs
		/// with State still Lock, so all four buttons start hidden.
		/// </summary>
		private void Awake()
		{
			this.sprItemImg = TGUtil.GetChild(base.gameObject.transform, "sprHero").GetComponent<UITexture>();
			this.Materials[0] = new TGUIWndHTForge.ReinforceItemSlot.ReinforceMaterials();
			this.Materials[0].texIcon = TGUtil.GetChild(base.gameObject.transform, "sprMaterials1").GetComponent<UITexture>();
			this.Materials[0].lblCnt = TGUtil.GetChild(TGUtil.GetChild(base.gameObject.transform, "sprMaterialsRoot1").transform, "lblCnt").GetComponent<UILabel>();
			this.Materials[0].objNull = TGUtil.GetChild(TGUtil.GetChild(base.gameObject.transform, "sprMaterialsRoot1").transform, "null");
			EventDelegate.Set(this.Materials[0].texIcon.transform.parent.GetComponent<UIButton>().onClick, delegate()
			{
				if (this.Materials[0].itemID > 0 && this.Materials[0].texIcon.gameObject.activeSelf)
				{
					TGUIWndHTForge.Instance.Hide();
					TGWndOpenHelper.Instance.ShowBagageItemDetail(null, TGItemsTable.Instance.GetItem(this.Materials[0].itemID));
				}
			});
			this.Materials[1] = new TGUIWndHTForge.ReinforceItemSlot.ReinforceMaterials();
			this.Materials[1].texIcon = TGUtil.GetChild(base.gameObject.transform, "sprMaterials2").GetComponent<UITexture>();
			this.Materials[1].lblCnt = TGUtil.GetChild(TGUtil.GetChild(base.gameObject.transform, "sprMaterialsRoot2").transform, "lblCnt").GetComponent<UILabel>();
			this.Materials[1].objNull = TGUtil.GetChild(TGUtil.GetChild(base.gameObject.transform, "sprMaterialsRoot2").transform, "null");
			EventDelegate.Set(this.Materials[1].texIcon.transform.parent.GetComponent<UIButton>().onClick, delegate()
			{
				if (this.Materials[1].itemID > 0 && this.Materials[1].texIcon.gameObject.activeSelf)
				{
					TGUIWndHTForge.Instance.Hide();
					TGWndOpenHelper.Instance.ShowBagageItemDetail(null, TGItemsTable.Instance.GetItem(this.Materials[1].itemID));
				}
			});
			this.grpReinforceBar = TGUtil.GetChild(base.gameObject.transform, "GrpTrainingBar");
			this.sprEXP = TGUtil.GetChild(base.gameObject.transform, "sprExp").GetComponent<UISprite>();
			this.lblTime = TGUtil.GetChild(base.gameObject.transform, "lblTime").GetComponent<UILabel>();
			this.lblDesc = TGUtil.GetChild(base.gameObject.transform, "lblDesc").GetComponent<UILabel>();
			this.RegBtn = TGUtil.GetChild(base.gameObject.transform, "btn_Register").GetComponent<UIButton>();
			this.StartBtn = TGUtil.GetChild(base.gameObject.transform, "btn_Start").GetComponent<UIButton>();
			this.ImmediFinishBtn = TGUtil.GetChild(base.gameObject.transform, "btn_ImmediFinish").GetComponent<UIButton>();
			this.FinishBtn = TGUtil.GetChild(base.gameObject.transform, "btn_Finish").GetComponent<UIButton>();
			this.SlotLock = TGUtil.GetChild(base.gameObject.transform, "SlotLock").GetComponentInChildren<UILabel>();
			EventDelegate.Set(this.sprItemImg.transform.parent.GetComponent<UIButton>().onClick, delegate()
			{
				TGUIWndHTForge.Instance.OnRegistBtnClick(this);
			});
			EventDelegate.Set(this.RegBtn.onClick, delegate()
			{
				TGUIWndHTForge.Instance.OnRegistBtnClick(this);
			});
			EventDelegate.Set(this.StartBtn.onClick, delegate()
			{
				TGUIWndHTForge.Instance.OnStartBtnClick(this);
			});
			EventDelegate.Set(this.ImmediFinishBtn.onClick, delegate()
			{
				TGUIWndHTForge.Instance.OnImmediFinishBtnClick(this);
			});
			EventDelegate.Set(this.FinishBtn.onClick, delegate()
			{
				TGUIWndHTForge.Instance.OnFinishBtnClick(this);
			});
			this.BtnUpdate();
		}

		/// <summary>
		/// Reads EquipmentData, so it must be called on a filled slot. If no action matches the
		/// item, the slot is left unchanged.
		/// </summary>
		public void UpdateSlotAction(List<TGHolyTownManager.HolyTownBuildingAction> BDActionList)
		{
			for (int i = 0; i < BDActionList.Count; i++)
			{
				if (BDActionList[i].Values[0] == this.EquipmentData.ItemID)
				{
					TGHolyTownManager.HolyTownBuildingAction bdaction = BDActionList[i];
					this.UpdateSlot(this.EquipmentData, -1, bdaction);
					break;
				}
			}
		}

		/// <summary>
		/// Does nothing for an empty slot. A Material2 of zero or below counts as never lacking.
		/// </summary>
		public void UpdateMaterialsInfo()
		{
			if (this.EquipmentData != null)
			{
				int num = this.EquipmentData.ItemTable.Rarity - 1;
				int material = TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material1;
				int material1Count = TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material1Count;
				int material2 = TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material2;
				int material2Count = TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material2Count;
				bool lackMaterial2 = material2 > 0 && TGBagage.Instance.GetItemCount(material2) < material2Count;
				this.Materials[0].objNull.SetActive(TGBagage.Instance.GetItemCount(material) < material1Count);
				this.Materials[1].objNull.SetActive(lackMaterial2);
				this.isImPossible = (TGBagage.Instance.GetItemCount(material) < material1Count || lackMaterial2);
			}
		}

		/// <summary>
		/// There are three outcomes. A LockLv other than -1 locks the slot and shows the required
		/// level. A null item empties it to NoRegister. Otherwise the item and its materials are
		/// shown and isImPossible is recomputed. The slot then either starts the progress coroutine
		/// when an action is given, or moves to Wait.
		/// </summary>
		public void UpdateSlot(TGEquipments.TGEquipmentData slot, int LockLv = -1, TGHolyTownManager.HolyTownBuildingAction InBDAction = null)
		{
			this.EquipmentData = slot;
			this.BDAction = InBDAction;
			if (LockLv != -1)
			{
				this.State = TGUIWndHTForge.SlotState.Lock;
				this.SlotLock.gameObject.SetActive(true);
				// For example, a LockLv of 3 is inserted into the localized "needs forge level"
				// text.
				this.SlotLock.text = string.Format(Localization.Get("UINeedForgeLevel"), LockLv);
				this.sprItemImg.gameObject.SetActive(false);
				this.Materials[0].texIcon.transform.parent.gameObject.SetActive(false);
				this.Materials[1].texIcon.transform.parent.gameObject.SetActive(false);
				this.grpReinforceBar.gameObject.SetActive(false);
			}
			else
			{
				this.SlotLock.gameObject.SetActive(false);
				if (slot == null)
				{
					this.State = TGUIWndHTForge.SlotState.NoRegister;
					this.sprItemImg.mainTexture = null;
					this.Materials[0].texIcon.mainTexture = null;
					this.Materials[1].texIcon.mainTexture = null;
					this.sprEXP.spriteName = string.Empty;
					this.lblTime.text = string.Empty;
					this.sprItemImg.gameObject.SetActive(false);
					this.Materials[0].texIcon.transform.parent.gameObject.SetActive(false);
					this.Materials[1].texIcon.transform.parent.gameObject.SetActive(false);
					this.Materials[0].texIcon.gameObject.SetActive(false);
					this.Materials[1].texIcon.gameObject.SetActive(false);
					this.Materials[0].objNull.SetActive(false);
					this.Materials[1].objNull.SetActive(false);
					this.Materials[0].lblCnt.gameObject.SetActive(false);
					this.Materials[1].lblCnt.gameObject.SetActive(false);
					this.grpReinforceBar.gameObject.SetActive(false);
				}
				else
				{
					this.SlotLock.gameObject.SetActive(false);
					this.sprItemImg.gameObject.SetActive(true);
					this.Materials[0].texIcon.transform.parent.gameObject.SetActive(true);
					this.Materials[1].texIcon.transform.parent.gameObject.SetActive(true);
					this.sprItemImg.mainTexture = TGUtil.GetCommonItemIconTexture(slot.ItemTable.Icon);
					// A 1-based rarity mapped to the 0-based constant tables.
					int num = slot.ItemTable.Rarity - 1;
					// Reset here so that each material check below can only raise it.
					this.isImPossible = false;
					if (TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material1 > 0)
					{
						int material = TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material1;
						int material1Count = TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material1Count;
						this.Materials[0].itemID = material;
						this.Materials[0].texIcon.gameObject.SetActive(true);
						this.Materials[0].texIcon.mainTexture = TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(material).Icon);
						this.Materials[0].lblCnt.text = material1Count.ToString();
						this.Materials[0].lblCnt.gameObject.SetActive(true);
						if (TGBagage.Instance.GetItemCount(material) < material1Count)
						{
							this.Materials[0].objNull.SetActive(true);
							this.isImPossible = true;
						}
						else
						{
							this.Materials[0].objNull.SetActive(false);
						}
					}
					else
					{
						this.Materials[0].texIcon.gameObject.SetActive(false);
						this.Materials[0].texIcon.transform.parent.gameObject.SetActive(false);
						this.Materials[0].texIcon.mainTexture = null;
					}
					if (TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material2 > 0)
					{
						int material2 = TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material2;
						int material2Count = TGHolytownconstTable.Instance.MainConsts.Reinforce.NeedMaterials[num].Material2Count;
						this.Materials[1].itemID = material2;
						this.Materials[1].texIcon.gameObject.SetActive(true);
						this.Materials[1].texIcon.mainTexture = TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(material2).Icon);
						this.Materials[1].lblCnt.text = material2Count.ToString();
						this.Materials[1].lblCnt.gameObject.SetActive(true);
						if (TGBagage.Instance.GetItemCount(material2) < material2Count)
						{
							this.Materials[1].objNull.SetActive(true);
							this.isImPossible = true;
						}
						else
						{
							this.Materials[1].objNull.SetActive(false);
						}
					}
					else
					{
						this.Materials[1].texIcon.gameObject.SetActive(false);
						this.Materials[1].texIcon.transform.parent.gameObject.SetActive(false);
						this.Materials[1].texIcon.mainTexture = null;
					}
					// StartCoroutine runs the coroutine up to its first yield at once. State is
					// therefore already ReinforceING or ReinforceEND when BtnUpdate runs at the
					// end of this method.
					if (this.BDAction != null)
					{
						this.ReinforceItemID = this.EquipmentData.ItemID;
						base.StopCoroutine("UpdateSlotProgress");
						base.StartCoroutine("UpdateSlotProgress");
					}
					else
					{
						this.lblDesc.text = "UIHolyReinforceWait";
						this.State = TGUIWndHTForge.SlotState.Wait;
					}
				}
			}
			this.BtnUpdate();
		}

		/// <summary>
		/// At most one of the four buttons is shown, and a Lock slot shows none.
		/// </summary>
		public void BtnUpdate()
		{
			TGUIWndHTForge.SlotState state = this.State;
			this.RegBtn.gameObject.SetActive(state == TGUIWndHTForge.SlotState.NoRegister);
			this.StartBtn.gameObject.SetActive(state == TGUIWndHTForge.SlotState.Wait);
			this.ImmediFinishBtn.gameObject.SetActive(state == TGUIWndHTForge.SlotState.ReinforceING);
			this.FinishBtn.gameObject.SetActive(state == TGUIWndHTForge.SlotState.ReinforceEND);
		}

		/// <summary>
		/// Runs every frame while a reinforcement is active. ProgressTime limits bar updates to
		/// about one every 0.1 seconds of frame time. It starts at 0.1, so the first pass updates
		/// immediately. The loop stops when BDAction becomes null, the item no longer resolves, or
		/// the duration has passed.
		/// </summary>
		private IEnumerator UpdateSlotProgress()
		{
			float ProgressTime = 0.1f;
			for (;;)
			{
				if (this.BDAction == null)
				{
					yield break;
				}
				TGEquipments.TGEquipmentData relitem = TGEquipments.Instance.GetItem(this.BDAction.Values[0]);
				if (relitem == null)
				{
					break;
				}
				TimeSpan bdtime = TGUtil.CurTime() - this.BDAction.ActionTime;
				TimeSpan timeSpan = TimeSpan.FromMinutes((double)TGHolytownconstTable.Instance.MainConsts.Reinforce.Times[relitem.ItemTable.Rarity - 1]);
				// Elapsed time equal to the duration counts as finished.
				if (timeSpan > bdtime)
				{
					this.lblDesc.text = "UIHolyReinforceING";
					ProgressTime += Time.deltaTime;
					if (ProgressTime > 0.1f)
					{
						this.grpReinforceBar.gameObject.SetActive(true);
						this.Materials[0].texIcon.transform.parent.gameObject.SetActive(false);
						this.Materials[1].texIcon.transform.parent.gameObject.SetActive(false);
						// For example, a 60-minute duration with 15 minutes elapsed gives a fill
						// of 0.25 and shows 45 minutes remaining.
						this.sprEXP.fillAmount = (float)bdtime.Ticks / (float)timeSpan.Ticks;
						this.lblTime.text = Localization.Get("UIRemainTime") + " " + TGGlobal.GetRemainTime(timeSpan - bdtime);
						this.State = TGUIWndHTForge.SlotState.ReinforceING;
						ProgressTime = 0f;
					}
				}
				else
				{
					this.grpReinforceBar.gameObject.SetActive(true);
					this.Materials[0].texIcon.transform.parent.gameObject.SetActive(false);
					this.Materials[1].texIcon.transform.parent.gameObject.SetActive(false);
					this.sprEXP.fillAmount = 1f;
					this.lblTime.text = string.Empty;
					this.lblDesc.text = "UIHolyReinforceEND";
					this.State = TGUIWndHTForge.SlotState.ReinforceEND;
					// Only the finished branch calls BtnUpdate itself, because this point can be
					// reached on a later frame after UpdateSlot has already returned.
					this.BtnUpdate();
					yield break;
				}
				yield return null;
			}
			yield break;
		}

		/// <summary>
		/// itemID stays 0 until UpdateSlot assigns a material, and the icon click handler ignores a
		/// material whose itemID is not positive.
		/// </summary>
		public class ReinforceMaterials
		{
			public int itemID;

			public UITexture texIcon;

			public UILabel lblCnt;

			public GameObject objNull;
		}
	}

	/// <summary>
	/// A slot moves from Lock to NoRegister (empty), then Wait (item registered), ReinforceING,
	/// ReinforceEND, and back to NoRegister after the finish reply.
	/// </summary>
	public enum SlotState
	{
		Lock,
		NoRegister,
		Wait,
		ReinforceING,
		ReinforceEND
	}
}
