/*
 * Loads town object records, each holding an Index, a Name and a Prefab string. They come from the
 * asset "Table/townobjs" and any numbered "Table/townobjs_1", "_2" and later assets, all gathered
 * into one list and then indexed by Index. PopulateDataTable clears the list and hands each asset
 * to LoadAsset. ResetDictionary must run afterwards before GetTownObj or TownObjs reflect the
 * load. Instance returns the most recently constructed table.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;

public class TGTownobjsTable : TGTableBase {
    private static TGTownobjsTable _instance;
    
    public List<TownObj> m_TownObjs = new List<TownObj>();
    private Dictionary<int, TownObj> m_TownObjsDict = new Dictionary<int, TownObj>();
    
    public TGTownobjsTable() {
        _instance = this;
    }
    
    public static TGTownobjsTable Instance {
        get {
            return _instance;
        }
    }
    
    [Serializable]
    public class TownObj {
        public int Index = -1;
        public string Name = string.Empty;
        public string Prefab = string.Empty;
    }
    
    public Dictionary<int, TownObj> TownObjs {
        get {
            return m_TownObjsDict;
        }
    }
    
    public TownObj GetTownObj(int Index) {
        TownObj rnTemp = null;
        if ((m_TownObjsDict.TryGetValue(Index, out rnTemp) == false)) {
            return null;
        }
        return rnTemp;
    }
    
    /// <summary>
    /// Dictionary.Add throws when two records share an Index. This includes records from different
    /// assets and two records that both lack an Index and so share the key -1.
    /// </summary>
    public override void ResetDictionary() {
        m_TownObjsDict.Clear();
        foreach (TownObj item in m_TownObjs) {
            m_TownObjsDict.Add(item.Index, item);
        }
    }
    
    /// <summary>
    /// The dictionary is not touched here, so lookups return the old data until ResetDictionary
    /// runs.
    /// </summary>
    public override void PopulateDataTable() {
        m_TownObjs.Clear();
        UnityEngine.Object xmlTextAsset = TGLoader.Load("Table/townobjs", "txt");
        if (xmlTextAsset) {
            LoadAsset(xmlTextAsset as TextAsset);
        }
        // Reads the numbered assets in order and stops at the first missing one; a missing base
        // asset does not stop this loop.
        for (int tableIdx = 1; ; tableIdx++) {
            xmlTextAsset = TGLoader.Load("Table/townobjs_" + tableIdx, "txt");
            if (xmlTextAsset == null) {
                break;
            }
            LoadAsset(xmlTextAsset as TextAsset);
        }
    }

    /// <summary>
    /// Appends one TownObj per TownObj element; other root children are ignored.
    /// </summary>
    void LoadAsset(TextAsset xmlTextAsset) {
        XmlDocument xmlDocument = TGXmlReader.loadXml(xmlTextAsset);
        foreach (XmlNode childNode in xmlDocument.DocumentElement.ChildNodes) {
            if (childNode.Name.Equals("TownObj")) {
                TownObj item = new TownObj();
                if ((childNode.Attributes["Index"] != null)) {
                    // An empty Index gives -1. Non-numeric text makes int.Parse throw, which
                    // leaves the list holding only the records read so far.
                    item.Index = ((childNode.Attributes["Index"].Value == null) 
                                || childNode.Attributes["Index"].Value.Equals(string.Empty)) 
                                ? -1 
                                : int.Parse(childNode.Attributes["Index"].Value);
                }
                if ((childNode.Attributes["Name"] != null)) {
                    item.Name = childNode.Attributes["Name"].Value;
                }
                if ((childNode.Attributes["Prefab"] != null)) {
                    item.Prefab = childNode.Attributes["Prefab"].Value;
                }
                foreach (XmlNode node2 in childNode.ChildNodes) {
                }
                this.m_TownObjs.Add(item);
            }
        }
    }
    
    /// <summary>
    /// Parses with the current culture. The first component is required and a missing trailing one
    /// becomes 1, so "7" gives (7,1).
    /// </summary>
    private Vector2 GetVector2(string data) {
        string[] item = data.Split(',');
        Vector2 rnTemp;
        rnTemp.x = float.Parse(item[0]);
        rnTemp.y = ((item.Length <= 1) || string.IsNullOrEmpty(item[1])) ? 1 : float.Parse(item[1]);
        return rnTemp;
    }
    
    /// <summary>
    /// "7,8" gives (7,8,1).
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
    /// "7,8,9" gives (7,8,9,1).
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
