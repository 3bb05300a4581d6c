/*
 * Loads boss adjustment records from XML text assets into nested BossAdj objects and serves
 * lookups by Index. PopulateDataTable clears the list and passes the base asset and each numbered
 * continuation to LoadAsset. LoadAsset walks each BossAdj element and builds nested records for
 * resistances, immunities, phases with their skills and summon grids, and stat modifiers.
 * ResetDictionary must run after loading before GetBossAdj or BossAdjs see the new records. Enum
 * text goes through exact-match helpers that fall back to a default member, while numbers go
 * through TryParse or Parse calls that fail in different ways.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class TGBossadjsTable : TGTableBase
{
    /// <summary>
    /// Holds the most recently constructed table; Instance is null until a constructor has run.
    /// </summary>
    private static TGBossadjsTable _instance;

    public TGBossadjsTable() { _instance = this; }
    public static TGBossadjsTable Instance { get { return _instance; } }

    /// <summary>
    /// Boss Table Parser
    /// </summary>
    [Serializable]
    public class BossAdj
    {
        /* Parsed Class or Enum                */
        /* <BossAdj> Elements                */
        public TGEnums.AITypes AIType;
        /// <summary>
        /// False when the element is absent.
        /// </summary>
        public bool IsStageBoss;
        public TGEnums.BossTileTypes Tile;
        /// <summary>
        /// Read the same way as IsStageBoss. The parser fills Phases whether this is true or false.
        /// </summary>
        public bool UsePhase;
        /// <summary>
        /// Boss Table Parser의 AttrResist 클래스
        /// </summary>
        [Serializable]
        public class sAttrResist
        {
            /// <summary>
            /// One entry per Value child, in document order, so an index into this list follows the
            /// XML order of the Value elements.
            /// </summary>
            public List<float> Values = new List<float>();
        };
        /// <summary>
        /// Boss Table Parser의 Immune 클래스
        /// </summary>
        [Serializable]
        public class sImmune
        {
            /// <summary>
            /// Set independently of Types; a boss can carry both ImmuneAll and a Types list.
            /// </summary>
            public bool ImmuneAll;
            /// <summary>
            /// Duplicate type names are kept, so the same effect can appear twice.
            /// </summary>
            public List<TGEnums.ContEffTypes> Types = new List<TGEnums.ContEffTypes>();
        };
        /// <summary>
        /// Boss Table Parser의 Phase 클래스
        /// </summary>
        [Serializable]
        public class sPhase
        {
            /// <summary>
            /// Left at the enum's default value when the phase has no BossAggroType element;
            /// NormalAggroType behaves the same way.
            /// </summary>
            public TGEnums.RaidAgroType BossAggroType;
            public float ConditionHP;
            public TGEnums.RaidAgroType NormalAggroType;
            /// <summary>
            /// Boss Table Parser의 Active 클래스
            /// </summary>
            [Serializable]
            public class sActive
            {
                public string Ani = string.Empty;
                /// <summary>
                /// -1 when the SkillIndex attribute is absent, 0 when it is present but does not
                /// parse.
                /// </summary>
                public int SkillIndex = -1;
            };
            /// <summary>
            /// Boss Table Parser의 PhaseStart 클래스
            /// </summary>
            [Serializable]
            public class sPhaseStart
            {
                public string Ani = string.Empty;
                /// <summary>
                /// ContEffect and Sound are each -1 when their attribute is absent and 0 when it
                /// does not parse.
                /// </summary>
                public int ContEffect = -1;
                public int Sound = -1;
            };
            /// <summary>
            /// Boss Table Parser의 SummonAIParty 클래스
            /// </summary>
            [Serializable]
            public class sSummonAIParty
            {
                /// <summary>
                /// Boss Table Parser의 SummonAIParty 클래스\Row 클래스
                /// </summary>
                [Serializable]
                public class sRow
                {
                    /// <summary>
                    /// Boss Table Parser의 SummonAIParty 클래스\Row 클래스\Col 클래스
                    /// </summary>
                    [Serializable]
                    public class sCol
                    {
                        public float ADJ;
                        public int Lv = -1;
                        public float Puri;
                        public string StatType = string.Empty;
                        /// <summary>
                        /// Taken from the Col element's own text, not from an attribute; an empty
                        /// Col gives 0, not -1.
                        /// </summary>
                        public int Value = -1;
                    };
                    /* Parsed Class or Enum                */
                    /* <Row> Elements                        */
                    public List<sCol> Cols = new List<sCol>();
                };
                /* Parsed Class or Enum                */
                /* <SummonAIParty> Elements                */
                public List<sRow> Rows = new List<sRow>();
            };
            /// <summary>
            /// Boss Table Parser의 Ultimate 클래스
            /// </summary>
            [Serializable]
            public class sUltimate
            {
                public string Ani = string.Empty;
                public int SkillIndex = -1;
            };
            /* Parsed Class or Enum                */
            public List<sActive> Actives = new List<sActive>();
            
            /// <summary>
            /// -1 when the phase has no ConditionTime element.
            /// </summary>
            public int ConditionTime = -1;
            /// <summary>
            /// Starts as an empty object, as do SummonAIParty and Ultimate, so a phase that omits
            /// these elements still exposes non-null records with -1 and empty-string fields.
            /// </summary>
            public sPhaseStart PhaseStart = new sPhaseStart();
            public sSummonAIParty SummonAIParty = new sSummonAIParty();
            public int SummonEffect = -1;
            public sUltimate Ultimate = new sUltimate();
        };
        /// <summary>
        /// Boss Table Parser의 StatMulties 클래스
        /// </summary>
        [Serializable]
        public class sStatMulties
        {
            /// <summary>
            /// ACT and DPEN are ints while ATK, DEF and HP are floats, so an ACT text of "1.5"
            /// fails to parse and becomes 0.
            /// </summary>
            public int ACT = -1;
            public float ATK;
            public float DEF;
            public int DPEN = -1;
            public float HP;
        };
        /// <summary>
        /// Boss Table Parser의 StatPluses 클래스
        /// </summary>
        [Serializable]
        public class sStatPluses
        {
            /// <summary>
            /// Every field is -1 when its element is absent from StatPluses.
            /// </summary>
            public int CRIT = -1;
            public int CRITBonus = -1;
            public int DAA = -1;
            public int DAR = -1;
        };
        /// <summary>
        /// AttrResist, Immune, StatMulties and StatPluses start as empty objects and are replaced
        /// wholesale when their element appears; a repeated element replaces the earlier one.
        /// </summary>
        public sAttrResist AttrResist = new sAttrResist();
        public sImmune Immune = new sImmune();
        public int Index = -1;
        public int Job = -1;
        public string Name = string.Empty;
        /// <summary>
        /// Each Phase element appends one entry, so phases keep their XML order.
        /// </summary>
        public List<sPhase> Phases = new List<sPhase>();
        /// <summary>
        /// (0, 0) when no Scale element exists, unlike GetVector2, which fills a missing second
        /// component with 1.
        /// </summary>
        public Vector2 Scale = new Vector2(0f, 0f);
        public sStatMulties StatMulties = new sStatMulties();
        public sStatPluses StatPluses = new sStatPluses();
    }
    public List<BossAdj> m_BossAdjs = new List<BossAdj>();

    Dictionary<int, BossAdj> m_BossAdjsDict = new Dictionary<int, BossAdj>();

    /// <summary>
    /// Unmatched text, including differently cased text such as "smart", returns Normal.
    /// </summary>
    private TGEnums.AITypes GetAITypes(string typeString)
    {
        if (typeString.Equals("Normal"))
            return TGEnums.AITypes.Normal;
        if (typeString.Equals("Smart"))
            return TGEnums.AITypes.Smart;
        if (typeString.Equals("Heal"))
            return TGEnums.AITypes.Heal;
        return TGEnums.AITypes.Normal;
    }
    /// <summary>
    /// Exact, case-sensitive matching: "stunned" is not Stunned and falls through to DOT, the same
    /// result as a real "DOT" entry.
    /// </summary>
    private TGEnums.ContEffTypes GetContEffTypes(string typeString)
    {
        if (typeString.Equals("DOT"))
            return TGEnums.ContEffTypes.DOT;
        if (typeString.Equals("Buff"))
            return TGEnums.ContEffTypes.Buff;
        if (typeString.Equals("Stunned"))
            return TGEnums.ContEffTypes.Stunned;
        if (typeString.Equals("Entangle"))
            return TGEnums.ContEffTypes.Entangle;
        if (typeString.Equals("Shield"))
            return TGEnums.ContEffTypes.Shield;
        if (typeString.Equals("Frozen"))
            return TGEnums.ContEffTypes.Frozen;
        if (typeString.Equals("Summon"))
            return TGEnums.ContEffTypes.Summon;
        if (typeString.Equals("Morph"))
            return TGEnums.ContEffTypes.Morph;
        if (typeString.Equals("ModifySkill"))
            return TGEnums.ContEffTypes.ModifySkill;
        if (typeString.Equals("Confusion"))
            return TGEnums.ContEffTypes.Confusion;
        if (typeString.Equals("Silence"))
            return TGEnums.ContEffTypes.Silence;
        if (typeString.Equals("Counter"))
            return TGEnums.ContEffTypes.Counter;
        if (typeString.Equals("Defence"))
            return TGEnums.ContEffTypes.Defence;
        if (typeString.Equals("Fence"))
            return TGEnums.ContEffTypes.Fence;
        if (typeString.Equals("Immune"))
            return TGEnums.ContEffTypes.Immune;
        if (typeString.Equals("AllImmune"))
            return TGEnums.ContEffTypes.AllImmune;
        if (typeString.Equals("Charge"))
            return TGEnums.ContEffTypes.Charge;
        if (typeString.Equals("DotHeal"))
            return TGEnums.ContEffTypes.DotHeal;
        if (typeString.Equals("Taunt"))
            return TGEnums.ContEffTypes.Taunt;
        if (typeString.Equals("BloodSucking"))
            return TGEnums.ContEffTypes.BloodSucking;
        if (typeString.Equals("DOTinfection"))
            return TGEnums.ContEffTypes.DOTinfection;
        if (typeString.Equals("Ignition"))
            return TGEnums.ContEffTypes.Ignition;
        if (typeString.Equals("Chaos"))
            return TGEnums.ContEffTypes.Chaos;
        return TGEnums.ContEffTypes.DOT;
    }
    /// <summary>
    /// Unmatched text returns Default.
    /// </summary>
    private TGEnums.RaidAgroType GetRaidAgroType(string typeString)
    {
        if (typeString.Equals("Default"))
            return TGEnums.RaidAgroType.Default;
        if (typeString.Equals("Sequential"))
            return TGEnums.RaidAgroType.Sequential;
        if (typeString.Equals("Random"))
            return TGEnums.RaidAgroType.Random;
        return TGEnums.RaidAgroType.Default;
    }
    /// <summary>
    /// Unmatched text returns Single.
    /// </summary>
    private TGEnums.BossTileTypes GetBossTileTypes(string typeString)
    {
        if (typeString.Equals("Single"))
            return TGEnums.BossTileTypes.Single;
        if (typeString.Equals("Entireness"))
            return TGEnums.BossTileTypes.Entireness;
        return TGEnums.BossTileTypes.Single;
    }

    public Dictionary<int, BossAdj> BossAdjs { get { return m_BossAdjsDict; } }

    /// <summary>
    /// Returns null for an Index that is not in the map, including before ResetDictionary has run.
    /// </summary>
    public BossAdj GetBossAdj(int Index) { BossAdj ret = null; if (m_BossAdjsDict.TryGetValue(Index, out ret) == false) return null; return ret; }

    /// <summary>
    /// Keeps the first record for each Index in list order and skips later ones. Records from the
    /// base asset therefore win over continuation assets that reuse an Index.
    /// </summary>
    public override void ResetDictionary()
    {
        m_BossAdjsDict.Clear();

        foreach (BossAdj each in m_BossAdjs)
        {
            if (m_BossAdjsDict.ContainsKey(each.Index))
            {
                continue;
            }
            m_BossAdjsDict.Add(each.Index, each);
        }
    }

    public override void PopulateDataTable()
    {
        // Clearing first prevents a second call from doubling the list; the map keeps stale
        // entries until ResetDictionary runs.
        m_BossAdjs.Clear();

        UnityEngine.Object original = TGLoader.Load("Table/bossadjs", "txt");
        // Relies on UnityEngine.Object's bool conversion, so a missing base asset is skipped while
        // the numbered assets are still tried.
        if (original)
        {
            LoadAsset(original as TextAsset);
        }

        //루프 돌면서 다음 테이블 읽기
        for (int i = 1; ; ++i)
        {
            // Loading stops at the first missing number: without bossadjs_2, bossadjs_3 is never
            // read.
            original = TGLoader.Load("Table/bossadjs" + "_" + i, "txt");
            if (original == null)
                break;
            LoadAsset(original as TextAsset);
        }
    }
    /// <summary>
    /// Reads only root children named BossAdj. An exception thrown while parsing leaves the records
    /// appended so far in the list, and it also ends PopulateDataTable, so later assets are not
    /// read.
    /// </summary>
    private void LoadAsset(TextAsset xmlTextAsset)
    {
        XmlDocument xml = TGXmlReader.loadXml(xmlTextAsset);
        XmlElement rootElement = xml.DocumentElement;

        /* Deserialize text to XML document */
        XmlNodeList nodes = rootElement.ChildNodes;

        foreach (XmlNode node in nodes)
        {
            if (node.Name.Equals("BossAdj"))
            {
                /* Instantiate New Element                */
                TGBossadjsTable.BossAdj tempchild_BossAdj = new TGBossadjsTable.BossAdj();
                /* Read Attributes                        */
                if (node.Attributes["Index"] != null)
                {
                    // The -1 written here is overwritten with 0 when the attribute text does not
                    // parse, because int.TryParse always assigns its out argument.
                    tempchild_BossAdj.Index = -1;
                    int.TryParse(node.Attributes["Index"].Value != null ? node.Attributes["Index"].Value : "-1", out tempchild_BossAdj.Index);
                }
                if (node.Attributes["Name"] != null)
                {
                    tempchild_BossAdj.Name = node.Attributes["Name"].Value;
                }
                /* Read Elements                        */
                foreach (XmlNode child_BossAdj in node.ChildNodes)
                {
                    if (child_BossAdj.Name.Equals("AIType"))
                    {
                        tempchild_BossAdj.AIType = GetAITypes(child_BossAdj.InnerText);
                    }
                    else if (child_BossAdj.Name.Equals("AttrResist"))
                    {
                        // Built fresh so values from an earlier AttrResist element are not merged
                        // with this one.
                        TGBossadjsTable.BossAdj.sAttrResist tempAttrResist = new TGBossadjsTable.BossAdj.sAttrResist();
                        foreach (XmlNode subchild_BossAdj in child_BossAdj.ChildNodes)
                        {
                            if (subchild_BossAdj.Name.Equals("Value"))
                            {
                                // Empty text becomes 0, but text such as "abc" makes float.Parse
                                // throw a FormatException. "0.25" reads the same on every device
                                // because the invariant culture is used.
                                tempAttrResist.Values.Add((subchild_BossAdj.InnerText == null || subchild_BossAdj.InnerText.Equals(string.Empty)) ? 0.0f : float.Parse(subchild_BossAdj.InnerText, System.Globalization.CultureInfo.InvariantCulture));
                            }
                        }
                        tempchild_BossAdj.AttrResist = tempAttrResist;
                    }
                    else if (child_BossAdj.Name.Equals("Immune"))
                    {
                        TGBossadjsTable.BossAdj.sImmune tempImmune = new TGBossadjsTable.BossAdj.sImmune();
                        foreach (XmlNode subchild_BossAdj in child_BossAdj.ChildNodes)
                        {
                            if (subchild_BossAdj.Name.Equals("ImmuneAll"))
                            {
                                // The text is upper-cased before comparing, so "true" and "True"
                                // count, while "1" or "yes" give false.
                                tempImmune.ImmuneAll = ((subchild_BossAdj.InnerText.ToUpper().Equals("TRUE")) ? true : false);
                            }
                            else if (subchild_BossAdj.Name.Equals("Type"))
                            {
                                tempImmune.Types.Add(GetContEffTypes(subchild_BossAdj.InnerText));
                            }
                        }
                        tempchild_BossAdj.Immune = tempImmune;
                    }
                    else if (child_BossAdj.Name.Equals("IsStageBoss"))
                    {
                        tempchild_BossAdj.IsStageBoss = ((child_BossAdj.InnerText.ToUpper().Equals("TRUE")) ? true : false);
                    }
                    else if (child_BossAdj.Name.Equals("Job"))
                    {
                        tempchild_BossAdj.Job = -1;
                        // Empty or non-numeric Job text gives 0, not -1.
                        int.TryParse(child_BossAdj.InnerText != null ? child_BossAdj.InnerText : "-1", out tempchild_BossAdj.Job);
                    }
                    else if (child_BossAdj.Name.Equals("Phase"))
                    {
                        // A new sPhase is made for each Phase element and appended once all of its
                        // children are read.
                        TGBossadjsTable.BossAdj.sPhase tempPhase = new TGBossadjsTable.BossAdj.sPhase();
                        foreach (XmlNode subchild_BossAdj in child_BossAdj.ChildNodes)
                        {
                            if (subchild_BossAdj.Name.Equals("Active"))
                            {
                                // Several Active elements are allowed; each one adds an entry to
                                // Actives, in XML order.
                                TGBossadjsTable.BossAdj.sPhase.sActive tempActive = new TGBossadjsTable.BossAdj.sPhase.sActive();
                                if (subchild_BossAdj.Attributes["Ani"] != null)
                                {
                                    tempActive.Ani = subchild_BossAdj.Attributes["Ani"].Value;
                                }
                                if (subchild_BossAdj.Attributes["SkillIndex"] != null)
                                {
                                    tempActive.SkillIndex = -1;
                                    int.TryParse(subchild_BossAdj.Attributes["SkillIndex"].Value != null ? subchild_BossAdj.Attributes["SkillIndex"].Value : "-1", out tempActive.SkillIndex);
                                }
                                /* Read Elements                        */
                                foreach (XmlNode subchild_BossAdj2 in subchild_BossAdj.ChildNodes)
                                {
                                }
                                tempPhase.Actives.Add(tempActive);
                            }
                            else if (subchild_BossAdj.Name.Equals("BossAggroType"))
                            {
                                tempPhase.BossAggroType = GetRaidAgroType(subchild_BossAdj.InnerText);
                            }
                            else if (subchild_BossAdj.Name.Equals("ConditionHP"))
                            {
                                tempPhase.ConditionHP = 0.0f;
                                // Parsed with the invariant culture. Unparsable or absent text
                                // leaves ConditionHP at 0.
                                float.TryParse(subchild_BossAdj.InnerText != null ? subchild_BossAdj.InnerText : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tempPhase.ConditionHP);
                            }
                            else if (subchild_BossAdj.Name.Equals("ConditionTime"))
                            {
                                // Empty or non-numeric text gives 0 rather than -1.
                                tempPhase.ConditionTime = -1;
                                int.TryParse(subchild_BossAdj.InnerText != null ? subchild_BossAdj.InnerText : "-1", out tempPhase.ConditionTime);
                            }
                            else if (subchild_BossAdj.Name.Equals("NormalAggroType"))
                            {
                                tempPhase.NormalAggroType = GetRaidAgroType(subchild_BossAdj.InnerText);
                            }
                            else if (subchild_BossAdj.Name.Equals("PhaseStart"))
                            {
                                // If a phase has more than one PhaseStart, the last one replaces
                                // the earlier ones.
                                TGBossadjsTable.BossAdj.sPhase.sPhaseStart tempPhaseStart = new TGBossadjsTable.BossAdj.sPhase.sPhaseStart();
                                if (subchild_BossAdj.Attributes["Ani"] != null)
                                {
                                    tempPhaseStart.Ani = subchild_BossAdj.Attributes["Ani"].Value;
                                }
                                if (subchild_BossAdj.Attributes["ContEffect"] != null)
                                {
                                    tempPhaseStart.ContEffect = -1;
                                    int.TryParse(subchild_BossAdj.Attributes["ContEffect"].Value != null ? subchild_BossAdj.Attributes["ContEffect"].Value : "-1", out tempPhaseStart.ContEffect);
                                }
                                if (subchild_BossAdj.Attributes["Sound"] != null)
                                {
                                    tempPhaseStart.Sound = -1;
                                    int.TryParse(subchild_BossAdj.Attributes["Sound"].Value != null ? subchild_BossAdj.Attributes["Sound"].Value : "-1", out tempPhaseStart.Sound);
                                }
                                /* Read Elements                        */
                                foreach (XmlNode subchild_BossAdj2 in subchild_BossAdj.ChildNodes)
                                {
                                }
                                tempPhase.PhaseStart = tempPhaseStart;
                            }
                            else if (subchild_BossAdj.Name.Equals("SummonAIParty"))
                            {
                                // Builds a grid of Row elements that hold Col elements and ignores
                                // any other children. Rows need not be the same length: two Rows
                                // with three and two Cols give Rows.Count 2 with Cols counts 3 and
                                // 2.
                                TGBossadjsTable.BossAdj.sPhase.sSummonAIParty tempSummonAIParty = new TGBossadjsTable.BossAdj.sPhase.sSummonAIParty();
                                foreach (XmlNode subchild_BossAdj2 in subchild_BossAdj.ChildNodes)
                                {
                                    if (subchild_BossAdj2.Name.Equals("Row"))
                                    {
                                        TGBossadjsTable.BossAdj.sPhase.sSummonAIParty.sRow tempRow = new TGBossadjsTable.BossAdj.sPhase.sSummonAIParty.sRow();
                                        foreach (XmlNode subchild_BossAdj3 in subchild_BossAdj2.ChildNodes)
                                        {
                                            if (subchild_BossAdj3.Name.Equals("Col"))
                                            {
                                                TGBossadjsTable.BossAdj.sPhase.sSummonAIParty.sRow.sCol tempCol = new TGBossadjsTable.BossAdj.sPhase.sSummonAIParty.sRow.sCol();
                                                // ADJ and Puri use the invariant culture; each is 0
                                                // when its attribute is absent or fails to parse.
                                                if (subchild_BossAdj3.Attributes["ADJ"] != null)
                                                {
                                                    tempCol.ADJ = 0.0f;
                                                    float.TryParse(subchild_BossAdj3.Attributes["ADJ"].Value != null ? subchild_BossAdj3.Attributes["ADJ"].Value : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tempCol.ADJ);
                                                }
                                                if (subchild_BossAdj3.Attributes["Lv"] != null)
                                                {
                                                    tempCol.Lv = -1;
                                                    int.TryParse(subchild_BossAdj3.Attributes["Lv"].Value != null ? subchild_BossAdj3.Attributes["Lv"].Value : "-1", out tempCol.Lv);
                                                }
                                                if (subchild_BossAdj3.Attributes["Puri"] != null)
                                                {
                                                    tempCol.Puri = 0.0f;
                                                    float.TryParse(subchild_BossAdj3.Attributes["Puri"].Value != null ? subchild_BossAdj3.Attributes["Puri"].Value : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tempCol.Puri);
                                                }
                                                if (subchild_BossAdj3.Attributes["StatType"] != null)
                                                {
                                                    // StatType is copied as raw text, with no check
                                                    // against any known list.
                                                    tempCol.StatType = subchild_BossAdj3.Attributes["StatType"].Value;
                                                }
                                                tempCol.Value = -1;
                                                int.TryParse(subchild_BossAdj3.InnerText != null ? subchild_BossAdj3.InnerText : "-1", out tempCol.Value);
                                                /* Read Elements                        */
                                                foreach (XmlNode subchild_BossAdj4 in subchild_BossAdj3.ChildNodes)
                                                {
                                                }
                                                tempRow.Cols.Add(tempCol);
                                            }
                                        }
                                        tempSummonAIParty.Rows.Add(tempRow);
                                    }
                                }
                                tempPhase.SummonAIParty = tempSummonAIParty;
                            }
                            else if (subchild_BossAdj.Name.Equals("SummonEffect"))
                            {
                                tempPhase.SummonEffect = -1;
                                int.TryParse(subchild_BossAdj.InnerText != null ? subchild_BossAdj.InnerText : "-1", out tempPhase.SummonEffect);
                            }
                            else if (subchild_BossAdj.Name.Equals("Ultimate"))
                            {
                                // As with PhaseStart, a later Ultimate element replaces an earlier
                                // one in the same phase.
                                TGBossadjsTable.BossAdj.sPhase.sUltimate tempUltimate = new TGBossadjsTable.BossAdj.sPhase.sUltimate();
                                if (subchild_BossAdj.Attributes["Ani"] != null)
                                {
                                    tempUltimate.Ani = subchild_BossAdj.Attributes["Ani"].Value;
                                }
                                if (subchild_BossAdj.Attributes["SkillIndex"] != null)
                                {
                                    tempUltimate.SkillIndex = -1;
                                    int.TryParse(subchild_BossAdj.Attributes["SkillIndex"].Value != null ? subchild_BossAdj.Attributes["SkillIndex"].Value : "-1", out tempUltimate.SkillIndex);
                                }
                                /* Read Elements                        */
                                foreach (XmlNode subchild_BossAdj2 in subchild_BossAdj.ChildNodes)
                                {
                                }
                                tempPhase.Ultimate = tempUltimate;
                            }
                        }
                        tempchild_BossAdj.Phases.Add(tempPhase);
                    }
                    else if (child_BossAdj.Name.Equals("Scale"))
                    {
                        // "1.2,0.8" gives (1.2, 0.8) and "1.5" gives (1.5, 1). Empty Scale text
                        // makes float.Parse throw.
                        tempchild_BossAdj.Scale = GetVector2(child_BossAdj.InnerText);
                    }
                    else if (child_BossAdj.Name.Equals("StatMulties"))
                    {
                        // A stat missing from StatMulties keeps its default: -1 for ACT and DPEN,
                        // 0 for the floats.
                        TGBossadjsTable.BossAdj.sStatMulties tempStatMulties = new TGBossadjsTable.BossAdj.sStatMulties();
                        foreach (XmlNode subchild_BossAdj in child_BossAdj.ChildNodes)
                        {
                            if (subchild_BossAdj.Name.Equals("ACT"))
                            {
                                tempStatMulties.ACT = -1;
                                int.TryParse(subchild_BossAdj.InnerText != null ? subchild_BossAdj.InnerText : "-1", out tempStatMulties.ACT);
                            }
                            else if (subchild_BossAdj.Name.Equals("ATK"))
                            {
                                tempStatMulties.ATK = 0.0f;
                                float.TryParse(subchild_BossAdj.InnerText != null ? subchild_BossAdj.InnerText : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tempStatMulties.ATK);
                            }
                            else if (subchild_BossAdj.Name.Equals("DEF"))
                            {
                                tempStatMulties.DEF = 0.0f;
                                float.TryParse(subchild_BossAdj.InnerText != null ? subchild_BossAdj.InnerText : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tempStatMulties.DEF);
                            }
                            else if (subchild_BossAdj.Name.Equals("DPEN"))
                            {
                                tempStatMulties.DPEN = -1;
                                int.TryParse(subchild_BossAdj.InnerText != null ? subchild_BossAdj.InnerText : "-1", out tempStatMulties.DPEN);
                            }
                            else if (subchild_BossAdj.Name.Equals("HP"))
                            {
                                tempStatMulties.HP = 0.0f;
                                float.TryParse(subchild_BossAdj.InnerText != null ? subchild_BossAdj.InnerText : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tempStatMulties.HP);
                            }
                        }
                        tempchild_BossAdj.StatMulties = tempStatMulties;
                    }
                    else if (child_BossAdj.Name.Equals("StatPluses"))
                    {
                        // Every CRIT, CRITBonus, DAA and DAR text is parsed as an int, so a
                        // decimal value such as "0.5" becomes 0.
                        TGBossadjsTable.BossAdj.sStatPluses tempStatPluses = new TGBossadjsTable.BossAdj.sStatPluses();
                        foreach (XmlNode subchild_BossAdj in child_BossAdj.ChildNodes)
                        {
                            if (subchild_BossAdj.Name.Equals("CRIT"))
                            {
                                tempStatPluses.CRIT = -1;
                                int.TryParse(subchild_BossAdj.InnerText != null ? subchild_BossAdj.InnerText : "-1", out tempStatPluses.CRIT);
                            }
                            else if (subchild_BossAdj.Name.Equals("CRITBonus"))
                            {
                                tempStatPluses.CRITBonus = -1;
                                int.TryParse(subchild_BossAdj.InnerText != null ? subchild_BossAdj.InnerText : "-1", out tempStatPluses.CRITBonus);
                            }
                            else if (subchild_BossAdj.Name.Equals("DAA"))
                            {
                                tempStatPluses.DAA = -1;
                                int.TryParse(subchild_BossAdj.InnerText != null ? subchild_BossAdj.InnerText : "-1", out tempStatPluses.DAA);
                            }
                            else if (subchild_BossAdj.Name.Equals("DAR"))
                            {
                                tempStatPluses.DAR = -1;
                                int.TryParse(subchild_BossAdj.InnerText != null ? subchild_BossAdj.InnerText : "-1", out tempStatPluses.DAR);
                            }
                        }
                        tempchild_BossAdj.StatPluses = tempStatPluses;
                    }
                    else if (child_BossAdj.Name.Equals("Tile"))
                    {
                        // A missing Tile element leaves the enum default; unknown text becomes
                        // Single.
                        tempchild_BossAdj.Tile = GetBossTileTypes(child_BossAdj.InnerText);
                    }
                    else if (child_BossAdj.Name.Equals("UsePhase"))
                    {
                        tempchild_BossAdj.UsePhase = ((child_BossAdj.InnerText.ToUpper().Equals("TRUE")) ? true : false);
                    }
                }
                // The record is appended even without an Index attribute, keeping Index -1;
                // ResetDictionary then maps the first such record under -1.
                m_BossAdjs.Add(tempchild_BossAdj);
            }
        }
    }

    /// <summary>
    /// Uses the invariant culture for both components. Missing or empty second components become 1.
    /// </summary>
    Vector2 GetVector2(string data)
    {
        string[] raw = data.Split(',');
        Vector2 v = new Vector2(float.Parse(raw[0], System.Globalization.CultureInfo.InvariantCulture), raw.Length > 1 ? (string.IsNullOrEmpty(raw[1]) ? 1 : float.Parse(raw[1], System.Globalization.CultureInfo.InvariantCulture)) : 1);

        return v;
    }
    /// <summary>
    /// Same fill rule with three components, but without a format provider, so the current culture
    /// decides the decimal separator: "2,,3" gives (2, 1, 3).
    /// </summary>
    Vector3 GetVector3(string data)
    {
        string[] raw = data.Split(',');
        Vector3 v = new Vector3(float.Parse(raw[0]),
                                raw.Length > 1 ? (string.IsNullOrEmpty(raw[1]) ? 1 : float.Parse(raw[1])) : 1,
                                raw.Length > 2 ? (string.IsNullOrEmpty(raw[2]) ? 1 : float.Parse(raw[2])) : 1);

        return v;
    }
    /// <summary>
    /// Four-component form of the same scheme, also parsed with the current culture: "4" gives (4,
    /// 1, 1, 1).
    /// </summary>
    Vector4 GetVector4(string data)
    {
        string[] raw = data.Split(',');
        Vector4 v = new Vector4(float.Parse(raw[0]),
                                raw.Length > 1 ? (string.IsNullOrEmpty(raw[1]) ? 1 : float.Parse(raw[1])) : 1,
                                raw.Length > 2 ? (string.IsNullOrEmpty(raw[2]) ? 1 : float.Parse(raw[2])) : 1,
                                raw.Length > 3 ? (string.IsNullOrEmpty(raw[3]) ? 1 : float.Parse(raw[3])) : 1);

        return v;
    }
}
