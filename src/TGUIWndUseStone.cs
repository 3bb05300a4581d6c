/*
 * Asks whether to spend stones to finish a timed holy-town action at once, or to pay a fixed stone
 * count. Each Show overload first calls ResetData and then sets one source: a building, a training
 * hero slot, a forge item slot, or a message with a count and callback. Refresh restarts
 * RenewRoutine, which works out the cost from elapsed time each frame and labels it in red when
 * the player has too few stones. The routine closes the popup when the action has ended or the
 * cost reaches zero. OnTryComplete checks the sources in the same order and either sends the
 * completion request or invokes the callback, and Close goes through the top bar's back handler.
 */
using UnityEngine;
using System.Collections;

public class TGUIWndUseStone : TGWndBase
{
    /// <summary>
    /// Invoked with true only after the player confirms and has enough stones, in the
    /// message-and-count mode.
    /// </summary>
    public delegate void UseStoneCallback(bool use);

    TGHolyTownManager.HolyTownBuildingData BuildingData = null;
    TGUIWndHTTraining.TrainingHeroSlot CharacterData = null;
    TGUIWndHTForge.ReinforceItemSlot ReinforceItemData = null;

	/// <summary>
	/// UseStoneCount, OnUseStone and ShowMessage belong to the message mode; RenewRoutine and
	/// OnTryComplete reach that mode only when all three data fields are null.
	/// </summary>
	int UseStoneCount = 0;
	UseStoneCallback OnUseStone = null;
	string ShowMessage = string.Empty;


    /// <summary>
    /// Found by name in Awake; Hide deactivates it and isShow needs it active as well as the
    /// component enabled.
    /// </summary>
    GameObject RootObject = null;

    static System.WeakReference s_Instance = new System.WeakReference(null);

    void Awake()
    {
        s_Instance.Target = this;
        IsPopup = true;
        RootObject = TGUtil.GetChild(transform, "root");
    }

    /// <summary>
    /// Clears every mode, so data left over from an earlier Show cannot take priority in the
    /// if-chains of RenewRoutine and OnTryComplete.
    /// </summary>
    void ResetData()
    {
		ShowMessage = string.Empty;
		UseStoneCount = 0;
		OnUseStone = null;
        BuildingData = null;
        CharacterData = null;
        ReinforceItemData = null;
    }

	public void Show(GameObject InPrevWindow, string InShowMessage, int InStoneCount, UseStoneCallback InOnUseStone)
	{
		ResetData();
		ShowMessage = InShowMessage;
		OnUseStone = InOnUseStone;
		UseStoneCount = InStoneCount;


		base.Show();
		RootObject.SetActive(true);

		Refresh();
	}

    public void Show(GameObject InPrevWindow, TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
    {
        ResetData();        
        BuildingData = InHolyTownBuildingData;

        
        base.Show();
	    RootObject.SetActive(true);
	    
	    Refresh();
    }

    public void Show(GameObject InPrevWindow, TGUIWndHTTraining.TrainingHeroSlot InHolyTownCharacterData)
    {
        ResetData();
        CharacterData = InHolyTownCharacterData;

        
        base.Show();
	    RootObject.SetActive(true);

	    Refresh();
    }

    public void Show(GameObject InPrevWindow, TGUIWndHTForge.ReinforceItemSlot InHolyTownCharacterData)
    {
        ResetData();
        ReinforceItemData = InHolyTownCharacterData;

        
        base.Show();
	    RootObject.SetActive(true);

	    Refresh();
    }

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
	}

    public void Close()
    {
        TGUITopBar.Instance.OnBackCallback();
    }
    
    /// <summary>
    /// Needs both the component active and enabled and the "root" child active.
    /// </summary>
    public bool isShow()
    {
        return ( ( isActiveAndEnabled && RootObject.activeSelf ) );
    }

    static public TGUIWndUseStone Instance
    {
        get { return ( TGUIWndUseStone ) s_Instance.Target; }
    }

    /// <summary>
    /// Stops a running routine by name before starting a new one, so only one update loop exists
    /// after any Show.
    /// </summary>
    void Refresh()
    {
        StopCoroutine("RenewRoutine");
        StartCoroutine("RenewRoutine");
    }

