/*
 * Loads sound entries from one or more XML text tables into a list, then indexes them by Index for
 * lookup. PopulateDataTable reads the base table and then numbered extension tables, handing each
 * to LoadAsset, which appends one Sound per "Sound" element. Lookups through Sounds and GetSound
 * read only the dictionary, so ResetDictionary must run after PopulateDataTable before new entries
 * can be found. The newest instance built becomes the static Instance.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class TGSoundsTable : TGTableBase
{
	#region Declaration
	/// <summary>
	/// Set by every constructor call, so Instance is whichever table object was built last.
	/// </summary>
	static TGSoundsTable _instance = null;
	
	public List<Sound> m_Sounds = new List<Sound>();
	
	/// <summary>
	/// Built from m_Sounds by ResetDictionary; stays empty or stale until that runs.
	/// </summary>
	private Dictionary<int, Sound> m_SoundsDict = new Dictionary<int, Sound>();
	#endregion Declaration
	
	#region Constructors
	public TGSoundsTable() 
	{
		_instance = this;
	}
	#endregion Constructors
	
	#region Singleton
	public static TGSoundsTable Instance
	{
		get { return _instance; }
	}
	
	public Dictionary<int, Sound> Sounds
	{
		get { return m_SoundsDict; }
	}
	
	/// <summary>
	/// Returns null when no entry with this Index has been indexed.
	/// </summary>
	public Sound GetSound( int Index )
	{
		Sound value = null;
		if ( !m_SoundsDict.TryGetValue( Index, out value ) )
		{
		    return null;
		}
		
		return value;
	}
	#endregion Singleton
	
	#region Serialize Class
	[System.Serializable]
	public class Sound 
	{
		public int Index = -1;
		public string Name = string.Empty;
		public string NameSID = string.Empty;
		public string resource = string.Empty;
	}
	#endregion Serialzie Class
	
	/// <summary>
	/// Rebuilds the lookup from m_Sounds; when two entries share an Index the first in list order
	/// is kept and later ones are skipped.
	/// </summary>
	public override void ResetDictionary()
	{
		m_SoundsDict.Clear();
		
		using ( List<Sound>.Enumerator iter = m_Sounds.GetEnumerator() )
		{
			while( iter.MoveNext() )
			{
				if ( m_SoundsDict.ContainsKey( iter.Current.Index ) )
				{
				    continue;
				}
				
				m_SoundsDict.Add( iter.Current.Index, iter.Current );
			}
		}
	}
	
	
	/// <summary>
	/// Clears the list, then loads "Table/sounds" if present, followed by "Table/sounds_1",
	/// "Table/sounds_2" and so on, stopping at the first numbered table that fails to load.
	/// </summary>
	public override void PopulateDataTable()
	{
		m_Sounds.Clear();

		UnityEngine.Object obj = TGLoader.Load( "Table/sounds","txt" );

		if ( obj )
		{
			LoadAsset( obj as TextAsset );
		}

		// The numbered tables are tried even when the base table is absent.
		int index = 1;
		while(true)
		{
			obj = TGLoader.Load( "Table/sounds_" + index,"txt" );

			if (obj == null)
				break;

			LoadAsset( obj as TextAsset );
			index++;
		}
	}

	/// <summary>
	/// Appends a Sound for each direct "Sound" child of the root; other elements are ignored.
	/// </summary>
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDoc = TGXmlReader.loadXml( xmlTextAsset );

		foreach ( XmlNode childNode in xmlDoc.DocumentElement.ChildNodes )
		{
		    if ( childNode.Name.Equals( "Sound" ) )
		    {
		        Sound data			= new Sound();

		        if ( childNode.Attributes[ "Index" ] != null )
		        {
		            data.Index          = -1;
		            // A missing attribute leaves Index at -1, but a non-numeric value leaves 0,
		            // since TryParse writes 0 on failure.
		            int.TryParse( childNode.Attributes[ "Index" ].Value != null?childNode.Attributes[ "Index" ].Value : "-1", out data.Index );
		        }

		        if ( childNode.Attributes[ "Name" ] != null )
		        {
		            data.Name           = childNode.Attributes[ "Name" ].Value;
		        }

		        if ( childNode.Attributes[ "NameSID" ] != null )
		        {
		            data.NameSID        = childNode.Attributes[ "NameSID" ].Value;
		        }


		        foreach( XmlNode nChildNode in childNode.ChildNodes ) 
		        {
		            if ( nChildNode.Name.Equals( "resource" ) )
		            {
		                // With several "resource" children the last one's text wins.
		                data.resource       = nChildNode.InnerText;
		            }
		        }
		        m_Sounds.Add( data );
		    }
		}
	}
	
	/// <summary>
	/// Splits on commas; the first part must parse, while a missing or empty later part becomes 1,
	/// so "2" gives (2, 1).
	/// </summary>
	private Vector2 GetVector2( string data )
    {
        string[] arr = data.Split(',');

        Vector2 vec = new Vector2( float.Parse( arr[0] ), arr.Length > 1 && !string.IsNullOrEmpty( arr[1] ) ? float.Parse( arr[1] ) : 1.0f );

        return vec;
    }

    /// <summary>
    /// Same rule per component: "2,,3" gives (2, 1, 3).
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
    /// "0.5" gives (0.5, 1, 1, 1); an empty first part makes float.Parse throw.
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
