/*
 * Loads TranscendStat rows, each a stat type with a list of NeedPoint/Value levels, from
 * Table/transcendstats and its numbered follow-ons until one is missing. Index, Name and NameSID
 * come from attributes; Desc, Icon, Level, MaxLevel and Stat come from child elements.
 * GetStatTypes turns the Stat text into a TGEnums.StatTypes value. PopulateDataTable refills
 * m_TranscendStats, and ResetDictionary then builds the Index lookup read by TranscendStats and
 * GetTranscendStat. Instance returns the table constructed last.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class TGTranscendstatsTable : TGTableBase
{
	#region TGXML Public Variables
	[Serializable]
	public class TranscendStat
	{
		/// <summary>
		/// Has no initializer, so a row without a Stat element keeps the enum's zero value.
		/// </summary>
		public TGEnums.StatTypes Stat;
		public string 		Desc 				= string.Empty;
		public int			Index				= -1;
		[Serializable]
		public class sLevel
		{
			public int			NeedPoint			= -1;
			public int			Value				= -1;
		}
		/// <summary>
		/// One entry per Level element, in document order.
		/// </summary>
		public List<sLevel>	Levels				= new List<sLevel>();
		/// <summary>
		/// Read separately from Levels. Nothing here compares MaxLevel with Levels.Count.
		/// </summary>
		public int			MaxLevel			= -1;
		public string 		Name 				= string.Empty;
		public string 		NameSID				= string.Empty;
		public string 		Icon 				= string.Empty;
	}
	public List<TranscendStat>														m_TranscendStats		= new List<TranscendStat>();

	/// <summary>
	/// Matches the exact, case-sensitive text. Anything else, such as "hp" or " HP" with a leading
	/// space, returns NA, the same result as the text "NA" itself.
	/// </summary>
	private TGEnums.StatTypes GetStatTypes(string typeString)
	{
		if(typeString.Equals("NA"))
			return TGEnums.StatTypes.NA;
		if(typeString.Equals("HP"))
			return TGEnums.StatTypes.HP;
		if(typeString.Equals("ATK"))
			return TGEnums.StatTypes.ATK;
		if(typeString.Equals("DEF"))
			return TGEnums.StatTypes.DEF;
		if(typeString.Equals("DPEN"))
			return TGEnums.StatTypes.DPEN;
		if(typeString.Equals("ACT"))
			return TGEnums.StatTypes.ACT;
		if(typeString.Equals("DAA"))
			return TGEnums.StatTypes.DAA;
		if(typeString.Equals("DAR"))
			return TGEnums.StatTypes.DAR;
		if(typeString.Equals("CRIT"))
			return TGEnums.StatTypes.CRIT;
		if(typeString.Equals("CRITBonus"))
			return TGEnums.StatTypes.CRITBonus;
		if(typeString.Equals("Gold"))
			return TGEnums.StatTypes.Gold;
		if(typeString.Equals("Drop"))
			return TGEnums.StatTypes.Drop;
		if(typeString.Equals("End"))
			return TGEnums.StatTypes.End;
		return TGEnums.StatTypes.NA;
	}

	#endregion

	#region TGXML Private Variables
	/// <summary>
	/// Set by every constructor call, so Instance returns the last table built.
	/// </summary>
	private static TGTranscendstatsTable											_instance				= null;
	/// <summary>
	/// Filled only by ResetDictionary, which keeps the first row per Index.
	/// </summary>
	private Dictionary<int, TranscendStat>											m_TranscendStatsDict		= new Dictionary<int, TranscendStat>();

	#endregion

	#region TGXML Accessors

	#endregion

	#region TGXML Public Methods
	public TGTranscendstatsTable()
	{
		_instance = this;
	}

	public static TGTranscendstatsTable Instance
	{
		get
		{
			return _instance;
		}
	}

	public Dictionary<int, TranscendStat> TranscendStats
	{
		get
		{
			return m_TranscendStatsDict;
		}
	}

	/// <summary>
	/// Returns null for an unknown Index, or before ResetDictionary has filled the lookup.
	/// </summary>
	public TranscendStat GetTranscendStat(int Index)
	{	
		TranscendStat targetRow = null;		
		if(!m_TranscendStatsDict.TryGetValue(Index, out targetRow))
		{		
			return null;	
		}
						
		return targetRow;
	}

	public override void ResetDictionary()
	{
		m_TranscendStatsDict.Clear();
		foreach(TranscendStat rowData in m_TranscendStats)
		{
			// Later rows that repeat an Index are skipped, so the row loaded first is the one
			// GetTranscendStat returns.
			if(m_TranscendStatsDict.ContainsKey(rowData.Index))
			{
				continue;
			}
			m_TranscendStatsDict.Add(rowData.Index, rowData);
		}
	}

	public override void PopulateDataTable()
	{
		// Clearing first means a reload replaces the rows instead of appending to them.
		m_TranscendStats.Clear();
		UnityEngine.Object txtRes;
		txtRes = TGLoader.Load("Table/transcendstats", "txt");
		if(txtRes != null)
		{
			LoadAsset(txtRes as TextAsset);
		}
		
		// Reads transcendstats_1, _2 and so on, stopping at the first number whose asset is
		// missing.
		int originIndex = 1;
		while(true)
		{
			txtRes = TGLoader.Load("Table/transcendstats_" + originIndex, "txt");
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
			if(xmlNode.Name.Equals("TranscendStat"))
			{
				TranscendStat rowData										= new TranscendStat();				
				// A missing Index keeps -1; a present but unparsable one becomes 0 because
				// TryParse sets its output to 0 on failure.
				if(xmlNode.Attributes["Index"]	!= null){rowData.Index				= -1;															int.TryParse(xmlNode.Attributes["Index"].Value != null ? xmlNode.Attributes["Index"].Value : "-1", out rowData.Index);}
				if(xmlNode.Attributes["Name"]	!= null){rowData.Name				= xmlNode.Attributes["Name"].Value;}
				if(xmlNode.Attributes["NameSID"]	!= null){rowData.NameSID				= xmlNode.Attributes["NameSID"].Value;}

				foreach(XmlNode childNode in xmlNode.ChildNodes)
				{
					// Desc and Icon take the whole InnerText, including any whitespace. MaxLevel
					// follows the TryParse rule, and Stat goes through GetStatTypes. A repeated
					// element of any of these overwrites the earlier value.
					if(childNode.Name.Equals("Desc")){rowData.Desc					= childNode.InnerText;}
					else if(childNode.Name.Equals("Icon")){rowData.Icon		= childNode.InnerText;}
					else if(childNode.Name.Equals("Level"))
					{
						// Each Level element appends a new entry. An absent NeedPoint or Value
						// stays -1, while malformed text becomes 0.
						TranscendStat.sLevel Level									= new TranscendStat.sLevel();
						foreach(XmlNode childChildNode in childNode.ChildNodes)
						{
							if(childChildNode.Name.Equals("NeedPoint")){Level.NeedPoint	= -1;													int.TryParse(childChildNode.InnerText != null ? childChildNode.InnerText : "-1", out Level.NeedPoint);}
							else if(childChildNode.Name.Equals("Value")){Level.Value = -1;														int.TryParse(childChildNode.InnerText != null ? childChildNode.InnerText : "-1", out Level.Value);}
						}
						
						rowData.Levels.Add(Level);
					}
					else if(childNode.Name.Equals("MaxLevel")){rowData.MaxLevel			= -1;													int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out rowData.MaxLevel);}
					else if(childNode.Name.Equals("Stat")){rowData.Stat			= GetStatTypes(childNode.InnerText);}
				}
					
				// Rows are added even without an Index attribute, and are then looked up under -1.
				m_TranscendStats.Add(rowData);
			}
		}
	}

	/// <summary>
	/// Parses comma-separated floats with a strict first value. A missing or empty second value
	/// becomes 1, so "4" gives (4, 1).
	/// </summary>
	private Vector2 GetVector2(string data)
	{
		string[]									tokens										= data.Split(',');
		Vector2 Vector																= new Vector2(float.Parse(tokens[0]), tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]) ? float.Parse(tokens[1]) : 1);
		return Vector;
	}

	/// <summary>
	/// Three values: "4,5" gives (4, 5, 1).
	/// </summary>
	private Vector3 GetVector3(string data)
	{
		string[]									tokens										= data.Split(',');
		Vector3 Vector																= new Vector3(float.Parse(tokens[0]), tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]) ? float.Parse(tokens[1]) : 1, tokens.Length > 2 && !string.IsNullOrEmpty(tokens[2]) ? float.Parse(tokens[2]) : 1);
		return Vector;
	}

	/// <summary>
	/// Four values: "4,,6" gives (4, 1, 6, 1).
	/// </summary>
	private Vector4 GetVector4(string data)
	{
		string[]									tokens										= data.Split(',');
		Vector4 Vector																= new Vector4(float.Parse(tokens[0]), tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]) ? float.Parse(tokens[1]) : 1, tokens.Length > 2 && !string.IsNullOrEmpty(tokens[2]) ? float.Parse(tokens[2]) : 1, tokens.Length > 3 && !string.IsNullOrEmpty(tokens[3]) ? float.Parse(tokens[3]) : 1);
		return Vector;
	}
	#endregion
}
