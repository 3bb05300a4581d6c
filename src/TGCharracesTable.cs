/*
 * Parses a table of character races from an XML text resource into a dictionary keyed by integer
 * index, and exposes it through one shared instance that is created lazily. Constructing the table
 * runs LoadTable at once, so the first read of Instance loads and parses the resource. Each
 * CharRace element takes its index and name from attributes. Its animation name lists and its
 * Arms, Base and Category strings come from child elements. GetCharRace serves lookups and returns
 * null for unknown indices, while the vector helpers turn comma-separated numbers into Unity
 * vectors.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System;

public class TGCharracesTable
{       
    public class CharRace
    {
        /// <summary>
        /// Groups animation names by action. Each list gathers the text of every matching child
        /// element in document order, so an action may have several names or none.
        /// </summary>
        public class sAni
        {            
            public List<string> cast_buffs          =   new List<string>();
            public List<string> disableds           =   new List<string>();
            public List<string> hits                =   new List<string>();
            public List<string> idles               =   new List<string>();
            public List<string> moves               =   new List<string>();
            public List<string> norm_bowshots       =   new List<string>();
            public List<string> norm_magicshots     =   new List<string>();
            public List<string> norm_pierces        =   new List<string>();
            public List<string> norm_swings         =   new List<string>();
            public List<string> skill_pierces       =   new List<string>();
            public List<string> wins                =   new List<string>();

        }

        public sAni Ani                             =   new sAni();        
        public string Arms                          =   string.Empty;
        public string Base                          =   string.Empty;
        public string Category                      =   string.Empty;
        /// <summary>
        /// Stays -1 when the Index attribute is absent or empty, and the entry is still stored
        /// under key -1.
        /// </summary>
        public int Index                            =   -1;
        public string Name                          =   string.Empty;        
       

    }

    private static TGCharracesTable _instance;

    private Dictionary<int, CharRace> m_CharRaces = new Dictionary<int, CharRace>();

    public TGCharracesTable()
    {
        LoadTable();
    }

    public static TGCharracesTable Instance
    {
        get
        {
            // The first read builds the table, and the constructor loads the resource during that
            // read.
            if (_instance == null)
            {
                _instance = new TGCharracesTable();   
            }
            return _instance;
        }
    }

    /// <summary>
    /// Returns the live dictionary rather than a copy, so changes made by callers alter the loaded
    /// table.
    /// </summary>
    public Dictionary<int, CharRace> CharRaces
    {
        get { return m_CharRaces; }
    }

    /// <summary>
    /// Checks the key first so a missing index logs a message and yields null instead of throwing;
    /// callers must handle null.
    /// </summary>
    public CharRace GetCharRace(int Index)
    {
        if (!m_CharRaces.ContainsKey(Index))
        {
            Debug.Log("Can not find CharRace : " + Index);
            return null;
        }
        return m_CharRaces[Index];
    }
    
    /// <summary>
    /// Adds into the existing dictionary. Calling it again on a loaded table therefore hits indices
    /// that are already present, and Add throws ArgumentException.
    /// </summary>
    public void LoadTable()
    {
        TextAsset resourceObject = TGLoader.Load( "Table/charraces", "txt" ) as TextAsset;
        XmlDocument xmlDoc = TGXmlReader.loadXml(resourceObject);
        // Only direct children of the root that are named CharRace are read; every other element
        // is ignored.
        foreach (XmlNode Item in xmlDoc.DocumentElement.ChildNodes)
        {
            if (Item.Name == "CharRace")
            {
                CharRace tmp = new CharRace();
                if( Item.Attributes["Index"] != null)
                {
                    // Convert.ToInt32 turns "12" into 12 but throws FormatException on text such
                    // as "abc".
                    tmp.Index = Item.Attributes["Index"].Value !=null && Item.Attributes["Index"].Value != string.Empty ? Convert.ToInt32( Item.Attributes["Index"].Value) : -1;
                }
                if (Item.Attributes["Name"] != null)
                {
                    tmp.Name = Item.Attributes["Name"].Value;
                }
            


                // Children other than Ani, Arms, Base and Category are skipped. A repeated Arms,
                // Base or Category keeps the last value, and a repeated Ani replaces the whole
                // earlier set.
                foreach (XmlNode Node in Item.ChildNodes)
                {
                    if (Node.Name == "Ani")
                    {
                        CharRace.sAni tmpAni = new CharRace.sAni();
                        // Unrecognised animation tags are ignored, so a misspelt tag silently
                        // drops its name.
                        foreach (XmlNode AniNode in Node.ChildNodes)
                        {
                            if (AniNode.Name == "cast_buff"){
                                tmpAni.cast_buffs.Add( AniNode.InnerText );
                            }
                            else if (AniNode.Name == "disabled"){
                                tmpAni.disableds.Add(AniNode.InnerText);
                            }
                            else if (AniNode.Name == "hit"){
                                tmpAni.hits.Add(AniNode.InnerText);
                            }
                            else if (AniNode.Name == "idle"){
                                tmpAni.idles.Add( AniNode.InnerText );
                            }
                            else if (AniNode.Name == "move"){
                                tmpAni.moves.Add(AniNode.InnerText);
                            }
                            else if (AniNode.Name == "norm_bowshot"){
                                tmpAni.norm_bowshots.Add(AniNode.InnerText);
                            }
                            else if (AniNode.Name == "norm_magicshot"){
                                tmpAni.norm_magicshots.Add(AniNode.InnerText);
                            }
                            else if (AniNode.Name == "norm_pierce"){
                                tmpAni.norm_pierces.Add(AniNode.InnerText);
                            }
                            else if (AniNode.Name == "norm_swing"){
                                tmpAni.norm_swings.Add(AniNode.InnerText);
                            }
                            else if (AniNode.Name == "skill_pierce"){
                                tmpAni.skill_pierces.Add(AniNode.InnerText);
                            }
                            else if (AniNode.Name == "win"){
                                tmpAni.wins.Add(AniNode.InnerText);
                            }
                        }
                        tmp.Ani = tmpAni;
                    }
                    else if (Node.Name == "Arms"){
                        tmp.Arms = Node.InnerText;
                    }
                    else if (Node.Name == "Base"){
                        tmp.Base = Node.InnerText;
                    }
                    else if (Node.Name == "Category"){
                        tmp.Category = Node.InnerText;
                    }
                }
                // Throws if the index is already present, including when two entries both lack an
                // Index and so both fall back to -1.
                m_CharRaces.Add(tmp.Index, tmp);
            }
        }
    }

    Vector2 GetVector2(string data)
    {
        string[] val = data.Split(',');
        Vector2 tmp = new Vector2((float)Convert.ToDouble(val[0]), val.Length > 1 && val[1] != string.Empty ? (float)Convert.ToDouble(val[1]) : 1);
        return tmp;
    }
    Vector3 GetVector3(string data)
    {
        string[] val = data.Split(',');
        // Uses the same defaulting rule as GetVector2, so "3,,4" gives (3, 1, 4) and "3" gives (3,
        // 1, 1).
        Vector3 tmp = new Vector3((float)Convert.ToDouble(val[0]), val.Length > 1 && val[1] != string.Empty ? (float)Convert.ToDouble(val[1]) : 1, val.Length > 2 && val[2] != string.Empty ? (float)Convert.ToDouble(val[2]) : 1 );
        return tmp;
    }
    Vector4 GetVector4(string data)
    {
        string[] val = data.Split(',');
        // Fills each missing or empty component after the first with 1, so "0,2" gives (0, 2, 1,
        // 1).
        Vector4 tmp = new Vector4((float)Convert.ToDouble(val[0]), val.Length > 1 && val[1] != string.Empty ? (float)Convert.ToDouble(val[1]) : 1, val.Length > 2 && val[2] != string.Empty ? (float)Convert.ToDouble(val[2]) : 1, val.Length > 3 && val[3] != string.Empty ? (float)Convert.ToDouble(val[3]) : 1);
        return tmp;
    }
}
