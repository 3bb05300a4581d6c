/*
 * Loads town building records from a base XML asset plus numbered extension assets into one list,
 * and indexes them by Index. PopulateDataTable clears the list and reads "Table/townbuildings" if
 * it exists, then "Table/townbuildings_1", "_2" and so on. Each asset goes to LoadAsset, which
 * appends one TownBuilding per element with its four gate links and its NPC placements.
 * ResetDictionary must run afterwards to rebuild the lookup used by GetTownBuilding and
 * TownBuildings, and on duplicate indices the first record loaded wins. The constructor publishes
 * the table through a static Instance.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

public class TGTownbuildingsTable : TGTableBase {
    /// <summary>
    /// Every construction overwrites this, so Instance returns the latest table, or null before one
    /// exists.
    /// </summary>
    private static TGTownbuildingsTable _instance;
    
    public List<TownBuilding> m_TownBuildings = new List<TownBuilding>();
    private Dictionary<int, TownBuilding> m_TownBuildingsDict = new Dictionary<int, TownBuilding>();
    
    public TGTownbuildingsTable() {
        _instance = this;
    }
    
    public static TGTownbuildingsTable Instance {
        get {
            return _instance;
        }
    }
    
    [Serializable]
    public class TownBuilding {
        /// <summary>
        /// The last Gate child replaces this whole object; without a Gate child, every direction
        /// keeps BuildingIndex -1.
        /// </summary>
        public sGate Gate = new sGate();
        public int Index = -1;
        public sNPCS NPCS = new sNPCS();
        public string Name = string.Empty;
        public string NameSID = string.Empty;
        public int TownObjIndex = -1;
        [Serializable]
        public class sGate {
            public sEast East = new sEast();
            public sNorth North = new sNorth();
            public sSouth South = new sSouth();
            public sWest West = new sWest();
            [Serializable]
            public class sEast {
                public int BuildingIndex = -1;
            }
            [Serializable]
            public class sNorth {
                public int BuildingIndex = -1;
            }
            [Serializable]
            public class sSouth {
                public int BuildingIndex = -1;
            }
            [Serializable]
            public class sWest {
                public int BuildingIndex = -1;
            }
        }
        [Serializable]
        public class sNPCS {
            public List<sNPC> NPCs = new List<sNPC>();
            [Serializable]
            public class sNPC {
                public int Dir = -1;
                /// <summary>
                /// GetVector2 fills this from an "x,y" attribute; a missing y becomes 1.
                /// </summary>
                public Vector2 GridPos = new Vector2(0, 0);
                public int NPCIndex = -1;
                /// <summary>
                /// GetVector3 fills this; absent y or z components become 1, so "0.5" gives
                /// (0.5,1,1).
                /// </summary>
                public Vector3 Offset = new Vector3(0, 0, 0);
                public int Size = -1;
            }
        }
    }
    
    public Dictionary<int, TownBuilding> TownBuildings {
        get {
            return m_TownBuildingsDict;
        }
    }
    
    public TownBuilding GetTownBuilding(int Index) {
        TownBuilding rnTemp = null;
        if ((m_TownBuildingsDict.TryGetValue(Index, out rnTemp) == false)) {
            return null;
        }
        return rnTemp;
    }
    
    /// <summary>
    /// Skips any record whose Index is already present, so the earliest loaded record keeps the
    /// key. The base file beats the numbered files, and lower numbers beat higher ones.
    /// </summary>
    public override void ResetDictionary() {
        this.m_TownBuildingsDict.Clear();
        foreach (TownBuilding item in this.m_TownBuildings) {
            if (this.m_TownBuildingsDict.ContainsKey(item.Index)) {
                continue;
            }
            this.m_TownBuildingsDict.Add(item.Index, item);
        }
    }
    
    /// <summary>
    /// Only the list is reset; the dictionary keeps the old records until ResetDictionary runs.
    /// </summary>
    public override void PopulateDataTable() {
        m_TownBuildings.Clear();
        UnityEngine.Object xmlTextAsset = TGLoader.Load("Table/townbuildings", "txt");
        // A missing base asset does not stop the load; the numbered assets are still tried.
        if (xmlTextAsset) {
            LoadAsset(xmlTextAsset as TextAsset);
        }
        // Loading stops at the first missing number, so with _1 and _3 present but no _2, only _1
        // is read.
        for (int tableIdx = 1; ; tableIdx++) {
            xmlTextAsset = TGLoader.Load("Table/townbuildings_" + tableIdx, "txt");
            if (xmlTextAsset == null) {
                break;
            }
            // If the loaded object is not a TextAsset, the cast yields null and LoadAsset receives
            // null.
            LoadAsset(xmlTextAsset as TextAsset);
        }
    }

    /// <summary>
    /// Appends to m_TownBuildings without clearing it, so several assets accumulate. Root children
    /// other than TownBuilding are ignored.
    /// </summary>
    void LoadAsset(TextAsset xmlTextAsset) {
        XmlDocument xmlDocument = TGXmlReader.loadXml(xmlTextAsset);
        foreach (XmlNode childNode in xmlDocument.DocumentElement.ChildNodes) {
            if (childNode.Name.Equals("TownBuilding")) {
                TownBuilding item = new TownBuilding();
                if ((childNode.Attributes["Index"] != null)) {
                    // int.TryParse always writes its out argument, so empty or non-integer text
                    // stores 0 here, not -1. The -1 survives only when the attribute is absent,
                    // and the same holds for every TryParse below.
                    item.Index = -1;
                    int.TryParse(childNode.Attributes["Index"].Value != null ? childNode.Attributes["Index"].Value : "-1", out item.Index);
                }
                if ((childNode.Attributes["Name"] != null)) {
                    item.Name = childNode.Attributes["Name"].Value;
                }
                if ((childNode.Attributes["NameSID"] != null)) {
                    item.NameSID = childNode.Attributes["NameSID"].Value;
                }
                if ((childNode.Attributes["TownObjIndex"] != null)) {
                    item.TownObjIndex = -1;
                    int.TryParse(childNode.Attributes["TownObjIndex"].Value != null ? childNode.Attributes["TownObjIndex"].Value : "-1", out item.TownObjIndex);
                }
                foreach (XmlNode node2 in childNode.ChildNodes) {
                    if (node2.Name.Equals("Gate")) {
                        TownBuilding.sGate item2 = new TownBuilding.sGate();
                        // Direction children are matched by exact name and other children are
                        // skipped. A repeated direction replaces the earlier one.
                        foreach (XmlNode node3 in node2.ChildNodes) {
                            if (node3.Name.Equals("East")) {
                                TownBuilding.sGate.sEast item3 = new TownBuilding.sGate.sEast();
                                if ((node3.Attributes["BuildingIndex"] != null)) {
                                    item3.BuildingIndex = -1;
                                    int.TryParse(node3.Attributes["BuildingIndex"].Value != null ? node3.Attributes["BuildingIndex"].Value : "-1", out item3.BuildingIndex);
                                }
                                foreach (XmlNode node4 in node3.ChildNodes) {
                                }
                                item2.East = item3;
                            }
                            else if (node3.Name.Equals("North")) {
                                TownBuilding.sGate.sNorth item4 = new TownBuilding.sGate.sNorth();
                                if ((node3.Attributes["BuildingIndex"] != null)) {
                                    item4.BuildingIndex = -1;
                                    int.TryParse(node3.Attributes["BuildingIndex"].Value != null ? node3.Attributes["BuildingIndex"].Value : "-1", out item4.BuildingIndex);
                                }
                                foreach (XmlNode node5 in node3.ChildNodes) {
                                }
                                item2.North = item4;
                            }
                            else if (node3.Name.Equals("South")) {
                                TownBuilding.sGate.sSouth item5 = new TownBuilding.sGate.sSouth();
                                if ((node3.Attributes["BuildingIndex"] != null)) {
                                    item5.BuildingIndex = -1;
                                    int.TryParse(node3.Attributes["BuildingIndex"].Value != null ? node3.Attributes["BuildingIndex"].Value : "-1", out item5.BuildingIndex);
                                }
                                foreach (XmlNode node6 in node3.ChildNodes) {
                                }
                                item2.South = item5;
                            }
                            else if (node3.Name.Equals("West")) {
                                TownBuilding.sGate.sWest item6 = new TownBuilding.sGate.sWest();
                                if ((node3.Attributes["BuildingIndex"] != null)) {
                                    item6.BuildingIndex = -1;
                                    int.TryParse(node3.Attributes["BuildingIndex"].Value != null ? node3.Attributes["BuildingIndex"].Value : "-1", out item6.BuildingIndex);
                                }
                                foreach (XmlNode node7 in node3.ChildNodes) {
                                }
                                item2.West = item6;
                            }
                        }
                        item.Gate = item2;
                    }
                    else if (node2.Name.Equals("NPCS")) {
                        TownBuilding.sNPCS item7 = new TownBuilding.sNPCS();
                        // Each NPC child becomes one entry in document order; other children are
                        // ignored.
                        foreach (XmlNode node8 in node2.ChildNodes) {
                            if (node8.Name.Equals("NPC")) {
                                TownBuilding.sNPCS.sNPC item8 = new TownBuilding.sNPCS.sNPC();
                                if ((node8.Attributes["Dir"] != null)) {
                                    item8.Dir = -1;
                                    int.TryParse(node8.Attributes["Dir"].Value != null ? node8.Attributes["Dir"].Value : "-1", out item8.Dir);
                                }
                                if ((node8.Attributes["GridPos"] != null)) {
                                    // GetVector2 uses float.Parse, so a non-numeric component
                                    // throws instead of defaulting.
                                    item8.GridPos = this.GetVector2(node8.Attributes["GridPos"].Value);
                                }
                                if ((node8.Attributes["NPCIndex"] != null)) {
                                    item8.NPCIndex = -1;
                                    int.TryParse(node8.Attributes["NPCIndex"].Value != null ? node8.Attributes["NPCIndex"].Value : "-1", out item8.NPCIndex);
                                }
                                if ((node8.Attributes["Offset"] != null)) {
                                    item8.Offset = this.GetVector3(node8.Attributes["Offset"].Value);
                                }
                                if ((node8.Attributes["Size"] != null)) {
                                    item8.Size = -1;
                                    int.TryParse(node8.Attributes["Size"].Value != null ? node8.Attributes["Size"].Value : "-1", out item8.Size);
                                }
                                foreach (XmlNode node9 in node8.ChildNodes) {
                                }
                                item7.NPCs.Add(item8);
                            }
                        }
                        // A second NPCS child replaces the first instead of merging with it.
                        item.NPCS = item7;
                    }
                }
                this.m_TownBuildings.Add(item);
            }
        }
    }

    /// <summary>
    /// Parses with the invariant culture, so '.' is the decimal point whatever the device locale.
    /// "1.5,2" gives (1.5,2), and "1.5" gives (1.5,1).
    /// </summary>
    private Vector2 GetVector2(string data) {
        string[] item = data.Split(',');
        Vector2 rnTemp;
        rnTemp.x = float.Parse(item[0], CultureInfo.InvariantCulture);
        rnTemp.y = ((item.Length <= 1) || string.IsNullOrEmpty(item[1])) ? 1 : float.Parse(item[1], CultureInfo.InvariantCulture);
        return rnTemp;
    }
    
    /// <summary>
    /// Uses the same invariant parsing for three components, and missing or empty trailing parts
    /// become 1, so "1,,3" gives (1,1,3).
    /// </summary>
    private Vector3 GetVector3(string data) {
        string[] item = data.Split(',');
        Vector3 rnTemp;
        rnTemp.x = float.Parse(item[0], CultureInfo.InvariantCulture);
        rnTemp.y = ((item.Length <= 1) || string.IsNullOrEmpty(item[1])) ? 1 : float.Parse(item[1], CultureInfo.InvariantCulture);
        rnTemp.z = ((item.Length <= 2) || string.IsNullOrEmpty(item[2])) ? 1 : float.Parse(item[2], CultureInfo.InvariantCulture);
        return rnTemp;
    }
    
    /// <summary>
    /// This four-component variant parses with the current culture, unlike the two above. Missing
    /// or empty trailing parts become 1.
    /// </summary>
    private Vector4 GetVector4(string data) {
        string[] item = data.Split(',');
        Vector4 rnTemp;
        rnTemp.x = float.Parse(item[0]);
        rnTemp.y = ((item.Length <= 1) || string.IsNullOrEmpty(item[1])) ? 1 : float.Parse(item[1]);
        rnTemp.z = ((item.Length <= 2) || string.IsNullOrEmpty(item[2])) ? 1 : float.Parse(item[2]);
        rnTemp.w = ((item.Length <= 3) || string.IsNullOrEmpty(item[3])) ? 1 : float.Parse(item[3]);
        return rnTemp;
    }
}