    public IEnumerator RenewRoutine()
    {
        while (true)
        {
            int needStone = 0;
            // The branches are checked in order: building, then training, then forge, then
            // message; only the first non-null source is used.
            if (BuildingData != null)
            {
                float TotalMinites = Mathf.Max(0 , ( float ) ( TGUtil.CurTime() - BuildingData.ActionTime ).TotalMinutes);
                // Cost = ceil((BuildTime × (Level + 1) / 60 − elapsed minutes) / ImmCompleteMin);
                // BuildTime 600 at Level 1 gives 20, after 7.5 minutes 12.5 remain, and with
                // ImmCompleteMin 5 that is 2.5, rounded up to 3 stones.
                needStone = Mathf.CeilToInt((BuildingData.Table.BuildInfo.BuildTime * (BuildingData.Level + 1) / 60f - TotalMinites) / TGHolytownconstTable.Instance.MainConsts.ImmCompleteMin);
                TGUtil.GetChild(transform, "lblDesc").GetComponent<UILabel>().text = string.Format(Localization.Get("UIHolyAskImmediFinish"), needStone);

                // The label is written before this check; the popup closes once the building is
                // neither constructing nor upgrading or no stones are needed.
                if (BuildingData == null || (BuildingData.Action != TGHolyTownManager.ActionType.Constructing && BuildingData.Action != TGHolyTownManager.ActionType.Upgrading) || needStone <= 0)
                {
                    Close();
                    BuildingData = null;
                    yield break;
                }
            }
            else if (CharacterData != null)
            {
                // Elapsed time counts as zero when the slot has no action, so the cost is the full
                // training time.
                float TotalMinites = CharacterData.BDAction == null ? 0 : Mathf.Max(0 , ( float ) ( TGUtil.CurTime() - CharacterData.BDAction.ActionTime ).TotalMinutes);
                // Training times are indexed by rarity − 1, so rarity 1 reads entry 0.
                needStone = Mathf.CeilToInt((TGHolytownconstTable.Instance.MainConsts.Training.Times[CharacterData.HeroSlot.CharacterInfo.Table.Rarity - 1] - TotalMinites) / TGHolytownconstTable.Instance.MainConsts.ImmCompleteMin);
                TGUtil.GetChild(transform, "lblDesc").GetComponent<UILabel>().text = string.Format(Localization.Get("UIHolyAskImmediFinish"), needStone);

                if (CharacterData == null || CharacterData.BDAction == null || needStone <= 0)
                {
                    Close();
                    CharacterData = null;
                    yield break;
                }
            }
            else if (ReinforceItemData != null)
            {
                float TotalMinites = ReinforceItemData.BDAction == null ? 0 : Mathf.Max(0 , ( float ) ( TGUtil.CurTime() - ReinforceItemData.BDAction.ActionTime ).TotalMinutes);
                // The forge cost uses the same formula, with reinforce times indexed by the item's
                // rarity − 1.
                needStone = Mathf.CeilToInt((TGHolytownconstTable.Instance.MainConsts.Reinforce.Times[ReinforceItemData.EquipmentData.ItemTable.Rarity - 1] - TotalMinites) / TGHolytownconstTable.Instance.MainConsts.ImmCompleteMin);
                TGUtil.GetChild(transform, "lblDesc").GetComponent<UILabel>().text = string.Format(Localization.Get("UIHolyAskImmediFinish"), needStone);

                if (ReinforceItemData == null || ReinforceItemData.BDAction == null || needStone <= 0)
                {
                    Close();
                    ReinforceItemData = null;
                    yield break;
                }
            }
			else if(!string.IsNullOrEmpty(ShowMessage))
			{
				TGUtil.GetChild(transform, "lblDesc").GetComponent<UILabel>().text = ShowMessage;
				// In message mode the cost is the count given to Show, and the description is the
				// given text.
				needStone = UseStoneCount;
			}

            TGUtil.GetChild(transform, "lblNeedStone").GetComponent<UILabel>().text = needStone.ToString();

            // White when the player holds at least the cost, red otherwise; in timed modes this is
            // checked again every frame.
            if (TGMasterInfos.Instance.MasterSuperGodStone >= needStone)
            {
                TGUtil.GetChild(transform, "lblNeedStone").GetComponent<UILabel>().color = Color.white;
            }
            else
            {
                TGUtil.GetChild(transform, "lblNeedStone").GetComponent<UILabel>().color = Color.red;
            }
			// Message mode stops after one pass, so its label colour is not updated if the stone
			// total changes later.
			if(!string.IsNullOrEmpty(ShowMessage))
			{		
				yield break;
			}

            // Waits one frame, so timed costs count down live while the popup is open.
            yield return null;
        }
    }
    public void ShowConfirmWindow(int count)
    {
    }

    void OnReqGoShop()
    {

        // Each type check below reads the current window after Close has already gone through the
        // top bar's back handler.
        Close();

        if (TGUITopBar.Instance.GetCurWindow() is TGUIWndHTTraining)
        {
            TGUIWndHTTraining.Instance.Hide();
        }

        if (TGUITopBar.Instance.GetCurWindow() is TGUIWndHTForge)
        {
            TGUIWndHTForge.Instance.Hide();
        }

        if (TGUITopBar.Instance.GetCurWindow() is TGUIWndHTBuildingUpgrade)
        {
            TGUIWndHTBuildingUpgrade.Instance.Hide();
        }

        if (TGUITopBar.Instance.GetCurWindow() is TGUIWndHTConstruction)
        {
            TGUIWndHTConstruction.Instance.Hide();
        }

        TGWndOpenHelper.Instance.ShowShopDetail(this.gameObject, TGWndShopDetail.ShopType.Cash);

    }

