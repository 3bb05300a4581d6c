/*
 * Loads HolyTownStat entries from HolyTownStat elements in a base asset and numbered follow-on
 * assets: Index and Name from attributes, a Stat type name mapped through GetStatTypes, and an
 * ordered list of float Values. ResetDictionary indexes the list by Index for GetHolyTownStat and
 * must follow PopulateDataTable, which clears only the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Globalization;

public class TGHolyTownStatsTable : TGTableBase {
    //----------------------------------------------------------------------
    // Singleton (Static Instance)
    //----------------------------------------------------------------------
    private static TGHolyTownStatsTable _instance; 
    /// <summary>
    /// The most recently constructed instance becomes Instance.
    /// </summary>
    public TGHolyTownStatsTable() { _instance = this; } // constructor
    public static TGHolyTownStatsTable Instance { get { return _instance; } }

    //----------------------------------------------------------------------
    // Helpers
    //----------------------------------------------------------------------

    private TGEnums.StatTypes GetStatTypes(string typeString) {
        // Exact, case-sensitive match; unlisted or empty text yields NA, and typeString must be
        // non-null.
        if (typeString.Equals("NA"))
            return TGEnums.StatTypes.NA;
        if (typeString.Equals("HP"))
            return TGEnums.StatTypes.HP;
        if (typeString.Equals("ATK"))
            return TGEnums.StatTypes.ATK;
        if (typeString.Equals("DEF"))
            return TGEnums.StatTypes.DEF;
        if (typeString.Equals("DPEN"))
            return TGEnums.StatTypes.DPEN;
        if (typeString.Equals("ACT"))
            return TGEnums.StatTypes.ACT;
        if (typeString.Equals("DAA"))
            return TGEnums.StatTypes.DAA;
        if (typeString.Equals("DAR"))
            return TGEnums.StatTypes.DAR;
        if (typeString.Equals("CRIT"))
            return TGEnums.StatTypes.CRIT;
        if (typeString.Equals("CRITBonus"))
            return TGEnums.StatTypes.CRITBonus;
        if (typeString.Equals("Gold"))
            return TGEnums.StatTypes.Gold;
        if (typeString.Equals("Drop"))
            return TGEnums.StatTypes.Drop;
        if (typeString.Equals("End"))
            return TGEnums.StatTypes.End;
        
        return TGEnums.StatTypes.NA;
    }

    //----------------------------------------------------------------------
    // Symbol
    //----------------------------------------------------------------------

    [System.Serializable]
    public class HolyTownStat 
    {
        /// <summary>
        /// NA when no Stat element is present or its text is unrecognised.
        /// </summary>
        public TGEnums.StatTypes Stat = TGEnums.StatTypes.NA;
        /// <summary>
        /// -1 when the attribute is absent; 0 when it is present but not an integer, because
        /// TryParse writes 0 on failure.
        /// </summary>
        public int Index = -1;
        public string Name = string.Empty;
        /// <summary>
        /// One value per Value element, so list positions follow the XML order.
        /// </summary>
        public List<float> Values = new List<float>();
    }

    [SerializeField]
    public List<HolyTownStat> m_HolyTownStats = new List<HolyTownStat>();
    /// <summary>
    /// Keyed by HolyTownStat.Index; the first entry with a given index wins.
    /// </summary>
    private Dictionary<int, HolyTownStat> m_HolyTownStatsDict = new Dictionary<int, HolyTownStat>();

    //----------------------------------------------------------------------
    // Function (getter / setter)
    //----------------------------------------------------------------------

    public Dictionary<int, HolyTownStat> HolyTownStats { get { return m_HolyTownStatsDict; } }
    public HolyTownStat GetHolyTownStat(int Index)
    {
        HolyTownStat InfoResult = null;
        // Returns null for an unknown index.
        if (!m_HolyTownStatsDict.TryGetValue(Index, out InfoResult))
        {
            return null;
        }
        return InfoResult;
    }

    //----------------------------------------------------------------------
    // Function (override)
    //----------------------------------------------------------------------

    public override void ResetDictionary() {
        m_HolyTownStatsDict.Clear();
        foreach (HolyTownStat eachEntry in m_HolyTownStats) {
            // Duplicate indexes are skipped silently: Index 5 in both holytownstats and
            // holytownstats_1 keeps the base file's entry.
            if (m_HolyTownStatsDict.ContainsKey(eachEntry.Index)) {
            } else {
                m_HolyTownStatsDict.Add(eachEntry.Index, eachEntry);
            }
        }
    }

    public override void PopulateDataTable() {
        // Clears only the list; call ResetDictionary afterwards.
        m_HolyTownStats.Clear();

        UnityEngine.Object xml = TGLoader.Load( "Table/holytownstats" , "txt" );
        if( xml ) LoadAsset( xml as TextAsset );

        int FileNumber = 1;
        // Reads holytownstats_1, _2 and so on, stopping at the first missing number.
        while( true ) {
            xml = TGLoader.Load( "Table/holytownstats_" + FileNumber.ToString() , "txt" );
            if( xml == null ) break;
            
            LoadAsset( xml as TextAsset );
            FileNumber++;
        }
    }

    private void LoadAsset( TextAsset xmlTextAsset ) { 
        XmlDocument xml = TGXmlReader.loadXml( xmlTextAsset );
        foreach (XmlNode eachColumn in xml.DocumentElement.ChildNodes) {
            // Only direct children of the root named HolyTownStat are read; other elements are
            // ignored.
            if (eachColumn.Name.Equals("HolyTownStat")) {
                HolyTownStat station = new HolyTownStat();

                if (eachColumn.Attributes["Index"] != null)
                {
                    station.Index = -1;
                    int.TryParse(eachColumn.Attributes["Index"].Value != null ? eachColumn.Attributes["Index"].Value : "-1", out station.Index);
                }
                if (eachColumn.Attributes["Name"] != null)
                    station.Name = eachColumn.Attributes["Name"].Value;

                foreach( XmlNode eachNode in eachColumn.ChildNodes) {
                    if (eachNode.Name.Equals("Stat")) {
                        // Repeated Stat elements overwrite, so the last wins.
                        station.Stat = GetStatTypes(eachNode.InnerText);
                    }
                    if (eachNode.Name.Equals("Value")) {
                        // Empty text maps to 0. float.Parse uses the invariant culture and throws on
                        // non-numeric text, which aborts loading the rest of this file.
                        station.Values.Add( ( eachNode.InnerText == null || eachNode.InnerText.Equals(string.Empty) ) ? 0 : float.Parse( eachNode.InnerText, CultureInfo.InvariantCulture ) );
                    }
                }
                // Added even without any Value elements, leaving Values empty.
                m_HolyTownStats.Add(station);
            }
        }
    }

    /// <summary>
    /// Unlike the Value parsing above, this uses the current culture, so a locale with a comma
    /// decimal separator reads "1.5" differently; missing or empty components after the first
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
