/*
 * Loads step-set records from the XML text asset "Table/stepsets" into a list and indexes them by
 * Index for lookup. PopulateDataTable clears and refills m_StepSetss by reading each StepSets
 * element's attributes and its PlayType and Set children. ResetDictionary must run afterwards to
 * rebuild m_StepSetssDict, which GetStepSets and StepSetss read. The constructor publishes the
 * table through a static Instance. Missing numeric attributes leave -1 and missing strings leave
 * empty.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;

public class TGStepsetsTable : TGTableBase {
    /// <summary>
    /// Every construction overwrites this, so Instance returns the most recently constructed table,
    /// or null before one exists.
    /// </summary>
    private static TGStepsetsTable _instance;
    
    /// <summary>
    /// PopulateDataTable fills this in document order; only ResetDictionary copies it into the
    /// lookup dictionary.
    /// </summary>
    public List<StepSets> m_StepSetss = new List<StepSets>();
    private Dictionary<int, StepSets> m_StepSetssDict = new Dictionary<int, StepSets>();
    
    public TGStepsetsTable() {
        _instance = this;
    }
    
    public static TGStepsetsTable Instance {
        get {
            return _instance;
        }
    }
    
    [Serializable]
    public class StepSets {
        
        /// <summary>
        /// Keeps the enum's default value when the element has no PlayType child.
        /// </summary>
        public TGEnums.StepSetPlayTypes PlayType;
        /// <summary>
        /// Stays -1 when the Index attribute is absent or empty.
        /// </summary>
        public int Index = -1;
        public string InternalName = string.Empty;
        public string Name = string.Empty;
        public List<sSet> Sets = new List<sSet>();
        [Serializable]
        public class sSet {
            
            public string FloorType = string.Empty;
            /// <summary>
            /// -1 when the Set has no LStep attribute or it is empty; RStep follows the same rule.
            /// </summary>
            public int LStep = -1;
            public int RStep = -1;
        }
    }
    
    /// <summary>
    /// The match is exact and case-sensitive. "Once" maps to Once, and any other text maps to
    /// EachTime, including "EachTime", an empty string or "once".
    /// </summary>
    private TGEnums.StepSetPlayTypes GetStepSetPlayTypes(string typeString) {
        if (typeString.Equals("EachTime")) {
            return TGEnums.StepSetPlayTypes.EachTime;
        }
        if (typeString.Equals("Once")) {
            return TGEnums.StepSetPlayTypes.Once;
        }
        return TGEnums.StepSetPlayTypes.EachTime;
    }
    
    public Dictionary<int, StepSets> StepSetss {
        get {
            return m_StepSetssDict;
        }
    }
    
    /// <summary>
    /// Returns null when no entry has this Index, including when ResetDictionary has not run since
    /// the last load.
    /// </summary>
    public StepSets GetStepSets(int Index) {
        StepSets rnTemp = null;
        if ((m_StepSetssDict.TryGetValue(Index, out rnTemp) == false)) {
            return null;
        }
        return rnTemp;
    }
    
    /// <summary>
    /// Rebuilds the lookup from the list. Dictionary.Add throws if two records share an Index, and
    /// every record without an Index shares the key -1.
    /// </summary>
    public override void ResetDictionary() {
        m_StepSetssDict.Clear();
        foreach (StepSets item in m_StepSetss) {
            m_StepSetssDict.Add(item.Index, item);
        }
    }
    
    /// <summary>
    /// Only the list is cleared here, so GetStepSets keeps serving the previous dictionary until
    /// ResetDictionary is called. Root children other than StepSets are ignored.
    /// </summary>
    public override void PopulateDataTable() {
        this.m_StepSetss.Clear();
        TextAsset xmlTextAsset = TGLoader.Load("Table/stepsets", "txt") as TextAsset;
        XmlDocument xmlDocument = TGXmlReader.loadXml(xmlTextAsset);
        foreach (XmlNode childNode in xmlDocument.DocumentElement.ChildNodes) {
            if (childNode.Name.Equals("StepSets")) {
                StepSets item = new StepSets();
                if ((childNode.Attributes["Index"] != null)) {
                    // An empty value gives -1, while non-numeric text such as "a1" makes int.Parse
                    // throw.
                    item.Index = ((childNode.Attributes["Index"].Value == null) 
                                || childNode.Attributes["Index"].Value.Equals(string.Empty)) 
                                ? -1 
                                : int.Parse(childNode.Attributes["Index"].Value);
                }
                if ((childNode.Attributes["InternalName"] != null)) {
                    item.InternalName = childNode.Attributes["InternalName"].Value;
                }
                if ((childNode.Attributes["Name"] != null)) {
                    item.Name = childNode.Attributes["Name"].Value;
                }
                foreach (XmlNode node2 in childNode.ChildNodes) {
                    if (node2.Name.Equals("PlayType")) {
                        // If several PlayType children appear, the last one wins.
                        item.PlayType = this.GetStepSetPlayTypes(node2.InnerText);
                    }
                    else if (node2.Name.Equals("Set")) {
                        // Each Set child becomes one entry, kept in document order.
                        StepSets.sSet item2 = new StepSets.sSet();
                        if ((node2.Attributes["FloorType"] != null)) {
                            item2.FloorType = node2.Attributes["FloorType"].Value;
                        }
                        if ((node2.Attributes["LStep"] != null)) {
                            item2.LStep = ((node2.Attributes["LStep"].Value == null) 
                                        || node2.Attributes["LStep"].Value.Equals(string.Empty)) 
                                        ? -1 
                                        : int.Parse(node2.Attributes["LStep"].Value);
                        }
                        if ((node2.Attributes["RStep"] != null)) {
                            item2.RStep = ((node2.Attributes["RStep"].Value == null) 
                                        || node2.Attributes["RStep"].Value.Equals(string.Empty)) 
                                        ? -1 
                                        : int.Parse(node2.Attributes["RStep"].Value);
                        }
                        foreach (XmlNode node3 in node2.ChildNodes) {
                        }
                        item.Sets.Add(item2);
                    }
                }
                this.m_StepSetss.Add(item);
            }
        }
    }
    
    /// <summary>
    /// Parses comma-separated floats with the current culture. The first component is required; a
    /// missing or empty second one becomes 1, so "2" gives (2,1).
    /// </summary>
    private Vector2 GetVector2(string data) {
        string[] item = data.Split(',');
        Vector2 rnTemp;
        rnTemp.x = float.Parse(item[0]);
        rnTemp.y = ((item.Length <= 1) || string.IsNullOrEmpty(item[1])) ? 1 : float.Parse(item[1]);
        return rnTemp;
    }
    
    /// <summary>
    /// Uses the same rule for three components, so "4,5" gives (4,5,1).
    /// </summary>
    private Vector3 GetVector3(string data) {
        string[] item = data.Split(',');
        Vector3 rnTemp;
        rnTemp.x = float.Parse(item[0]);
        rnTemp.y = ((item.Length <= 1) || string.IsNullOrEmpty(item[1])) ? 1 : float.Parse(item[1]);
        rnTemp.z = ((item.Length <= 2) || string.IsNullOrEmpty(item[2])) ? 1 : float.Parse(item[2]);
        return rnTemp;
    }
    
    /// <summary>
    /// Uses the same rule for four components, so "1,2,,3" gives (1,2,1,3).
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
