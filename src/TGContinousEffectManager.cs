using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps every lasting effect of the battle. An effect is a TGContinousEffect on its own object
/// beside the fighter it sits on; it counts down one per turn of that fighter and removes itself
/// (DoDestroy) when its turns run out. Passive effects, and those a raid partner reported, never
/// count down here: they end only when removed.
/// </summary>
public class TGContinousEffectManager : MonoBehaviour
{
	/// <summary>
	/// A weak reference, so the static does not keep the manager of an ended battle alive.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	public static TGContinousEffectManager Instance
	{
		get { return s_Instance.Target as TGContinousEffectManager; }
	}

	[HideInInspector]
	public List<TGContinousEffect> EffectList = new List<TGContinousEffect>();

	void Awake()
	{
		s_Instance.Target = this;
	}

	/// <summary>
	/// Puts effect InIndex of the table on InTarget and returns it, or null for an unknown index.
	/// When the target already has that effect, its AccumType decides: TurnReset restarts the
	/// existing one's turns, TurnAdd adds the turns to it, and Accum stacks a second effect.
	/// InIsDelayTurn skips the first countdown, so an effect given during a turn still lasts its
	/// full count; InIsPassiveSkill keeps it from counting down at all.
	/// </summary>
	public TGContinousEffect AddContEffect(int InIndex, TGBattleCharacter InCaster, TGBattleCharacter InTarget, bool InIsDelayTurn = true, bool InIsPassiveSkill = false)
	{
		TGConteffectsTable.ContEff Table = TGConteffectsTable.Instance.GetContEff(InIndex);
		if (Table == null || InTarget == null)
		{
			return null;
		}

		TGContinousEffect Held = GetEffect(InTarget, InIndex);
		if (Held != null && Table.AccumType == TGEnums.ContEffAccumTypes.TurnReset)
		{
			Held.Caster = InCaster;
			Held.RemainTurn = Table.Time;
			Held.Reset();
			return Held;
		}
		if (Held != null && Table.AccumType == TGEnums.ContEffAccumTypes.TurnAdd)
		{
			Held.RemainTurn += Table.Time;
			return Held;
		}

		GameObject EffectObject = new GameObject("ContEffect_" + InIndex);
		EffectObject.transform.parent = InTarget.transform.parent;
		EffectObject.transform.localPosition = InTarget.transform.localPosition;
		EffectObject.transform.localScale = Vector3.one;

		TGContinousEffect Effect = EffectObject.AddComponent<TGContinousEffect>();
		Effect.ContEffectIndex = InIndex;
		Effect.Target = TGContinousEffect.EffectTarget.Character;
		Effect.Character = InTarget;
		Effect.SlotIndex = InTarget.SlotPosition;
		Effect.Caster = InCaster;
		if (InCaster != null)
		{
			Effect.CasterCorps = InCaster.CorpsNum;
			Effect.CasterAttack = InCaster.ATK;
		}
		Effect.RemainTurn = Table.Time;
		Effect.IsDelayTurn = InIsDelayTurn;
		Effect.IsPassiveSkill = InIsPassiveSkill;
		EffectList.Add(Effect);

		if (TGBattleUI.Instance != null && TGBattleUI.Instance.HelpPopup != null)
		{
			TGBattleUI.Instance.HelpPopup.AddContEffect(Effect);
		}
		return Effect;
	}

	/// <summary>
	/// Runs one turn of InCharacter's effects: each ticks (damage, heal, spreading), then counts
	/// down, and those left with no turns end. Waits InProcessTime afterwards when any ticked, so
	/// their numbers can be seen.
	/// </summary>
	public IEnumerator ContinousEffectProcedure(TGBattleCharacter InCharacter, float InProcessTime)
	{
		List<TGContinousEffect> Effects = GetEffectList(InCharacter);
		bool Ticked = false;
		for (int i = 0; i < Effects.Count; ++i)
		{
			TGContinousEffect Effect = Effects[i];
			if (Effect == null || Effect.IsPassiveSkill || !EffectList.Contains(Effect))
			{
				continue;
			}
			Effect.ApplyContinousEffect();
			Ticked = true;
			if (Effect.IsDelayTurn)
			{
				Effect.IsDelayTurn = false;
				continue;
			}
			Effect.RemainTurn -= 1f;
			if (Effect.RemainTurn <= 0f)
			{
				Effect.DoDestroy();
			}
		}
		if (Ticked && InProcessTime > 0f)
		{
			yield return TGUtil.GetWaitForSeconds(InProcessTime);
		}
	}

