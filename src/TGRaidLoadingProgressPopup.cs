/*
 * Shows a four-slot raid loading popup. Awake caches each slot's portrait, gauge and number
 * sprite, then hides the popup. Show sets portraits from each corps' leader hero, clears the
 * per-slot latches and starts ShowLoop. ShowLoop polls TGRaidManager.Instance.IsReady every frame:
 * a slot that turns ready gets a 3-second fill, the RaidRoomSlotIdx slot is shown full, and the
 * others are reset. Hide stops both coroutines by name.
 */
using UnityEngine;
using System.Collections;

public class TGRaidLoadingProgressPopup : MonoBehaviour 
{
	public GameObject Root;
	private UITexture[] characterTexs = new UITexture[4];
	private UISprite[] characterGages = new UISprite[4];
	private UISprite[] characterNums = new UISprite[4];
	/// <summary>
	/// Per-slot latch: once it is true, ShowLoop leaves that slot alone, so its fill animation
	/// starts only once; Show clears it.
	/// </summary>
	private bool[] IsCharacterAnims = new bool[4];

	private void Awake()
	{
		if (Root == null)
		{
			Root = TGUtil.GetChild(transform, "Root");
		}
		for (int i = 0; i  < Root.transform.childCount; i++)
		{
			Transform tr = TGUtil.GetChild(Root.transform, "Slot_" + i).transform;
			characterTexs[i] = TGUtil.GetChild(tr, "texHero").GetComponent<UITexture>();
			characterGages[i] = TGUtil.GetChild(tr, "Sprite_gage").GetComponent<UISprite>();
			// The number sprite name is 1-based, so slot 0 binds "Sprite_Num1".
			characterNums[i] = TGUtil.GetChild(tr, "Sprite_Num" + (i+1)).GetComponent<UISprite>();

			characterTexs[i].mainTexture = null;
			characterGages[i].fillAmount = 0;
		}
		Hide();
	}

	public void Show()
	{
		if (TGRaid.raidInstance == null)
			return;

		for (int i = 0; i < TGRaidManager.Instance.CorpsDatas.Count; i++)
		{
			SetCharacterTexture(i, TGRaidManager.Instance.CorpsDatas[i].heros[TGRaidManager.Instance.CorpsDatas[i].LeaderCharacter].characterindex);

		}

		System.Array.Clear(IsCharacterAnims, 0, IsCharacterAnims.Length);
		// Started by string name so that Hide can stop it with StopCoroutine using the same name.
		StartCoroutine("ShowLoop");
		Root.SetActive(true);
	}

	public void SetCharacterTexture(int corpsNum, int leaderIndex)
	{
		TGCharsTable.Character tc = TGCharsTable.Instance.GetCharacter(leaderIndex);
		if (tc != null && characterTexs.Length > corpsNum)
		{
			characterTexs[corpsNum].mainTexture = TGUtil.GetCharacterIconTexture(tc);
		}
	}

	private IEnumerator ShowLoop()
	{
		while (true)
		{
			// Polling ends for good unless the ready list has exactly one entry per slot (four).
			if (TGRaidManager.Instance.IsReady.Count != characterGages.Length)
				break;

			for (int i = 0; i < characterGages.Length; i++)
			{
				if (IsCharacterAnims[i])
					continue;

				// Ready is tested first, so a ready RaidRoomSlotIdx slot still gets the animated
				// fill.
				if (TGRaidManager.Instance.IsReady[i])
				{
					IsCharacterAnims[i] = true;
					characterNums[i].spriteName = "UI_bnt_Character_formation_off_" + (i + 1);
					StartCoroutine("ReadyFinishedAnim", i);
				}
				else if (TGRaidManager.Instance.RaidRoomSlotIdx == i)
				{
					IsCharacterAnims[i] = true;
					characterGages[i].fillAmount = 1;
					characterNums[i].spriteName = "UI_bnt_Character_formation_on_" + (i + 1);
				}
				else
				{
					characterGages[i].fillAmount = 0;
					characterNums[i].spriteName = "UI_bnt_Character_formation_disabled_" + (i + 1);
				}
			}

			yield return TGUtil.WaitForEndOfFrame;
		}
	}

	private IEnumerator ReadyFinishedAnim(int slotIndex)
	{
		float time = 0;

		while (time < 3f)
		{
			time += Time.deltaTime;
			// Linear fill over 3 seconds: at time 1.5 the gauge reads 0.5. The last line leaves it
			// at exactly 1.
			characterGages[slotIndex].fillAmount = Mathf.Lerp(0, 1, time / 3f);
			yield return null;
		}
		characterGages[slotIndex].fillAmount = 1;
	}

	public void Hide()
	{
		StopCoroutine("ShowLoop");
		StopCoroutine("ReadyFinishedAnim");
		Root.SetActive(false);
	}
}
