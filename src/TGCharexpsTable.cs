/*
 * Builds the character experience tables from XML text assets and serves them by index.
 * PopulateDataTable clears the list and loads the base "charexps" asset and then "charexps_1",
 * "charexps_2" and so on. LoadAsset appends one ExpTable per element, each with its level rows.
 * ResetDictionary rebuilds the index lookup from the list, so ExpTables and GetExpTable see new
 * data only after it runs. The constructor publishes the newest instance through Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class TGCharexpsTable : TGTableBase
{
	/// <summary>
	/// Set by the constructor, so Instance returns the most recently constructed table and is null
	/// before any is built.
	/// </summary>
	private static TGCharexpsTable _instance;
	[Serializable]
	public class ExpTable
	{
		/// <summary>
		/// One level row. A field stays -1 when its attribute is absent, but a present attribute
		/// that fails to parse becomes 0, because int.TryParse writes 0 on failure.
		/// </summary>
		[Serializable]
		public class sLv
		{
			public int Diff = -1;

			public int ExpMax = -1;

			public int ExpMin = -1;

			public int Lvl = -1;

			public int Tier = -1;
		}
		/// <summary>
		/// Rows are kept in the order their Lv elements appear; a Lv element without attributes
		/// still adds a row of -1 values.
		/// </summary>
		public List<TGCharexpsTable.ExpTable.sLv> Lvs = new List<TGCharexpsTable.ExpTable.sLv>();

		public int Index = -1;

		public string Name = string.Empty;

		public int Rarity = -1;
	}
	public List<TGCharexpsTable.ExpTable> m_ExpTables = new List<TGCharexpsTable.ExpTable>();

	/// <summary>
	/// Filled only by ResetDictionary, never by loading.
	/// </summary>
	private Dictionary<int, TGCharexpsTable.ExpTable> m_ExpTablesDict = new Dictionary<int, TGCharexpsTable.ExpTable>();

	public TGCharexpsTable()
	{
		TGCharexpsTable._instance = this;
	}

	public static TGCharexpsTable Instance
	{
		get
		{
			return TGCharexpsTable._instance;
		}
	}

	/// <summary>
	/// Returns the live dictionary itself, which stays empty until ResetDictionary has run.
	/// </summary>
	public Dictionary<int, TGCharexpsTable.ExpTable> ExpTables
	{
		get
		{
			return this.m_ExpTablesDict;
		}
	}

	/// <summary>
	/// Returns null for an index that is not in the dictionary.
	/// </summary>
	public TGCharexpsTable.ExpTable GetExpTable(int Index)
	{
		TGCharexpsTable.ExpTable result = null;
		if (!this.m_ExpTablesDict.TryGetValue(Index, out result))
		{
			return null;
		}
		return result;
	}

	/// <summary>
	/// Clearing first drops entries whose tables have since left the list.
	/// </summary>
	public override void ResetDictionary()
	{
		this.m_ExpTablesDict.Clear();
		using (List<TGCharexpsTable.ExpTable>.Enumerator enumerator = this.m_ExpTables.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				// On a duplicate Index the first table in list order wins, so an entry from the
				// base asset shadows the same index in a numbered asset.
				if (!this.m_ExpTablesDict.ContainsKey(enumerator.Current.Index))
				{
					this.m_ExpTablesDict.Add(enumerator.Current.Index, enumerator.Current);
				}
			}
		}
	}

	/// <summary>
	/// Only the list is cleared here; the dictionary keeps its old entries until ResetDictionary.
	/// </summary>
	public override void PopulateDataTable()
	{
		this.m_ExpTables.Clear();
		UnityEngine.Object @object = TGLoader.Load("Table/charexps", "txt");
		if (@object)
		{
			TextAsset xmlTextAsset = @object as TextAsset;
			this.LoadAsset(xmlTextAsset);
		}
		// Numbering starts at 1 and stops at the first missing asset: with charexps_1 and
		// charexps_3 but no charexps_2, only charexps_1 is loaded.
		int num = 1;
		do
		{
			@object = TGLoader.Load("Table/charexps_" + num, "txt");
			if (@object == null)
			{
				break;
			}
			this.LoadAsset(@object as TextAsset);
			num++;
		}
		while (@object != null);
	}

	/// <summary>
	/// Appends to m_ExpTables without clearing it, which lets PopulateDataTable accumulate several
	/// assets; top-level elements not named ExpTable are skipped.
	/// </summary>
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDocument = TGXmlReader.loadXml(xmlTextAsset);
		foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
		{
			if (xmlNode.Name.Equals("ExpTable"))
			{
				TGCharexpsTable.ExpTable expTable = new TGCharexpsTable.ExpTable();
				if (xmlNode.Attributes["Index"] != null)
				{
					// The -1 is overwritten by TryParse, so Index="abc" ends up as 0 rather than
					// -1.
					expTable.Index = -1;
					int.TryParse((xmlNode.Attributes["Index"].Value == null) ? "-1" : xmlNode.Attributes["Index"].Value, out expTable.Index);
				}
				if (xmlNode.Attributes["Name"] != null)
				{
					expTable.Name = xmlNode.Attributes["Name"].Value;
				}
				if (xmlNode.Attributes["Rarity"] != null)
				{
					expTable.Rarity = -1;
					int.TryParse((xmlNode.Attributes["Rarity"].Value == null) ? "-1" : xmlNode.Attributes["Rarity"].Value, out expTable.Rarity);
				}
				foreach (XmlNode xmlNode2 in xmlNode.ChildNodes)
				{
					if (xmlNode2.Name.Equals("Lv"))
					{
						TGCharexpsTable.ExpTable.sLv sLv = new TGCharexpsTable.ExpTable.sLv();
						if (xmlNode2.Attributes["Diff"] != null)
						{
							sLv.Diff = -1;
							int.TryParse((xmlNode2.Attributes["Diff"].Value == null) ? "-1" : xmlNode2.Attributes["Diff"].Value, out sLv.Diff);
						}
						if (xmlNode2.Attributes["ExpMax"] != null)
						{
							sLv.ExpMax = -1;
							int.TryParse((xmlNode2.Attributes["ExpMax"].Value == null) ? "-1" : xmlNode2.Attributes["ExpMax"].Value, out sLv.ExpMax);
						}
						if (xmlNode2.Attributes["ExpMin"] != null)
						{
							sLv.ExpMin = -1;
							int.TryParse((xmlNode2.Attributes["ExpMin"].Value == null) ? "-1" : xmlNode2.Attributes["ExpMin"].Value, out sLv.ExpMin);
						}
						if (xmlNode2.Attributes["Lvl"] != null)
						{
							sLv.Lvl = -1;
							int.TryParse((xmlNode2.Attributes["Lvl"].Value == null) ? "-1" : xmlNode2.Attributes["Lvl"].Value, out sLv.Lvl);
						}
						if (xmlNode2.Attributes["Tier"] != null)
						{
							sLv.Tier = -1;
							int.TryParse((xmlNode2.Attributes["Tier"].Value == null) ? "-1" : xmlNode2.Attributes["Tier"].Value, out sLv.Tier);
						}
						expTable.Lvs.Add(sLv);
					}
				}
				this.m_ExpTables.Add(expTable);
			}
		}
	}

	/// <summary>
	/// Parses comma-separated floats with the current culture; missing or empty trailing parts
	/// become 1, and an empty first part makes float.Parse throw.
	/// </summary>
	private Vector2 GetVector2(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		return new Vector2(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]));
	}

	private Vector3 GetVector3(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		// Example: "2,,5" gives (2, 1, 5) because the empty middle part defaults to 1.
		return new Vector3(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]));
	}

	private Vector4 GetVector4(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		return new Vector4(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]), (array.Length <= 3 || string.IsNullOrEmpty(array[3])) ? 1f : float.Parse(array[3]));
	}
}
