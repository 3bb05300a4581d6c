/*
 * Loads stage background entries from a single XML text table into a list and indexes them by
 * Index. PopulateDataTable parses each "StageBg" element into a StageBg and appends it;
 * ResetDictionary then builds the dictionary that StageBgs and GetStageBg read. Lookups see
 * nothing new until ResetDictionary runs after loading. Each construction replaces the static
 * Instance.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class TGStagebgsTable : TGTableBase
{
	#region Declaration
	/// <summary>
	/// Overwritten by each constructor call, so it refers to the most recently built table.
	/// </summary>
	static TGStagebgsTable _instance = null;
	
	public List<StageBg> m_StageBgs = new List<StageBg>();
	
	/// <summary>
	/// Filled only by ResetDictionary from m_StageBgs.
	/// </summary>
	private Dictionary<int, StageBg> m_StageBgsDict = new Dictionary<int, StageBg>();
	#endregion Declaration
	
	#region Constructors
	public TGStagebgsTable() 
	{
		_instance = this;
	}
	#endregion Constructors
	
	#region Singleton
	public static TGStagebgsTable Instance
	{
		get { return _instance; }
	}
	
	public Dictionary<int, StageBg> StageBgs
	{
		get { return m_StageBgsDict; }
	}
	
	/// <summary>
	/// Returns null when the Index is not in the dictionary.
	/// </summary>
	public StageBg GetStageBg( int Index )
	{
		StageBg value = null;
		if ( !m_StageBgsDict.TryGetValue( Index, out value ) )
		{
		    return null;
		}
		
		return value;
	}
	#endregion Singleton
	
	#region Serialize Class
	[System.Serializable]
	public class StageBg 
	{
		public string Category = string.Empty;
		public int Index = -1;
		public string Metadata = string.Empty;
		public string Name = string.Empty;
		public string Prefab = string.Empty;
	}
	#endregion Serialzie Class
	
	/// <summary>
	/// Every entry is added with Add, so two entries sharing an Index make the rebuild throw
	/// partway, leaving the dictionary partly filled.
	/// </summary>
	public override void ResetDictionary()
	{
		m_StageBgsDict.Clear();
		
		using ( List<StageBg>.Enumerator iter = m_StageBgs.GetEnumerator() )
		{
			while( iter.MoveNext() )
			{
				m_StageBgsDict.Add( iter.Current.Index, iter.Current );
			}
		}
	}
	
	
	/// <summary>
	/// Reads only "Table/stagebgs" and replaces the list contents with its entries.
	/// </summary>
	public override void PopulateDataTable()
	{
		m_StageBgs.Clear();
	
		TextAsset xmlTextAsset		= TGLoader.Load( "Table/stagebgs","txt" ) as TextAsset;
	
		XmlDocument xmlDoc 			= TGXmlReader.loadXml( xmlTextAsset );
	
		foreach ( XmlNode childNode in xmlDoc.DocumentElement.ChildNodes )
		{
		    if ( childNode.Name.Equals( "StageBg" ) )
		    {
		        StageBg data			= new StageBg();

		        if ( childNode.Attributes[ "Index" ] != null )
		        {
		            // An empty Index value becomes -1; any other value goes through int.Parse,
		            // which throws when it is not a whole number.
		            data.Index          = ( childNode.Attributes[ "Index"].Value == null || childNode.Attributes[ "Index" ].Value.Equals(string.Empty ) ) ? -1 : int.Parse( childNode.Attributes[ "Index" ].Value );
		        }

		        if ( childNode.Attributes[ "Metadata" ] != null )
		        {
		            data.Metadata       = childNode.Attributes[ "Metadata" ].Value;
		        }

		        if ( childNode.Attributes[ "Name" ] != null )
		        {
		            data.Name           = childNode.Attributes[ "Name" ].Value;
		        }

		        if ( childNode.Attributes[ "Prefab" ] != null )
		        {
		            data.Prefab         = childNode.Attributes[ "Prefab" ].Value;
		        }

		        // Category comes from a child element, not an attribute; with several "Category"
		        // children the last one's text is kept.
		        foreach( XmlNode nChildNode in childNode.ChildNodes ) 
		        {
		            if ( nChildNode.Name.Equals( "Category" ) )
		            {
		                data.Category       = nChildNode.InnerText;
		            }
		        }
		        m_StageBgs.Add( data );
		    }
		}
	}
	
	/// <summary>
	/// A missing or empty second part defaults to 1, so "4" gives (4, 1).
	/// </summary>
	private Vector2 GetVector2( string data )
    {
        string[] arr = data.Split(',');

        Vector2 vec = new Vector2( float.Parse( arr[0] ), arr.Length > 1 && !string.IsNullOrEmpty( arr[1] ) ? float.Parse( arr[1] ) : 1.0f );

        return vec;
    }

    /// <summary>
    /// "1,2" gives (1, 2, 1), the missing third part defaulting to 1.
    /// </summary>
    private Vector3 GetVector3( string data )
    {
        string[] arr = data.Split(',');

        Vector3 vec = new Vector3( float.Parse( arr[0] ),
                                    arr.Length > 1 && !string.IsNullOrEmpty( arr[1] ) ? float.Parse( arr[1] ) : 1.0f,
                                    arr.Length > 2 && !string.IsNullOrEmpty( arr[2] ) ? float.Parse( arr[2] ) : 1.0f );

        return vec;
    }

    /// <summary>
    /// Each missing or empty part after the first becomes 1, so "1,,,0" gives (1, 1, 1, 0).
    /// </summary>
    private Vector4 GetVector4( string data )
    {
        string[] arr = data.Split(',');

        Vector4 vec = new Vector4( float.Parse( arr[0] ),
                                    arr.Length > 1 && !string.IsNullOrEmpty( arr[1] ) ? float.Parse( arr[1] ) : 1.0f,
                                    arr.Length > 2 && !string.IsNullOrEmpty( arr[2] ) ? float.Parse( arr[2] ) : 1.0f,
                                    arr.Length > 3 && !string.IsNullOrEmpty( arr[3] ) ? float.Parse( arr[3] ) : 1.0f );

        return vec;
    }
}
