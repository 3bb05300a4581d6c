/*
 * Loads formation definitions from the Formation elements of a base XML text asset and of numbered
 * follow-on assets into the serialized list m_Formations, then ResetDictionary indexes that list
 * by Formation.Index for GetFormation. PopulateDataTable clears only the list, so ResetDictionary
 * must run after it before lookups see new data. Each formation holds a grid of Rows of Cols, and
 * the slot helpers flatten the cell at row i, column j to slot i * TGGlobal.PartyColNum + j while
 * scanning in row-major order for leader, friend and member cells. Constructing an instance makes
 * it the static Instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

public class TGFormationsTable : TGTableBase {
    //----------------------------------------------------------------------
    // Singleton (Static Instance)
    //----------------------------------------------------------------------
    private static TGFormationsTable _instance; 
    /// <summary>
    /// Each construction overwrites the shared static reference, so Instance returns the most
    /// recently constructed table; GetAllyIndex reads through that reference rather than through
    /// this.
    /// </summary>
    public TGFormationsTable() { _instance = this; } // constructor
    /// <summary>
    /// Returns null until a constructor has run.
    /// </summary>
    public static TGFormationsTable Instance { get { return _instance; } }

    //----------------------------------------------------------------------
    // Helpers
    //----------------------------------------------------------------------

    private TGEnums.StatTypes GetStatTypes(string typeString) {
        // Matches exact, case-sensitive text, so "hp" or "Hp" is not HP; typeString must be
        // non-null because Equals is called on it.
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
        
        // Any unlisted text, including an empty string, falls back to NA, the same result as the
        // literal "NA".
        return TGEnums.StatTypes.NA;
    }

    /// <summary>
    /// Exact, case-sensitive match against the job and position names; typeString must be non-null.
    /// </summary>
    private TGEnums.CharFormationTypes GetCharFormationTypes(string typeString) {
        if (typeString.Equals("None"))
            return TGEnums.CharFormationTypes.None;
        if (typeString.Equals("Knight"))
            return TGEnums.CharFormationTypes.Knight;
        if (typeString.Equals("Warrior"))
            return TGEnums.CharFormationTypes.Warrior;
        if (typeString.Equals("Assassin"))
            return TGEnums.CharFormationTypes.Assassin;
        if (typeString.Equals("Archer"))
            return TGEnums.CharFormationTypes.Archer;
        if (typeString.Equals("Magician"))
            return TGEnums.CharFormationTypes.Magician;
        if (typeString.Equals("Priest"))
            return TGEnums.CharFormationTypes.Priest;
        if (typeString.Equals("Front"))
            return TGEnums.CharFormationTypes.Front;
        if (typeString.Equals("Middle"))
            return TGEnums.CharFormationTypes.Middle;
        if (typeString.Equals("Rear"))
            return TGEnums.CharFormationTypes.Rear;
        if (typeString.Equals("All"))
            return TGEnums.CharFormationTypes.All;

        // Unrecognised text becomes None, and a None Job makes GetMemberIndexUsingSlotIndex and
        // GetAllyIndex treat the cell as an empty slot.
        return TGEnums.CharFormationTypes.None;
    }

    /// <summary>
    /// Only "Single" and "Raid" are recognised; any other text, such as "raid", yields Single,
    /// which is also the field default.
    /// </summary>
    private TGEnums.FormationTypes GetFormationTypes(string typeString) {
        if (typeString.Equals("Single"))
            return TGEnums.FormationTypes.Single;
        if (typeString.Equals("Raid"))
            return TGEnums.FormationTypes.Raid;

        return TGEnums.FormationTypes.Single;
    }

    //----------------------------------------------------------------------
    // Symbol
    //----------------------------------------------------------------------

    [System.Serializable]
    public class Formation 
    {
        /// <summary>
        /// Numbers start at -1 and strings empty, so a value absent from the XML keeps that
        /// default; Desc, Index, IsDefault, Name, NameSID and StatDesc come from attributes, the
        /// rest from child elements.
        /// </summary>
        public bool IsDefault = false;
        public TGEnums.FormationTypes Type = TGEnums.FormationTypes.Single;
        public string Desc = string.Empty;
        /// <summary>
        /// One sEffect per Effect element, in document order; repeated Effect elements accumulate.
        /// </summary>
        public List<sEffect> Effects = new List<sEffect>();
        /// <summary>
        /// Key in m_FormationsDict and the formationIndex the slot helpers look up; stays -1 only
        /// when the Index attribute is absent.
        /// </summary>
        public int Index = -1;
        public int MaxLv = -1;
        public string Name = string.Empty;
        public string NameSID = string.Empty;
        public int Price = -1;
        public sPurchase Purchase = new sPurchase();
        public int Rarity = -1;
        /// <summary>
        /// Row elements in document order; the list position is the row i used in slot numbers.
        /// </summary>
        public List<sRow> Rows = new List<sRow>();
        public string StatDesc = string.Empty;
        [System.Serializable]
        public class sEffect
        {
            /// <summary>
            /// EffectType NA and both bounds 0 remain when the matching child element is missing.
            /// </summary>
            public TGEnums.StatTypes EffectType = TGEnums.StatTypes.NA;
            public float MaxValue = 0;
            public float MinValue = 0;
        }
        [System.Serializable]
        public class sPurchase
        {
            /// <summary>
            /// Replaced only when a NeedGoods element is present; otherwise both costs stay -1.
            /// </summary>
            public sNeedGoods NeedGoods = new sNeedGoods();
            [System.Serializable]
            public class sNeedGoods
            {
                public int NeedBindSeal = -1;
                public int NeedCrone = -1;
            }
        }
        [System.Serializable]
        public class sRow
        {
            /// <summary>
            /// Col elements in document order; the list position is the column j used in slot
            /// numbers.
            /// </summary>
            public List<sCol> Cols = new List<sCol>();
            [System.Serializable]
            public class sCol
            {
                public TGEnums.StatTypes EffectType = TGEnums.StatTypes.NA;
                /// <summary>
                /// Marks the friend cell: GetFriendSlot and GetAllyIndex(Friend) return the first
                /// such cell, and member and ally counting skip it.
                /// </summary>
                public bool IsFriend = false;
                /// <summary>
                /// Read only by IsLeaderSlot.
                /// </summary>
                public bool IsLeader = false;
                /// <summary>
                /// None marks an empty cell that member and ally counting skip.
                /// </summary>
                public TGEnums.CharFormationTypes Job = TGEnums.CharFormationTypes.None;
                /// <summary>
                /// Integer bounds, unlike the float bounds of sEffect, so text such as "1.5" fails
                /// to parse here and yields 0.
                /// </summary>
                public int MaxValue = -1;
                public int MinValue = -1;
            }
        }
    }

    /// <summary>
    /// Serialized source list; m_FormationsDict is derived from it and reflects changes only after
    /// ResetDictionary runs.
    /// </summary>
    [SerializeField]
    public List<Formation> m_Formations = new List<Formation>();
    /// <summary>
    /// Keyed by Formation.Index; when indexes repeat, the entry earliest in m_Formations wins.
    /// </summary>
    private Dictionary<int, Formation>
        m_FormationsDict = new Dictionary<int, Formation>();

    //----------------------------------------------------------------------
    // Function (getter / setter)
    //----------------------------------------------------------------------

    public Dictionary<int, Formation> Formations { get { return m_FormationsDict; } }
    /// <summary>
    /// Returns null for an unknown index; the slot helpers below use the result directly, so they
    /// require an index that exists.
    /// </summary>
    public Formation GetFormation(int Index)
    {
        Formation InfoResult = null;
        if (!m_FormationsDict.TryGetValue(Index, out InfoResult))
        {
            return null;
        }
        return InfoResult;
    }

    //----------------------------------------------------------------------
    // Function (override)
    //----------------------------------------------------------------------

    public override void ResetDictionary() {
        // Rebuilds from scratch so removed entries do not linger. Duplicate indexes are skipped
        // silently: if the base file and formations_1 both define Index 3, the base file's entry
        // is kept because it was loaded first.
        m_FormationsDict.Clear();
        foreach (Formation eachEntry in m_Formations) {
            if (m_FormationsDict.ContainsKey(eachEntry.Index)) {
            } else {
                m_FormationsDict.Add(eachEntry.Index, eachEntry);
            }
        }
    }

    public override void PopulateDataTable() {
        // Only the list is cleared; the dictionary keeps serving the previous data until
        // ResetDictionary is called after this method.
        m_Formations.Clear();

        UnityEngine.Object xml = TGLoader.Load( "Table/formations" , "txt" );
        // The base asset is optional; when it is absent the numbered assets are still tried.
        if( xml ) LoadAsset( xml as TextAsset );

        // Numbered assets are read from _1 upward and the loop stops at the first missing number:
        // with formations_1 and formations_3 present but no formations_2, formations_3 is never
        // loaded.
        int FileNumber = 1;
        while( true ) {
            xml = TGLoader.Load( "Table/formations_" + FileNumber.ToString() , "txt" );
            if( xml == null ) break;
            
            LoadAsset( xml as TextAsset );
            FileNumber++;
        }
    }

    /// <summary>
    /// Reads only direct children of the root element named Formation and appends each to
    /// m_Formations in document order, so across calls the entries end up in file order.
    /// </summary>
    private void LoadAsset( TextAsset xmlTextAsset ) { 
        XmlDocument xml = TGXmlReader.loadXml( xmlTextAsset );
        foreach (XmlNode eachColumn in xml.DocumentElement.ChildNodes) {
            if (eachColumn.Name.Equals("Formation")) {
                Formation station = new Formation();

                if (eachColumn.Attributes["Desc"] != null)
                    station.Desc = eachColumn.Attributes["Desc"].Value;
                if (eachColumn.Attributes["Index"] != null)
                {
                    station.Index = -1;
                    // int.TryParse writes 0 when it fails, replacing the -1 assigned above:
                    // Index="abc" or Index="" yields 0, not -1.
                    int.TryParse(eachColumn.Attributes["Index"].Value != null ? eachColumn.Attributes["Index"].Value : "-1", out station.Index);
                }
                if (eachColumn.Attributes["IsDefault"] != null)
                    station.IsDefault = eachColumn.Attributes["IsDefault"].Value.ToUpper().Equals("TRUE");
                if (eachColumn.Attributes["Name"] != null)
                    station.Name = eachColumn.Attributes["Name"].Value;
                if (eachColumn.Attributes["NameSID"] != null)
                    station.NameSID = eachColumn.Attributes["NameSID"].Value;
                if (eachColumn.Attributes["StatDesc"] != null)
                    station.StatDesc = eachColumn.Attributes["StatDesc"].Value;


                // Children are dispatched by element name and unknown names are ignored. Effect
                // and Row accumulate, whereas MaxLv, Price, Purchase, Rarity and Type overwrite,
                // so the last occurrence wins.
                foreach( XmlNode eachNode in eachColumn.ChildNodes) {
                    if (eachNode.Name.Equals("Effect")) {
                        Formation.sEffect effect = new Formation.sEffect();
                        foreach (XmlNode eachBuff in eachNode.ChildNodes) {
                            if (eachBuff.Name.Equals("EffectType")) {
                                effect.EffectType = GetStatTypes(eachBuff.InnerText);
                            }
                            else if (eachBuff.Name.Equals("MaxValue")) {
                                effect.MaxValue = 0;
                                // InvariantCulture makes "1.5" parse as one and a half on every
                                // device locale; unparsable text leaves 0.
                                float.TryParse(eachBuff.InnerText != null ? eachBuff.InnerText : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out effect.MaxValue);
                            }
                            else if (eachBuff.Name.Equals("MinValue")) {
                                effect.MinValue = 0;
                                float.TryParse(eachBuff.InnerText != null ? eachBuff.InnerText : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out effect.MinValue);
                            }
                        }
                        station.Effects.Add(effect);
                    }
                    else if (eachNode.Name.Equals("MaxLv"))
                    {
                        station.MaxLv = -1;
                        // Non-integer text such as "ten" yields 0 from TryParse, not -1; Price,
                        // Rarity and the NeedGoods costs behave the same way.
                        int.TryParse(eachNode.InnerText != null ? eachNode.InnerText : "-1", out station.MaxLv);
                    }
                    else if (eachNode.Name.Equals("Price")) {
                        station.Price = -1;
                        int.TryParse(eachNode.InnerText != null ? eachNode.InnerText : "-1", out station.Price);
                    }
                    else if (eachNode.Name.Equals("Purchase")) {
                        // A fresh sPurchase replaces the default even when no NeedGoods child
                        // exists, in which case its costs remain -1.
                        Formation.sPurchase purchase = new Formation.sPurchase();
                        foreach (XmlNode eachItemPurchase in eachNode.ChildNodes) {
                            if (eachItemPurchase.Name.Equals("NeedGoods")) {
                                Formation.sPurchase.sNeedGoods ItemNeedGoods = new Formation.sPurchase.sNeedGoods();
                                foreach (XmlNode eachItemNeedGoods in eachItemPurchase.ChildNodes) {
                                    if (eachItemNeedGoods.Name.Equals("NeedBindSeal")) {
                                        ItemNeedGoods.NeedBindSeal = -1;
                                        int.TryParse(eachItemNeedGoods.InnerText != null ? eachItemNeedGoods.InnerText : "-1", out ItemNeedGoods.NeedBindSeal);
                                    }
                                    else if(eachItemNeedGoods.Name.Equals("NeedCrone")) {
                                        ItemNeedGoods.NeedCrone = -1;
                                        int.TryParse(eachItemNeedGoods.InnerText != null ? eachItemNeedGoods.InnerText : "-1", out ItemNeedGoods.NeedCrone);
                                    }
                                }
                                purchase.NeedGoods = ItemNeedGoods;
                            }
                        }
                        station.Purchase = purchase;
                    }
                    else if (eachNode.Name.Equals("Rarity")) {
                        station.Rarity = -1;
                        int.TryParse(eachNode.InnerText != null ? eachNode.InnerText : "-1", out station.Rarity);
                    }
                    else if (eachNode.Name.Equals("Row")) {
                        // A Row with no Col children is still added, so it still counts as row i
                        // and every later row is numbered after it.
                        Formation.sRow row = new Formation.sRow();
                        foreach (XmlNode eachCol in eachNode.ChildNodes) {
                            if (eachCol.Name.Equals("Col")) {
                                Formation.sRow.sCol col = new Formation.sRow.sCol();
                                foreach (XmlNode eachColDetail in eachCol.ChildNodes) {
                                    if (eachColDetail.Name.Equals("EffectType")) {
                                        col.EffectType = GetStatTypes(eachColDetail.InnerText);
                                    }
                                    else if (eachColDetail.Name.Equals("IsFriend")) {
                                        // Case-insensitive TRUE check, as for IsDefault; IsLeader
                                        // below follows the same rule.
                                        col.IsFriend = eachColDetail.InnerText.ToUpper().Equals("TRUE");
                                    }
                                    else if (eachColDetail.Name.Equals("IsLeader")) {
                                        col.IsLeader = eachColDetail.InnerText.ToUpper().Equals("TRUE");
                                    }
                                    else if (eachColDetail.Name.Equals("Job"))
                                    {
                                        col.Job = GetCharFormationTypes(eachColDetail.InnerText);
                                    }
                                    else if (eachColDetail.Name.Equals("MaxValue"))
                                    {
                                        col.MaxValue = -1;
                                        int.TryParse(eachColDetail.InnerText != null ? eachColDetail.InnerText : "-1", out col.MaxValue);
                                    }
                                    else if (eachColDetail.Name.Equals("MinValue"))
                                    {
                                        col.MinValue = -1;
                                        int.TryParse(eachColDetail.InnerText != null ? eachColDetail.InnerText : "-1", out col.MinValue);
                                    }
                                }
                                // Each Col is appended even when it has no detail elements,
                                // leaving Job None so it acts as an empty cell.
                                row.Cols.Add(col);
                            }
                        }
                        station.Rows.Add(row);
                    }
                    else if (eachNode.Name.Equals("Type")) {
                        station.Type = GetFormationTypes(eachNode.InnerText);
                    }
                }
                // Entries are appended even without an Index attribute; ResetDictionary then files
                // them under -1.
                m_Formations.Add(station);
            }
        }
    }

    /// <summary>
    /// Splits on commas and parses with the current culture; the first component is required and
    /// empty text there throws, later components default to 1 when missing or empty, and extra ones
    /// are ignored: "2" gives (2, 1).
    /// </summary>
    private Vector2 GetVector2( string data ) {
        string[] parsedData = data.Split( ',' );
        return new Vector2( float.Parse( parsedData[0] ), ( parsedData.Length > 1 && !string.IsNullOrEmpty( parsedData[1] ) ? float.Parse( parsedData[1] ) : 1 ) );
    }
    
    /// <summary>
    /// Same rules with three components: "2,,3" gives (2, 1, 3).
    /// </summary>
    private Vector3 GetVector3( string data ) {
        string[] parsedData = data.Split( ',' );
        return new Vector3( float.Parse( parsedData[0] ), ( parsedData.Length > 1 && !string.IsNullOrEmpty( parsedData[1] ) ? float.Parse( parsedData[1] ) : 1 ), ( parsedData.Length > 2 && !string.IsNullOrEmpty( parsedData[2] ) ? float.Parse( parsedData[2] ) : 1 ) );
    }
    
    /// <summary>
    /// Same rules with four components: "4" gives (4, 1, 1, 1).
    /// </summary>
    private Vector4 GetVector4( string data ) {
        string[] parsedData = data.Split( ',' );
        return new Vector4( float.Parse( parsedData[0] ), ( parsedData.Length > 1 && !string.IsNullOrEmpty( parsedData[1] ) ? float.Parse( parsedData[1] ) : 1 ), ( parsedData.Length > 2 && !string.IsNullOrEmpty( parsedData[2] ) ? float.Parse( parsedData[2] ) : 1 ), ( parsedData.Length > 3 && !string.IsNullOrEmpty( parsedData[3] ) ? float.Parse( parsedData[3] ) : 1 ) );
    }

    /// <summary>
    /// Scans every cell in row-major order and is true only when the cell whose flattened slot
    /// equals slotIndex has IsLeader set; for instance, if PartyColNum is 3, slot 4 is row 1,
    /// column 1. A slot outside the grid gives false.
    /// </summary>
    public bool IsLeaderSlot( int formationIndex, int slotIndex ) {
        Formation InFormation = GetFormation( formationIndex );
        for( int i = 0 ; i < InFormation.Rows.Count; i++ ) {
            for( int j = 0 ; j < InFormation.Rows[i].Cols.Count; j++ ) {
                if( slotIndex == i * TGGlobal.PartyColNum + j && InFormation.Rows[i].Cols[j].IsLeader ) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Converts a slot to a zero-based member index by counting the non-friend, non-empty cells
    /// before it in row-major order: with row 0 holding Knight, an empty cell and Archer, Archer's
    /// slot 2 maps to member 1. Returns -1 for a friend cell, an empty cell or a slot outside the
    /// grid. For the same formation it inverts GetAllyIndex.
    /// </summary>
    public int GetMemberIndexUsingSlotIndex( int formationIndex, int slotIndex ) {
        int MemberIndex = 0;
        Formation InFormation = GetFormation( formationIndex );
        for( int i = 0 ; i < InFormation.Rows.Count; i++ ) {
            for( int j = 0 ; j < InFormation.Rows[i].Cols.Count; j++) {
                if (InFormation.Rows[i].Cols[j].IsFriend)
                {
                    continue;
                }
                else
                {
                    if (InFormation.Rows[i].Cols[j].Job == TGEnums.CharFormationTypes.None)
                    {
                        continue;
                    }
                    else if (slotIndex == i * TGGlobal.PartyColNum + j)
                    {
                        return MemberIndex;
                    }
                    else
                    {
                        MemberIndex++;
                    }
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the slot of the first IsFriend cell in row-major order, or -1 when the formation has
    /// none.
    /// </summary>
    public int GetFriendSlot( int formationIndex ) {
        Formation InFormation = GetFormation( formationIndex );
        for( int i = 0 ; i < InFormation.Rows.Count; i++ ) {
            for( int j = 0 ; j < InFormation.Rows[i].Cols.Count; j++) {
                if( InFormation.Rows[i].Cols[j].IsFriend ) {
                    return i * TGGlobal.PartyColNum + j;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Ally1 to Ally5 are zero-based positions among the non-friend, non-empty cells and Friend
    /// selects the friend cell; End gets no special handling and is counted like an ally position,
    /// seeking the seventh such cell.
    /// </summary>
    public enum HeroType {
        Ally1   = 0,
        Ally2   = 1,
        Ally3   = 2,
        Ally4   = 3,
        Ally5   = 4,

        Friend  = 5,
        End     = 6,
    }

    /// <summary>
    /// Works on the current party's formation from TGMasterInfos rather than on a formationIndex
    /// argument, so both singletons must exist and the party's PartyFormation must be a loaded
    /// index.
    /// </summary>
    public int GetAllyIndex(HeroType InType)
    {
        Formation InFormation = TGFormationsTable.Instance.GetFormation(TGMasterInfos.Instance.GetCurrentPartyInfo(false).PartyFormation);
        // 원하는 타입이 친구일 때는, 그냥 친구가 들어갈 슬롯을 반환한다.
        if (InType == HeroType.Friend)
        {
            for (int i = 0; i < InFormation.Rows.Count; i++)
            {
                for (int j = 0; j < InFormation.Rows[i].Cols.Count; j++)
                {
                    if (InFormation.Rows[i].Cols[j].IsFriend)
                    {
                        return i * TGGlobal.PartyColNum + j;
                    }
                }
            }
            // 친구는 무조건 있어야 정상이므로, 이상한 상황이다. 사용자에게 쓸 수 없는 값을 돌려준다.
            return -1;
        }

        // 빈 슬롯을 제외하고 InType번째 슬롯을 찾는다.
        int Counter = 0;
        for (int i = 0; i < InFormation.Rows.Count; i++)
        {
            for (int j = 0; j < InFormation.Rows[i].Cols.Count; j++)
            {
                // 빈 슬롯이거나, 친구 슬롯일 경우, 스킵.
                if (InFormation.Rows[i].Cols[j].Job == TGEnums.CharFormationTypes.None || InFormation.Rows[i].Cols[j].IsFriend )
                {
                    continue;
                }

                if (Counter == (int)InType)
                {
                    return i * TGGlobal.PartyColNum + j;
                }
                // Incremented after the comparison, so Ally1 matches the first counted cell. With
                // row 0 holding Knight, a friend cell, an empty cell and Archer, Ally2 skips the
                // friend and empty cells and returns Archer's slot 3.
                ++Counter;
            }
        }

        // 리턴할 슬롯을 찾지 못했다 하는 것은, 뭔가 이상한 것이다. 쓸 수 없는 값을 돌려준다.
        return -1;
    }
}
