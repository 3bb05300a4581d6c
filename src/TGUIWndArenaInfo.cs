/*
 * Drives an arena opponent window built on NGUI. ShowArena requests the ranking list, and
 * OnResposeArenaList parses and sorts it by rating. Refresh then clones a hidden template button
 * into the grid for each user and fills the player's own summary labels. OnSelectedArenaUser fills
 * the selected-opponent panel and party slots. OnEnterDungeon checks the selection, and OnClose
 * destroys the cloned buttons and may restore the default music. CurrentIndex indexes both
 * ArenaUserList and Stages, so the two lists must stay in the same order.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

class TGUIWndArenaInfo : MonoBehaviour {

    // UIPanel
    private UIPanel InfoPanel;

    // GameObject
    private GameObject StageButton;
    private GameObject OkButton;
    private GameObject GridRoot;

    // UILabel
    private UILabel Label_StageName;
    private UILabel Label_StageStamina;
    private UILabel Label_MyRating;
    private UILabel Label_MyWin;
    private UILabel Label_MyLose;
    private UILabel Label_MyRank;
    private UILabel Label_MyName;

    // UISprite
    private UISprite SpriteDefaultCharacter;

    // UIScrollView
    private UIScrollView ScrollView;

    //퓨리 아이템 목록
    public GameObject PurifyPanel = null;

    private List<GameObject> Stages = new List<GameObject>();
    /// <summary>
    /// One slot object per party position; OnSelectedArenaUser reads this many entries from each
    /// comma list.
    /// </summary>
    private GameObject[] ArenaParty = new GameObject[TGGlobal.MaxSlots];

    //아레나 상대방
    private List<ArenaUser> ArenaUserList = new List<ArenaUser>();

    /// <summary>
    /// Index of the selected opponent, or -1 when none is selected; it is reset whenever a new list
    /// arrives.
    /// </summary>
    private int CurrentIndex = -1;

    public _PurifyItem[] PurifyList = new _PurifyItem[8];
    /// <summary>
    /// Set by ShowArena so that OnClose only swaps music back after the arena was actually opened.
    /// </summary>
    bool IsDungeonBGM = false;

    private static TGUIWndArenaInfo s_Instance;

    /// <summary>
    /// Resolves every child widget by name, so renaming a prefab child breaks it here with a null
    /// reference.
    /// </summary>
    void Awake() {

        gameObject.SetActive(true);

        InfoPanel = GetComponentInChildren<UIPanel>();

        // Button
        OkButton = TGUtil.GetChild(InfoPanel.transform, "btnOK");
        // NGUI invokes the handler by method name, so OnEnterDungeon stays private and must keep
        // this exact name.
        EventDelegate TempDelegate = new EventDelegate();
        TempDelegate.target = this;
        TempDelegate.methodName = "OnEnterDungeon";
        OkButton.GetComponent<UIButton>().onClick.Add(TempDelegate);

        //Label
        Label_MyRating = TGUtil.GetChild(InfoPanel.transform, "lblMyRating").GetComponent<UILabel>();
        Label_MyWin = TGUtil.GetChild(InfoPanel.transform, "lblMyWin").GetComponent<UILabel>();
        Label_MyLose = TGUtil.GetChild(InfoPanel.transform, "lblMyLose").GetComponent<UILabel>();
        Label_MyRank = TGUtil.GetChild(InfoPanel.transform, "lblMyRank").GetComponent<UILabel>();
        Label_MyName = TGUtil.GetChild(InfoPanel.transform, "lblMyName").GetComponent<UILabel>();

        // StageButton
        StageButton = TGUtil.GetChild(InfoPanel.transform, "btnNormal");
        // The button is only a template: Refresh clones it, and the original stays hidden.
        StageButton.SetActive(false);

        SpriteDefaultCharacter = TGUtil.GetChild(InfoPanel.transform, "sprDefaultCharacterIcon").GetComponent<UISprite>();

        PurifyPanel = TGUtil.GetChild(InfoPanel.transform, "Items").gameObject;
        for (int i = 0; i < PurifyList.Length; i++)
        {
            // PurifyList holds structs, so writing through the array index updates the stored
            // element rather than a copy.
            PurifyList[i].Root = TGUtil.GetChild(PurifyPanel.transform, "Item_" + i.ToString()).gameObject;
            InitPurifyItem(i);
        }

        for (int i = 0; i < ArenaParty.Length; i++)
        {
            // Party slots are searched from the window root, not from InfoPanel, and each starts
            // empty.
            ArenaParty[i] = TGUtil.GetChild(transform, "Items" + i.ToString());
            ArenaParty[i].GetComponent<TGArenaCharacterSlot>().SetInfo(null);
        }

        SetDragObject();
    }

    //퓨리 아이템 초기화
    void InitPurifyItem(int InIndex)
    {
        // Only Root and Icon are filled, so Name, Rank and Attr in each item stay null.
        PurifyList[InIndex].Icon = TGUtil.GetChild(PurifyList[InIndex].Root.transform, "sprIcon").GetComponent<UISprite>();
    }

    void SetDragObject()
    {
        ScrollView = TGUtil.GetChild(transform, "Scroll View").GetComponent<UIScrollView>();
        GridRoot = TGUtil.GetChild(transform, "Grid");

    }

    public void OnClose() {

        // Destroy is deferred to the end of the frame, so childCount does not shrink while this
        // loop runs and every clone is reached.
        for (int i = 0; i < GridRoot.transform.childCount; i++) {

            Destroy(GridRoot.transform.GetChild(i).gameObject);

        }

        gameObject.SetActive(false);

        // The default BGM is skipped when the reserved next scene is battle, which leaves that
        // transition to choose the music.
        if (IsDungeonBGM && TGSceneManager.Instance.GetReservationScene() != TGSceneManager.TGScene.TG_BATTLE) {
            TGSoundManager.Instance.PlayDefaultBGM();
        }

        IsDungeonBGM = false;
    }

    /// <summary>
    /// Returns the stored Name, not the displayed Nick, or an empty string when nothing is
    /// selected.
    /// </summary>
    public string GetArenaUser()
    {
        if(CurrentIndex == -1)
        {
            return string.Empty;
        }

        return ArenaUserList[CurrentIndex].Name;
    }

    public void OnSelectedArenaUser(int InIndex)
    {
        if(CurrentIndex != -1)
        {
            // Re-enables the previously chosen list button before the selection moves.
            Stages[CurrentIndex].GetComponent<UIButton>().isEnabled = true;
        }

        CurrentIndex = InIndex;

        GameObject Info = TGUtil.GetChild(transform, "SelectedInfo");
        // Rank shown is position plus one, which matches the rating order because the list was
        // sorted descending.
        TGUtil.GetChild(Info.transform, "lblRank").GetComponent<UILabel>().text = (InIndex + 1).ToString() + Localization.Get("ArenaRankingNormal");
        TGUtil.GetChild(Info.transform, "lblName").GetComponent<UILabel>().text = ArenaUserList[InIndex].Nick;
        TGUtil.GetChild(Info.transform, "lblRating").GetComponent<UILabel>().text = ArenaUserList[InIndex].Rating.ToString();
        TGUtil.GetChild(Info.transform, "lblWin").GetComponent<UILabel>().text = ArenaUserList[InIndex].Win.ToString() + Localization.Get("ArenaRankingWin");
        TGUtil.GetChild(Info.transform, "lblLose").GetComponent<UILabel>().text = ArenaUserList[InIndex].Lose.ToString() + Localization.Get("ArenaRankingLose");

        // Party, Exps and Upgrades are parallel comma lists, and each needs at least
        // ArenaParty.Length integer entries.
        string[] SPlayers = ArenaUserList[InIndex].Party.Split(',');
        string[] SExp = ArenaUserList[InIndex].Exps.Split(',');
        string[] UPgrades = ArenaUserList[InIndex].Upgrades.Split(',');

        for(int i=0; i<ArenaParty.Length; i++)
        {
            // A character id of zero or less leaves the slot empty; for Party "12,0,7", slot 1 is
            // cleared and slots 0 and 2 are filled.
            if(Convert.ToInt32(SPlayers[i]) <= 0)
            {
                ArenaParty[i].GetComponent<TGArenaCharacterSlot>().SetInfo(null);
                continue;
            }
            TGCharacterInfo info = new TGCharacterInfo(Convert.ToInt32(SPlayers[i]), Convert.ToInt32(SExp[i]), 0, 0, 0, 0, Convert.ToInt32(UPgrades[i]), 0, 0, null, true);
            ArenaParty[i].GetComponent<TGArenaCharacterSlot>().SetInfo(info);
        }
    }

    private void Refresh() {

        // Clearing Stages does not destroy old clones; OnClose removes them from the grid.
        Stages.Clear();

        // Stays 0 when no entry's Nick matches the player, so the summary labels then show the
        // top-rated user.
        int MyIndex = 0;

        for(int i=0; i<ArenaUserList.Count; ++i)
        {
            GameObject ArenaPlayerButton = GameObject.Instantiate(StageButton);

            ArenaPlayerButton.SetActive(true);

            // The clone's own UIPanel is removed, presumably so it renders within the grid's
            // panel.
            GameObject.Destroy(ArenaPlayerButton.GetComponent<UIPanel>());
            ArenaPlayerButton.name = "Stage_" + i;
            ArenaPlayerButton.SetActive(true);
            TGArenaUser _Stage = ArenaPlayerButton.AddComponent<TGArenaUser>();

            ArenaPlayerButton.transform.parent = GridRoot.transform;
            ArenaPlayerButton.transform.localScale = new Vector3(1, 1, 1);
            // Parenting keeps world values, so scale and position are reset before UIGrid lays the
            // button out.
            ArenaPlayerButton.transform.localPosition = new Vector3(0, 0, 0);

            _Stage.SetInfo(i, ArenaUserList[i]);

            if (ArenaUserList[i].Nick == TGMasterInfos.Instance.NickName)
            {
                MyIndex = i;
            }
            _Stage.Refresh();

            Stages.Add(ArenaPlayerButton);
        }

        // Asks UIGrid to lay out the new children on its next update.
        GridRoot.GetComponent<UIGrid>().repositionNow = true;
        StartCoroutine(AutoScroll(MyIndex, ArenaUserList.Count));

        Label_MyRating.text = ArenaUserList[MyIndex].Rating.ToString();
        Label_MyWin.text = ArenaUserList[MyIndex].Win.ToString() + Localization.Get("ArenaRankingWin");
        Label_MyLose.text = ArenaUserList[MyIndex].Lose.ToString() + Localization.Get("ArenaRankingLose");
        Label_MyRank.text = (MyIndex + 1).ToString() + Localization.Get("ArenaRankingNormal");
        Label_MyName.text = TGMasterInfos.Instance.NickName;

        SpriteDefaultCharacter.spriteName = TGHeroes.Instance.GetHero(TGMasterInfos.Instance.DefaultcharacterIndex).CharacterInfo.CharacterPrefab.IconSquare;
    }

    public void ShowArena() {

        IsDungeonBGM = true;

        // The third argument is passed as true to RequestHttp; the reply arrives later in
        // OnResposeArenaList.
        TGWWW.Instance.RequestHttp(new TGPacketArenaList(), OnResposeArenaList, true);
    }

    /// <summary>
    /// Comparison for List.Sort giving descending rating: with a at 1200 and b at 1500 it returns
    /// 300, so b sorts first.
    /// </summary>
    public static int SortByRating(ArenaUser a, ArenaUser b)
    {
        return b.Rating - a.Rating;
    }

    private void OnResposeArenaList(bool Success, LitJson.JsonData Recv) {

        // A false "ret" leaves the previous list and selection untouched.
        if (!(bool)Recv["ret"]) {
            return;
        }

        ArenaUserList.Clear();
        CurrentIndex = -1;

        if (Recv.HasValue("arena_list")) {
            // The arena_list field holds JSON text, so it is parsed a second time into an array.
            LitJson.JsonData jUserList = LitJson.JsonMapper.ToObject((string)Recv["arena_list"]);

            for (int i = 0; i < jUserList.Count; i++) {

                string Name = (string)jUserList[i]["name"];
                int Rating  = (int)jUserList[i]["rating"];
                int Win     = (int)jUserList[i]["win"];
                int Lose    = (int)jUserList[i]["lose"];

                string Party        = (string)jUserList[i]["party_c"];
                string Exps         = (string)jUserList[i]["exps"];
                string Items        = (string)jUserList[i]["items"];
                string Skills       = (string)jUserList[i]["skills"];
                string Upgrades     = (string)jUserList[i]["upgrades"];

                string Nick = Name;
                // Nick falls back to Name when the field is missing, null or empty.
                if (jUserList[i].HasValue("nick") && jUserList[i]["nick"] != null && (string)jUserList[i]["nick"] != string.Empty)
                {
                    Nick = (string)jUserList[i]["nick"];
                }
                
                ArenaUser Info = new ArenaUser(Name, Nick, Rating, Win, Lose, Party, Exps, Items, Skills, Upgrades);

                ArenaUserList.Add(Info);
            }

            // Sorting must happen before Refresh because a button's index becomes both its rank
            // and its CurrentIndex value.
            ArenaUserList.Sort(SortByRating);
            Refresh();
        }
    }

    //자동 스크롤 (이동하지 않음)
    private IEnumerator AutoScroll(int LastDungeon, int Length) {
        // 스크롤뷰 위치 초기화
        ScrollView.ResetPosition();

        while (true) {
            yield return null;
            break;
        }
    }

    public void OnSelectStage(int InStageIndex, int InSlotIndex) {

    }

    private void OnEnterDungeon() {
        
        // Entry is refused with the same message both when no opponent is chosen and when the
        // chosen Name equals the player's nickname.
        if(CurrentIndex == -1)
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgTargetExist", TGUIMsg.MsgType.OK);
            return;
        }

        if(ArenaUserList[CurrentIndex].Name == TGMasterInfos.Instance.NickName)
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgTargetExist", TGUIMsg.MsgType.OK);
            return;
        }
    }

    /// <summary>
    /// Lazy lookup of the scene instance; Init runs only on the call that first finds it, and null
    /// is returned while none exists.
    /// </summary>
    public static TGUIWndArenaInfo Instance
    {
		get {
			if (s_Instance == null) {

				s_Instance = FindObjectOfType(typeof(TGUIWndArenaInfo)) as TGUIWndArenaInfo;

				if (s_Instance) {

					s_Instance.Init();
				}
            }

			return s_Instance;
		}
	}

    private void Init()
    {

    }


    /// <summary>
    /// One ranked user from the server; Name identifies the account, while Nick is what the list
    /// and selected panel display.
    /// </summary>
    public struct ArenaUser
    {
        //DB에 저장되는 부분 (String)
        public string Name;

        //화면에서 보여지는 부분 (Nick)
        public string Nick;

        public int Rating;
        public int Win;
        public int Lose;

        /// <summary>
        /// Comma-separated per-slot values, read by index in OnSelectedArenaUser.
        /// </summary>
        public string Party;
        public string Exps;
        public string Items;
        public string Skills;
        public string Upgrades;

        public ArenaUser(string InName, string InNick, int InRating, int InWin, int InLose, string InParty, string InExps, string InItems, string InSkills, string InUpgrades)
        {
            Name = InName;
            Nick = InNick;
            Rating = InRating;
            Win = InWin;
            Lose = InLose;

            Party = InParty;
            Exps = InExps;
            Items = InItems;
            Skills = InSkills;
            Upgrades = InUpgrades;
        }
    }


    public void Show() {

    }

    public void Hide() {

    }

    //퓨리 아이템 구조체
    public struct _PurifyItem
    {
        /// <summary>
        /// Root of one Item_N child under the Items panel.
        /// </summary>
        public GameObject Root;

        public UISprite Icon;
        public UILabel Name;
        public UISprite Rank;
        public UISprite Attr;
    }
}