    public void OnTryComplete()
    {
        if (BuildingData != null)
        {            
            float TotalMinites = Mathf.Max(0 , ( float ) ( TGUtil.CurTime() - BuildingData.ActionTime ).TotalMinutes);
            // Cost is worked out again here rather than read from the label, so it matches the
            // moment of the tap.
            int needStone = Mathf.CeilToInt((BuildingData.Table.BuildInfo.BuildTime * (BuildingData.Level + 1) / 60f - TotalMinites) / TGHolytownconstTable.Instance.MainConsts.ImmCompleteMin);
            if (TGMasterInfos.Instance.MasterSuperGodStone < needStone)
            {
                ShowConfirmWindow(needStone);
            }            
            else
            {
                // If the building is neither constructing nor upgrading, no request is sent and
                // the popup stays open.
                if (BuildingData.NowConstructing)
                {
                    // The popup is not closed here; OnCompleteConstructing closes it only when the
                    // request succeeds.
                    TGHolyTownManager.Instance.ReqCompleteConstructiongBuilding(BuildingData , true , OnCompleteConstructing);
                }
                else if (BuildingData.NowUpgrading)
                {
                    TGHolyTownManager.Instance.ReqCompleteUpgradingBuilding(BuildingData.BuildingID , true , OnCompleteUpgrading);
                }                
            }
        }
        else if (CharacterData != null)
        {
            float TotalMinites = Mathf.Max(0 , ( float ) ( TGUtil.CurTime() - CharacterData.BDAction.ActionTime ).TotalMinutes);
            int needStone = Mathf.CeilToInt((TGHolytownconstTable.Instance.MainConsts.Training.Times[CharacterData.HeroSlot.CharacterInfo.Table.Rarity - 1] - TotalMinites) / TGHolytownconstTable.Instance.MainConsts.ImmCompleteMin);
            TGUtil.GetChild(transform, "lblDesc").GetComponent<UILabel>().text = string.Format(Localization.Get("UIHolyAskImmediFinish"), needStone);
            if (TGMasterInfos.Instance.MasterSuperGodStone < needStone)
            {
                ShowConfirmWindow(needStone);
            }            
            else
            {                                         
                // The building ID comes from the holy-town UI's current building object, not from
                // the hero slot.
                long InBuildingID = TGHolyTownUI.Instance.TempCurrentBuildingObject.HolyTownBuildingData.BuildingID;
                
                // Training and forge requests close the popup as soon as they are sent, and the
                // result goes to the training or forge window.
                TGHolyTownManager.Instance.ReqEndTraining(InBuildingID , CharacterData.HeroSlot.SpawnID , true , TGUIWndHTTraining.Instance.OnFinishTraining);                
                Close();
            }
        }
        else if (ReinforceItemData != null)
        {
            float TotalMinites = Mathf.Max(0 , ( float ) ( TGUtil.CurTime() - ReinforceItemData.BDAction.ActionTime ).TotalMinutes);
            int needStone = Mathf.CeilToInt((TGHolytownconstTable.Instance.MainConsts.Reinforce.Times[ReinforceItemData.EquipmentData.ItemTable.Rarity - 1] - TotalMinites) / TGHolytownconstTable.Instance.MainConsts.ImmCompleteMin);
            TGUtil.GetChild(transform, "lblDesc").GetComponent<UILabel>().text = string.Format(Localization.Get("UIHolyAskImmediFinish"), needStone);
            if (TGMasterInfos.Instance.MasterSuperGodStone < needStone)
            {
                ShowConfirmWindow(needStone);
            }
            else
            {
                long InBuildingID = TGHolyTownUI.Instance.TempCurrentBuildingObject.HolyTownBuildingData.BuildingID;
                
                TGHolyTownManager.Instance.ReqEndReinforceItem(InBuildingID , ReinforceItemData.EquipmentData.ItemID , true , TGUIWndHTForge.Instance.OnFinishReinforce);                
                Close();
            }
        }
		else if(OnUseStone != null)
		{
			if (TGMasterInfos.Instance.MasterSuperGodStone < UseStoneCount)
            {
                ShowConfirmWindow(UseStoneCount);
            }
			else
			{
				// Closes before invoking the callback, so the callback runs with the popup already
				// dismissed.
				Close();
				OnUseStone( true);
			}
		}

    }

    /// <summary>
    /// On failure nothing happens and the popup stays open; on success it closes and passes the
    /// result to the building's component, if it has one.
    /// </summary>
    void OnCompleteConstructing(bool success , TGHolyTownManager.HolyTownBuildingData buildingData)
    {
        if (success)
        {
            Close();

            GameObject BuildingObj = TGHolyTownSystem.Instance.GetBuildingObject(buildingData.BuildingID);
            if (BuildingObj.GetComponent<TGHolyTownBuilding>())
            {
                BuildingObj.GetComponent<TGHolyTownBuilding>().OnCompleteConstructing(success , buildingData);
            }

        }
    }

    void OnCompleteUpgrading(bool success , TGHolyTownManager.HolyTownBuildingData buildingData)
    {
        if (success)
        {
            Close();
            GameObject BuildingObj = TGHolyTownSystem.Instance.GetBuildingObject(buildingData.BuildingID);
            if (BuildingObj.GetComponent<TGHolyTownBuilding>())
            {
                BuildingObj.GetComponent<TGHolyTownBuilding>().OnCompleteUpgrading(success , buildingData);
            }
        }
    }  
}
