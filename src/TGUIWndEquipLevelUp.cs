/*
 * Shows a popup for one equipment item, either animating its experience gain and level-up or
 * showing its current state after it gains a new option. Show turns on the window, stores the item
 * and restarts the ShowGetItem coroutine by name. The coroutine fills the popup's labels, sprites
 * and textures from the item table and the owning hero. In the level-up branch it moves experience
 * from PrevExp to Exp over about one second and then sets PrevExp to Exp; the other branch scales
 * the popup in. IsAnimFinished is set only when the coroutine ends, and OnClose checks it so the
 * window stays open until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static TGEquipments;

public class TGUIWndEquipLevelUp : MonoBehaviour
{
	/// <summary>
	/// Holds the last window whose Awake ran without keeping it alive; Instance yields null once
	/// that object has been collected.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	public GameObject Root;
	public GameObject PopupRoot;
	public GameObject EffectsRoot;

	TGEquipmentData EquipItemData;

	/// <summary>
	/// Cleared at the start of ShowGetItem and set at its end; it defaults to false, so OnClose
	/// does nothing before the first Show has finished.
	/// </summary>
	bool IsAnimFinished;

	public static TGUIWndEquipLevelUp Instance
	{
		get { return s_Instance.Target as TGUIWndEquipLevelUp; }
	}

	private void Awake()
	{
		s_Instance.Target = this;

		// Replaces any inspector value with the child named "EffectRoot", so the field set in the
		// editor is not used.
		EffectsRoot = TGUtil.GetChild(transform, "EffectRoot");
	}

	public bool IsShow()
	{
		return Root.activeSelf;
	}

	public void Show(TGEquipmentData InEquipItemData, bool showLevelUpAni)
	{

		TGSoundManager.Instance.PlaySound(1068, true);

		Root.SetActive(true);
		EffectsRoot.SetActive(false);

		EquipItemData = InEquipItemData;

		// The string form of StopCoroutine only stops coroutines started by name, which is why
		// both calls use the name; this keeps two runs from writing the same widgets when Show is
		// called again.
		StopCoroutine("ShowGetItem");
		StartCoroutine("ShowGetItem", showLevelUpAni);
	}

	public IEnumerator ShowGetItem(bool showLevelUpAni)
	{
		IsAnimFinished = false;

		// The hero may be null, and then the owner slot is hidden in both branches.
		var hero = TGHeroes.Instance.GetHero(EquipItemData.Owner);

		if (showLevelUpAni)
		{
			TGUtil.GetChild(PopupRoot.transform, "lbl_title").GetComponent<UILabel>().text = "BattleLevelUp";

			TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem(EquipItemData.ItemIndex);

			TGUtil.GetChild(PopupRoot.transform,"IconType").GetComponent<UISprite>().spriteName = TGUtil.GetItemCategoryIcon(ItemTable.EquipCategory);
			TGUtil.GetChild(PopupRoot.transform, "sprRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(ItemTable.Rarity);
			TGUtil.GetChild(PopupRoot.transform, "lblStat").GetComponent<UILabel>().text = ItemTable.NameSID;
			TGUtil.GetChild(PopupRoot.transform, "texIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemTable.Icon);

			if (hero != null)
			{
				TGUtil.GetChild(PopupRoot.transform, "OwnerSlot").gameObject.SetActive(true);
				TGUtil.GetChild(PopupRoot.transform, "sprCharicon_Portrait").GetComponent<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(hero.CharacterInfo.CharacterPrefab);
			}
			else
			{
				TGUtil.GetChild(PopupRoot.transform, "OwnerSlot").gameObject.SetActive(false);
			}

			// The option texts start from PrevExp so the panel first shows the state before the
			// gain.
			TGUtil.GetChild(PopupRoot.transform, "Opts1").GetComponent<UILabel>().text = TGUtil.GetEquipItemInfoString(EquipItemData, false, EquipItemData.PrevExp);
			TGUtil.GetChild(PopupRoot.transform, "Opts1_1").GetComponent<UILabel>().text = TGUtil.GetEquipItemValueString(EquipItemData, false, EquipItemData.PrevExp);
			TGUtil.GetChild(PopupRoot.transform, "Opts_add").GetComponent<UILabel>().text = TGUtil.GetEquipAddInfoString(EquipItemData, false, EquipItemData.PrevExp);

			if (EquipItemData.Level == EquipItemData.MaxLevel)
			{
				TGUtil.GetChild(PopupRoot.transform, "lbl_nextExp").GetComponent<UILabel>().text = string.Empty;
			}
			else
			{
				// Remaining experience to the next level, for example ExpMax 99 and Exp 90 give
				// "Next : 10".
				TGUtil.GetChild(PopupRoot.transform, "lbl_nextExp").GetComponent<UILabel>().text = "Next : " + (EquipItemData.ExpMax - EquipItemData.Exp + 1).ToString();
			}

			UILabel lvLabel = TGUtil.GetChild(PopupRoot.transform, "llbLevel").GetComponent<UILabel>();
			UISprite lvExpGuage = TGUtil.GetChild(PopupRoot.transform, "lvExpGuage").GetComponent<UISprite>();

			EffectsRoot.SetActive(true);

			int startExp = EquipItemData.PrevExp;
			int endExp = EquipItemData.Exp;
			float processedTime = 0f;

			int lastLevel = 0;
			int itemLevelGap = TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.LevelUp;

			// processedTime adds up real frame time, so the count-up lasts about one second
			// whatever the frame rate; for example, startExp 100, endExp 300 and processedTime 0.5
			// give curExp 200.
			while (processedTime < 1f)
			{
				processedTime += Time.deltaTime;
				int curExp = startExp + (int)((endExp - startExp) * (processedTime));
				int curLv = TGUtil.GetItemLevelFromExp((EquipItemData.ItemTable), curExp);

				lvLabel.text = TGUtil.GetItemLevelString(EquipItemData.ItemTable, curExp, EquipItemData.MaxLevel);

				TGItemexpsTable.ItemExpTable.sLv sLv = TGEquipmentData.GetLevelData(EquipItemData.ItemTable, curLv);

				if (curLv == EquipItemData.MaxLevel)
				{
					lvExpGuage.fillAmount = 0f;
				}
				else
				{
					// Fill is the fraction through the current level's range, for example ExpMin
					// 150, ExpMax 250 and curExp 200 give 0.5.
					lvExpGuage.fillAmount = (float)(curExp - sLv.ExpMin) / (float)(sLv.ExpMax - sLv.ExpMin);
				}

				// The option texts are refreshed only at level 30 or below and when the level
				// crosses a multiple of itemLevelGap. With a gap of 5, going from 4 to 5 refreshes
				// because 4/5 is 0 and 5/5 is 1, but going from 5 to 6 does not.
				if (curLv <= 30 && curLv != lastLevel && curLv / itemLevelGap != lastLevel / itemLevelGap)
				{
					TGUtil.GetChild(PopupRoot.transform, "Opts1").GetComponent<UILabel>().text = TGUtil.GetEquipItemInfoString(EquipItemData, false, curExp);
					TGUtil.GetChild(PopupRoot.transform, "Opts1_1").GetComponent<UILabel>().text = TGUtil.GetEquipItemValueString(EquipItemData, false, curExp);
					TGUtil.GetChild(PopupRoot.transform, "Opts_add").GetComponent<UILabel>().text = TGUtil.GetEquipAddInfoString(EquipItemData, false, curExp);
				}

				lastLevel = curLv;

				yield return TGUtil.WaitForEndOfFrame;
			}

			// Saves the shown experience so the next level-up animation starts from here.
			EquipItemData.PrevExp = EquipItemData.Exp;
		}
		else
		{
			TGUtil.GetChild(PopupRoot.transform, "lbl_title").GetComponent<UILabel>().text = "UIEquipGetNewOpt";
			// A vertical scale of zero hides the popup until the tween below grows it to full
			// size.
			PopupRoot.transform.localScale = new Vector3(1f, 0f, 1f);

			TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem(EquipItemData.ItemIndex);

			TGUtil.GetChild(PopupRoot.transform, "sprRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(ItemTable.Rarity);
			TGUtil.GetChild(PopupRoot.transform, "lblStat").GetComponent<UILabel>().text = ItemTable.NameSID;
			TGUtil.GetChild(PopupRoot.transform, "texIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemTable.Icon);

			TGUtil.GetChild(PopupRoot.transform, "OwnerSlot").gameObject.SetActive(true);

			TGUtil.GetChild(PopupRoot.transform, "IconType").GetComponent<UISprite>().spriteName = TGUtil.GetItemCategoryIcon(ItemTable.EquipCategory);

			if (hero != null)
			{
				TGUtil.GetChild(PopupRoot.transform, "sprCharicon_Portrait").GetComponent<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(hero.CharacterInfo.CharacterPrefab);
			}
			else
			{
				TGUtil.GetChild(PopupRoot.transform, "OwnerSlot").gameObject.SetActive(false);
			}

			TGUtil.GetChild(PopupRoot.transform, "Opts1").GetComponent<UILabel>().text = TGUtil.GetEquipItemInfoString(EquipItemData, false, -1);
			TGUtil.GetChild(PopupRoot.transform, "Opts1_1").GetComponent<UILabel>().text = TGUtil.GetEquipItemValueString(EquipItemData, false, -1);
			TGUtil.GetChild(PopupRoot.transform, "Opts_add").GetComponent<UILabel>().text = TGUtil.GetEquipAddInfoString(EquipItemData, false, -1);

			if (EquipItemData.Level == EquipItemData.MaxLevel)
			{
				TGUtil.GetChild(PopupRoot.transform, "lbl_nextExp").GetComponent<UILabel>().text = string.Empty;
			}
			else
			{
				TGUtil.GetChild(PopupRoot.transform, "lbl_nextExp").GetComponent<UILabel>().text = "Next : " + (EquipItemData.ExpMax - EquipItemData.Exp + 1).ToString();
			}

			TGUtil.GetChild(PopupRoot.transform, "llbLevel").GetComponent<UILabel>().text = TGUtil.GetItemLevelString(EquipItemData.ItemTable, EquipItemData.Exp, EquipItemData.MaxLevel);

			TGItemexpsTable.ItemExpTable.sLv sLv = TGEquipmentData.GetLevelData(EquipItemData.ItemTable, EquipItemData.Level);

			TGUtil.GetChild(PopupRoot.transform, "lvExpGuage").GetComponent<UISprite>().fillAmount = (float)(EquipItemData.Exp - sLv.ExpMin) / (float)(sLv.ExpMax - sLv.ExpMin);


			var tweener = TweenScale.Begin(PopupRoot, 0.2f, Vector3.one);
			tweener.ignoreTimeScale = false;
			tweener.method = UITweener.Method.EaseOut;

			// The two 0.1 second waits add up to the 0.2 second tween, so IsAnimFinished is set
			// about when the scale-in ends.
			yield return TGUtil.GetWaitForSeconds(0.1f);


			yield return TGUtil.GetWaitForSeconds(0.1f);
		}

		IsAnimFinished = true;
	}

	/// <summary>
	/// Hides only Root; EffectsRoot is switched off again on the next Show.
	/// </summary>
	public void OnClose()
	{
		if (IsAnimFinished)
		{
			Root.SetActive(false);
		}
	}
}
