/*
 * Reads AddEff elements from the addeffects XML text assets into a list of records, then indexes
 * them by Index. PopulateDataTable clears the list, loads the base asset and then numbered ones up
 * to the first missing number, and passes each to LoadAsset. ResetDictionary then builds the
 * lookup used by GetAddEff and AddEffs, keeping the first record for each Index. Enum text is
 * mapped by exact, case-sensitive helpers with fixed fallbacks. The latest constructed instance is
 * exposed through Instance.
 */
using System.Collections.Generic;
using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// Addeffectsテーブルクラス
/// </summary>
public class TGAddeffectsTable : TGTableBase
{
    /// <summary>
    /// インスタンス
    /// </summary>
	private static TGAddeffectsTable _instance;

    /// <summary>
    /// 列挙データ
    /// </summary>
    private TGEnums.ContEffApplyingTextTypes GetContEffApplyingTextTypes( string typeString )
    {
        // Maps an ApplyingText Type element's text by exact, case-sensitive match.
        if( typeString.Equals("Negative") ){
            return TGEnums.ContEffApplyingTextTypes.Negative;
        }
        else if( typeString.Equals("Positive") ){
            return TGEnums.ContEffApplyingTextTypes.Positive;
        }
        else if( typeString.Equals("Charge") ){
            return TGEnums.ContEffApplyingTextTypes.Charge;
        }
        else if( typeString.Equals("None") ){
            return TGEnums.ContEffApplyingTextTypes.None;
        }

        // Unmatched text falls back to Negative, not None, so a misspelt "none" becomes Negative.
        return TGEnums.ContEffApplyingTextTypes.Negative;
    }

    /// <summary>
    /// 列挙データ
    /// </summary>
    private TGEnums.EffectTypes GetEffectTypes( string typeString )
    {
        // Names match only in upper case: "Slow" does not match SLOW and falls through to NA.
        if( typeString.Equals("NA") ){
            return TGEnums.EffectTypes.NA;
        }
        else if( typeString.Equals("SLOW") ){
            return TGEnums.EffectTypes.SLOW;
        }
        else if( typeString.Equals("FAST") ){
            return TGEnums.EffectTypes.FAST;
        }
        else if( typeString.Equals("PURIFY") ){
            return TGEnums.EffectTypes.PURIFY;
        }
        else if( typeString.Equals("BUFF") ){
            return TGEnums.EffectTypes.BUFF;
        }
        else if( typeString.Equals("HEAL") ){
            return TGEnums.EffectTypes.HEAL;
        }
        else if( typeString.Equals("BLOODSUCKING") ){
            return TGEnums.EffectTypes.BLOODSUCKING;
        }

        // Unknown text gives NA, as does an explicit "NA".
        return TGEnums.EffectTypes.NA;
    }

    #region テーブルデータクラス

    /// <summary>
    /// データ
    /// </summary>
    [System.Serializable]
    public class AddEff
    {
        /// <summary>
        /// Lookup key; stays -1 when the Index attribute is missing.
        /// </summary>
        public int Index = -1;
        public string Name = string.Empty;
        public string NameSID = string.Empty;
        /// <summary>
        /// No initializer, so an AddEff without a Value element keeps 0.
        /// </summary>
        public float Value;
        /// <summary>
        /// Keeps the enum's zero value when no Type element is present, because GetEffectTypes is
        /// never called in that case.
        /// </summary>
        public TGEnums.EffectTypes Type;
        /// <summary>
        /// Filled from a ContEffectsID child element, unlike Index, which comes from an attribute.
        /// </summary>
        public int ContEffectsID = -1;

        /// <summary>
        /// Replaced as a whole when an ApplyingText element is read; without one, Text stays empty
        /// and Type keeps the enum's zero value.
        /// </summary>
        public sApplyingText ApplyingText = new sApplyingText();
        [System.Serializable]
        public class sApplyingText
        {
            public string Text = string.Empty;
            public TGEnums.ContEffApplyingTextTypes Type;
        }

        public sDesc Desc = new sDesc();
        [System.Serializable]
        public class sDesc
        {
            /// <summary>
            /// Both strings come from attributes on the Desc element, not from its children.
            /// </summary>
            public string DescSID = string.Empty;
            public string Subj = string.Empty;
        }

        public sEffects Effects = new sEffects();
        [System.Serializable]
        public class sEffects
        {
            /// <summary>
            /// Stays -1 unless an Effects element holds a Begin child.
            /// </summary>
            public int Begin = -1;
        }
    }
    #endregion

