/*
 * Reads field-object rows from a single XML text asset into a list and indexes them by Index.
 * PopulateDataTable fills the list and ResetDictionary rebuilds the dictionary from it;
 * GetFieldObj and FieldObjs read only that dictionary.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class TGFieldobjsTable : TGTableBase
{
	private static TGFieldobjsTable _instance;
	/// <summary>
	/// Constructing a table replaces the shared Instance, which is null until one exists.
	/// </summary>
	public TGFieldobjsTable () { _instance = this; }
	static TGFieldobjsTable () { }
	public static TGFieldobjsTable Instance { get { return _instance; } }

	#region Variables - public
	public List<FieldObj>			m_FieldObjs	= new List<FieldObj>();
	#endregion

	#region Variables - private
	private Dictionary<int, FieldObj>	m_FieldObjsDict	= new Dictionary<int, FieldObj>();
	#endregion
	
	#region functions - private
	/// <summary>
	/// Text is matched exactly; unknown or differently cased values fall back to Small, while "NA"
	/// maps to its own member.
	/// </summary>
	private TGEnums.FieldObjAreaScaleTypes GetFieldObjAreaScaleTypes(string typeString)
	{
		if (typeString.Equals("Small"))						return TGEnums.FieldObjAreaScaleTypes.Small;
		else if (typeString.Equals("Normal"))				return TGEnums.FieldObjAreaScaleTypes.Normal;
		else if (typeString.Equals("Large"))				return TGEnums.FieldObjAreaScaleTypes.Large;
		else if (typeString.Equals("Road"))					return TGEnums.FieldObjAreaScaleTypes.Road;
		else if (typeString.Equals("NA"))					return TGEnums.FieldObjAreaScaleTypes.NA;
		else 												return TGEnums.FieldObjAreaScaleTypes.Small;
	}
	#endregion
	
	#region Properties - public
	public Dictionary<int, FieldObj>	FieldObjs	{ get { return m_FieldObjsDict; } }
	#endregion
	
	#region Functions - public

	public FieldObj	GetFieldObj(int Index)
	{
		FieldObj info = null;
		// Returns null when the Index has no entry.
		if (!m_FieldObjsDict.TryGetValue(Index, out info))
			return null;
		return info;
	}
	#endregion
	
	#region functions - implementation : TGTableBase
	/// <summary>
	/// This clears the dictionary first but does not skip duplicates. A repeated Index
	/// throws ArgumentException.
	/// </summary>
	public override void ResetDictionary()
	{
		m_FieldObjsDict.Clear();
		foreach (var item in m_FieldObjs)
		{
			m_FieldObjsDict.Add(item.Index, item);
		}
	}
	
	public override void PopulateDataTable()
	{
		m_FieldObjs.Clear();
		// Only this one asset is read, with no numbered continuation files.
		TextAsset xmlTextAsset = TGLoader.Load("Table/fieldobjs", "txt") as TextAsset;
		XmlDocument xmlDoc = TGXmlReader.loadXml(xmlTextAsset);
		XmlNode node = xmlDoc.DocumentElement;
		
		// Child nodes of the root other than FieldObj elements are skipped.
		foreach(XmlNode subNode in node.ChildNodes)
		{
			if(subNode.Name.Equals("FieldObj") == false) continue;

			FieldObj fieldobj = new FieldObj();
			// An empty Index becomes -1, but non-numeric text makes int.Parse throw out of
			// PopulateDataTable, leaving the rows parsed so far in the list.
			if(subNode.Attributes["Index"] != null) fieldobj.Index = (subNode.Attributes["Index"].Value == null) || subNode.Attributes["Index"].Value.Equals(string.Empty) ? -1 : int.Parse(subNode.Attributes["Index"].Value);
			if(subNode.Attributes["Name"] != null) fieldobj.Name = subNode.Attributes["Name"].Value;
			if(subNode.Attributes["Prefab"] != null) fieldobj.Prefab = subNode.Attributes["Prefab"].Value;

			foreach(XmlNode childNode in subNode.ChildNodes)
			{
				// AreaSize is the only child element read; a FieldObj without it keeps Small.
				if(childNode.Name.Equals("AreaSize"))		fieldobj.AreaSize = GetFieldObjAreaScaleTypes(childNode.InnerText);
			}
			m_FieldObjs.Add(fieldobj);
		}
	}
	
	private Vector2 GetVector2(string data)
	{
		string[] split					=	data.Split(',');
		// "7" gives (7, 1): absent or empty later parts become 1, and parsing follows the current
		// culture.
		Vector2 result					=	new Vector2(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]));
		return result;
	}
	
	private Vector3 GetVector3(string data)
	{
		string[] split					=	data.Split(',');
		// "1,2,3" gives (1, 2, 3); "1" gives (1, 1, 1).
		Vector3 result					=	new Vector3(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]), (split.Length <= 2 || string.IsNullOrEmpty(split[2])) ? 1.0f : float.Parse(split[2]));
		return result;
	}
	
	private Vector4 GetVector4(string data)
	{
		string[] split				=	data.Split(',');
		// Same rule over four parts: "0,0" gives (0, 0, 1, 1).
		Vector4 result				=	new Vector4(float.Parse(split[0]), (split.Length <= 1 || string.IsNullOrEmpty(split[1])) ? 1.0f : float.Parse(split[1]), (split.Length <= 2 || string.IsNullOrEmpty(split[2])) ? 1.0f : float.Parse(split[2]), (split.Length <= 3 || string.IsNullOrEmpty(split[3])) ? 1.0f : float.Parse(split[3]));
		return result;
	}
	#endregion
	
	#region Child-classes
	/**
	* 	class FieldObj
	*	@brief		필드객체 Table
	*/
	[System.Serializable]
	public class FieldObj
	{
		public TGEnums.FieldObjAreaScaleTypes			AreaSize					= TGEnums.FieldObjAreaScaleTypes.Small;	// AreaSize
		public int										Index						= -1;						// Index
		public string									Name						= string.Empty;				// Name
		public string									Prefab						= string.Empty;				// Prefab
	}
	#endregion
}
