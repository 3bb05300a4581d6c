/*
 * Loads balance constants from an XML table asset into a dictionary keyed by integer index, and
 * shares them through a lazily created instance. The constructor runs LoadTable, which fetches the
 * asset through TGLoader, parses it with TGXmlReader, and turns each "Const" child of the root
 * into a Const entry while skipping other elements. Callers read entries through GetConst or the
 * Consts dictionary.
 */
using UnityEngine;
using System.Xml;
using System;
using System.Collections.Generic;
using System.Globalization;

public class TGBalconstsTable
{
    public class Const
    {
        /// <summary>
        /// -1 marks an Index attribute that is absent or empty.
        /// </summary>
        public int Index = -1;
        public string Name = string.Empty;
        public float Value;
    }

    /// <summary>
    /// Created on the first read of Instance; later reads return this same object.
    /// </summary>
    static private TGBalconstsTable _instance;

    Dictionary<int,Const> m_Consts = new Dictionary<int,Const> ();

    /// <summary>
    /// Loading happens here, so every new instance reads and parses the asset again.
    /// </summary>
    public TGBalconstsTable()
    {
        LoadTable();   
    }

    public static TGBalconstsTable Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new TGBalconstsTable();
            }
            return _instance;
        }
    }

    public Dictionary<int,Const> Consts
    {
        get
        {
            return m_Consts;
        }	
    }

    public Const GetConst(int Index)
    {
        // An unknown index logs and returns null instead of throwing, so callers must check for
        // null.
        if (!m_Consts.ContainsKey(Index))
        {
            Debug.Log("Can not find Const : " + Index);
            return null;
        }

        return m_Consts[Index];
    }

    public void LoadTable()
    {
        TextAsset binAsset = TGLoader.Load("Table/balconsts", "txt") as TextAsset;
        XmlDocument doc = TGXmlReader.loadXml(binAsset);
        foreach (XmlNode Node0 in doc.DocumentElement.ChildNodes)
        {
            if(Node0.Name == "Const")
            {
                Const tConst = new Const();
                if(Node0.Attributes["Index"] != null)
                    tConst.Index = (Node0.Attributes["Index"].Value != null && Node0.Attributes["Index"].Value != string.Empty) ? Convert.ToInt32(Node0.Attributes["Index"].Value) : -1;
                if (Node0.Attributes["Name"] != null)
                    tConst.Name = Node0.Attributes["Name"].Value;
                // Parsed as double with the invariant culture, then narrowed to float; a missing
                // Value stays 0.
                if (Node0.Attributes["Value"] != null)
                    tConst.Value = (float)Convert.ToDouble(Node0.Attributes["Value"].Value, CultureInfo.InvariantCulture);

                // Dictionary.Add throws ArgumentException on a repeated key, so each entry,
                // including any left at -1, needs a distinct Index. Calling LoadTable again on a
                // filled table throws for the same reason.
                m_Consts.Add(tConst.Index, tConst);
            }
        }        
    }

    Vector2 GetVector2(string data)
    {
        // The first component is required and parsed with the current culture, unlike LoadTable.
        // Later components default to 1 when absent or empty, so "2," gives (2, 1).
        string[] s = data.Split(',');
        Vector2 vec = new Vector2((float)Convert.ToDouble(s[0]),
                                   (s.Length > 1 && s[1] != string.Empty) ? (float)Convert.ToDouble(s[1]) : 1);
        return vec;
    }

    Vector3 GetVector3(string data)
    {
        string[] s = data.Split(',');
        // Same defaulting per component, so "2,,5" gives (2, 1, 5).
        Vector3 Vec = new Vector3((float)Convert.ToDouble(s[0]),
                                  (s.Length > 1 && s[1] != string.Empty) ? (float)Convert.ToDouble(s[1]) : 1,
                                  (s.Length > 2 && s[2] != string.Empty) ? (float)Convert.ToDouble(s[2]) : 1);
        return Vec;
    }

    Vector4 GetVector4(string data)
    {
        string[] s = data.Split(',');
        Vector4 Vec = new Vector4((float)Convert.ToDouble(s[0]),
                                  (s.Length > 1 && s[1] != string.Empty) ? (float)Convert.ToDouble(s[1]) : 1,
                                  (s.Length > 2 && s[2] != string.Empty) ? (float)Convert.ToDouble(s[2]) : 1,
                                  (s.Length > 3 && s[3] != string.Empty) ? (float)Convert.ToDouble(s[3]) : 1);
        return Vec;
    }
}