    /// <summary>
    /// データリスト
    /// </summary>
    public List<AddEff> m_AddEffs = new List<AddEff>();

    /// <summary>
    /// データ取得用ディクショナリ
    /// </summary>
    private Dictionary<int, AddEff> m_AddEffsDict = new Dictionary<int, AddEff>();

    /// <summary>
    /// インスタンス取得
    /// </summary>
    public static TGAddeffectsTable Instance { get { return _instance; } }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public TGAddeffectsTable()
    {
        // Overwrites the static on every construction; Instance is null until a table has been
        // created.
        _instance = this;
    }

    /// <summary>
    /// データ列参照
    /// </summary>
    public Dictionary<int, AddEff> AddEffs
    {
        // Returns the live dictionary, which matches the list only as of the last ResetDictionary.
        get { return m_AddEffsDict; }
    }

    /// <summary>
    /// データ取得
    /// </summary>
    public AddEff GetAddEff( int Index )
    {
        AddEff data = null;
        // An absent key gives null instead of throwing.
        if( !m_AddEffsDict.TryGetValue( Index , out data ) )
        {
            return null;
        }
        return data;
    }

    #region テーブルデータ生成関連
    /// <summary>
    /// ディクショナリ再設定
    /// </summary>
    public override void ResetDictionary()
    {
        m_AddEffsDict.Clear();
        foreach( AddEff t in m_AddEffs )
        {
            // A record whose Index is already present is skipped, so the first one loaded wins.
            if( m_AddEffsDict.ContainsKey( t.Index ) ){
            }
            else
            {
                m_AddEffsDict.Add( t.Index , t );
            }
        }
    }

    public override void PopulateDataTable()
    {
        // Only the list is cleared; the dictionary keeps old entries until ResetDictionary runs.
        m_AddEffs.Clear();
        UnityEngine.Object table = TGLoader.Load( "Table/addeffects" , "txt" );
        // Unity's bool conversion is false for a null or destroyed object. A missing base asset is
        // skipped, and the numbered loop still runs.
        if( !!table ){
            LoadAsset( table as TextAsset );
        }
        // Reading stops at the first missing number: with addeffects_1 and addeffects_3 present
        // but no addeffects_2, only addeffects_1 is loaded.
        int cnt = 1;
        while( true )
        {
            table = TGLoader.Load("Table/addeffects_"+cnt.ToString() , "txt"  );
            if( table == null )
                break;

            LoadAsset( table as TextAsset );
            cnt++;
        }
    }

