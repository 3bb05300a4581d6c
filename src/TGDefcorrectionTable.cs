/*
 * Reads defcorrection rows from XML text resources into m_Defcorrections and serves them by Index
 * through a dictionary. Each row is an integer Index plus an ordered list of integer grades.
 * PopulateDataTable clears the list and loads the base resource, then numbered follow-ons,
 * appending rows in order; it does not touch the dictionary. ResetDictionary rebuilds the lookup
 * from the list, so GetDefcorrection and Defcorrections show the list as it was at the last
 * ResetDictionary call.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class TGDefcorrectionTable : TGTableBase
{
	/// <summary>
	/// Null until a table is constructed; after that it is the most recently constructed one.
	/// </summary>
	private static TGDefcorrectionTable _instance = null;
	
	[Serializable]
	public class Defcorrection
	{
		public int Index = -1;
		public List<int> Grades = new List<int>();
		
	}
	public List<Defcorrection> m_Defcorrections = new List<Defcorrection>();
	/// <summary>
	/// Rebuilt only by ResetDictionary, so it can lag behind m_Defcorrections after a reload.
	/// </summary>
	private Dictionary< int, Defcorrection > m_DefcorrectionsDict = new Dictionary< int, Defcorrection >();
	
	
	//----------------FUNCTIONS-----------------------
	public TGDefcorrectionTable() 
	{
		_instance = this;
	}

	public static TGDefcorrectionTable Instance {
		get { return _instance; }
	}

	public Dictionary<int, Defcorrection> Defcorrections
	{
		get { return m_DefcorrectionsDict; }
	}
	
	public Defcorrection GetDefcorrection(int Index) {
		Defcorrection tableData = null;
		if(!m_DefcorrectionsDict.TryGetValue(Index,out tableData))
			return null;
		return tableData;
	}
	
	public override void ResetDictionary () {
        m_DefcorrectionsDict.Clear();
        foreach(Defcorrection data in m_Defcorrections) {
            // Keeps the first row for an Index. A later duplicate, such as one from a numbered
            // follow-on resource, is dropped instead of making Add throw.
            if (m_DefcorrectionsDict.ContainsKey(data.Index)) {
                continue;
            }
            m_DefcorrectionsDict.Add(data.Index, data);
        }
	}
	
	public override void PopulateDataTable () {
		m_Defcorrections.Clear();
		
		UnityEngine.Object	locRes				= TGLoader.Load("Table/defcorrection", "txt");
		
		// The base resource is optional; numbered resources are still tried when it is missing.
		if(locRes)
			LoadAsset(locRes as TextAsset);
		
		// Numbering starts at 1 and stops at the first missing number, so with _1 and _3 present
		// but _2 absent, _3 is never read.
		int nextIndex = 1;
		//Load again if resource with sequence suffix exist
		while(true) {
			locRes = TGLoader.Load("Table/defcorrection" + "_" + nextIndex.ToString(), "txt");
			
			if(locRes == null) break;
			
			LoadAsset(locRes as TextAsset);
			nextIndex++;
		}
		
	}
	
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDocument 	= TGXmlReader.loadXml(xmlTextAsset);
		
		XmlNode root = xmlDocument.DocumentElement;
		foreach(XmlNode node in root.ChildNodes)
		{
			if(node.Name.Equals("Defcorrection"))
			{
				Defcorrection tableData = new Defcorrection();
				if(node.Attributes["Index"] != null)
				{
					tableData.Index = -1;
					// When the attribute exists, TryParse writes 0 on failure, so a non-numeric
					// Index becomes 0; only a missing attribute keeps -1.
					int.TryParse(((node.Attributes["Index"].Value!=null)?node.Attributes["Index"].Value:"-1"), out tableData.Index);
				}
				foreach(XmlNode node3 in node.ChildNodes) {
					if(node3.Name.Equals("Grade"))
					{
						
						// Empty Grade text stores -1; any other non-numeric text makes Int32.Parse
						// throw and aborts the load.
						tableData.Grades.Add(((node3.InnerText == null || node3.InnerText.Equals("") )?-1:Int32.Parse(node3.InnerText)));
					}
				}
				
				
				
				
				m_Defcorrections.Add(tableData);
			}
			
		}
		
	}
	
	/// <summary>
	/// The first component is required; a missing or empty later component defaults to 1.0, e.g.
	/// "2.5" gives (2.5, 1).
	/// </summary>
	Vector2 GetVector2(String data) {
		string[] array = data.Split(',');
		Vector2 ret = new Vector2(float.Parse(array[0]), ((array.Length > 1 && !string.IsNullOrEmpty(array[1]))? float.Parse(array[1]): 1.0f));
		return ret;
	}
	
	Vector3 GetVector3(String data) {
		string[] array = data.Split(',');
		Vector3 ret = new Vector3(float.Parse(array[0]), ((array.Length > 1 && !string.IsNullOrEmpty(array[1]))? float.Parse(array[1]): 1.0f),((array.Length > 2 && !string.IsNullOrEmpty(array[2]))? float.Parse(array[2]): 1.0f));
		return ret;
	}
	
	Vector4 GetVector4(String data) {
		string[] array = data.Split(',');
		Vector4 ret = new Vector4(float.Parse(array[0]), ((array.Length > 1 && !string.IsNullOrEmpty(array[1]))? float.Parse(array[1]): 1.0f),((array.Length > 2 && !string.IsNullOrEmpty(array[2]))? float.Parse(array[2]): 1.0f),((array.Length > 3 && !string.IsNullOrEmpty(array[3]))? float.Parse(array[3]): 1.0f));
		return ret;
	}
}
