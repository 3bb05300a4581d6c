/*
 * Loads the charbonus table, an XML list of CharBonus records, into a dictionary keyed by each
 * record's Index and answers lookups from it. The first read of Instance runs the constructor,
 * which calls LoadTable, and later reads return that same object, so the dictionary is already
 * filled when GetCharBonus or CharBonuss are reached through it. LoadTable turns attributes and
 * stat child elements into integer fields and leaves -1 wherever a value is absent or empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

// CharBonus
public class TGCharbonusTable
{
    /// <summary>
    /// One parsed record; every number starts at -1, and an empty value in the table also gives -1,
    /// so a stored -1 cannot be told apart from a stat that was never given.
    /// </summary>
    public class CharBonus
    {
        public int ACTMax = -1;
        public int ACTMin = -1;
        public int ATK = -1; // 공격
        public int DEF = -1; // 방어
        public int DEX = -1; // 숙련도
        public int HP = -1; // 생명력
        public int Index = -1; // 인덱스
        public int MAG = -1; // 마력
        public string Name = string.Empty; // 이름
        public int REP = -1; // 평판
        public int RES = -1; // 저항

    }


    #region TGInstanceProcessor
    private static TGCharbonusTable _instance;
    /// <summary>
    /// Loading runs inside the constructor, so each new object reads the table into its own
    /// dictionary; the Instance getter constructs only once.
    /// </summary>
    public TGCharbonusTable()
    {
        LoadTable();
    }
    public static TGCharbonusTable Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TGCharbonusTable();
            }

            return _instance;
        }
    }
    #endregion

    Dictionary<int, CharBonus> m_CharBonuss = new Dictionary<int, CharBonus>();
    public Dictionary<int, CharBonus> CharBonuss
    {
        get { return m_CharBonuss; }
    }

    /// <summary>
    /// Returns the record for Index, or logs a message and returns null when no record has that
    /// key, so callers must check for null.
    /// </summary>
    public CharBonus GetCharBonus(int Index)
    {
        if (!m_CharBonuss.ContainsKey(Index))
        {
            Debug.Log("Can not find CharBonus : " + Index.ToString());
            return null;
        }
        return m_CharBonuss[Index];
    }


    public void LoadTable()
    {
        TextAsset txtAsset = TGLoader.Load("Table/charbonus", "txt") as TextAsset;
        XmlDocument doc = TGXmlReader.loadXml(txtAsset);
        foreach (XmlNode node1 in doc.DocumentElement.ChildNodes)
        {
            if (node1.Name == "CharBonus")
            {
                CharBonus item = new CharBonus();
                // A missing Index attribute keeps -1 and an empty one sets -1; non-numeric text
                // makes Convert.ToInt32 throw a FormatException and ends the load.
                if (node1.Attributes["Index"] != null)
                       item.Index = (node1.Attributes["Index"].Value != null && node1.Attributes["Index"].Value != string.Empty) ? Convert.ToInt32(node1.Attributes["Index"].Value) : -1;

                if (node1.Attributes["Name"] != null)
                       item.Name = node1.Attributes["Name"].Value;



                // Stat elements are matched by exact, case-sensitive name and unknown ones are
                // ignored; a stat given twice keeps its last value, so <ATK>12</ATK> sets ATK to
                // 12 while <ATK/> sets it to -1.
                foreach (XmlNode node2 in node1.ChildNodes)
                {
                    if (node2.Name == "ACTMax")
                           item.ACTMax = (node2.InnerText != null && node2.InnerText != string.Empty) ? Convert.ToInt32(node2.InnerText) : -1;

                    else if (node2.Name == "ACTMin")
                           item.ACTMin = (node2.InnerText != null && node2.InnerText != string.Empty) ? Convert.ToInt32(node2.InnerText) : -1;

                    else if (node2.Name == "ATK")
                           item.ATK = (node2.InnerText != null && node2.InnerText != string.Empty) ? Convert.ToInt32(node2.InnerText) : -1;

                    else if (node2.Name == "DEF")
                           item.DEF = (node2.InnerText != null && node2.InnerText != string.Empty) ? Convert.ToInt32(node2.InnerText) : -1;

                    else if (node2.Name == "DEX")
                           item.DEX = (node2.InnerText != null && node2.InnerText != string.Empty) ? Convert.ToInt32(node2.InnerText) : -1;

                    else if (node2.Name == "HP")
                           item.HP = (node2.InnerText != null && node2.InnerText != string.Empty) ? Convert.ToInt32(node2.InnerText) : -1;

                    else if (node2.Name == "MAG")
                           item.MAG = (node2.InnerText != null && node2.InnerText != string.Empty) ? Convert.ToInt32(node2.InnerText) : -1;

                    else if (node2.Name == "REP")
                           item.REP = (node2.InnerText != null && node2.InnerText != string.Empty) ? Convert.ToInt32(node2.InnerText) : -1;

                    else if (node2.Name == "RES")
                           item.RES = (node2.InnerText != null && node2.InnerText != string.Empty) ? Convert.ToInt32(node2.InnerText) : -1;

                }

                // Two records with the same Index, including two with no Index (both -1), make
                // Dictionary.Add throw an ArgumentException, and the records read before that stay
                // in the dictionary.
                m_CharBonuss.Add(item.Index, item);
            }
        }
    }


    private Vector2 GetVector2(string data)
    {
        string[] d = data.Split(',');
        Vector2 v = new Vector2((float)Convert.ToDouble(d[0]), (d.Length > 1 && d[1] != string.Empty) ? (float)Convert.ToDouble(d[1]) : 1);
        return v;
    }
    /// <summary>
    /// Same fallback over three parts: "3,,4" gives (3, 1, 4), and parts past the third are
    /// ignored.
    /// </summary>
    private Vector3 GetVector3(string data)
    {
        string[] d = data.Split(',');
        Vector3 v = new Vector3((float)Convert.ToDouble(d[0]), (d.Length > 1 && d[1] != string.Empty) ? (float)Convert.ToDouble(d[1]) : 1, (d.Length > 2 && d[2] != string.Empty) ? (float)Convert.ToDouble(d[2]) : 1);
        return v;
    }
    /// <summary>
    /// Four-part form, where each of the last three parts falls back to 1, so "0,0" gives (0, 0, 1,
    /// 1).
    /// </summary>
    private Vector4 GetVector4(string data)
    {
        string[] d = data.Split(',');
        Vector4 v = new Vector4((float)Convert.ToDouble(d[0]), (d.Length > 1 && d[1] != string.Empty) ? (float)Convert.ToDouble(d[1]) : 1, (d.Length > 2 && d[2] != string.Empty) ? (float)Convert.ToDouble(d[2]) : 1, (d.Length > 3 && d[3] != string.Empty) ? (float)Convert.ToDouble(d[3]) : 1);
        return v;
    }
}
