/*
 * Loads gachanotice entries, each a string Index and a TEXT, from the attributes of gachanotice
 * elements in a base asset and numbered follow-on assets into m_gachanotices. ResetDictionary then
 * indexes them by the string Index for Getgachanotice, and it must run after PopulateDataTable,
 * which clears only the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

public class TGGachanoticeTable : TGTableBase {
    //----------------------------------------------------------------------
    // Singleton (Static Instance)
    //----------------------------------------------------------------------
    private static TGGachanoticeTable _instance; 
    /// <summary>
    /// The most recently constructed instance becomes Instance.
    /// </summary>
    public TGGachanoticeTable() { _instance = this; } // constructor
    public static TGGachanoticeTable Instance { get { return _instance; } }

    //----------------------------------------------------------------------
    // Symbol
    //----------------------------------------------------------------------

    [System.Serializable]
    public class gachanotice 
    {
        /// <summary>
        /// Dictionary key; entries without an Index attribute keep this default and share one key,
        /// so only the first of them is kept.
        /// </summary>
        public string Index = string.Empty;
        public string TEXT = string.Empty;
    }

    [SerializeField]
    public List<gachanotice> m_gachanotices = new List<gachanotice>();
    /// <summary>
    /// Keys use the default string comparer, which is ordinal and case-sensitive: "A1" and "a1" are
    /// different entries.
    /// </summary>
    private Dictionary<string, gachanotice> m_gachanoticesDict = new Dictionary<string, gachanotice>();

    //----------------------------------------------------------------------
    // Function (getter / setter)
    //----------------------------------------------------------------------

    public Dictionary<string, gachanotice> gachanotices { get { return m_gachanoticesDict; } }
    public gachanotice Getgachanotice(string Index)
    {
        gachanotice InfoResult = null;
        // A null Index throws, because Dictionary lookups reject null keys; an unknown one returns
        // null.
        if (!m_gachanoticesDict.TryGetValue(Index, out InfoResult))
        {
            return null;
        }
        return InfoResult;
    }

    //----------------------------------------------------------------------
    // Function (override)
    //----------------------------------------------------------------------

    public override void ResetDictionary() {
        m_gachanoticesDict.Clear();
        foreach (gachanotice eachEntry in m_gachanotices) {
            // The first occurrence wins when Index strings repeat across the base and numbered
            // files.
            if (m_gachanoticesDict.ContainsKey(eachEntry.Index)) {
            } else {
                m_gachanoticesDict.Add(eachEntry.Index, eachEntry);
            }
        }
    }

    public override void PopulateDataTable() {
        m_gachanotices.Clear();

        UnityEngine.Object xml = TGLoader.Load( "Table/gachanotice" , "txt" );
        if( xml ) LoadAsset( xml as TextAsset );

        // Stops at the first missing number, so an absent gachanotice_2 hides any gachanotice_3.
        int FileNumber = 1;
        while( true ) {
            xml = TGLoader.Load( "Table/gachanotice_" + FileNumber.ToString() , "txt" );
            if( xml == null ) break;
            
            LoadAsset( xml as TextAsset );
            FileNumber++;
        }
    }

    private void LoadAsset( TextAsset xmlTextAsset ) { 
        XmlDocument xml = TGXmlReader.loadXml( xmlTextAsset );
        foreach (XmlNode eachColumn in xml.DocumentElement.ChildNodes) {
            // Only the Index and TEXT attributes are read; other attributes and child elements
            // have no effect.
            if (eachColumn.Name.Equals("gachanotice")) {
                gachanotice station = new gachanotice();

                if (eachColumn.Attributes["Index"] != null)
                    station.Index = eachColumn.Attributes["Index"].Value;
                if (eachColumn.Attributes["TEXT"] != null)
                    station.TEXT = eachColumn.Attributes["TEXT"].Value;

                foreach( XmlNode eachNode in eachColumn.ChildNodes) {
                }
                m_gachanotices.Add(station);
            }
        }
    }

    /// <summary>
    /// Comma-separated parse with the current culture; missing or empty components after the first
    /// become 1, so "3" gives (3, 1), and an empty first component throws.
    /// </summary>
    private Vector2 GetVector2( string data ) {
        string[] parsedData = data.Split( ',' );
        return new Vector2( float.Parse( parsedData[0] ), ( parsedData.Length > 1 && !string.IsNullOrEmpty( parsedData[1] ) ? float.Parse( parsedData[1] ) : 1 ) );
    }
    
    /// <summary>
    /// Same rules with three components: "3,,2" gives (3, 1, 2).
    /// </summary>
    private Vector3 GetVector3( string data ) {
        string[] parsedData = data.Split( ',' );
        return new Vector3( float.Parse( parsedData[0] ), ( parsedData.Length > 1 && !string.IsNullOrEmpty( parsedData[1] ) ? float.Parse( parsedData[1] ) : 1 ), ( parsedData.Length > 2 && !string.IsNullOrEmpty( parsedData[2] ) ? float.Parse( parsedData[2] ) : 1 ) );
    }
    
    /// <summary>
    /// Same rules with four components: "3" gives (3, 1, 1, 1).
    /// </summary>
    private Vector4 GetVector4( string data ) {
        string[] parsedData = data.Split( ',' );
        return new Vector4( float.Parse( parsedData[0] ), ( parsedData.Length > 1 && !string.IsNullOrEmpty( parsedData[1] ) ? float.Parse( parsedData[1] ) : 1 ), ( parsedData.Length > 2 && !string.IsNullOrEmpty( parsedData[2] ) ? float.Parse( parsedData[2] ) : 1 ), ( parsedData.Length > 3 && !string.IsNullOrEmpty( parsedData[3] ) ? float.Parse( parsedData[3] ) : 1 ) );
    }
}