	/// <summary>
	/// The effects on one fighter, in the order they were given; a new list each call.
	/// </summary>
	public List<TGContinousEffect> GetEffectList(TGBattleCharacter InCharacter)
	{
		List<TGContinousEffect> Result = new List<TGContinousEffect>();
		for (int i = 0; i < EffectList.Count; ++i)
		{
			if (EffectList[i] != null && EffectList[i].Character == InCharacter)
			{
				Result.Add(EffectList[i]);
			}
		}
		return Result;
	}

	public TGContinousEffect GetContEffectByType(TGBattleCharacter InCharacter, TGEnums.ContEffTypes InType)
	{
		List<TGContinousEffect> Effects = GetEffectList(InCharacter);
		for (int i = 0; i < Effects.Count; ++i)
		{
			if (Effects[i].EffectTable != null && Effects[i].EffectTable.Type == InType)
			{
				return Effects[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The table index of the fighter's first effect of this type, or -1.
	/// </summary>
	public int GetContEffectIndexByType(TGBattleCharacter InCharacter, TGEnums.ContEffTypes InType)
	{
		TGContinousEffect Effect = GetContEffectByType(InCharacter, InType);
		return (Effect != null) ? Effect.ContEffectIndex : -1;
	}

	public bool HasContEffectCategory(TGBattleCharacter InCharacter, TGEnums.ConteffCategory InCategory)
	{
		List<TGContinousEffect> Effects = GetEffectList(InCharacter);
		for (int i = 0; i < Effects.Count; ++i)
		{
			if (Effects[i].EffectTable != null && Effects[i].EffectTable.Category == InCategory)
			{
				return true;
			}
		}
		return false;
	}

	public void RemoveContEffectCategory(TGBattleCharacter InCharacter, TGEnums.ConteffCategory InCategory)
	{
		List<TGContinousEffect> Effects = GetEffectList(InCharacter);
		for (int i = 0; i < Effects.Count; ++i)
		{
			if (Effects[i].EffectTable != null && Effects[i].EffectTable.Category == InCategory)
			{
				Effects[i].DoDestroy();
			}
		}
	}

	/// <summary>
	/// Ends every effect of table index InIndex on the fighter.
	/// </summary>
	public void RemoveContEffect(TGBattleCharacter InCharacter, int InIndex)
	{
		List<TGContinousEffect> Effects = GetEffectList(InCharacter);
		for (int i = 0; i < Effects.Count; ++i)
		{
			if (Effects[i].ContEffectIndex == InIndex)
			{
				Effects[i].DoDestroy();
			}
		}
	}

	/// <summary>
	/// Purify: ends the fighter's harmful effects, those whose applying text is Negative.
	/// </summary>
	public void ClearNegativeEffect(TGBattleCharacter InCharacter)
	{
		List<TGContinousEffect> Effects = GetEffectList(InCharacter);
		for (int i = 0; i < Effects.Count; ++i)
		{
			if (Effects[i].EffectTable != null && Effects[i].EffectTable.ApplyingText.Type == TGEnums.ContEffApplyingTextTypes.Negative)
			{
				Effects[i].DoDestroy();
			}
		}
	}

	/// <summary>
	/// A hit breaks the ice: the fighter's Frozen effects end at once.
	/// </summary>
	public void RemoveFrozenEffect(TGBattleCharacter InCharacter)
	{
		List<TGContinousEffect> Effects = GetEffectList(InCharacter);
		for (int i = 0; i < Effects.Count; ++i)
		{
			if (Effects[i].EffectTable != null && Effects[i].EffectTable.Type == TGEnums.ContEffTypes.Frozen)
			{
				Effects[i].HitAndDestroy();
			}
		}
	}

	/// <summary>
	/// Ends the effects lying on ground slots, as the party moves on to the next stage node.
	/// </summary>
	public void ClearGroundEffect()
	{
		List<TGContinousEffect> Effects = new List<TGContinousEffect>(EffectList);
		for (int i = 0; i < Effects.Count; ++i)
		{
			if (Effects[i] != null && Effects[i].Target == TGContinousEffect.EffectTarget.Ground)
			{
				Effects[i].DoDestroy();
			}
		}
	}

	private TGContinousEffect GetEffect(TGBattleCharacter InCharacter, int InIndex)
	{
		List<TGContinousEffect> Effects = GetEffectList(InCharacter);
		for (int i = 0; i < Effects.Count; ++i)
		{
			if (Effects[i].ContEffectIndex == InIndex)
			{
				return Effects[i];
			}
		}
		return null;
	}
}
