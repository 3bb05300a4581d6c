/*
 * Loads holy-town constants from XML text assets into one Consts object, which is reachable
 * through the static Instance. PopulateDataTable reads a base asset and then numbered follow-on
 * assets, handing each one to LoadAsset. LoadAsset builds a fresh Consts for every Consts element
 * under the root. It fills that object's sections from attributes or from child element text. The
 * enum helpers turn type strings into enum values, and GetVector2 turns comma lists into vectors.
 * Each Consts element replaces MainConsts wholesale instead of merging into it, so the last one
 * read decides every section.
 */
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Collections.Generic;

/// <summary>
/// Each construction overwrites the static instance, so Instance returns the most recently
/// constructed table, or null before any has been built.
/// </summary>
public class TGHolytownconstTable : TGTableBase
{
    private static TGHolytownconstTable _instance;

    /// <summary>
    /// Stays null until LoadAsset meets a Consts element, and each later Consts element replaces
    /// it. PopulateDataTable never clears it, so a reload that finds no Consts element keeps the
    /// earlier value.
    /// </summary>
    public Consts MainConsts;

    public TGHolytownconstTable()
    {
        _instance = this;
    }

    public static TGHolytownconstTable Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Matches by exact, case-sensitive comparison: "arms" or an empty string matches nothing. A
    /// null argument throws NullReferenceException on the first Equals call.
    /// </summary>
    private TGEnums.EquipItemPartTypes GetEquipItemPartTypes(string typeString)
    {
        if (typeString.Equals("Arms")) {
            return TGEnums.EquipItemPartTypes.Arms;
        }

        if (typeString.Equals("Armor")) {
            return TGEnums.EquipItemPartTypes.Armor;
        }

        if (typeString.Equals("Pendant")) {
            return TGEnums.EquipItemPartTypes.Pendant;
        }

        if (typeString.Equals("Ring")) {
            return TGEnums.EquipItemPartTypes.Ring;
        }

        if (typeString.Equals("NA")) {
            return TGEnums.EquipItemPartTypes.NA;
        }

        if (typeString.Equals("All")) {
            return TGEnums.EquipItemPartTypes.All;
        }
        // The fallback makes any unrecognised text, such as "Ring2", come out the same as an
        // explicit "Arms".
        return TGEnums.EquipItemPartTypes.Arms;
    }

    /// <summary>
    /// Uses the same exact, case-sensitive matching for holy tower action types. A null argument
    /// throws on the first comparison.
    /// </summary>
    private TGEnums.HolyTowerBuffs GetHolyTowerBuffs(string typeString)
    {
        if (typeString.Equals("ADDGOLD")) {
            return TGEnums.HolyTowerBuffs.ADDGOLD;
        }

        if (typeString.Equals("ADDGODSTONE")) {
            return TGEnums.HolyTowerBuffs.ADDGODSTONE;
        }

        if (typeString.Equals("ADDSUPERGODSTONE")) {
            return TGEnums.HolyTowerBuffs.ADDSUPERGODSTONE;
        }

        if (typeString.Equals("ADDFRIENDSHIPONE")) {
            return TGEnums.HolyTowerBuffs.ADDFRIENDSHIPONE;
        }

        if (typeString.Equals("ADDFRIENDSHIPALL")) {
            return TGEnums.HolyTowerBuffs.ADDFRIENDSHIPALL;
        }

        if (typeString.Equals("ADDAP")) {
            return TGEnums.HolyTowerBuffs.ADDAP;
        }

        if (typeString.Equals("ADDBP")) {
            return TGEnums.HolyTowerBuffs.ADDBP;
        }

        if (typeString.Equals("ADDGOLDBUFF")) {
            return TGEnums.HolyTowerBuffs.ADDGOLDBUFF;
        }

        if (typeString.Equals("ADDEXPBUFF")) {
            return TGEnums.HolyTowerBuffs.ADDEXPBUFF;
        }

        if (typeString.Equals("ADDDROPRATE")) {
            return TGEnums.HolyTowerBuffs.ADDDROPRATE;
        }
        // Any unlisted string, lowercase variants included, falls back to ADDGOLD, so unknown text
        // cannot be told apart from an explicit "ADDGOLD".
        return TGEnums.HolyTowerBuffs.ADDGOLD;
    }

