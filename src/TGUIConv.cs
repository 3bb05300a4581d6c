/*
 * Runs the modal conversation box. ShowMsg fills it from an event element with speaker, localized
 * text and choice buttons. ShowInstantMsg fills it directly, with an optional OK/No pair. OnClose,
 * OnButtonSelected and the quest button end a line. Callers chaining lines pass hasNextDialog,
 * poll CanShowNext until the player closes or picks, then call ShowMsg again while the box stays
 * open. The fade-in and portrait slide play only when the box was hidden, and Hide stops the scene
 * effect that both Show methods start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TGUIConv : MonoBehaviour
{
	/// <summary>
	/// Held weakly, so Instance is null before Awake runs and does not keep the component alive.
	/// </summary>
	static WeakReference s_Instance = new WeakReference(null);
	public static TGUIConv Instance {
		get {
			return s_Instance.Target as TGUIConv;
		}
	}

	public GameObject MsgRoot;	
	public TGUICharIllust IllustImg;
	public UILabel LabelMsg;
	public UILabel LabelName;
	public UISprite narratorbg;
	public UISprite narratorbg1;
	public UISprite narratorbg2;
	public UISprite narratorbg3;
	public UISprite narratorbg4;
	public UISprite narratorbg5;
    public GameObject QuestButton;
	
	/// <summary>
	/// SetButtons maps action i to Buttons[i], so no more choices than this array holds are ever
	/// shown.
	/// </summary>
	public GameObject[] Buttons = new GameObject[5];

	public struct ConvDlgCallback
	{
		public string Message;
		public ButtonDelegate Callback;
		public object Argument;

		public ConvDlgCallback(string InMessage, TGUIConv.ButtonDelegate InCallback, object InArgument) {
			Message = InMessage;
			Callback = InCallback;
			Argument = InArgument;
		} 
	}

	/// <summary>
	/// Set by ShowInstantMsg when the OK/No pair is shown, so OnClose ignores taps on the box and
	/// the player has to pick a button.
	/// </summary>
	[HideInInspector][System.NonSerialized] 
	public bool NoCloseButton = false;
    [HideInInspector][System.NonSerialized] 
    public bool IsNPCEvent = false;
    	
	//Typing Effect
	TGLabelTextDirector TextDirector;
	
	TGEventElementEvent CurEventElement;
	/// <summary>
	/// Choice list for SelectDialog events; every other event type gets an empty list here, so no
	/// buttons appear.
	/// </summary>
	List<ConvDlgCallback> CurrentActions = new List<ConvDlgCallback>();	
	bool HasNextDialog = false;
	/// <summary>
	/// False from ShowMsg until the player closes the line or picks a choice; callers read it
	/// through CanShowNext.
	/// </summary>
	bool IsCanShowNext = false;
	
	GameObject CharIllust;

	void Awake()
    {
        s_Instance.Target = this;
        TGLabelTextDirector[] tempTextDirector = GetComponentsInChildren<TGLabelTextDirector>(true);
        if(tempTextDirector.Length > 0)
        {
            TextDirector = tempTextDirector[0];
        }
		
		for(int i=0; i<Buttons.Length; ++i) {
			Buttons[i].SetActive(false);
		}
		
		CharIllust = TGUtil.GetChild(transform, "charIllust1");

        // Clearing first leaves the quest delegate as entry 0 of onClick, which ShowMsg relies on
        // when it writes the event actor into that delegate's first parameter.
        QuestButton.GetComponent<UIButton>().onClick.Clear();
        QuestButton.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnShowQuestUI"));

		MsgRoot.SetActive(false);
		LabelMsg.text = string.Empty;
	}
	
	public bool IsShow()
    {
		return MsgRoot.activeSelf;
	}

    public bool CanShowNext()
    {
        return IsCanShowNext;
    }

	public delegate void ButtonDelegate(object arg);
	public delegate void CancelDelegate();
	public delegate void OkDelegate();
	
	
	public void ShowMsg(TGEventElementEvent eventElement, List<ConvDlgCallback> InActions = null, bool hasNextDialog = false)
    {
		TGSceneEffectManager.Instance.StartBlurEffect(false);
		
		CurEventElement = eventElement;
        QuestButton.SetActive(false);

        if (eventElement.type == TGEventElementEvent.EventType.SelectDialog)
        {
			// May be null, in which case SetButtons hides every button.
			CurrentActions = InActions;
        }
        else
        {
            CurrentActions = new List<ConvDlgCallback>();

            if (CurEventElement != null && CurEventElement.GetBool("ShowQuestProvider"))
            {
                QuestButton.SetActive(true);
                // Becomes the argument OnShowQuestUI receives on click, so the quest window opens
                // for this event's actor.
                QuestButton.GetComponent<UIButton>().onClick[0].parameters[0].value = CurEventElement.eventActor;
            }
        }
		
		HasNextDialog = hasNextDialog;
		IsCanShowNext = false;
		NoCloseButton = false;

        if (!MsgRoot.activeSelf)
        {
			MsgRoot.SetActive(true);
			// Alpha starts at 0 and tweens to 1 over 0.3 s; OnClose ignores taps until it reaches
			// 1.
			MsgRoot.GetComponent<UIPanel>().alpha = 0.0f;
			TweenAlpha.Begin(MsgRoot, 0.3f, 1.0f).ignoreTimeScale = false;
			SetCharAnimation();
		}
		
		SetNarratorInfo();
		
		string cvMsg = Localization.Get(eventElement.GetString("StringIndex"));
		LabelMsg.text = TGUtil.ParseString(cvMsg);
		
        SetButtons();
	}
	
	/// <summary>
	/// Leaves CurEventElement, CurrentActions and HasNextDialog as they were; only NoCloseButton
	/// and the buttons are reset here.
	/// </summary>
	public void ShowInstantMsg(int charTableID, string Msg, string OkStr, string NoStr, OkDelegate InOk = null, CancelDelegate InCancel = null)
    {
		TGSceneEffectManager.Instance.StartBlurEffect(false);
		QuestButton.SetActive(false);

        if (!MsgRoot.activeSelf)
        {
			MsgRoot.SetActive(true);
			MsgRoot.GetComponent<UIPanel>().alpha = 0.0f;
			TweenAlpha.Begin(MsgRoot, 0.3f, 1.0f).ignoreTimeScale = false;
		}

		string narrator = string.Empty;

		TGCharsTable.Character charTableInfo = TGCharsTable.Instance.GetCharacter(charTableID);
		if (charTableInfo != null)
		{
			TGCharprefabsTable.CharPrefab charPrefabInfo = TGCharprefabsTable.Instance.GetCharPrefab(charTableInfo.CharPrefab);
			if (charPrefabInfo != null)
			{
				TGUtil.SetIllustImage(IllustImg, charPrefabInfo, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE);
			}

			// Attribute color plus NGUI markup around the localized name; the default hero's name
			// below is used only if charTableID is not found.
			narrator = TGUtil.GetAttrColor(charTableInfo.Stats.ATTR) + "[c]" + Localization.Get(charTableInfo.NameSID) + "[/c][-]";
		}

        IllustImg.SetStandardAnim();

		if (string.IsNullOrEmpty(narrator))
        {
			int letoCharacterID = TGHeroes.Instance.GetHero(TGMasterInfos.Instance.DefaultcharacterIndex).CharacterInfo.CharacterID;
			TGCharsTable.Character letoCharacter = TGCharsTable.Instance.GetCharacter(letoCharacterID);
			narrator = letoCharacter.NameSID;
		}

		LabelName.text = narrator;

		if (string.IsNullOrEmpty(narrator))
        {
			narratorbg.gameObject.SetActive(false);
		}
        else
        {
			// The name plates follow the printed name width: for a name printed 100 wide,
			// narratorbg is 254 wide, narratorbg4 sits at x 199 and narratorbg5 at x 127.
			narratorbg.width = (int)LabelName.printedSize.x + 154;
			narratorbg1.width = (int)LabelName.printedSize.x + 150;
			narratorbg2.width = (int)LabelName.printedSize.x + 150;
			narratorbg3.transform.localPosition = new Vector3(5, -30, 0);
			narratorbg4.transform.localPosition = new Vector3(narratorbg.width - 55, -30, 0);
			narratorbg5.transform.localPosition = new Vector3(narratorbg.width*0.5f, -28, 0);
		}

		
		LabelMsg.text = Msg;

		// 기본 버튼은 감춘다
		for(int i=0; i<Buttons.Length; ++i) {
			Buttons[i].SetActive(false);
		}

		// 확인 버튼일 경우
		if(InOk != null)
		{
			// The OK button only runs InOk and does not hide the box; the default labels are used
			// only when the given strings are exactly string.Empty.
			Buttons[0].SetActive(true);
			Buttons[0].GetComponentInChildren<UILabel>().text = (OkStr != string.Empty) ? OkStr : "UIOk";
			EventDelegate.Set(Buttons[0].GetComponent<UIButton>().onClick,() => { InOk(); });

			Buttons[1].SetActive(true);
			Buttons[1].GetComponentInChildren<UILabel>().text = (NoStr != string.Empty) ? NoStr : "UINo";
			// Without InCancel, the No button just hides the box.
			// InCancel is optional.
			EventDelegate.Set(Buttons[1].GetComponent<UIButton>().onClick,() => { if (InCancel != null) InCancel(); else Hide(); });

			NoCloseButton = true;
		} else {
			NoCloseButton = false;
		}

	}

	/// <summary>
	/// Picks the speaker in the order CharTable, then NPCTable, then the event actor's NodeIndex
	/// read as an NPC id, with -1 meaning missing at each step. Character names are localized and
	/// colored, while NPC names and the default hero's name are shown as their NameSID without
	/// Localization.Get.
	/// </summary>
	void SetNarratorInfo()
    {
		// Cleared first so a speaker without a prefab does not keep the previous portrait.
		IllustImg.mainTexture = null;
		
		string Narrator = string.Empty;
		
		int TableID = CurEventElement.GetInt("CharTable", -1);
		if(TableID != -1)
        {
			TGCharsTable.Character CharTableInfo = TGCharsTable.Instance.GetCharacter(TableID);
			if(CharTableInfo != null)
            {
				TGCharprefabsTable.CharPrefab charPrefabInfo = TGCharprefabsTable.Instance.GetCharPrefab(CharTableInfo.CharPrefab);
				if(charPrefabInfo != null)
                {
					TGUtil.SetIllustImage(IllustImg, charPrefabInfo, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE);
				}
				
				Narrator = TGUtil.GetAttrColor(CharTableInfo.Stats.ATTR) + "[c]" + Localization.Get(CharTableInfo.NameSID) + "[/c][-]";
			}
		}
        else
        {
			int NPCId = CurEventElement.GetInt("NPCTable", -1);
            if (NPCId == -1 && CurEventElement.eventActor != null)
            {
                NPCId = CurEventElement.eventActor.GetInt("NodeIndex", -1);
            }
			
			if(NPCId != -1)
            {
				TGNpcsTable.NPC NPCTableInfo = TGNpcsTable.Instance.GetNPC(NPCId);
				if(NPCTableInfo != null)
                {
					TGCharprefabsTable.CharPrefab charPrefabInfo = TGCharprefabsTable.Instance.GetCharPrefab(NPCTableInfo.CharPrefab);
					if(charPrefabInfo != null)
                    {
						TGUtil.SetIllustImage(IllustImg, charPrefabInfo, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE);
					}
					
					Narrator = NPCTableInfo.NameSID;
				}
			}
		}

        IllustImg.SetStandardAnim();
		
		// 캐릭터 없으면 기본용병 표시
		if(string.IsNullOrEmpty(Narrator))
        {
			int letoCharacterID = TGHeroes.Instance.GetHero(TGMasterInfos.Instance.DefaultcharacterIndex).CharacterInfo.CharacterID;
			TGCharsTable.Character letoCharacter = TGCharsTable.Instance.GetCharacter(letoCharacterID);
			Narrator = letoCharacter.NameSID;
		}
		
		LabelName.text = Narrator;
		
		// True only when the default hero's NameSID is empty as well.
		if(string.IsNullOrEmpty(Narrator))
        {
			narratorbg.gameObject.SetActive(false);
		}
        else
        {
			narratorbg.width = (int)LabelName.printedSize.x + 154;
			narratorbg1.width = (int)LabelName.printedSize.x + 150;
			narratorbg2.width = (int)LabelName.printedSize.x + 150;
			narratorbg3.transform.localPosition = new Vector3(5, -30, 0);
			narratorbg4.transform.localPosition = new Vector3(narratorbg.width - 55, -30, 0);
			narratorbg5.transform.localPosition = new Vector3(narratorbg.width*0.5f, -28, 0);
		}
	}

	void SetCharAnimation()
    {
		// Starts 53 units left of its rest spot and slides to (-387, 333) in 0.3 s.
		CharIllust.transform.localPosition = new Vector3(-440, 333, 0);		
		TweenPosition.Begin(CharIllust, 0.3f, new Vector3(-387, 333, 0)).ignoreTimeScale = false;
	}
	
	/// <summary>
	/// With three actions, Buttons 0 to 2 show their messages and 3 and 4 are hidden. Each click
	/// delegate is rebuilt with its index as the parameter, so OnButtonSelected knows which action
	/// to run.
	/// </summary>
	public void SetButtons()
    {
        if (CurrentActions != null)
        {
            for (int i = 0; i < Buttons.Length; ++i)
            {
                if (CurrentActions.Count > i)
                {
                    Buttons[i].SetActive(true);
                    Buttons[i].GetComponentInChildren<UILabel>().text = CurrentActions[i].Message;

                    EventDelegate IdButtonDlg = new EventDelegate(this, "OnButtonSelected");
                    IdButtonDlg.parameters[0] = new EventDelegate.Parameter(i);

                    // Clearing drops the previous dialog's delegate, so one click cannot fire two
                    // choices.
                    Buttons[i].GetComponent<UIButton>().onClick.Clear();
                    Buttons[i].GetComponent<UIButton>().onClick.Add(IdButtonDlg);
                }
                else
                {
                    Buttons[i].SetActive(false);
                }
            }
        }
        else
        {
            for (int i = 0; i < Buttons.Length; ++i)
            {
                Buttons[i].SetActive(false);
            }
        }
	}

	public void Hide()
    {
        // Set here too, so a caller waiting on CanShowNext is released when the box is closed from
        // outside OnClose.
        IsCanShowNext = true;

		TGSceneEffectManager.Instance.Stop();
		MsgRoot.SetActive(false);
	}

	public void OnClose()
    {
		// Ignores taps while the fade-in started by ShowMsg or ShowInstantMsg is still running.
		if(MsgRoot.GetComponent<UIPanel>().alpha < 1.0f)
        { return; }
		
		// 타이핑 진행 중이면
		if(TextDirector && TextDirector.IsInProgress) {
			// The first tap completes the typing effect; only a later tap advances the dialog.
			TextDirector.SetTextForce();
			return;
		}

		if(NoCloseButton)
        { return; }

        // With HasNextDialog set, the box stays open and the caller is expected to show the next
        // line.
        IsCanShowNext = true;

		if(!HasNextDialog)
        {
			// StQuest is cleared here, so the leader's voice line plays only on the first close
			// after the flag is set.
			if(TGQuest.StQuest)
			{					
				TGQuest.StQuest = false;
				TGSoundManager.Instance.PlayVoice(TGSoundManager.Instance.GetLeaderHeroID(TGMasterInfos.Instance.CurrentParty), 45);
			}
			
			Hide();
		}   
	}
	
	public void OnButtonSelected(int btnIndex)
    {
		// btnIndex is the parameter SetButtons bound, so it matches the CurrentActions entry shown
		// on that button.
		ConvDlgCallback Dlg = CurrentActions[btnIndex];
		if(Dlg.Callback != null)
        {
			ConvDlgCallback CurrentDlg = CurrentActions[btnIndex];
			// The callback runs before Hide, while the box is still open.
			CurrentDlg.Callback(CurrentActions[btnIndex].Argument);
		}
		
		IsCanShowNext = true;
		
		if(!HasNextDialog)
        {
			Hide();
		}
	}

    object CurrentArg;

    /// <summary>
    /// Keeps the actor for ShowSubQuest, which runs only after the daily quest request answers with
    /// success and the screen transition completes.
    /// </summary>
    void OnShowQuestUI(object arg)
    {
        CurrentArg = arg;
        TGWWW.Instance.RequestHttp(new TGPacketGetDailyQuests(), OnResponseGetDailyQuests);

    }

    void OnResponseGetDailyQuests(bool Success, LitJson.JsonData InJsonData)
    {
        // On failure nothing follows, and the box stays as it was.
        if (Success)
        {
            if (InJsonData.HasValue("dailyquest"))
            {
                // Quest info is refreshed before the transition, so the sub quest window sees the
                // new data.
                TGEventManager.Instance.DecryptDailyQuestInfos((string)InJsonData["dailyquest"]);
            }

            TGScreenTransition.Instance.StartTransition(ShowSubQuest);
        }
    }

    void ShowSubQuest()
    {
        if (CurrentArg == null)
            return;

        TGEventActor eventActor = CurrentArg as TGEventActor;
        // NodeIndex is passed as the quest provider's NPC index, or -1 when it is missing.
        int QuestProviderNPCIndex = eventActor.GetInt("NodeIndex", -1);

        TGWndOpenHelper.Instance.ShowSubQuest
            (
                gameObject,
                true,
                QuestProviderNPCIndex
            );

        // Ends the conversation line the same way a close or a choice does.
        IsCanShowNext = true;

        if(!HasNextDialog)
        {
            Hide();
        }
    }

	// 컨디션이나 기타 인자에 관계없이 버튼 텍스트와 연결된 이벤트만 실행한다
	public void OnButton1() {		
		// Unlike OnButtonSelected, Hide comes before the callback, so a callback that opens a new
		// message does not have it closed right after.
		Hide();		
		if(CurrentActions.Count > 0) {
			ConvDlgCallback Dlg = CurrentActions[0];
			Dlg.Callback(CurrentActions[0].Argument);
		}	
	}

	public void OnButton2() {
		Hide();		
		if(CurrentActions.Count > 1) {
			ConvDlgCallback Dlg = CurrentActions[1];
			Dlg.Callback(CurrentActions[1].Argument);
		}	
	}

	public void OnButton3() {
		Hide();		
		if(CurrentActions.Count > 2) {
			ConvDlgCallback Dlg = CurrentActions[2];
			Dlg.Callback(CurrentActions[2].Argument);
		}	
	}

	public void OnButton4() {
		Hide();		
		if(CurrentActions.Count > 3) {
			ConvDlgCallback Dlg = CurrentActions[3];
			Dlg.Callback(CurrentActions[3].Argument);
		}	
	}

}
