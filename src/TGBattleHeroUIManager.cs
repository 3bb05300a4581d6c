/*
 * Owns the row of hero slots for the player's party. Awake attaches a TGBattleHeroUI to each
 * Character child and registers a weakly held static instance. Initialize binds the party's
 * characters to slots, and the Refresh methods forward battle updates to every slot. GroupFriend
 * is the root of the row, and ShowFriend and HideFriend toggle it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

class TGBattleHeroUIManager : MonoBehaviour
{
	[NonSerialized]
	[HideInInspector]
	public GameObject GroupFriend;
	GameObject GridEnemy;

	const int MaxEnemy = 10;
	const int MaxBoss = 3;

	[NonSerialized]
	[HideInInspector]
	public List<TGBattleHeroUI> HeroUIs = new List<TGBattleHeroUI>();

	/// <summary>
	/// Instance returns null until Awake has stored this object.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	void Awake()
	{
		s_Instance.Target = this;
		
		for (int slotIdx = 0; slotIdx < TGGlobal.MaxMember; ++slotIdx)
		{
			// List order follows the child names, so HeroUIs[i] is the child named Character plus
			// i.
			HeroUIs.Add(TGUtil.GetChild(transform, "Character" + slotIdx).AddComponent<TGBattleHeroUI>());
		}

		GroupFriend = TGUtil.GetChild(transform, "root");

		StartCoroutine(StartDeactive());
	}

	/// <summary>
	/// 처음 한번 active, deactive를 거쳐야 position값이 반영이 된다고 하여 두 프레임에 한번씩 거침
	/// </summary>
	/// <returns>The deactive.</returns>
	IEnumerator StartDeactive()
	{
		yield return TGUtil.WaitForEndOfFrame;
		yield return TGUtil.WaitForEndOfFrame;

		GroupFriend.SetActive(false);
	}

	/// <summary>
	/// Rebinds the first slot whose table index and helper flag both match. A helper and a
	/// non-helper with the same index count as different characters.
	/// </summary>
	public void Refresh(TGBattleCharacter InCharacter)
	{
		for (int slotIdx = 0; slotIdx < TGGlobal.MaxMember; ++slotIdx)
		{
			if (HeroUIs[slotIdx].CharIndex == InCharacter.CharacterTable.Index && HeroUIs[slotIdx].IsHelper == InCharacter.IsHelper)
			{
				HeroUIs[slotIdx].SetCharacter(InCharacter);

				break;
			}
		}
	}

	/// <summary>
	/// Hides every slot, then fills slots from 0 upward. It walks three corps of three columns and
	/// skips empty positions, so the used slots have no gaps. For example, if only positions 0, 1
	/// and 4 are occupied, slots 0 to 2 get those characters and the rest stay hidden.
	/// </summary>
	public void Initialize()
	{
		for (int i = 0; i < TGGlobal.MaxMember; i++)
		{
			HeroUIs[i].gameObject.SetActive(false);
		}
		
		int count = 0;
		if (TGBattle.Instance.BattleMode != TGBattle.BattleModeEnum.BM_RAID)
		{
			var allies = TGBattle.Instance.m_allies[0];
			for (int corpsNum = 0; corpsNum < 3; ++corpsNum)
			{
				for (int col = 0; col < 3; ++col)
				{
					TGSlotPosition NewSlot = TGBattleSlotManager.Instance.GetSlotByIndex(TGSlotPosition.BattleLocation.Party1, corpsNum * TGGlobal.PartyColNum + col);
					if (!allies.ContainsKey(NewSlot))
					{
						continue;
					}

					HeroUIs[count].gameObject.SetActive(true);
					HeroUIs[count].SetCharacter(allies[NewSlot]);
					count++;
				}
			}
		}
		else
		{
			// In a raid, the room slot index selects the allies table and, cast to a battle
			// location, the party whose positions are read.
			var allies = TGBattle.Instance.m_allies[TGRaidManager.Instance.RaidRoomSlotIdx];
			for (int corpsNum = 0; corpsNum < 3; ++corpsNum)
			{
				for (int col = 0; col < 3; ++col)
				{
					TGSlotPosition NewSlot = TGBattleSlotManager.Instance.GetSlotByIndex((TGSlotPosition.BattleLocation)TGRaidManager.Instance.RaidRoomSlotIdx, corpsNum * TGGlobal.PartyColNum + col);
					if (!allies.ContainsKey(NewSlot))
					{
						continue;
					}

					HeroUIs[count].gameObject.SetActive(true);
					HeroUIs[count].SetCharacter(allies[NewSlot]);
					count++;
				}
			}
		}
	}
	
	public TGBattleHeroUI GetHeroUI(TGBattleCharacter InCharacter)
	{
		for (int slotIdx = 0; slotIdx < TGGlobal.MaxMember; ++slotIdx)
		{
			if (HeroUIs[slotIdx].LinkedCharacter == InCharacter)
			{
				return HeroUIs[slotIdx];
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the slot's local position, or the zero vector when no slot is bound to the
	/// character.
	/// </summary>
	public Vector3 GetHeroUIPos(TGBattleCharacter InCharacter)
	{
		Vector3 result = new Vector3(0, 0, 0);

		for (int slotIdx = 0; slotIdx < TGGlobal.MaxMember; ++slotIdx)
		{
			if (HeroUIs[slotIdx].LinkedCharacter == InCharacter)
			{
				return HeroUIs[slotIdx].transform.localPosition;
			}
		}

		return result;
	}

	/// <summary>
	/// Each slot returns early unless the character is its own.
	/// </summary>
	public void RefreshHP(TGBattleCharacter InCharacter)
	{
		for (int slotIdx = 0; slotIdx < TGGlobal.MaxMember; ++slotIdx)
		{
			HeroUIs[slotIdx].RefreshHP(InCharacter);
		}
	}

	/// <summary>
	/// No character filter is applied here, because every slot recomputes its gauge from the shared
	/// battle gauge.
	/// </summary>
	public void RefreshUltiGauge()
    {
		for (int slotIdx = 0; slotIdx < TGGlobal.MaxMember; ++slotIdx)
		{
			HeroUIs[slotIdx].RefreshUltiGauge();
		}
	}

	public void RefreshUltiRemainTurn(TGBattleCharacter InCharacter)
	{
		for (int slotIdx = 0; slotIdx < TGGlobal.MaxMember; ++slotIdx)
		{
			HeroUIs[slotIdx].RefreshUltiRemainTurn(InCharacter);
		}
	}

	public bool IsShowFriend()
	{
		// activeInHierarchy is also false when a parent is inactive, unlike the activeSelf checks
		// used in the slots.
		return GroupFriend.activeInHierarchy;
	}

	public void ShowFriend()
	{
		GroupFriend.SetActive(true);
	}

	public void HideFriend()
	{
		GroupFriend.SetActive(false);
	}

	public static TGBattleHeroUIManager Instance
	{
		get { return (TGBattleHeroUIManager)s_Instance.Target; }
	}
}