    /// <summary>
    /// Reads the unsuffixed asset first, then _1, _2 and so on in order. A missing base asset is
    /// skipped without stopping the numbered ones. Since later Consts elements replace MainConsts,
    /// the highest-numbered asset that contains one decides the final constants.
    /// </summary>
    public override void PopulateDataTable()
    {
        var xmlTextAsset = TGLoader.Load("Table/" + "holytownconst", "txt");

        if (xmlTextAsset)
            LoadAsset(xmlTextAsset as TextAsset);

        // Numbering starts at 1 because the base asset carries no suffix. The loop stops at the
        // first missing number, so if _2 is absent, _3 is never read.
        var i = 1;
        while (true)
        {
            xmlTextAsset = TGLoader.Load("Table/" + "holytownconst" + "_" + i, "txt");
            if (xmlTextAsset == null)
                break;

            LoadAsset(xmlTextAsset as TextAsset);
            ++i;
        }
    }

    /// <summary>
    /// Walks only the direct children of the root element and skips any whose name is not Consts.
    /// The section branches all assign new containers, so a section repeated inside one Consts
    /// element keeps only its last occurrence.
    /// </summary>
    private void LoadAsset(TextAsset xmlTextAsset)
    {
        var Doc = TGXmlReader.loadXml(xmlTextAsset);
        foreach (XmlNode xmlNodeVars in Doc.DocumentElement.ChildNodes)
        {
            if (xmlNodeVars.Name.Equals("Consts"))
            {
                // Starting from a fresh Consts means sections absent from this element take the
                // class defaults. They are not carried over from an earlier file.
                Consts vars = new Consts();
                foreach (XmlNode xmlNode in xmlNodeVars.ChildNodes)
                {
                    if (xmlNode.Name.Equals("AddGoods"))
                    {
                        Consts.sAddGoods Addvars = new Consts.sAddGoods();
                        foreach (XmlNode xmlNodeAdd in xmlNode.ChildNodes)
                        {
                            if (xmlNodeAdd.Name.Equals("AddGood"))
                            {
                                Consts.sAddGoods.sAddGood good = new Consts.sAddGoods.sAddGood();
                                // An absent attribute leaves the field default of -1. When the
                                // attribute is present, -1 is written first, but int.TryParse sets
                                // its out value to 0 on failure. So "12" gives 12, while "abc" or
                                // "" gives 0.
                                if (xmlNodeAdd.Attributes["Count"] != null)
                                {
                                    good.Count = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["Count"].Value != null ? xmlNodeAdd.Attributes["Count"].Value : "-1", out good.Count);
                                }
                                if (xmlNodeAdd.Attributes["LvMax"] != null)
                                {
                                    good.LvMax = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["LvMax"].Value != null ? xmlNodeAdd.Attributes["LvMax"].Value : "-1", out good.LvMax);
                                }
                                if (xmlNodeAdd.Attributes["LvMin"] != null)
                                {
                                    good.LvMin = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["LvMin"].Value != null ? xmlNodeAdd.Attributes["LvMin"].Value : "-1", out good.LvMin);
                                }

                                foreach (XmlNode xmlSecondNodeAdd in xmlNodeAdd.ChildNodes)
                                { }
                                // Goods are appended in document order, one per AddGood element,
                                // with no check for duplicate or overlapping level ranges.
                                Addvars.AddGoods.Add(good);
                            }
                        }
                        vars.AddGoods = Addvars;
                    }
                    else if (xmlNode.Name.Equals("AreaInfos"))
                    {
                        Consts.sAreaInfos Addvars = new Consts.sAreaInfos();
                        foreach (XmlNode xmlNodeAdd in xmlNode.ChildNodes)
                        {
                            if (xmlNodeAdd.Name.Equals("AreaInfo"))
                            {
                                Consts.sAreaInfos.sAreaInfo good = new Consts.sAreaInfos.sAreaInfo();
                                // Level follows the same attribute rule: absent keeps -1, and
                                // unparsable text gives 0.
                                if (xmlNodeAdd.Attributes["Level"] != null)
                                {
                                    good.Level = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["Level"].Value != null ? xmlNodeAdd.Attributes["Level"].Value : "-1", out good.Level);
                                }
                                if (xmlNodeAdd.Attributes["Size"] != null)
                                {
                                    // Size and StartPoint go through GetVector2: "4,3" gives (4,3)
                                    // and "4" gives (4,1). An absent attribute keeps (0,0). A
                                    // non-numeric first item throws FormatException, which aborts
                                    // the rest of this asset.
                                    good.Size = GetVector2(xmlNodeAdd.Attributes["Size"].Value);
                                }
                                if (xmlNodeAdd.Attributes["StartPoint"] != null)
                                {
                                    good.StartPoint = GetVector2(xmlNodeAdd.Attributes["StartPoint"].Value);
                                }

                                foreach (XmlNode xmlSecondNodeAdd in xmlNodeAdd.ChildNodes)
                                { }
                                Addvars.AreaInfos.Add(good);
                            }
                        }
                        vars.AreaInfos = Addvars;
                    }
                    else if (xmlNode.Name.Equals("ForgeInfos"))
                    {
                        Consts.sForgeInfos Addvars = new Consts.sForgeInfos();
                        foreach (XmlNode xmlNodeAdd in xmlNode.ChildNodes)
                        {
                            if (xmlNodeAdd.Name.Equals("ForgeInfo"))
                            {
                                // ForgeInfo takes its fields from child element text rather than
                                // attributes. Without a Type child, Type keeps the enum's zero
                                // value.
                                Consts.sForgeInfos.sForgeInfo good = new Consts.sForgeInfos.sForgeInfo();
                                foreach (XmlNode xmlSecondNodeAdd in xmlNodeAdd.ChildNodes)
                                {
                                    if (xmlSecondNodeAdd.Name.Equals("BuildingIndex"))
                                    {
                                        good.BuildingIndex = -1;
                                        // Non-numeric or empty text gives 0 here, because TryParse
                                        // overwrites the -1 with 0 on failure.
                                        int.TryParse(xmlSecondNodeAdd.InnerText != null ? xmlSecondNodeAdd.InnerText : "-1", out good.BuildingIndex);
                                    }
                                    else if (xmlSecondNodeAdd.Name.Equals("Type"))
                                    {
                                        // Unrecognised Type text maps to Arms through the fallback
                                        // in GetEquipItemPartTypes.
                                        good.Type = GetEquipItemPartTypes(xmlSecondNodeAdd.InnerText);
                                    }
                                }

                                Addvars.ForgeInfos.Add(good);
                            }
                        }
                        vars.ForgeInfos = Addvars;
                    }
                    else if (xmlNode.Name.Equals("HolyTowerActions"))
                    {
                        Consts.sHolyTowerActions Addvars = new Consts.sHolyTowerActions();
                        foreach (XmlNode xmlNodeAdd in xmlNode.ChildNodes)
                        {
                            if (xmlNodeAdd.Name.Equals("Action"))
                            {
                                // Action also reads child elements. A missing Count child keeps
                                // -1, and a missing Prop child keeps 0.
                                Consts.sHolyTowerActions.sAction good = new Consts.sHolyTowerActions.sAction();
                                foreach (XmlNode xmlSecondNodeAdd in xmlNodeAdd.ChildNodes)
                                {
                                    if (xmlSecondNodeAdd.Name.Equals("Count"))
                                    {
                                        good.Count = -1;
                                        int.TryParse(xmlSecondNodeAdd.InnerText != null ? xmlSecondNodeAdd.InnerText : "-1", out good.Count);
                                    }
                                    else if (xmlSecondNodeAdd.Name.Equals("Prop"))
                                    {
                                        good.Prop = 0;
                                        // Prop parses with the invariant culture, so a decimal
                                        // point reads the same under every device culture; a
                                        // failure leaves 0.
                                        float.TryParse(xmlSecondNodeAdd.InnerText != null ? xmlSecondNodeAdd.InnerText : "0", NumberStyles.Float, CultureInfo.InvariantCulture, out good.Prop);
                                    }
                                    else if (xmlSecondNodeAdd.Name.Equals("Type"))
                                    {
                                        // Unrecognised Type text maps to ADDGOLD through the
                                        // fallback in GetHolyTowerBuffs.
                                        good.Type = GetHolyTowerBuffs(xmlSecondNodeAdd.InnerText);
                                    }
                                }

                                Addvars.Actions.Add(good);
                            }
                        }
                        vars.HolyTowerActions = Addvars;
                    }
                    else if (xmlNode.Name.Equals("HolyTowerIndex"))
                    {
                        // The scalar indices come from the element's text. Non-numeric or empty
                        // text leaves 0, not -1, because of how TryParse reports failure.
                        vars.HolyTowerIndex = -1;
                        int.TryParse(xmlNode.InnerText != null ? xmlNode.InnerText : "-1", out vars.HolyTowerIndex);
                    }
                    else if (xmlNode.Name.Equals("ImmCompleteMin"))
                    {
                        vars.ImmCompleteMin = -1;
                        int.TryParse(xmlNode.InnerText != null ? xmlNode.InnerText : "-1", out vars.ImmCompleteMin);
                    }
                    else if (xmlNode.Name.Equals("Reinforce"))
                    {
                        // Exp, NeedMaterial and Time children go into three independent lists in
                        // document order. Their lengths differ whenever the element counts differ,
                        // and nothing pairs an Exp with a Time.
                        Consts.sReinforce Addvars = new Consts.sReinforce();
                        foreach (XmlNode xmlNodeAdd in xmlNode.ChildNodes)
                        {
                            if (xmlNodeAdd.Name.Equals("Exp"))
                            {
                                // Empty Exp text becomes -1, so the element still takes a slot in
                                // the list. Unlike the TryParse reads, int.Parse throws
                                // FormatException on non-numeric text, which aborts the rest of
                                // this asset.
                                Addvars.Exps.Add(xmlNodeAdd.InnerText == null || xmlNodeAdd.InnerText.Equals(string.Empty) ? -1 : int.Parse(xmlNodeAdd.InnerText));
                            }
                            else if (xmlNodeAdd.Name.Equals("NeedMaterial"))
                            {
                                Consts.sReinforce.sNeedMaterial good = new Consts.sReinforce.sNeedMaterial();
                                // Each material attribute follows the same rule: absent keeps -1,
                                // present but unparsable gives 0.
                                if (xmlNodeAdd.Attributes["Material1"] != null)
                                {
                                    good.Material1 = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["Material1"].Value != null ? xmlNodeAdd.Attributes["Material1"].Value : "-1", out good.Material1);
                                }
                                if (xmlNodeAdd.Attributes["Material1Count"] != null)
                                {
                                    good.Material1Count = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["Material1Count"].Value != null ? xmlNodeAdd.Attributes["Material1Count"].Value : "-1", out good.Material1Count);
                                }
                                if (xmlNodeAdd.Attributes["Material2"] != null)
                                {
                                    good.Material2 = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["Material2"].Value != null ? xmlNodeAdd.Attributes["Material2"].Value : "-1", out good.Material2);
                                }
                                if (xmlNodeAdd.Attributes["Material2Count"] != null)
                                {
                                    good.Material2Count = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["Material2Count"].Value != null ? xmlNodeAdd.Attributes["Material2Count"].Value : "-1", out good.Material2Count);
                                }
                                if (xmlNodeAdd.Attributes["Rarity"] != null)
                                {
                                    good.Rarity = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["Rarity"].Value != null ? xmlNodeAdd.Attributes["Rarity"].Value : "-1", out good.Rarity);
                                }

                                foreach (XmlNode xmlSecondNodeAdd in xmlNodeAdd.ChildNodes)
                                { }
                                Addvars.NeedMaterials.Add(good);
                            }
                            else if (xmlNodeAdd.Name.Equals("Time"))
                            {
                                // Time uses the same rule as Exp: empty text becomes -1 and
                                // non-numeric text throws.
                                Addvars.Times.Add(xmlNodeAdd.InnerText == null || xmlNodeAdd.InnerText.Equals(string.Empty) ? -1 : int.Parse(xmlNodeAdd.InnerText));
                            }
                        }
                        vars.Reinforce = Addvars;
                    }
                    else if (xmlNode.Name.Equals("TownHallIndex"))
                    {
                        vars.TownHallIndex = -1;
                        int.TryParse(xmlNode.InnerText != null ? xmlNode.InnerText : "-1", out vars.TownHallIndex);
                    }
                    else if (xmlNode.Name.Equals("Training"))
                    {
                        // Training is parsed exactly like Reinforce but into its own nested types.
                        // A change to one branch does not carry over to the other.
                        Consts.sTraining Addvars = new Consts.sTraining();
                        foreach (XmlNode xmlNodeAdd in xmlNode.ChildNodes)
                        {
                            if (xmlNodeAdd.Name.Equals("Exp"))
                            {
                                // Empty text gives -1 so the slot is kept, and non-numeric text
                                // throws FormatException.
                                Addvars.Exps.Add(xmlNodeAdd.InnerText == null || xmlNodeAdd.InnerText.Equals(string.Empty) ? -1 : int.Parse(xmlNodeAdd.InnerText));
                            }
                            else if (xmlNodeAdd.Name.Equals("NeedMaterial"))
                            {
                                Consts.sTraining.sNeedMaterial good = new Consts.sTraining.sNeedMaterial();
                                if (xmlNodeAdd.Attributes["Material1"] != null)
                                {
                                    good.Material1 = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["Material1"].Value != null ? xmlNodeAdd.Attributes["Material1"].Value : "-1", out good.Material1);
                                }
                                if (xmlNodeAdd.Attributes["Material1Count"] != null)
                                {
                                    good.Material1Count = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["Material1Count"].Value != null ? xmlNodeAdd.Attributes["Material1Count"].Value : "-1", out good.Material1Count);
                                }
                                if (xmlNodeAdd.Attributes["Material2"] != null)
                                {
                                    good.Material2 = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["Material2"].Value != null ? xmlNodeAdd.Attributes["Material2"].Value : "-1", out good.Material2);
                                }
                                if (xmlNodeAdd.Attributes["Material2Count"] != null)
                                {
                                    good.Material2Count = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["Material2Count"].Value != null ? xmlNodeAdd.Attributes["Material2Count"].Value : "-1", out good.Material2Count);
                                }
                                if (xmlNodeAdd.Attributes["Rarity"] != null)
                                {
                                    good.Rarity = -1;
                                    int.TryParse(xmlNodeAdd.Attributes["Rarity"].Value != null ? xmlNodeAdd.Attributes["Rarity"].Value : "-1", out good.Rarity);
                                }

                                foreach (XmlNode xmlSecondNodeAdd in xmlNodeAdd.ChildNodes)
                                { }
                                Addvars.NeedMaterials.Add(good);
                            }
                            else if (xmlNodeAdd.Name.Equals("Time"))
                            {
                                // Empty text gives -1, and non-numeric text throws.
                                Addvars.Times.Add(xmlNodeAdd.InnerText == null || xmlNodeAdd.InnerText.Equals(string.Empty) ? -1 : int.Parse(xmlNodeAdd.InnerText));
                            }
                        }
                        vars.Training = Addvars;
                    }
                    else if (xmlNode.Name.Equals("UltiLabIndex"))
                    {
                        vars.UltiLabIndex = -1;
                        int.TryParse(xmlNode.InnerText != null ? xmlNode.InnerText : "-1", out vars.UltiLabIndex);
                    }
                }
                // This replaces any Consts read earlier, from this asset or a previous one.
                MainConsts = vars;
            }
        }
    }

    /// <summary>
    /// Splits on commas and parses the first item, which must be numeric. A missing or empty second
    /// item becomes 1: "2,5" gives (2,5), "2" gives (2,1), and "2," gives (2,1). Items after the
    /// second are ignored, and an empty input throws because its only item is "".
    /// </summary>
    private Vector2 GetVector2(string data)
    {
        string[] items_values = data.Split(',');
        Vector2 tagetVector = new Vector2(float.Parse(items_values[0]),
                                        items_values.Length > 1 && !string.IsNullOrEmpty(items_values[1]) ? float.Parse(items_values[1]) : 1);
        return tagetVector;
    }

    /// <summary>
    /// Fills three components the same way, with missing or empty items after the first becoming 1:
    /// "1,2" gives (1,2,1).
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
    /// Fills four components the same way: "1,,3" gives (1,1,3,1), since the empty second item and
    /// the missing fourth both become 1.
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

    /// <summary>
    /// Every field has a default, so a Consts built from a sparse element still has non-null
    /// section objects and lists, and -1 scalars.
    /// </summary>
    [Serializable]
    public class Consts
    {
        public sAddGoods AddGoods = new sAddGoods();
        public sAreaInfos AreaInfos = new sAreaInfos();
        public sForgeInfos ForgeInfos = new sForgeInfos();
        public sHolyTowerActions HolyTowerActions = new sHolyTowerActions();
        public int HolyTowerIndex = -1;
        public int ImmCompleteMin = -1;
        public sReinforce Reinforce = new sReinforce();
        public int TownHallIndex = -1;
        public sTraining Training = new sTraining();
        public int UltiLabIndex = -1;

        [Serializable]
        public class sAddGoods
        {
            public List<sAddGood> AddGoods = new List<sAddGood>();

            [Serializable]
            public class sAddGood
            {
                public int Count = -1;
                public int LvMax = -1;
                public int LvMin = -1;

            }
  
        }

        [Serializable]
        public class sAreaInfos
        {
            public List<sAreaInfo> AreaInfos = new List<sAreaInfo>();

            [Serializable]
            public class sAreaInfo
            {
                public int Level = -1;
                /// <summary>
                /// Both vectors default to (0,0) when the attribute is absent, unlike the 1 that
                /// GetVector2 fills in for a missing second item.
                /// </summary>
                public Vector2 Size = new Vector2(0, 0);
                public Vector2 StartPoint = new Vector2(0, 0);

            }
  
        }

        [Serializable]
        public class sForgeInfos
        {
            public List<sForgeInfo> ForgeInfos = new List<sForgeInfo>();

            [Serializable]
            public class sForgeInfo
            {
                public int BuildingIndex = -1;
                /// <summary>
                /// Holds the enum's zero value unless a Type child was read.
                /// </summary>
                public TGEnums.EquipItemPartTypes Type;

            }
  
        }

        [Serializable]
        public class sHolyTowerActions
        {
            public List<sAction> Actions = new List<sAction>();

            [Serializable]
            public class sAction
            {
                public int Count = -1;
                public float Prop = 0;
                public TGEnums.HolyTowerBuffs Type;

            }
  
        }

        /// <summary>
        /// sReinforce and sTraining share the same shape but have distinct nested types, so their
        /// NeedMaterial lists cannot be assigned to each other.
        /// </summary>
        [Serializable]
        public class sReinforce
        {
            public List<int> Exps = new List<int>();
            public List<sNeedMaterial> NeedMaterials = new List<sNeedMaterial>();
            public List<int> Times = new List<int>();

            [Serializable]
            public class sNeedMaterial
            {
                public int Material1 = -1;
                public int Material1Count = -1;
                public int Material2 = -1;
                public int Material2Count = -1;
                public int Rarity = -1;

            }
  
        }

        [Serializable]
        public class sTraining
        {
            public List<int> Exps = new List<int>();
            public List<sNeedMaterial> NeedMaterials = new List<sNeedMaterial>();
            public List<int> Times = new List<int>();

            [Serializable]
            public class sNeedMaterial
            {
                public int Material1 = -1;
                public int Material1Count = -1;
                public int Material2 = -1;
                public int Material2Count = -1;
                public int Rarity = -1;

            }
  
        }
    }
}
