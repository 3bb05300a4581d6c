/*
 * Loads ShopGroup rows from the single Table/shop text asset into m_ShopGroups, with no numbered
 * follow-on assets. ResetDictionary then keys the rows by Index for GetShopGroup and ShopGroups.
 * Attributes go through int.Parse, so an empty value maps to -1 but any other non-numeric value
 * throws. Name and NameSID are stored as integers, and each group keeps exactly one From record.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

public class TGShopTable : TGTableBase
{
	private static TGShopTable _instance;
	
	public List<ShopGroup> m_ShopGroups = new List<ShopGroup>();
	private Dictionary<int, ShopGroup> m_ShopGroupsDict = new Dictionary<int, ShopGroup>();
	
	public TGShopTable()
	{
		_instance = this;
	}
	
	public static TGShopTable Instance
	{
		get
		{
			return _instance;
		}
	}
	
	public Dictionary<int, ShopGroup> ShopGroups
	{
		get
		{
			return m_ShopGroupsDict;
		}
	}
	
	public ShopGroup GetShopGroup(int Index)
	{
		ShopGroup outShopGroup = null;
		if(m_ShopGroupsDict.TryGetValue(Index, out outShopGroup) == false)
		{
			return null;
		}
		
		return outShopGroup;
	}
	

	/// <summary>
	/// Add throws on a duplicate Index, so two groups sharing an Index throw ArgumentException.
	/// </summary>
	public override void ResetDictionary()
	{
		m_ShopGroupsDict.Clear();
		foreach(ShopGroup shopgroup in m_ShopGroups)
		{
			m_ShopGroupsDict.Add(shopgroup.Index, shopgroup);
		}
	}

	[System.Serializable]
	public class ShopGroup
	{
		/// <summary>
		/// Never null: a group without a From child keeps this default, with Type and Value both
		/// -1.
		/// </summary>
		public sFrom From = new sFrom();
		public System.Int32 Index = -1;
		/// <summary>
		/// Parsed as a number, not kept as text.
		/// </summary>
		public System.Int32 Name = -1;
		public System.Int32 NameSID = -1;

		[System.Serializable]
		public class sFrom
		{
			public System.Int32 Type = -1;
			public System.Int32 Value = -1;

		}
	}

	
	
	
	public override void PopulateDataTable()
	{      
		// Cleared first, so if a later int.Parse throws, the list holds only the groups added
		// before the failing one.
		m_ShopGroups.Clear();
		
        // Only this one asset is read, with no numbered shop_1, shop_2 probing.
        TextAsset baseTable = TGLoader.Load("Table/shop", "txt") as TextAsset;
    	XmlDocument xml = TGXmlReader.loadXml(baseTable);
		
		foreach (XmlNode Node in xml.DocumentElement.ChildNodes)
		{		
	
			if (Node.Name.Equals("ShopGroup"))
			{
				ShopGroup item = new ShopGroup(); 
				

				if(Node.Attributes["Index"] != null)
				{
					// Index="" gives -1 and Index="12" gives 12. Index="x" throws FormatException,
					// and digits out of int range throw OverflowException; either one ends the
					// whole load.
					item.Index = Node.Attributes["Index"].Value == null || Node.Attributes["Index"].Value.Equals(string.Empty) ? -1 : int.Parse(Node.Attributes["Index"].Value);
				}

				if(Node.Attributes["Name"] != null)
				{
					item.Name = Node.Attributes["Name"].Value == null || Node.Attributes["Name"].Value.Equals(string.Empty) ? -1 : int.Parse(Node.Attributes["Name"].Value);
				}

				if(Node.Attributes["NameSID"] != null)
				{
					item.NameSID = Node.Attributes["NameSID"].Value == null || Node.Attributes["NameSID"].Value.Equals(string.Empty) ? -1 : int.Parse(Node.Attributes["NameSID"].Value);
				}

				

				foreach(XmlNode SubNode in Node.ChildNodes)
				{ //child
					// Each From child replaces the previous one, so when there are several, the
					// last one wins.
					if(SubNode.Name.Equals("From"))
					{
						ShopGroup.sFrom subItem = new ShopGroup.sFrom();

						if(SubNode.Attributes["Type"] != null)
						{
							subItem.Type = SubNode.Attributes["Type"].Value == null || SubNode.Attributes["Type"].Value.Equals(string.Empty) ? -1 : int.Parse(SubNode.Attributes["Type"].Value);
						}

						if(SubNode.Attributes["Value"] != null)
						{
							subItem.Value = SubNode.Attributes["Value"].Value == null || SubNode.Attributes["Value"].Value.Equals(string.Empty) ? -1 : int.Parse(SubNode.Attributes["Value"].Value);
						}

						item.From = subItem;
				    }
			    }


				m_ShopGroups.Add(item);
		    }

         }
    }


	private UnityEngine.Vector2 GetVector2(string data)
	{
		string[] split = data.Split(',');
		// The first comma part is required, and missing or empty later parts become 1, so "2,"
		// gives (2, 1).
		UnityEngine.Vector2 vector = new UnityEngine.Vector2(float.Parse(split[0]), (split.Length > 1 && !string.IsNullOrEmpty(split[1]))? float.Parse(split[1]): 1);
		return vector;
	}
	
	private UnityEngine.Vector3 GetVector3(string data)
	{
		string[] split = data.Split(',');
		UnityEngine.Vector3 vector = new UnityEngine.Vector3(float.Parse(split[0]), (split.Length > 1 && !string.IsNullOrEmpty(split[1]))? float.Parse(split[1]): 1, (split.Length > 2 && !string.IsNullOrEmpty(split[2]))? float.Parse(split[2]): 1);
		return vector;
	}
	
	private UnityEngine.Vector4 GetVector4(string data)
	{ 
		string[] split = data.Split(',');
		UnityEngine.Vector4 vector = new UnityEngine.Vector4(float.Parse(split[0]), (split.Length > 1 && !string.IsNullOrEmpty(split[1]))? float.Parse(split[1]): 1, (split.Length > 2 && !string.IsNullOrEmpty(split[2]))? float.Parse(split[2]): 1, (split.Length > 3 && !string.IsNullOrEmpty(split[3]))? float.Parse(split[3]): 1);
		return vector;
	}
}
