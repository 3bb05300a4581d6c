/*
 * Loads effect rows from XML text assets into a list, then indexes them by Index in the dictionary
 * that lookups read. PopulateDataTable clears the list and parses the base asset followed by
 * numbered parts, each through LoadAsset. ResetDictionary then rebuilds the dictionary from that
 * list, so lookups see new rows only after both have run in that order. GetEffectResource turns an
 * Index into a folder-qualified prefab path.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class TGEffectsTable : TGTableBase
{
	private static TGEffectsTable _instance;
	/// <summary>
	/// Each construction overwrites the shared instance, so Instance returns the most recently
	/// built table, and null before any is built.
	/// </summary>
	public TGEffectsTable () { _instance = this; }
	static TGEffectsTable () { }
	public static TGEffectsTable Instance { get { return _instance; } }

	#region Variables - public
	public List<Effect>				m_Effects	= new List<Effect>();
	#endregion

	#region Variables - private
	private Dictionary<int, Effect>	m_EffectsDict	= new Dictionary<int, Effect>();
	#endregion
	
	#region functions - private
	/// <summary>
	/// Matching is exact and case-sensitive: "flip" or any unknown text yields None, the same as
	/// "None".
	/// </summary>
	private TGEnums.EffectOtherSideMethods GetEffectOtherSideMethods(string typeString)
	{
		if (typeString.Equals("None"))						return TGEnums.EffectOtherSideMethods.None;
		else if (typeString.Equals("Flip"))					return TGEnums.EffectOtherSideMethods.Flip;
		else if (typeString.Equals("Rotation"))				return TGEnums.EffectOtherSideMethods.Rotation;
		else 												return TGEnums.EffectOtherSideMethods.None;
	}
	#endregion
	
	#region Properties - public
	/// <summary>
	/// Returns the dictionary itself, so changes made through it alter what GetEffect finds until
	/// the next ResetDictionary.
	/// </summary>
	public Dictionary<int, Effect>	Effects	{ get { return m_EffectsDict; } }
	#endregion
	
	#region Functions - public

	public Effect	GetEffect(int Index)
	{
		Effect info = null;
		if (!m_EffectsDict.TryGetValue(Index, out info))
			return null;
		return info;
	}
	#endregion
	
	#region functions - implementation : TGTableBase
	public override void ResetDictionary()
	{
		m_EffectsDict.Clear();
		foreach (var item in m_Effects)
		{
			// When two rows share an Index, the first one in list order wins; rows from the base
			// asset come before those from numbered parts.
			if (m_EffectsDict.ContainsKey(item.Index))	continue;
			m_EffectsDict.Add(item.Index, item);
		}
	}
	
	public override void PopulateDataTable()
	{
		m_Effects.Clear();
        UnityEngine.Object obj = TGLoader.Load("Table/effects", "txt");

        // Numbered parts are read from _1 upward until one fails to load, so numbering must be
        // contiguous: without effects_2, effects_3 is never read.
        if (obj) LoadAsset(obj as TextAsset);
        int i = 1;
        while (true)
        {
            obj = TGLoader.Load("Table/effects_" + i.ToString(), "txt");
            if (obj == null) break;
            LoadAsset(obj as TextAsset);
            i++;
        }
    }

    void LoadAsset(TextAsset xmlTextAsset)
    {
        XmlDocument xmlDoc = TGXmlReader.loadXml(xmlTextAsset);
        XmlNode node = xmlDoc.DocumentElement;

        foreach (XmlNode subNode in node.ChildNodes)
        {
            if (subNode.Name.Equals("Effect") == false) continue;

            Effect effect = new Effect();
            // TryParse overwrites the -1 preset, so text such as "abc" leaves Index at 0; an
            // absent attribute keeps the field default of -1.
            if (subNode.Attributes["Index"] != null) { effect.Index = -1; int.TryParse(subNode.Attributes["Index"].Value != null ? subNode.Attributes["Index"].Value : "-1", out effect.Index); }
            if (subNode.Attributes["Prefab"] != null) effect.Prefab = subNode.Attributes["Prefab"].Value;

            foreach (XmlNode childNode in subNode.ChildNodes)
            {
                // IsAttrVar is true for "true" in any casing, such as "True", and false for all
                // other text; unknown element names are ignored.
                if (childNode.Name.Equals("AttatchingTo")) 		{ effect.AttatchingTo = childNode.InnerText; }
                else if (childNode.Name.Equals("Folder")) 		{ effect.Folder = childNode.InnerText; }
                else if (childNode.Name.Equals("IsAttrVar")) 	{ effect.IsAttrVar = childNode.InnerText.ToUpper().Equals("TRUE"); }
                else if (childNode.Name.Equals("OtherSideMethod")) { effect.OtherSideMethod = GetEffectOtherSideMethods(childNode.InnerText); }
            }
            m_Effects.Add(effect);
        }
    }
	
	private Vector2 GetVector2(string data)
	{
		string[] split					=	data.Split(',');
		// A missing or empty second part defaults to 1, so "2.5" and "2.5," both give (2.5, 1);
		// float.Parse uses the current culture and throws on an empty first part.
		Vector2 result					=	new Vector2(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]));
		return result;
	}
	
	private Vector3 GetVector3(string data)
	{
		string[] split					=	data.Split(',');
		// As in GetVector2, each absent part after the first becomes 1: "4,5" gives (4, 5, 1).
		Vector3 result					=	new Vector3(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]), (split.Length <= 2 || string.IsNullOrEmpty(split[2])) ? 1.0f : float.Parse(split[2]));
		return result;
	}
	
	private Vector4 GetVector4(string data)
	{
		string[] split				=	data.Split(',');
		Vector4 result				=	new Vector4(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]), (split.Length <= 2 || string.IsNullOrEmpty(split[2])) ? 1.0f : float.Parse(split[2]), (split.Length <= 3 || string.IsNullOrEmpty(split[3])) ? 1.0f : float.Parse(split[3]));
		return result;
	}
	#endregion
	
	// public function
	public string GetEffectResource(int effectIndex)
	{
		var effectInfo = GetEffect(effectIndex);
		
		if(effectInfo == null)
		{
			// An unknown index is logged as an error and answered with an empty string, not null.
			TGLogHandler.DebugLog("Invalid resource Index : " + effectIndex, TGLog.LogType.Error);
			return string.Empty;
		}
		
		// With Folder "fx" and Prefab "hit" the result is "fx/hit"; an empty Folder returns "hit"
		// alone.
		if(effectInfo.Folder != string.Empty)
		{
			return effectInfo.Folder + "/" + effectInfo.Prefab;
		}
		else
		{
			return effectInfo.Prefab;
		}
	}
	
	#region Child-classes
	/**
	* 	class Effect
	*	@brief		Effect Table
	*/
	[System.Serializable]
	public class Effect
	{
		public string								AttatchingTo			= string.Empty;				// Parent
		public string								Folder					= string.Empty;				// Folder
		public int									Index					= -1;						// Index
		public string								Prefab					= string.Empty;				// Prefab
        public bool IsAttrVar;
        public TGEnums.EffectOtherSideMethods OtherSideMethod;
    }
	#endregion
}
