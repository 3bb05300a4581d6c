/*
 * Loads critical-hit and damage-multiplier tables from an XML text asset and serves lookups by
 * string id. LoadData walks the root's children, putting each critical entry under CritTable into
 * one dictionary and each DamageTable, with its child pairs, into another. The two Get methods
 * then read those dictionaries and return null for unknown ids. Instance builds the shared object
 * on its first call, and the constructor runs the parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

// 表格数据: 浮动值
// 格式如下
// <root>
// <CritTable>
//		<critical id="stage.attack100" prob="0.0570" value="1.2"/>
//		<critical id="stage.pictorial200" prob="0.9430" value="1.0"/>
// </CritTable>
// <DamageTables>
//		<DamageTable id="stage.attack100" >
//			<DamegePair multiply="0.8" prob="0.4"/>
//		</DamageTable>
// </DamageTables>
// </root>
public class TGDamageTabe
{
    public class DamagePair
    {
        public float Prob;
        public float Multiply;
    };

    public class CriticalInfo
    {
        public string ID;
        public float Prob;
        public float Value;
    };

    public class DamageInfo
    {
        public string ID;
        public List<DamagePair> DamegeList = new List<DamagePair>();
    };
    
    /// <summary>
    /// Set by Instance on its first call. The constructor is public and parses the asset on every
    /// construction, so each new object reloads the data.
    /// </summary>
    private static TGDamageTabe _instance = null;
    private Dictionary<string, CriticalInfo> CriticalInfos = new Dictionary<string, CriticalInfo>();
    private Dictionary<string, DamageInfo> DamageInfos = new Dictionary<string, DamageInfo>();
    
    public TGDamageTabe()
    {
        LoadData();
    }

    public static TGDamageTabe Instance()
    {
        if (_instance == null)
        {
            _instance = new TGDamageTabe();
        }
        return _instance;
    }

    public CriticalInfo GetCriticalInfo(string ID)
    {
        // An unknown id yields null instead of throwing, so callers must check the result before
        // using it.
        if (!CriticalInfos.ContainsKey(ID))
        {
            return null;
        }
        return CriticalInfos[ID];
    }

    public DamageInfo GetDamageInfo(string ID)
    {
        if (!DamageInfos.ContainsKey(ID))
        {
            return null;
        }
        return DamageInfos[ID];
    }

    private void LoadData()
    {
        var data = TGLoader.Load("damage", "txt") as TextAsset;
        XmlDocument dom = TGXmlReader.loadXml(data);

        foreach (XmlNode node in dom.DocumentElement.ChildNodes)
        {
            if (node.Name == "CritTable")
            {
                // Children of CritTable that are not named critical are skipped without error.
                foreach(XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name == "critical")
                    {
                        CriticalInfo info = new CriticalInfo();
                        info.ID = childNode.Attributes["id"].Value;
                        // Parsing with the invariant culture reads "1.2" as 1.2 even on locales
                        // that use a decimal comma. A missing attribute throws and stops the rest
                        // of the load.
                        info.Value = (float)Convert.ToDouble(childNode.Attributes["value"].Value, CultureInfo.InvariantCulture);
                        info.Prob = (float)Convert.ToDouble(childNode.Attributes["prob"].Value, CultureInfo.InvariantCulture);
                        // Add throws on a duplicate id, so each critical id must be unique.
                        CriticalInfos.Add(info.ID, info);
                    }
                }
            }
            else if (node.Name == "DamageTables")
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name == "DamageTable")
                    {
                        DamageInfo info = new DamageInfo();
                        info.ID = childNode.Attributes["id"].Value;
                        // Every child node of a DamageTable is read as a pair whatever its name,
                        // so each one needs both multiply and prob attributes.
                        foreach (XmlNode cnode in childNode.ChildNodes)
                        {
                            DamagePair pair = new DamagePair();
                            pair.Multiply = (float)Convert.ToDouble(cnode.Attributes["multiply"].Value, CultureInfo.InvariantCulture);
                            pair.Prob = (float)Convert.ToDouble(cnode.Attributes["prob"].Value, CultureInfo.InvariantCulture);
                            info.DamegeList.Add(pair);
                        }                      
                        // Pairs keep their file order in DamegeList. A repeated table id throws
                        // here, as with critical entries.
                        DamageInfos.Add(info.ID, info);
                    }
                }
            }
        }
    }
}
