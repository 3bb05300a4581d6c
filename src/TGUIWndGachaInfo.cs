/*
 * Shows what one hero scout or item gacha can give: rows of per-rarity probabilities above a
 * scrolling list of every entry, highest rarity first. Show picks the table entry, flattens its
 * groups into ScoutItems or EquipItems and calls Refresh, which fills the rank rows and has
 * ListView rebuild through OnGetItemCount and OnUpdateItem. Tapping a row opens a detail panel
 * placed next to it. For heroes, the percentage button switches on per-character odds built from
 * the static GachaWeights list. UpdateGachaWeight fills that list from server JSON, and
 * DelayPacketGachaWeight requests new data only when more than 60 seconds have passed since the
 * last update.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class TGUIWndGachaInfo : TGWndBase {
	public TGListView		ListView;
	UILabel					LabelTitle;

	/// <summary>
	/// Awake fills one slot per child of "Probs", so that object must have at most five children;
	/// Refresh shows one row for each group and hides the rest.
	/// </summary>
	GameObject[]			RankProbGroups = new GameObject[5];
	
	/// <summary>
	/// Shared by every instance and replaced as a whole by UpdateGachaWeight; OnUpdateItem counts a
	/// weight of 100 for any character that has no entry here.
	/// </summary>
	private static List<GachaWeight> GachaWeights = new List<GachaWeight>();
	/// <summary>
	/// Time.realtimeSinceStartup at the last UpdateGachaWeight; starting at 0 means the first
	/// DelayPacketGachaWeight after 60 seconds of runtime sends a request.
	/// </summary>
	private static float	GachaWeightTime = 0.0f;

	/// <summary>
	/// Raw index passed to Show; Show maps it to a table id, so it is not the id itself.
	/// </summary>
	int						ScoutType;
	TGScoutsTable.Scout		RelHeroScout;
	TGItemgachaTable.ItemGacha		RelItemGacha;
	
	/// <summary>
	/// Chooses the list, the table and the row layout that every method below uses.
	/// </summary>
	bool					IsHeroGacha = true;

	List<TGScoutsTable.Scout.sScoutGroup.sScoutItem> ScoutItems = new List<TGScoutsTable.Scout.sScoutGroup.sScoutItem>();
	List<TGItemgachaTable.ItemGacha.sGachaGroup.sGachaItem> EquipItems = new List<TGItemgachaTable.ItemGacha.sGachaGroup.sGachaItem>();

	GameObject GroupHeroInfo;
	GameObject GroupItemInfo;
	GameObject BTNPercentage;

	/// <summary>
	/// Holds the last awakened window without keeping it alive; Instance casts Target, so it can
	/// return null.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference(null);

	/// <summary>
	/// Toggled by the percentage button and not reset in Show, so the choice carries over when the
	/// window is shown again.
	/// </summary>
	bool IsGachaPercent = false;

	/// <summary>
	/// One server weight record, matched by character index together with scout type.
	/// </summary>
	public class GachaWeight {
		private int characterIndex;
		private int weight;
		private int scoutType;

		public GachaWeight(int charIndex, int wit, int type) {
			characterIndex = charIndex;
			weight = wit;
			scoutType = type;
		}

		public int CharacterIndex {
			get {
				return characterIndex;
			}
		}

		public int Weight {
			get {
				return weight;
			}
		}

		public int ScoutType {
			get {
				return scoutType;
			}
		}
	}

	/// <summary>
	/// Show reads BTNPercentage and both detail groups, so this wiring must run first.
	/// </summary>
	void Awake()
	{
		s_Instance.Target = this;

		TGUtil.GetChild(transform, "btnClose").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnBack"));

		LabelTitle = TGUtil.GetChild(transform, "lblTitle").GetComponent<UILabel>();

		Transform ProbsGroup = TGUtil.GetChild(transform, "Probs").transform;
		for (int i = 0; i < ProbsGroup.childCount; i++) {
			// Slot i takes the child named "rank_" + (i + 1), so rank_1 goes into slot 0.
			RankProbGroups[i] = TGUtil.GetChild(ProbsGroup, "rank_" + (i + 1));
		}
		
		// ListView pulls its row count and row contents through these delegates; OnDestroy
		// detaches them.
		ListView.OnUpdateItem = OnUpdateItem;
		ListView.OnGetItemCount = OnGetItemCount;

		GroupHeroInfo = TGUtil.GetChild(transform, "GrpHeroInfo");
		// 닫기 이벤트 추가
		TGUtil.GetChild(GroupHeroInfo.transform, "sprPaperBg").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnCloseHeroInfo"));

		GroupItemInfo = TGUtil.GetChild(transform, "GrpItemInfo");
		TGUtil.GetChild(GroupItemInfo.transform, "sprPaperBg").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnCloseItemInfo"));

		BTNPercentage = TGUtil.GetChild(transform, "btnPercentage");
		// Set replaces any handlers already on the button instead of adding another one.
		EventDelegate.Set(BTNPercentage.GetComponent<UIButton>().onClick, OnGachaPercentView);
	}

	void OnDestroy()
	{
		ListView.OnUpdateItem = null;
		ListView.OnGetItemCount = null;
		ListView = null;
	}

	void OnCloseHeroInfo() {
		GroupHeroInfo.SetActive(false);
	}

	void OnCloseItemInfo() {
		GroupItemInfo.SetActive(false);
	}

	/// <summary>
	/// Fills row object go for entry index; index must be below OnGetItemCount for the current
	/// mode, since it indexes ScoutItems or EquipItems directly.
	/// </summary>
	public void OnUpdateItem(int index, GameObject go)
	{
		if(IsHeroGacha)
		{
			TGUtil.GetChild(go.transform, "sprAttrFrame").SetActive(true);

			TGCharsTable.Character CharTable = TGCharsTable.Instance.GetCharacter( ScoutItems[index].CharIndex );
			TGCharprefabsTable.CharPrefab Prefab = TGCharprefabsTable.Instance.GetCharPrefab( CharTable.CharPrefab );
			
			TGUtil.GetChild(go.transform, "lblName").GetComponent<UILabel>().text					= CharTable.NameSID;
			
			// The odds are this character's share of weight among same-rarity entries, times its
			// rarity group's Prob. Example: group Prob 0.05 and three same-rarity entries weighted
			// 100, 100 and 200; for the 200 one, ByWeight = 200/400 = 0.5 and the label reads 0.5
			// × 0.05 × 100 = "2.500%".
			if (IsGachaPercent) {
				TGUtil.GetChild(go.transform, "Percentage").SetActive(true);
				int TotalWeight = 0;
				int IndividualWeight = 0;
				for (int i = 0; i < ScoutItems.Count; i++) {
					TGCharsTable.Character chTable = TGCharsTable.Instance.GetCharacter(ScoutItems[i].CharIndex);
					// Entries missing from the character table add no weight to either sum.
					if (chTable == null) {
						continue;
					}
					if (CharTable.Rarity == chTable.Rarity) {
						// Weights are matched against RelHeroScout.Index, the table id chosen in
						// Show, not the ScoutType field.
						GachaWeight weight = GachaWeights.Find((GachaWeight j) => j.CharacterIndex == chTable.Index && j.ScoutType == RelHeroScout.Index);
						if (weight != null) {
							TotalWeight += weight.Weight;
						} else {
							TotalWeight += 100;
						}

						// If a character appears more than once, each copy adds to both sums.
						if (CharTable.Index == chTable.Index) {
							if (weight != null) {
								IndividualWeight += weight.Weight;
							} else {
								IndividualWeight += 100;
							}
						}
					}
				}
				float ByWeight = (float)IndividualWeight / (float)TotalWeight;

				TGScoutsTable.Scout.sScoutGroup ScoutGroupTable = RelHeroScout.ScoutGroups.Find((TGScoutsTable.Scout.sScoutGroup i) => i.Rarity == CharTable.Rarity);
				// If no group has this rarity, the row shows the fixed message in place of a
				// number.
				if (ScoutGroupTable == null) {
					TGUtil.GetChild(go.transform, "lblPercentage").GetComponent<UILabel>().text = "Invaild Data";
				} else {
					TGUtil.GetChild(go.transform, "lblPercentage").GetComponent<UILabel>().text = (ByWeight * ScoutGroupTable.Prob * 100.0f).ToString("0.000") + "%";
				}
			} else {
				TGUtil.GetChild(go.transform, "Percentage").SetActive(false);
			}

			// Portraits are 220 here and item icons 140, so each branch sets the size itself when
			// a row is filled again in the other mode.
			TGUtil.GetChild(go.transform, "sprCharicon_Portrait").GetComponent<UITexture>().mainTexture			= TGUtil.GetCharacterIconTexture( Prefab.IconSquare );
			TGUtil.GetChild(go.transform, "sprCharicon_Portrait").GetComponent<UITexture>().height				= 220;
			TGUtil.GetChild(go.transform, "sprCharicon_Portrait").GetComponent<UITexture>().width				= 220;
			TGUtil.GetChild(go.transform, "sprAttr").GetComponent<UISprite>().spriteName							= TGUtil.GetAttrIcon( CharTable.Stats.ATTR );
			TGUtil.GetChild(go.transform, "sprJob").GetComponent<UISprite>().spriteName								= TGUtil.GetJobIcon( CharTable.Job );
			TGUtil.GetChild(go.transform, "sprRank").GetComponent<UISprite>().spriteName							= TGUtil.GetRankIcon( CharTable.Rarity );
			TGUtil.GetChild(go.transform, "sprBG1").GetComponent<UISprite>().color									= Color.white;
					
			// Cleared first so a row that is filled again keeps only one click handler.
			go.GetComponent<UIButton>().onClick.Clear();

			EventDelegate ev				= new EventDelegate(this, "OnHeroSelected");
			// Parameters bind by position to OnHeroSelected(GameObject, int).
			ev.parameters[0]				= new EventDelegate.Parameter(go);
			ev.parameters[1]				= new EventDelegate.Parameter(ScoutItems[index].CharIndex);
			go.GetComponent<UIButton>().onClick.Add(ev);
		}
		else
		{
			TGItemsTable.Item ItemInfo = TGItemsTable.Instance.GetItem( EquipItems[index].ItemIndex );
			
			TGUtil.GetChild(go.transform, "sprAttrFrame").SetActive(true);

			// Item rows get a fixed attribute sprite and a tinted background; the hero branch sets
			// the background back to white.
			TGUtil.GetChild(go.transform, "sprAttr").GetComponent<UISprite>().spriteName							= "UI_Icon_collar_7";
			TGUtil.GetChild(go.transform, "sprJob").GetComponent<UISprite>().spriteName								= TGUtil.GetItemCategoryIcon( ItemInfo.EquipCategory );
			TGUtil.GetChild(go.transform, "lblName").GetComponent<UILabel>().text									= ItemInfo.NameSID;
			
			TGUtil.GetChild(go.transform, "sprBG1").GetComponent<UISprite>().color									= new Color32(255, 216, 138, 255);
			TGUtil.GetChild(go.transform, "Percentage").SetActive(false);
			
			GameObject sprIcon = TGUtil.GetChild(go.transform, "sprCharicon_Portrait");
			sprIcon.GetComponent<UITexture>().mainTexture															= TGUtil.GetCommonItemIconTexture(ItemInfo.Icon);
			sprIcon.GetComponent<UITexture>().height																= 140;
			sprIcon.GetComponent<UITexture>().width																	= 140;
			sprIcon.GetComponent<UITexture>().material																= null;

			TGUtil.GetChild(go.transform, "sprRank").GetComponent<UISprite>().spriteName							= TGUtil.GetRankIcon(ItemInfo.Rarity);
			
			go.GetComponent<UIButton>().onClick.Clear();

			EventDelegate ev				= new EventDelegate(this, "OnItemSelected");
			ev.parameters[0]				= new EventDelegate.Parameter(go);
			ev.parameters[1]				= new EventDelegate.Parameter(EquipItems[index].ItemIndex);
			go.GetComponent<UIButton>().onClick.Add(ev);
		}
	}

	void OnHeroSelected(GameObject relObj, int inHeroIndex) {
		SetHeroInfo(relObj, inHeroIndex);
	}

	void OnItemSelected(GameObject relObj, int inItemIndex) {
		SetItemInfo(relObj, inItemIndex);
	}

	/// <summary>
	/// ListView.Refresh runs OnUpdateItem again for the rows, so the percentage parts appear or
	/// hide right away.
	/// </summary>
	void OnGachaPercentView() {
		IsGachaPercent = !IsGachaPercent;
		BTNPercentage.GetComponent<UIButton>().normalSprite = (!IsGachaPercent ? "UI_bnt_difficulty" : "UI_bnt_difficulty_0");
		BTNPercentage.GetComponentInChildren<UILabel>().text = (!IsGachaPercent ? Localization.Get("UIGachaInfo2") : Localization.Get("UIGachaInfo3"));
		ListView.Refresh();
	}

	/// <summary>
	/// Places the panel at an offset of (200, 100) from the tapped row, measured against the row's
	/// parent, then clamps it. Example: with DefaultScreenWidth 1280, any x above 440 becomes 490;
	/// with height 720, any y below 40 becomes 140.
	/// </summary>
	void SetHeroInfo(GameObject relObj, int inHeroIndex) {
		GroupHeroInfo.SetActive(true);
		BTNPercentage.SetActive(true);

		Vector3 NewPos = relObj.transform.localPosition + new Vector3(200.0f, 100.0f, 0.0f) - relObj.transform.parent.localPosition;

		if (NewPos.x + 200.0f > TGGlobal.DefaultScreenWidth/2.0f) {
			NewPos.x = TGGlobal.DefaultScreenWidth/2.0f - 150.0f;
		}

		if (NewPos.y - 200.0f * 2.0f < -TGGlobal.DefaultScreenHeight/2.0f) {
			NewPos.y = -TGGlobal.DefaultScreenHeight/2.0f + 200.0f * 2.5f;
		}

		GroupHeroInfo.transform.localPosition = NewPos;
		
		// Hero stats shown below are read from this TGCharacterInfo built from the hero index.
		TGCharacterInfo CharacterInfo 		= new TGCharacterInfo(inHeroIndex, 0, 0, 0, 0, 0, 0, 0, 0, null, true);

		TGCharsTable.Character CharTable 	= TGCharsTable.Instance.GetCharacter(CharacterInfo.CharacterPrefab.Index);

		CharacterInfo.Exp								= TGUtil.GetCharMaxExpFromLevel(CharTable);
		
		UILabel SpriteName 					= TGUtil.GetChild(GroupHeroInfo.transform, "lbl_HeroName").GetComponent<UILabel>();
		UISprite SpriteAttr 				= TGUtil.GetChild(GroupHeroInfo.transform, "sprSimbol").GetComponent<UISprite>();
		UISprite SpriteJob 					= TGUtil.GetChild(GroupHeroInfo.transform, "sprJob").GetComponent<UISprite>();
		UISprite SpriteRank 				= TGUtil.GetChild(GroupHeroInfo.transform, "sprRank").GetComponent<UISprite>();

		SpriteName.text						= CharacterInfo.Table.NameSID;
		SpriteAttr.spriteName 				= TGUtil.GetAttrIcon(CharacterInfo.Table.Stats.ATTR);
		SpriteJob.spriteName				= TGUtil.GetJobIcon(CharacterInfo.Table.Job);
		SpriteRank.spriteName				= TGUtil.GetRankIcon(CharacterInfo.Table.Rarity);
		
		TGUtil.GetChild(GroupHeroInfo.transform, "lbl_HPNum").GetComponent<UILabel>().text					= CharacterInfo.HP.ToString();
		TGUtil.GetChild(GroupHeroInfo.transform, "lbl_ATKNum").GetComponent<UILabel>().text					= CharacterInfo.ATK.ToString();
		TGUtil.GetChild(GroupHeroInfo.transform, "lbl_DEFNum").GetComponent<UILabel>().text					= CharacterInfo.DEF.ToString();
		TGUtil.GetChild(GroupHeroInfo.transform, "lbl_ATKSpeedNum").GetComponent<UILabel>().text			= CharacterInfo.ACT.ToString();
		TGUtil.GetChild(GroupHeroInfo.transform, "lbl_HeroIntro").GetComponent<UILabel>().text				= CharacterInfo.Table.Desc;
	}

	void SetItemInfo(GameObject relObj, int inItemIndex) {
		GroupItemInfo.SetActive(true);
		// Percentages exist only for heroes, so the button hides while an item panel is open; Show
		// turns it on again in hero mode.
		BTNPercentage.SetActive(false);

		Vector3 NewPos = relObj.transform.localPosition + new Vector3(200.0f, 100.0f, 0.0f) - relObj.transform.parent.localPosition;
		
		if (NewPos.x + 200.0f > TGGlobal.DefaultScreenWidth/2.0f) {
			NewPos.x = TGGlobal.DefaultScreenWidth/2.0f - 150.0f;
		}

		// Items use 224 as the margin for both the test and the new value, so a clamped panel sits
		// at -height/2 + 448.
		if (NewPos.y - 224.0f * 2.0f < -TGGlobal.DefaultScreenHeight/2.0f) {
			NewPos.y = -TGGlobal.DefaultScreenHeight/2.0f + 224.0f * 2.0f;
		}
		
		GroupItemInfo.transform.localPosition = NewPos;
		
		TGItemsTable.Item ItemTable 		= TGItemsTable.Instance.GetItem(inItemIndex);

		UILabel LabelItemName 				= TGUtil.GetChild(GroupItemInfo.transform, "lbl_HeroName").GetComponent<UILabel>();
		UILabel LabelItemType 				= TGUtil.GetChild(GroupItemInfo.transform, "lbl_Type").GetComponent<UILabel>();
		UISprite SpriteRank 				= TGUtil.GetChild(GroupItemInfo.transform, "sprRank").GetComponent<UISprite>();

		LabelItemName.text					= ItemTable.NameSID;
		LabelItemType.text					= TGUtil.GetItemCategory(ItemTable.EquipCategory);
		SpriteRank.spriteName				= TGUtil.GetRankIcon(ItemTable.Rarity);
		
		// Shows only the first effect stat, with IDX shown as its TGEnums.StatTypes name; Statss
		// needs at least one entry.
		TGUtil.GetChild(GroupItemInfo.transform, "lbl_Stat").GetComponent<UILabel>().text					= ((TGEnums.StatTypes)ItemTable.Effects.Statss[0].IDX).ToString();
		TGUtil.GetChild(GroupItemInfo.transform, "lbl_Stat_Desc").GetComponent<UILabel>().text				= ItemTable.Effects.Statss[0].Base.ToString();
		TGUtil.GetChild(GroupItemInfo.transform, "lbl_HeroIntro").GetComponent<UILabel>().text				= ItemTable.Desc;
	}

	/// <summary>
	/// The row count follows IsHeroGacha, the same switch OnUpdateItem uses.
	/// </summary>
	public int OnGetItemCount()
	{
		if(IsHeroGacha)
			return ScoutItems.Count;

		return EquipItems.Count;
	}

	public void Show(int InScoutIndex, bool InIsHero)
	{
		// Both references are cleared below, so only the one for the current mode is set.
		base.Show();

		IsHeroGacha							= InIsHero;
		ScoutType							= InScoutIndex;

		RelHeroScout						= null;
		RelItemGacha						= null;

		if(IsHeroGacha)
		{
			BTNPercentage.SetActive(true);
			ScoutItems.Clear();

			// InScoutIndex must be 0 to 3 here: 0→1, 1→2, 2→3, 3→4. Any other value leaves
			// RelHeroScout null for the loop below.
			if( ScoutType == 1 )
				RelHeroScout				= TGScoutsTable.Instance.GetScout(2);
			else if( ScoutType == 0 )
				RelHeroScout				= TGScoutsTable.Instance.GetScout(1);
			else if( ScoutType == 2)
				RelHeroScout				= TGScoutsTable.Instance.GetScout(3);
			else if( ScoutType == 3)
				RelHeroScout				= TGScoutsTable.Instance.GetScout(4);

			for(int i = 0; i < RelHeroScout.ScoutGroups.Count; i++)
			{
				for(int k = 0; k < RelHeroScout.ScoutGroups[i].ScoutItems.Count; k++)
					ScoutItems.Add(RelHeroScout.ScoutGroups[i].ScoutItems[k]);
			}

			// Highest rarity first; entries of equal rarity go in descending Prob. List.Sort is
			// not stable, so exact ties may come out in any order.
			ScoutItems.Sort( (lh, rh) => 
				{
					int result				= TGCharsTable.Instance.GetCharacter(rh.CharIndex).Rarity.CompareTo(TGCharsTable.Instance.GetCharacter(lh.CharIndex).Rarity);
					
					if(result.Equals(0))
						return rh.Prob.CompareTo(lh.Prob); //확률으로 다시 비교

					return result;
				}
				);  
		}
		else
		{
			BTNPercentage.SetActive(false);
			EquipItems.Clear();

			// Item mode maps 0→1 and 1→2; other values leave RelItemGacha null.
			if( ScoutType == 0 )
				RelItemGacha				= TGItemgachaTable.Instance.GetItemGacha(1);
			else if( ScoutType == 1 )
				RelItemGacha				= TGItemgachaTable.Instance.GetItemGacha(2);

			for(int i = 0; i < RelItemGacha.GachaGroups.Count; i++)
			{
				for(int k = 0; k < RelItemGacha.GachaGroups[i].GachaItems.Count; k++)
					EquipItems.Add(RelItemGacha.GachaGroups[i].GachaItems[k]);
			}

			// Sorted by rarity alone, highest first.
			EquipItems.Sort( (lh, rh) => 
				{
					return TGItemsTable.Instance.GetItem(rh.ItemIndex).Rarity.CompareTo(TGItemsTable.Instance.GetItem(lh.ItemIndex).Rarity);
				}
				);  
		}
		
		// Hides both detail panels so one opened earlier does not stay open over the new list.
		GroupHeroInfo.SetActive(false);
		GroupItemInfo.SetActive(false);

		Refresh();
	}

	public override void OnBack()
	{
		Hide();
		
		// The window is hidden first, then the top bar handles the back step.
		TGUITopBar.Instance.OnBackCallback();
	}

	public override void OnHome()
	{

	}

	/// <summary>
	/// Refresh uses the scout or gacha picked by the last Show, so Show must have run before any
	/// Restore.
	/// </summary>
	public override void Restore()
	{
		base.Restore();

		Refresh();
	}

	private void Refresh()
	{
		if(IsHeroGacha)
		{
			LabelTitle.text				= RelHeroScout.NameSID;
			
			// Group i fills rank row i, with Prob as a percent to two decimals: 0.05 becomes
			// "5.00%".
			for(int rankidx = 0; rankidx < RankProbGroups.Length; rankidx++)
			{
				if(RelHeroScout.ScoutGroups.Count > rankidx)
				{
					RankProbGroups[rankidx].SetActive(true);

					TGUtil.GetChild(RankProbGroups[rankidx].transform, "sprRank").GetComponent<UISprite>().spriteName	= TGUtil.GetRankIcon(RelHeroScout.ScoutGroups[rankidx].Rarity);
					TGUtil.GetChild(RankProbGroups[rankidx].transform, "lblProb").GetComponent<UILabel>().text			= (RelHeroScout.ScoutGroups[rankidx].Prob * 100.0f).ToString("0.00") + "%";
				}
				else
				{
					RankProbGroups[rankidx].SetActive(false);
				}
			}
		}
		else if(IsHeroGacha == false)
		{
			LabelTitle.text				= RelItemGacha.NameSID;

			for(int rankidx = 0; rankidx < RankProbGroups.Length; rankidx++)
			{
				if(RelItemGacha.GachaGroups.Count > rankidx)
				{
					RankProbGroups[rankidx].SetActive(true);
					
					TGUtil.GetChild(RankProbGroups[rankidx].transform, "sprRank").GetComponent<UISprite>().spriteName	= TGUtil.GetRankIcon(RelItemGacha.GachaGroups[rankidx].Rarity);
					TGUtil.GetChild(RankProbGroups[rankidx].transform, "lblProb").GetComponent<UILabel>().text			= (RelItemGacha.GachaGroups[rankidx].Prob * 100.0f).ToString("0.00") + "%";
				}
				else
				{
					RankProbGroups[rankidx].SetActive(false);
				}
			}
		}
		
		// Reposition runs after rows are switched on or off, so the shown rows close up.
		TGUtil.GetChild(transform, "Probs").GetComponent<UIGrid>().Reposition();
		
		ListView.Refresh();
	}

	/// <summary>
	/// Expects a JSON array of objects with characterindex, weight and scouttype. The timestamp and
	/// Clear come before parsing, so each call replaces the list.
	/// </summary>
	public static void UpdateGachaWeight(string Recv) {
		GachaWeightTime = Time.realtimeSinceStartup;
		GachaWeights.Clear();

		JsonData data = JsonMapper.ToObject(Recv);

		for (int i = 0; i < data.Count; i++) {
			GachaWeights.Add(new GachaWeight((int)data[i]["characterindex"], (int)data[i]["weight"], (int)data[i]["scouttype"]));
		}
	}

	public static void DelayPacketGachaWeight(System.Action action) {
		// When the data is 60 seconds old or less, action runs at once. Otherwise it runs in the
		// response callback, whatever suc is.
		if (Time.realtimeSinceStartup - GachaWeightTime > 60.0f) {
			TGPacketGachaWeight packet = new TGPacketGachaWeight();

			TGWWW.Instance.RequestHttp(packet,
			                           delegate(bool suc, JsonData recv) {
				if (recv.HasValue("gachaweight")) {
					// The field holds JSON text, which UpdateGachaWeight parses a second time;
					// without the field the weights and timestamp stay as they were.
					UpdateGachaWeight((string)recv["gachaweight"]);
				}

				if (action != null) {
					action();
				}
			}, true);
		} else {
			if (action != null) {
				action();
			}
		}
	}

	public static TGUIWndGachaInfo Instance
	{
		get { return (TGUIWndGachaInfo)s_Instance.Target; }
	}
}
