/*
 * Base class for script steps run by a TGADVSystem. Subclasses implement Execute as a coroutine,
 * and ForceExcute, ClearResource, NeedLoadAsset and LoadAsset are optional hooks whose defaults do
 * nothing. Load fills a step's public fields by reflection from a dictionary of name-to-text
 * pairs, matching keys to field names exactly. GetColor maps each concrete step type to a display
 * colour.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public abstract class TGADVElement {

	/// <summary>
	/// Subclasses read NeedSkip from this system to cut their waits short, so it must be set before
	/// Execute runs.
	/// </summary>
	public TGADVSystem ParentSystem;
	public bool Wait = false;
	public int Line = -1;

	public abstract IEnumerator Execute();
	public virtual void ForceExcute()
	{
	}
	public virtual void ClearResource()
	{		
	}

	/// <summary>
	/// Fields whose names are missing from the dictionary keep their current values, and fields of
	/// unlisted types are ignored. A failed parse stores the TryParse default, so "abc" for an int
	/// field gives 0.
	/// </summary>
	public void Load(Dictionary<string, string> elements)
	{
		// GetFields with no binding flags returns only public fields, so private state such as
		// ThisIDindex is never loaded.
		var fi = this.GetType().GetFields();

		for(int i = 0; i < fi.Length; i++)
		{
			System.Reflection.FieldInfo info = fi[i];
			if(elements.ContainsKey(info.Name))
			{
				if(fi[i].FieldType == typeof(int[]))
				{
					int[] i_param = new int[1];
					// A null value leaves the array field unchanged; "3,x,5" gives {3, 0, 5}.
					if(elements[info.Name] != null)
					{
						string[] s_Param = elements[info.Name].Split(',');
						i_param = new int[s_Param.Length];
						for(int j = 0; j < i_param.Length; j++)
							int.TryParse(s_Param[j], out i_param[j]);

						fi[i].SetValue(this, i_param);
					}
				}
				else if(fi[i].FieldType == typeof(Color))
				{
					string[] s_Param = elements[info.Name].Split(',');
					// Colour text needs four comma-separated 0–255 values; fewer than four gives
					// white. Each value is scaled by 1/255, so "255,128,0,255" becomes about (1,
					// 0.502, 0, 1).
					if(s_Param.Length < 4)
						fi[i].SetValue(this, Color.white);
					else
					{
						float r, g, b;
						r = g = b = 0;
						float a0 = 0.0f;
						float.TryParse(s_Param[0], NumberStyles.Float, CultureInfo.InvariantCulture, out r);
						float.TryParse(s_Param[1], NumberStyles.Float, CultureInfo.InvariantCulture, out g);
						float.TryParse(s_Param[2], NumberStyles.Float, CultureInfo.InvariantCulture, out b);
						float.TryParse(s_Param[3], NumberStyles.Float, CultureInfo.InvariantCulture, out a0);
						r = r * 0.003921569f;
						g = g * 0.003921569f;
						b = b * 0.003921569f;
						a0 = a0 * 0.003921569f;
						fi[i].SetValue(this, new Color(r, g, b, a0));
					}
				}
				else if(fi[i].FieldType == typeof(string))
				{
					fi[i].SetValue(this, elements[info.Name]);
				}
				else if(fi[i].FieldType == typeof(int))
				{
					int i_param = 0;
					int.TryParse(elements[info.Name], out i_param);
					fi[i].SetValue(this, i_param);
				}
				else if(fi[i].FieldType == typeof(float))
				{
					float i_param = 0;
					// Floats parse with the invariant culture, so "1.5" reads the same under any
					// locale; the int parse above uses the current culture.
					float.TryParse(elements[info.Name], NumberStyles.Float, CultureInfo.InvariantCulture, out i_param);
					fi[i].SetValue(this, i_param);
				}
				else if(fi[i].FieldType == typeof(bool))
				{
					bool i_param = false;
					// bool.TryParse accepts "true" or "false" in any case; anything else stores
					// false.
					bool.TryParse(elements[info.Name], out i_param);
					fi[i].SetValue(this, i_param);
				}
				else if(fi[i].FieldType.IsSubclassOf (typeof (System.Enum)))
				{
					// IsDefined matches exact-case names, so only those reach Parse, and an
					// unknown name leaves the field as it was.
					if (Enum.IsDefined (fi[i].FieldType, elements[info.Name])) 
					{
						fi[i].SetValue (this, Enum.Parse (fi[i].FieldType, elements[info.Name], true));
					}
				}
			}
		}
	}

	public virtual bool NeedLoadAsset()
	{
		return false;
	}

	public virtual IEnumerator LoadAsset()
	{
		yield break;
	}


	/// <summary>
	/// Compares exact runtime types, so a subclass of a listed step type does not match its
	/// parent's entry.
	/// </summary>
	public virtual Color GetColor()
	{
		if(GetType() == typeof(TGADVDialogElement))											// Dialog
			return TGColors.ConvertColor(200, 50, 50, 255);
		else if(GetType() == typeof(TGADVNarrationElement))									// Dialog_Not Active
			return TGColors.ConvertColor(200, 100, 100, 255);
		else if(GetType() == typeof(TGADVSelectDialogElement))									// Dialog_select
			return TGColors.ConvertColor(200, 150, 150, 255);
		else if(GetType() == typeof(TGADVSetLayoutElement))									// Set layout
			return TGColors.ConvertColor(50, 200, 50, 255);
		else if(GetType() == typeof(TGADVChangeBGElement))										// Change BG
			return TGColors.ConvertColor(80, 200, 80, 255);
		else if(GetType() == typeof(TGADVOverlayColorEffectElement))										// Overlay
			return TGColors.ConvertColor(110, 200, 110, 255);
		else if(GetType() == typeof(TGADVShakeBGElement))										// Shake BG
			return TGColors.ConvertColor(140, 200, 140, 255);
		else if(GetType() == typeof(TGADVBGFadeInOutElement))										// Fade In Out
			return TGColors.ConvertColor(170, 200, 170, 255);
		else if(GetType() == typeof(TGADVSetAnimationElement))										// Animation
			return TGColors.ConvertColor(50, 50, 200, 255);
		else if(GetType() == typeof(TGADVSetEmotionElement))										// Emotion
			return TGColors.ConvertColor(70, 70, 200, 255);
		else if(GetType() == typeof(TGADVChangeCharColorElement))										// Color
			return TGColors.ConvertColor(90, 90, 200, 255);
		else if(GetType() == typeof(TGADVAppearCharElement))										// Appear
			return TGColors.ConvertColor(110, 110, 200, 255);
		else if(GetType() == typeof(TGADVCharFadeInOutElement))										// Char Fade In Out
			return TGColors.ConvertColor(130, 130, 200, 255);
		else if(GetType() == typeof(TGADVCharMoveElement))										// Char Move
			return TGColors.ConvertColor(150, 150, 200, 255);
		else if(GetType() == typeof(TGADVShakeCharElement))										// Char Shake
			return TGColors.ConvertColor(170, 170, 200, 255);
		else if(GetType() == typeof(TGADVFrameOutElement))										// Char FrameOut
			return TGColors.ConvertColor(190, 190, 200, 255);
		else if(GetType() == typeof(TGADVPlayBGMElement))										// BGM
			return TGColors.ConvertColor(100, 100, 0, 255);
		else if(GetType() == typeof(TGADVPlaySoundElement))										// Sound
			return TGColors.ConvertColor(150, 150, 0, 255);
		else if(GetType() == typeof(TGADVDelayElement))										// Delay
			return TGColors.ConvertColor(150, 150, 150, 255);
		else if(GetType() == typeof(TGADVCommentElement))										// Comment
			return TGColors.ConvertColor(50, 50, 50, 255);
		else if(GetType() == typeof(TGADVGotoElement))										// Goto
			return TGColors.ConvertColor(100, 100, 100, 255);
		// Types not listed above, including subclasses of listed types, get white.
		return Color.white;
	}
}
