/*
 * A popup with a warning title and caller-supplied text. Its buttons lead to the item shop's
 * Bagage tab, to a selection window chosen by ExceedType, or back into the action of the current
 * window. ShowExtentionMsg stores the calling window and the type, and the handlers read those
 * fields later inside screen transition callbacks, after Hide has already closed the popup. Awake
 * looks up children named root, lbl_title and lbl_text, so the prefab must contain them.
 */
using UnityEngine;
using System;

public class TGUIFullGuidance : MonoBehaviour 
{		
    public enum ExceedType
    {
        None,
        Hero,
        Equip,
        Item,
    }

    GameObject Root;
    TGWndBase targetBase;
    UILabel lb_Title;
    UILabel lb_Text;
    ExceedType exceedType;
    	
	static WeakReference s_Instance = new WeakReference(null);	
	public static TGUIFullGuidance Instance
	{
		get
		{			
			return s_Instance.Target as TGUIFullGuidance;
		}
	}

    void Awake()
    {
        s_Instance.Target = this;
        Root = TGUtil.GetChild(transform, "root");
        lb_Title = TGUtil.GetChild(Root.transform, "lbl_title").GetComponent<UILabel>();
        lb_Text = TGUtil.GetChild(Root.transform, "lbl_text").GetComponent<UILabel>();
        // Starts hidden; nothing shows until ShowExtentionMsg.
        Hide();
    }

    public void ShowExtentionMsg(TGWndBase target, string InText, ExceedType type)
    {
        lb_Title.text = Localization.Get("UIWarrning");
        lb_Text.text = InText;
        // May be null; the handlers then close the top bar's current window instead.
        targetBase = target;
        exceedType = type;

        Root.SetActive(true);
    }

    public void OnExceed()
    {
        TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SEPartyBtnTouch);

        // The callback reads targetBase when the transition calls it, not when it is queued, and
        // both branches end in the Bagage tab.
        TGScreenTransition.Instance.StartTransition(() =>
            {
                if (targetBase != null)
                {
                    targetBase.Hide();
                    TGWndOpenHelper.Instance.ShowItemShop(null, TGWndItemShop.ItemShopEnum.Bagage);
                }
                else
                {
                    if (TGUITopBar.Instance.GetCurWindow() != null)
                    {
                        TGUITopBar.Instance.GetCurWindow().Hide();
                    }

                    TGWndOpenHelper.Instance.ShowItemShop(null, TGWndItemShop.ItemShopEnum.Bagage);
                }
            }
        );

        // Runs right after the transition is queued, so the popup is closed before the callback
        // fires.
        Hide();
    }

    [Obsolete("현재는 사용되지 않음 캐릭터 판매가 사라졌기 때문입니다")]
    public void OnGoTown()
    {       
        TGFieldsTable.Field fieldData = TGFieldsTable.Instance.GetField(TGMasterLocationInfo.Instance.CurFieldIndex);
        TGQuest quest = TGEventManager.Instance.GetQuest(fieldData.OpenDiff.QuestIndex);

        // 튜토리얼
        if (TGLoader.Instance != null && TGLoader.Instance.IsTutorial && quest.TutorialProgress < 3500)
        {
            // During the tutorial, no town transition happens while the quest's TutorialProgress
            // is below 3500.
            return;
        }

        StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_HOLYTOWN));
    }
    
    public void OnGoSell()
    {
        TGScreenTransition.Instance.StartTransition(() => 
         {
             if (targetBase != null)
             {
                 targetBase.Hide();
             }else if (TGUITopBar.Instance.GetCurWindow() != null)
             {
                 TGUITopBar.Instance.GetCurWindow().Hide();
             }
            
             // Only Equip and Item open a selection window; for Hero or None the current window is
             // just closed.
             if (exceedType == ExceedType.Equip)
             {
                 TGWndOpenHelper.Instance.ShowEquipmentSelect(null, null, null, TGEnums.EquipItemPartTypes.NA);
             }
             else if (exceedType == ExceedType.Item)
             {
                 TGWndOpenHelper.Instance.ShowInventorySelect(null, TGEnums.ItemTypes.All);
             }

            }
        );

        Hide();
    }

    /// <summary>
    /// Chooses by the top bar's current window type: battle ready calls OnGoBattle(true), gacha
    /// calls OnForceItemGacha, and equipment select or the equip stat popup call OnForceDescomp on
    /// the equipment select window. Otherwise the town's resource callback runs if a town manager
    /// exists, and in a dungeon field a yes/no confirm for opening the treasure box is shown.
    /// </summary>
    public void OnContinue()
    {
        if (TGUITopBar.Instance.GetCurWindow() is TGWndBattleReady)
        {
            TGWndBattleReady Window = TGUITopBar.Instance.GetCurWindow() as TGWndBattleReady;
            if (Window != null)
            {
                Window.OnGoBattle(true);
            }
        }
        else if (TGUITopBar.Instance.GetCurWindow() is TGWndGacha)
        {
            TGWndGacha Window = TGUITopBar.Instance.GetCurWindow() as TGWndGacha;
            if (Window != null)
            {
                Window.OnForceItemGacha();
            }
        }
        else if (TGUITopBar.Instance.GetCurWindow() is TGWndEquipmentSelect)
        {
            TGWndEquipmentSelect Window = TGUITopBar.Instance.GetCurWindow() as TGWndEquipmentSelect;
            if (Window != null)
            {
                Window.OnForceDescomp();
            }
        }
        else if (TGUITopBar.Instance.GetCurWindow() is TGPopupEquipStatDetail)
        {
            if (TGWndEquipmentSelect.Instance != null)
            {
                TGWndEquipmentSelect.Instance.OnForceDescomp();
            }
            
        }
        else
        {
            if (TGHolyTownManager.Instance != null)
            {
                TGHolyTownManager.Instance.OnResourceCallback();
            }

            if (TGMDungeonField.Instance != null && TGWorldUI.Instance != null)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgOpenTreasureBox", TGUIMsg.MsgType.YES_NO, TGWorldUI.Instance.OnReqOpenTreasureBox, null);
            }
        }

        Hide();
    }

    public void Hide()
    {
        // Root stays null until Awake finds it.
        if (Root != null)
        {
            Root.SetActive(false);
        }        
    }
}
