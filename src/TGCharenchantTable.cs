/*
 * Loads the charenchant table into a dictionary of CharEnchant records keyed by Index; it is built
 * once, when Instance is first read, and then served by GetCharEnchant. Each record carries Index
 * and Name attributes plus two nested groups: a StatBonuses block of integer stats and a Tokens
 * block of Item and Quant pairs. LoadTable builds each group in a fresh object while walking its
 * child elements and then assigns that object to the record, so any field left unset stays at -1.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

// CharEnchant
public class TGCharenchantTable
{
    /// <summary>
    /// Defaults stay usable when the table omits a group: StatBonuses is an all -1 object and
    /// Tokens holds an empty list, so neither is null.
    /// </summary>
    public class CharEnchant
    {
        public int Index = -1; // 인덱스
        public string Name = string.Empty; // 이름

        public class sStatBonuses{
            public int ACTMax = -1;
            public int ACTMin = -1;
            public int ATK = -1; // 공격
            public int DEF = -1; // 방어
            public int DEX = -1; // 숙련도
            public int HP = -1; // 생명력
            public int MAG = -1; // 마력
            public int REP = -1; // 평판
            public int RES = -1; // 저항

        }
        public sStatBonuses StatBonuses = new sStatBonuses();

        public class sTokens{
            public class sToken{
                public int Item = -1; // 재료아이템
                public int Quant = -1; // 수량

            }
            /// <summary>
            /// Entries keep the order of their Token elements and are never merged, so the same
            /// Item listed twice gives two entries.
            /// </summary>
            public List<sToken> Tokens = new List<sToken>();
        }
        public sTokens Tokens = new sTokens();
    }


    #region TGInstanceProcessor
    private static TGCharenchantTable _instance;
    /// <summary>
    /// Construction loads the table, so the first Instance read pays the parsing cost and later
    /// reads reuse the filled dictionary.
    /// </summary>
    public TGCharenchantTable()
    {
        LoadTable();
    }
    public static TGCharenchantTable Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TGCharenchantTable();
            }

            return _instance;
        }
    }
    #endregion

    Dictionary<int, CharEnchant> m_CharEnchants = new Dictionary<int, CharEnchant>();
    public Dictionary<int, CharEnchant> CharEnchants
    {
        get { return m_CharEnchants; }
    }

    /// <summary>
    /// An unknown Index is logged and gives null instead of throwing.
    /// </summary>
    public CharEnchant GetCharEnchant(int Index)
    {
        if (!m_CharEnchants.ContainsKey(Index))
        {
            Debug.Log("Can not find CharEnchant : " + Index.ToString());
            return null;
        }
        return m_CharEnchants[Index];
    }


    public void LoadTable()
    {
        TextAsset txtAsset = TGLoader.Load("Table/charenchant", "txt") as TextAsset;
        XmlDocument doc = TGXmlReader.loadXml(txtAsset);
        foreach (XmlNode node1 in doc.DocumentElement.ChildNodes)
        {
            if (node1.Name == "CharEnchant")
            {
                CharEnchant item = new CharEnchant();
                // A missing Index keeps -1 and an empty one sets -1; non-numeric text makes
                // Convert.ToInt32 throw and ends the load.
                if (node1.Attributes["Index"] != null)
                       item.Index = (node1.Attributes["Index"].Value != null && node1.Attributes["Index"].Value != string.Empty) ? Convert.ToInt32(node1.Attributes["Index"].Value) : -1;

                if (node1.Attributes["Name"] != null)
                       item.Name = node1.Attributes["Name"].Value;



                foreach (XmlNode node2 in node1.ChildNodes)
                {
                    // Group elements may come in any order; if StatBonuses appears twice, the
                    // second replaces the first whole, because a new object is built each time.
                    if (node2.Name == "StatBonuses")
                    {
                        CharEnchant.sStatBonuses temp = new CharEnchant.sStatBonuses();
                        foreach (XmlNode temp_node in node2.ChildNodes)
                        {

                            // Stats are matched by exact name; for example
                            // <StatBonuses><HP>50</HP></StatBonuses> leaves every stat at -1
                            // except HP, which becomes 50.
                            if (temp_node.Name == "ACTMax")
                                   temp.ACTMax = (temp_node.InnerText != null && temp_node.InnerText != string.Empty) ? Convert.ToInt32(temp_node.InnerText) : -1;

                            else if (temp_node.Name == "ACTMin")
                                   temp.ACTMin = (temp_node.InnerText != null && temp_node.InnerText != string.Empty) ? Convert.ToInt32(temp_node.InnerText) : -1;

                            else if (temp_node.Name == "ATK")
                                   temp.ATK = (temp_node.InnerText != null && temp_node.InnerText != string.Empty) ? Convert.ToInt32(temp_node.InnerText) : -1;

                            else if (temp_node.Name == "DEF")
                                   temp.DEF = (temp_node.InnerText != null && temp_node.InnerText != string.Empty) ? Convert.ToInt32(temp_node.InnerText) : -1;

                            else if (temp_node.Name == "DEX")
                                   temp.DEX = (temp_node.InnerText != null && temp_node.InnerText != string.Empty) ? Convert.ToInt32(temp_node.InnerText) : -1;

                            else if (temp_node.Name == "HP")
                                   temp.HP = (temp_node.InnerText != null && temp_node.InnerText != string.Empty) ? Convert.ToInt32(temp_node.InnerText) : -1;

                            else if (temp_node.Name == "MAG")
                                   temp.MAG = (temp_node.InnerText != null && temp_node.InnerText != string.Empty) ? Convert.ToInt32(temp_node.InnerText) : -1;

                            else if (temp_node.Name == "REP")
                                   temp.REP = (temp_node.InnerText != null && temp_node.InnerText != string.Empty) ? Convert.ToInt32(temp_node.InnerText) : -1;

                            else if (temp_node.Name == "RES")
                                   temp.RES = (temp_node.InnerText != null && temp_node.InnerText != string.Empty) ? Convert.ToInt32(temp_node.InnerText) : -1;

                        }
                        item.StatBonuses = temp;
                    }

                    else if (node2.Name == "Tokens")
                    {
                        // Tokens is also rebuilt from scratch, so a second Tokens element discards
                        // the first list instead of extending it, and children not named Token are
                        // skipped.
                        CharEnchant.sTokens temp = new CharEnchant.sTokens();
                        foreach (XmlNode temp_node in node2.ChildNodes)
                        {
                            if (temp_node.Name == "Token")
                            {
                                CharEnchant.sTokens.sToken temp_Token = new CharEnchant.sTokens.sToken();
                                // Item and Quant are attributes, not child elements; a Token
                                // without one keeps -1 for it, so <Token Item="7"/> gives Item 7
                                // and Quant -1.
                                if (temp_node.Attributes["Item"] != null)
                                       temp_Token.Item = (temp_node.Attributes["Item"].Value != null && temp_node.Attributes["Item"].Value != string.Empty) ? Convert.ToInt32(temp_node.Attributes["Item"].Value) : -1;

                                if (temp_node.Attributes["Quant"] != null)
                                       temp_Token.Quant = (temp_node.Attributes["Quant"].Value != null && temp_node.Attributes["Quant"].Value != string.Empty) ? Convert.ToInt32(temp_node.Attributes["Quant"].Value) : -1;


                                // Added even when both attributes are missing, so an empty
                                // <Token/> becomes an entry of -1 and -1.
                                temp.Tokens.Add(temp_Token);
                            }
                        }
                        item.Tokens = temp;
                    }

                }

                // Duplicate Index values, including several records with no Index, make
                // Dictionary.Add throw an ArgumentException; earlier records stay loaded and later
                // ones are never read.
                m_CharEnchants.Add(item.Index, item);
            }
        }
    }


    /// <summary>
    /// Splits on commas; the first part must be present and numeric, and a missing or empty second
    /// part becomes 1, so "4" gives (4, 1).
    /// </summary>
    private Vector2 GetVector2(string data)
    {
        string[] d = data.Split(',');
        Vector2 v = new Vector2((float)Convert.ToDouble(d[0]), (d.Length > 1 && d[1] != string.Empty) ? (float)Convert.ToDouble(d[1]) : 1);
        return v;
    }
    /// <summary>
    /// Three-part form with the same fallback: "1,2" gives (1, 2, 1).
    /// </summary>
    private Vector3 GetVector3(string data)
    {
        string[] d = data.Split(',');
        Vector3 v = new Vector3((float)Convert.ToDouble(d[0]), (d.Length > 1 && d[1] != string.Empty) ? (float)Convert.ToDouble(d[1]) : 1, (d.Length > 2 && d[2] != string.Empty) ? (float)Convert.ToDouble(d[2]) : 1);
        return v;
    }
    private Vector4 GetVector4(string data)
    {
        string[] d = data.Split(',');
        Vector4 v = new Vector4((float)Convert.ToDouble(d[0]), (d.Length > 1 && d[1] != string.Empty) ? (float)Convert.ToDouble(d[1]) : 1, (d.Length > 2 && d[2] != string.Empty) ? (float)Convert.ToDouble(d[2]) : 1, (d.Length > 3 && d[3] != string.Empty) ? (float)Convert.ToDouble(d[3]) : 1);
        return v;
    }
}
