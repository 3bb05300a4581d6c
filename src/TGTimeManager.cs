/*
 * Keeps named time-scale factors in a static dictionary and sets Time.timeScale to their product
 * after every add or remove. For example, factors 0.5 and 0.4 give 0.2, and an empty dictionary
 * gives 1. Adding an existing key replaces its factor.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGTimeManager : MonoBehaviour
{
	public static Dictionary<string, float> TimeMgr = new Dictionary<string, float>();
	public static void AddTimeScale( string key, float value )
	{
		if( TimeMgr.ContainsKey( key ) == false )
		{
			TimeMgr.Add( key, value );
		}
		else
		{
			TimeMgr[key] = value;
		}

		ResetTimeScale();
	}

	private static void ResetTimeScale()
	{
		float newScale = 1.0f;
		Dictionary<string, float>.Enumerator it = TimeMgr.GetEnumerator();
		while( it.MoveNext() == true )
		{
			newScale *= it.Current.Value;
		}
		Time.timeScale = newScale;
	}

	public static void RemoveTimeScale( string key )
	{
		if( TimeMgr.ContainsKey( key ) == true )
		{
			TimeMgr.Remove( key );
		}

		ResetTimeScale();
	}

	public static float GetTimeScale( string key )
	{
		float returnVal = 1.0f;
		// Returns 1 for a key that has no factor.
		if( TimeMgr.TryGetValue( key, out returnVal ) == true )
			return returnVal;

		return 1.0f;
	}
}
