/*
 * Base for effect players driven by an animation name; Play is an empty virtual here.
 */
using UnityEngine;

public class TGEffectPlayerBase : MonoBehaviour 
{
	public string[] Animations;
	
	virtual public void Play( string aniname)
	{
		
	}
}
