/*
 * Loads item experience tables from a base XML asset and numbered follow-on assets into a list,
 * and offers lookup by Index through a dictionary. PopulateDataTable clears the list and calls
 * LoadAsset per asset; LoadAsset appends one ItemExpTable, with its Lv rows, per matching root
 * child. Loading leaves the dictionary unchanged, so ResetDictionary has to run afterwards before
 * lookups see the new data. The static Instance points to the last constructed table.
 */
using System;
using System.Xml;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Collections.Generic;

public class TGItemexpsTable : TGTableBase
{
    private static TGItemexpsTable _instance;
    /// <summary>
    /// Keeps every entry read, in load order, including entries whose Index repeats.
    /// </summary>
    public List<ItemExpTable> m_ItemExpTables = new List<ItemExpTable>();

    /// <summary>
    /// Holds only the first list entry for each Index, and is rebuilt solely by ResetDictionary.
    /// </summary>
    private Dictionary<int, ItemExpTable> m_ItemExpTablesDict = new Dictionary<int, ItemExpTable>();

    public TGItemexpsTable()
    {
        _instance = this;
    }

    public static TGItemexpsTable Instance
    {
        get { return _instance; }
    }

    public Dictionary<int, ItemExpTable> ItemExpTables
    {
        get { return m_ItemExpTablesDict; }
    }

    /// <summary>
    /// Returns null when no entry has that Index, or when ResetDictionary has not run since the
    /// entry was loaded.
    /// </summary>
    public ItemExpTable GetItemExpTable(int Index)
    {
        ItemExpTable tmp = null;
        if (!m_ItemExpTablesDict.TryGetValue(Index, out tmp))
            return null;
        return tmp;
    }

    /// <summary>
    /// Rebuilds from scratch, and the earlier entry in the list wins when two share an Index. For
    /// example, Index 3 in both the base asset and _1 keeps the base one. Entries lacking an Index
    /// attribute all share -1, and unparsable ones share 0, so only the first of each is reachable.
    /// </summary>
    public override void ResetDictionary()
    {
        m_ItemExpTablesDict.Clear();
        for (var i = m_ItemExpTables.GetEnumerator(); i.MoveNext(); )
        {
            if (m_ItemExpTablesDict.ContainsKey(i.Current.Index))
            {
                continue;
            }
            m_ItemExpTablesDict.Add(i.Current.Index, i.Current);
        }
    }

    /// <summary>
    /// Clearing first keeps repeated calls from duplicating entries. The numbered loop stops at the
    /// first missing suffix, so a gap hides every later asset.
    /// </summary>
    public override void PopulateDataTable()
    {
        m_ItemExpTables.Clear();
        var xmlTextAsset = TGLoader.Load("Table/" + "itemexps", "txt");

        if (xmlTextAsset)
            LoadAsset(xmlTextAsset as TextAsset);

        var i = 1;
        while (true)
        {
            xmlTextAsset = TGLoader.Load("Table/" + "itemexps" + "_" + i, "txt");
            if (xmlTextAsset == null)
                break;

            LoadAsset(xmlTextAsset as TextAsset);
            ++i;
        }
    }

