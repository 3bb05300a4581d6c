/*
 * Builds the shop table from XML text assets. PopulateDataTable reads mandoleshop and then
 * numbered assets until one is missing, and LoadAsset turns each ShopGroup element into a
 * ShopGroup whose goods are keyed by their own Index. Unlike the loot tables, integer fields here
 * use int.Parse, so empty text gives -1 but other non-numeric text throws. ResetDictionary must
 * run after loading so that GetShopGroup sees the new groups.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class TGMandoleshopTable : TGTableBase
{
	private static TGMandoleshopTable _instance;
	public TGMandoleshopTable () { _instance = this; }
	public static TGMandoleshopTable Instance { get { return _instance; } }

	/// <summary>
	/// Maps exact currency names to the enum. Any unrecognised or differently cased text, such as
	/// gold, falls back to SuperGodStone.
	/// </summary>
	private TGEnums.PriceCurrencyTypes GetPriceCurrencyTypes(string typeString)
	{
		if (typeString.Equals("SuperGodStone"))
		{
			return TGEnums.PriceCurrencyTypes.SuperGodStone;	
		}
		else if (typeString.Equals("Gold"))
		{
			return TGEnums.PriceCurrencyTypes.Gold;	
		}
		else if (typeString.Equals("Spirit"))
		{
			return TGEnums.PriceCurrencyTypes.Spirit;	
		}
		else if (typeString.Equals("KRW"))
		{
			return TGEnums.PriceCurrencyTypes.KRW;	
		}
		else if (typeString.Equals("USD"))
		{
			return TGEnums.PriceCurrencyTypes.USD;	
		}
		else if (typeString.Equals("NA"))
		{
			return TGEnums.PriceCurrencyTypes.NA;	
		}
		return TGEnums.PriceCurrencyTypes.SuperGodStone;
	}
	/// <summary>
	/// Resource maps to Resource, and every other text falls back to Item.
	/// </summary>
	private TGEnums.GoodsTypes GetGoodsTypes(string typeString)
	{
		if (typeString.Equals("Item"))
		{
			return TGEnums.GoodsTypes.Item;	
		}
		else if (typeString.Equals("Resource"))
		{
			return TGEnums.GoodsTypes.Resource;	
		}
		return TGEnums.GoodsTypes.Item;
	}
	
	public List<ShopGroup> m_ShopGroups = new List<ShopGroup>();
	private Dictionary<int, ShopGroup> m_ShopGroupsDict = new Dictionary<int, ShopGroup>();
	public Dictionary<int, ShopGroup> ShopGroups { get { return m_ShopGroupsDict; } }
	
	/// <summary>
	/// Returns null for an Index not indexed by the last ResetDictionary call.
	/// </summary>
	public ShopGroup GetShopGroup (int Index)
	{
		ShopGroup shopgroup = null;
		if (!m_ShopGroupsDict.TryGetValue(Index, out shopgroup))
			return null;
		
		return shopgroup;
	}
	
	/// <summary>
	/// Keeps the first ShopGroup for each Index in list order and skips later duplicates.
	/// </summary>
	public override void ResetDictionary ()
	{
		m_ShopGroupsDict.Clear();
		
		foreach (ShopGroup AddingShopGroup in m_ShopGroups)
		{
			if (m_ShopGroupsDict.ContainsKey(AddingShopGroup.Index))
				continue;
			m_ShopGroupsDict.Add(AddingShopGroup.Index, AddingShopGroup);
		}
	}
	
	public override void PopulateDataTable ()
	{
		m_ShopGroups.Clear();

		Object asset = TGLoader.Load("Table/mandoleshop", "txt");
		if(asset)
			LoadAsset( asset as TextAsset );

		// The numbered sequence ends at the first asset that fails to load, so a gap hides every
		// asset after it.
		for(int i=1; ; i++)
		{
			asset = TGLoader.Load("Table/mandoleshop_"+i, "txt");
			if(asset == null)
				break;
			LoadAsset( asset as TextAsset );
		}
	}
	
	private void LoadAsset( TextAsset xmlTextAsset )
	{
		XmlDocument XmlDoc = TGXmlReader.loadXml(xmlTextAsset);
		
		foreach(XmlNode node in XmlDoc.DocumentElement.ChildNodes)
		{
			if (node.Name.Equals("ShopGroup"))
			{
				ShopGroup addShopGroup = new ShopGroup();
				
				if (node.Attributes["Index"] != null)
				{
					// An empty Index gives -1, but text such as abc makes int.Parse throw
					// FormatException. That exception leaves LoadAsset, so this group and the rest
					// of the asset are not added to m_ShopGroups.
					addShopGroup.Index = (node.Attributes["Index"].Value == null || node.Attributes["Index"].Value.Equals(string.Empty) ? -1 : int.Parse(node.Attributes["Index"].Value));
				}
				
				if (node.Attributes["Name"] != null)
				{
					addShopGroup.Name = node.Attributes["Name"].Value;
				}
				
				if (node.Attributes["NameSID"] != null)
				{
					addShopGroup.NameSID = node.Attributes["NameSID"].Value;
				}
				
				// Only Goods children count; other elements inside a ShopGroup are ignored.
				foreach(XmlNode child in node.ChildNodes)
				{
					if (child.Name.Equals("Goods"))
					{
						ShopGroup.sGoods addGoods = new ShopGroup.sGoods();
						
						if (child.Attributes["Index"] != null)
						{
							addGoods.Index = (child.Attributes["Index"].Value == null || child.Attributes["Index"].Value.Equals(string.Empty) ? -1 : int.Parse(child.Attributes["Index"].Value));
						}
						
						if (child.Attributes["Name"] != null)
						{
							addGoods.Name = child.Attributes["Name"].Value;
						}
						
						if (child.Attributes["NameSID"] != null)
						{
							addGoods.NameSID = child.Attributes["NameSID"].Value;
						}
						
						foreach(XmlNode child_child in child.ChildNodes)
						{
							if (child_child.Name.Equals("GoodsIcon"))
							{
								addGoods.GoodsIcon = child_child.InnerText;
							}
							else if (child_child.Name.Equals("Item"))
							{
								ShopGroup.sGoods.sItem addItem = new ShopGroup.sGoods.sItem();
								foreach(XmlNode child_child_child in child_child.ChildNodes)
								{
									// The nested Item element holds its own Item and Quantity
									// children. As with Index, an empty value gives -1.
									if (child_child_child.Name.Equals("Item"))
									{
										addItem.Item = (child_child_child.InnerText == null || child_child_child.InnerText.Equals(string.Empty) ? -1 : int.Parse(child_child_child.InnerText));
									}
									else if (child_child_child.Name.Equals("Quantity"))
									{
										addItem.Quantity = (child_child_child.InnerText == null || child_child_child.InnerText.Equals(string.Empty) ? -1 : int.Parse(child_child_child.InnerText));
									}
								}
								addGoods.Item = addItem;
							}
							else if (child_child.Name.Equals("Price"))
							{
								ShopGroup.sGoods.sPrice addPrice = new ShopGroup.sGoods.sPrice();
								foreach(XmlNode child_child_child in child_child.ChildNodes)
								{
									if (child_child_child.Name.Equals("Currency"))
									{
										// Currency text goes through GetPriceCurrencyTypes, and a
										// Price element without a Currency child keeps the enum's
										// default value.
										addPrice.Currency = GetPriceCurrencyTypes (child_child_child.InnerText);
									}
									else if (child_child_child.Name.Equals("Price"))
									{
										// The inner Price child holds the amount as an integer, so
										// a decimal amount such as 1.99 makes int.Parse throw.
										addPrice.Price = (child_child_child.InnerText == null || child_child_child.InnerText.Equals(string.Empty) ? -1 : int.Parse(child_child_child.InnerText));
									}
								}
								addGoods.Price = addPrice;
							}
							else if (child_child.Name.Equals("ShortDesc"))
							{
								addGoods.ShortDesc = child_child.InnerText;
							}
							else if (child_child.Name.Equals("Type"))
							{
								addGoods.Type = GetGoodsTypes (child_child.InnerText);
							}
						}
						// Dictionary.Add throws ArgumentException when the key already exists. Two
						// Goods with the same Index in one ShopGroup, or two without an Index
						// attribute (both use -1), stop loading the asset at this point.
						addShopGroup.Goodss.Add(addGoods.Index, addGoods);
					}
				}
				
				m_ShopGroups.Add(addShopGroup);
			}
		}
	}

	/// <summary>
	/// Splits comma-separated text. The first component must parse or float.Parse throws, and
	/// missing or empty later components become 1, so "1,2" gives (1, 2).
	/// </summary>
	private Vector2 GetVector2(string data)
	{
		string[] parameters = data.Split(new char[] { ',' });
		Vector2 v2 = new Vector2(
			float.Parse(parameters[0]),
			(parameters.Length > 1 && !string.IsNullOrEmpty(parameters[1]) ? float.Parse(parameters[1]) : 1f)
			);
		return v2;
	}
	private Vector3 GetVector3(string data)
	{
		string[] parameters = data.Split(new char[] { ',' });
		Vector3 v3 = new Vector3(
			float.Parse(parameters[0]),
			(parameters.Length > 1 && !string.IsNullOrEmpty(parameters[1]) ? float.Parse(parameters[1]) : 1f),
			(parameters.Length > 2 && !string.IsNullOrEmpty(parameters[2]) ? float.Parse(parameters[2]) : 1f)
			);
		return v3;
	}
	private Vector4 GetVector4(string data)
	{
		string[] parameters = data.Split(new char[] { ',' });
		Vector4 v4 = new Vector4(
			float.Parse(parameters[0]),
			(parameters.Length > 1 && !string.IsNullOrEmpty(parameters[1]) ? float.Parse(parameters[1]) : 1f),
			(parameters.Length > 2 && !string.IsNullOrEmpty(parameters[2]) ? float.Parse(parameters[2]) : 1f),
			(parameters.Length > 3 && !string.IsNullOrEmpty(parameters[3]) ? float.Parse(parameters[3]) : 1f)
			);
		return v4;
	}
	
	/// <summary>
	/// An Index of -1 and empty strings mark attributes the XML left out. Goodss is keyed by each
	/// sGoods Index.
	/// </summary>
	[System.Serializable]
	public class ShopGroup
	{
		public int Index = -1;
		public string Name = string.Empty;
		public string NameSID = string.Empty;
		[System.Serializable]
		public class sGoods
		{
			public TGEnums.GoodsTypes Type;
			public string GoodsIcon = string.Empty;
			public int Index = -1;
			[System.Serializable]
			public class sItem
			{
				public int Item = -1;
				public int Quantity = -1;
			}
			public sItem Item = new sItem();
			public string Name = string.Empty;
			public string NameSID = string.Empty;
			[System.Serializable]
			public class sPrice
			{
				public TGEnums.PriceCurrencyTypes Currency;
				public int Price = -1;
			}
			public sPrice Price = new sPrice();
			public string ShortDesc = string.Empty;
		}
		public Dictionary<int, sGoods> Goodss = new Dictionary<int, sGoods>();
	}
}
