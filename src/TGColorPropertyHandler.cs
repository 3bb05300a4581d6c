/*
 * Keeps keyed color overrides for a character and combines them into one color that is set on
 * every gathered SkeletonAnimation. Each property fades from its previous target to a new one over
 * a duration. CalcColor advances those fades, drops properties that have settled on a neutral
 * value, then adds the additive colors to BaseColor and multiplies in the rest. GatherRenderers
 * must run first, since CalcColor returns early without renderers, and LateUpdate only
 * recalculates while isDirty shows a fade is still running.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGColorPropKey {
    public enum Keys {
        Reducting       = 1,
        Promoting       = 2,
        Upgrading       = 3,
        Scouting        = 4,
        TurnEnd         = 5,
        Selected        = 6,
        FadeEffect      = 7,
        Danger          = 8,
        Frozen          = 9,
        Hit             = 10,

        PointLightStart = 1000,
        PointLightEnd   = 2000,
    }

    public static Color DangerColorStart = new Color(0.7f, 0.7f, 0.7f, 1f);
    public static Color DangerColorEnd = new Color(1.5f, 0.9f, 0.9f, 1f);


    public static Color FrozenColorStart = new Color(0.7f, 0.7f, 0.7f, 1f);
    public static Color FrozenColorEnd = new Color(0.9f, 0.9f, 1.5f, 1f);
}



public class TGColorPropertyHandler
{
	public class ColorProp
	{
		public TGColorPropKey.Keys 	Key;

		public Vector4 				OriColor = new Color(1f, 1f, 1f, 1f);
		public Vector4 				DestColor = new Color(1f, 1f, 1f, 1f);
		public Vector4 				CurColor = new Color(1f, 1f, 1f, 1f);
        public float				Duration;
		public float				ProcessedTime;
		public bool					isAdd;			// false : mul ( 기본적으로 추가된 것이 아니면 곱셈 계열로 계산 )
	}


	public 	GameObject 							gameObject;
	private SkeletonAnimation[] 				SkeletonAnimations;
	public Dictionary<TGColorPropKey.Keys, ColorProp> 	Colors = new Dictionary<TGColorPropKey.Keys, ColorProp>();
	private Color								BaseColor			= Color.gray;
	private bool 								isDirty;


    public void SetBaseColor(Color color)
    {
        BaseColor = color;
		CalcColor();
    }

	public void Clear()
	{
        if (SkeletonAnimations != null)
        {			
			for ( int i = 0; i < SkeletonAnimations.Length; i++ ) {
				SkeletonAnimations[i] = null;
			}		
			SkeletonAnimations = null;
		}
	}


	public void GatherRenderers()
	{
        SkeletonAnimations = gameObject.GetComponentsInChildren<SkeletonAnimation>(true);
	}

	// Color Array에 새로운 Color를 추가하거나 refresh를 활성화한다
	public void AddColorProp(TGColorPropKey.Keys key, Vector4 color, bool isAdd, float duration)
	{
		ColorProp curProp = null;
		if (Colors.ContainsKey(key) ) {
			curProp = Colors[key];
		} else {
			curProp = new ColorProp();
			Colors.Add(key, curProp);
		}

		curProp.Key				= key;
		curProp.isAdd			= isAdd;
		// The new fade starts from the previous target rather than from CurColor; for a new key
		// that start is white.
		curProp.OriColor		= curProp.DestColor;
		curProp.DestColor		= color;
		curProp.Duration		= duration;
		curProp.ProcessedTime	= 0;

		isDirty					= true;
	}


    public void RemoveAll()
    {
        Colors.Clear();
        CalcColor();
    }

	public void RemoveColorProp(TGColorPropKey.Keys key)
	{
		if ( Colors.ContainsKey(key) ) {
			Colors.Remove(key);
			CalcColor();
		}
	}


	public void LateUpdate()
	{
		// Callers must invoke this each frame, because isDirty stays set while any fade is
		// unfinished.
		if (isDirty) {
			CalcColor();
		}
	}

	public void CalcColor()
	{
        if (SkeletonAnimations == null)
            return;

		isDirty                     = false;
		List<int> finishedColor 	= new List<int>();
		foreach (ColorProp prop in Colors.Values) {
			// Time advances here, so every CalcColor call, including ones from SetBaseColor or
			// RemoveColorProp, moves each fade forward by a frame.
			prop.ProcessedTime 		+= Time.deltaTime; 

			// For example, Duration 2 and ProcessedTime 0.5 give ratio 0.25, a quarter of the way
			// from OriColor to DestColor.
			float ratio 			= Mathf.Clamp(prop.ProcessedTime / prop.Duration, 0.0f, 1.0f);
			if ( ratio == 1f ) {
				prop.CurColor 		= prop.DestColor;
			} else if ( ratio == 0f ) {
				prop.CurColor 		= prop.OriColor;
			} else {
				prop.CurColor 		= prop.OriColor + (prop.DestColor - prop.OriColor) * ratio; 
			}

			if ( ratio < 1.0f ) {
				// 처리가 안되었다.
				isDirty 			= true;
			} else {
				// A settled property is removed only when it is neutral, one in every channel for
				// multiply and zero for add, so fading a key to neutral clears it.
				if ( !prop.isAdd ) {
					if ( prop.CurColor == Vector4.one )
						finishedColor.Add((int)prop.Key);
				}
				else {
					if ( prop.CurColor == Vector4.zero )
						finishedColor.Add((int)prop.Key);
				}
			}
		}

		for ( int i = 0; i < finishedColor.Count; i++ ) {
			if ( Colors.ContainsKey((TGColorPropKey.Keys)finishedColor[i]) )
				Colors.Remove((TGColorPropKey.Keys)finishedColor[i]);
		}

		Vector4 curFinalcolor = (Vector4)BaseColor;

		// All additive colors are summed onto BaseColor before any multiply, so the order of keys
		// does not matter: a gray 0.5 channel plus 0.2, scaled by 2, gives 1.4.
		foreach ( ColorProp prop in Colors.Values ) {
			if ( prop.isAdd )
				curFinalcolor = curFinalcolor + prop.CurColor;
		}

		foreach ( ColorProp prop in Colors.Values ) {
			if ( !prop.isAdd )
				curFinalcolor = Vector4.Scale(curFinalcolor, prop.CurColor);
		}

        for (int i = 0; i < SkeletonAnimations.Length; i++)
        {
            if (SkeletonAnimations[i] == null)
                continue;

            SkeletonAnimations[i].ObjectColor = curFinalcolor;
        }
	}
}
