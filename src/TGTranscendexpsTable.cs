/*
 * Loads ExpTable rows from Table/transcendexps and its numbered follow-ons (_1, _2 and so on)
 * until the first missing one. Each row holds Index, Name, Rarity and a list of Lv entries, all
 * read from attributes. PopulateDataTable refills m_ExpTables. ResetDictionary then builds the
 * Index lookup behind ExpTables and GetExpTable. Instance returns the table constructed last.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class TGTranscendexpsTable : TGTableBase
{
	#region TGXML Public Variables
	[Serializable]
	public class ExpTable
	{
		public int			Index				= -1;
		public string 		Name 				= string.Empty;
		public int			Rarity				= -1;
		[Serializable]
		public class sLv
		{
			public int			Diff				= -1;
			public int			ExpMax				= -1;
			public int			ExpMin				= -1;
			public int			Lvl					= -1;
			public int			Tier				= -1;
		}
		/// <summary>
		/// Holds one entry per Lv element, in document order. Nothing here sorts the entries or
		/// checks that their Lvl values are unique.
		/// </summary>
		public List<sLv>	Lvs					= new List<sLv>();
	}
	/// <summary>
	/// Cleared at the start of PopulateDataTable, so a reload does not double the rows.
	/// </summary>
	public List<ExpTable>															m_ExpTables				= new List<ExpTable>();
	#endregion

	#region TGXML Private Variables
	private static TGTranscendexpsTable												_instance				= null;
	/// <summary>
	/// Filled only by ResetDictionary, from m_ExpTables.
	/// </summary>
	private Dictionary<int, ExpTable>												m_ExpTablesDict			= new Dictionary<int, ExpTable>();

	#endregion

	#region TGXML Accessors

	#endregion

	#region TGXML Public Methods
	public TGTranscendexpsTable()
	{
		_instance = this;
	}

	public static TGTranscendexpsTable Instance
	{
		get
		{
			return _instance;
		}
	}

	public Dictionary<int, ExpTable> ExpTables
	{
		get
		{
			return m_ExpTablesDict;
		}
	}

	/// <summary>
	/// Returns null when the Index is absent, or when ResetDictionary has not run since loading.
	/// </summary>
	public ExpTable GetExpTable(int Index)
	{	
		ExpTable targetRow = null;		
		if(!m_ExpTablesDict.TryGetValue(Index, out targetRow))
		{		
			return null;	
		}
						
		return targetRow;
	}

	public override void ResetDictionary()
	{
		m_ExpTablesDict.Clear();
		foreach(ExpTable rowData in m_ExpTables)
		{
			// The first row per Index wins; for example, of two rows with Index 3, the one loaded
			// first is kept.
			if(m_ExpTablesDict.ContainsKey(rowData.Index))
			{
				continue;
			}
			m_ExpTablesDict.Add(rowData.Index, rowData);
		}
	}

	public override void PopulateDataTable()
	{
		m_ExpTables.Clear();
		UnityEngine.Object txtRes;
		txtRes = TGLoader.Load("Table/transcendexps", "txt");
		if(txtRes != null)
		{
			LoadAsset(txtRes as TextAsset);
		}
		
		// Numbering starts at 1 and stops at the first missing asset, so later numbers after a gap
		// are never loaded.
		int originIndex = 1;
		while(true)
		{
			txtRes = TGLoader.Load("Table/transcendexps_" + originIndex, "txt");
			if(txtRes == null)
			{
				break;
			}
			
			LoadAsset(txtRes as TextAsset);
			++originIndex;
		}
	}

	#endregion

	#region TGXML Private Methods
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDoc;
		xmlDoc = TGXmlReader.loadXml(xmlTextAsset);
		
		foreach(XmlNode xmlNode in xmlDoc.DocumentElement)
		{
			if(xmlNode.Name.Equals("ExpTable"))
			{
				ExpTable rowData											= new ExpTable();				
				// A missing attribute keeps -1, while a present one that fails to parse becomes 0
				// through TryParse. Rarity follows the same rule.
				if(xmlNode.Attributes["Index"]	!= null){rowData.Index				= -1;															int.TryParse(xmlNode.Attributes["Index"].Value != null ? xmlNode.Attributes["Index"].Value : "-1", out rowData.Index);}
				if(xmlNode.Attributes["Name"]	!= null){rowData.Name				= xmlNode.Attributes["Name"].Value;}
				if(xmlNode.Attributes["Rarity"]	!= null){rowData.Rarity				= -1;															int.TryParse(xmlNode.Attributes["Rarity"].Value != null ? xmlNode.Attributes["Rarity"].Value : "-1", out rowData.Rarity);}

				foreach(XmlNode childNode in xmlNode.ChildNodes)
				{
					if(childNode.Name.Equals("Lv"))
					{
						ExpTable.sLv Lv												= new ExpTable.sLv();
						// Lv values come from attributes, not child text. Diff="" yields 0, while
						// a Diff attribute that is absent keeps -1.
						if(childNode.Attributes["Diff"]	!= null){Lv.Diff			= -1;														int.TryParse(childNode.Attributes["Diff"].Value != null ? childNode.Attributes["Diff"].Value : "-1", out Lv.Diff);}
						if(childNode.Attributes["ExpMax"]	!= null){Lv.ExpMax		= -1;														int.TryParse(childNode.Attributes["ExpMax"].Value != null ? childNode.Attributes["ExpMax"].Value : "-1", out Lv.ExpMax);}
						if(childNode.Attributes["ExpMin"]	!= null){Lv.ExpMin		= -1;														int.TryParse(childNode.Attributes["ExpMin"].Value != null ? childNode.Attributes["ExpMin"].Value : "-1", out Lv.ExpMin);}
						if(childNode.Attributes["Lvl"]	!= null){Lv.Lvl				= -1;														int.TryParse(childNode.Attributes["Lvl"].Value != null ? childNode.Attributes["Lvl"].Value : "-1", out Lv.Lvl);}
						if(childNode.Attributes["Tier"]	!= null){Lv.Tier			= -1;														int.TryParse(childNode.Attributes["Tier"].Value != null ? childNode.Attributes["Tier"].Value : "-1", out Lv.Tier);}
						foreach(XmlNode childChildNode in childNode.ChildNodes)
						{
						}
						
						// An Lv element without attributes still adds an entry, with every field
						// left at -1.
						rowData.Lvs.Add(Lv);
					}
				}
					
				// The row is added even without an Index, and it is then looked up under -1.
				m_ExpTables.Add(rowData);
			}
		}
	}

	/// <summary>
	/// Splits on commas and parses the first value strictly. A missing or empty second value
	/// becomes 1, so "7" gives (7, 1).
	/// </summary>
	private Vector2 GetVector2(string data)
	{
		string[]									tokens										= data.Split(',');
		Vector2 Vector																= new Vector2(float.Parse(tokens[0]), tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]) ? float.Parse(tokens[1]) : 1);
		return Vector;
	}

	/// <summary>
	/// Three-value form: "7,2" gives (7, 2, 1).
	/// </summary>
	private Vector3 GetVector3(string data)
	{
		string[]									tokens										= data.Split(',');
		Vector3 Vector																= new Vector3(float.Parse(tokens[0]), tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]) ? float.Parse(tokens[1]) : 1, tokens.Length > 2 && !string.IsNullOrEmpty(tokens[2]) ? float.Parse(tokens[2]) : 1);
		return Vector;
	}

	/// <summary>
	/// Four-value form: "7,,,3" gives (7, 1, 1, 3).
	/// </summary>
	private Vector4 GetVector4(string data)
	{
		string[]									tokens										= data.Split(',');
		Vector4 Vector																= new Vector4(float.Parse(tokens[0]), tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]) ? float.Parse(tokens[1]) : 1, tokens.Length > 2 && !string.IsNullOrEmpty(tokens[2]) ? float.Parse(tokens[2]) : 1, tokens.Length > 3 && !string.IsNullOrEmpty(tokens[3]) ? float.Parse(tokens[3]) : 1);
		return Vector;
	}
	#endregion
}
