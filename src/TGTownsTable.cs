/*
 * Loads town rows from XML text assets into a list, and keeps a lookup of them by Index.
 * PopulateDataTable clears the list, then reads Table/towns followed by towns_1, towns_2 and so on
 * until a numbered asset is missing. For each of these assets, LoadAsset appends one Town per Town
 * element. ResetDictionary builds the lookup that GetTown and Towns read, so it has to run after
 * loading; until it does, they still show the earlier data. Instance returns the table constructed
 * last.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class TGTownsTable : TGTableBase
{
	#region TGXML Public Variables
	[Serializable]
	public class Town
	{
		/// <summary>
		/// Each field keeps its -1 or empty-string default when its attribute or element is absent
		/// from the XML.
		/// </summary>
		public int			Index				= -1;
		public string 		Name 				= string.Empty;
		public string 		NameSID				= string.Empty;
		public string 		Prefab 				= string.Empty;
		public int			AttachField			= -1;
		public int			AttachTown			= -1;
		[Serializable]
		public class sBG
		{
			public List<int>	Imgs				= new List<int>();
		}
		public sBG			BG					= new sBG();
		public int			BGM					= -1;
		[Serializable]
		public class sTownOpenQuest
		{
			public int			QuestCondition		= -1;
			public int			QuestID				= -1;
		}
		public sTownOpenQuest	TownOpenQuest		= new sTownOpenQuest();
	}
	/// <summary>
	/// Raw rows in load order, duplicates included.
	/// </summary>
	public List<Town>																m_Towns					= new List<Town>();
	#endregion

	#region TGXML Private Variables
	private static TGTownsTable														_instance				= null;
	/// <summary>
	/// Filled only by ResetDictionary, which keeps the first row seen for each Index.
	/// </summary>
	private Dictionary<int, Town>													m_TownsDict				= new Dictionary<int, Town>();

	#endregion

	#region TGXML Accessors

	#endregion

	#region TGXML Public Methods
	public TGTownsTable()
	{
		// Each construction replaces the static instance, so Instance returns whichever table was
		// built last.
		_instance = this;
	}

	public static TGTownsTable Instance
	{
		get
		{
			return _instance;
		}
	}

	public Dictionary<int, Town> Towns
	{
		get
		{
			return m_TownsDict;
		}
	}

	/// <summary>
	/// Returns null for an Index that is not in the lookup. This includes any Index before
	/// ResetDictionary has run.
	/// </summary>
	public Town GetTown(int Index)
	{	
		Town targetRow = null;		
		if(!m_TownsDict.TryGetValue(Index, out targetRow))
		{		
			return null;	
		}
						
		return targetRow;
	}

	public override void ResetDictionary()
	{
		m_TownsDict.Clear();
		foreach(Town rowData in m_Towns)
		{
			// When two rows share an Index, for example 5 in towns and 5 again in towns_1, the row
			// loaded first is kept. Later rows are skipped, so Add does not throw.
			if(m_TownsDict.ContainsKey(rowData.Index))
			{
				continue;
			}
			m_TownsDict.Add(rowData.Index, rowData);
		}
	}

	public override void PopulateDataTable()
	{
		m_Towns.Clear();
		UnityEngine.Object txtRes;
		txtRes = TGLoader.Load("Table/towns", "txt");
		if(txtRes != null)
		{
			LoadAsset(txtRes as TextAsset);
		}
		
		// Numbered assets start at 1 and stop at the first gap. If towns_1 and towns_3 exist but
		// towns_2 does not, towns_3 is never read.
		int originIndex = 1;
		while(true)
		{
			txtRes = TGLoader.Load("Table/towns_" + originIndex, "txt");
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
		
		// Only direct children of the root that are named Town become rows; other elements are
		// ignored.
		foreach(XmlNode xmlNode in xmlDoc.DocumentElement)
		{
			if(xmlNode.Name.Equals("Town"))
			{
				Town rowData												= new Town();				
				// A present Index that does not parse, such as "x" or an empty value, ends as 0,
				// because TryParse sets its output to 0 on failure. Only an absent attribute keeps
				// -1.
				if(xmlNode.Attributes["Index"]	!= null){rowData.Index				= -1;															int.TryParse(xmlNode.Attributes["Index"].Value != null ? xmlNode.Attributes["Index"].Value : "-1", out rowData.Index);}
				if(xmlNode.Attributes["Name"]	!= null){rowData.Name				= xmlNode.Attributes["Name"].Value;}
				if(xmlNode.Attributes["NameSID"]	!= null){rowData.NameSID				= xmlNode.Attributes["NameSID"].Value;}
				if(xmlNode.Attributes["Prefab"]	!= null){rowData.Prefab				= xmlNode.Attributes["Prefab"].Value;}

				foreach(XmlNode childNode in xmlNode.ChildNodes)
				{
					// Child elements are read from InnerText by the same rule, so malformed text
					// gives 0. When an element appears twice, the row keeps its last value.
					if(childNode.Name.Equals("AttachField")){rowData.AttachField	= -1;													int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out rowData.AttachField);}
					else if(childNode.Name.Equals("AttachTown")){rowData.AttachTown	= -1;													int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out rowData.AttachTown);}
					else if(childNode.Name.Equals("BG"))
					{
						// Each BG element replaces the whole BG object, so with two BG elements
						// only the images of the last one remain.
						Town.sBG BG													= new Town.sBG();
						foreach(XmlNode childChildNode in childNode.ChildNodes)
						{
							if(childChildNode.Name.Equals("Img"))
							{
								// Img uses int.Parse. Empty text becomes -1, but non-numeric text
								// throws a FormatException, which ends this asset's load and the
								// PopulateDataTable call that started it.
								BG.Imgs.Add(childChildNode.InnerText != null && !childChildNode.InnerText.Equals(string.Empty) ? int.Parse(childChildNode.InnerText) : -1);
							}
						}
						
						rowData.BG													= BG;
					}
					else if(childNode.Name.Equals("BGM")){rowData.BGM				= -1;													int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out rowData.BGM);}
					else if (childNode.Name.Equals("TownOpenQuest"))
					{
						Town.sTownOpenQuest TownOpenQuest						= new Town.sTownOpenQuest();
						foreach(XmlNode childChildNode in childNode.ChildNodes)
						{
							if(childChildNode.Name.Equals("QuestCondition")){TownOpenQuest.QuestCondition	= -1;															int.TryParse(childChildNode.InnerText != null ? childChildNode.InnerText : "-1", out TownOpenQuest.QuestCondition);}
							else if(childChildNode.Name.Equals("QuestID")){TownOpenQuest.QuestID	= -1;															int.TryParse(childChildNode.InnerText != null ? childChildNode.InnerText : "-1", out TownOpenQuest.QuestID);}
	                    }

						rowData.TownOpenQuest										= TownOpenQuest;
					}
				}
					
				// A row without an Index attribute is still added, and it goes into the lookup
				// under -1.
				m_Towns.Add(rowData);
			}
		}
	}

	/// <summary>
	/// Splits on commas and requires a parsable first value. A missing or empty second value
	/// becomes 1, so "2.5" gives (2.5, 1) and "2.5,4" gives (2.5, 4).
	/// </summary>
	private Vector2 GetVector2(string data)
	{
		string[]									tokens										= data.Split(',');
		Vector2 Vector																= new Vector2(float.Parse(tokens[0]), tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]) ? float.Parse(tokens[1]) : 1);
		return Vector;
	}

	/// <summary>
	/// Same rule for three values: "1,,3" gives (1, 1, 3).
	/// </summary>
	private Vector3 GetVector3(string data)
	{
		string[]									tokens										= data.Split(',');
		Vector3 Vector																= new Vector3(float.Parse(tokens[0]), tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]) ? float.Parse(tokens[1]) : 1, tokens.Length > 2 && !string.IsNullOrEmpty(tokens[2]) ? float.Parse(tokens[2]) : 1);
		return Vector;
	}

	/// <summary>
	/// Same rule for four values: "0.5" gives (0.5, 1, 1, 1).
	/// </summary>
	private Vector4 GetVector4(string data)
	{
		string[]									tokens										= data.Split(',');
		Vector4 Vector																= new Vector4(float.Parse(tokens[0]), tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]) ? float.Parse(tokens[1]) : 1, tokens.Length > 2 && !string.IsNullOrEmpty(tokens[2]) ? float.Parse(tokens[2]) : 1, tokens.Length > 3 && !string.IsNullOrEmpty(tokens[3]) ? float.Parse(tokens[3]) : 1);
		return Vector;
	}
	#endregion
}
