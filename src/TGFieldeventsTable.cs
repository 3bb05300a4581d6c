/*
 * Loads field-event rows, each with a list of stages, from XML text assets and indexes them by
 * Index for lookup. PopulateDataTable clears the list and reads the base asset plus contiguous
 * numbered parts through LoadAsset. ResetDictionary must run afterwards, since GetFieldEvent and
 * FieldEvents read only the dictionary it rebuilds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class TGFieldeventsTable : TGTableBase
{
	private static TGFieldeventsTable _instance;
	/// <summary>
	/// The last constructed table becomes Instance; before any construction Instance is null.
	/// </summary>
	public TGFieldeventsTable () { _instance = this; }
	static TGFieldeventsTable () { }
	public static TGFieldeventsTable Instance { get { return _instance; } }

	#region Variables - public
	public List<FieldEvent>				m_FieldEvents	= new List<FieldEvent>();
	#endregion

	#region Variables - private
	private Dictionary<int, FieldEvent>	m_FieldEventsDict	= new Dictionary<int, FieldEvent>();
	#endregion
	
	#region functions - private

	#endregion
	
	#region Properties - public
	/// <summary>
	/// The live dictionary is exposed, not a copy.
	/// </summary>
	public Dictionary<int, FieldEvent>	FieldEvents	{ get { return m_FieldEventsDict; } }
	#endregion
	
	#region Functions - public

	public FieldEvent	GetFieldEvent(int Index)
	{
		FieldEvent info = null;
		// Unknown Index values give null.
		if (!m_FieldEventsDict.TryGetValue(Index, out info))
			return null;
		return info;
	}
	#endregion
	
	#region functions - implementation : TGTableBase
	public override void ResetDictionary()
	{
		m_FieldEventsDict.Clear();
		foreach (var item in m_FieldEvents)
		{
			// For a duplicate Index the first row read is kept; later duplicates stay in the list
			// but are left out of lookups.
			if (m_FieldEventsDict.ContainsKey(item.Index))	continue;
			m_FieldEventsDict.Add(item.Index, item);
		}
	}
	
	public override void PopulateDataTable()
	{
		m_FieldEvents.Clear();
        UnityEngine.Object obj = TGLoader.Load("Table/fieldevents", "txt");
        if (obj) LoadAsset(obj as TextAsset);
        int i = 1;
        while (true)
        {
            // Parts load in order fieldevents_1, fieldevents_2 and so on; the first part that
            // fails to load ends the loop, so a gap hides every later part.
            obj = TGLoader.Load("Table/fieldevents_" + i.ToString(), "txt");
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
            if (subNode.Name.Equals("FieldEvent") == false) continue;

            FieldEvent fieldevent = new FieldEvent();
            // If the attribute is present but not an integer, TryParse replaces the -1 preset with
            // 0; when it is absent, the default -1 stays.
            if (subNode.Attributes["DungeonIndex"] != null) { fieldevent.DungeonIndex = -1; int.TryParse(subNode.Attributes["DungeonIndex"].Value != null ? subNode.Attributes["DungeonIndex"].Value : "-1", out fieldevent.DungeonIndex); }
            if (subNode.Attributes["Index"] != null) { fieldevent.Index = -1; int.TryParse(subNode.Attributes["Index"].Value != null ? subNode.Attributes["Index"].Value : "-1", out fieldevent.Index); }
            if (subNode.Attributes["Name"] != null) fieldevent.Name = subNode.Attributes["Name"].Value;

            foreach (XmlNode childNode in subNode.ChildNodes)
            {
                // Only Stage children are read; each becomes one sStage appended in document
                // order, and any other child element is ignored.
                if (childNode.Name.Equals("Stage"))		// sStage start
                {
                    FieldEvent.sStage __Stage = new FieldEvent.sStage();

                    foreach (XmlNode subchildNode in childNode.ChildNodes)
                    {
                        // Prob is parsed with the invariant culture, so "0.25" means a quarter
                        // under any system locale, and bad text gives 0; StageIndex uses the
                        // current culture and also gives 0 on bad text.
                        if (subchildNode.Name.Equals("Name")) 				{ __Stage.Name = subchildNode.InnerText; continue; }
                        else if (subchildNode.Name.Equals("Prob")) 			{ __Stage.Prob = 0.0f; float.TryParse(subchildNode.InnerText != null ? subchildNode.InnerText : "0", NumberStyles.Float, CultureInfo.InvariantCulture, out __Stage.Prob);
																				continue; }
                        else if (subchildNode.Name.Equals("StageIndex")) 	{ __Stage.StageIndex = -1; int.TryParse(subchildNode.InnerText != null ? subchildNode.InnerText : "-1", out __Stage.StageIndex);
																				continue; }
                    }
                    fieldevent.Stages.Add(__Stage);
                }
            }
            m_FieldEvents.Add(fieldevent);
        }
    }
	
	private Vector2 GetVector2(string data)
	{
		string[] split					=	data.Split(',');
		// "3" or "3," gives (3, 1): an absent or empty second part becomes 1, while an empty first
		// part makes float.Parse throw.
		Vector2 result					=	new Vector2(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]));
		return result;
	}
	
	private Vector3 GetVector3(string data)
	{
		string[] split					=	data.Split(',');
		// Parts after the first default to 1 one by one: "0,,2" gives (0, 1, 2).
		Vector3 result					=	new Vector3(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]), (split.Length <= 2 || string.IsNullOrEmpty(split[2])) ? 1.0f : float.Parse(split[2]));
		return result;
	}
	
	private Vector4 GetVector4(string data)
	{
		string[] split				=	data.Split(',');
		// Works like GetVector3 with a fourth part: "1,2" gives (1, 2, 1, 1).
		Vector4 result				=	new Vector4(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]), (split.Length <= 2 || string.IsNullOrEmpty(split[2])) ? 1.0f : float.Parse(split[2]), (split.Length <= 3 || string.IsNullOrEmpty(split[3])) ? 1.0f : float.Parse(split[3]));
		return result;
	}
	#endregion
	
	#region Child-classes
	/**
	* 	class FieldEvent
	*	@brief		Field-Event Table
	*/
	[System.Serializable]
	public class FieldEvent
	{
		[System.Serializable]
		public class sStage
		{
			public string							Name						= string.Empty;				// Name
			public float							Prob						= 0;						// Prob
			public int								StageIndex					= -1;						// StageIndex
		}
		
		public int								DungeonIndex				= -1;						// DungeonIndex
		public int								Index						= -1;						// Index
		public string							Name						= string.Empty;				// Name
		/// <summary>
		/// Stages keep the order of the Stage elements in the XML.
		/// </summary>
		public List<sStage>						Stages						= new List<sStage>();		// Stages
	}
	#endregion
}
