/*
 * Fakes a point light on characters without using Unity lighting: it reads range, intensity and
 * color from an attached Light, disables that Light, and instead pushes a distance-based tint onto
 * each nearby character as a color property keyed by this component's instance ID. Update
 * throttles recomputation to every UpdateDelay seconds, and the intensity can be scaled by a curve
 * that loops over one second. The set of characters comes from whichever scene singleton is found
 * first, in the order battle, field, town, dungeon, then the other dungeon field. OnDestroy walks
 * that same set in the same order to remove the property.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TGPointLight : MonoBehaviour
{
	protected virtual void OnEnable()
	{
	}

	private void Start()
	{
		// Values on an attached Light replace the Inspector values, and the Light is switched off
		// so only the character tint shows.
		this.RelPointLight = base.GetComponent<Light>();
		if (this.RelPointLight != null)
		{
			this.RelPointLight.enabled = false;
			this.Range = this.RelPointLight.range;
			this.Intensity = this.RelPointLight.intensity;
			this.LightColor = this.RelPointLight.color;
		}
		// Captured after the Light values so the curve always scales this base rather than an
		// already curved value.
		this.oriItensity = this.Intensity;
		// The instance ID gives each light its own color property key, so several lights can tint
		// one character independently.
		this.ColorPropKey = base.GetInstanceID();
		this.UpdateLight();
	}

	private void OnDestroy()
	{
		if (TGBattle.Instance)
		{
			using (Dictionary<TGSlotPosition, TGBattleCharacter>.Enumerator enumerator = TGBattle.Instance.m_enemies.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<TGSlotPosition, TGBattleCharacter> keyValuePair = enumerator.Current;
					keyValuePair.Value.RemoveColorProp((TGColorPropKey.Keys)this.ColorPropKey);
				}
			}
			// m_allies is a list of dictionaries, each walked in turn.
			for (int i = 0; i < TGBattle.Instance.m_allies.Count; i++)
			{
				using (Dictionary<TGSlotPosition, TGBattleCharacter>.Enumerator enumerator = TGBattle.Instance.m_allies[i].GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<TGSlotPosition, TGBattleCharacter> keyValuePair = enumerator.Current;
						keyValuePair.Value.RemoveColorProp((TGColorPropKey.Keys)this.ColorPropKey);
					}
				}
			}
		}
		else if (TGField.Instance && TGField.Instance.MainCharacter)
		{
			TGField.Instance.MainCharacter.RemoveColorProp((TGColorPropKey.Keys)this.ColorPropKey);
			for (int i = 0; i < TGField.Instance.PartyCharacters.Count; i++)
			{
				TGField.Instance.PartyCharacters[i].RemoveColorProp((TGColorPropKey.Keys)this.ColorPropKey);
			}
		}
		else if (TGTown.Instance && TGTown.Instance.MainCharacter)
		{
			TGTown.Instance.MainCharacter.RemoveColorProp((TGColorPropKey.Keys)this.ColorPropKey);
			for (int i = 0; i < TGTown.Instance.PartyCharacters.Count; i++)
			{
				TGTown.Instance.PartyCharacters[i].RemoveColorProp((TGColorPropKey.Keys)this.ColorPropKey);
			}
			using (Dictionary<int, TGTownCharacter>.Enumerator enumerator2 = TGTown.Instance.NPCCharacters.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					KeyValuePair<int, TGTownCharacter> keyValuePair2 = enumerator2.Current;
					keyValuePair2.Value.RemoveColorProp((TGColorPropKey.Keys)this.ColorPropKey);
				}
			}
		}
		else if (TGDungeonField.Instance && TGDungeonField.Instance.MainCharacter)
		{
			TGDungeonField.Instance.MainCharacter.RemoveColorProp((TGColorPropKey.Keys)this.ColorPropKey);
			for (int i = 0; i < TGDungeonField.Instance.PartyCharacters.Count; i++)
			{
				TGDungeonField.Instance.PartyCharacters[i].RemoveColorProp((TGColorPropKey.Keys)this.ColorPropKey);
			}
		}
		else if (TGMDungeonField.Instance && TGMDungeonField.Instance.MainCharacter)
		{
			TGMDungeonField.Instance.MainCharacter.RemoveColorProp((TGColorPropKey.Keys)this.ColorPropKey);
			for (int i = 0; i < TGMDungeonField.Instance.PartyCharacters.Count; i++)
			{
				TGMDungeonField.Instance.PartyCharacters[i].RemoveColorProp((TGColorPropKey.Keys)this.ColorPropKey);
			}
		}
	}

	private void Update()
	{
		// With the default 0.2 s delay at about 60 fps, roughly 13 frames accumulate (13 × 0.0167
		// ≈ 0.217) before one recompute.
		this.processedTime += Time.deltaTime;
		if (this.processedTime > this.UpdateDelay)
		{
			// UpdateLight runs before the reset because it adds processedTime to the curve clock;
			// resetting first would stop the curve from advancing.
			this.UpdateLight();
			this.processedTime = 0f;
		}
	}

	private void UpdateLight()
	{
		this.CurveUpdateTime += this.processedTime;
		if (this.UseCurve && this.LightItensityCurve != null)
		{
			// Subtracts one second once so the curve is sampled as a loop, e.g. 0.9 + 0.25 = 1.15
			// becomes 0.15.
			if (this.CurveUpdateTime > 1f)
			{
				this.CurveUpdateTime -= 1f;
			}
			// With the default curve, which is constant at 1, intensity stays at its original
			// value.
			this.Intensity = this.oriItensity * this.LightItensityCurve.Evaluate(this.CurveUpdateTime);
		}
		// These branches are exclusive, so only characters of the first scene singleton found get
		// lit.
		if (TGBattle.Instance)
		{
			using (Dictionary<TGSlotPosition, TGBattleCharacter>.Enumerator enumerator = TGBattle.Instance.m_enemies.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<TGSlotPosition, TGBattleCharacter> keyValuePair = enumerator.Current;
					this.ApplyLightToChar(keyValuePair.Value);
				}
			}
			for (int i = 0; i < TGBattle.Instance.m_allies.Count; i++)
			{
				using (Dictionary<TGSlotPosition, TGBattleCharacter>.Enumerator enumerator = TGBattle.Instance.m_allies[i].GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<TGSlotPosition, TGBattleCharacter> keyValuePair = enumerator.Current;
						this.ApplyLightToChar(keyValuePair.Value);
					}
				}
			}
		}
		else if (TGField.Instance && TGField.Instance.MainCharacter)
		{
			this.ApplyLightToChar(TGField.Instance.MainCharacter);
			for (int i = 0; i < TGField.Instance.PartyCharacters.Count; i++)
			{
				this.ApplyLightToChar(TGField.Instance.PartyCharacters[i]);
			}
		}
		else if (TGTown.Instance && TGTown.Instance.MainCharacter)
		{
			this.ApplyLightToChar(TGTown.Instance.MainCharacter);
			for (int i = 0; i < TGTown.Instance.PartyCharacters.Count; i++)
			{
				this.ApplyLightToChar(TGTown.Instance.PartyCharacters[i]);
			}
			using (Dictionary<int, TGTownCharacter>.Enumerator enumerator2 = TGTown.Instance.NPCCharacters.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					KeyValuePair<int, TGTownCharacter> keyValuePair2 = enumerator2.Current;
					this.ApplyLightToChar(keyValuePair2.Value);
				}
			}
		}
		else if (TGDungeonField.Instance && TGDungeonField.Instance.MainCharacter)
		{
			this.ApplyLightToChar(TGDungeonField.Instance.MainCharacter);
			for (int i = 0; i < TGDungeonField.Instance.PartyCharacters.Count; i++)
			{
				this.ApplyLightToChar(TGDungeonField.Instance.PartyCharacters[i]);
			}
		}
		else if (TGMDungeonField.Instance && TGMDungeonField.Instance.MainCharacter)
		{
			this.ApplyLightToChar(TGMDungeonField.Instance.MainCharacter);
			for (int i = 0; i < TGMDungeonField.Instance.PartyCharacters.Count; i++)
			{
				this.ApplyLightToChar(TGMDungeonField.Instance.PartyCharacters[i]);
			}
		}
	}

	/// <summary>
	/// Applies a quadratic falloff: the tint is LightColor × Intensity × (Range − d)² / Range²,
	/// full at distance 0 and zero at Range. Characters at or beyond Range have the property
	/// removed instead.
	/// </summary>
	private void ApplyLightToChar(TGCharacterBase character)
	{
		if (character == null)
		{
			return;
		}
		Vector4 vector = character.transform.position - base.transform.position;
		float num = vector.magnitude;
		vector.Normalize();
		if (num < this.Range)
		{
			// Example: Range 10, distance 5, Intensity 1 and white give 25 / 100 = 0.25 on each
			// channel.
			Vector4 vector2 = this.LightColor * ((this.Range - num) * (this.Range - num) * this.Intensity / (this.Range * this.Range));
			if (!this.AddColor)
			{
				// Without additive mode the tint is offset by white, so the 0.25 example becomes
				// 1.25 and the value is 1 at the edge of range.
				vector2 += new Vector4(1f, 1f, 1f, 0f);
			}
			// Alpha is forced to 1 after scaling, whatever the color's alpha produced.
			vector2.w = 1f;
			character.AddColorProp((TGColorPropKey.Keys)this.ColorPropKey, vector2, this.AddColor, 0f, 0f);
		}
		else
		{
			character.RemoveColorProp((TGColorPropKey.Keys)this.ColorPropKey);
		}
	}

	/// <summary>
	/// Distance in world units beyond which no tint is applied; replaced by the Light's range if
	/// one is attached.
	/// </summary>
	public float Range = 10f;

	public float Intensity = 1f;

	public Color LightColor = Color.white;

	/// <summary>
	/// Seconds between recomputations of every character's tint.
	/// </summary>
	public float UpdateDelay = 0.2f;

	public bool UseCurve = true;

	public AnimationCurve LightItensityCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);

	/// <summary>
	/// Passed to the character as the additive flag; when false the tint is offset by white.
	/// </summary>
	public bool AddColor;

	[NonSerialized]
	[HideInInspector]
	private Light RelPointLight;

	/// <summary>
	/// Base intensity the curve multiplies each update.
	/// </summary>
	private float oriItensity;

	private int ColorPropKey;

	/// <summary>
	/// Position on the intensity curve, kept within one second when the curve is in use.
	/// </summary>
	private float CurveUpdateTime;

	private float processedTime;
}
