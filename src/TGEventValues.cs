/*
 * A string key-value store for an element's settings, filled either all at once from a parsed CSV
 * row or from an XML node's attributes, and read back through typed getters. Each getter looks up
 * the key and converts the text, falling back to a default when the key is absent. Some
 * conversions throw on malformed text, while others fall back to the default.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
/// <summary>
/// TG event values.
/// </summary>
public class TGEventValues
{
	public Dictionary<string,string> Values = new Dictionary<string,string>();
	public TGEventValues()
	{
	}

	public virtual void ParseCSV(Dictionary<string,string> elementsDict)
	{
		// Takes the caller's dictionary itself and drops any earlier values, so later AddValue
		// calls change that same dictionary.
		Values = elementsDict;
	}
	public virtual void ParseXml(XmlNode CurNode)
	{
		GatherValues(CurNode);
	}

	protected void GatherValues( XmlNode CurNode )
	{
		for (int i = 0; i < CurNode.Attributes.Count; i++)
		{
			var AttrSlot = CurNode.Attributes[i];
			// Values are trimmed. Dictionary.Add throws on a repeated key, so parsing XML twice
			// into one instance fails.
			Values.Add(AttrSlot.Name , AttrSlot.Value.Trim());
		}
	}

	public bool HasValue( string key )
	{
		return Values.ContainsKey(key);
	}

	public virtual void AddValue( string key , string value )
	{
		if (Values.ContainsKey(key))
		{
			Values[key] = value;
			return;
		}

		Values.Add(key,value);
	}

	/// <summary>
	/// Absent, empty or non-numeric text all yield defaultVal. For example, "12" gives 12 and "abc"
	/// gives -1 with the default.
	/// </summary>
	public int GetInt( string key , int defaultVal = -1 )
	{
		string CheckStrVal = string.Empty;
		if (Values.TryGetValue(key , out CheckStrVal))
		{
			if ( string.IsNullOrEmpty(CheckStrVal) )
				return defaultVal;

			int Result = defaultVal;
			if( int.TryParse(CheckStrVal , out Result) )
				return Result;
		}
		return defaultVal;
	}

	public TGSlotPosition GetSlotPosition( string key )
	{
		string CheckStrVal = string.Empty;
		if (Values.TryGetValue(key , out CheckStrVal))
		{
			string[] SplitedGrid = CheckStrVal.Split(',');

			// A single number gives a zero second coordinate, so "3" and "3," both yield (3,0). A
			// non-numeric first part makes Convert.ToInt32 throw.
			TGSlotPosition  Pos = new TGSlotPosition(
									System.Convert.ToInt32(SplitedGrid[0])
									, SplitedGrid.Length > 1 && SplitedGrid[1] != string.Empty ? 
										System.Convert.ToInt32(SplitedGrid[1]) : 0 );

			return Pos;
		}
		return new TGSlotPosition(0,0);
	}

	public int[] GetTownGridPos(string key)
	{
		string CheckStrVal = string.Empty;
		if (Values.TryGetValue(key , out CheckStrVal))
		{
			string[] SplitedGrid = CheckStrVal.Split(',');
			// Anything other than exactly two parts returns {0,0}. A part that fails TryParse
			// becomes 0, so "4,x" gives {4,0}.
			if (SplitedGrid.Length == 2)
			{
				int X = 0;
				int Y = 0;
				int.TryParse(SplitedGrid[0] , out X);
				int.TryParse(SplitedGrid[1] , out Y);

				return new int[]{X,Y};
			}
		}
		return new int[]{0,0};
	}

	public Vector3 GetVector3( string key )
	{
		string CheckStrVal = string.Empty;
		if (Values.TryGetValue(key , out CheckStrVal))
		{
			if ( string.IsNullOrEmpty(CheckStrVal) )
				return Vector3.zero;

			string[] SplitedVector3 = CheckStrVal.Split(',');

			// Parsed with the invariant culture, so decimals use a dot. A missing y or z defaults
			// to 1, not 0, so "2" gives (2,1,1).
			Vector3 ResVector = new Vector3( float.Parse( SplitedVector3[0], CultureInfo.InvariantCulture ) , 
				SplitedVector3.Length > 1 && SplitedVector3[1] != string.Empty ?
				float.Parse(SplitedVector3[1], CultureInfo.InvariantCulture) : 1 ,
				SplitedVector3.Length > 2 && SplitedVector3[2] != string.Empty ?
				float.Parse(SplitedVector3[2], CultureInfo.InvariantCulture) : 1 );

			return ResVector;
		}
		return Vector3.zero;
	}

	public Color GetColor(string key)
	{
		string CheckStrVal = string.Empty;
		if (Values.TryGetValue(key , out CheckStrVal))
		{
			string[] SplitedColor = CheckStrVal.Split(',');

			// A missing green, blue or alpha part defaults to 1, so "0.5" gives (0.5,1,1,1). An
			// absent key gives white.
			Color ResColor = new Color( (float) System.Convert.ToDouble(SplitedColor[0], CultureInfo.InvariantCulture)	
										, SplitedColor.Length > 1 && SplitedColor[1] != string.Empty ? 
											float.Parse(SplitedColor[1], CultureInfo.InvariantCulture) : 1 
										, SplitedColor.Length > 2 && SplitedColor[2] != string.Empty ? 
											float.Parse(SplitedColor[2], CultureInfo.InvariantCulture) : 1 
										, SplitedColor.Length > 3 && SplitedColor[3] != string.Empty ? 
											float.Parse(SplitedColor[3], CultureInfo.InvariantCulture) : 1 );

			return ResColor;
		}
		return Color.white;
	}

	public string GetString( string key , string defalutValue = "" )
	{
		string CheckStrVal = string.Empty;
		if (Values.TryGetValue(key , out CheckStrVal))
		{
			return CheckStrVal;
		}
		return defalutValue;
	}

	public bool GetBool( string key , bool defaultVal = false )
	{
		string CheckStrVal = string.Empty;
		if (Values.TryGetValue(key , out CheckStrVal))
		{
			// Case-sensitive: only the exact text "true" counts as true. A present key ignores
			// defaultVal, so "True" gives false.
			return CheckStrVal.Equals("true");
		}
		return defaultVal;
	}

	public float GetFloat( string key , float defaultVal = 0 )
	{
		string CheckStrVal = string.Empty;
		if (Values.TryGetValue(key , out CheckStrVal))
		{
			// Unlike GetInt, empty or malformed text throws here instead of returning the default.
			return float.Parse(CheckStrVal, CultureInfo.InvariantCulture);
		}
		return defaultVal;
	}
}
