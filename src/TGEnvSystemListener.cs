/*
 * Recolors assigned materials per time of day. Awake subscribes to TGEnvSystem.OnTODChanged and
 * resolves each entry's color property to an ID, with -1 marking entries to skip. On each
 * broadcast, an entry first saves its material's current color and then receives the day, evening
 * or night color. OnDestroy unsubscribes and writes the saved colors back.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGEnvSystemListener : MonoBehaviour 
{
	[System.Serializable]
	public class MatTODInfo
	{
		public Material Material;
		
		[System.NonSerialized]
		[HideInInspector]
		public bool		OriColorSet;
		
		[System.NonSerialized]
		[HideInInspector]
		public Color	OriColor = Color.white;

		public Color	DayColor = Color.white;
		public Color	EveningColor = Color.white;
		public Color	NightColor = Color.white;

		public string	MatColorProp = "_TintColor";
		
		/// <summary>
		/// Stays -1 until Awake resolves it, and remains -1 when the material lacks the property.
		/// </summary>
		[System.NonSerialized]
		[HideInInspector]
		public int		ColorPropID = -1;
	}

	[HideInInspector]
	public List<MatTODInfo>	TODInfos = new List<MatTODInfo>();

	void Awake()
	{
		TGEnvSystem.OnTODChanged += new TGEnvSystem.TODChangedDelegate(OnTODChanged);

		for(int i = 0; i < TODInfos.Count; i++)
		{
			MatTODInfo info = TODInfos[i];
			
			if(info.Material == null)
			{
				continue;
			}

			// The two known names use IDs cached on TGGlobal; any other name is looked up with
			// Shader.PropertyToID.
			if(info.MatColorProp.Equals("_TintColor"))
			{
				if(info.Material.HasProperty(TGGlobal.TintColorID) == false)
				{
					info.ColorPropID = -1;
				}
				else
				{
					info.ColorPropID = TGGlobal.TintColorID;
				}
			}
			else if(info.MatColorProp.Equals("_waterColor"))
			{
				if(info.Material.HasProperty(TGGlobal.WaterColorID) == false)
				{
					info.ColorPropID = -1;
				}
				else
				{
					info.ColorPropID = TGGlobal.WaterColorID;
				}
			}
			else
			{
				if(info.Material.HasProperty(info.MatColorProp) == false)
				{
					info.ColorPropID = -1;
				}
				else
				{
					info.ColorPropID = Shader.PropertyToID(info.MatColorProp);
				}
			}
		}
	}

	void OnDestroy()
	{
		// A new delegate wrapping the same method and target compares equal, so this removes the
		// handler added in Awake.
		TGEnvSystem.OnTODChanged -= new TGEnvSystem.TODChangedDelegate(OnTODChanged);

		for(int i = 0; i < TODInfos.Count; i++)
		{
			if(TODInfos[i].Material == null)
				continue;

			if(TODInfos[i].OriColorSet == false)
				continue;

			if(TODInfos[i].ColorPropID != -1)
			{
				TODInfos[i].Material.SetColor(TODInfos[i].ColorPropID, TODInfos[i].OriColor);
			}
		}
	}

	void OnTODChanged(TGEnvSystem.TimeOfDay day)
	{
		TGLightMapDataHandler lightMapDataHandler = GetComponentInParent<TGLightMapDataHandler>();
		// Under a TGLightMapDataHandler with UseTimeOfDay off, every broadcast is treated as DAY.
		if (lightMapDataHandler && !lightMapDataHandler.UseTimeOfDay)
		{
			day = TGEnvSystem.TimeOfDay.DAY;
		}

		for(int i = 0; i < TODInfos.Count; i++)
		{
			MatTODInfo info = TODInfos[i];
			
			if(info.Material == null)
				continue;

			if(info.ColorPropID == -1)
				continue;

			// The color is captured only on the first change, so later periods never overwrite the
			// value that OnDestroy restores.
			if(info.OriColorSet == false)
			{
				if(info.ColorPropID != -1)
				{
					info.OriColor = info.Material.GetColor(info.ColorPropID);
				}

				info.OriColorSet = true;
			}

			if(info.ColorPropID != -1)
			{
				if(day == TGEnvSystem.TimeOfDay.DAY)
				{
					info.Material.SetColor(TODInfos[i].ColorPropID, info.DayColor);
				}
				else if(day == TGEnvSystem.TimeOfDay.EVENING)
				{
					info.Material.SetColor(TODInfos[i].ColorPropID, info.EveningColor);
				}
				else if(day == TGEnvSystem.TimeOfDay.NIGHT)
				{
					info.Material.SetColor(TODInfos[i].ColorPropID, info.NightColor);
				}
			}
		}
	}
}
