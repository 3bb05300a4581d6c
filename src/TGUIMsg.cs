/*
 * Runs one shared modal message box plus a queue of pending ones. ShowMsg records each request in
 * StandbyPopup, keyed by its localized text, and either displays it or leaves it waiting behind a
 * visible popup of equal or higher Important. Button handlers run the stored callback, then Hide
 * drops the current entry and replays one waiting entry through ShowMsg. ShowExtentionMsg and the
 * exceed handlers use the same box outside this queue.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGUIMsg : MonoBehaviour
{
	/// <summary>
	/// Keeps every ShowMsg argument so a queued popup can be replayed later by standbyCall.
	/// </summary>
	public class StandbyPopupClass
	{
		public string InTitle;
		public string InText;
		public TGUIMsg.MsgType InMsgType;
		public TGUIMsg.OkDelegate InOk;
		public TGUIMsg.CancelDelegate InCancel;
		public TGUIMsg.CancelDelegate InCloseDelegate;
		public TGUIMsg.MoneyViewTpye InMoneytype;
		public string InOKMsg;
		public string InCancelMsg;
		public int Important;
		public StandbyPopupClass( string InTitle
		                         ,string InText
		                         ,TGUIMsg.MsgType InMsgType
		                         ,TGUIMsg.OkDelegate InOk
		                         ,TGUIMsg.CancelDelegate InCancel
		                         ,string InOKMsg
		                         ,string InCancelMsg
		                         , int Important
		                         , TGUIMsg.MoneyViewTpye  InMoneytype
		                         , TGUIMsg.CancelDelegate InCloseDelegate
		                         )
		{
			this.InTitle 		= 	InTitle	;		
			this.InText 		= 	InText	;		
			this.InMsgType 		= 	InMsgType	;		
			this.InOk 			= 	InOk		;
			this.InCancel 		= 	InCancel	;		
			this.InCloseDelegate = InCloseDelegate;
			this.InOKMsg 		= 	InOKMsg	;		
			this.InCancelMsg	= 	InCancelMsg;
			this.Important 		= 	Important;
			this.InMoneytype = InMoneytype;
		}
	}

	public enum MsgType
	{
		OK,
		OK_CANCEL,
		YES_NO,
		ALTERNATIVE,
		YesOrNo,
		LongYesOrNo,
		YES_NO_CANCEL
	}

	public enum MoneyViewTpye
	{
		None,
		Gold,
		GodStone,
		SuperGodStone
	}
	
	public delegate void OkDelegate();
	public delegate void CancelDelegate();

	private static TGUIMsg s_Instance;
	public GameObject MsgRoot;
	public GameObject MsgBoxRoot;
	public GameObject HeroExceed;
	public GameObject OtherExceed;
	public GameObject MoneyView;
	public UILabel LabelMsg;
	public OkDelegate _OkDelegate;
	public CancelDelegate _CancelDelegate;
	public CancelDelegate _CloseDelegate;
	public GameObject OkCancelRoot;
	public GameObject OkRoot;
	public GameObject YesNoRoot;
	public GameObject AlterRoot;

	/// <summary>
	/// Pending and current popups keyed by localized text, so two requests with the same text share
	/// one entry.
	/// </summary>
	public Dictionary<string, StandbyPopupClass> StandbyPopup = new Dictionary<string, StandbyPopupClass>();

	public string CurrentInText;
	/// <summary>
	/// Set by ShowExtentionMsg: 1 picks the hero panel, and OnGoSell acts on 2 and 3.
	/// </summary>
	private int exceedType;
	private TGWndBase exceedTarget;

	static public TGUIMsg Instance
	{
		get
		{
			return s_Instance;
		}
	}
	
	private void Awake()
	{
		s_Instance = this;
	}

	public bool IsShow()
	{
		return  MsgRoot.activeInHierarchy;
	}
	
	public void ShowMsg(string InTitle
	                    ,string InText
	                    ,TGUIMsg.MsgType InMsgType = TGUIMsg.MsgType.OK
	                    ,TGUIMsg.OkDelegate InOk = null
	                    ,TGUIMsg.CancelDelegate InCancel = null
	                    ,string InOKMsg = ""
	                    ,string InCancelMsg = ""
	                    , int Important = 0
	                    , TGUIMsg.MoneyViewTpye  moneytype = MoneyViewTpye.None
						, TGUIMsg.CancelDelegate InCloseDelegate = null
	                    )
	{
		// A request whose text is already on screen is dropped outright.
		if(CurrentInText == Localization.Get(InText))
			return;
		
		// An existing key is not added again and skips the priority check below, so the request is
		// displayed at once; this is how standbyCall replays queued entries.
		if( StandbyPopup.ContainsKey(Localization.Get(InText)))
		{
			
		}
		else
		{
			StandbyPopup.Add(Localization.Get(InText),new StandbyPopupClass(
				InTitle,
				InText,
				InMsgType,
				InOk,
				InCancel,
				InOKMsg,
				InCancelMsg,
				Important,
				moneytype,
				InCloseDelegate
				)
			                 );
			
			// If a popup is showing and the entry found for it has Important at least the new
			// one's, the new request stays queued. E.g. with the visible one at 1, a new 0 or 1
			// returns here, while a 2 takes the screen and the displaced entry stays in
			// StandbyPopup.
			if(IsShow() && StandbyPopup.ContainsKey(Localization.Get(CurrentInText)))
				if(StandbyPopup[Localization.Get(CurrentInText)].Important >= Important)
					return;
		}
		
		
		// Clears the exceed panels and money view that an earlier popup may have left on.
		HeroExceed.SetActive(false);
		OtherExceed.SetActive(false);
        MoneyView.SetActive(false);
		
		CurrentInText = Localization.Get(InText);
		
		if(InTitle == string.Empty)
			InTitle = Localization.Get("UIWarrning");
		_OkDelegate = InOk;
		_CancelDelegate = InCancel;
		_CloseDelegate = InCloseDelegate;
		
		LabelMsg.text = InText;

		TGUtil.GetChild(transform,"lbl_text (4)").GetComponent<UILabel>().text = InTitle;
		// All four button groups are cleared before one is chosen; YES_NO, YesOrNo, LongYesOrNo
		// and YES_NO_CANCEL all fall through to YesNoRoot.
		OkCancelRoot.SetActive(false);
		OkRoot.SetActive(false);
		YesNoRoot.SetActive(false);
		AlterRoot.SetActive(false);
		if(InMsgType == TGUIMsg.MsgType.OK)
		{
			OkRoot.SetActive(true);
		}
		else if(InMsgType == TGUIMsg.MsgType.OK_CANCEL)
		{
			OkCancelRoot.SetActive(true);
			
			// Empty custom labels fall back to the localized UIYes and UINo texts.
			TGUtil.GetChild(TGUtil.GetChild(OkCancelRoot.transform,"btn_RED").transform,"lbl_text (1)").GetComponent<UILabel>().text = (InOKMsg != string.Empty) ? InOKMsg: Localization.Get("UIYes");
			TGUtil.GetChild(TGUtil.GetChild(OkCancelRoot.transform,"btn_Blue").transform,"lbl_text (1)").GetComponent<UILabel>().text = (InCancelMsg != string.Empty) ? InCancelMsg: Localization.Get("UINo");
		}
		else if(InMsgType == TGUIMsg.MsgType.ALTERNATIVE)
		{
			AlterRoot.SetActive(true);
		}
		else
		{
			YesNoRoot.SetActive(true);
		}
		
		// Any type other than None shows the player's current balance of that currency, formatted
		// with thousands separators.
		if(moneytype == MoneyViewTpye.SuperGodStone)
		{
			MoneyView.SetActive(true);
			TGUtil.GetChild(MoneyView.transform, "stone").GetComponent<UISprite>().spriteName = "UI_Top_c_1";
			TGUtil.GetChild(MoneyView.transform, "lbl_stonecount").GetComponent<UILabel>().text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterSuperGodStone);
		}
		else if(moneytype == MoneyViewTpye.GodStone)
		{
			MoneyView.SetActive(true);
			TGUtil.GetChild(MoneyView.transform, "stone").GetComponent<UISprite>().spriteName = "UI_Top_c_2";
			TGUtil.GetChild(MoneyView.transform, "lbl_stonecount").GetComponent<UILabel>().text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGodStone);
		}
		else if(moneytype == MoneyViewTpye.Gold)
		{
			MoneyView.SetActive(true);
			TGUtil.GetChild(MoneyView.transform, "stone").GetComponent<UISprite>().spriteName = "UI_Top_c_3";
			TGUtil.GetChild(MoneyView.transform, "lbl_stonecount").GetComponent<UILabel>().text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGold);
		}
		MsgRoot.SetActive(true);
		// The box opens by growing its height from 0 to 1 over 0.15 s, and ignoring time scale
		// keeps the tween running while the game's time scale is 0.
		MsgBoxRoot.transform.localScale = new Vector3(1f, 0.0f, 1f);
		UITweener tween = TweenScale.Begin(MsgBoxRoot, 0.15f, Vector3.one);
		tween.ignoreTimeScale = true;
		tween.method = UITweener.Method.EaseInOut;

		// One tick later, every button group, the background and the close button are put, with
		// all their children, on the event UI layer.
		TGUtil.CallFunctionAfterOneTick(delegate{
			TGUtil.SetLayerRecursively(OkCancelRoot, TGGlobal.EventUILayer);
			TGUtil.SetLayerRecursively(OkRoot, TGGlobal.EventUILayer);
			TGUtil.SetLayerRecursively(YesNoRoot, TGGlobal.EventUILayer);
			TGUtil.SetLayerRecursively(AlterRoot, TGGlobal.EventUILayer);
			TGUtil.SetLayerRecursively(TGUtil.GetChild(transform,"spr_Bg"), TGGlobal.EventUILayer);
			TGUtil.SetLayerRecursively(TGUtil.GetChild(transform,"btn_Close"), TGGlobal.EventUILayer);
		});
	}
	
	private void standbyCall(){
		// CurrentInText holds the localized text, the same form used for keys, so this removes the
		// entry just closed.
		if(StandbyPopup.ContainsKey(CurrentInText))
		{
			StandbyPopup.Remove(CurrentInText);
			CurrentInText = string.Empty;
		}
		
		if(StandbyPopup.Count > 0)
		{
			// Only the first entry the dictionary enumerates is replayed, with Important 0;
			// because its key already exists, ShowMsg displays it straight away.
			foreach(StandbyPopupClass value in StandbyPopup.Values)
			{
				MoneyViewTpye Moneytype = value.InMoneytype;
				
				ShowMsg(value.InTitle
				        ,value.InText
				        ,value.InMsgType
				        ,value.InOk
				        ,value.InCancel
				        ,value.InOKMsg
				        ,value.InCancelMsg
				        ,0
				        ,Moneytype
				        ,value.InCloseDelegate
				        );
				break;
			}
		}
	}

	public void ForceHide()
	{
		// Unlike Hide, this drops every queued popup and replays none.
		MsgRoot.SetActive(false);
		StandbyPopup.Clear();
		CurrentInText = string.Empty;
	}
	
	private void Hide()
	{
		MsgRoot.SetActive(false);

		standbyCall();
	}
	
	public void OnOk()
	{
		// The callback runs while this popup is still current and visible, so a ShowMsg call made
		// inside it is weighed against this popup's Important before Hide advances the queue.
		if(_OkDelegate != null)
			_OkDelegate();
		Hide();
	}
	
	public void OnCancel()
	{
		if(_CancelDelegate != null)
			_CancelDelegate();
		Hide();
	}
	
	public void OnYes()
	{
		if(_OkDelegate != null)
			_OkDelegate();
		Hide();
	}
	
	public void OnNo()
	{
		if(_CancelDelegate != null)
			_CancelDelegate();
		Hide();
	}

	public void ShowExtentionMsg(TGWndBase target, string InText, int type)
	{
		// Bypasses the queue, leaving CurrentInText and StandbyPopup as they are.
		MoneyView.SetActive(false);
		OkCancelRoot.SetActive(false);
		OkRoot.SetActive(false);
		YesNoRoot.SetActive(false);

		LabelMsg.text = InText;
		exceedType = type;
		exceedTarget = target;

		MsgRoot.SetActive(true);

		// Type 1 shows the hero panel; any other value shows the other panel.
		if( exceedType == 1 )
		{
			HeroExceed.SetActive(true);
			OtherExceed.SetActive(false);
		}
		else
		{
			HeroExceed.SetActive(false);
			OtherExceed.SetActive(true);
		}
	}

	public void OnExceed()
	{
		TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SEPartyBtnTouch);
		
		// The transition callback hides exceedTarget, or the top bar's current window when no
		// target was given, then opens the item shop on Bagage.
		TGScreenTransition.Instance.StartTransition(delegate()
		{
			if(exceedTarget != null)
			{
				exceedTarget.Hide();
				TGWndOpenHelper.Instance.ShowItemShop(null, TGWndItemShop.ItemShopEnum.Bagage);
			}
			else
			{
				if(TGUITopBar.Instance.GetCurWindow() != null)
				{
					TGUITopBar.Instance.GetCurWindow().Hide();
				}
				TGWndOpenHelper.Instance.ShowItemShop(null, TGWndItemShop.ItemShopEnum.Bagage);
			}
		}, false, false);
		
		// The popup closes right after the transition starts, without Hide, so the queue is not
		// advanced.
		HeroExceed.SetActive(false);
		OtherExceed.SetActive(false);
		MsgRoot.SetActive(false);
	}

	public void OnGoTown()
	{
		TGFieldsTable.Field field = TGFieldsTable.Instance.GetField(TGMasterLocationInfo.Instance.CurFieldIndex);
		TGQuest q = TGEventManager.Instance.GetQuest(field.OpenDiff.QuestIndex);
		// During the tutorial the button does nothing while the current field's opening quest has
		// TutorialProgress below 3500, and the popup stays open.
		if( TGLoader.Instance != null  && TGLoader.Instance.IsTutorial
		   && q.TutorialProgress < 3500 )
			return;
		
		StartCoroutine(TGSceneManager.Instance.StartSceneTransition( TGSceneManager.TGScene.TG_HOLYTOWN)); 
		
		HeroExceed.SetActive(false);
		OtherExceed.SetActive(false);
		MsgRoot.SetActive(false);
	}

	public void OnGoSell()
	{
		TGScreenTransition.Instance.StartTransition(delegate()
		{
			// Type 2 opens equipment selection and type 3 inventory selection, hiding the top bar
			// window only when there is no target; any other type just closes the popup.
			if(exceedType == 2)
			{
				if(exceedTarget != null)
				{
					exceedTarget.Hide();
				}
				else if(TGUITopBar.Instance.GetCurWindow() != null)
				{
					TGUITopBar.Instance.GetCurWindow().Hide();
				}
				TGWndOpenHelper.Instance.ShowEquipmentSelect(null, null, null, TGEnums.EquipItemPartTypes.NA);
			}
			else if(exceedType == 3)
			{
				if(exceedTarget != null)
				{
					exceedTarget.Hide();
				}
				else if(TGUITopBar.Instance.GetCurWindow() != null)
				{
					TGUITopBar.Instance.GetCurWindow().Hide();
				}
				TGWndOpenHelper.Instance.ShowInventorySelect(null, TGEnums.ItemTypes.All);
			}
		}, false, false);
		HeroExceed.SetActive(false);
		OtherExceed.SetActive(false);
		MsgRoot.SetActive(false);
	}

	public void OnClose()
	{
		// The close callback runs before Hide, in the same order as OK and Cancel.
		if(_CloseDelegate != null)
			_CloseDelegate();
		
		Hide();
	}

}