    private void LoadAsset(TextAsset xmlTextAsset)
    {
        var Doc = TGXmlReader.loadXml(xmlTextAsset);
        foreach (XmlNode xmlNodeVars in Doc.DocumentElement.ChildNodes)
        {
            if (xmlNodeVars.Name.Equals("ItemExpTable"))
            {
                ItemExpTable vars = new ItemExpTable();
                // An absent Index keeps -1. When the attribute is present, unparsable text gives 0
                // because TryParse writes 0 on failure.
                if (xmlNodeVars.Attributes["Index"] != null)
                {
                    vars.Index = -1;
                    int.TryParse(xmlNodeVars.Attributes["Index"].Value != null ? xmlNodeVars.Attributes["Index"].Value : "-1", out vars.Index);
                }
                if (xmlNodeVars.Attributes["Name"] != null)
                {
                    // Name is stored as the raw attribute text, and stays an empty string when the
                    // attribute is absent.
                    vars.Name = xmlNodeVars.Attributes["Name"].Value;
                }
                if (xmlNodeVars.Attributes["Rarity"] != null)
                {
                    vars.Rarity = -1;
                    int.TryParse(xmlNodeVars.Attributes["Rarity"].Value != null ? xmlNodeVars.Attributes["Rarity"].Value : "-1", out vars.Rarity);
                }
                foreach (XmlNode xmlNode in xmlNodeVars.ChildNodes)
                {
                    // Only Lv children are read. Rows are appended in document order without
                    // sorting by Lvl, so a lookup by level depends on the file's ordering.
                    if (xmlNode.Name.Equals("Lv"))
                    {
                        ItemExpTable.sLv Addvars = new ItemExpTable.sLv();
                        // Each Lv attribute follows the same rule: absent keeps -1, present but
                        // unparsable gives 0.
                        if (xmlNode.Attributes["Diff"] != null)
                        {
                            Addvars.Diff = -1;
                            int.TryParse(xmlNode.Attributes["Diff"].Value != null ? xmlNode.Attributes["Diff"].Value : "-1", out Addvars.Diff);
                        }
                        if (xmlNode.Attributes["ExpMax"] != null)
                        {
                            Addvars.ExpMax = -1;
                            int.TryParse(xmlNode.Attributes["ExpMax"].Value != null ? xmlNode.Attributes["ExpMax"].Value : "-1", out Addvars.ExpMax);
                        }
                        if (xmlNode.Attributes["ExpMin"] != null)
                        {
                            Addvars.ExpMin = -1;
                            int.TryParse(xmlNode.Attributes["ExpMin"].Value != null ? xmlNode.Attributes["ExpMin"].Value : "-1", out Addvars.ExpMin);
                        }
                        if (xmlNode.Attributes["Lvl"] != null)
                        {
                            Addvars.Lvl = -1;
                            int.TryParse(xmlNode.Attributes["Lvl"].Value != null ? xmlNode.Attributes["Lvl"].Value : "-1", out Addvars.Lvl);
                        }
                        if (xmlNode.Attributes["Tier"] != null)
                        {
                            Addvars.Tier = -1;
                            int.TryParse(xmlNode.Attributes["Tier"].Value != null ? xmlNode.Attributes["Tier"].Value : "-1", out Addvars.Tier);
                        }

                        foreach (XmlNode xmlSecondNode in xmlNode.ChildNodes)
                        { }
                        vars.Lvs.Add(Addvars);
                    }
                }
                m_ItemExpTables.Add(vars);
            }
        }
    }

    /// <summary>
    /// Parses the first comma-separated item, and a missing or empty second item becomes 1: "3"
    /// gives (3,1). An empty input throws FormatException.
    /// </summary>
    private Vector2 GetVector2(string data)
    {
        string[] items_values = data.Split(',');
        Vector2 tagetVector = new Vector2(float.Parse(items_values[0]),
                                        items_values.Length > 1 && !string.IsNullOrEmpty(items_values[1]) ? float.Parse(items_values[1]) : 1);
        return tagetVector;
    }

    /// <summary>
    /// A missing or empty second or third item becomes 1: "1,2" gives (1,2,1).
    /// </summary>
    private Vector3 GetVector3(string data)
    {
        string[] items_values = data.Split(',');
        Vector3 tagetVector = new Vector3(float.Parse(items_values[0]),
                                        items_values.Length > 1 && !string.IsNullOrEmpty(items_values[1]) ? float.Parse(items_values[1]) : 1,
                                        items_values.Length > 2 && !string.IsNullOrEmpty(items_values[2]) ? float.Parse(items_values[2]) : 1);
        return tagetVector;
    }

    /// <summary>
    /// Every missing or empty item after the first becomes 1: "5" gives (5,1,1,1).
    /// </summary>
    private Vector4 GetVector4(string data)
    {
        string[] items_values = data.Split(',');
        Vector4 tagetVector = new Vector4(float.Parse(items_values[0]),
                                        items_values.Length > 1 && !string.IsNullOrEmpty(items_values[1]) ? float.Parse(items_values[1]) : 1,
                                        items_values.Length > 2 && !string.IsNullOrEmpty(items_values[2]) ? float.Parse(items_values[2]) : 1,
                                        items_values.Length > 3 && !string.IsNullOrEmpty(items_values[3]) ? float.Parse(items_values[3]) : 1);
        return tagetVector;
    }

    [Serializable]
    public class ItemExpTable
    {
        public int Index = -1;
        public List<sLv> Lvs = new List<sLv>();
        public string Name = string.Empty;
        public int Rarity = -1;

        [Serializable]
        public class sLv
        {
            public int Diff = -1;
            public int ExpMax = -1;
            public int ExpMin = -1;
            public int Lvl = -1;
            public int Tier = -1;

        }
  
    }
}
