/*
 * Loads field rows from XML text assets and indexes them by Index. Each row holds several
 * attributes, a BGM number, and OpenDiff, Paths and Ship records. PopulateDataTable clears the
 * list, reads the base asset and contiguous numbered parts, and hands each one to LoadAsset, which
 * walks Field elements and their children into nested records. ResetDictionary must follow,
 * because GetField and Fields read only the dictionary it rebuilds. GetVector2 turns DestTownGrid
 * text into a vector.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class TGFieldsTable : TGTableBase
{
	private static TGFieldsTable _instance;
	/// <summary>
	/// Instance returns the last constructed table, and null until one is constructed.
	/// </summary>
	public TGFieldsTable () { _instance = this; }
	static TGFieldsTable () { }
	public static TGFieldsTable Instance { get { return _instance; } }

	#region Variables - public
	public List<Field>				m_Fields	= new List<Field>();
	#endregion

	#region Variables - private
	private Dictionary<int, Field>	m_FieldsDict	= new Dictionary<int, Field>();
	#endregion
	
	#region functions - private

	#endregion
	
	#region Properties - public
	/// <summary>
	/// Exposes the dictionary object itself, which callers share with GetField.
	/// </summary>
	public Dictionary<int, Field>	Fields	{ get { return m_FieldsDict; } }
	#endregion
	
	#region Functions - public

	public Field	GetField(int Index)
	{
		Field info = null;
		// An absent Index yields null.
		if (!m_FieldsDict.TryGetValue(Index, out info))
			return null;
		return info;
	}
	#endregion
	
	#region functions - implementation : TGTableBase
	public override void ResetDictionary()
	{
		m_FieldsDict.Clear();
		foreach (var item in m_Fields)
		{
			// Keeps the first row for a repeated Index, so base-asset rows take precedence over
			// those from numbered parts.
			if (m_FieldsDict.ContainsKey(item.Index))	continue;
			m_FieldsDict.Add(item.Index, item);
		}
	}
	
	public override void PopulateDataTable()
	{
		m_Fields.Clear();
		UnityEngine.Object obj = TGLoader.Load("Table/fields", "txt");
		// The base asset is optional: if it fails to load, the numbered parts are still tried.
		if (obj) LoadAsset(obj as TextAsset);
		int i = 1;
		while (true)
		{
			// Tries fields_1, fields_2 and onward, stopping at the first missing one, so parts
			// after a gap are never read.
			obj = TGLoader.Load("Table/fields_" + i.ToString(), "txt");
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
            if (subNode.Name.Equals("Field") == false) continue;

            Field field = new Field();
            if (subNode.Attributes["BG"] != null) field.BG = subNode.Attributes["BG"].Value;
            // A present but non-numeric Index becomes 0, because TryParse overwrites the -1 preset
            // on failure.
            if (subNode.Attributes["Index"] != null) { field.Index = -1; int.TryParse(subNode.Attributes["Index"].Value != null ? subNode.Attributes["Index"].Value : "-1", out field.Index); }
            if (subNode.Attributes["Name"] != null) field.Name = subNode.Attributes["Name"].Value;
            if (subNode.Attributes["NameSID"] != null) field.NameSID = subNode.Attributes["NameSID"].Value;
            if (subNode.Attributes["Prefab"] != null) field.Prefab = subNode.Attributes["Prefab"].Value;

            foreach (XmlNode childNode in subNode.ChildNodes)
            {
                // BGM follows the same TryParse rule: "x" gives 0, and an absent element leaves
                // -1.
                if (childNode.Name.Equals("BGM")) { field.BGM = -1; int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out field.BGM); }
                else if (childNode.Name.Equals("OpenDiff"))    // sOpenDiff start
                {
                    // Progress and QuestIndex come from attributes of the OpenDiff element; if
                    // there are several OpenDiff elements, the last one replaces earlier ones.
                    Field.sOpenDiff __OpenDiff = new Field.sOpenDiff();
                    if (childNode.Attributes["Progress"] != null) { __OpenDiff.Progress = -1; int.TryParse(childNode.Attributes["Progress"].Value != null ? childNode.Attributes["Progress"].Value : "-1", out __OpenDiff.Progress); }
                    if (childNode.Attributes["QuestIndex"] != null) { __OpenDiff.QuestIndex = -1; int.TryParse(childNode.Attributes["QuestIndex"].Value != null ? childNode.Attributes["QuestIndex"].Value : "-1", out __OpenDiff.QuestIndex); }
                    
                    foreach (XmlNode subchildNode in childNode.ChildNodes)
                    {
                    }
                    field.OpenDiff = __OpenDiff;
                }
                else if (childNode.Name.Equals("Paths"))        // sPaths start
                {
                    // A new sPaths is built for each Paths element and assigned whole, so a second
                    // Paths element replaces the first instead of adding to it.
                    Field.sPaths __Paths = new Field.sPaths();

                    foreach (XmlNode subchildNode in childNode.ChildNodes)
                    {
                        // Only Path children count; each adds one sPath in document order.
                        if (subchildNode.Name.Equals("Path"))		// sPath start
                        {
                            Field.sPaths.sPath __Path = new Field.sPaths.sPath();
                            if (subchildNode.Attributes["DestField"] != null) { __Path.DestField = -1; int.TryParse(subchildNode.Attributes["DestField"].Value != null ? subchildNode.Attributes["DestField"].Value : "-1", out __Path.DestField); }
                            if (subchildNode.Attributes["DestNode"] != null) { __Path.DestNode = -1; int.TryParse(subchildNode.Attributes["DestNode"].Value != null ? subchildNode.Attributes["DestNode"].Value : "-1", out __Path.DestNode); }
                            // DestTownGrid "4,9" becomes (4, 9) and "4" becomes (4, 1); without
                            // the attribute it stays at its default of (0, 0).
                            if (subchildNode.Attributes["DestTownGrid"] != null) __Path.DestTownGrid = GetVector2(subchildNode.Attributes["DestTownGrid"].Value);
                            if (subchildNode.Attributes["FromNode"] != null) { __Path.FromNode = -1; int.TryParse(subchildNode.Attributes["FromNode"].Value != null ? subchildNode.Attributes["FromNode"].Value : "-1", out __Path.FromNode); }
                            
                            foreach (XmlNode subchildchildNode in subchildNode.ChildNodes)
                            {
                            }
                            __Paths.Paths.Add(__Path);
                        }
                    }
                    field.Paths = __Paths;
                }
                else if (childNode.Name.Equals("Ship"))        // sShip start
                {
                    // ShipSpeed also accepts thousands separators, so "1,200" reads as 1200;
                    // ShipPrefab is copied as written.
                    Field.sShip __Ship = new Field.sShip();
                    if (childNode.Attributes["ShipPrefab"] != null) { __Ship.ShipPrefab = childNode.Attributes["ShipPrefab"].Value; }
                    // An unparsable ShipSpeed becomes 0. Parsing uses the invariant culture.
                    if (childNode.Attributes["ShipSpeed"] != null) { __Ship.ShipSpeed = 0; float.TryParse(childNode.Attributes["ShipSpeed"].Value != null ? childNode.Attributes["ShipSpeed"].Value : "0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out __Ship.ShipSpeed); }

                    foreach (XmlNode subchildNode in childNode.ChildNodes)
                    {
                    }
                    field.Ship = __Ship;
                }
            }
            // Every Field element is added, even one with no Index attribute, which then keys as
            // -1.
            m_Fields.Add(field);
        }
    }
	
	private Vector2 GetVector2(string data)
	{
		string[] split					=	data.Split(',');
		// A missing or empty second part becomes 1; float.Parse here uses the current culture,
		// unlike the invariant parse of ShipSpeed.
		Vector2 result					=	new Vector2(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]));
		return result;
	}
	
	private Vector3 GetVector3(string data)
	{
		string[] split					=	data.Split(',');
		// "2,,8" gives (2, 1, 8): each absent or empty part after the first becomes 1.
		Vector3 result					=	new Vector3(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]), (split.Length <= 2 || string.IsNullOrEmpty(split[2])) ? 1.0f : float.Parse(split[2]));
		return result;
	}
	
	private Vector4 GetVector4(string data)
	{
		string[] split				=	data.Split(',');
		// Four-part form of the same rule: "5" gives (5, 1, 1, 1).
		Vector4 result				=	new Vector4(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]), (split.Length <= 2 || string.IsNullOrEmpty(split[2])) ? 1.0f : float.Parse(split[2]), (split.Length <= 3 || string.IsNullOrEmpty(split[3])) ? 1.0f : float.Parse(split[3]));
		return result;
	}
	#endregion
	
	#region Child-classes
	/**
	* 	class Field
	*	@brief		지역 Table (Field)
	*/
	[System.Serializable]
	public class Field
	{
		[System.Serializable]
		public class sOpenDiff
		{
			public int								Progress					= -1;						// 진행도
			public int								QuestIndex					= -1;						// 퀘스트 인덱스
		}
		
		[System.Serializable]
		public class sPaths
		{			
			[System.Serializable]
			public class sPath
			{				
				public int								DestField					= -1;						// DestField
				public int								DestNode					= -1;						// DestNode
				public Vector2							DestTownGrid				= new Vector2 (0, 0);		// DestTownGrid
				public int								FromNode					= -1;						// FromNode
			}			
			public List<sPath>						Paths						= new List<sPath>();		// Paths
		}
		
		[System.Serializable]
		public class sShip
		{
			public string							ShipPrefab					= string.Empty;				// 이동수단프리팹
			public float							ShipSpeed					= 0;						// 이동수단속도
		}
				
		public string							BG							= string.Empty;				// BG
		public int								BGM							= -1;						// BGM
		public int								Index						= -1;						// Index
		public string							Name						= string.Empty;				// Name
		public string							NameSID						= string.Empty;				// NameSID
		/// <summary>
		/// Nested records start as fresh instances, so a Field without OpenDiff, Paths or Ship
		/// children still has non-null records holding default values.
		/// </summary>
		public sOpenDiff						OpenDiff					= new sOpenDiff();			// OpenDiff
		public sPaths							Paths						= new sPaths();				// Paths
		public string							Prefab						= string.Empty;				// Prefab
		public sShip							Ship						= new sShip();				// Ship
	}
	#endregion
}
