/*
 * Reads character records from XML text assets into a list, then indexes them by their Index value
 * for lookup. PopulateDataTable clears the list, loads the base asset "Table/advchars" and then
 * "Table/advchars_1", "Table/advchars_2" and so on until one is missing, passing each to
 * LoadAsset, which appends one ADVCharacter per matching XML element. PopulateDataTable never
 * touches the dictionary, so ResetDictionary has to run after it before GetADVCharacter or
 * ADVCharacters reflect the new data. The static Instance refers to whichever table object was
 * constructed last.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml;
using UnityEngine;

public class TGAdvcharsTable : TGTableBase
{
    /// <summary>
    /// Stays null until a table is constructed; each constructor call replaces it.
    /// </summary>
    private static TGAdvcharsTable _instance = null;
    /// <summary>
    /// Filled by LoadAsset in load order: the base file first, then the numbered files in ascending
    /// order. It can hold several entries with the same Index, and edits to it reach the dictionary
    /// only through ResetDictionary.
    /// </summary>
    public List<ADVCharacter> m_ADVCharacters = new List<ADVCharacter>();
    /// <summary>
    /// Keyed by Index and built only by ResetDictionary, which keeps the first list entry for each
    /// key.
    /// </summary>
    private Dictionary<int, ADVCharacter> m_ADVCharactersDict = new Dictionary<int, ADVCharacter>();

    public TGAdvcharsTable()
    {
        // Every construction overwrites the static reference, so Instance points at the newest
        // table even if older ones are still held elsewhere.
        TGAdvcharsTable._instance = this;
    }

    public static TGAdvcharsTable Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Hands out the live dictionary rather than a copy, so changes made through it affect
    /// GetADVCharacter until the next ResetDictionary rebuilds it.
    /// </summary>
    public Dictionary<int, ADVCharacter> ADVCharacters
    {
        get
        {
            return m_ADVCharactersDict;
        }
    }

    /// <summary>
    /// Looks up the dictionary only, so it returns null both for an unknown Index and for any Index
    /// loaded since the last ResetDictionary.
    /// </summary>
    public ADVCharacter GetADVCharacter(int Index)
    {
        ADVCharacter m;
        if (!this.m_ADVCharactersDict.TryGetValue(Index, out m))
        {
            return null;
        }
        return m;
    }

    public override void ResetDictionary()
    {
        // Clearing first keeps entries removed from the list from lingering in the lookup.
        this.m_ADVCharactersDict.Clear();
        foreach (ADVCharacter m in m_ADVCharacters)
        {
            // The check keeps the first entry per Index in list order and avoids the exception
            // Dictionary.Add throws on a repeated key. If the base file and advchars_1 both define
            // Index 5, the base file's record wins.
            if (!this.m_ADVCharactersDict.ContainsKey(m.Index))
            {
                this.m_ADVCharactersDict.Add(m.Index, m);
            }
        }
    }

    public override void PopulateDataTable()
    {
        // Clearing here makes a second call replace the loaded data instead of appending a
        // duplicate set.
        this.m_ADVCharacters.Clear();
        UnityEngine.Object obj = TGLoader.Load("Table/advchars", "txt");
        // The base file is optional: if it is absent, the numbered files are still tried.
        if (obj)
        {
            LoadAsset(obj as TextAsset);
        }
        // Numbering starts at 1 and must be unbroken. With advchars_1, advchars_2 and advchars_4
        // present, the loop stops at the missing advchars_3, and advchars_4 is never read.
        int i = 1;
        while (true)
        {
            obj = TGLoader.Load("Table/advchars_" + i.ToString(), "txt");
            if (obj == null)
            {
                break;
            }
            LoadAsset(obj as TextAsset);
            i++;
        }
    }

    private void LoadAsset(TextAsset xmlTextAsset)
    {
        // Only direct children of the root element are examined, and element names are compared
        // case-sensitively. Any element not named ADVCharacter is skipped.
        XmlDocument doc = TGXmlReader.loadXml(xmlTextAsset);
        foreach (XmlNode localXmlNode1 in doc.DocumentElement.ChildNodes)
        {
            if (localXmlNode1.Name.Equals("ADVCharacter"))
            {
                // A new record starts from its field defaults: Index -1, empty Name and Prefab,
                // and a Coods whose numbers are all -1. Attributes the XML omits keep those
                // values.
                ADVCharacter aDV = new ADVCharacter();
                if (localXmlNode1.Attributes["Index"] != null)
                {
                    // The -1 only survives when parsing succeeds. int.TryParse writes 0 to its out
                    // argument on failure, so Index="abc" yields 0, while a missing Index
                    // attribute leaves -1. Every numeric attribute below follows the same rule.
                    aDV.Index = -1;
                    int.TryParse((localXmlNode1.Attributes["Index"].Value != null ? localXmlNode1.Attributes["Index"].Value : "-1"), out aDV.Index);
                }
                if (localXmlNode1.Attributes["Name"] != null)
                {
                    aDV.Name = localXmlNode1.Attributes["Name"].Value;
                }
                if (localXmlNode1.Attributes["Prefab"] != null)
                {
                    aDV.Prefab = localXmlNode1.Attributes["Prefab"].Value;
                }
                // Only children named Coods are read. Each one builds a fresh sCoods, so if a
                // character has two Coods elements, the assignment below leaves only the last.
                foreach (XmlNode localXmlNode2 in localXmlNode1.ChildNodes)
                {
                    if (localXmlNode2.Name.Equals("Coods"))
                    {
                        // Groups the Coods element does not contain keep this object's -1
                        // defaults. If a group element such as DialogUI appears twice, the later
                        // one replaces the earlier one.
                        ADVCharacter.sCoods sCood_ = new ADVCharacter.sCoods();
                        foreach (XmlNode localXmlNode3 in localXmlNode2.ChildNodes)
                        {
                            if (localXmlNode3.Name.Equals("DialogUI"))
                            {
                                // For example, <DialogUI X="12" /> gives X = 12 and Y = -1, and
                                // X="1.5" gives X = 0 because it is not an integer string.
                                ADVCharacter.sCoods.sDialogUI sDialogUI_ = new ADVCharacter.sCoods.sDialogUI();
                                if (localXmlNode3.Attributes["X"] != null)
                                {
                                    sDialogUI_.X = -1;
                                    int.TryParse((localXmlNode3.Attributes["X"].Value != null ? localXmlNode3.Attributes["X"].Value : "-1"), out sDialogUI_.X);
                                }
                                if (localXmlNode3.Attributes["Y"] != null)
                                {
                                    sDialogUI_.Y = -1;
                                    int.TryParse((localXmlNode3.Attributes["Y"].Value != null ? localXmlNode3.Attributes["Y"].Value : "-1"), out sDialogUI_.Y);
                                }
                                sCood_.DialogUI = sDialogUI_;
                            }
                            else if (localXmlNode3.Name.Equals("Emoticon"))
                            {
                                ADVCharacter.sCoods.sEmoticon sEmoticon_ = new ADVCharacter.sCoods.sEmoticon();
                                if (localXmlNode3.Attributes["X"] != null)
                                {
                                    sEmoticon_.X = -1;
                                    int.TryParse((localXmlNode3.Attributes["X"].Value != null ? localXmlNode3.Attributes["X"].Value : "-1"), out sEmoticon_.X);
                                }
                                if (localXmlNode3.Attributes["Y"] != null)
                                {
                                    sEmoticon_.Y = -1;
                                    int.TryParse((localXmlNode3.Attributes["Y"].Value != null ? localXmlNode3.Attributes["Y"].Value : "-1"), out sEmoticon_.Y);
                                }
                                sCood_.Emoticon = sEmoticon_;
                            }
                            else if (localXmlNode3.Name.Equals("FaceFocusUI"))
                            {
                                ADVCharacter.sCoods.sFaceFocusUI sFaceFocusUI_ = new ADVCharacter.sCoods.sFaceFocusUI();
                                if (localXmlNode3.Attributes["X"] != null)
                                {
                                    sFaceFocusUI_.X = -1;
                                    int.TryParse((localXmlNode3.Attributes["X"].Value != null ? localXmlNode3.Attributes["X"].Value : "-1"), out sFaceFocusUI_.X);
                                }
                                if (localXmlNode3.Attributes["Y"] != null)
                                {
                                    sFaceFocusUI_.Y = -1;
                                    int.TryParse((localXmlNode3.Attributes["Y"].Value != null ? localXmlNode3.Attributes["Y"].Value : "-1"), out sFaceFocusUI_.Y);
                                }
                                sCood_.FaceFocusUI = sFaceFocusUI_;
                            }
                            else if (localXmlNode3.Name.Equals("FaceSize"))
                            {
                                ADVCharacter.sCoods.sFaceSize sFaceSize_ = new ADVCharacter.sCoods.sFaceSize();
                                if (localXmlNode3.Attributes["X"] != null)
                                {
                                    sFaceSize_.X = -1;
                                    int.TryParse((localXmlNode3.Attributes["X"].Value != null ? localXmlNode3.Attributes["X"].Value : "-1"), out sFaceSize_.X);
                                }
                                if (localXmlNode3.Attributes["Y"] != null)
                                {
                                    sFaceSize_.Y = -1;
                                    int.TryParse((localXmlNode3.Attributes["Y"].Value != null ? localXmlNode3.Attributes["Y"].Value : "-1"), out sFaceSize_.Y);
                                }
                                sCood_.FaceSize = sFaceSize_;
                            }
                            else if (localXmlNode3.Name.Equals("Facial"))
                            {
                                ADVCharacter.sCoods.sFacial sFacial_ = new ADVCharacter.sCoods.sFacial();
                                if (localXmlNode3.Attributes["X"] != null)
                                {
                                    sFacial_.X = -1;
                                    int.TryParse((localXmlNode3.Attributes["X"].Value != null ? localXmlNode3.Attributes["X"].Value : "-1"), out sFacial_.X);
                                }
                                if (localXmlNode3.Attributes["Y"] != null)
                                {
                                    sFacial_.Y = -1;
                                    int.TryParse((localXmlNode3.Attributes["Y"].Value != null ? localXmlNode3.Attributes["Y"].Value : "-1"), out sFacial_.Y);
                                }
                                sCood_.Facial = sFacial_;
                            }
                            else if (localXmlNode3.Name.Equals("INFOMain"))
                            {
                                ADVCharacter.sCoods.sINFOMain sINFOMain_ = new ADVCharacter.sCoods.sINFOMain();
                                if (localXmlNode3.Attributes["X"] != null)
                                {
                                    sINFOMain_.X = -1;
                                    int.TryParse((localXmlNode3.Attributes["X"].Value != null ? localXmlNode3.Attributes["X"].Value : "-1"), out sINFOMain_.X);
                                }
                                if (localXmlNode3.Attributes["Y"] != null)
                                {
                                    sINFOMain_.Y = -1;
                                    int.TryParse((localXmlNode3.Attributes["Y"].Value != null ? localXmlNode3.Attributes["Y"].Value : "-1"), out sINFOMain_.Y);
                                }
                                sCood_.INFOMain = sINFOMain_;
                            }
                            else if (localXmlNode3.Name.Equals("INFOPreview"))
                            {
                                // INFOPreview is the only group that reads a third attribute,
                                // SIZE, with the same missing-gives-minus-one and
                                // unparsable-gives-zero behaviour as X and Y.
                                ADVCharacter.sCoods.sINFOPreview sINFOPreview_ = new ADVCharacter.sCoods.sINFOPreview();
                                if (localXmlNode3.Attributes["SIZE"] != null)
                                {
                                    sINFOPreview_.SIZE = -1;
                                    int.TryParse((localXmlNode3.Attributes["SIZE"].Value != null ? localXmlNode3.Attributes["SIZE"].Value : "-1"), out sINFOPreview_.SIZE);
                                }
                                if (localXmlNode3.Attributes["X"] != null)
                                {
                                    sINFOPreview_.X = -1;
                                    int.TryParse((localXmlNode3.Attributes["X"].Value != null ? localXmlNode3.Attributes["X"].Value : "-1"), out sINFOPreview_.X);
                                }
                                if (localXmlNode3.Attributes["Y"] != null)
                                {
                                    sINFOPreview_.Y = -1;
                                    int.TryParse((localXmlNode3.Attributes["Y"].Value != null ? localXmlNode3.Attributes["Y"].Value : "-1"), out sINFOPreview_.Y);
                                }
                                sCood_.INFOPreview = sINFOPreview_;
                            }
                            else if (localXmlNode3.Name.Equals("NormalUI"))
                            {
                                ADVCharacter.sCoods.sNormalUI sNormalUI_ = new ADVCharacter.sCoods.sNormalUI();
                                if (localXmlNode3.Attributes["X"] != null)
                                {
                                    sNormalUI_.X = -1;
                                    int.TryParse((localXmlNode3.Attributes["X"].Value != null ? localXmlNode3.Attributes["X"].Value : "-1"), out sNormalUI_.X);
                                }
                                if (localXmlNode3.Attributes["Y"] != null)
                                {
                                    sNormalUI_.Y = -1;
                                    int.TryParse((localXmlNode3.Attributes["Y"].Value != null ? localXmlNode3.Attributes["Y"].Value : "-1"), out sNormalUI_.Y);
                                }
                                sCood_.NormalUI = sNormalUI_;
                            }
                        }
                        aDV.Coods = sCood_;
                    }
                }
                // Every ADVCharacter element is appended, even one without an Index attribute.
                // Several such entries all share Index -1, and only the first reaches the
                // dictionary.
                m_ADVCharacters.Add(aDV);
            }
        }
    }

    /// <summary>
    /// Splits on commas and parses the parts with float.Parse, which uses the current culture and
    /// throws if the first part is empty or not a number. A missing or empty second part becomes 1,
    /// so "3" and "3," both give (3, 1). Parts beyond the second are ignored.
    /// </summary>
    private Vector2 GetVector2(string data)
    {
        var dataArray = data.Split(',');
        return new Vector2(
            float.Parse(dataArray[0]),
            dataArray.Length > 1 && !string.IsNullOrEmpty(dataArray[1]) ? float.Parse(dataArray[1]) : 1f
        );
    }

    /// <summary>
    /// Uses the same rules with three parts: "2,,4" gives (2, 1, 4), and "2" gives (2, 1, 1).
    /// </summary>
    private Vector3 GetVector3(string data)
    {
        var dataArray = data.Split(',');
        return new Vector3(
            float.Parse(dataArray[0]),
            dataArray.Length > 1 && !string.IsNullOrEmpty(dataArray[1]) ? float.Parse(dataArray[1]) : 1f,
            dataArray.Length > 2 && !string.IsNullOrEmpty(dataArray[2]) ? float.Parse(dataArray[2]) : 1f
        );
    }

    /// <summary>
    /// Any missing or empty part after the first becomes 1, so "0.5,2" gives (0.5, 2, 1, 1). A
    /// fifth or later part is never parsed.
    /// </summary>
    private Vector4 GetVector4(string data)
    {
        var dataArray = data.Split(',');
        return new Vector4(
            float.Parse(dataArray[0]),
            dataArray.Length > 1 && !string.IsNullOrEmpty(dataArray[1]) ? float.Parse(dataArray[1]) : 1f,
            dataArray.Length > 2 && !string.IsNullOrEmpty(dataArray[2]) ? float.Parse(dataArray[2]) : 1f,
            dataArray.Length > 3 && !string.IsNullOrEmpty(dataArray[3]) ? float.Parse(dataArray[3]) : 1f
        );
    }

    /// <summary>
    /// One record per ADVCharacter element. A value of -1 in its numeric fields means the XML did
    /// not provide that attribute.
    /// </summary>
    [Serializable]
    public class ADVCharacter
    {
        /// <summary>
        /// Initialised here, so a character without a Coods element still exposes every group, with
        /// its numbers left at -1.
        /// </summary>
        public ADVCharacter.sCoods Coods = new ADVCharacter.sCoods();
        public int Index = -1;
        public string Name = string.Empty;
        public string Prefab = string.Empty;

        [Serializable]
        public class sCoods
        {
            /// <summary>
            /// Each group is created up front, so readers never find a null group when the XML
            /// leaves one out.
            /// </summary>
            public ADVCharacter.sCoods.sDialogUI DialogUI = new ADVCharacter.sCoods.sDialogUI();
            public ADVCharacter.sCoods.sEmoticon Emoticon = new ADVCharacter.sCoods.sEmoticon();
            public ADVCharacter.sCoods.sFaceFocusUI FaceFocusUI = new ADVCharacter.sCoods.sFaceFocusUI();
            public ADVCharacter.sCoods.sFaceSize FaceSize = new ADVCharacter.sCoods.sFaceSize();
            public ADVCharacter.sCoods.sFacial Facial = new ADVCharacter.sCoods.sFacial();
            public ADVCharacter.sCoods.sINFOMain INFOMain = new ADVCharacter.sCoods.sINFOMain();
            public ADVCharacter.sCoods.sINFOPreview INFOPreview = new ADVCharacter.sCoods.sINFOPreview();
            public ADVCharacter.sCoods.sNormalUI NormalUI = new ADVCharacter.sCoods.sNormalUI();

            [Serializable]
            public class sDialogUI
            {
                /// <summary>
                /// Stays -1 when the attribute is absent and becomes 0 when it is present but not
                /// an integer.
                /// </summary>
                public int X = -1;
                public int Y = -1;
            }

            [Serializable]
            public class sEmoticon
            {
                public int X = -1;
                public int Y = -1;
            }

            [Serializable]
            public class sFaceFocusUI
            {
                public int X = -1;
                public int Y = -1;
            }

            [Serializable]
            public class sFaceSize
            {
                public int X = -1;
                public int Y = -1;
            }

            [Serializable]
            public class sFacial
            {
                public int X = -1;
                public int Y = -1;
            }

            [Serializable]
            public class sINFOMain
            {
                public int X = -1;
                public int Y = -1;
            }

            [Serializable]
            public class sINFOPreview
            {
                /// <summary>
                /// Filled only from the SIZE attribute of an INFOPreview element and otherwise left
                /// at -1.
                /// </summary>
                public int SIZE = -1;
                public int X = -1;
                public int Y = -1;
            }

            [Serializable]
            public class sNormalUI
            {
                public int X = -1;
                public int Y = -1;
            }
        }
    }
}
