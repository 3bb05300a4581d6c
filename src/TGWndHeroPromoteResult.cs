/*
 * Shows the result screen after a hero promotion. Show closes the screen transition, re-sorts the
 * current party by rarity, hides the top menus and restarts the ResultProcedure coroutine for the
 * given hero table index. The coroutine fills the result panel from two character infos built from
 * that index: rarity textures, name, icons, current stats next to max stats, and the illustration.
 * It then waits a frame, reveals the panel, waits two seconds and plays the result sound. A
 * background click or Hide closes both panel and root, and restores the top bar's current window
 * unless the gacha scene is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGWndHeroPromoteResult : MonoBehaviour
{
	/// <summary>
	/// Weak reference, so the static accessor does not keep the window alive; Instance stays null
	/// until Awake runs.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference(null);
	private GameObject PromotionRoot;
	[HideInInspector]
	public GameObject ResultPanel;
	/// <summary>
	/// Stays -1 until Show stores the index it passes to the coroutine.
	/// </summary>
	private int HeroIndex = -1;

	//---------------------------------------------------------------------------------
	//
	private void Awake()
	{
		s_Instance.Target = this;
		PromotionRoot = TGUtil.GetChild(transform, "root");
		// EventDelegate binds by method name, so renaming OnCloseResult would silently break the
		// background click.
		TGUtil.GetChild(transform, "spr_Bg").GetComponent<UIEventTrigger>().onClick.Add(new EventDelegate(this, "OnCloseResult"));
		ResultPanel = TGUtil.GetChild(transform, "grp_Promotion_Result");
		// Starts hidden, so IsShow reports false until the coroutine turns the panel on.
		ResultPanel.SetActive(false);
	}

	//---------------------------------------------------------------------------------
	//
	public void Show(GameObject InPrevWindow, int InTargetIndex)
	{
		TGScreenTransition.Instance.EndTransition(null);
		TGHeroes.Instance.SortRarity(TGMasterInfos.Instance.CurrentParty, true);
		TGUITopBar.Instance.HideAllTopMenus();
		HeroIndex = InTargetIndex;
		PromotionRoot.SetActive(true);
		// Stopping by name works because the coroutine is started with the string overload below;
		// a second Show while a result is running restarts it instead of running two at once.
		StopCoroutine("ResultProcedure");
		StartCoroutine("ResultProcedure", HeroIndex);
	}

	//---------------------------------------------------------------------------------
	//
	public bool IsShow()
	{
		// Right after Show this is still false, because the panel is only activated after the
		// coroutine's end-of-frame wait.
		return ResultPanel.activeSelf;
	}

	//---------------------------------------------------------------------------------
	//
	IEnumerator ResultProcedure(int InHeroIndex)
	{
		TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SECharPromotingStart);

		// 윈도우 비주얼 설정
		UITexture SpriteRankLabel = TGUtil.GetChild(ResultPanel.transform, "sprText").GetComponent<UITexture>();
		UITexture SpritePaper = TGUtil.GetChild(ResultPanel.transform, "sprPaperBg").GetComponent<UITexture>();

		// Both infos start from the same table index; the second one is later given max experience
		// and supplies the MAX figures.
		TGCharacterInfo CharacterInfo = new TGCharacterInfo(InHeroIndex, 0, 0, 0, 0, 0, 0, 0, 0, null, true);
		TGCharacterInfo CharacterInfoMax = new TGCharacterInfo(InHeroIndex, 0, 0, 0, 0, 0, 0, 0, 0, null, true);

        // The New badge is shown only when the player owns no hero with this table index.
        GameObject NewHero = TGUtil.GetChild(transform, "sprText_New");
        if (TGHeroes.Instance.HasOwnHero(CharacterInfo.Table.Index))
        {
            NewHero.SetActive(false);
        }
        else
        {
            NewHero.SetActive(true);
        }

		// A rarity with no matching case leaves both textures as they were from the previous
		// showing.
		switch (CharacterInfo.Table.Rarity)
		{
			case (int)TGGlobal.Definition.Normal:
				SpriteRankLabel.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_01N", "tex") as Texture2D;
				SpritePaper.mainTexture = TGLoader.Load("UI/GaChya/DirectingScreen/contract_N", "tex") as Texture2D;
				break;

			case (int)TGGlobal.Definition.HalfRare:
				SpriteRankLabel.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_02HN", "tex") as Texture2D;
				SpritePaper.mainTexture = TGLoader.Load("UI/GaChya/DirectingScreen/contract_HN", "tex") as Texture2D;
				break;

			case (int)TGGlobal.Definition.Rare:
				SpriteRankLabel.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_03R", "tex") as Texture2D;
				SpritePaper.mainTexture = TGLoader.Load("UI/GaChya/DirectingScreen/contract_R", "tex") as Texture2D;
				break;

			case (int)TGGlobal.Definition.HalfEpic:
				SpriteRankLabel.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_04HR", "tex") as Texture2D;
				SpritePaper.mainTexture = TGLoader.Load("UI/GaChya/DirectingScreen/contract_HR", "tex") as Texture2D;
				break;

			case (int)TGGlobal.Definition.Epic:
				SpriteRankLabel.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_05SR", "tex") as Texture2D;
				SpritePaper.mainTexture = TGLoader.Load("UI/GaChya/DirectingScreen/contract_SR", "tex") as Texture2D;
				break;

			case (int)TGGlobal.Definition.Legend:
				SpriteRankLabel.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_06SSR", "tex") as Texture2D;
				SpritePaper.mainTexture = TGLoader.Load("UI/GaChya/DirectingScreen/contract_SSR", "tex") as Texture2D;
				break;

			case (int)TGGlobal.Definition.Ultimate:
				SpriteRankLabel.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_07UR", "tex") as Texture2D;
				SpritePaper.mainTexture = TGLoader.Load("UI/GaChya/DirectingScreen/contract_UR", "tex") as Texture2D;
				break;
		}



		// The illustration is looked up under the window root, not under ResultPanel like the
		// other widgets.
		TGUICharIllust SpriteHero = TGUtil.GetChild(TGUtil.GetChild(transform, "sprHero").transform, "sprHeroImage").GetComponent<TGUICharIllust>();
		UILabel LabelHeroName = TGUtil.GetChild(ResultPanel.transform, "lbl_HeroName").GetComponent<UILabel>();
		UISprite SpriteAttr = TGUtil.GetChild(ResultPanel.transform, "sprSimbol").GetComponent<UISprite>();
		UISprite SpriteJob = TGUtil.GetChild(ResultPanel.transform, "sprJob").GetComponent<UISprite>();
		UISprite SpriteRank = TGUtil.GetChild(ResultPanel.transform, "sprRank").GetComponent<UISprite>();
		

		LabelHeroName.text = CharacterInfo.Table.NameSID;
		SpriteAttr.spriteName = TGUtil.GetAttrIcon(CharacterInfo.Table.Stats.ATTR);
		SpriteJob.spriteName = TGUtil.GetJobIcon(CharacterInfo.Table.Job);
		SpriteRank.spriteName = TGUtil.GetRankIcon(CharacterInfo.Table.Rarity);
		
		TGCharsTable.Character tableCharacter = TGCharsTable.Instance.GetCharacter(CharacterInfoMax.Table.Index);
		// Setting Exp to the max-level value is what makes CharacterInfoMax differ from
		// CharacterInfo for the stat labels below.
		CharacterInfoMax.Exp = TGUtil.GetCharMaxExpFromLevel(tableCharacter);
		
		UILabel LabelHp = TGUtil.GetChild(ResultPanel.transform, "lbl_HPNum").GetComponent<UILabel>();
		// Each stat label reads current then max, for example HP 120 and max HP 450 show as
		// "120(MAX 450)".
		LabelHp.text = CharacterInfo.HP.ToString() + "(MAX " + CharacterInfoMax.HP.ToString() + ")";
		TGUtil.GetChild(ResultPanel.transform, "lbl_ATKNum").GetComponent<UILabel>().text = (CharacterInfo.ATK).ToString() + "(MAX " + CharacterInfoMax.ATK.ToString() + ")";
		TGUtil.GetChild(ResultPanel.transform, "lbl_DEFNum").GetComponent<UILabel>().text = (CharacterInfo.DEF).ToString() + "(MAX " + CharacterInfoMax.DEF.ToString() + ")";
		TGUtil.GetChild(ResultPanel.transform, "lbl_ATKSpeedNum").GetComponent<UILabel>().text = (CharacterInfo.ACT).ToString() + "(MAX " + CharacterInfoMax.ACT.ToString() + ")";
		TGUtil.GetChild(ResultPanel.transform, "lbl_HeroIntro").GetComponent<UILabel>().text = CharacterInfo.Table.Desc;
		TGCharprefabsTable.CharPrefab charPrefab = TGCharprefabsTable.Instance.GetCharPrefab(CharacterInfo.Table.CharPrefab);
		TGUtil.SetIllustImage(SpriteHero, charPrefab, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE, true);

		// All widgets are filled before this wait, and the panel is activated only after it.
		yield return TGUtil.WaitForEndOfFrame;

		ResultPanel.SetActive(true);

		// Two seconds after the panel appears, the result sound plays; closing earlier does not
		// stop the coroutine.
		yield return TGUtil.GetWaitForSeconds(2f);

		TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SECharPromotingResult);
	}

	//---------------------------------------------------------------------------------
	//
	public void Hide()
	{
		// Hiding from code takes the same path as a background click.
		OnCloseResult();
	}

	//---------------------------------------------------------------------------------
	//
	public void OnCloseResult()
	{
		ResultPanel.SetActive(false);
		PromotionRoot.SetActive(false);

		// In the gacha scene no window is restored; elsewhere the top bar's current window is
		// brought back.
		if (TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_GACHA)
		{
			TGUITopBar.Instance.GetCurWindow().Restore();
		}
	}

	//---------------------------------------------------------------------------------
	//
	public static TGWndHeroPromoteResult Instance { get { return s_Instance.Target as TGWndHeroPromoteResult; } }
}
