/*
 * Runs the post-battle victory window as a chain of coroutine steps. Each step shows one panel,
 * animates it, then waits for the player to close it before the next step runs. SetWinInfo stores
 * the gold and element token totals that the star and material steps read later. WinProcedure runs
 * the steps in a fixed order: stars, materials, special reward, hero growth, player rank,
 * formation exp and add-friend. All steps share IsCloseBtnClicked as their gate, and exp-style
 * bars move from a previous value to a new one over ExpGetDur, shaped by ExpGetCurve, while a
 * looping sound coroutine plays.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Component on the win window. Its panels are assigned as serialized fields, and the step
/// coroutines look up their children by name through TGUtil.GetChild, so renaming a child in the
/// prefab breaks the lookup that uses it.
/// </summary>
class TGWndWin : MonoBehaviour
{
	/// <summary>
	/// Each Clear*Step object is one panel of the sequence. HideSteps turns all nine of them off,
	/// and each step method then turns on only its own panel.
	/// </summary>
	public GameObject ClearStarStep;
	public GameObject ClearSpecialRewardStep;
	public GameObject ClearHeroStep;
	public GameObject ClearMaterialStep;
	public GameObject ClearGetNewMaterialStep;
	public GameObject ClearPlayerRankStep;
	public GameObject ClearPlayerRankRewardStep;
	public GameObject ClearFormationExpStep;
	public GameObject ClearAddFriendStep;
	/// <summary>
	/// Activated by SetWinInfo. The step panels are switched on and off inside it.
	/// </summary>
	public GameObject WinRoot;
	/// <summary>
	/// Length in seconds of every fill animation. processedTime / ExpGetDur gives the 0..1 input
	/// for ExpGetCurve. With a value of zero or less, the `processedTime &lt; ExpGetDur` loops end
	/// at once.
	/// </summary>
	public float ExpGetDur = 1.0f;
	/// <summary>
	/// Maps normalised time to the fraction of the gain shown. For example, a gain from 100 to 300
	/// exp with a curve value of 0.5 displays 100 + (int)(200 * 0.5) = 200.
	/// </summary>
	public AnimationCurve ExpGetCurve;
	/// <summary>
	/// Filled by the hero step with equipment whose level reached a multiple of ItemGetOver.LevelUp
	/// in this battle. After that phase closes, each entry gets its own level-up popup.
	/// </summary>
	List<TGEquipments.TGEquipmentData> GetNewOptEquips = new List<TGEquipments.TGEquipmentData>();

	/// <summary>
	/// Shared gate for every step. A step clears it, then loops a frame at a time until
	/// OnCloseBtnClicked, OnCancelAddFollow or the follow callback sets it.
	/// </summary>
	private bool IsCloseBtnClicked = false;
	/// <summary>
	/// Set only by the follow request callback in OnReqAddFollow. RefreshClearAddFriendStep reads
	/// it after the panel closes.
	/// </summary>
	private bool IsAddFriendSuccess = false;
	/// <summary>
	/// Hero exp and transcend animations pause after their first frame until this is true. The hero
	/// step sets it once the cards' drop-in tweens have been started.
	/// </summary>
	private bool HeroShowAnimFinished = false;
	/// <summary>
	/// Number of hero exp and transcend animations still running. Each one adds one at its start
	/// and removes one at its end, and the hero step will not close until this is back to zero.
	/// Friendship and item animations are not counted.
	/// </summary>
	private int animationCount = 0;

	/// <summary>
	/// A WeakReference does not keep the window reachable by itself, so Instance can return null
	/// after the object is gone.
	/// </summary>
	static WeakReference s_Instance = new WeakReference(null);
	
	/// <summary>
	/// Gold earned in this battle, set by SetWinInfo. It appears as "+N" on the star step and as
	/// the first material entry.
	/// </summary>
	int GetCrone = 0;
	
	/// <summary>
	/// Element tokens earned, set by SetWinInfo. Each positive one becomes a material entry. They
	/// also decide which stage token value goes on the raid bonus labels.
	/// </summary>
	int GetDarkToken = 0;
	int GetLightToken = 0;
	int GetFireToken = 0;
	int GetAquaToken = 0;
	int GetEarthToken = 0;
	
	/// <summary>
	/// Ignored while the add-friend panel is active. That step can only be closed by its own cancel
	/// or follow buttons.
	/// </summary>
	public void OnCloseBtnClicked()
	{
        if (ClearAddFriendStep.activeSelf)
            return;

		IsCloseBtnClicked = true;
	}

	/// <summary>
	/// Resets the window for a new result: it hides every panel, clears the close gate, shows the
	/// root, and stores the gold and token totals read by RefreshClearStarStep and
	/// RefreshClearMaterialStep. Reward items themselves are read later from TGRewardInfo.Instance.
	/// </summary>
	public void SetWinInfo(List<TGRewardItem> InRewardList,int InGold,int InSuperGodStone,
	                       int InDarkToken, int InLightToken, int InFireToken, int InAquaToken, int InEarthToken,
	                       float InClearTime)
	{
		HideSteps ();
		IsCloseBtnClicked = false;
		
		WinRoot.SetActive (true);
		
		RefreshClearStarStep ();
		
		// Stored in fields because the step coroutines run later under WinProcedure and read these
		// values then, not at the time of this call.
		GetCrone = InGold;
		
		GetDarkToken = InDarkToken;
		GetLightToken = InLightToken;
		GetFireToken = InFireToken;
		GetAquaToken = InAquaToken;
		GetEarthToken = InEarthToken;
	}

	/// <summary>
	/// Turns off every step panel that is currently active. Step methods call it before activating
	/// their own panel, so only one panel shows at a time.
	/// </summary>
	void HideSteps()
	{
		if(ClearStarStep.activeSelf) ClearStarStep.SetActive(false);
		if(ClearSpecialRewardStep.activeSelf) ClearSpecialRewardStep.SetActive(false);
		if(ClearHeroStep.activeSelf) ClearHeroStep.SetActive(false);
		if(ClearMaterialStep.activeSelf) ClearMaterialStep.SetActive(false);
		if(ClearGetNewMaterialStep.activeSelf) ClearGetNewMaterialStep.SetActive(false);
		if(ClearPlayerRankStep.activeSelf) ClearPlayerRankStep.SetActive(false);
		if(ClearPlayerRankRewardStep.activeSelf) ClearPlayerRankRewardStep.SetActive(false);
		if(ClearFormationExpStep.activeSelf) ClearFormationExpStep.SetActive(false);
		if(ClearAddFriendStep.activeSelf) ClearAddFriendStep.SetActive(false);
	}

	/// <summary>
	/// First step: shows the stage name, difficulty, gold gained and the three clear stars. It ends
	/// at once inside an instance dungeon, in raid mode, or when the panel is not set. Stars held
	/// before the battle appear instantly. Each star earned in this battle then pops in one after
	/// another with sound, a scale tween and an effect. The step then waits for close.
	/// </summary>
	IEnumerator RefreshClearStarStep()
	{
		if (TGMasterLocationInfo.Instance.IsInInsDungeon ||
		    TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID || ClearStarStep == null)
						yield break;
		
		ClearStarStep.SetActive (true);
		
		// In raid mode the name is cut at the first '(' and everything from there on is dropped;
		// for example "Keep (Abyss)" becomes "Keep ".
		string stagename = TGStagesTable.Instance.GetStageName(TGBattleStageManager.Instance.stage.Index);
		if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
		{
			stagename = stagename.Split('(')[0]; 
		}

		TGUtil.GetChild (ClearStarStep.transform, "lbl_stagename").GetComponent<UILabel> ().text = stagename;
		
		if (TGStagesTable.Instance.GetStage (TGBattleStageManager.Instance.stage.Index) != null) 
		{
			// In raid mode the label is "Diff" followed by the difficulty enum name, such as
			// "DiffHero". Otherwise it is the enum name alone.
			string diffstr = TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID ? "Diff" : "";
			diffstr = diffstr + TGStagesTable.Instance.GetStage (TGBattleStageManager.Instance.stage.Index).Difficulty.ToString ();
			TGUtil.GetChild (ClearStarStep.transform, "lbl_stagerank").GetComponent<UILabel> ().text = diffstr;

			UISprite sprite = TGUtil.GetChild (ClearStarStep.transform, "deco (1)").GetComponent<UISprite>();
			// In raid mode one of four difficulty title sprites is picked. A difficulty outside
			// those four cases leaves the sprite as it was, and non-raid stages always use
			// UI_title_1.
			if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
			{
				switch (TGStagesTable.Instance.GetStage (TGBattleStageManager.Instance.stage.Index).Difficulty)
				{
				case TGEnums.DungeonDifficulty.Easy :
					sprite.spriteName = "UI_title_difficulty_1";
					break;
				case TGEnums.DungeonDifficulty.Hero :
					sprite.spriteName = "UI_title_difficulty_2";
					break;
				case TGEnums.DungeonDifficulty.Abyss :
					sprite.spriteName = "UI_title_difficulty_3";
					break;
				case TGEnums.DungeonDifficulty.Legend :
					sprite.spriteName = "UI_title_difficulty_4";
					break;
				}
			}
			else
			{
				sprite.spriteName = "UI_title_1";
			}
		}

        TGUtil.GetChild(ClearStarStep.transform, "lbl_getcrone").GetComponent<UILabel>().text = "+" + GetCrone.ToString();

		// Expects children Star1..Star3 under the panel, each with a Ui_ClearStar effect child.
		// The two arrays are indexed in step with each other.
		GameObject[] Stars = new GameObject[3];
		GameObject[] StarsEffect = new GameObject[3];

		for (int i = 0;i < 3;i++)
		{
			Stars [i] = TGUtil.GetChild (ClearStarStep.transform, "Star" + (i + 1).ToString ());
			StarsEffect [i] = TGUtil.GetChild (Stars [i].transform, "Ui_ClearStar");
		}

		// BeforeAchivements holds the stars earned before this battle. Those stars show with no
		// animation, and every effect starts hidden so only new stars play it.
		for (int i = 0;i < 3;i++)
		{
            if (TGBattle.Instance.BeforeAchivements[i])
            {
                Stars[i].SetActive(true);
            }
            else
            {
                Stars[i].SetActive(false);
            }

			StarsEffect[i].SetActive(false);
		}
		
		// With no stage info the stars stay as they were before the battle and nothing animates.
		TGStageInfos.TGStageInfo stageInfo = TGStageInfos.Instance.GetStageInfo (TGBattleStageManager.Instance.stage.Index);
		if (stageInfo != null) 
		{
			for (int i = 0; i < 3; i++)
			{
                // A star counts as new when the stage now has that achievement but the star is
                // still hidden, meaning it was not held before the battle.
                if (stageInfo.Achivement [i] && (!Stars[i].activeSelf))
                {
                    TGSoundManager.Instance.PlayBattleSound(1059);
                    Stars[i].SetActive(true);
					
					// Starts at three times size and shrinks to 1.4 over 0.2 s. ignoreTimeScale is
					// false, so the tween follows Time.timeScale.
					Stars [i].transform.localScale = Vector3.one * 3.0f;
					UITweener tweener = TweenScale.Begin (Stars [i], 0.2f, Vector3.one * 1.4f);
					tweener.ignoreTimeScale = false;
					tweener.method = UITweener.Method.EaseIn;

					// The 0.65 s pause lets each star finish landing before the next one starts,
					// so new stars appear one at a time.
					yield return TGUtil.GetWaitForSeconds(0.65f);

					TweenScale.Begin (Stars [i], 0.05f, Vector3.one * 1.4f);
					StarsEffect[i].SetActive(true);
				}
			}
		}


		// Blocks WinProcedure until the close button is pressed.
		while (!IsCloseBtnClicked)
			yield return new WaitForEndOfFrame ();

	}

	/// <summary>
	/// Shows the single special reward held in TGRewardInfo, or nothing when SpecialRewardIndex is
	/// -1. A hero reward fills the ItemEquip card from the character tables. An item reward uses
	/// ItemEquip for equipment and ItemSlot for anything else. The card then opens vertically over
	/// 0.1 s and waits for close.
	/// </summary>
	IEnumerator RefreshClearSpecialRewardStep()
	{
		HideSteps();
		if(TGRewardInfo.Instance.SpecialRewardIndex == -1) yield break;

		ClearSpecialRewardStep.SetActive(true);

		GameObject root = TGUtil.GetChild (ClearSpecialRewardStep.transform, "root");
		GameObject itemequip = TGUtil.GetChild (root.transform, "ItemEquip");
		GameObject itemslot = TGUtil.GetChild (root.transform, "ItemSlot");

		GameObject target = null;
		// SpecialRewardType is a string, so it is compared with the name of the Hero enum value.
		if (TGRewardInfo.Instance.SpecialRewardType == TGEnums.LoginRewardType.Hero.ToString())
		{
			TGCharsTable.Character heroTable = TGCharsTable.Instance.GetCharacter(TGRewardInfo.Instance.SpecialRewardIndex);
			if(heroTable != null)
			{
				target = itemequip;
				itemequip.SetActive(true);
				itemslot.SetActive(false);

				TGUtil.GetChild(target.transform, "ItemRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(heroTable.Rarity);
				TGUtil.GetChild(target.transform, "lblStat").GetComponent<UILabel>().text = heroTable.NameSID;
				TGUtil.GetChild(target.transform, "lblOwner").GetComponent<UILabel>().text = "";
				// The square icon is loaded by path from the character prefab's IconSquare entry.
				TGUtil.GetChild(target.transform, "sprItemIcon").GetComponent<UITexture>().mainTexture = TGLoader.Load("Textures/Character_Icon/Character_Icon_Square/"+ TGCharprefabsTable.Instance.GetCharPrefab(heroTable.CharPrefab).IconSquare) as Texture;
				// The NEW badge follows the owned hero's New flag. The hero looked up by index is
				// used directly, without a null check.
				if (TGHeroes.Instance.GetHeroByIndex(heroTable.Index).New)
				{
					TGUtil.GetChild(target.transform, "sprNew").SetActive(true);
				}
				else
				{
					TGUtil.GetChild(target.transform, "sprNew").SetActive(false);					
				}
			}
		}
		else
		{
			TGItemsTable.Item itemTable = TGItemsTable.Instance.GetItem(TGRewardInfo.Instance.SpecialRewardIndex);

			if(itemTable != null)
			{

				if (itemTable.Type == TGEnums.ItemTypes.Equipment)
				{
					target = itemequip;
					itemequip.SetActive (true);
					itemslot.SetActive (false);
				}
				else
				{
					target = itemslot;
					itemequip.SetActive (false);
					itemslot.SetActive (true);
				}

				// Rarity 0 hides the rank frame instead of picking an icon.
				if(itemTable.Rarity == 0)
				{
					TGUtil.GetChild(target.transform, "ItemRank").gameObject.SetActive(false);
				}
				else
				{
					TGUtil.GetChild(target.transform, "ItemRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(itemTable.Rarity);
				}
				TGUtil.GetChild(target.transform, "lblStat").GetComponent<UILabel>().text = itemTable.NameSID;
				// The owner label is reused here as a count, for example "X3".
				TGUtil.GetChild(target.transform, "lblOwner").GetComponent<UILabel>().text = "X" + TGRewardInfo.Instance.SpecialRewardCount.ToString();
				TGUtil.GetChild(target.transform, "sprItemIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(itemTable.Icon);
				TGUtil.GetChild(target.transform, "sprNew").SetActive(false);
			}
		}

		
		// Flattening the y scale to 0 and tweening it to 1 makes the card unfold vertically.
		root.transform.localScale = new Vector3(1.0f,0.0f,1.0f);
		UITweener tweener = TweenScale.Begin (root, 0.1f, Vector3.one);
		IsCloseBtnClicked = false;
		tweener.ignoreTimeScale = false;
		tweener.method = UITweener.Method.EaseOut;
		
		yield return TGUtil.GetWaitForSeconds(0.1f);
		
		// The gate is cleared again after the 0.1 s wait, so a click made while the card is still
		// opening does not close it.
		IsCloseBtnClicked = false;
		while (!IsCloseBtnClicked)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
	}

	/// <summary>
	/// Hero growth step, skipped in raid mode. It fills one card per party hero, leaving no gaps.
	/// When the stage grants hero exp, the cards drop in and exp or transcend bars animate.
	/// Friendship bars then animate for every card. After close, and once the counted animations
	/// end, transcend-open and biography-open popups appear one by one. If any hero has equipment,
	/// the cards switch to item boxes with item exp bars, then to equipment level-up popups, and
	/// finally slide off screen.
	/// </summary>
	IEnumerator RefreshClearHeroStep()
	{
		if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
			yield break;

		IsCloseBtnClicked = false;
		HideSteps();

		int partyid = TGMasterInfos.Instance.CurrentParty;
        
		// Every per-card array has MaxMember - 1 entries. Index i refers to the child named
		// "Hero{i+1}".
		GameObject[] HeroObjects = new GameObject[TGGlobal.MaxMember - 1];

		GameObject[] HeroExpGrp = new GameObject[TGGlobal.MaxMember - 1];
		GameObject[] HeroTExpGrp = new GameObject[TGGlobal.MaxMember - 1];
		GameObject[] HeroNext = new GameObject[TGGlobal.MaxMember - 1];
		GameObject[] HeroNextValue = new GameObject[TGGlobal.MaxMember - 1];
		GameObject[] ItemBoxGrp = new GameObject[TGGlobal.MaxMember - 1];
		GameObject[] FriendshipGrp = new GameObject[TGGlobal.MaxMember - 1];
		TGUICharIllust[] CharIllusts = new TGUICharIllust[TGGlobal.MaxMember - 1];
		
		UISprite[] SprExpGuage = new UISprite[TGGlobal.MaxMember - 1];
		UISprite[] SprTExpGuage = new UISprite[TGGlobal.MaxMember - 1];
		UISprite[] SprLeaders = new UISprite[TGGlobal.MaxMember - 1];
		UISprite[] SprJobIcons = new UISprite[TGGlobal.MaxMember - 1];
		UISprite[] SprAttributeIcons = new UISprite[TGGlobal.MaxMember - 1];
		UISprite[] SprLevelUp = new UISprite[TGGlobal.MaxMember - 1];
		UISprite[] SprTLevelUp = new UISprite[TGGlobal.MaxMember - 1];
		UISprite[] SprHeroRank = new UISprite[TGGlobal.MaxMember - 1];
		
		UILabel[] LblLevel = new UILabel[TGGlobal.MaxMember - 1];
		UILabel[] LblTLevel = new UILabel[TGGlobal.MaxMember - 1];
		UILabel[] LblHeroName = new UILabel[TGGlobal.MaxMember - 1];
		UILabel[] LblHeroEXP = new UILabel[TGGlobal.MaxMember - 1];
		UILabel[] LblHeroTEXP = new UILabel[TGGlobal.MaxMember - 1];
        
		GameObject[] SprFormation = new GameObject[TGGlobal.MaxMember - 1];
		GameObject[] SprFormationNotMatch = new GameObject[TGGlobal.MaxMember - 1];
		GameObject[] SprForamtionBG = new GameObject[TGGlobal.MaxMember - 1];
		GameObject[] FormationRoot = new GameObject[TGGlobal.MaxMember - 1];

		TGHeroes.TGHeroSlot[] Heroes = new TGHeroes.TGHeroSlot[TGGlobal.MaxMember - 1];


		for (int i = 0; i < HeroObjects.Length; i++)
		{
			HeroObjects[i] = TGUtil.GetChild(ClearHeroStep.transform, "Hero" + (i + 1).ToString());

			HeroExpGrp[i] = TGUtil.GetChild(HeroObjects[i].transform, "grpHeroExp");
			HeroTExpGrp[i] = TGUtil.GetChild(HeroObjects[i].transform, "grpTHeroExp");
			HeroNext[i] = TGUtil.GetChild(HeroObjects[i].transform, "lbl_next");
			HeroNextValue[i] = TGUtil.GetChild(HeroObjects[i].transform, "lbl_nextValue");
			ItemBoxGrp[i] = TGUtil.GetChild(HeroObjects[i].transform, "ItemBoxes");
			FriendshipGrp[i] = TGUtil.GetChild(HeroObjects[i].transform, "grpExp","grp_Friendship");
			CharIllusts[i] = TGUtil.GetChild(HeroObjects[i].transform, "charIllust").GetComponent<TGUICharIllust>();
			
			SprExpGuage[i] = TGUtil.GetChild(HeroExpGrp[i].transform, "sprExpGuage").GetComponent<UISprite>();
			LblHeroEXP[i] = TGUtil.GetChild(HeroExpGrp[i].transform, "lbl_Exp").GetComponent<UILabel>();
			
			SprTExpGuage[i] = TGUtil.GetChild(HeroTExpGrp[i].transform, "sprExpGuage").GetComponent<UISprite>();
			LblHeroTEXP[i] = TGUtil.GetChild(HeroTExpGrp[i].transform, "lbl_texp").GetComponent<UILabel>();
			
			SprJobIcons[i] = TGUtil.GetChild(HeroObjects[i].transform, "sprJobIcon").GetComponent<UISprite>();
			SprAttributeIcons[i] = TGUtil.GetChild(HeroObjects[i].transform, "sprAttribute").GetComponent<UISprite>();
			SprLevelUp[i] = TGUtil.GetChild(HeroObjects[i].transform, "Levelup").GetComponent<UISprite>();
			SprTLevelUp[i] = TGUtil.GetChild(HeroObjects[i].transform, "TLevelup").GetComponent<UISprite>();
			SprHeroRank[i] = TGUtil.GetChild(HeroObjects[i].transform, "sprHeroRank").GetComponent<UISprite>();

			LblLevel[i] = TGUtil.GetChild(HeroObjects[i].transform, "lbl_lv").GetComponent<UILabel>();
			LblTLevel[i] = TGUtil.GetChild(HeroTExpGrp[i].transform, "lbl_transcendlevel").GetComponent<UILabel>();
			LblHeroName[i] = TGUtil.GetChild(HeroObjects[i].transform, "lbl_heroname").GetComponent<UILabel>();
			SprLeaders[i] = TGUtil.GetChild(HeroObjects[i].transform, "Leader").GetComponent<UISprite>();
			SprFormation[i] = TGUtil.GetChild(HeroObjects[i].transform, "spr_formation");
			SprFormationNotMatch[i] = TGUtil.GetChild(HeroObjects[i].transform, "spr_formation_not_match");
			SprForamtionBG[i] = TGUtil.GetChild(HeroObjects[i].transform, "spr_formationback");
			FormationRoot[i] = TGUtil.GetChild(HeroObjects[i].transform, "formation_pos");
			FormationRoot[i].SetActive(false);
			SprLevelUp[i].gameObject.SetActive(false);
			SprTLevelUp[i].gameObject.SetActive(false);
		}
	
		// All cards start hidden. Only the cards given a hero in the next loop are turned on
		// again.
		for (int i = 0; i < HeroObjects.Length; i++)
		{
			HeroObjects[i].SetActive(false);
		}
		
		// The spacing comes from the prefab layout: the third card is taken as the centre and the
		// step between the second and third cards as the gap. For example, if card 2 is at x =
		// -200 and card 3 at x = 0, the gap is 200.
		Vector3 HeroCenterPos = HeroObjects[2].transform.localPosition;
		Vector3 HeroGap = HeroCenterPos - HeroObjects[1].transform.localPosition;
		// The next free card. Party slots with id 0, and ids with no hero, are skipped, so cards
		// stay contiguous while i still indexes the party for leader and formation lookups.
		int UISlotID = 0;
		
		List<long> curMembers = new List<long>();
		TGMasterInfos.PartyInfo partyInfo = TGMasterInfos.Instance.GetPartyInfo(partyid);
		TGFormationsTable.Formation formation = TGFormationsTable.Instance.GetFormation(partyInfo.PartyFormation);
		
		curMembers.AddRange(partyInfo.PartyMembers);
		HeroShowAnimFinished = false;
		
		for (int i = 0; i < curMembers.Count; i++)
		{
			// A party member id of 0 is an empty slot.
			if (curMembers[i] == 0)
				continue;
			
			TGHeroes.TGHeroSlot ASlot = TGHeroes.Instance.GetHero(curMembers[i]);
			if (ASlot != null)
			{
				Heroes [UISlotID] = ASlot;
				
				CharIllusts[UISlotID].mainTexture = null;
				HeroObjects[UISlotID].SetActive(true);
				HeroExpGrp[UISlotID].SetActive(false);
				HeroTExpGrp[UISlotID].SetActive(false);
				FriendshipGrp[UISlotID].SetActive(false);
				ItemBoxGrp[UISlotID].SetActive(false);

				TGCharprefabsTable.CharPrefab charPrefab = TGCharprefabsTable.Instance.GetCharPrefab(ASlot.CharacterInfo.Table.CharPrefab);
				TGUtil.SetIllustImage(CharIllusts[UISlotID], charPrefab, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE, false);
				SprJobIcons[UISlotID].spriteName = TGUtil.GetJobIcon(ASlot.CharacterInfo.Table.Job);
				SprAttributeIcons[UISlotID].spriteName = TGUtil.GetAttrIcon(ASlot.CharacterInfo.Attribute);
				SprHeroRank[UISlotID].spriteName = TGUtil.GetRankIcon(ASlot.CharacterInfo.Table.Rarity);
				LblHeroName[UISlotID].text = ASlot.CharacterInfo.Table.NameSID;
				LblLevel[UISlotID].text = ASlot.CharacterInfo.LevelString;
				// The leader is compared with the party index i, not the card index, because
				// skipped empty slots make the two differ.
				SprLeaders[UISlotID].enabled = partyInfo.Leader == i;
				// GetSlotIndex(i) is a cell of the 3x3 formation grid: /3 gives the row and %3 the
				// column; for example, slot 5 is row 1, column 2. If the hero cannot fight in that
				// cell's job, the mismatch marker shows and the background sprite changes.
				if (!ASlot.CharacterInfo.IsAvailableBattle (formation.Rows[partyInfo.GetSlotIndex(i)/3].Cols[partyInfo.GetSlotIndex(i)%3].Job)) {	
					SprFormationNotMatch [UISlotID].SetActive (true);	
					SprForamtionBG[UISlotID].GetComponent<UISprite>().spriteName = "UI_Icon_collar_7";
				} else {
					SprFormation [UISlotID].SetActive (true);
				}
				
				FormationRoot[UISlotID].SetActive(true);
				SetFormation(FormationRoot[UISlotID], i);
				
				UISlotID++;
			}
		}
		
		// Waits one frame after the cards are filled before the panel is shown.
		yield return new WaitForEndOfFrame ();
		
		ClearHeroStep.SetActive (true);
		
		TGStagesTable.Stage Stage = TGStagesTable.Instance.GetStage(TGBattleStageManager.Instance.stage.Index);
		List<long> NewMaxHeroes = new List<long>();
		
		// Reset here because the hero exp and transcend animations started below add to it, and
		// the close wait checks it.
		animationCount = 0;

		// Ensures that only the first animated exp bar starts the looping exp sound and stops it
		// again. It also stops the friendship loop from starting a second sound.
		bool isHeroSound = false;

		// When the stage gives no hero exp, the cards keep their prefab positions and only the
		// friendship phase runs.
		if ( Stage.HeroExp > 0 )
		{
			// Centres the row of filled cards on HeroCenterPos. For 3 cards with the centre at x =
			// 0 and a gap of 200: 0 - 300 + 100 = -200, so the cards sit at -200, 0 and 200. They
			// start at DefaultScreenHeight and tween down.
			Vector3 StartPos = HeroCenterPos - (float)UISlotID * HeroGap * 0.5f + HeroGap * 0.5f;
			for (int i = 0; i < UISlotID; i++)
			{
				HeroObjects[i].transform.localPosition = new Vector3(StartPos.x + HeroGap.x * i,TGGlobal.DefaultScreenHeight, 0.0f);
			}
			
			for (int i = 0; i < HeroObjects.Length; i++)
			{
				if (Heroes[i] == null) continue;
				
				HeroExpGrp[i].gameObject.SetActive(true);
				TGHeroes.TGHeroSlot ASlot = Heroes[i];

				if (ASlot != null)
				{
					// Built from the hero's info, then has this battle's exp and transcend exp
					// taken away, so the checks below judge the hero's state as it was before the
					// battle.
					TGCharacterInfo TempCharacterInfo = new TGCharacterInfo(ASlot.CharacterInfo);
					TempCharacterInfo.Exp = TempCharacterInfo.Exp - ASlot.CharacterInfo.CurrentGetExp;
					TempCharacterInfo.TExp = TempCharacterInfo.TExp - ASlot.CharacterInfo.CurrentGetTExp;
					
					// Before the battle the hero could not yet gain transcend exp. At max level
					// with promotion possible, or with fewer limit breaks (Upgrade) than
					// CharGetOver.MaxCount, no bar shows. Otherwise the normal bar shows the exp
					// gained and the exp still needed to reach ExpMax.
					if (!TempCharacterInfo.IsCanGetTranscendExp())
					{
						if (TempCharacterInfo.Level == TempCharacterInfo.MaxLevel
						    && (TempCharacterInfo.Table.Promoting.isPromotable || TempCharacterInfo.Upgrade < TGEconomyconstsTable.Instance.MainConsts.CharGetOver.MaxCount))
						{
							HeroExpGrp[i].SetActive(false);
							HeroTExpGrp[i].SetActive(false);
							HeroNext[i].SetActive(false);
							HeroNextValue[i].SetActive(false);
						}
						else
						{
							HeroExpGrp[i].SetActive(true);
							HeroTExpGrp[i].SetActive(false);
							HeroNext[i].SetActive(true);
							HeroNextValue[i].SetActive(true);

							LblHeroEXP[i].text = ASlot.CharacterInfo.CurrentGetExp.ToString();
							HeroNextValue[i].GetComponent<UILabel>().text = (ASlot.CharacterInfo.ExpMax - ASlot.CharacterInfo.Exp).ToString();
							
							if (!isHeroSound) {
								isHeroSound = true;
								PlayEXPSound ();
								StartCoroutine(StartCharLvUpAnim(ASlot, SprExpGuage[i], LblLevel[i], SprLevelUp[i], true));
							} else {
								StartCoroutine(StartCharLvUpAnim(ASlot, SprExpGuage[i], LblLevel[i], SprLevelUp[i], false));
							}

						}
					} else
					{
						// Before the battle the hero could already gain transcend exp, so the
						// transcend bar animates. Its group and the next-level labels show only
						// when Table.OverlapItem is true.
						HeroExpGrp[i].SetActive(false);
						HeroTExpGrp[i].SetActive(ASlot.CharacterInfo.Table.OverlapItem);
						HeroNext[i].SetActive(ASlot.CharacterInfo.Table.OverlapItem);
						HeroNextValue[i].SetActive(ASlot.CharacterInfo.Table.OverlapItem);
						
						LblHeroTEXP[i].text = ASlot.CharacterInfo.CurrentGetTExp.ToString();
						HeroNextValue[i].GetComponent<UILabel>().text = (ASlot.CharacterInfo.TExpMax - ASlot.CharacterInfo.TExp).ToString();
						
						StartCoroutine(StartCharTranscendLvUpAnim(ASlot, SprTExpGuage[i], LblTLevel[i], SprTLevelUp[i]));
					}
					
					// Heroes that gained normal exp and can now take transcend exp are queued.
					// Each one gets a transcend-open popup after this panel closes.
					if (ASlot.CharacterInfo.CurrentGetExp > 0 && ASlot.CharacterInfo.IsCanGetTranscendExp())
					{
						NewMaxHeroes.Add(Heroes[i].SpawnID);
					}
				}
			}
			
			for (int i = 0; i < UISlotID; i ++)
			{
				// Each card drops into place over 0.1 s, and each starts 0.05 s after the card
				// before it.
				UITweener tweener = TweenPosition.Begin(HeroObjects[i], 0.1f, StartPos + HeroGap * i);
				tweener.ignoreTimeScale = false;
				tweener.delay = i * 0.05f;
				tweener.method = UITweener.Method.EaseOut;
			}
			
			// Set right after the tweens start, not when they end. The exp animations waiting on
			// this flag resume on their next frame.
			HeroShowAnimFinished = true;
			
			IsCloseBtnClicked = false;
		}
		
		List<long> NewBiographyOpenChars = new List<long>();
		bool isFriendshipSound = false;

		// Friendship bars animate for every filled card. The looping sound plays only when no exp
		// sound started, and only for the first card checked whose friendship is below Max.
		for (int i = 0; i < HeroObjects.Length; i++)
		{
			if (Heroes[i] == null) continue;
			
			FriendshipGrp[i].SetActive(true);
			UISprite friendshipGuage = TGUtil.GetChild(FriendshipGrp[i].transform, "sprFriendship").GetComponent<UISprite>();
			UILabel friendshipLabel = TGUtil.GetChild(FriendshipGrp[i].transform, "lblFriendshipNum").GetComponent<UILabel>();

			if (!isHeroSound && !isFriendshipSound) 
			{
				int startFriendship = Heroes[i].CharacterInfo.FriendShip - Heroes[i].CharacterInfo.CurrentGetFriendShip;
				int endFriendship = Heroes[i].CharacterInfo.FriendShip;
				
				// The full difference is added back, so curExp equals the current friendship. For
				// example, a start of 80 and an end of 100 give 100, and isMax compares that with
				// Friendship.Max.
				int curExp = startFriendship + (int)((float)(endFriendship - startFriendship));
				bool isMax = curExp == TGEconomyconstsTable.Instance.MainConsts.Friendship.Max;
				
				if (!isMax ) {
					isFriendshipSound = true;
					StartCoroutine(StartCharFriendShipUpAnim(Heroes[i], friendshipGuage, friendshipLabel, true));
				} else {
		            StartCoroutine(StartCharFriendShipUpAnim(Heroes[i], friendshipGuage, friendshipLabel, false));
				}
			} else {
		        StartCoroutine(StartCharFriendShipUpAnim(Heroes[i], friendshipGuage, friendshipLabel, false));
			}
			
			// A biography opens when a start condition's FriendShip percentage lies in (before,
			// now]. For example, with Max 1000, friendship 560 gives 56 and a gain of 80 gives 8,
			// so a threshold of 50 qualifies because 48 < 50 <= 56. A condition without the key
			// reads -1.
			if (Heroes[i].CharacterInfo.CurrentGetFriendShip > 0)
			{
				TGQuest BiographyQuest = Heroes[i].BiographyQuest;
				if (BiographyQuest != null)
				{
					TGEventElementCondition ClosestCondition = Heroes[i].ClosestCondition;
					if (ClosestCondition != null)
					{
						int curFriendShip = Heroes[i].CharacterInfo.FriendShip * 100 / TGEconomyconstsTable.Instance.MainConsts.Friendship.Max;
						int GetFriendShip = Heroes[i].CharacterInfo.CurrentGetFriendShip * 100 / TGEconomyconstsTable.Instance.MainConsts.Friendship.Max;
						for (int q = 0; q < BiographyQuest.BiographyStartConditions.Count;q++)
						{
							if (BiographyQuest.BiographyStartConditions[q].GetInt("FriendShip", -1) <= curFriendShip 
								&& BiographyQuest.BiographyStartConditions[q].GetInt("FriendShip", -1) > (curFriendShip - GetFriendShip))
							{
								NewBiographyOpenChars.Add(Heroes[i].SpawnID);
								break;
							}
						}
					}
				}
			}
		}
		
		IsCloseBtnClicked = false;
		// Closing needs both a click and the end of every counted exp and transcend animation. A
		// click made early stays set until the animations finish.
		while (!IsCloseBtnClicked || animationCount != 0)
			yield return TGUtil.WaitForEndOfFrame;
		
		// Popups open one at a time. Each loop waits while the window instance does not exist yet
		// or is still showing.
		for (int i = 0; i < NewMaxHeroes.Count; i++)
		{
			TGWndOpenHelper.Instance.ShowNewTranscendOpen(NewMaxHeroes[i]);
			
			while(TGUIWndNewTranscendOpen.Instance == null || TGUIWndNewTranscendOpen.Instance.IsShow())
				yield return null;
		}

		for (int i = 0; i < NewBiographyOpenChars.Count; i++)
		{
			TGWndOpenHelper.Instance.ShowNewBiographyOpen(NewBiographyOpenChars[i]);
			
			while(TGUIWndNewBiographyOpen.Instance == null || TGUIWndNewBiographyOpen.Instance.IsShow())
				yield return null;
		}
		
		// When no card's hero has any equipped item id, the step ends here, skipping the item
		// phase and the slide-out.
		bool hasItem = false;
		for (int i = 0; i < HeroObjects.Length; i++)
		{
			if (Heroes[i] == null) continue;
			
			for (int iti = 0; iti < Heroes[i].CharacterInfo.EquipItems.Length; iti++)
			{
				if (Heroes[i].CharacterInfo.EquipItems[iti].ItemID != 0)
				{
					hasItem = true;
					break;
				}
			}
			
			if (hasItem) break;
		}
		
		if (!hasItem)
			yield break;
		
		IsCloseBtnClicked = false;
		
		GetNewOptEquips.Clear();
		// Level interval at which an equipment level-up popup is queued.
		int itemLevelGap = TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.LevelUp;
		
		bool isItemSound = false;		
		// Clears every card's level-up marks and exp and friendship groups so only item boxes
		// show. Cards without a hero stay empty.
		for (int i = 0; i < HeroObjects.Length; i++)
		{
			SprLevelUp[i].gameObject.SetActive(false);
			SprTLevelUp[i].gameObject.SetActive(false);
			 
			FriendshipGrp[i].SetActive(false);
			HeroExpGrp[i].SetActive(false);
			HeroTExpGrp[i].SetActive(false);
			HeroNext[i].SetActive(false);
			HeroNextValue[i].SetActive(false);
			if (Heroes[i] == null) continue;
			ItemBoxGrp[i].SetActive(true);
			
			for (int iti = 0; iti < Heroes[i].CharacterInfo.EquipItems.Length; iti++)
			{
				// Every item box starts hidden. Only equipped slots with known equipment data are
				// shown again.
				TGUtil.GetChild(ItemBoxGrp[i].transform, "Item_box" + (iti + 1).ToString()).SetActive(false);
			}
			
			int CurItemIndex = 0;
			for (int iti = 0; iti < Heroes[i].CharacterInfo.EquipItems.Length; iti++)
			{
				if (Heroes[i].CharacterInfo.EquipItems[iti].ItemID != 0)
				{
					TGEquipments.TGEquipmentData itemData = TGEquipments.Instance.FindItem(Heroes[i].CharacterInfo.EquipItems[iti].ItemID);
					
					if (itemData != null)
					{
						// PrevExp is the item's exp before the battle and Exp its current exp. The
						// animation runs between these two values.
						int curLv = TGUtil.GetItemLevelFromExp(itemData.ItemTable, itemData.PrevExp);
						int lastLv = TGUtil.GetItemLevelFromExp(itemData.ItemTable, itemData.Exp);
						
						// Queues a popup when the new level is at most 30, differs from the old
						// one and is a multiple of the gap. With a gap of 10, 9→10 and 28→30
						// qualify, but 8→11 does not.
						if (lastLv <= 30 && curLv != lastLv && lastLv % itemLevelGap == 0)
						{
							GetNewOptEquips.Add(itemData);
						}
						
						// Boxes fill from the last one downward. With MaxEquipPartsNum 4, the
						// first equipped item uses Item_box4, the next Item_box3, and so on.
						GameObject ItemBox = TGUtil.GetChild(ItemBoxGrp[i].transform, "Item_box" + (TGGlobal.MaxEquipPartsNum - CurItemIndex).ToString());
						ItemBox.SetActive(true);

						TGUtil.GetChild(ItemBox.transform, "ItemRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(itemData.ItemTable.Rarity);
						TGUtil.GetChild(ItemBox.transform, "sprItemIcon").GetComponent<UITexture>().mainTexture	= TGUtil.GetCommonItemIconTexture(itemData.ItemTable.Icon);
						
						// An item already at max level before the battle shows "MAX", compared
						// without regard to case, and is not allowed to start the sound.
						bool isMax = TGUtil.GetItemLevelString(itemData.ItemTable, itemData.PrevExp, itemData.MaxLevel).ToUpper().Equals("MAX");

						// Only the first item not at max drives the looping sound; every other
						// item animates silently.
						if (!isMax && !isItemSound)
						{
							isItemSound = true;
							StartCoroutine(StartItemLvUpAnim(itemData,TGUtil.GetChild(ItemBox.transform, "sprFriendship").GetComponent<UISprite>(),
							                                 TGUtil.GetChild(ItemBox.transform, "lblOwner").GetComponent<UILabel>(), true));  
						}
						else
						{
							StartCoroutine(StartItemLvUpAnim(itemData,TGUtil.GetChild(ItemBox.transform, "sprFriendship").GetComponent<UISprite>(),
							                                 TGUtil.GetChild(ItemBox.transform, "lblOwner").GetComponent<UILabel>(), false));  													
						}
						
						CurItemIndex++;
					}
				}
			}
		}
		
		while (!IsCloseBtnClicked)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		// Level-up popups for queued equipment, each waiting until the previous one has closed.
		for (int i = 0 ;i < GetNewOptEquips.Count;i++)
		{
			TGWndOpenHelper.Instance.ShowEquipLevelUp(GetNewOptEquips[i],false);
			while(TGUIWndEquipLevelUp.Instance == null || TGUIWndEquipLevelUp.Instance.IsShow())
			{
				yield return null;
			}
		}
		
		// Cards slide down off screen over 0.2 s, each 0.08 s after the one before, then the step
		// pauses 0.2 s before returning.
		for (int i = 0; i < UISlotID; i ++)
		{
			Vector3 StartPos = HeroCenterPos - (float)UISlotID * HeroGap * 0.5f + HeroGap * 0.5f;
			UITweener tweener = TweenPosition.Begin(HeroObjects[i], 0.2f, new Vector3(StartPos.x + HeroGap.x * i,- TGGlobal.DefaultScreenHeight, 0.0f));
			tweener.ignoreTimeScale = false;
			tweener.method = UITweener.Method.EaseOut;
			
			yield return TGUtil.GetWaitForSeconds(0.08f);
		}
		
		yield return TGUtil.GetWaitForSeconds(0.2f);
	}
	
	/// <summary>
	/// Animates one hero's level label and exp bar from the exp held before the battle to the
	/// current exp, and shows the level-up mark once the level changes. processedTime is clamped so
	/// the last frame evaluates the curve at exactly 1. The fill is relative to the current level's
	/// range; for example, ExpMin 100, ExpMax 300 and exp 250 give 0.75. Only the call with isplay
	/// set stops the sound.
	/// </summary>
	IEnumerator StartCharLvUpAnim(TGHeroes.TGHeroSlot ASlot, UISprite lvExpGuage, UILabel lvLabel, UISprite LevelUpMark, bool isplay)
	{
		animationCount ++;
		
		int startExp = ASlot.CharacterInfo.Exp - ASlot.CharacterInfo.CurrentGetExp;
		int endExp = ASlot.CharacterInfo.Exp;
		int oriLv = ASlot.CharacterInfo.GetLevelFromExp(startExp);
		LevelUpMark.gameObject.SetActive(false);
		
		float processedTime = 0.0f;
		
		while (processedTime < ExpGetDur)
		{
			processedTime += Time.deltaTime;
			processedTime = Mathf.Min(processedTime, ExpGetDur);
			
			int curExp = startExp + (int)((float)(endExp - startExp) * ExpGetCurve.Evaluate(processedTime / ExpGetDur));
			int curLv = ASlot.CharacterInfo.GetLevelFromExp(curExp);
			
			if (curLv != oriLv && !LevelUpMark.gameObject.activeSelf)
			{
				LevelUpMark.gameObject.SetActive(true);
			}
			
			lvLabel.text = ASlot.CharacterInfo.GetLevelString(curExp, false);
			
			TGCharexpsTable.ExpTable.sLv sLv = ASlot.CharacterInfo.GetLevelData(curLv);
			
			lvExpGuage.fillAmount = (float)(curExp - sLv.ExpMin) / (float)(sLv.ExpMax - sLv.ExpMin);

			// After the first frame's values are drawn, the animation holds here until the cards
			// have been started down, so the bar does not fill while the cards are still off
			// screen.
			while (!HeroShowAnimFinished)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			

			yield return TGUtil.WaitForEndOfFrame;
		}
		
		if (isplay) {
			StopEXPSound ();
		}
		// Signals the hero step that this animation is done. The step waits for the count to reach
		// zero before closing.
		animationCount --;
	}
	
	/// <summary>
	/// Same flow as StartCharLvUpAnim for transcend exp, using long values. The level range comes
	/// from the transcend exp table for the hero's GrowthType, indexed by the current transcend
	/// level. This animation never stops the sound.
	/// </summary>
	IEnumerator StartCharTranscendLvUpAnim(TGHeroes.TGHeroSlot ASlot, UISprite lvExpGuage, UILabel lvLabel, UISprite LevelUpMark)
	{
		animationCount ++;
		
		long startExp = ASlot.CharacterInfo.TExp - ASlot.CharacterInfo.CurrentGetTExp;
		long endExp = ASlot.CharacterInfo.TExp;
		int oriLv = ASlot.CharacterInfo.GetTranscendLevelFromTExp(startExp);
		LevelUpMark.gameObject.SetActive(false);
		
		float processedTime = 0.0f;
		
		while (processedTime < ExpGetDur)
		{
			processedTime += Time.deltaTime;
			processedTime = Mathf.Min(processedTime, ExpGetDur);
			
			long curExp = startExp + (long)((float)(endExp - startExp) * ExpGetCurve.Evaluate(processedTime / ExpGetDur));
			int curLv = ASlot.CharacterInfo.GetTranscendLevelFromTExp(curExp);
			
			if (curLv != oriLv && !LevelUpMark.gameObject.activeSelf)
			{
				LevelUpMark.gameObject.SetActive(true);
			}
			
			lvLabel.text = curLv.ToString();
			
			TGTranscendexpsTable.ExpTable Exps = TGTranscendexpsTable.Instance.GetExpTable(ASlot.CharacterInfo.Table.GrowthType);
			
			lvExpGuage.fillAmount = (float)(curExp - Exps.Lvs[curLv].ExpMin) / (float)(Exps.Lvs[curLv].ExpMax - Exps.Lvs[curLv].ExpMin);

			while (!HeroShowAnimFinished)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		animationCount --;
	}
	
	/// <summary>
	/// Animates a hero's friendship bar from the value before the battle to the current value. The
	/// label is an integer percentage of Friendship.Max; for example, 450 of 1000 shows "45%", with
	/// a fill of 0.45. The state flag starts and stops the looping sound. This animation is not
	/// counted in animationCount.
	/// </summary>
	IEnumerator StartCharFriendShipUpAnim(TGHeroes.TGHeroSlot ASlot, UISprite sprFriendshipGuage, UILabel lvFriendship, bool state)
	{
		
		int startFriendship = ASlot.CharacterInfo.FriendShip - ASlot.CharacterInfo.CurrentGetFriendShip;
		int endFriendship = ASlot.CharacterInfo.FriendShip;
		
		float processedTime = 0.0f;

		if (state ) {
			PlayEXPSound();
		}

		while (processedTime < ExpGetDur)
		{
			processedTime += Time.deltaTime;
			
			int curExp = startFriendship + (int)((float)(endFriendship - startFriendship) * ExpGetCurve.Evaluate(processedTime / ExpGetDur));			
			
			lvFriendship.text = (curExp * 100 / TGEconomyconstsTable.Instance.MainConsts.Friendship.Max).ToString() + "%" ;
			
			sprFriendshipGuage.fillAmount = (float)curExp / (float)TGEconomyconstsTable.Instance.MainConsts.Friendship.Max;
			
			yield return TGUtil.WaitForEndOfFrame;
		}

		if (state ) {
			StopEXPSound ();
		}
	}
	
	/// <summary>
	/// Animates one equipped item's level label and exp bar from PrevExp to Exp. The fill is
	/// relative to the range of the level being shown. It stops the shared looping sound at the end
	/// whether or not this call started it.
	/// </summary>
	IEnumerator StartItemLvUpAnim(TGEquipments.TGEquipmentData ItemData, UISprite lvExpGuage, UILabel lvLabel, bool state)
	{
		int startExp = ItemData.PrevExp;
		int endExp = ItemData.Exp;
		
		float processedTime = 0.0f;

		if (state) {
			PlayEXPSound ();
		}
		while (processedTime < ExpGetDur)
		{
			processedTime += Time.deltaTime;
			
			int curExp = startExp + (int)((float)(endExp - startExp) * ExpGetCurve.Evaluate(processedTime / ExpGetDur));
			int curLv = TGUtil.GetItemLevelFromExp(ItemData.ItemTable, curExp);
			
			lvLabel.text = TGUtil.GetItemLevelString(ItemData.ItemTable, curExp, ItemData.MaxLevel);
			
			TGItemexpsTable.ItemExpTable.sLv sLv = TGEquipments.TGEquipmentData.GetLevelData (ItemData.ItemTable, curLv);
			
			lvExpGuage.fillAmount = (float)(curExp - sLv.ExpMin) / (float)(sLv.ExpMax - sLv.ExpMin);

			yield return TGUtil.WaitForEndOfFrame;
		}
		
		StopEXPSound ();
		
		// Once PrevExp is brought up to Exp, another pass over this item would show no gain.
		ItemData.PrevExp = ItemData.Exp;
	}
	
	
	/// <summary>
	/// Material step. It lists gold, tokens, heroes and items gained, then introduces each newly
	/// acquired one. If nothing was gained or the panel is not set, it returns at once and logs the
	/// missing panel. The entries are merged into GetItemInfos, and one clone of the matching
	/// template is made per entry under the Grid. After close, each new item shows on
	/// ClearGetNewMaterialStep, one per close click.
	/// </summary>
	IEnumerator RefreshClearMaterialStep()
	{
        

		if ( (TGRewardInfo.Instance.Items.Count == 0 && GetCrone == 0 && GetDarkToken == 0 && GetLightToken == 0 && GetFireToken == 0 && GetAquaToken == 0 && GetEarthToken == 0) || ClearMaterialStep == null)
		{
			if (ClearMaterialStep == null) ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
						yield break;
		}

        
		
		// Stage name and difficulty use the same rules as RefreshClearStarStep.
		string stagename = TGStagesTable.Instance.GetStageName(TGBattleStageManager.Instance.stage.Index);
		if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
		{
			stagename = stagename.Split('(')[0]; 
		}
		
		TGUtil.GetChild (ClearMaterialStep.transform, "lbl_stagename").GetComponent<UILabel> ().text = stagename;
		
		if (TGStagesTable.Instance.GetStage (TGBattleStageManager.Instance.stage.Index) != null) 
		{
			string diffstr = TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID ? "Diff" : "";
			diffstr = diffstr + TGStagesTable.Instance.GetStage (TGBattleStageManager.Instance.stage.Index).Difficulty.ToString ();
			TGUtil.GetChild (ClearMaterialStep.transform, "lbl_stagerank").GetComponent<UILabel> ().text = diffstr;
			
			UISprite sprite = TGUtil.GetChild (ClearMaterialStep.transform, "deco (1)").GetComponent<UISprite>();
			if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
			{
				switch (TGStagesTable.Instance.GetStage (TGBattleStageManager.Instance.stage.Index).Difficulty)
				{
				case TGEnums.DungeonDifficulty.Easy :
					sprite.spriteName = "UI_title_difficulty_1";
					break;
				case TGEnums.DungeonDifficulty.Hero :
					sprite.spriteName = "UI_title_difficulty_2";
					break;
				case TGEnums.DungeonDifficulty.Abyss :
					sprite.spriteName = "UI_title_difficulty_3";
					break;
				case TGEnums.DungeonDifficulty.Legend :
					sprite.spriteName = "UI_title_difficulty_4";
					break;
				}
			}
			else
			{
				sprite.spriteName = "UI_title_1";
			}
		}

        
		// The panel becomes visible only after its header labels are filled.
		HideSteps();
		
		ClearMaterialStep.SetActive(true);
		
		if(TGRewardInfo.Instance.Items.Count == 0 && GetCrone == 0 && GetDarkToken == 0 && GetLightToken == 0 && GetFireToken == 0 && GetAquaToken == 0 && GetEarthToken == 0)
		{
			if(TGUtil.GetChild(ClearMaterialStep.transform, "lbl_empty") != null)
			{
				TGUtil.GetChild(ClearMaterialStep.transform, "lbl_empty").SetActive(true);
			}
			
			IsCloseBtnClicked = false;
			while (!IsCloseBtnClicked)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			yield break;
		}
		else
		{
			if(TGUtil.GetChild(ClearMaterialStep.transform, "lbl_empty") != null)
			{
				TGUtil.GetChild(ClearMaterialStep.transform, "lbl_empty").SetActive(false);
			}
		}

		
		// The Grid holds three inactive templates (ItemSlot, ItemEquip, UIWiz_HeroSlots) that are
		// cloned once per entry.
		UIGrid ItemsRoot = null;
		if (TGUtil.GetChild(ClearMaterialStep.transform, "Grid") != null)
		{
			ItemsRoot = TGUtil.GetChild(ClearMaterialStep.transform, "Grid").GetComponent<UIGrid>();
		}
		
		GameObject ItemBox = TGUtil.GetChild(ItemsRoot.transform, "ItemSlot");
		GameObject equipBox = TGUtil.GetChild(ItemsRoot.transform, "ItemEquip");
		GameObject HoroBox = TGUtil.GetChild(ItemsRoot.transform, "UIWiz_HeroSlots");
		
		if (ItemsRoot == null || ItemBox == null || equipBox == null || HoroBox == null)
		{
			ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
			yield break;
		}
		
		List<GetItemInfo> GetItemInfos = new List<GetItemInfo>();
		
		// Gold and the token kinds are added first in a fixed order, so they lead the grid.
		if (GetCrone > 0)
		{
			GetItemInfos.Add(new GetItemInfo(TGGlobal.CroneIndex, GetCrone));
		}
		
		if (GetDarkToken > 0)
		{
			GetItemInfos.Add(new GetItemInfo(TGGlobal.DarkTokenIndex, GetDarkToken));
		}
		if (GetLightToken > 0)
		{
			GetItemInfos.Add(new GetItemInfo(TGGlobal.LightTokenIndex, GetLightToken));
		}
		if (GetFireToken > 0)
		{
			GetItemInfos.Add(new GetItemInfo(TGGlobal.FireTokenIndex, GetFireToken));
		}
		if (GetAquaToken > 0)
		{
			GetItemInfos.Add(new GetItemInfo(TGGlobal.AquaTokenIndex, GetAquaToken));
		}
		if (GetEarthToken > 0)
		{
			GetItemInfos.Add(new GetItemInfo(TGGlobal.EarthTokenIndex, GetEarthToken));
		}
		
		for (int i = 0; i < TGRewardInfo.Instance.Items.Count; i++)
		{
			TGRewardItem itemInfo = TGRewardInfo.Instance.Items[i];
			
			// A HeroIndex other than -1 marks a hero reward; such entries carry Index 0 and Count
			// 0.
			if (itemInfo.HeroIndex != -1)
			{
				GetItemInfos.Add (new GetItemInfo(0, 0, itemInfo.HeroIndex));
			}
			else
			{
				TGItemsTable.Item itemTable = TGItemsTable.Instance.GetItem (itemInfo.Index);
				
				if (itemTable == null)
				{
					ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
				}
				else
				{
					// Each equipment reward gets its own entry. Any other item is merged with an
					// entry of the same index already in the list, including the gold and token
					// entries. For example, rewards of 3 and 2 of the same material become one
					// entry with a count of 5.
					if (itemTable.Type == TGEnums.ItemTypes.Equipment)
					{
						GetItemInfos.Add (new GetItemInfo(itemInfo.Index, itemInfo.Count));						
					}
					else
					{
                        
						bool hasItemAlready = false;
						for (int j = 0; j < GetItemInfos.Count; j++)
						{
							if (GetItemInfos[j].Index == itemInfo.Index)
							{
								GetItemInfos[j].Count += itemInfo.Count;
								hasItemAlready = true;
								break;
							}
						}
						
						if (!hasItemAlready)
						{
							GetItemInfos.Add(new GetItemInfo(itemInfo.Index, itemInfo.Count));
						}
					}
				}
			}
		}
		
		List<GetItemInfo> NewItems = new List<GetItemInfo>();
		List<GameObject> GetItems = new List<GameObject> ();
		
		for (int i = 0; i < GetItemInfos.Count; i++)
		{
			GetItemInfo item = GetItemInfos[i];
			
			GameObject curItemBox = null;
			
			if (item.Hero != -1)
			{
				TGCharsTable.Character Hero = TGCharsTable.Instance.GetCharacter(item.Hero);
				
				if (Hero == null)
				{
					ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
				}
				else
				{
	 
					// A clone is made under the grid with its scale reset to one, so the grid's
					// layout and scale apply to it.
					curItemBox = Instantiate(HoroBox);
					curItemBox.transform.parent = ItemsRoot.transform;
					curItemBox.transform.localScale = Vector3.one;
					curItemBox.SetActive(true);
					GetItems.Add(curItemBox);
					
					if (TGUtil.GetChild(curItemBox.transform, "sprCharicon_Portrait") != null
					    && TGUtil.GetChild(curItemBox.transform, "sprCharicon_Portrait").GetComponent<UITexture>() != null)
					{
						TGUtil.GetChild(curItemBox.transform, "sprCharicon_Portrait").GetComponent<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(Hero);
					}
					else
					{
						ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
					}
					
					if (TGUtil.GetChild(curItemBox.transform, "sprBG1") != null)
					{
						UISprite heroBG = TGUtil.GetChild(curItemBox.transform, "sprBG1").GetComponent<UISprite>();
						
						if (heroBG != null)
						{
							heroBG.color = new Color32(255, 216, 146, 255);
						}
					}
					else
					{
						ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
					}
					
					if (TGUtil.GetChild(curItemBox.transform, "sprAttr") != null)
					{
						UISprite attr = TGUtil.GetChild(curItemBox.transform, "sprAttr").GetComponent<UISprite>();
						
						if (attr != null)
						{
							attr.spriteName = TGUtil.GetAttrIcon(Hero.Stats.ATTR);
						}
					}
					else
					{
						ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
					}
					
					if (TGUtil.GetChild(curItemBox.transform, "sprJob") != null)
					{
						UISprite job = TGUtil.GetChild(curItemBox.transform, "sprJob").GetComponent<UISprite>();
						
						if (job != null)
						{
							job.spriteName = TGUtil.GetJobIcon(Hero.Stats.Job);
						}
					}
					else
					{
						ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
					}
					
					if (TGUtil.GetChild(curItemBox.transform, "sprRank") != null)
					{
						UISprite heroRank = TGUtil.GetChild(curItemBox.transform, "sprRank").GetComponent<UISprite>();
						
						if (heroRank != null)
						{
							heroRank.spriteName = TGUtil.GetRankIcon(Hero.Rarity);
						}
					}
					else
					{
						ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
					}
					
					bool heroNew = false;
					if ( TGHeroes.Instance.GetHeroByIndex(item.Hero) != null )
					{
						heroNew = TGHeroes.Instance.GetHeroByIndex(item.Hero).New;
					}
					else
					{
						ExceptionLog.Log (ExceptionLog.LogType.NullRef, this);
					}
					
					if (TGUtil.GetChild(curItemBox.transform, "lblOwner") != null)
					{
						TGUtil.GetChild(curItemBox.transform, "lblOwner").SetActive(false);
					}
					
					if (TGUtil.GetChild(curItemBox.transform, "sprBg") != null)
					{
						TGUtil.GetChild(curItemBox.transform, "sprBg").SetActive(false);
					}
					
					if (TGUtil.GetChild(curItemBox.transform, "lblStat") != null && TGUtil.GetChild(curItemBox.transform, "lblStat").GetComponent<UILabel>() != null)
					{
						TGUtil.GetChild(curItemBox.transform, "lblStat").GetComponent<UILabel>().text = Hero.NameSID;
					}
					else
					{
						ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
					}
					
					if (TGUtil.GetChild(curItemBox.transform, "sprNew") != null)
					{
						TGUtil.GetChild(curItemBox.transform, "sprNew").SetActive(heroNew);
					}
					else
					{
						ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
					}
					
					// A newly obtained hero is queued for the new-acquisition panel shown after
					// close.
					if (heroNew)
					{
						bool AlreadyContains = false;
						for (int c = 0; c < NewItems.Count; c++)
						{
							if (NewItems[c].Index == item.Index)
							{
								AlreadyContains = true;
							}
						}
						
						if (!AlreadyContains)
						{
							NewItems.Add(item);
						}
					}
				}
			}
			else
			{
				TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem(item.Index);
				
				if (ItemTable == null)
				{
					ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
				}
				else
				{
					if (ItemTable.Type == TGEnums.ItemTypes.Equipment)
					{
						curItemBox = Instantiate(equipBox);
						curItemBox.transform.parent = ItemsRoot.transform;
						curItemBox.transform.localScale = Vector3.one;
					}
					else
					{
						curItemBox = Instantiate(ItemBox);
						curItemBox.transform.parent = ItemsRoot.transform;
						curItemBox.transform.localScale = Vector3.one;
					}
					
					curItemBox.SetActive(true);
					GetItems.Add(curItemBox);
					
					// Bonus groups start hidden on templates that have them. The raid branch below
					// turns them on.
					if ( TGUtil.GetChild(curItemBox.transform, "group1") )
					{
						TGUtil.GetChild(curItemBox.transform, "group1").SetActive(false);
						TGUtil.GetChild(curItemBox.transform, "group2").SetActive(false); 
					}
					
					// For a token entry during a raid, the room owner (room slot 0) sees group1
					// with ceil(stage token × RaidBonus.Owner); for example, 25 × 0.2 gives 5.
					// When several token kinds are positive, the last one checked writes the
					// label.
					if ( ItemTable.Index == TGGlobal.DarkTokenIndex ||
					    ItemTable.Index == TGGlobal.LightTokenIndex ||
					    ItemTable.Index == TGGlobal.AquaTokenIndex ||
					    ItemTable.Index == TGGlobal.FireTokenIndex ||
					    ItemTable.Index == TGGlobal.EarthTokenIndex  )
					{
						
						if ( TGRaid.raidInstance != null )
						{
							TGStagesTable.Stage stage = TGStagesTable.Instance.GetStage(TGRaidManager.Instance.StageID);
							if ( stage!=null )
							{
								
								if ( TGRaidManager.Instance.RaidRoomSlotIdx == 0 )
								{
									
									TGUtil.GetChild(curItemBox.transform, "Contribution").SetActive(true);
									TGUtil.GetChild(curItemBox.transform, "group1").SetActive(true);
									
									if ( GetDarkToken > 0 )
									{
										TGUtil.GetChild(curItemBox.transform, "group1","lbl").GetComponent<UILabel>().text  = "+" + Mathf.CeilToInt((float)(stage.DarkToken* TGEconomyconstsTable.Instance.MainConsts.RaidBonus.Owner)).ToString();
									}
									
									if ( GetLightToken> 0 )
									{
										TGUtil.GetChild(curItemBox.transform, "group1","lbl").GetComponent<UILabel>().text  = "+" + Mathf.CeilToInt((float)(stage.LightToken* TGEconomyconstsTable.Instance.MainConsts.RaidBonus.Owner)).ToString();
									}
									
									if ( GetFireToken > 0 )
									{
										TGUtil.GetChild(curItemBox.transform, "group1","lbl").GetComponent<UILabel>().text  = "+" + Mathf.CeilToInt((float)(stage.FireToken* TGEconomyconstsTable.Instance.MainConsts.RaidBonus.Owner)).ToString();
									}
									
									if ( GetAquaToken > 0 )
									{
										TGUtil.GetChild(curItemBox.transform, "group1","lbl").GetComponent<UILabel>().text  = "+" + Mathf.CeilToInt((float)(stage.AquaToken* TGEconomyconstsTable.Instance.MainConsts.RaidBonus.Owner)).ToString();
									}
									
									if ( GetEarthToken > 0 )
									{
										TGUtil.GetChild(curItemBox.transform, "group1","lbl").GetComponent<UILabel>().text  = "+" + Mathf.CeilToInt((float)(stage.EarthToken* TGEconomyconstsTable.Instance.MainConsts.RaidBonus.Owner)).ToString();
									}
								}
								
								// Ranks 1 to 3 pick the First, Second or Third bonus, and any rank
								// below 1 leaves the factor at 0. group2 is hidden when the party
								// has a mercenary, and its sprite is named after rank + 1, so rank
								// 1 uses UI_Additional_Rewards_2.
								int raidrank = TGRaid.raidInstance.GetRaidRank();
								
								if ( raidrank<4 )
								{
									float value=0;
									if ( raidrank == 1 )
									{
										value= TGEconomyconstsTable.Instance.MainConsts.RaidBonus.First;
									}
									else if ( raidrank == 2 )
									{
										value= TGEconomyconstsTable.Instance.MainConsts.RaidBonus.Second;
									}
									else if ( raidrank == 3 )
									{
										value= TGEconomyconstsTable.Instance.MainConsts.RaidBonus.Third;
									}
									
									TGUtil.GetChild(curItemBox.transform, "Contribution").SetActive(true);
									TGUtil.GetChild(curItemBox.transform, "group2").SetActive(!TGRaidManager.Instance.HasMercenary);
									TGUtil.GetChild(curItemBox.transform, "group2","spr").GetComponent<UISprite>().spriteName = "UI_Additional_Rewards_"+(raidrank+1).ToString();
									
									if ( GetDarkToken > 0 )
									{
										TGUtil.GetChild(curItemBox.transform, "group2","lbl").GetComponent<UILabel>().text  = "+" + Mathf.CeilToInt(stage.DarkToken*value).ToString();
									}
									if ( GetLightToken > 0 )
									{
										TGUtil.GetChild(curItemBox.transform, "group2","lbl").GetComponent<UILabel>().text  = "+" + Mathf.CeilToInt(stage.LightToken*value).ToString();
									}
									if ( GetFireToken > 0 )
									{
										TGUtil.GetChild(curItemBox.transform, "group2","lbl").GetComponent<UILabel>().text  = "+" + Mathf.CeilToInt(stage.FireToken*value).ToString();
									}
									if ( GetAquaToken > 0 )
									{
										TGUtil.GetChild(curItemBox.transform, "group2","lbl").GetComponent<UILabel>().text  = "+" + Mathf.CeilToInt(stage.AquaToken*value).ToString();
									}
									if ( GetEarthToken > 0 )
									{
										TGUtil.GetChild(curItemBox.transform, "group2","lbl").GetComponent<UILabel>().text  = "+" + Mathf.CeilToInt(stage.EarthToken*value).ToString();
									}
								}
							}
						}
					}
					
					if (TGUtil.GetChild(curItemBox.transform, "sprItemIcon") != null
					    && TGUtil.GetChild(curItemBox.transform, "sprItemIcon").GetComponent<UITexture>() != null)
					{
						TGUtil.GetChild(curItemBox.transform, "sprItemIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemTable.Icon);
					}
					else
					{
						ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
					}
					
					// Equipment and other items get different background tints below. Equipment
					// also shows a category icon.
					UISprite itemBG = TGUtil.GetChild(curItemBox.transform, "sprFrame_BG").GetComponent<UISprite>();
					UISprite rank = TGUtil.GetChild(curItemBox.transform, "ItemRank").GetComponent<UISprite>();
					bool isNew = false;
					
					if (ItemTable.Type == TGEnums.ItemTypes.Equipment)
					{
						isNew = TGEquipments.Instance.IsNew(item.Index);
						
						if (itemBG != null)
						{
							itemBG.color = new Color32(255, 216, 146, 255);
						}
						
						if (TGUtil.GetChild(curItemBox.transform, "IconType") != null)
						{
							UISprite type = TGUtil.GetChild(curItemBox.transform, "IconType").GetComponent<UISprite>();
							if (type != null)
							{
								type.spriteName = TGUtil.GetItemCategoryIcon(ItemTable.EquipCategory);
							}
						}
					}
					else
					{
						// Currency is never marked new. Other non-equipment is checked against the
						// bag.
						if (ItemTable.Type == TGEnums.ItemTypes.Currency)
						{
							isNew = false;
						}
						else
						{
							isNew = TGBagage.Instance.IsNew(item.Index);
						}
						
						if (itemBG != null)
						{
							itemBG.color = new Color32(207, 163, 226, 255);
						}
					}
					
					if (rank != null)
					{
						rank.spriteName = TGUtil.GetRankIcon(ItemTable.Rarity);
					}
					
					if (TGUtil.GetChild(curItemBox.transform, "sprNew") != null)
					{
						TGUtil.GetChild(curItemBox.transform, "sprNew").SetActive(isNew);
					}
					
					// New items are queued once per index for the follow-up panel.
					if (isNew)
					{
						bool AlreadyInList = false;
						for (int j = 0; j < NewItems.Count; j++)
						{
							if (NewItems[j].Index == item.Index)
							{
								AlreadyInList = true;
								break;
							}
						}
						
						if (!AlreadyInList)
						{
							NewItems.Add(item);
						}
					}
					
					// A count above 1 shows as "x5". A single item hides both the count label and
					// its backing.
					if (item.Count > 1)
					{
						if (TGUtil.GetChild(curItemBox.transform, "lblOwner") != null
						    && TGUtil.GetChild(curItemBox.transform, "lblOwner").GetComponent<UILabel>() != null)
						{
							TGUtil.GetChild(curItemBox.transform, "lblOwner").GetComponent<UILabel>().text = "x" + item.Count.ToString();
						}
					}
					else
					{
						if (TGUtil.GetChild(curItemBox.transform, "lblOwner") != null)
						{
							TGUtil.GetChild(curItemBox.transform, "lblOwner").gameObject.SetActive(false);
						}
						
						if (TGUtil.GetChild(curItemBox.transform, "sprBg") != null)
						{
							TGUtil.GetChild(curItemBox.transform, "sprBg").gameObject.SetActive(false);
						}
					}
					
					if (TGUtil.GetChild(curItemBox.transform, "lblStat") != null
					    && TGUtil.GetChild(curItemBox.transform, "lblStat").GetComponent<UILabel>() != null)
					{
						TGUtil.GetChild(curItemBox.transform, "lblStat").GetComponent<UILabel>().text = ItemTable.NameSID;
					}
				}
			}
		}
		
		// Re-lays out the grid now that all clones are in place.
		ItemsRoot.Reposition();
		
		IsCloseBtnClicked = false;
		while (!IsCloseBtnClicked)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		// When nothing is new, the step ends after the list closes.
		if (NewItems.Count == 0)
			yield break;
		
		if (ClearMaterialStep == null || ClearGetNewMaterialStep == null)
		{
			ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
			yield break;
		}
		
		// Switches from the list panel to the single-item panel. Its templates are reused for each
		// queued entry rather than cloned.
		ClearMaterialStep.SetActive(false);
		ClearGetNewMaterialStep.SetActive (true);
		
		GameObject root = TGUtil.GetChild (ClearGetNewMaterialStep.transform, "root");
		GameObject ItemEquip = TGUtil.GetChild (ClearGetNewMaterialStep.transform, "ItemEquip");
		GameObject ItemSlot = TGUtil.GetChild (ClearGetNewMaterialStep.transform, "ItemSlot");
		GameObject HeroSlot = TGUtil.GetChild (ClearGetNewMaterialStep.transform, "UIWiz_HeroSlots");
		
		if (root == null || ItemEquip == null || ItemSlot == null || HeroSlot == null)
		{
			ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
			yield break;
		}
		
		GameObject target = null;
		// For each queued entry, the template and the desc and title texts are picked by kind:
		// hero, equipment, token, or any other item. The card is filled, opened with a 0.1 s
		// vertical tween, and kept until the next close click.
		for (int i = 0; i < NewItems.Count; i++)
		{
			GetItemInfo item = NewItems[i];
			TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem (item.Index);
			// A missing item table is allowed for hero entries, since heroes read the character
			// table instead.
			if (ItemTable == null && item.Hero == -1)
			{
				ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
			}
			else
			{
				string desc = string.Empty;
				string title = string.Empty;
				
				if (item.Hero != -1)
				{
					ItemEquip.SetActive(false);
					ItemSlot.SetActive (false);
					HeroSlot.SetActive (true);
					
					desc = "UIMsgGetHeroDesc";
					title = "UIMsgGetHeroTitle";
					target = HeroSlot;
					
					if (TGUtil.GetChild (target.transform, "sprCharicon_Portrait") != null
					    && TGUtil.GetChild (target.transform, "sprCharicon_Portrait").GetComponent<UITexture> () != null
					    && TGCharsTable.Instance.GetCharacter (item.Hero) != null)
					{
						TGUtil.GetChild (target.transform, "sprCharicon_Portrait").GetComponent<UITexture> ().mainTexture = TGUtil.GetCharacterIconTexture (TGCharsTable.Instance.GetCharacter (item.Hero));
					}
					
					if (TGUtil.GetChild (target.transform, "sprAttr") != null && TGUtil.GetChild (target.transform, "sprAttr").GetComponent<UISprite> () != null)
					{
						TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter (item.Hero);
						if (character != null)
						{
							TGUtil.GetChild (target.transform, "sprAttr").GetComponent<UISprite> ().spriteName = TGUtil.GetAttrIcon (character.Stats.ATTR);
						}	
					}
					
					if (TGUtil.GetChild (target.transform, "sprJob") != null && TGUtil.GetChild (target.transform, "sprJob").GetComponent<UISprite> () != null)
					{
						TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter (item.Hero);
						if (character != null)
						{
							TGUtil.GetChild (target.transform, "sprJob").GetComponent<UISprite> ().spriteName = TGUtil.GetJobIcon (character.Stats.Job);
						}
						
					}
				} 
				else
					if (ItemTable.Type == TGEnums.ItemTypes.Equipment)
				{
					ItemEquip.SetActive(true);
					ItemSlot.SetActive(false);
					HeroSlot.SetActive(false);
					
					desc = "UIMsgGetEquipItemDesc";
					title = "UIMsgGetEquipItemTitle";
					target = ItemEquip;
					
					if ( TGUtil.GetChild(target.transform, "sprItemIcon") != null
					    && TGUtil.GetChild(target.transform, "sprItemIcon").GetComponent<UITexture>() != null)
					{
						target.transform.FindChild("sprItemIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemTable.Icon);
					}
					
					if (TGUtil.GetChild(target.transform, "IconType") != null
					    && TGUtil.GetChild(target.transform, "IconType").GetComponent<UISprite>() != null)
					{
						TGUtil.GetChild(target.transform, "IconType").GetComponent<UISprite>().spriteName = TGUtil.GetItemCategoryIcon(ItemTable.EquipCategory);
					}
				}
				else
					if (ItemTable.Type == TGEnums.ItemTypes.Token)
				{						
					ItemEquip.SetActive(false);
					ItemSlot.SetActive(true);
					HeroSlot.SetActive(false);
					
					desc = "UIMsgGetPromoteItemDesc";
					title = "UIMsgGetPromoteItemTitle";
					target = ItemSlot;
					
					if ( TGUtil.GetChild(target.transform, "sprItemIcon") != null
					    && TGUtil.GetChild(target.transform, "sprItemIcon").GetComponent<UITexture>() != null)
					{
						TGUtil.GetChild(target.transform, "sprItemIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemTable.Icon);
					}
				}
				else
				{
					ItemEquip.SetActive(false);
					ItemSlot.SetActive(true);
					HeroSlot.SetActive(false);
					
					desc = "UIMsgGetMaterialItemDesc";
					title = "UIMsgGetMaterialItemTitle";
					target = ItemSlot;
					
					if ( TGUtil.GetChild(target.transform, "sprItemIcon") != null
					    && TGUtil.GetChild(target.transform, "sprItemIcon").GetComponent<UITexture>() != null)
					{
						TGUtil.GetChild(target.transform, "sprItemIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemTable.Icon);
					}
				}
				
				if ( TGUtil.GetChild(root.transform, "lbl_desc") != null
				    && TGUtil.GetChild(root.transform, "lbl_desc").GetComponent<UILabel>() != null)
				{
					TGUtil.GetChild(root.transform, "lbl_desc").GetComponent<UILabel>().text = desc;
				}
				
				if ( TGUtil.GetChild(root.transform, "lbl_title") != null
				    && TGUtil.GetChild(root.transform, "lbl_title").GetComponent<UILabel>() != null)
				{
					TGUtil.GetChild(root.transform, "lbl_title").GetComponent<UILabel>().text = title;
				}
				
				// Count label rule as in the list: "xN" above 1, otherwise the label is hidden.
				if (item.Count > 1)
				{
					if (TGUtil.GetChild(target.transform, "lblOwner") != null
					    && TGUtil.GetChild(target.transform, "lblOwner").GetComponent<UILabel>() != null)
					{
						TGUtil.GetChild(target.transform, "lblOwner").GetComponent<UILabel>().text = "x" + item.Count.ToString();
					}
				}
				else
					if (TGUtil.GetChild(target.transform, "lblOwner") != null)
				{
					TGUtil.GetChild(target.transform, "lblOwner").SetActive(false);
				}
				
				
				if (item.Hero != -1)
				{
					
					if ( TGUtil.GetChild(target.transform, "lblStat") != null
					    && TGUtil.GetChild(target.transform, "lblStat").GetComponent<UILabel>() != null
					    && TGCharsTable.Instance.GetCharacter(item.Hero) != null)
					{
						TGUtil.GetChild(target.transform, "lblStat").GetComponent<UILabel>().text = TGCharsTable.Instance.GetCharacter(item.Hero).NameSID;
					}
				}
				else
					if ( TGUtil.GetChild(target.transform, "lblStat") != null
					    && TGUtil.GetChild(target.transform, "lblStat").GetComponent<UILabel>() != null)
				{
					TGUtil.GetChild(target.transform, "lblStat").GetComponent<UILabel>().text = ItemTable.NameSID;
				}
				
				if (item.Hero != -1)
				{
					if ( TGUtil.GetChild(target.transform, "sprRank") != null
					    && TGUtil.GetChild(target.transform, "sprRank").GetComponent<UISprite>() != null)
					{
						TGUtil.GetChild(target.transform, "sprRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(TGCharsTable.Instance.GetCharacter(item.Hero).Rarity);
					}
				}
				else
					if (ItemTable.Type == TGEnums.ItemTypes.Equipment)
				{
					if (TGUtil.GetChild(target.transform, "ItemRank") != null
					    && TGUtil.GetChild(target.transform, "ItemRank").GetComponent<UISprite>() != null)
					{
						TGUtil.GetChild(target.transform, "ItemRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(ItemTable.Rarity);
					}
				}
				else
				{
					if (TGUtil.GetChild(target.transform, "ItemRank") != null)
					{
						TGUtil.GetChild(target.transform, "ItemRank").SetActive(false);
					}
				}
				
				if (root != null)
				{
					root.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
					UITweener tweener = TweenScale.Begin (root, 0.1f, Vector3.one);
					tweener.ignoreTimeScale = false;
					tweener.method = UITweener.Method.EaseOut;
				}
				
				IsCloseBtnClicked = false;
				yield return TGUtil.GetWaitForSeconds(0.1f);
				
				// Cleared again after the opening wait, so a click made during the tween does not
				// skip this entry.
				IsCloseBtnClicked = false;
				while (!IsCloseBtnClicked)
				{
					yield return TGUtil.WaitForEndOfFrame;
				}
			}
		}
	}
	
	/// <summary>
	/// Player rank step, skipped in raid mode or when master exp did not change. It animates the
	/// rank label and gauge from MasterPrevExp to MasterTotalExp and shows Text_Rankup once the
	/// level differs from the starting one. A click during the fill jumps to the final values, and
	/// a further click closes the panel.
	/// </summary>
	public IEnumerator RefreshClearPlayerRankStep()
	{
		int PrevExp = TGMasterInfos.Instance.MasterPrevExp;
		int NewExp = TGMasterInfos.Instance.MasterTotalExp;
		
		if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
			yield break;
		
		if (PrevExp == NewExp)
			yield break;
		
		HideSteps();
		ClearPlayerRankStep.SetActive(true);
		
		UILabel MasterLv = TGUtil.GetChild(ClearPlayerRankStep.transform, "lbl_level").GetComponent<UILabel>();

		UILabel lblGetExp = TGUtil.GetChild(ClearPlayerRankStep.transform, "lbl_GetExp").GetComponent<UILabel>();
		UILabel lblNextExp = TGUtil.GetChild(ClearPlayerRankStep.transform, "lbl_NextExp").GetComponent<UILabel>();

		UISprite MasterExpGuage = TGUtil.GetChild(ClearPlayerRankStep.transform, "Player_rank_Gage").GetComponent<UISprite>();
		UISprite RankUp = TGUtil.GetChild(ClearPlayerRankStep.transform, "Text_Rankup").GetComponent<UISprite>();
		RankUp.gameObject.SetActive(false);
		
		float processedTime = 0.0f;
		bool playShowAni = false;
		int lastLevel = TGMasterInfos.Instance.GetLevelFromExp(PrevExp);
		
		IsCloseBtnClicked = false;
		
		// The label shows exp left to the next level: the next level's ExpMin minus the new exp.
		// When there is no next level, the current level's ExpMax is used instead.
		if ( TGMasterTable.Instance.Masters.ContainsKey(TGMasterInfos.Instance.MasterLevel + 1 ) )
		{
			lblNextExp.text = ":  " + (TGMasterTable.Instance.Masters[TGMasterInfos.Instance.MasterLevel + 1].ExpMin - NewExp).ToString();
		}
		else
		{
			lblNextExp.text = ":  " + (TGMasterTable.Instance.Masters[TGMasterInfos.Instance.MasterLevel].ExpMax - NewExp).ToString();
		}
		
		// The fill sound plays only while the master level is below the Index of the last master
		// table entry.
		if (TGMasterInfos.Instance.MasterLevel < TGMasterTable.Instance.m_Masters[TGMasterTable.Instance.m_Masters.Count - 1].Index)
		{
			PlayEXPSound();
		}	
		
		
		while (processedTime < ExpGetDur)
		{
			
			// A click forces processedTime to the full duration, so this pass draws the end values
			// and the loop then exits.
			if ( IsCloseBtnClicked ) 
			{
				processedTime = ExpGetDur;
			}
			
			processedTime += Time.deltaTime;
			processedTime = Mathf.Min(processedTime, ExpGetDur);
			int curExp = PrevExp + (int)((float)(NewExp - PrevExp) * ExpGetCurve.Evaluate(processedTime / ExpGetDur));
			int curLv = TGMasterInfos.Instance.GetLevelFromExp(curExp);
			
			MasterLv.text = curLv.ToString();
			
			TGMasterTable.Master sMaster = TGMasterTable.Instance.Masters[curLv];
			// The +1 counts ExpMax as part of the level. For example, ExpMin 100, ExpMax 199 and
			// exp 150 give 50 / 100 = 0.5.
			MasterExpGuage.fillAmount = (float)(curExp - sMaster.ExpMin) / (float)(sMaster.ExpMax - sMaster.ExpMin + 1);
			lblGetExp.text = "+" + (curExp - PrevExp).ToString();
			
			// The first pass draws the starting values, then opens the panel with a 0.1 s vertical
			// tween. The rank-up check and per-frame updates start on the following passes.
			if (! playShowAni )
			{
				ClearPlayerRankStep.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
				UITweener tweener = TweenScale.Begin (ClearPlayerRankStep, 0.1f, Vector3.one);
				IsCloseBtnClicked = false;
				tweener.ignoreTimeScale = false;
				tweener.method = UITweener.Method.EaseOut;
				
				yield return TGUtil.GetWaitForSeconds(0.1f);
				
				playShowAni = true;
			}
			else
			{
				if (lastLevel != curLv && !RankUp.gameObject.activeSelf)
				{
					RankUp.gameObject.SetActive(true);
				}
				
				yield return TGUtil.WaitForEndOfFrame;
			}
		}
		
		StopEXPSound();
		// Cleared so that a click used to skip the fill does not also close the panel.
		IsCloseBtnClicked = false;
		while (!IsCloseBtnClicked)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
	}
	
	
	
	
	/// <summary>
	/// Formation exp step, skipped in raid mode or when the current party formation gained no exp.
	/// It works like the player rank step: a click skips the fill, the gauge is empty once the
	/// maximum level is reached, and the gain label reads "+0" until the panel has opened.
	/// </summary>
	IEnumerator RefreshClearFormationExpStep()
	{
		if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
			yield break;
		
		TGFormation.Formation formation = TGFormation.Instance.GetFormation(TGMasterInfos.Instance.GetCurrentPartyInfo(false).PartyFormation);
		
		if (formation.OriExp == formation.Exp )
			yield break;
		
		HideSteps();
		ClearFormationExpStep.SetActive(true);
		ClearFormationExpStep.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
		float processedTime = 0.0f;


		GameObject formationInfo = TGUtil.GetChild(ClearFormationExpStep.transform, "formationInfo");
		SetFormationInfo(formationInfo,formation);
		

		UILabel FormationLv = TGUtil.GetChild(formationInfo.transform, "Label_lv").GetComponent<UILabel>();
		
		UISprite FormationGuage = TGUtil.GetChild(ClearFormationExpStep.transform, "formation_rank_Gage").GetComponent<UISprite>();
		UISprite RankUp = TGUtil.GetChild(ClearFormationExpStep.transform, "Text_Rankup").GetComponent<UISprite>();
		UILabel GetExp = TGUtil.GetChild(ClearFormationExpStep.transform, "lbl_GetExp" ).GetComponent<UILabel> ();
		UILabel NextExp = TGUtil.GetChild(ClearFormationExpStep.transform, "lbl_NextExp" ).GetComponent<UILabel> ();
		RankUp.gameObject.SetActive(false);
		
		bool playShowAni = false;
		
		IsCloseBtnClicked = false;
		
		NextExp.text = ":  " + (formation.ExpMax - formation.Exp).ToString();
		
		PlayEXPSound();	
		
		int lastLevel = formation.GetLevelFromExp(formation.OriExp);
		while (processedTime < ExpGetDur)
		{
			
			if ( IsCloseBtnClicked ) 
			{
				processedTime = ExpGetDur;
			}
			
			processedTime += Time.deltaTime;
			processedTime = Mathf.Min(processedTime, ExpGetDur);
			int curExp = formation.OriExp + (int)((float)(formation.Exp - formation.OriExp) * ExpGetCurve.Evaluate(processedTime / ExpGetDur));
			int curLv = formation.GetLevelFromExp(curExp);
			
			FormationLv.text = TGUtil.GetFormationLevelString(curLv,formation.MaxLevel);
			
			if ( curLv >= formation.MaxLevel) 
			{
				FormationGuage.fillAmount = 0.0f;
			}
			else
			{
				TGFormationexpsTable.FormationExpTable.sLv levalData = formation.GetLevelData(curExp);
				
				FormationGuage.fillAmount = (float)(curExp - levalData.ExpMin) / (float)(levalData.ExpMax - levalData.ExpMin);
			}
			
			if (! playShowAni )
			{
				GetExp.text = "+0" ;
				
				ClearFormationExpStep.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
				UITweener tweener = TweenScale.Begin (ClearFormationExpStep, 0.1f, Vector3.one);
				IsCloseBtnClicked = false;
				tweener.ignoreTimeScale = false;
				tweener.method = UITweener.Method.EaseOut;
				
				yield return TGUtil.GetWaitForSeconds(0.1f);
				
				playShowAni = true;
			}
			else
			{
				GetExp.text = "+" + (curExp - formation.OriExp).ToString();
				if (lastLevel != curLv && !RankUp.gameObject.activeSelf)
				{
					RankUp.gameObject.SetActive(true);
				}
				
				yield return TGUtil.WaitForEndOfFrame;
			}
		}
		StopEXPSound();
		// Writing OriExp back means a later run finds no gain and skips this step.
		formation.OriExp = formation.Exp ; 

		IsCloseBtnClicked = false;
		while (!IsCloseBtnClicked)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		yield break;
	}

	/// <summary>
	/// Fills the formation panel from the table formation with the same Index. Each cell (i, j) is
	/// the child spr_{i*3+j+1}; for example, row 1, column 2 is spr_6. It gets the job sprite and a
	/// friend marker that is on only for friend cells. The title is localised.
	/// </summary>
	void SetFormationInfo(GameObject formationRoot,TGFormation.Formation Information)
	{

		TGFormationsTable.Formation formation = TGFormationsTable.Instance.GetFormation(Information.Index );

		for (int i = 0; i < formation.Rows.Count; i++) 
		{
			for (int j = 0; j < formation.Rows[i].Cols.Count; j++)
			{
				GameObject slot = TGUtil.GetChild(formationRoot.transform,"spr_" + (i * 3 + j + 1).ToString());
				slot.GetComponent<UISprite>().spriteName = TGUtil.GetJobSlotName(formation.Rows[i].Cols[j].Job);
				TGUtil.GetChild(slot.transform,"spr_Friend").SetActive(false);
				if (formation.Rows[i].Cols[j].IsFriend )
				{
					TGUtil.GetChild(slot.transform,"spr_Friend").SetActive(true);
				}
			}
		}


		TGUtil.GetChild(formationRoot.transform, "lbl_Title1").GetComponent<UILabel>().text = Localization.Get(formation.NameSID);

	}

	/// <summary>
	/// Places the small position marker on a hero card. The party slot becomes a 3x3 grid point 9
	/// units apart, centred on slot 4, and is then rotated by -45°. For example, slot 0 at (-9, 9)
	/// ends at (0, 12.73) and slot 4 at (0, 0).
	/// </summary>
	void SetFormation(GameObject SlotObj,int index)
	{
		
		if (SlotObj == null)
		{
			return;
		}

		int slot = 0;
		TGMasterInfos.PartyInfo party = TGMasterInfos.Instance.GetCurrentPartyInfo(false);
		slot = party.GetSlotIndex(index) ;
		
		Vector2 pos = new Vector2((float)((slot % 3) * 9 - 9),(float)((slot / 3) * -9 + 9));
		Vector2 FinalPos = Vector2.zero;
		
		float sin = Mathf.Sin(- Mathf.PI * 0.25f);
		float cos = Mathf.Cos(- Mathf.PI * 0.25f);

		FinalPos.x = cos * pos.x - sin * pos.y;
		FinalPos.y = sin * pos.x + cos * pos.y;

		TGUtil.GetChild(SlotObj.transform, "spr_formation_pos").transform.localPosition = FinalPos;
	}

	/// <summary>
	/// Offers to follow the battle helper. It returns at once when there is no helper friend data,
	/// when the helper's type is Follow or 0, or when the follow count has reached MaxFollowCount.
	/// The panel's red and blue buttons are wired to cancel and follow, and those are the only ways
	/// to close it, since OnCloseBtnClicked ignores clicks while it is active.
	/// </summary>
	IEnumerator RefreshClearAddFriendStep()
	{
		
        TGUserData friendData = TGUserManager.Instance.GetFriend(TGStageInfos.Instance.HelperID);

        if (friendData == null || friendData.HelperType == TGEnums.TGHelperType.Follow || (int)friendData.HelperType == 0)
            yield break;

        int followcnt = 0;
        int followercnt = 0;
        TGUserManager.Instance.UpdateFollowFollowerCnt(out followcnt, out followercnt);
        if (TGMasterInfos.Instance.MaxFollowCount <= followcnt)
            yield break;
		
		HideSteps();
		ClearAddFriendStep.SetActive(true);
		
		TGUtil.GetChild (ClearAddFriendStep.transform, "lbl_ID").GetComponent<UILabel> ().text = friendData.nickName;
		
		TGCharsTable.Character CharTable = friendData.CharacterInfo.Table;
		TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab( CharTable.CharPrefab );
		
		TGUtil.GetChild(ClearAddFriendStep.transform, "charIllust").GetComponent<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(CharPrefabTable);
		
		TGUtil.GetChild(ClearAddFriendStep.transform, "sprAttribute").GetComponent<UISprite>().spriteName = TGUtil.GetAttrIcon(CharTable.Stats.ATTR);
		TGUtil.GetChild(ClearAddFriendStep.transform, "sprJobIcon").GetComponent<UISprite>().spriteName = TGUtil.GetJobIcon(CharTable.Job);
		TGUtil.GetChild(ClearAddFriendStep.transform, "sprHeroRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(CharTable.Rarity);
		
		TGUtil.GetChild (ClearAddFriendStep.transform, "lbl_lv").GetComponent<UILabel> ().text = TGUtil.GetCharLevelString(CharTable, friendData.CharacterInfo.Exp);
		TGUtil.GetChild (ClearAddFriendStep.transform, "lbl_UserLevel").GetComponent<UILabel> ().text = TGUtil.GetLevelString (TGMasterInfos.Instance.GetLevelFromExp (friendData.MasterExp));
		
		TGUtil.GetChild (ClearAddFriendStep.transform, "btn_RED").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnCancelAddFollow"));
		TGUtil.GetChild (ClearAddFriendStep.transform, "btn_Blue").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnReqAddFollow"));
		
		IsAddFriendSuccess = false;
		IsCloseBtnClicked = false;
		
		while (!IsCloseBtnClicked)
		{
			yield return null;
		}
		
		
		// The helper is cleared once the panel closes, whichever button was used.
		TGStageInfos.Instance.HelperID = -1;
		
		// After a failed or cancelled follow, it waits a single frame when the message window is
		// absent or showing.
		if (!IsAddFriendSuccess)
		{
			if (TGUIMsg.Instance == null || TGUIMsg.Instance.IsShow())
			{
				yield return null;
			}	
		}
	}
	
	/// <summary>
	/// Closes the add-friend panel without following.
	/// </summary>
	public void OnCancelAddFollow()
	{
		IsCloseBtnClicked = true;
	}
	
	/// <summary>
	/// Checks the follow limit again at click time. At the limit, it shows a confirm dialog whose
	/// OK closes the panel. Otherwise it sends the follow request, and the callback closes the
	/// panel whether or not the request succeeded, marking success only when it did.
	/// </summary>
	public void OnReqAddFollow()
	{
        int followcnt = 0;
        int followercnt = 0;
        TGUserManager.Instance.UpdateFollowFollowerCnt(out followcnt, out followercnt);
        if (TGMasterInfos.Instance.MaxFollowCount <= followcnt)
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIFriendLimitFollow"), TGUIMsg.MsgType.OK,
			delegate
			{
				OnCancelAddFollow();
			});
            return;
        }

        TGUserData friendData = TGUserManager.Instance.GetFriend(TGStageInfos.Instance.HelperID);
        TGUserManager.Instance.ReqOnFollow(friendData.UserUID,
					delegate(bool success, TGUserData Recv)
					{
						if (success)
						{
							IsAddFriendSuccess = true;
						}
						
						IsCloseBtnClicked = true;
						
						return ;
					}
			 );
	}
	
	/// <summary>
	/// Started and stopped by method name, which Unity needs for StopCoroutine(string) to find it.
	/// Stopping first means a repeat call restarts the loop instead of running two loops.
	/// </summary>
	void PlayEXPSound()
	{
		StopCoroutine("PlayExpSound");
		StartCoroutine("PlayExpSound");
	}
	
	void StopEXPSound()
	{
		StopCoroutine("PlayExpSound");
	}
	
	/// <summary>
	/// Plays the battle sound every 0.54 s until StopEXPSound stops it.
	/// </summary>
	IEnumerator PlayExpSound()
	{
		while (true)
		{
			TGSoundManager.Instance.PlayBattleSound(1060);
			
			yield return TGUtil.GetWaitForSeconds(0.54f);
		}
	}

	/// <summary>
	/// Entry point for the sequence. It hides the chat window, then runs each step to completion in
	/// order, since yielding a started coroutine waits for it to finish. SetWinInfo must run first,
	/// because the star and material steps read the gold and token fields it stores.
	/// </summary>
	public IEnumerator WinProcedure()
	{
        if (TGUIWndChat.Instance != null)
            TGUIWndChat.Instance.Hide();

		yield return StartCoroutine (RefreshClearStarStep ());
		yield return StartCoroutine (RefreshClearMaterialStep ());
		yield return StartCoroutine (RefreshClearSpecialRewardStep());
		yield return StartCoroutine (RefreshClearHeroStep ());
		yield return StartCoroutine (RefreshClearPlayerRankStep ());
		yield return StartCoroutine (RefreshClearFormationExpStep ());
		yield return StartCoroutine (RefreshClearAddFriendStep ());
	}
	
	/// <summary>
	/// Registers this component as the weakly held instance.
	/// </summary>
	void Awake ()
	{
		s_Instance.Target = this;
	}
	
	public static TGWndWin Instance
	{ 
		get
		{
			return (TGWndWin)s_Instance.Target;
		} 
	}
	
	/// <summary>
	/// One material-list entry. Hero is -1 for gold, tokens and items. Count is mutable so that
	/// merging rewards of the same index can add to it.
	/// </summary>
	public class GetItemInfo
	{
		public int Index;
		public int Count;
		public int Hero;
		
		public GetItemInfo (int InIndex, int InCount, int InHero=-1)
		{
			Index = InIndex;
			Count = InCount;
			Hero = InHero;
		}
	}
}
