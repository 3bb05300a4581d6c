/*
 * Loads boost item definitions from XML text assets into BoostItem records and serves lookups by
 * Index. PopulateDataTable clears the list, then passes the base asset and each numbered
 * continuation asset to LoadAsset, which appends one record per BoostItem element. ResetDictionary
 * then rebuilds the Index map from that list. Lookups through BoostItems or GetBoostItem only see
 * records after ResetDictionary has run, because loading never touches the map. Two exact-match
 * helpers turn the type strings in the XML into enum values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class TGBoostitemsTable : TGTableBase
{
    /// <summary>
    /// Holds the most recently constructed table, so a second construction replaces the first;
    /// Instance returns null until a constructor has run.
    /// </summary>
    private static TGBoostitemsTable _instance;

    public TGBoostitemsTable() { _instance = this; }
    public static TGBoostitemsTable Instance { get { return _instance; } }

    /// <summary>
    /// Boost Item Table Parser
    /// </summary>
    [Serializable]
    public class BoostItem
    {
        /* <BoostItem> Elements                */
        public string EffectDesc = string.Empty;
        public string Icon = string.Empty;
        /// <summary>
        /// Stays -1 only when the Index attribute is absent; an attribute whose text does not parse
        /// becomes 0, because int.TryParse writes 0 on failure.
        /// </summary>
        public int Index = -1;
        public string Name = string.Empty;
        public string NameSID = string.Empty;

        /// <summary>
        /// -1 when no Period element exists; empty or non-numeric Period text becomes 0 for the
        /// same TryParse reason.
        /// </summary>
        public int Period = -1;
        /// <summary>
        /// Boost Item Table Parser의 Price 클래스
        /// </summary>
        [Serializable]
        public class sPrice
        {
            public TGEnums.ShopItemType Type;
            public int Value = -1;
        };
        /* Parsed Class or Enum                */
        public sPrice Price = new sPrice();

        /// <summary>
        /// Left at the enum's default value when the item has no Type element.
        /// </summary>
        public TGEnums.BoostItemTypes Type;
        public float Value;
    }
    /// <summary>
    /// Every parsed record in load order, duplicate Index values included.
    /// </summary>
    public List<BoostItem> m_BoostItems = new List<BoostItem>();

    /// <summary>
    /// Index-to-record map filled only by ResetDictionary.
    /// </summary>
    Dictionary<int, BoostItem> m_BoostItemsDict = new Dictionary<int, BoostItem>();

    /// <summary>
    /// Compares exactly and case-sensitively, so "gold" falls back to NA; "APoint" and "BPoint" map
    /// to the APointAdd and BPointAdd members. A null argument throws, because Equals is called on
    /// it.
    /// </summary>
    private TGEnums.ShopItemType GetShopItemType(string typeString)
    {
        if (typeString.Equals("NA"))
            return TGEnums.ShopItemType.NA;
        if (typeString.Equals("Cash"))
            return TGEnums.ShopItemType.Cash;
        if (typeString.Equals("SuperGodStone"))
            return TGEnums.ShopItemType.SuperGodStone;
        if (typeString.Equals("FreeSuperGodStone"))
            return TGEnums.ShopItemType.FreeSuperGodStone;
        if (typeString.Equals("Gold"))
            return TGEnums.ShopItemType.Gold;
        if (typeString.Equals("APoint"))
            return TGEnums.ShopItemType.APointAdd;
        if (typeString.Equals("BPoint"))
            return TGEnums.ShopItemType.BPointAdd;
        if (typeString.Equals("Item"))
            return TGEnums.ShopItemType.Item;
        if (typeString.Equals("BoostItem"))
            return TGEnums.ShopItemType.BoostItem;
        if (typeString.Equals("StorageExceed"))
            return TGEnums.ShopItemType.StorageExceed;
        return TGEnums.ShopItemType.NA;
    }
    /// <summary>
    /// Unmatched text returns HeroExp, so a misspelled type looks the same as a real HeroExp entry.
    /// </summary>
    private TGEnums.BoostItemTypes GetBoostItemTypes(string typeString)
    {
        if (typeString.Equals("HeroExp"))
            return TGEnums.BoostItemTypes.HeroExp;
        if (typeString.Equals("EquipmentExp"))
            return TGEnums.BoostItemTypes.EquipmentExp;
        if (typeString.Equals("FormationExp"))
            return TGEnums.BoostItemTypes.FormationExp;
        if (typeString.Equals("Gold"))
            return TGEnums.BoostItemTypes.Gold;
        if (typeString.Equals("Drop"))
            return TGEnums.BoostItemTypes.Drop;
        if (typeString.Equals("FriendShip"))
            return TGEnums.BoostItemTypes.FriendShip;
        if (typeString.Equals("AllExpPlusFriendShip"))
            return TGEnums.BoostItemTypes.AllExpPlusFriendShip;
        if (typeString.Equals("All"))
            return TGEnums.BoostItemTypes.All;
        return TGEnums.BoostItemTypes.HeroExp;
    }

    public Dictionary<int, BoostItem> BoostItems { get { return m_BoostItemsDict; } }

    /// <summary>
    /// Returns null rather than throwing for an unknown Index, and also before ResetDictionary has
    /// filled the map.
    /// </summary>
    public BoostItem GetBoostItem(int Index) { BoostItem ret = null; if (m_BoostItemsDict.TryGetValue(Index, out ret) == false) return null; return ret; }

    /// <summary>
    /// Walks the list in load order and skips later duplicates: with two records of Index 5, the
    /// one loaded first is kept. The base asset loads before the numbered ones, so its records win
    /// over a continuation asset that reuses an Index.
    /// </summary>
    public override void ResetDictionary()
    {
        m_BoostItemsDict.Clear();

        foreach (BoostItem each in m_BoostItems)
        {
            if (m_BoostItemsDict.ContainsKey(each.Index))
            {
                continue;
            }
            m_BoostItemsDict.Add(each.Index, each);
        }
    }

    public override void PopulateDataTable()
    {
        // Clearing first makes a repeated call replace the data instead of appending a second
        // copy; the map keeps its old contents until ResetDictionary runs.
        m_BoostItems.Clear();

        UnityEngine.Object original = TGLoader.Load("Table/boostitems", "txt");
        // Uses UnityEngine.Object's bool conversion, so a missing base asset is skipped and the
        // numbered assets are still tried.
        if (original)
        {
            LoadAsset(original as TextAsset);
        }

        //루프 돌면서 다음 테이블 읽기
        for (int i = 1; ; ++i)
        {
            // Tries boostitems_1, boostitems_2 and so on, and stops at the first number that fails
            // to load; if boostitems_2 is absent, boostitems_3 is never read.
            original = TGLoader.Load("Table/boostitems" + "_" + i, "txt");
            if (original == null)
                break;
            LoadAsset(original as TextAsset);
        }
    }
    /// <summary>
    /// Reads only root children named BoostItem and ignores the rest. A record is appended even
    /// without an Index attribute, in which case it keeps Index -1.
    /// </summary>
    private void LoadAsset(TextAsset xmlTextAsset)
    {
        XmlDocument xml = TGXmlReader.loadXml(xmlTextAsset);
        XmlElement rootElement = xml.DocumentElement;

        /* Deserialize text to XML document */
        XmlNodeList nodes = rootElement.ChildNodes;

        foreach (XmlNode node in nodes)
        {
            if (node.Name.Equals("BoostItem"))
            {
                /* Instantiate New Element                */
                TGBoostitemsTable.BoostItem tempchild_BoostItem = new TGBoostitemsTable.BoostItem();
                /* Read Attributes                        */
                if (node.Attributes["Index"] != null)
                {
                    tempchild_BoostItem.Index = -1;
                    int.TryParse(node.Attributes["Index"].Value != null ? node.Attributes["Index"].Value : "-1", out tempchild_BoostItem.Index);
                }
                if (node.Attributes["Name"] != null)
                {
                    tempchild_BoostItem.Name = node.Attributes["Name"].Value;
                }
                if (node.Attributes["NameSID"] != null)
                {
                    tempchild_BoostItem.NameSID = node.Attributes["NameSID"].Value;
                }
                /* Read Elements                        */
                foreach (XmlNode child_BoostItem in node.ChildNodes)
                {
                    if (child_BoostItem.Name.Equals("EffectDesc"))
                    {
                        tempchild_BoostItem.EffectDesc = child_BoostItem.InnerText;
                    }
                    else if (child_BoostItem.Name.Equals("Icon"))
                    {
                        tempchild_BoostItem.Icon = child_BoostItem.InnerText;
                    }
                    else if (child_BoostItem.Name.Equals("Period"))
                    {
                        tempchild_BoostItem.Period = -1;
                        int.TryParse(child_BoostItem.InnerText != null ? child_BoostItem.InnerText : "-1", out tempchild_BoostItem.Period);
                    }
                    else if (child_BoostItem.Name.Equals("Price"))
                    {
                        // A fresh sPrice replaces the default one. A Price element without Type
                        // leaves Type at its enum default, one without Value leaves Value at -1,
                        // and if several Price elements appear the last one wins.
                        TGBoostitemsTable.BoostItem.sPrice tempPrice = new TGBoostitemsTable.BoostItem.sPrice();
                        foreach (XmlNode subchild_BoostItem in child_BoostItem.ChildNodes)
                        {
                            if (subchild_BoostItem.Name.Equals("Type"))
                            {
                                tempPrice.Type = GetShopItemType(subchild_BoostItem.InnerText);
                            }
                            else if (subchild_BoostItem.Name.Equals("Value"))
                            {
                                tempPrice.Value = -1;
                                int.TryParse(subchild_BoostItem.InnerText != null ? subchild_BoostItem.InnerText : "-1", out tempPrice.Value);
                            }
                        }
                        tempchild_BoostItem.Price = tempPrice;
                    }
                    else if (child_BoostItem.Name.Equals("Type"))
                    {
                        tempchild_BoostItem.Type = GetBoostItemTypes(child_BoostItem.InnerText);
                    }
                    else if (child_BoostItem.Name.Equals("Value"))
                    {
                        // Value is parsed with the invariant culture, so "1.5" reads the same
                        // under every device culture.
                        tempchild_BoostItem.Value = 0.0f;
                        // AllowThousands lets "1,250.5" parse as 1250.5. Text that still fails to
                        // parse leaves Value at 0.
                        float.TryParse(child_BoostItem.InnerText != null ? child_BoostItem.InnerText : "0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tempchild_BoostItem.Value);
                    }
                }
                m_BoostItems.Add(tempchild_BoostItem);
            }
        }
    }

    /// <summary>
    /// The first comma-separated component must parse, or float.Parse throws; a missing or empty
    /// second component becomes 1, so "2" gives (2, 1). No format provider is passed, so the
    /// current culture decides the decimal separator.
    /// </summary>
    Vector2 GetVector2(string data)
    {
        string[] raw = data.Split(',');
        Vector2 v = new Vector2(float.Parse(raw[0]), raw.Length > 1 ? (string.IsNullOrEmpty(raw[1]) ? 1 : float.Parse(raw[1])) : 1);

        return v;
    }
    /// <summary>
    /// Same scheme with three components: "2,,3" gives (2, 1, 3).
    /// </summary>
    Vector3 GetVector3(string data)
    {
        string[] raw = data.Split(',');
        Vector3 v = new Vector3(float.Parse(raw[0]),
                                raw.Length > 1 ? (string.IsNullOrEmpty(raw[1]) ? 1 : float.Parse(raw[1])) : 1,
                                raw.Length > 2 ? (string.IsNullOrEmpty(raw[2]) ? 1 : float.Parse(raw[2])) : 1);

        return v;
    }
    /// <summary>
    /// Same scheme with four components: "4" gives (4, 1, 1, 1).
    /// </summary>
    Vector4 GetVector4(string data)
    {
        string[] raw = data.Split(',');
        Vector4 v = new Vector4(float.Parse(raw[0]),
                                raw.Length > 1 ? (string.IsNullOrEmpty(raw[1]) ? 1 : float.Parse(raw[1])) : 1,
                                raw.Length > 2 ? (string.IsNullOrEmpty(raw[2]) ? 1 : float.Parse(raw[2])) : 1,
                                raw.Length > 3 ? (string.IsNullOrEmpty(raw[3]) ? 1 : float.Parse(raw[3])) : 1);

        return v;
    }
}
