/*
 * Loads dropped-item rows from the single XML resource "Table/droppeditems" into m_DroppedItems
 * and exposes them by Index through a dictionary. Each row is an integer Index and a Name string.
 * PopulateDataTable only rebuilds the list; GetDroppedItem and DroppedItems see the new rows only
 * after ResetDictionary runs. Each constructor call replaces the static Instance.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class TGDroppeditemsTable : TGTableBase
{
	private static TGDroppeditemsTable _instance = null;
	
	[Serializable]
	public class DroppedItem
	{
		public int Index = -1;
		public string Name = string.Empty;
		
	}
	public List<DroppedItem> m_DroppedItems = new List<DroppedItem>();
	private Dictionary< int, DroppedItem > m_DroppedItemsDict = new Dictionary< int, DroppedItem >();
	
	
	//----------------FUNCTIONS-----------------------
	public TGDroppeditemsTable() 
	{
		_instance = this;
	}

	public static TGDroppeditemsTable Instance {
		get { return _instance; }
	}

	public Dictionary<int, DroppedItem> DroppedItems
	{
		get { return m_DroppedItemsDict; }
	}
	
	public DroppedItem GetDroppedItem(int Index) {
		DroppedItem tableData = null;
		if(!m_DroppedItemsDict.TryGetValue(Index,out tableData))
			return null;
		return tableData;
	}
	
	public override void ResetDictionary () {
		// Does not skip duplicates: a repeated Index in the list throws ArgumentException from Add.
		m_DroppedItemsDict.Clear();
		foreach(DroppedItem data in m_DroppedItems) m_DroppedItemsDict.Add(data.Index, data);
	}
	
	public override void PopulateDataTable () {
		// Clearing first means a repeated call replaces rows rather than appending to them.
		m_DroppedItems.Clear();
		
		// Only this one resource is read; no numbered follow-on resources are tried.
		TextAsset xmlTextAsset = TGLoader.Load("Table/droppeditems", "txt") as TextAsset;
		
		XmlDocument xmlDocument 	= TGXmlReader.loadXml(xmlTextAsset);
		
		XmlNode root = xmlDocument.DocumentElement;
		foreach(XmlNode node in root.ChildNodes)
		{
			if(node.Name.Equals("DroppedItem"))
			{
				DroppedItem tableData = new DroppedItem();
				if(node.Attributes["Index"] != null)
				{
					// A missing attribute keeps -1 and an empty value stores -1. "12" stores 12,
					// and non-numeric text throws FormatException from Int32.Parse.
					tableData.Index = ((node.Attributes["Index"].Value == null || node.Attributes["Index"].Value.Equals(""))?-1:Int32.Parse(node.Attributes["Index"].Value));
				}
				if(node.Attributes["Name"] != null)
				{
					// Stored as the raw attribute text; a row without the attribute keeps an empty
					// Name.
					tableData.Name = node.Attributes["Name"].Value;
				}
				foreach(XmlNode node3 in node.ChildNodes) {
				}
				
				
				m_DroppedItems.Add(tableData);
			}
			
		}
		
	}
	
	/// <summary>
	/// Components after the first default to 1.0 when absent or empty, e.g. "4," splits into "4"
	/// and "" and gives (4, 1).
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
