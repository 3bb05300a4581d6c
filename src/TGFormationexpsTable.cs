/*
 * Loads FormationExpTable rows, each with a list of sLv entries, from one XML text asset and
 * indexes them by Index. PopulateDataTable fills the list, and ResetDictionary rebuilds the
 * dictionary that GetFormationExpTable and FormationExpTables read, so it must run after each
 * population. Numeric attributes go through int.Parse, so empty text becomes -1 but non-numeric
 * text throws.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class TGFormationexpsTable : TGTableBase
{
	private static TGFormationexpsTable _instance;
	/// <summary>
	/// Instance holds the most recently constructed table and is null before any construction.
	/// </summary>
	public TGFormationexpsTable () { _instance = this; }
	static TGFormationexpsTable () { }
	public static TGFormationexpsTable Instance { get { return _instance; } }

	#region Variables - public
	public List<FormationExpTable>			m_FormationExpTables	= new List<FormationExpTable>();
	#endregion

	#region Variables - private
	private Dictionary<int, FormationExpTable>	m_FormationExpTablesDict	= new Dictionary<int, FormationExpTable>();
	#endregion
	
	#region functions - private

	#endregion
	
	#region Properties - public
	/// <summary>
	/// The property hands out the dictionary itself, so edits made through it show up in lookups.
	/// </summary>
	public Dictionary<int, FormationExpTable>	FormationExpTables	{ get { return m_FormationExpTablesDict; } }
	#endregion
	
	#region Functions - public

	public FormationExpTable	GetFormationExpTable(int Index)
	{
		FormationExpTable info = null;
		// A missing Index returns null.
		if (!m_FormationExpTablesDict.TryGetValue(Index, out info))
			return null;
		return info;
	}
	#endregion
	
	#region functions - implementation : TGTableBase
	public override void ResetDictionary()
	{
		m_FormationExpTablesDict.Clear();
		foreach (var item in m_FormationExpTables)
		{
			// Rows are added without a presence check, so a repeated Index makes Dictionary.Add
			// throw ArgumentException, leaving only the rows added before it.
			m_FormationExpTablesDict.Add(item.Index, item);
		}
	}
	
	public override void PopulateDataTable()
	{
		m_FormationExpTables.Clear();
		// Only this base asset is read; there is no numbered-part loop here.
		TextAsset xmlTextAsset = TGLoader.Load("Table/formationexps", "txt") as TextAsset;
		XmlDocument xmlDoc = TGXmlReader.loadXml(xmlTextAsset);
		XmlNode node = xmlDoc.DocumentElement;
		
		foreach(XmlNode subNode in node.ChildNodes)
		{
			if(subNode.Name.Equals("FormationExpTable") == false) continue;

			FormationExpTable formationexptable = new FormationExpTable();
			// An empty Index gives -1; text like "a1" makes int.Parse throw FormatException, and
			// rows parsed before it remain in the cleared list.
			if(subNode.Attributes["Index"] != null) formationexptable.Index = (subNode.Attributes["Index"].Value == null) || subNode.Attributes["Index"].Value.Equals(string.Empty) ? -1 : int.Parse(subNode.Attributes["Index"].Value);
			if(subNode.Attributes["Name"] != null) formationexptable.Name = subNode.Attributes["Name"].Value;
			// Rarity follows the same rule, and a missing attribute leaves the -1 default.
			if(subNode.Attributes["Rarity"] != null) formationexptable.Rarity = (subNode.Attributes["Rarity"].Value == null) || subNode.Attributes["Rarity"].Value.Equals(string.Empty) ? -1 : int.Parse(subNode.Attributes["Rarity"].Value);

			foreach(XmlNode childNode in subNode.ChildNodes)
			{
				// Each Lv child becomes one sLv appended to Lvs in document order; other child
				// elements are ignored.
				if(childNode.Name.Equals("Lv"))		// sLv start
				{
					FormationExpTable.sLv __Lv = new FormationExpTable.sLv();
					// Each level attribute uses the empty-to-minus-one rule: Diff="" gives -1,
					// ExpMin="100" gives 100, and an absent attribute also keeps -1.
					if (childNode.Attributes["Diff"] != null) __Lv.Diff = (childNode.Attributes["Diff"].Value == null) || childNode.Attributes["Diff"].Value.Equals(string.Empty) ? -1 : int.Parse(childNode.Attributes["Diff"].Value);
					if (childNode.Attributes["ExpMax"] != null) __Lv.ExpMax = (childNode.Attributes["ExpMax"].Value == null) || childNode.Attributes["ExpMax"].Value.Equals(string.Empty) ? -1 : int.Parse(childNode.Attributes["ExpMax"].Value);
					if (childNode.Attributes["ExpMin"] != null) __Lv.ExpMin = (childNode.Attributes["ExpMin"].Value == null) || childNode.Attributes["ExpMin"].Value.Equals(string.Empty) ? -1 : int.Parse(childNode.Attributes["ExpMin"].Value);
					if (childNode.Attributes["Lvl"] != null) __Lv.Lvl = (childNode.Attributes["Lvl"].Value == null) || childNode.Attributes["Lvl"].Value.Equals(string.Empty) ? -1 : int.Parse(childNode.Attributes["Lvl"].Value);
					if (childNode.Attributes["Tier"] != null) __Lv.Tier = (childNode.Attributes["Tier"].Value == null) || childNode.Attributes["Tier"].Value.Equals(string.Empty) ? -1 : int.Parse(childNode.Attributes["Tier"].Value);

					foreach(XmlNode subchildNode in childNode.ChildNodes)
					{
					}
					formationexptable.Lvs.Add(__Lv);
				}
			}
			// Tables are added even without an Index attribute, in which case they key as -1.
			m_FormationExpTables.Add(formationexptable);
		}
	}
	
	private Vector2 GetVector2(string data)
	{
		string[] split					=	data.Split(',');
		// "8" and "8," give (8, 1); float.Parse uses the current culture and throws on an empty
		// first part.
		Vector2 result					=	new Vector2(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]));
		return result;
	}
	
	private Vector3 GetVector3(string data)
	{
		string[] split					=	data.Split(',');
		// "1,2" gives (1, 2, 1): each missing later part becomes 1.
		Vector3 result					=	new Vector3(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]), (split.Length <= 2 || string.IsNullOrEmpty(split[2])) ? 1.0f : float.Parse(split[2]));
		return result;
	}
	
	private Vector4 GetVector4(string data)
	{
		string[] split				=	data.Split(',');
		// "3,,,4" gives (3, 1, 1, 4), since empty parts also become 1.
		Vector4 result				=	new Vector4(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]), (split.Length <= 2 || string.IsNullOrEmpty(split[2])) ? 1.0f : float.Parse(split[2]), (split.Length <= 3 || string.IsNullOrEmpty(split[3])) ? 1.0f : float.Parse(split[3]));
		return result;
	}
	#endregion
	
	#region Child-classes
	/**
	* 	class FormationExpTable
	*	@brief		진형경험치 Table
	*/
	[System.Serializable]
	public class FormationExpTable
	{
		[System.Serializable]
		public class sLv
		{
			public int								Diff						= -1;						// 차이
			public int								ExpMax						= -1;						// 경험치최대
			public int								ExpMin						= -1;						// 경험치최소
			public int								Lvl							= -1;						// Lvl
			public int								Tier						= -1;						// 진형
		}
		
		public int								Index						= -1;						// Index
		/// <summary>
		/// Lvs keeps the Lv order from the XML; nothing here sorts by Lvl or Tier.
		/// </summary>
		public List<sLv>						Lvs							= new List<sLv>();			// Lvs
		public string							Name						= string.Empty;				// Name
		public int								Rarity						= -1;						// 레어도
	}
	#endregion
}
