/*
 * Loads hero Dialog entries from Dialog elements in a base asset and numbered follow-on assets.
 * Index and Name come from attributes, Story from a Story element, and Touch and voice elements
 * accumulate into lists in document order. ResetDictionary indexes the loaded list by Index for
 * GetDialog and must run after PopulateDataTable, which clears only the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

public class TGHerodialogsTable : TGTableBase {
    //----------------------------------------------------------------------
    // Singleton (Static Instance)
    //----------------------------------------------------------------------
    private static TGHerodialogsTable _instance; 
    /// <summary>
    /// The most recently constructed instance becomes Instance.
    /// </summary>
    public TGHerodialogsTable() { _instance = this; } // constructor
    public static TGHerodialogsTable Instance { get { return _instance; } }

    //----------------------------------------------------------------------
    // Symbol
    //----------------------------------------------------------------------

    [System.Serializable]
    public class Dialog 
    {
        /// <summary>
        /// Stays -1 when the attribute is absent but becomes 0 when it is present and not an
        /// integer, since TryParse writes 0 on failure.
        /// </summary>
        public int Index = -1;
        public string Name = string.Empty;

        public string Story = string.Empty;
        /// <summary>
        /// One string per Touch element, in document order.
        /// </summary>
        public List<string> Touchs = new List<string>();
        /// <summary>
        /// One int per voice element, in document order; an empty element stores -1.
        /// </summary>
        public List<int> voices = new List<int>();
    }

    [SerializeField]
    public List<Dialog> m_Dialogs = new List<Dialog>();
    /// <summary>
    /// Keyed by Dialog.Index; repeated indexes keep the first entry loaded.
    /// </summary>
    private Dictionary<int, Dialog> m_DialogsDict = new Dictionary<int, Dialog>();

    //----------------------------------------------------------------------
    // Function (getter / setter)
    //----------------------------------------------------------------------

    public Dictionary<int, Dialog> Dialogs { get { return m_DialogsDict; } }
    public Dialog GetDialog(int Index)
    {
        Dialog InfoResult = null;
        // Returns null for an unknown index.
        if (!m_DialogsDict.TryGetValue(Index, out InfoResult))
        {
            return null;
        }
        return InfoResult;
    }

    //----------------------------------------------------------------------
    // Function (override)
    //----------------------------------------------------------------------

    public override void ResetDictionary() {
        m_DialogsDict.Clear();
        foreach (Dialog eachEntry in m_Dialogs) {
            if (m_DialogsDict.ContainsKey(eachEntry.Index)) {
            } else {
                m_DialogsDict.Add(eachEntry.Index, eachEntry);
            }
        }
    }

    public override void PopulateDataTable() {
        m_Dialogs.Clear();

        UnityEngine.Object xml = TGLoader.Load( "Table/herodialogs" , "txt" );
        if( xml ) LoadAsset( xml as TextAsset );

        int FileNumber = 1;
        // Numbered assets are read from herodialogs_1 upward, stopping at the first missing
        // number.
        while( true ) {
            xml = TGLoader.Load( "Table/herodialogs_" + FileNumber.ToString() , "txt" );
            if( xml == null ) break;
            
            LoadAsset( xml as TextAsset );
            FileNumber++;
        }
    }

    private void LoadAsset( TextAsset xmlTextAsset ) { 
        XmlDocument xml = TGXmlReader.loadXml( xmlTextAsset );
        foreach (XmlNode eachColumn in xml.DocumentElement.ChildNodes) {
            // Only direct children of the root named Dialog are read; other elements are ignored.
            if (eachColumn.Name.Equals("Dialog")) {
                Dialog station = new Dialog();

                if (eachColumn.Attributes["Index"] != null)
                {
                    station.Index = -1;
                    int.TryParse(eachColumn.Attributes["Index"].Value != null ? eachColumn.Attributes["Index"].Value : "-1", out station.Index);
                }
                if (eachColumn.Attributes["Name"] != null)
                    station.Name = eachColumn.Attributes["Name"].Value;

                foreach( XmlNode eachNode in eachColumn.ChildNodes) {
                    // The name checks are separate ifs, but an element matches at most one name;
                    // repeated Story elements overwrite, so the last wins.
                    if (eachNode.Name.Equals("Story")) {
                        station.Story = eachNode.InnerText;
                    }
                    if (eachNode.Name.Equals("Touch")) {
                        station.Touchs.Add(eachNode.InnerText);
                    }
                    if (eachNode.Name.Equals("voice")) {
                        // int.Parse throws on text such as "12a", and the exception leaves
                        // LoadAsset and PopulateDataTable, so neither this entry nor any later
                        // entry or file is loaded in that call.
                        station.voices.Add( ( eachNode.InnerText == null || eachNode.InnerText.Equals(string.Empty) ) ? -1 : int.Parse(eachNode.InnerText) );
                    }
                }
                m_Dialogs.Add(station);
            }
        }
    }

    /// <summary>
    /// Comma-separated parse with the current culture; missing or empty components after the first
    /// become 1, so "3" gives (3, 1).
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
