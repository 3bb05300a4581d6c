/*
 * Drives the holy town screen's UI layer. LoadMainUIs finds the fixed buttons and menu groups
 * under this object and wires their click handlers. The LoadNeedUIs coroutine preloads prefabs and
 * instantiates the placement confirm panel with its four direction arrows. The selected building
 * or character, held in TempCurrentBuildingObject and TempCurrentCharactergObject, decides which
 * bottom menu group BottomMenuSystem shows and where its buttons sit, and construct-mode changes
 * slide the side panels and fade per-building widgets. Button handlers forward to
 * TGHolyTownSystem, TGHolyTownManager and TGWndOpenHelper, and server replies come back through
 * the OnRecv callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static TGEnums;
using System;

/// <summary>
/// Attached to the UI root. Awake registers it as the shared Instance, and LoadMainUIs and
/// LoadNeedUIs must have run before the menu, confirm panel or arrow code touches the fields they
/// fill.
/// </summary>
public class TGHolyTownUI : MonoBehaviour
{
    #region MAINMENU
    /// <summary>
    /// Public for other scripts but kept out of serialization and the Inspector, so it stays null
    /// until LoadMainUIs fills it.
    /// </summary>
    [System.NonSerializedAttribute, HideInInspector]
    public UIButton            BtnConstruction         =   null;

    /// <summary>
    /// Placement confirm panel that LoadNeedUIs instantiates and parents here; it starts hidden and
    /// UpdateConsConfirmUI shows it.
    /// </summary>
    [System.NonSerializedAttribute, HideInInspector]
    public GameObject          ConsConfirmUI           =   null;


    /// <summary>
    /// OK button of the confirm panel; UpdateConsConfirmUI enables it only when the building can be
    /// placed.
    /// </summary>
    UIButton                   OKButton                =   null;
    /// <summary>
    /// LoadNeedUIs sets this to the cancel button and then to the rotate button, so after loading
    /// it holds the rotate button; both click handlers stay registered.
    /// </summary>
    UIButton                   CancelButton            =   null;

    UIButton                   BtnFriend               =   null;
    UIButton                   BtnChatting             =   null;

    /// <summary>
    /// Parent of the four arrows on the confirm panel, found in LoadNeedUIs.
    /// </summary>
    GameObject                 ArrowRoot               =   null;

    /// <summary>
    /// Side panels that FadeOut slides away and FadeIn brings back.
    /// </summary>
    GameObject                 LeftUIs                 =   null;
    GameObject                 RightUIs                =   null;
    #endregion







    /// <summary>
    /// Currently selected building. BottomMenuSystem reads it to pick the menu, the building
    /// handlers act on it, and OnDestroy clears it.
    /// </summary>
    [System.NonSerializedAttribute, HideInInspector]
    public TGHolyTownBuilding   TempCurrentBuildingObject =   null;
    /// <summary>
    /// Currently selected hero figure. When no building is selected, BottomMenuSystem shows the
    /// biography menu for it.
    /// </summary>
    [System.NonSerializedAttribute, HideInInspector]
    public TGHTCharacter        TempCurrentCharactergObject =   null;



    /// <summary>
    /// The parent of this label is the name plate that BottomMenuSystem shows, hides and springs
    /// into place.
    /// </summary>
    public UILabel              BottomMenuNameLabel     =   null;
    /// <summary>
    /// Menu for buildings under construction or upgrade, with the break up, info and instant finish
    /// buttons.
    /// </summary>
    public GameObject           BottomMenuGrpType1      =   null;
    /// <summary>
    /// Menu for finished buildings, with the open, info, move and upgrade buttons.
    /// </summary>
    public GameObject           BottomMenuGrpType2      =   null;
    /// <summary>
    /// Menu for a selected character, with the biography button.
    /// </summary>
    public GameObject           BottomMenuGrpType3      =   null;

    public GameObject           BuildCompleteEffect     =   null;


	#region ArrowObj
    /// <summary>
    /// Four placement arrows filled in LoadNeedUIs from Arrow1 to Arrow4. UpdateConsConfirmUI gives
    /// each a position beside one world side of the building and uses the camera angle to choose
    /// which arrow goes to which side.
    /// </summary>
    private	GameObject[]		ArrowObj				=	new GameObject[4];
    #endregion

    /// <summary>
    /// Build-complete window helper. Its LoadWnd runs at the end of LoadNeedUIs, after its prefab
    /// has been preloaded.
    /// </summary>
    public cWndBuildComplete WndBuildComplete = new cWndBuildComplete();
	
    /// <summary>
    /// A weak reference, so this static does not by itself keep the component alive.
    /// </summary>
    private static WeakReference s_Instance = new WeakReference( null );
    /// <summary>
    /// Returns whatever the last Awake stored. It is null before any Awake has run or once the
    /// target has been collected.
    /// </summary>
    public static TGHolyTownUI Instance { get { return (TGHolyTownUI)s_Instance.Target; } }

    void Awake()
    {
        // Each Awake overwrites the target, so with several copies the newest one wins.
        s_Instance.Target = this;
    }

    // 메인 UI 등록
	public void LoadMainUIs()
	{
        // Construction Button
        BtnConstruction = TGUtil.GetChild(transform, "btn_Construction").GetComponent<UIButton>();
        // EventDelegate binds by method name, so the handler names given here must match methods
        // of this class.
        BtnConstruction.onClick.Add(new EventDelegate(this, "OnClickConstruction"));
        // The construction button is hidden while visiting a friend's town.
        BtnConstruction.gameObject.SetActive(!TGHolyTownManager.Instance.IsFriendTown());//친구 왔을 때 비활성화 시키고

        // UI Frame
        LeftUIs                = TGUtil.GetChild(transform, "LeftUIs");
        RightUIs               = TGUtil.GetChild(transform, "RightUIs");
        GameObject btnRotation = TGUtil.GetChild(transform, "btn_Rotate1");
        btnRotation.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnRotateCam1"));

        // 아이템 메뉴 버튼들
        BottomMenuNameLabel = TGUtil.GetChild(transform, "NameLabel").GetComponentInChildren<UILabel>();
        // The three menu groups are looked up once here, and BottomMenuSystem switches between
        // them.
        BottomMenuGrpType1 = TGUtil.GetChild(transform, "Type1").gameObject;
        BottomMenuGrpType2 = TGUtil.GetChild(transform, "Type2").gameObject;
		BottomMenuGrpType3 = TGUtil.GetChild(transform, "Type3").gameObject;

        //Construct
		TGUtil.GetChild(BottomMenuGrpType1.transform, "BottomMenu_breakup").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnBreakUp"));
		// Info is wired in group 1 and in group 2 to the same OnBuildInfo handler.
		TGUtil.GetChild(BottomMenuGrpType1.transform, "BottomMenu_info").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnBuildInfo"));
		TGUtil.GetChild(BottomMenuGrpType1.transform, "BottomMenu_immediFinish").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnImmediFinish"));

        //Normal
        TGUtil.GetChild(BottomMenuGrpType2.transform, "BottomMenu_Open").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnBuildOpen"));
        TGUtil.GetChild(BottomMenuGrpType2.transform, "BottomMenu_Info").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnBuildInfo"));
        TGUtil.GetChild(BottomMenuGrpType2.transform, "BottomMenu_Move").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnMoveConstruction"));
        TGUtil.GetChild(BottomMenuGrpType2.transform, "BottomMenu_Upgrade").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnBuildUpgrade"));

        //Character

        TGUtil.GetChild(BottomMenuGrpType3.transform, "BottomMenu_Biography").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnBiography"));


        //Friend
        BtnFriend = TGUtil.GetChild(transform, "btn_social").GetComponent<UIButton>();
        BtnFriend.onClick.Add(new EventDelegate(this, "OnFriend"));
		
        //Chatting
		BtnChatting = TGUtil.GetChild(transform, "ChattingButton").GetComponent<UIButton>();
		BtnChatting.onClick.Add(new EventDelegate(this, "OnChatting"));
        // Sets the chat badge from the current notice state as soon as the button is found.
        ChatCntSet(TGUIWndChat.noticeCnt);

    }

    /// <summary>
    /// Drops the selection references and restarts the top bar fade-in, so the bar is not left
    /// faded out if this UI is destroyed during construct mode.
    /// </summary>
    void OnDestroy()
    {
        TempCurrentBuildingObject = null;
        TempCurrentCharactergObject = null;

        // The top bar may already be gone during teardown, which is why it is checked first.
        if(TGUITopBar.Instance) TGUITopBar.Instance.StartCoroutine(TGUITopBar.Instance.FadeIn());
    }

    // 리소스가 요구하는 UI등록
    public IEnumerator  LoadNeedUIs()
    {
        //--------------------------------------------------------
        // Load Construction UI
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/HolyTown/UIWiz_HTConsConfirm", "prf", TGLoader.AssetType.VOLITILE));

		// Instantiated only after the load above has finished; the button and arrow lookups below
		// need this copy to exist.
		GameObject TempUI = Instantiate(TGLoader.Load("UI/HolyTown/UIWiz_HTConsConfirm", "prf")) as GameObject;
		ConsConfirmUI               =   TempUI;
		// Setting parent keeps the world scale, so the local scale is reset to one to match the UI
		// root.
		ConsConfirmUI.transform.parent   =   transform;
        ConsConfirmUI.transform.localScale = Vector3.one;
		ConsConfirmUI.SetActive( false );

        OKButton = TGUtil.GetChild(ConsConfirmUI.transform, "btn_OK").GetComponent<UIButton>();
        OKButton.onClick.Add(new EventDelegate(this, "OnConfirmOK"));

        CancelButton = TGUtil.GetChild(ConsConfirmUI.transform, "btn_Cancel").GetComponent<UIButton>();
        CancelButton.onClick.Add(new EventDelegate(this, "OnConfirmCancel"));

        // From here on CancelButton refers to the rotate button.
        CancelButton = TGUtil.GetChild(ConsConfirmUI.transform, "btn_Rotate").GetComponent<UIButton>();
        CancelButton.onClick.Add(new EventDelegate(this, "OnRotate"));

        ArrowRoot = TGUtil.GetChild(ConsConfirmUI.transform, "ArrowRoot");

        // Fills the four arrow slots by child name: Arrow1 goes in slot 0, and so on up to Arrow4
        // in slot 3.
        for( int i = 0; i < ArrowObj.Length; i++ )
        {
        	ArrowObj[i] = TGUtil.GetChild(ArrowRoot.transform, string.Format("Arrow{0}", i + 1) );
        }

		// -----------------------------------------
        // Load Effect
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Effect/Hits/Default_Effect", "prf", TGLoader.AssetType.VOLITILE));

        // -----------------------------------------
        // Progress UI
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/HolyTown/UIWiz_HTProgress", "prf", TGLoader.AssetType.VOLITILE));

        // -----------------------------------------
        // 생산 자원 UI
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/HolyTown/UIWiz_HTResource", "prf", TGLoader.AssetType.VOLITILE));

        // -----------------------------------------
        // 건설 완료 및 업그레이드 완료 UI
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/HolyTown/UIWnd_HTComplete", "prf", TGLoader.AssetType.VOLITILE));

        // -----------------------------------------
        // 하트 UI
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/HolyTown/UIWiz_HTHeart", "prf", TGLoader.AssetType.VOLITILE));

        // Runs only after every preload above has completed, including the completion window
        // prefab.
        WndBuildComplete.LoadWnd();

    }

    // 진행 상황 UI를 생성한다
    public GameObject CreateProgressUI()
    {
		// Loads a prefab that LoadNeedUIs preloaded, so that coroutine must have finished first.
		// Each call makes a new copy, which the caller owns.
		GameObject TempObj			=   Instantiate(TGLoader.Load("UI/HolyTown/UIWiz_HTProgress", "prf")) as GameObject;
		TempObj.transform.parent	=   transform;
        TempObj.transform.localScale = Vector3.one;

		return	TempObj;
    }

    // 생산 자원 UI를 생성한다
    public GameObject CreateProductionResourceUI()
    {
        GameObject TempObj			=   Instantiate(TGLoader.Load("UI/HolyTown/UIWiz_HTResource", "prf")) as GameObject;
        TempObj.transform.parent	=   transform;
        TempObj.transform.localScale = Vector3.one;

        return	TempObj;
    }

    public GameObject CreateHeartUI()
    {
        // Unlike the other two factories, this leaves the copy unparented and unscaled, so the
        // caller has to place it.
        GameObject TempObj          = Instantiate(TGLoader.Load("UI/HolyTown/UIWiz_HTHeart", "prf")) as GameObject;
        
        return TempObj;
    }

    /// <summary>
    /// Runs when the construct mode changes. Normal mode brings the panels and widgets back, any
    /// other mode hides them, and then the bottom menu is rebuilt.
    /// </summary>
    public void OnConsModeChanged()
    {
		// Unity's overloaded equality is true here once the object has been destroyed, so late
		// calls return quietly.
		if( gameObject == null )
		{
			return;
		}

		// Coroutines cannot start on an inactive object, so nothing runs while the UI is hidden.
		if( !gameObject.activeInHierarchy )
		{
			return;
		}

        if(TGHolyTownSystem.Instance == null)
        {
            return;
        }

        if( TGHolyTownSystem.Instance.IsConstructMode == TGHolyTownSystem.ConstructMODE.Normal )
		{
			// The coroutine is started by name so that a run with the same name can be stopped
			// first; a repeated change to Normal restarts FadeIn instead of running two copies.
			StopCoroutine("FadeIn");
			StartCoroutine("FadeIn");
            if(TGUITopBar.Instance) TGUITopBar.Instance.FadeInProcedure();
		}
		else
		{
            StopCoroutine("FadeOut");
			StartCoroutine("FadeOut");
            if(TGUITopBar.Instance) TGUITopBar.Instance.FadeOutProcedure();
        }

		// The menu update runs in every mode. Outside Normal mode it takes the branch that springs
		// every group away.
		BottomMenuSystem();
    }

    /// <summary>
    /// Over 0.3 s, slides the left panel 200 units left and the right panel 200 units right, and
    /// fades each building's resource and progress widgets to transparent.
    /// </summary>
    IEnumerator FadeOut()
    {
		// With ignoreTimeScale false the tweens follow Time.timeScale, so pausing the game also
		// pauses the slide.
		TweenPosition.Begin(LeftUIs, 0.3f, new Vector3(-200f, 0f, 0f)).ignoreTimeScale	=	false;
    	TweenPosition.Begin(RightUIs, 0.3f, new Vector3(200f, 0f, 0f)).ignoreTimeScale		=	false;

        // Expects every entry in BuildingDatas to carry a TGHolyTownBuilding component.
        foreach( KeyValuePair<long, GameObject> buildingObject in TGHolyTownSystem.Instance.BuildingDatas )
        {
            TGHolyTownBuilding building = buildingObject.Value.GetComponent<TGHolyTownBuilding>();

            if( building.PResourceUI != null )
            {
                TweenAlpha.Begin(building.PResourceUI, 0.3f, 0f).ignoreTimeScale = false;
            }

            if( building.ProgressUI != null )
            {
                TweenAlpha.Begin(building.ProgressUI, 0.3f, 0f).ignoreTimeScale = false;
            }
        }
        
        // Keeps the coroutine running for the 0.3 s that the tweens last.
        yield return TGUtil.GetWaitForSeconds(0.3f);
    }

	/// <summary>
	/// The mirror of FadeOut: over 0.3 s the panels return to x 0 and the widgets to full alpha.
	/// </summary>
	IEnumerator FadeIn()
	{
		TweenPosition.Begin(LeftUIs, 0.3f, new Vector3(0f, 0f, 0f)).ignoreTimeScale		=	false;
		TweenPosition.Begin(RightUIs, 0.3f, new Vector3(0f, 0f, 0f)).ignoreTimeScale	=	false;

        foreach( KeyValuePair<long, GameObject> buildingObject in TGHolyTownSystem.Instance.BuildingDatas )
        {
            TGHolyTownBuilding building = buildingObject.Value.GetComponent<TGHolyTownBuilding>();

            if( building.PResourceUI != null )
            {
                TweenAlpha.Begin(building.PResourceUI, 0.3f, 1f).ignoreTimeScale = false;
            }

            if( building.ProgressUI != null )
            {
                TweenAlpha.Begin(building.ProgressUI, 0.3f, 1f).ignoreTimeScale = false;
            }
        }

        yield return TGUtil.GetWaitForSeconds(0.3f);
    }

    // BuildingObject가 Null이 아닌지, ConstMode가 Normal인지 체크해서 UI아이템 메뉴시스템을 구동한다.
    public void BottomMenuSystem()
	{
		// Horizontal shift for the visible button row; each hidden button moves the row by 80
		// units.
		Vector3	VecTempOffset		=	Vector3.zero;

		// A building selection wins over a character selection. Both need Normal mode, and
		// anything else springs the menus away.
		if(	TGHolyTownSystem.Instance.IsConstructMode == TGHolyTownSystem.ConstructMODE.Normal &&
            TempCurrentBuildingObject != null && TempCurrentBuildingObject.HolyTownBuildingData != null )
		{
            TGHolyTownManager.HolyTownBuildingData TempData          =   TempCurrentBuildingObject.HolyTownBuildingData;

            // Buildings that are being built or upgraded get group 1; finished ones get group 2.
            if(TempData.NowConstructing || TempData.NowUpgrading)
			{
				BottomMenuNameLabel.transform.parent.gameObject.SetActive( true );

				// The suffix reads " Lv.MAX" at or above the table maximum; otherwise it is " Lv."
				// followed by the level, for example " Lv.3".
				string		Tempstr	=	" Lv.";

				if( TempData.Level >= TempData.Table.BuildingMaxLv )
				{
					Tempstr	+=	"MAX";
				}
				else
				{
					Tempstr	+=	TempData.Level;
				}
				// The suffix is dropped while constructing, so the level shows during an upgrade
				// but not during construction.
				BottomMenuNameLabel.text			=	Localization.Get(TempData.Table.NameSID) + (!TempData.NowConstructing ? Tempstr : string.Empty);
				
				BottomMenuGrpType1.gameObject.SetActive( true );
				BottomMenuGrpType2.gameObject.SetActive( false );
				BottomMenuGrpType3.gameObject.SetActive( false );

                // Time elapsed since the action started, compared below with BuildTime seconds
                // times Level+1. With BuildTime 60 and Level 2 the total is 180 s, so at 200 s
                // elapsed the instant finish button is hidden.
                System.TimeSpan TempTimeSpan    =   TGUtil.CurTime() - TempData.ActionTime;
                System.TimeSpan TempTimeSpan2   =   System.TimeSpan.FromSeconds(TempData.Table.BuildInfo.BuildTime*(TempData.Level+1));

                // 즉시 건설 못하게 제한걸기
                if(TGHolyTownManager.Instance.IsFriendTown())
				{//친구 왔을 때 없애 줘야 한다.
					// Found by name from the UI root. In a friend's town the break up button is
					// hidden and the row shifts left by 80.
					TGUtil.GetChild(transform, "BottomMenu_breakup").SetActive(false);
					VecTempOffset	=	new Vector3(-80.0f + VecTempOffset.x, 0.0f, 0.0f);
				}
				else
					TGUtil.GetChild(transform, "BottomMenu_breakup").SetActive(true);

                // Instant finish is hidden once the full build time has passed, or while visiting.
                // Its +80 is added to the existing shift, so a visitor with both buttons hidden
                // ends at 0.
                if(TempTimeSpan2  < TempTimeSpan || TGHolyTownManager.Instance.IsFriendTown())
				{//친구 왔을 때 없애 줘야 한다.
					TGUtil.GetChild(transform, "BottomMenu_immediFinish").SetActive(false);
					VecTempOffset	=	new Vector3(80.0f + VecTempOffset.x, 0.0f, 0.0f);
				}
				else
					TGUtil.GetChild(transform, "BottomMenu_immediFinish").SetActive(true);


				// The group starts 200 units below its target and springs up with strength 16. The
				// name plate starts at y -134 and springs to y 66.
				BottomMenuGrpType1.transform.localPosition													=	VecTempOffset + Vector3.down * 200;
				BottomMenuNameLabel.transform.parent.localPosition											=	Vector3.down * 134;

				SpringPosition.Begin( BottomMenuNameLabel.transform.parent.gameObject, Vector3.up * 66, 16);
				SpringPosition.Begin( BottomMenuGrpType1, VecTempOffset, 16);
			}
			else
			{//기존 건물 입장시

				BottomMenuNameLabel.transform.parent.gameObject.SetActive( true );

				string		Tempstr	=	" Lv.";

                if (TempData.Level >= TempData.Table.BuildingMaxLv)
				{
					Tempstr	+=	"MAX";
				}
				else
				{
                    Tempstr += TempData.Level;
				}
                BottomMenuNameLabel.text            =   Localization.Get(TempData.Table.NameSID) + (!TempData.NowConstructing ? Tempstr : string.Empty);
				
				BottomMenuGrpType1.gameObject.SetActive( false );
				BottomMenuGrpType2.gameObject.SetActive( true );
				BottomMenuGrpType3.gameObject.SetActive( false );

                //open설정
                if (!IsUseOpenBtn(TempData) || TGHolyTownManager.Instance.IsFriendTown())
				{//친구 왔을 때 없애 줘야 한다.
					// Open is hidden when IsUseOpenBtn returns false or while visiting. As the
					// first check, this assigns -80 instead of adding to the shift.
					TGUtil.GetChild(transform, "BottomMenu_Open").SetActive(false);
					VecTempOffset	=	new Vector3(-80.0f, 0.0f, 0.0f);
				}
				else
					TGUtil.GetChild(transform, "BottomMenu_Open").SetActive(true);

				//Move
				if( TGHolyTownManager.Instance.IsFriendTown() )
				{//친구 왔을 때 없애 줘야 한다.
					TGUtil.GetChild(transform, "BottomMenu_Move").SetActive(false);
					VecTempOffset	=	new Vector3(80.0f + VecTempOffset.x, 0.0f, 0.0f);
				}
				else
					TGUtil.GetChild(transform, "BottomMenu_Move").SetActive(true);

				//Upgrade
                if (TempData.Table.BuildingMaxLv <= TempData.Level || TGHolyTownManager.Instance.IsFriendTown())
				{//친구 왔을 때 없애 줘야 한다.
					TGUtil.GetChild(transform, "BottomMenu_Upgrade").SetActive(false);
					// Shift examples: a visitor hides all three buttons, giving -80 + 80 + 80 =
					// 80; a host at max level with Open available gets 0 + 80 = 80.
					VecTempOffset	=	new Vector3(80.0f + VecTempOffset.x, 0.0f, 0.0f);
				}
				else
					TGUtil.GetChild(transform, "BottomMenu_Upgrade").SetActive(true);


				// The same spring-in as group 1, using the shift computed for group 2.
				BottomMenuGrpType2.transform.localPosition													=	VecTempOffset + Vector3.down * 200;
				BottomMenuNameLabel.transform.parent.localPosition											=	Vector3.down * 134;

				SpringPosition.Begin( BottomMenuNameLabel.transform.parent.gameObject, Vector3.up * 66, 16);
				SpringPosition.Begin( BottomMenuGrpType2, VecTempOffset, 16);
			}
		}
        else if(TGHolyTownSystem.Instance.IsConstructMode == TGHolyTownSystem.ConstructMODE.Normal && TempCurrentCharactergObject != null)
		{
            // True when the hero has a biography quest; the biography icon then shows at full
            // alpha, and at 0.6 otherwise.
            bool yes = false;
			
			if( TempCurrentCharactergObject != null )
			{
                // Looks up the hero slot by the figure's HeroID, then gets its biography quest
                // through the event manager.
                var TempHeroSlot    =   TGHeroes.Instance.GetHero( TempCurrentCharactergObject.HeroID );
				TGQuest             tempQuest    =   TGEventManager.Instance.GetBiography(TempHeroSlot.CharacterInfo.Table.Biography);

                if(tempQuest != null)
				{
					yes = true;
				}	
			}
            // 라벨 뿌려주는 곳.
			BottomMenuGrpType3.GetComponentInChildren<UISprite>().alpha = (!yes) ? 0.6f : 1f;
			
			BottomMenuGrpType1.gameObject.SetActive( false );
			BottomMenuGrpType2.gameObject.SetActive( false );
			BottomMenuGrpType3.gameObject.SetActive( true );
		
			// The name plate is hidden when a character is selected.
			BottomMenuNameLabel.transform.parent.gameObject.SetActive( false );

			// Starts 200 units below and springs to the group's origin, with no shift because this
			// group has a single button.
			BottomMenuGrpType3.transform.localPosition													=	Vector3.down * 200;
			SpringPosition.Begin( BottomMenuGrpType3, Vector3.zero, 16);
		}
		else
		{
			// Reached when nothing is selected or the mode is not Normal: every group and the name
			// plate spring to 200 units below their origin, but they stay active.
			SpringPosition.Begin(BottomMenuGrpType1, Vector3.down * 200, 16);
			SpringPosition.Begin(BottomMenuGrpType2, Vector3.down * 200, 16);
			SpringPosition.Begin(BottomMenuGrpType3, Vector3.down * 200, 16);
			SpringPosition.Begin(BottomMenuNameLabel.transform.parent.gameObject, Vector3.down * 200, 16);
		}
	}
	
    /// <summary>
    /// Cancels any pending placement and clears the selection before opening the construction
    /// window.
    /// </summary>
    public void OnClickConstruction()
    {
        OnConfirmCancel();

       	TGHolyTownSystem.Instance.EmptyClick();

        TGWndOpenHelper.Instance.ShowHTConstruction();
    }

    /// <summary>
    /// Rotates the town camera left, then pulls the camera back inside its drag bounds.
    /// </summary>
    void OnRotateCam1()
    {
        TGHolyTownSystem.Instance.RotateLeft();
        TGDraggableCamera.Instance.ConstrainToBounds();
    }

	/// <summary>
	/// Removing a Forge, Training or Reverence building is refused while any related action has a
	/// positive first value. Otherwise a confirm dialog, worded by the building's state, sends the
	/// remove request.
	/// </summary>
	public void OnBreakUp()
	{
		// Needs a selected building. The data is captured here, so the confirm callback removes
		// this building even if the selection changes in the meantime.
		TGHolyTownManager.HolyTownBuildingData TempData	=	TempCurrentBuildingObject.HolyTownBuildingData;

        if (TempData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Forge)
        {
            for (int i = 0; i < TempData.RelActions.Count; ++i)
            {
                // A positive Values[0] on any related action blocks removal; the loop returns
                // after showing the first error dialog.
                if (TempData.RelActions[i].Values[0] > 0)
                {
                    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgForgeError", TGUIMsg.MsgType.OK, null);
                    return;
                }
            }
        }

        if (TempData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Training)
        {
            for (int i = 0; i < TempData.RelActions.Count; ++i)
            {
                if (TempData.RelActions[i].Values[0] > 0)
                {
                    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgTrainingError", TGUIMsg.MsgType.OK, null);
                    return;
                }
            }
        }

        if (TempData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Reverence)
        {
            for (int i = 0; i < TempData.RelActions.Count; ++i)
            {
                if (TempData.RelActions[i].Values[0] > 0)
                {
                    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgTempleError", TGUIMsg.MsgType.OK, null);
                    return;
                }
            }
        }

        string TempStr  =   string.Empty;

        // Construction is checked before upgrade, so the message key follows the first state that
        // is true.
        if( TempData.NowConstructing )
        {
            TempStr =  "UIHolyBreakupConfirmConstruct";
        }
        else if( TempData.NowUpgrading )
        {
            TempStr =  "UIHolyBreakupConfirmUpgrade";
        }
        else
        {
            TempStr = "UIHolyBreakupConfirm";
        }
        // Localization.Format inserts the building's localized name into the chosen message.
        // Pressing OK sends the remove request, and the reply goes to OnRecvRemoveBuilding.
        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Format(TempStr, Localization.Get(TempData.Table.NameSID)), TGUIMsg.MsgType.OK_CANCEL, () =>
		{
			TGHolyTownManager.Instance.ReqPacketRemoveBuilding(TempData.BuildingID, OnRecvRemoveBuilding);
		});
	}
	
	/// <summary>
	/// Opens the stone-use window for the selected building; does nothing when there is no
	/// selection or no data.
	/// </summary>
	public void OnImmediFinish()
	{
		if( TempCurrentBuildingObject != null && TempCurrentBuildingObject.HolyTownBuildingData != null )
		{
			TGWndOpenHelper.Instance.ShowUseStone(TempCurrentBuildingObject.HolyTownBuildingData);
		}
	}
	
    /// <summary>
    /// Decides whether the Open button is shown. The rules are tried in order and the first match
    /// returns. Some checks read the parameter and others read the current selection;
    /// BottomMenuSystem passes the selection's data, so both refer to the same building.
    /// </summary>
    private bool IsUseOpenBtn(TGHolyTownManager.HolyTownBuildingData BuildingData)
    {
        #region None
        // Holy tower: Open shows only once its remaining time has run out.
        if (TempCurrentBuildingObject.HolyTownBuildingData.Table.Index == TGHolytownconstTable.Instance.MainConsts.HolyTowerIndex)
        {
            var dueDate = TGHolyTownManager.Instance.GetRemainHolyTowerTime();
            return dueDate.Ticks <= 0;
        }
        #endregion

        #region Production
        // Gacha buildings and table index 203 show Open only after a cooldown of one hour divided
        // by ProductionPerHour plus LevelBonus for each level above 1. With 2 per hour, a bonus of
        // 1 and level 3, that is 1/4 h, which is 15 minutes after ActionTime. The divisor must be
        // positive, because a zero divisor gives infinity and TimeSpan.FromHours throws.
        if (BuildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Gacha || BuildingData.Table.Index == 203)
        {
            var hour = System.TimeSpan.FromHours(1f / (BuildingData.Table.Production.ProductionPerHour + (BuildingData.Table.Production.LevelBonus * (BuildingData.Level - 1))));
            var cur = TGUtil.CurTime();
            var during = cur - BuildingData.ActionTime;

            var due = hour - during;
            return due.Ticks <= 0;
        }
        #endregion

        #region Resource
        // Production buildings whose ProductionLoot is not -1 always show Open; OnBuildOpen checks
        // their timer when the button is pressed.
        if ((TempCurrentBuildingObject.HolyTownBuildingData.Table.BuildingType == TGEnums.HolyTownBuildingType.Production) && (TempCurrentBuildingObject.HolyTownBuildingData.Table.Production.ProductionLoot != -1))
        {
            return true;
        }
        #endregion

        #region Function
        // Function buildings of these kinds always show Open. Gacha buildings have already
        // returned above.
        if (TempCurrentBuildingObject.HolyTownBuildingData.Table.BuildingType == TGEnums.HolyTownBuildingType.Function)
        {
            if (TempCurrentBuildingObject.HolyTownBuildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Gacha ||
                TempCurrentBuildingObject.HolyTownBuildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Training ||
                TempCurrentBuildingObject.HolyTownBuildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Forge ||
                TempCurrentBuildingObject.HolyTownBuildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Reverence)
            {
                return true;
            }
        }
        #endregion

        #region Altar
        // Attribute buildings show Open whatever their building type.
        if(TempCurrentBuildingObject.HolyTownBuildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Attribute)
        {
            return true;
        }
        #endregion

        // Any building that matches none of the rules above hides Open.
        return false;
    }


    /// <summary>
    /// Runs the Open action of the selected building. Production buildings gather and return, Gacha
    /// buildings check their cooldown and then fall through, and the switch opens the window for
    /// each function.
    /// </summary>
    public void OnBuildOpen()
    {
        #region Resource
        // Every production building returns inside this branch, so the switch below never sees
        // one.
        if((TempCurrentBuildingObject.HolyTownBuildingData.Table.BuildingType == TGEnums.HolyTownBuildingType.Production) )
        {
            if (TempCurrentBuildingObject.HolyTownBuildingData.Table.Production.ProductionLoot != -1)
            {
                var data = TempCurrentBuildingObject.HolyTownBuildingData;
                // This interval uses ProductionPerHour alone, with no level bonus: 4 per hour
                // gives 15 minutes. Until the interval has passed, a message shows the remaining
                // time.
                var hour = System.TimeSpan.FromHours(1f / data.Table.Production.ProductionPerHour);
                var cur = TGUtil.CurTime();
                var during = cur - data.ActionTime;

                var due = hour - during;
                if (due.Ticks > 0)
                {
                    TGWndOpenHelper.Instance.ShowConfirmWnd("UIHolyInfo", string.Format(Localization.Get("UIMsgCantUseDueToTimeLimit"), TGGlobal.GetRemainTime(hour - during)), TGUIMsg.MsgType.OK, null);
                    return;
                }

                // Requests the building's output; the items come back through
                // OnRecvGatherResource.
                TGHolyTownManager.Instance.ReqGatherResource(TempCurrentBuildingObject.HolyTownBuildingData.BuildingID, OnRecvGatherResource);
            }
            else
                TGHolyTownManager.Instance.ReqGatherResource(TempCurrentBuildingObject.HolyTownBuildingData.BuildingID, OnRecvGatherResource);
            return;
        }
        #endregion

        #region Gatcha
        else if( (TempCurrentBuildingObject.HolyTownBuildingData.Table.BuildingType == TGEnums.HolyTownBuildingType.Function) && 
                (TempCurrentBuildingObject.HolyTownBuildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Gacha) )
        {
            var data = TempCurrentBuildingObject.HolyTownBuildingData;
            // The same level-scaled cooldown as in IsUseOpenBtn. Once it passes, control falls
            // through to the Gacha case of the switch.
            var hour = System.TimeSpan.FromHours(1f / (data.Table.Production.ProductionPerHour + (data.Table.Production.LevelBonus * (data.Level - 1))));
            var cur = TGUtil.CurTime();
            var during = cur - data.ActionTime;

            var due = hour - during;
            if (due.Ticks > 0)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd("UIHolyInfo", string.Format(Localization.Get("UIMsgCantUseDueToTimeLimit"), TGGlobal.GetRemainTime(hour - during)), TGUIMsg.MsgType.OK, null);
                return;
            }
        }
        #endregion

        #region Function
        // The case is chosen by FunctionSelect alone.
        switch (TempCurrentBuildingObject.HolyTownBuildingData.Table.FunctionSelect)
        {
            case TGEnums.HolyTownFunctionSelect.None:
                // None opens a window only for the holy tower index; other None buildings do
                // nothing.
                if (TempCurrentBuildingObject.HolyTownBuildingData.Table.Index == TGHolytownconstTable.Instance.MainConsts.HolyTowerIndex)
                {
                    TGWndOpenHelper.Instance.ShowHTHolyTower( TempCurrentBuildingObject.HolyTownBuildingData );
                }
                break;

            case TGEnums.HolyTownFunctionSelect.Gacha:
                // The confirm callback reads the selection when OK is pressed, not when the dialog
                // opened.
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIUseMecenaryCamp", TGUIMsg.MsgType.OK_CANCEL, () =>
                        {
                            TGHolyTownManager.Instance.ReqMercenaryCampGacha(TempCurrentBuildingObject.HolyTownBuildingData.BuildingID, OnRecvMercenaryCampGacha);
                        });
                break;

            case TGEnums.HolyTownFunctionSelect.Attribute:
                TGWndOpenHelper.Instance.ShowHTAltar( TempCurrentBuildingObject.HolyTownBuildingData );
                break;

            case TGEnums.HolyTownFunctionSelect.Training:
                TGWndOpenHelper.Instance.ShowHTTraining(TempCurrentBuildingObject.HolyTownBuildingData);
                break;

            case TGEnums.HolyTownFunctionSelect.Forge:
                TGWndOpenHelper.Instance.ShowHTForge(TempCurrentBuildingObject.HolyTownBuildingData);
                break;

            // Raid has no action here.
            case TGEnums.HolyTownFunctionSelect.Raid:
                break;

            case TGEnums.HolyTownFunctionSelect.Reverence:
                TGWndOpenHelper.Instance.ShowHTTemple( TempCurrentBuildingObject.HolyTownBuildingData );
                break;

            default:
                break;
        }
        #endregion
    }

    public void OnBuildInfo()
    {
		if( TempCurrentBuildingObject != null && TempCurrentBuildingObject.HolyTownBuildingData != null )
		{
            TGWndOpenHelper.Instance.ShowHTBuildingInfo(TempCurrentBuildingObject.HolyTownBuildingData);
		}
    }

    /// <summary>
    /// Hands the selected building to the system to start moving it; does nothing when there is no
    /// selection.
    /// </summary>
    public void OnMoveConstruction()
    {
        if (TempCurrentBuildingObject == null)
            return;
        TGHolyTownSystem.Instance.MoveConstruction(TempCurrentBuildingObject);
    }

    /// <summary>
    /// Hands the selected building to the system for an upgrade; does nothing when there is no
    /// selection.
    /// </summary>
    public void OnBuildUpgrade()
    {
        if (TempCurrentBuildingObject == null)
            return;
        TGHolyTownSystem.Instance.BuildUpgrade(TempCurrentBuildingObject);
    }

    public void OnBuildSelectCancel()
    {
        TGHolyTownSystem.Instance.BuildSelectCancel();
    }

				
	/// <summary>
	/// Called while placing or moving a building. It shows the confirm panel at the building's
	/// screen point, lays the four arrows around its footprint, and enables OK only when placement
	/// is allowed.
	/// </summary>
	public void UpdateConsConfirmUI(TGHolytownbuildingsTable.HolyTownBuilding BuildingInfo, Vector3 pos, GameObject buildingObj, Bounds bound, bool canConstruct)
	{
		if( !ConsConfirmUI.activeSelf )
		{
			ConsConfirmUI.SetActive( true );
		}

		// The result of TGUtil.GetPosInScreen is used directly as the panel's local UI position.
		Vector3	screenPos	=	TGUtil.GetPosInScreen(pos);
		
		ConsConfirmUI.transform.localPosition	=	screenPos;
        		
		// Building yaw in rounded quarter turns, so 90° gives 1 and 180° gives 2. The camera's
		// quarter turns come from the rotation of its parent.
		int	BuildingAngle	=	Mathf.RoundToInt(buildingObj.transform.localEulerAngles.y / 90);
        int CameraAngle = Mathf.RoundToInt(Camera.main.transform.parent.localRotation.eulerAngles.y / 90);

		float	TempMargin	=	0.5f;
		float	Offset	=	2.0f;

        // At odd quarter turns the footprint's X and Y swap: a 3 by 2 building turned 90° gets
        // width 2 and height 3.
        int	Wdith	=	BuildingAngle % 2 == 1 ? BuildingInfo.BuildInfo.BuildScaleY : BuildingInfo.BuildInfo.BuildScaleX;
		int	Height	=	BuildingAngle % 2 == 1 ? BuildingInfo.BuildInfo.BuildScaleX : BuildingInfo.BuildInfo.BuildScaleY;

		Vector3	tempPosS	=	buildingObj.transform.position;
        // Each point lies half the footprint plus a 2-unit gap from the building's position, along
        // -Z, +X, +Z and -X in that order. With height 3, margin 0.5 and grid size g, point 0 is
        // 1.5g + 2 back along Z.
        Vector3		tempPos0	=	tempPosS + new Vector3(0f, 0f, -Height * TempMargin * TGGlobal.TownGridSize - Offset);
        Vector3		tempPos1	=	tempPosS + new Vector3(Wdith * TempMargin * TGGlobal.TownGridSize + Offset, 0f, 0f);
        Vector3		tempPos2	=	tempPosS + new Vector3(0f, 0f, Height * TempMargin * TGGlobal.TownGridSize + Offset);
        Vector3		tempPos3	=	tempPosS + new Vector3(-Wdith * TempMargin * TGGlobal.TownGridSize - Offset, 0f, 0f);
		// The arrow for each world side is picked by adding the camera's quarter turns, so the
		// assignment rotates with the camera; with CameraAngle 1, the -Z point goes to Arrow2.
		// Subtracting the local position of the arrow's great-grandparent makes the screen point
		// relative to that ancestor.
		ArrowObj[(0 + CameraAngle) % 4].transform.localPosition	=	TGUtil.GetPosInScreen(tempPos0) - ArrowObj[(0 + CameraAngle) % 4].transform.parent.parent.parent.localPosition;
		ArrowObj[(1 + CameraAngle) % 4].transform.localPosition	=	TGUtil.GetPosInScreen(tempPos1) - ArrowObj[(1 + CameraAngle) % 4].transform.parent.parent.parent.localPosition;
        ArrowObj[(2 + CameraAngle) % 4].transform.localPosition	=	TGUtil.GetPosInScreen(tempPos2) - ArrowObj[(2 + CameraAngle) % 4].transform.parent.parent.parent.localPosition;
		ArrowObj[(3 + CameraAngle) % 4].transform.localPosition	=	TGUtil.GetPosInScreen(tempPos3) - ArrowObj[(3 + CameraAngle) % 4].transform.parent.parent.parent.localPosition;

        OKButton.isEnabled = canConstruct;
    }

    /// <summary>
    /// Construct mode sends the build request and Move mode sends the move request. In every mode,
    /// including any other, the panel is then hidden.
    /// </summary>
    void OnConfirmOK()
	{
        if (TGHolyTownSystem.Instance.IsConstructMode == TGHolyTownSystem.ConstructMODE.Construct)
        {
            TGHolytownbuildingsTable.HolyTownBuilding HolyTownBuildingTableTemp =   TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(TGHolyTownSystem.Instance.NowConstructingSelectedIndex);

                TGHolyTownSystem.Instance.ReqConstructingBuilding();

        }
        else if (TGHolyTownSystem.Instance.IsConstructMode == TGHolyTownSystem.ConstructMODE.Move)
        {
            TGHolyTownSystem.Instance.ReqMoveBuilding();
        }
        ConsConfirmUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Visitors cannot open biographies. A hero with no biography quest gets a message instead of
    /// the detail window.
    /// </summary>
    public void OnBiography()
    {
        if (!TGHolyTownManager.Instance.IsFriendTown())
        {
            var Hero = TGHeroes.Instance.GetHero(TempCurrentCharactergObject.HeroID);
            if (null == TGEventManager.Instance.GetBiography(Hero.CharacterInfo.Table.Biography))
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UITextBiographyNULL"), TGUIMsg.MsgType.OK, null);
                return;
            }

            TGWndOpenHelper.Instance.ShowBiographyDetail( TempCurrentCharactergObject.HeroID );

        }

    }
	
	/// <summary>
	/// Shows the badge on the chat button, with text from TGUtil.NoticeTextEX, when Count is true,
	/// and hides it otherwise.
	/// </summary>
	public void ChatCntSet(bool Count)
	{
        GameObject noticeObject = TGUtil.GetChild(BtnChatting.transform, "notice");
		if( Count )
		{
		    noticeObject.SetActive( true );
	        noticeObject.GetComponentInChildren<UILabel>(true).text = TGUtil.NoticeTextEX(Count);
		}
		else
		{
			noticeObject.SetActive( false );
		}
	}

    /// <summary>
    /// Cancels the pending placement and hides the panel. OnClickConstruction also calls this to
    /// reset before it opens its window.
    /// </summary>
    void OnConfirmCancel()
    {
        TGHolyTownSystem.Instance.CancelConstruction();
        ConsConfirmUI.SetActive(false);
    }

    void OnRotate()
    {
        TGHolyTownSystem.Instance.BuildRotate();
    }

    #region Recv network packet

    /// <summary>
    /// Shows InGetItems in the item-gained popup; the success flag and the building data are not
    /// read here.
    /// </summary>
    void OnRecvGatherResource( bool success, TGHolyTownManager.HolyTownBuildingData buildingData, Dictionary<int, int> InGetItems )
    {
        StartCoroutine(TGWndOpenHelper.Instance.ShowGetItems(InGetItems, "UITextGetItem"));
    }

    void OnRecvMercenaryCampGacha( bool success, TGHolyTownManager.HolyTownBuildingData buildingData )
    {
    }
    
    /// <summary>
    /// Removes the building from the town using the server's IsRemoved flag, then closes the
    /// building info window if it is open.
    /// </summary>
    void OnRecvRemoveBuilding(bool success, TGHolyTownManager.HolyTownBuildingData buildingData, bool IsRemoved)
    {
        TGHolyTownSystem.Instance.RemoveBuilding(buildingData.BuildingID, IsRemoved);

		if( TGUIWndHTBuildingInfo.Instance && TGUIWndHTBuildingInfo.Instance.RootObject.activeSelf )
		{
			TGUIWndHTBuildingInfo.Instance.Close();
		}
    }

    #endregion


    /// <summary>
    /// Opens the friend menu only when no tutorial narrator exists or the narrator is inactive.
    /// </summary>
    void OnFriend()
    {
        if(TGUIWizTutorialNarrator.Instance == null ||
           !TGUIWizTutorialNarrator.Instance.gameObject.activeSelf)
            TGWndOpenHelper.Instance.ShowFriendMenu();
    }

	/// <summary>
	/// Opens the chat only when no tutorial narrator exists or the narrator is inactive.
	/// </summary>
	void OnChatting()
	{
        if(TGUIWizTutorialNarrator.Instance == null ||
           !TGUIWizTutorialNarrator.Instance.gameObject.activeSelf)
            TGWndOpenHelper.Instance.ShowChat();
	}
}
