/*
 * Loads item definitions from one or more XML text assets into Item records, indexes them by
 * Index, and builds a reverse map from each resource index to the items that list it.
 * PopulateDataTable fetches "Table/items" and then numbered follow-up files, and hands each one to
 * LoadAsset, which turns every Item element and its nested sections into a new Item appended to
 * m_Items. The dictionary behind GetItem and Items is filled only by ResetDictionary, and
 * SetCompositionInfo reads that dictionary. The calls must therefore run in the order
 * PopulateDataTable, ResetDictionary, SetCompositionInfo. The constructor publishes the newest
 * table through the static Instance, and private helpers turn element text into TGEnums values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;


/// <summary>
/// Holds both the raw parsed list and the lookup structures built from it. Callers reach the table
/// through Instance rather than a reference they keep themselves.
/// </summary>
public class TGItemsTable : TGTableBase
{
    /// <summary>
    /// Set by the constructor, so it points at the most recently constructed table. It stays null
    /// until one is built.
    /// </summary>
    private static TGItemsTable _instance;

    /// <summary>
    /// One parsed item row. Integer fields start at -1 and strings start empty, so a value that is
    /// still -1 after loading means its element was absent from the XML.
    /// </summary>
    [Serializable]
    public class Item
    {
        /// <summary>
        /// The enum fields have no initializer, so an item without the matching element keeps the
        /// enum's zero value. This is not the parser's fallback value for unknown text.
        /// </summary>
        public TGEnums.EquipItemCategory EquipCategory;
        public TGEnums.EquipItemPartTypes EquipPart;
        public TGEnums.ItemTypes Type;
        public bool Usable;
        public TGEnums.ItemUseTypes UseType;
        public float UseValue;
        /// <summary>
        /// These flags stay false unless the XML element's text equals "TRUE" in any letter case.
        /// </summary>
        public bool isDisposable;
        public bool isSellable;
        public bool isStackable;
        public int Decompose = -1;
        public string Desc = string.Empty;
        public int Dropped = -1;
        public int EarningRatio = -1;
        public string EffectDesc = string.Empty;
        /// <summary>
        /// Nested sections are pre-created, so an item that lacks the section still exposes an
        /// empty object rather than null. A section present in the XML replaces this instance
        /// entirely.
        /// </summary>
        public sEffects Effects = new sEffects();
        public sGettingDungeon GettingDungeon = new sGettingDungeon();
        public string Icon = string.Empty;
        public int Index = -1;
        public int LinkedSkill = -1;
        public int MaxLv = -1;
        public string Name = string.Empty;
        public string NameSID = string.Empty;
        public int OptionOverlabMax = -1;
        public sProperties Properties = new sProperties();
        public int Quality = -1;
        public int Rarity = -1;
        public sResources Resources = new sResources();
        public sSounds Sounds = new sSounds();
        public string TypeText = string.Empty;
        public string TypeTextAbst = string.Empty;
        public sUpgrade Upgrade = new sUpgrade();
        public int priceComposition = -1;
        public int priceSell = -1;

        /// <summary>
        /// Groups the option ranges and stat entries of an item. Both lists keep the document order
        /// of their Option and Stats elements.
        /// </summary>
        [Serializable]
        public class sEffects
        {
            public List<sOption> Options = new List<sOption>();
            public List<sStats> Statss = new List<sStats>();
            /// <summary>
            /// One Option element. Its sub-elements are optional and keep -1 when absent.
            /// </summary>
            [Serializable]
            public class sOption
            {
                public int Idx = -1;
                public int OptionMax = -1;
                public int OptionMin = -1;
            }
            /// <summary>
            /// One Stats element. The IDX field is filled from a sub-element named exactly "IDX",
            /// uppercase, unlike the option's "Idx".
            /// </summary>
            [Serializable]
            public class sStats
            {
                public int Base = -1;
                public int IDX = -1;
                public int RankUpMax = -1;
                public int RankUpMin = -1;
            }
        }
        /// <summary>
        /// Lists the dungeon and stage pairs read from the Dungeon elements' attributes, not from
        /// child elements.
        /// </summary>
        [Serializable]
        public class sGettingDungeon
        {
            public List<sDungeon> Dungeons = new List<sDungeon>();

            [Serializable]
            public class sDungeon
            {
                public int Dindex = -1;
                public int Stage = -1;
            }
        }
        /// <summary>
        /// Only the last JobMatterial and the last Spirit element inside Properties survive,
        /// because each one assigns its field instead of appending.
        /// </summary>
        [Serializable]
        public class sProperties
        {
            public sJobMatterial JobMatterial = new sJobMatterial();
            public sSpirit Spirit = new sSpirit();

            [Serializable]
            public class sJobMatterial
            {
                public TGEnums.AttrTypes Attr;
            }

            [Serializable]
            public class sSpirit
            {
                public sExp Exp = new sExp();

                [Serializable]
                public class sExp
                {
                    public TGEnums.AttrTypes Bonus;
                    public int Crone = -1;
                    public int Tier = -1;
                    public int Value = -1;
                }
            }
        }
        /// <summary>
        /// Resource indices that SetCompositionInfo inverts into ItemCompoInfo. An empty Resource
        /// element is stored as -1.
        /// </summary>
        [Serializable]
        public class sResources
        {
            public List<int> Resources = new List<int>();
        }
        [Serializable]
        public class sSounds
        {
            public int Dropping = -1;
            public int Flying = -1;
            public int Placing = -1;
        }
        /// <summary>
        /// Holds one required-items pair. If Upgrade contains several ReqItems elements, only the
        /// last one is kept.
        /// </summary>
        [Serializable]
        public class sUpgrade
        {
            public sReqItems ReqItems = new sReqItems();

            [Serializable]
            public class sReqItems
            {
                public int Count = -1;
                public int Value = -1;
            }
        }
    }
    /// <summary>
    /// Returns whatever the last constructor call stored. It has no lazy creation.
    /// </summary>
    public static TGItemsTable Instance { get { return _instance; } }

    /// <summary>
    /// Every parsed row in load order, including rows whose Index repeats. The dictionary keeps
    /// only the first of those.
    /// </summary>
    public List<TGItemsTable.Item> m_Items;
    
    /// <summary>
    /// Keyed by Item.Index. It is empty until ResetDictionary runs, so GetItem returns null before
    /// that call.
    /// </summary>
    private Dictionary<int, TGItemsTable.Item> m_ItemsDict;

    /// <summary>
    /// Maps a resource item index to the indices of items whose Resources list contains it.
    /// SetCompositionInfo fills it.
    /// </summary>
    [HideInInspector]
    public Dictionary<int, List<int>> ItemCompoInfo;

    /// <summary>
    /// Creates empty containers and makes this object the static Instance. It loads no data itself.
    /// </summary>
    public TGItemsTable()
    {
        ItemCompoInfo = new Dictionary<int, List<int>>();
        m_Items = new List<Item>();
        m_ItemsDict = new Dictionary<int, Item>();
        _instance = this;
    }


    /// <summary>
    /// Matches the element text exactly and case-sensitively. Any other text, such as
    /// "onehandsword" or "", falls through to OneHandSword, so an unknown value cannot be told
    /// apart from a real one-hand sword.
    /// </summary>
    private TGEnums.EquipItemCategory GetEquipItemCategory(string typeString)
    {
        if (typeString.Equals("OneHandSword"))
        {
            return TGEnums.EquipItemCategory.OneHandSword;
        }
        else if (typeString.Equals("TwoHandSword"))
        {
            return TGEnums.EquipItemCategory.TwoHandSword;
        }
        else if (typeString.Equals("Knuckle"))
        {
            return TGEnums.EquipItemCategory.Knuckle;
        }
        else if (typeString.Equals("Dagger"))
        {
            return TGEnums.EquipItemCategory.Dagger;
        }
        else if (typeString.Equals("Bow"))
        {
            return TGEnums.EquipItemCategory.Bow;
        }
        else if (typeString.Equals("Gun"))
        {
            return TGEnums.EquipItemCategory.Gun;
        }
        else if (typeString.Equals("Mace"))
        {
            return TGEnums.EquipItemCategory.Mace;
        }
        else if (typeString.Equals("Wand"))
        {
            return TGEnums.EquipItemCategory.Wand;
        }
        else if (typeString.Equals("LightArmor"))
        {
            return TGEnums.EquipItemCategory.LightArmor;
        }
        else if (typeString.Equals("HeavyArmor"))
        {
            return TGEnums.EquipItemCategory.HeavyArmor;
        }
        else if (typeString.Equals("Bracelet"))
        {
            return TGEnums.EquipItemCategory.Bracelet;
        }
        else if (typeString.Equals("Ring"))
        {
            return TGEnums.EquipItemCategory.Ring;
        }
        else if (typeString.Equals("Amulet"))
        {
            return TGEnums.EquipItemCategory.Amulet;
        }
        else if (typeString.Equals("NA"))
        {
            return TGEnums.EquipItemCategory.NA;
        }

        // Fallback for any text that matched none of the names above.
        return TGEnums.EquipItemCategory.OneHandSword;
    }

    /// <summary>
    /// Exact, case-sensitive match. Unknown text, including an empty string, yields Arms.
    /// </summary>
    private TGEnums.EquipItemPartTypes GetEquipItemPartTypes(string typeString)
    {
        if (typeString.Equals("Arms"))
        {
            return TGEnums.EquipItemPartTypes.Arms;
        }
        else if (typeString.Equals("Armor"))
        {
            return TGEnums.EquipItemPartTypes.Armor;
        }
        else if (typeString.Equals("Pendant"))
        {
            return TGEnums.EquipItemPartTypes.Pendant;
        }
        else if (typeString.Equals("Ring"))
        {
            return TGEnums.EquipItemPartTypes.Ring;
        }
        else if (typeString.Equals("NA"))
        {
            return TGEnums.EquipItemPartTypes.NA;
        }
        else if (typeString.Equals("All"))
        {
            return TGEnums.EquipItemPartTypes.All;
        }

        return TGEnums.EquipItemPartTypes.Arms;
    }

    /// <summary>
    /// Used for both JobMatterial.Attr and Spirit.Exp.Bonus. Unknown text yields Fire, so a typo
    /// reads as a Fire attribute.
    /// </summary>
    private TGEnums.AttrTypes GetAttrTypes(string typeString)
    {
        if (typeString.Equals("Fire"))
        {
            return TGEnums.AttrTypes.Fire;
        }
        else if (typeString.Equals("Aqua"))
        {
            return TGEnums.AttrTypes.Aqua;
        }
        else if (typeString.Equals("Earth"))
        {
            return TGEnums.AttrTypes.Earth;
        }
        else if (typeString.Equals("Dark"))
        {
            return TGEnums.AttrTypes.Dark;
        }
        else if (typeString.Equals("Light"))
        {
            return TGEnums.AttrTypes.Light;
        }
        else if (typeString.Equals("Default"))
        {
            return TGEnums.AttrTypes.Default;
        }
        else if (typeString.Equals("Neutral"))
        {
            return TGEnums.AttrTypes.Neutral;
        }

        return TGEnums.AttrTypes.Fire;
    }

    /// <summary>
    /// Exact-name lookup of the Type element. Any unmatched text becomes Spirit.
    /// </summary>
    private TGEnums.ItemTypes GetItemTypes(string typeString)
    {
        if (typeString.Equals("Spirit"))
        {
            return TGEnums.ItemTypes.Spirit;
        }
        else if (typeString.Equals("JobMatterial"))
        {
            return TGEnums.ItemTypes.JobMatterial;
        }
        else if (typeString.Equals("Crone"))
        {
            return TGEnums.ItemTypes.Crone;
        }
        else if (typeString.Equals("Token"))
        {
            return TGEnums.ItemTypes.Token;
        }
        else if (typeString.Equals("Using"))
        {
            return TGEnums.ItemTypes.Using;
        }
        else if (typeString.Equals("BattleUsing"))
        {
            return TGEnums.ItemTypes.BattleUsing;
        }
        else if (typeString.Equals("Currency"))
        {
            return TGEnums.ItemTypes.Currency;
        }
        else if (typeString.Equals("Equipment"))
        {
            return TGEnums.ItemTypes.Equipment;
        }
        else if (typeString.Equals("Quest"))
        {
            return TGEnums.ItemTypes.Quest;
        }
        else if (typeString.Equals("Goods"))
        {
            return TGEnums.ItemTypes.Goods;
        }
        else if (typeString.Equals("GetOver"))
        {
            return TGEnums.ItemTypes.GetOver;
        }
        else if (typeString.Equals("Jewel"))
        {
            return TGEnums.ItemTypes.Jewel;
        }
        else if (typeString.Equals("Ticket"))
        {
            return TGEnums.ItemTypes.Ticket;
        }
        else if (typeString.Equals("All"))
        {
            return TGEnums.ItemTypes.All;
        }

        return TGEnums.ItemTypes.Spirit;
    }

    /// <summary>
    /// Exact-name lookup of the UseType element. Any unmatched text becomes BoostItem. The names
    /// must match the spellings shown, for example "APpointPercent".
    /// </summary>
    private TGEnums.ItemUseTypes GetItemUseTypes(string typeString)
    {
        if (typeString.Equals("BoostItem"))
        {
            return TGEnums.ItemUseTypes.BoostItem;
        }
        else if (typeString.Equals("Scout"))
        {
            return TGEnums.ItemUseTypes.Scout;
        }
        else if (typeString.Equals("ItemGacha"))
        {
            return TGEnums.ItemUseTypes.ItemGacha;
        }
        else if (typeString.Equals("APoint"))
        {
            return TGEnums.ItemUseTypes.APoint;
        }
        else if (typeString.Equals("BPoint"))
        {
            return TGEnums.ItemUseTypes.BPoint;
        }
        else if (typeString.Equals("EPoint"))
        {
            return TGEnums.ItemUseTypes.EPoint;
        }
        else if (typeString.Equals("APpointPercent"))
        {
            return TGEnums.ItemUseTypes.APpointPercent;
        }
        else if (typeString.Equals("BPpointPercent"))
        {
            return TGEnums.ItemUseTypes.BPpointPercent;
        }
        else if (typeString.Equals("APpointADD"))
        {
            return TGEnums.ItemUseTypes.APpointADD;
        }
        else if (typeString.Equals("BPpointADD"))
        {
            return TGEnums.ItemUseTypes.BPpointADD;
        }
        else if (typeString.Equals("RandomBox"))
        {
            return TGEnums.ItemUseTypes.RandomBox;
        }
        else if (typeString.Equals("IPInfinite"))
        {
            return TGEnums.ItemUseTypes.IPInfinite;
        }
        else if (typeString.Equals("NA"))
        {
            return TGEnums.ItemUseTypes.NA;
        }

        return TGEnums.ItemUseTypes.BoostItem;
    }

    /// <summary>
    /// Exposes the live dictionary itself, so a caller that changes it changes the table's lookups.
    /// </summary>
    public Dictionary<int, Item> Items { get { return m_ItemsDict; } }

    /// <summary>
    /// Returns null both for an unknown index and when ResetDictionary has not yet filled the
    /// dictionary.
    /// </summary>
    public TGItemsTable.Item GetItem(int Index)
    {
        TGItemsTable.Item item = null;
        if (!m_ItemsDict.TryGetValue(Index, out item))
        {
            return null;
        }

        return item;
    }

    /// <summary>
    /// Rebuilds the lookup from m_Items. It must run after PopulateDataTable, which refills only
    /// the list.
    /// </summary>
    public override void ResetDictionary()
    {
        m_ItemsDict.Clear();
        foreach (TGItemsTable.Item Item in m_Items)
        {
            // When indices repeat, the first row in load order wins. Rows from "Table/items"
            // therefore shadow later numbered files, and every row without an Index attribute
            // shares key -1.
            if (m_ItemsDict.ContainsKey(Item.Index))
            {
                continue;
            }
           
            m_ItemsDict.Add(Item.Index, Item);
        }
    }

    /// <summary>
    /// Clearing first keeps a repeated call from appending a second copy of every row. The
    /// dictionary keeps its old entries until ResetDictionary runs again.
    /// </summary>
    public override void PopulateDataTable()
    {
        m_Items.Clear();
       
        // The base file is optional. If it is missing, the numbered files still load.
        UnityEngine.Object xmlTextAsset = TGLoader.Load("Table/items", "txt");
        if (xmlTextAsset)
        {
            LoadAsset((System.Object)xmlTextAsset as TextAsset);
        }

        // Numbered files are read as items_1, items_2 and so on. Loading stops at the first
        // missing number, so if items_1 and items_3 exist but items_2 does not, items_3 is never
        // read.
        int count = 1;
        while (true)
        {
            xmlTextAsset = TGLoader.Load("Table/items_" + count.ToString(), "txt");

            // The comparison with null uses Unity's object equality, so a destroyed or missing
            // asset ends the loop.
            if (xmlTextAsset == null)
            {
                break;
            }
            LoadAsset((System.Object)xmlTextAsset as TextAsset);
            count++;
        }
    }

    /// <summary>
    /// Parses one XML asset and appends its items to m_Items. It does not touch the dictionary or
    /// ItemCompoInfo.
    /// </summary>
    private void LoadAsset(TextAsset xmlTextAsset)
    {
        XmlDocument xmlDoc = TGXmlReader.loadXml(xmlTextAsset);

        // Only direct children named "Item" become rows. Any other child of the root element is
        // skipped.
        foreach (XmlNode rootNode in xmlDoc.DocumentElement.ChildNodes)
        {
            if (rootNode.Name.Equals("Item"))
            {
                // Each element gets a fresh Item, so values from one row never leak into the next.
                TGItemsTable.Item Info = new TGItemsTable.Item();
                // The -1 survives only when the attribute is absent. int.TryParse writes 0 on
                // failure, so Index="abc" or Index="" gives an item whose index is 0.
                if (rootNode.Attributes["Index"] != null) { Info.Index = -1; int.TryParse(rootNode.Attributes["Index"].Value != null ? rootNode.Attributes["Index"].Value : "-1", out Info.Index); }
                if (rootNode.Attributes["Name"] != null) { Info.Name = rootNode.Attributes["Name"].Value; }
                if (rootNode.Attributes["NameSID"] != null) { Info.NameSID = rootNode.Attributes["NameSID"].Value; }

                // Child elements are matched by exact name. Unknown names are ignored, and a
                // repeated element overwrites the earlier value.
                foreach (XmlNode childNode in rootNode.ChildNodes)
                {
                    // The same TryParse pattern holds for every integer element. A missing element
                    // keeps -1, while empty or non-numeric text gives 0. Text such as "12" gives
                    // 12.
                    if (childNode.Name.Equals("Decompose")) { Info.Decompose = -1; int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out Info.Decompose); }
                    else if (childNode.Name.Equals("Desc")) { Info.Desc = childNode.InnerText; }
                    else if (childNode.Name.Equals("Dropped")) { Info.Dropped = -1; int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out Info.Dropped); }
                    else if (childNode.Name.Equals("EarningRatio")) { Info.EarningRatio = -1; int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out Info.EarningRatio); }
                    else if (childNode.Name.Equals("EffectDesc")) { Info.EffectDesc = childNode.InnerText; }
                    else if (childNode.Name.Equals("Effects"))
                    {
                        // A new container is built and assigned at the end, so a second Effects
                        // element replaces the first one's options and stats instead of adding to
                        // them.
                        Item.sEffects iEffects = new Item.sEffects();

                        foreach (XmlNode secondChildNode in childNode.ChildNodes)
                        {
                            if (secondChildNode.Name.Equals("Option"))
                            {
                                Item.sEffects.sOption iOption = new Item.sEffects.sOption();

                                foreach (XmlNode thirdChildNode in secondChildNode.ChildNodes)
                                {
                                    if (thirdChildNode.Name.Equals("Idx")) { iOption.Idx = -1; int.TryParse(thirdChildNode.InnerText != null ? thirdChildNode.InnerText : "-1", out iOption.Idx); }
                                    else if (thirdChildNode.Name.Equals("OptionMax")) { iOption.OptionMax = -1; int.TryParse(thirdChildNode.InnerText != null ? thirdChildNode.InnerText : "-1", out iOption.OptionMax); }
                                    else if (thirdChildNode.Name.Equals("OptionMin")) { iOption.OptionMin = -1; int.TryParse(thirdChildNode.InnerText != null ? thirdChildNode.InnerText : "-1", out iOption.OptionMin); }
                                }

                                // The option is added even if none of its sub-elements were
                                // present, leaving all three values at -1.
                                iEffects.Options.Add(iOption);
                            }
                            else if (secondChildNode.Name.Equals("Stats"))
                            {
                                Item.sEffects.sStats iStats = new Item.sEffects.sStats();

                                foreach (XmlNode thirdChildNode in secondChildNode.ChildNodes)
                                {
                                    if (thirdChildNode.Name.Equals("Base")) { iStats.Base = -1; int.TryParse(thirdChildNode.InnerText != null ? thirdChildNode.InnerText : "-1", out iStats.Base); }
                                    else if (thirdChildNode.Name.Equals("IDX")) { iStats.IDX = -1; int.TryParse(thirdChildNode.InnerText != null ? thirdChildNode.InnerText : "-1", out iStats.IDX); }
                                    else if (thirdChildNode.Name.Equals("RankUpMax")) { iStats.RankUpMax = -1; int.TryParse(thirdChildNode.InnerText != null ? thirdChildNode.InnerText : "-1", out iStats.RankUpMax); }
                                    else if (thirdChildNode.Name.Equals("RankUpMin")) { iStats.RankUpMin = -1; int.TryParse(thirdChildNode.InnerText != null ? thirdChildNode.InnerText : "-1", out iStats.RankUpMin); }
                                }

                                iEffects.Statss.Add(iStats);
                            }
                        }

                        Info.Effects = iEffects;
                    }
                    else if (childNode.Name.Equals("EquipCategory")) { Info.EquipCategory = GetEquipItemCategory(childNode.InnerText); }
                    else if (childNode.Name.Equals("EquipPart")) { Info.EquipPart = GetEquipItemPartTypes(childNode.InnerText); }
                    else if (childNode.Name.Equals("GettingDungeon"))
                    {
                        Item.sGettingDungeon iGettingDungeon = new Item.sGettingDungeon();
                        foreach (XmlNode secondChildNode in childNode.ChildNodes)
                        {
                            if (secondChildNode.Name.Equals("Dungeon"))
                            {
                                Item.sGettingDungeon.sDungeon iDungeon = new Item.sGettingDungeon.sDungeon();
                                // The dungeon values come from attributes. A missing attribute
                                // keeps -1, and an attribute whose text is not a number gives 0.
                                if (secondChildNode.Attributes["Dindex"] != null) { iDungeon.Dindex = -1; int.TryParse(secondChildNode.Attributes["Dindex"].Value != null ? secondChildNode.Attributes["Dindex"].Value : "-1", out iDungeon.Dindex); }
                                if (secondChildNode.Attributes["Stage"] != null) { iDungeon.Stage = -1; int.TryParse(secondChildNode.Attributes["Stage"].Value != null ? secondChildNode.Attributes["Stage"].Value : "-1", out iDungeon.Stage); }

                                // Each Dungeon element adds one entry, so the list keeps document
                                // order and can hold duplicates.
                                iGettingDungeon.Dungeons.Add(iDungeon);
                            }
                        }
                        Info.GettingDungeon = iGettingDungeon;
                    }
                    else if (childNode.Name.Equals("Icon")) { Info.Icon = childNode.InnerText; }
                    else if (childNode.Name.Equals("LinkedSkill")) { Info.LinkedSkill = -1; int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out Info.LinkedSkill); }
                    else if (childNode.Name.Equals("MaxLv")) { Info.MaxLv = -1; int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out Info.MaxLv); }
                    else if (childNode.Name.Equals("OptionOverlabMax")) { Info.OptionOverlabMax = -1; int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out Info.OptionOverlabMax); }
                    else if (childNode.Name.Equals("Properties"))
                    {
                        // Properties replaces the default object wholesale, so a sub-section not
                        // given here reverts to a fresh default.
                        Item.sProperties iProperties = new Item.sProperties();
                        foreach (XmlNode secondChildNode in childNode.ChildNodes)
                        {
                            if (secondChildNode.Name.Equals("JobMatterial"))
                            {
                                Item.sProperties.sJobMatterial iJobMatterial = new Item.sProperties.sJobMatterial();
                                foreach (XmlNode thirdChildNode in secondChildNode.ChildNodes)
                                {
                                    if (thirdChildNode.Name.Equals("Attr")) { iJobMatterial.Attr = GetAttrTypes(thirdChildNode.InnerText); }
                                }

                                iProperties.JobMatterial = iJobMatterial;
                            }
                            else if (secondChildNode.Name.Equals("Spirit"))
                            {
                                Item.sProperties.sSpirit iSpirit = new Item.sProperties.sSpirit();
                                foreach (XmlNode thirdChildNode in secondChildNode.ChildNodes)
                                {
                                    // Only the Exp child of Spirit is read. A later Exp element
                                    // replaces an earlier one.
                                    if (thirdChildNode.Name.Equals("Exp"))
                                    {
                                        Item.sProperties.sSpirit.sExp iExp = new Item.sProperties.sSpirit.sExp();
                                        foreach (XmlNode fourthChildNode in thirdChildNode.ChildNodes)
                                        {
                                            if (fourthChildNode.Name.Equals("Bonus")) { iExp.Bonus = GetAttrTypes(fourthChildNode.InnerText); }
                                            else if (fourthChildNode.Name.Equals("Crone")) { iExp.Crone = -1; int.TryParse(fourthChildNode.InnerText != null ? fourthChildNode.InnerText : "-1", out iExp.Crone); }
                                            else if (fourthChildNode.Name.Equals("Tier")) { iExp.Tier = -1; int.TryParse(fourthChildNode.InnerText != null ? fourthChildNode.InnerText : "-1", out iExp.Tier); }
                                            else if (fourthChildNode.Name.Equals("Value")) { iExp.Value = -1; int.TryParse(fourthChildNode.InnerText != null ? fourthChildNode.InnerText : "-1", out iExp.Value); }
                                        }

                                        iSpirit.Exp = iExp;
                                    }
                                }

                                iProperties.Spirit = iSpirit;
                            }
                        }

                        Info.Properties = iProperties;
                    }
                    else if (childNode.Name.Equals("Quality")) { Info.Quality = -1; int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out Info.Quality); }
                    else if (childNode.Name.Equals("Rarity")) { Info.Rarity = -1; int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out Info.Rarity); }
                    else if (childNode.Name.Equals("Resources"))
                    {
                        Item.sResources iResources = new Item.sResources();

                        foreach (XmlNode secondChildNode in childNode.ChildNodes)
                        {
                            if (secondChildNode.Name.Equals("Resource"))
                            {
                                // Unlike the other integers, this uses int.Parse. Empty text
                                // becomes -1, but non-numeric text such as "x" throws a
                                // FormatException, which ends LoadAsset for this file.
                                iResources.Resources.Add((secondChildNode.InnerText == null || secondChildNode.InnerText.Equals(string.Empty)) ? -1 : int.Parse(secondChildNode.InnerText));
                            }
                        }

                        Info.Resources = iResources;
                    }
                    else if (childNode.Name.Equals("Sounds"))
                    {
                        Item.sSounds iSounds = new Item.sSounds();
                        foreach (XmlNode secondChildNode in childNode.ChildNodes)
                        {
                            if (secondChildNode.Name.Equals("Dropping")) { iSounds.Dropping = -1; int.TryParse(secondChildNode.InnerText != null ? secondChildNode.InnerText : "-1", out iSounds.Dropping); }
                            else if (secondChildNode.Name.Equals("Flying")) { iSounds.Flying = -1; int.TryParse(secondChildNode.InnerText != null ? secondChildNode.InnerText : "-1", out iSounds.Flying); }
                            else if (secondChildNode.Name.Equals("Placing")) { iSounds.Placing = -1; int.TryParse(secondChildNode.InnerText != null ? secondChildNode.InnerText : "-1", out iSounds.Placing); }
                        }

                        Info.Sounds = iSounds;
                    }
                    else if (childNode.Name.Equals("Type")) { Info.Type = GetItemTypes(childNode.InnerText); }
                    else if (childNode.Name.Equals("TypeText")) { Info.TypeText = childNode.InnerText; }
                    else if (childNode.Name.Equals("TypeTextAbst")) { Info.TypeTextAbst = childNode.InnerText; }
                    else if (childNode.Name.Equals("Upgrade"))
                    {
                        Item.sUpgrade iUpgrade = new Item.sUpgrade();

                        foreach (XmlNode secondChildNode in childNode.ChildNodes)
                        {
                            if (secondChildNode.Name.Equals("ReqItems"))
                            {
                                Item.sUpgrade.sReqItems iReqItems = new Item.sUpgrade.sReqItems();
                                foreach (XmlNode thirdChildNode in secondChildNode.ChildNodes)
                                {
                                    if (thirdChildNode.Name.Equals("Count")) { iReqItems.Count = -1; int.TryParse(thirdChildNode.InnerText != null ? thirdChildNode.InnerText : "-1", out iReqItems.Count); }
                                    else if (thirdChildNode.Name.Equals("Value")) { iReqItems.Value = -1; int.TryParse(thirdChildNode.InnerText != null ? thirdChildNode.InnerText : "-1", out iReqItems.Value); }
                                }

                                iUpgrade.ReqItems = iReqItems;
                            }
                        }

                        Info.Upgrade = iUpgrade;
                    }
                    else if (childNode.Name.Equals("Usable")) { Info.Usable = childNode.InnerText.ToUpper().Equals("TRUE"); }
                    else if (childNode.Name.Equals("UseType")) { Info.UseType = GetItemUseTypes(childNode.InnerText); }
                    else if (childNode.Name.Equals("UseValue")) { Info.UseValue = 0f; float.TryParse(childNode.InnerText != null ? childNode.InnerText : "0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Info.UseValue); }
                    else if (childNode.Name.Equals("isDisposable")) { Info.isDisposable = childNode.InnerText.ToUpper().Equals("TRUE"); }
                    else if (childNode.Name.Equals("isSellable")) { Info.isSellable = childNode.InnerText.ToUpper().Equals("TRUE"); }
                    else if (childNode.Name.Equals("isStackable")) { Info.isStackable = childNode.InnerText.ToUpper().Equals("TRUE"); }
                    else if (childNode.Name.Equals("priceComposition")) { Info.priceComposition = -1; int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out Info.priceComposition); }
                    else if (childNode.Name.Equals("priceSell")) { Info.priceSell = -1; int.TryParse(childNode.InnerText != null ? childNode.InnerText : "-1", out Info.priceSell); }
                }
                // The row is added even without an Index attribute, in which case it carries -1.
                m_Items.Add(Info);
            }
        }
    }

    /// <summary>
    /// Splits on commas. The first component is required and float.Parse throws if it is empty or
    /// missing. A missing or empty second component becomes 1, so "3" gives (3, 1).
    /// </summary>
    private Vector2 GetVector2(string data)
    {
        string[] vecData = data.Split(',');
        Vector2 vector2 = new Vector2(float.Parse(vecData[0]), vecData.Length > 1 && !string.IsNullOrEmpty(vecData[1]) ? float.Parse(vecData[1]) : 1f);
        return vector2;
    }

    /// <summary>
    /// The same rule with three parts: "2,,5" gives (2, 1, 5), and "4" gives (4, 1, 1).
    /// </summary>
    private Vector3 GetVector3(string data)
    {
        string[] vecData = data.Split(',');
        Vector3 vector3 = new Vector3(
            float.Parse(vecData[0]),
            vecData.Length > 1 && !string.IsNullOrEmpty(vecData[1]) ? float.Parse(vecData[1]) : 1f,
            vecData.Length > 2 && !string.IsNullOrEmpty(vecData[2]) ? float.Parse(vecData[2]) : 1f
            );
        return vector3;
    }

    /// <summary>
    /// Four components with the same defaulting: "0.5,2" gives (0.5, 2, 1, 1). An empty first part
    /// such as ",1" throws.
    /// </summary>
    private Vector4 GetVector4(string data)
    {
        string[] vecData = data.Split(',');
        Vector4 vector4 = new Vector4(float.Parse(vecData[0]),
            vecData.Length > 1 && !string.IsNullOrEmpty(vecData[1]) ? float.Parse(vecData[1]) : 1f,
            vecData.Length > 2 && !string.IsNullOrEmpty(vecData[2]) ? float.Parse(vecData[2]) : 1f,
            vecData.Length > 3 && !string.IsNullOrEmpty(vecData[3]) ? float.Parse(vecData[3]) : 1f
        );
        return vector4;
    }

    /// <summary>
    /// Reads Items, the dictionary, so it must follow ResetDictionary. Otherwise it finds nothing
    /// and leaves the map empty.
    /// </summary>
    public void SetCompositionInfo()
    {
        // Rebuilding from scratch drops links to items that no longer exist after a reload.
        ItemCompoInfo.Clear();

        // Example: item 500 with Resources [10, 11] and item 501 with [10] give ItemCompoInfo[10]
        // = [500, 501] and ItemCompoInfo[11] = [500]. List order follows the dictionary's
        // enumeration.
        foreach (TGItemsTable.Item tempItem in Items.Values)
        {
            for (int i = 0; i < tempItem.Resources.Resources.Count; i++)
            {
                // The first item that names a resource creates that resource's list. A Resource
                // entry of -1 creates a key of -1 in the same way.
                if (!ItemCompoInfo.ContainsKey(tempItem.Resources.Resources[i]))
                {
                    ItemCompoInfo.Add(tempItem.Resources.Resources[i], new List<int>());
                }
                
                // The membership check keeps an item from appearing twice when it lists the same
                // resource more than once.
                if (!ItemCompoInfo[tempItem.Resources.Resources[i]].Contains(tempItem.Index))
                {
                    ItemCompoInfo[tempItem.Resources.Resources[i]].Add(tempItem.Index);
                }
            }
        }
    }

    /// <summary>
    /// Returns the list stored in ItemCompoInfo itself, so changes a caller makes to it change the
    /// map.
    /// </summary>
    public List<int> GetParentItems(int itemIndex)
    {
        if (ItemCompoInfo.ContainsKey(itemIndex))
        {
            return ItemCompoInfo[itemIndex];
        }
        
        // Null means no item lists this index as a resource, or SetCompositionInfo has not run
        // yet.
        return null;
    }
}
