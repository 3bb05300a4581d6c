/*
 * Reads BG elements from the advbgs XML text assets into records holding a file name, an icon
 * image, an index and name strings, and indexes them by Index. PopulateDataTable loads the base
 * asset and then numbered ones until the first gap, and LoadAsset turns each BG element's
 * attributes into a record. ResetDictionary builds the lookup behind GetBG and BGs. The most
 * recently constructed instance is the one returned by Instance.
 */
using System.Collections.Generic;
using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// AdvBGsテーブルクラス
/// </summary>
public class TGAdvbgsTable : TGTableBase
{
    /// <summary>
    /// インスタンス
    /// </summary>
	private static TGAdvbgsTable _instance;

    #region テーブルデータクラス

    /// <summary>
    /// データ
    /// </summary>
    [System.Serializable]
    public class BG
    {
        /// <summary>
        /// Every field is read from an attribute of the BG element; an absent attribute leaves the
        /// default shown here.
        /// </summary>
        public string Filename = string.Empty;
        public string IconImg = string.Empty;
        /// <summary>
        /// Lookup key: -1 when the attribute is missing, and 0 when it is present but not an
        /// integer.
        /// </summary>
        public int Index = -1;
        public string Name = string.Empty;
        public string NameSID = string.Empty;
    }
    #endregion

    /// <summary>
    /// データリスト
    /// </summary>
    public List<BG> m_BGs = new List<BG>();

    /// <summary>
    /// データ取得用ディクショナリ
    /// </summary>
    private Dictionary<int, BG> m_BGsDict = new Dictionary<int, BG>();

    /// <summary>
    /// インスタンス取得
    /// </summary>
    public static TGAdvbgsTable Instance { get { return _instance; } }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public TGAdvbgsTable()
    {
        // Instance points at the latest table constructed, and is null before any exists.
        _instance = this;
    }

    /// <summary>
    /// データ列参照
    /// </summary>
    public Dictionary<int, BG> BGs
    {
        // Live dictionary, current as of the last ResetDictionary.
        get { return m_BGsDict; }
    }

    /// <summary>
    /// データ取得
    /// </summary>
    public BG GetBG( int Index )
    {
        BG data = null;
        // An unknown Index gives null.
        if( !m_BGsDict.TryGetValue( Index , out data ) )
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
        m_BGsDict.Clear();
        foreach( BG t in m_BGs )
        {
            // The first record for each Index wins; later duplicates stay in m_BGs but cannot be
            // reached by key.
            if( m_BGsDict.ContainsKey( t.Index ) ){
            }
            else
            {
                m_BGsDict.Add( t.Index , t );
            }
        }
    }

    public override void PopulateDataTable()
    {
        // The dictionary is left untouched here and needs ResetDictionary after loading.
        m_BGs.Clear();
        UnityEngine.Object table = TGLoader.Load( "Table/advbgs" , "txt" );
        // Unity's bool conversion skips a missing base asset, and the numbered assets are still
        // tried.
        if( !!table ){
            LoadAsset( table as TextAsset );
        }
        // Stops at the first missing number: with advbgs_1 present and advbgs_2 absent, the loop
        // ends after one file.
        int cnt = 1;
        while( true )
        {
            table = TGLoader.Load("Table/advbgs_"+cnt.ToString() , "txt"  );
            if( table == null )
                break;

            LoadAsset( table as TextAsset );
            cnt++;
        }
    }

    private void LoadAsset( TextAsset xmlTextAsset )
    {
        XmlDocument xmlDoc = TGXmlReader.loadXml( xmlTextAsset );
        foreach( XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes )
        {
            // Root children not named BG are ignored.
            if( xmlNode.Name.Equals( "BG" ) )
            {
                BG newData = new BG();

                //　属性値を取り出す
                if( xmlNode.Attributes[ "Filename" ] != null ){
                    newData.Filename = xmlNode.Attributes[ "Filename" ].Value;
                }
                if( xmlNode.Attributes[ "IconImg" ] != null ){
                    newData.IconImg = xmlNode.Attributes[ "IconImg" ].Value;
                }
                if( xmlNode.Attributes[ "Index" ] != null ){
                    newData.Index = -1;
                    // TryParse leaves 0, not -1, for text that is not an integer.
                    int.TryParse( xmlNode.Attributes[ "Index" ].Value != null ? xmlNode.Attributes[ "Index" ].Value : "-1" , out newData.Index );
                }
                if( xmlNode.Attributes[ "Name" ] != null ){
                    newData.Name = xmlNode.Attributes[ "Name" ].Value;
                }
                if( xmlNode.Attributes[ "NameSID" ] != null ){
                    newData.NameSID = xmlNode.Attributes[ "NameSID" ].Value;
                }

                foreach( XmlNode dataNode in xmlNode.ChildNodes )
                {
                }

                m_BGs.Add( newData );
            }
        }
    }
    #endregion

    #region その他

    // ベクトル型文字列変換
    private Vector2 GetVector2( string data )
    {
        // Missing or empty second component becomes 1.0, so "7" gives (7, 1); the first part is
        // parsed with the current culture and has no fallback.
        string[] Datas = data.Split( new char[]{ ','} );
        Vector2 Vec = new Vector2( float.Parse( Datas[0] ) , ( Datas.Length > 1 && string.IsNullOrEmpty(Datas[1]) == false ) ? float.Parse( Datas[1] ) : 1.0f  );
        return Vec;
    }

    private Vector3 GetVector3( string data )
    {
        // For example, "2,,5" gives (2, 1, 5).
        string[] Datas = data.Split( new char[]{ ','} );
        Vector3 Vec = new Vector3( float.Parse( Datas[0] ) , 
                                   ( Datas.Length > 1 && string.IsNullOrEmpty(Datas[1]) == false ) ? float.Parse( Datas[1] ) : 1.0f ,
                                   ( Datas.Length > 2 && string.IsNullOrEmpty(Datas[2]) == false ) ? float.Parse( Datas[2] ) : 1.0f );
        return Vec;
    }

    private Vector4 GetVector4( string data )
    {
        // For example, "1,2" gives (1, 2, 1, 1); parts beyond the fourth are ignored.
        string[] Datas = data.Split( new char[]{ ','} );
        Vector4 Vec = new Vector4( float.Parse( Datas[0] ) , 
                                   ( Datas.Length > 1 && string.IsNullOrEmpty(Datas[1]) == false ) ? float.Parse( Datas[1] ) : 1.0f ,
                                   ( Datas.Length > 2 && string.IsNullOrEmpty(Datas[2]) == false ) ? float.Parse( Datas[2] ) : 1.0f ,
                                   ( Datas.Length > 3 && string.IsNullOrEmpty(Datas[3]) == false ) ? float.Parse( Datas[3] ) : 1.0f );
        return Vec;
    }

    #endregion
}