    private void LoadAsset( TextAsset xmlTextAsset )
    {
        XmlDocument xmlDoc = TGXmlReader.loadXml( xmlTextAsset );
        // Only root children named AddEff become records; all others are ignored.
        foreach( XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes )
        {
            if( xmlNode.Name.Equals( "AddEff" ) )
            {
                AddEff newData = new AddEff();

                //　属性値を取り出す
                if( xmlNode.Attributes[ "Index" ] != null ){
                    newData.Index = -1;
                    // TryParse replaces the -1 with 0 for non-integer text.
                    int.TryParse( xmlNode.Attributes[ "Index" ].Value != null ? xmlNode.Attributes[ "Index" ].Value : "-1" , out newData.Index );
                }
                if( xmlNode.Attributes[ "Name" ] != null ){
                    newData.Name = xmlNode.Attributes[ "Name" ].Value;
                }
                if( xmlNode.Attributes[ "NameSID" ] != null ){
                    newData.NameSID = xmlNode.Attributes[ "NameSID" ].Value;
                }

                // Child elements are matched by name in any order. Unknown names are ignored, and
                // a repeated name overwrites the earlier result.
                foreach( XmlNode dataNode in xmlNode.ChildNodes )
                {
                    if( dataNode.Name.Equals( "ApplyingText" ) )
                    {
                        // A new object is built for each ApplyingText element, so a second one
                        // discards the first one's Text and Type entirely.
                        AddEff.sApplyingText ApplyingText = new AddEff.sApplyingText();
                        foreach( XmlNode ApplyingTextNode in dataNode.ChildNodes )
                        {
                            if( ApplyingTextNode.Name.Equals( "Text" ) ){
                                ApplyingText.Text = ApplyingTextNode.InnerText;
                            }
                            else if( ApplyingTextNode.Name.Equals( "Type" ) ){
                                ApplyingText.Type = GetContEffApplyingTextTypes( ApplyingTextNode.InnerText );
                            }
                        }
                        newData.ApplyingText = ApplyingText;
                    }
                    else if( dataNode.Name.Equals( "ContEffectsID" ) ){
                        newData.ContEffectsID = -1;
                        // Non-numeric text yields 0, since TryParse replaces the -1.
                        int.TryParse( dataNode.InnerText != null ? dataNode.InnerText : "-1" , out newData.ContEffectsID );
                    }
                    else if( dataNode.Name.Equals( "Desc" ) )
                    {
                        AddEff.sDesc Desc = new AddEff.sDesc();
                        // An absent attribute leaves the matching string empty.
                        if( dataNode.Attributes[ "DescSID" ] != null ){
                            Desc.DescSID = dataNode.Attributes[ "DescSID" ].Value;
                        }
                        if( dataNode.Attributes[ "Subj" ] != null ){
                            Desc.Subj = dataNode.Attributes[ "Subj" ].Value;
                        }

                        foreach( XmlNode DescNode in dataNode.ChildNodes )
                        {
                        }
                        newData.Desc = Desc;
                    }
                    else if( dataNode.Name.Equals( "Effects" ) )
                    {
                        AddEff.sEffects Effects = new AddEff.sEffects();
                        foreach( XmlNode EffectsNode in dataNode.ChildNodes )
                        {
                            if( EffectsNode.Name.Equals( "Begin" ) ){
                                Effects.Begin = -1;
                                // Only Begin children are read from Effects; if there are several,
                                // the last one's value remains.
                                int.TryParse( EffectsNode.InnerText != null ? EffectsNode.InnerText : "-1" , out Effects.Begin );
                            }
                        }
                        newData.Effects = Effects;
                    }
                    else if( dataNode.Name.Equals( "Type" ) ){
                        newData.Type = GetEffectTypes( dataNode.InnerText );
                    }
                    else if( dataNode.Name.Equals( "Value" ) ){
                        // An unparsable Value leaves 0, because TryParse writes 0 on failure.
                        // Parsing always takes a point as the decimal separator.
                        newData.Value = 0.0f;
                        float.TryParse( dataNode.InnerText != null ? dataNode.InnerText : "0" , System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out newData.Value );
                    }
                }

                // Records are appended in file order, which decides which record the dictionary
                // keeps for a repeated Index.
                m_AddEffs.Add( newData );
            }
        }
    }
    #endregion

    #region その他

    // ベクトル型文字列変換
    private Vector2 GetVector2( string data )
    {
        // Comma-separated. The first component is required and parsed with the current culture,
        // while a missing or empty later one becomes 1.0, so "4" gives (4, 1).
        string[] Datas = data.Split( new char[]{ ','} );
        Vector2 Vec = new Vector2( float.Parse( Datas[0] ) , ( Datas.Length > 1 && string.IsNullOrEmpty(Datas[1]) == false ) ? float.Parse( Datas[1] ) : 1.0f  );
        return Vec;
    }

    private Vector3 GetVector3( string data )
    {
        // For example, "1,2" gives (1, 2, 1), because the absent third part defaults to 1.
        string[] Datas = data.Split( new char[]{ ','} );
        Vector3 Vec = new Vector3( float.Parse( Datas[0] ) , 
                                   ( Datas.Length > 1 && string.IsNullOrEmpty(Datas[1]) == false ) ? float.Parse( Datas[1] ) : 1.0f ,
                                   ( Datas.Length > 2 && string.IsNullOrEmpty(Datas[2]) == false ) ? float.Parse( Datas[2] ) : 1.0f );
        return Vec;
    }

    private Vector4 GetVector4( string data )
    {
        // Only the first component lacks a fallback: "1,,3" gives (1, 1, 3, 1), while text
        // starting with a comma makes float.Parse throw on the empty first part.
        string[] Datas = data.Split( new char[]{ ','} );
        Vector4 Vec = new Vector4( float.Parse( Datas[0] ) , 
                                   ( Datas.Length > 1 && string.IsNullOrEmpty(Datas[1]) == false ) ? float.Parse( Datas[1] ) : 1.0f ,
                                   ( Datas.Length > 2 && string.IsNullOrEmpty(Datas[2]) == false ) ? float.Parse( Datas[2] ) : 1.0f ,
                                   ( Datas.Length > 3 && string.IsNullOrEmpty(Datas[3]) == false ) ? float.Parse( Datas[3] ) : 1.0f );
        return Vec;
    }

    #endregion
}
