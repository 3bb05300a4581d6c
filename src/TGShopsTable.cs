/*
 * Reads shop item definitions from XML text assets into a list of Item records and a lookup keyed
 * by Index. PopulateDataTable clears the list, then reads "Table/shops" and each numbered
 * "Table/shops_N" file in turn. Each file goes to LoadAsset, which turns every Item element into
 * an Item appended to m_Items. The dictionary is built separately by ResetDictionary, so GetItem
 * and Items reflect newly loaded data only after that call follows a populate. The constructor
 * stores the newest instance in a static field that Instance returns.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

public class TGShopsTable : TGTableBase
{
	/// <summary>
	/// Overwritten by every constructor call, so Instance returns the most recently constructed
	/// table.
	/// </summary>
	private static TGShopsTable _instance;

	[Serializable]
	public class Item
	{
		[Serializable]
		public class sPrice
		{
			public TGEnums.ShopItemType Type;
			/// <summary>
			/// Stays -1 when the Price element has no Value child, because LoadAsset writes it only
			/// on a matching child.
			/// </summary>
			public int Value = -1;
		}
		[Serializable]
		public class sStock
		{
			public TGEnums.ShopItemType Type;
			public int Count = -1;
			/// <summary>
			/// Count and Value stay -1 unless the Stock element supplies a matching child.
			/// </summary>
			public int Value = -1;
		}
		[Serializable]
		public class sPurchaseLimit
		{
			public bool isLimit;
		}

		public TGEnums.ShopType ShopType;
		public string AndroidShopCode = string.Empty;
		public string Dialog = string.Empty;
		public string Icon = string.Empty;
		/// <summary>
		/// Stays -1 when the Item element has no Index attribute.
		/// </summary>
		public int Index = -1;
		public string Name = string.Empty;
		public string NameSID = string.Empty;
		public sPrice Price = new sPrice();
		public sPurchaseLimit PurchaseLimit = new sPurchaseLimit();
		/// <summary>
		/// Gets one entry per Stock element, in document order, and is empty when an item has none.
		/// </summary>
		public List<sStock> Stocks = new List<sStock>();
		public bool isPackage;
	}

	/// <summary>
	/// Items from all loaded files go here, so the same Index can appear more than once.
	/// </summary>
	public List<Item> m_Items = new List<Item>();
	/// <summary>
	/// Holds at most one Item per Index and is filled only by ResetDictionary.
	/// </summary>
	private Dictionary<int, Item> m_ItemsDict = new Dictionary<int, Item>();

	public TGShopsTable()
	{
		_instance = this;
	}

	public static TGShopsTable Instance
	{
		get { return _instance; }
	}

	/// <summary>
	/// Matching is exact and case-sensitive, and any unlisted text maps to NA. For example, "gold"
	/// returns NA while "Gold" returns Gold.
	/// </summary>
	private TGEnums.ShopItemType GetShopItemType(string typeString)
	{
		if( typeString.Equals( "NA" ) )
		{
			return TGEnums.ShopItemType.NA;
		}
		else if( typeString.Equals( "Cash" ) )
		{
			return TGEnums.ShopItemType.Cash;
		}
		else if( typeString.Equals( "SuperGodStone" ) )
		{
			return TGEnums.ShopItemType.SuperGodStone;
		}
		else if( typeString.Equals( "FreeSuperGodStone" ) )
		{
			return TGEnums.ShopItemType.FreeSuperGodStone;
		}
		else if( typeString.Equals( "Gold" ) )
		{
			return TGEnums.ShopItemType.Gold;
		}
		else if( typeString.Equals( "APointPercent" ) )
		{
			return TGEnums.ShopItemType.APointPercent;
		}
		else if( typeString.Equals( "BPointPercent" ) )
		{
			return TGEnums.ShopItemType.BPointPercent;
		}
		else if( typeString.Equals( "APointAdd" ) )
		{
			return TGEnums.ShopItemType.APointAdd;
		}
		else if( typeString.Equals( "BPointAdd" ) )
		{
			return TGEnums.ShopItemType.BPointAdd;
		}
		else if( typeString.Equals( "Item" ) )
		{
			return TGEnums.ShopItemType.Item;
		}

		else if( typeString.Equals( "BoostItem" ) )
		{
			return TGEnums.ShopItemType.BoostItem;
		}
		else if( typeString.Equals( "StorageExceed" ) )
		{
			return TGEnums.ShopItemType.StorageExceed;
		}

		else if( typeString.Equals( "DarkToken" ) )
		{
			return TGEnums.ShopItemType.DarkToken;
		}
		else if( typeString.Equals( "LightToken" ) )
		{
			return TGEnums.ShopItemType.LightToken;
		}
		else if( typeString.Equals( "FireToken" ) )
		{
			return TGEnums.ShopItemType.FireToken;
		}
		else if( typeString.Equals( "AquaToken" ) )
		{
			return TGEnums.ShopItemType.AquaToken;
		}
		else if( typeString.Equals( "EarthToken" ) )
		{
			return TGEnums.ShopItemType.EarthToken;
		}
		else if( typeString.Equals( "RandomBox" ) )
		{
			return TGEnums.ShopItemType.RandomBox;
		}

		return TGEnums.ShopItemType.NA;
	}

	/// <summary>
	/// Follows the same rule as GetShopItemType: names are matched exactly, and anything else
	/// becomes NA.
	/// </summary>
	private TGEnums.ShopType GetShopType(string typeString)
	{
		if( typeString.Equals( "NA" ) )
		{
			return TGEnums.ShopType.NA;
		}
		else if( typeString.Equals( "ItemShop" ) )
		{
			return TGEnums.ShopType.ItemShop;
		}
		else if( typeString.Equals( "BoostShop" ) )
		{
			return TGEnums.ShopType.BoostShop;
		}
		else if( typeString.Equals( "StorageExceedShop" ) )
		{
			return TGEnums.ShopType.StorageExceedShop;
		}

		return TGEnums.ShopType.NA;
	}

	public Dictionary<int, Item> Items { get { return m_ItemsDict; } }

	/// <summary>
	/// Returns null for an unknown Index, and also for every Index if ResetDictionary has not run
	/// since loading.
	/// </summary>
	public Item GetItem( int Index )
	{
		Item value = null;

		if( !m_ItemsDict.TryGetValue(Index, out value) )
		{
			return null;
		}

		return value;
	}

	/// <summary>
	/// On a duplicate Index the first item in m_Items wins. For example, items with Index 5, 5, 7
	/// leave the first 5 and the 7 in the dictionary.
	/// </summary>
	public override void ResetDictionary()
	{
		m_ItemsDict.Clear();

		foreach( Item pr in m_Items )
		{
			if( m_ItemsDict.ContainsKey( pr.Index ) )
			{
				continue;
			}

			m_ItemsDict.Add( pr.Index, pr );
		}
	}

	/// <summary>
	/// Only m_Items is cleared here, so the dictionary keeps the old entries until ResetDictionary
	/// is called.
	/// </summary>
	public override void PopulateDataTable()
	{
		m_Items.Clear();

		UnityEngine.Object textObj = TGLoader.Load( "Table/shops", "txt" );
		TextAsset xmlTextAsset;

		// The unnumbered base file is optional, and the numbered files are still read when it is
		// missing.
		if( textObj != null )
		{
			xmlTextAsset = textObj as TextAsset;
			LoadAsset( xmlTextAsset );
		}

		// Numbering starts at 1 and stops at the first missing file. If shops_1 and shops_2 exist
		// but shops_3 does not, shops_4 is never read.
		int index = 1;
		while( true )
		{
			textObj = TGLoader.Load( "Table/shops_" + index.ToString(), "txt" );
			if( textObj == null )
			{
				break;
			}
			xmlTextAsset = textObj as TextAsset;
			LoadAsset( xmlTextAsset );
			index += 1;
		}
	}

	/// <summary>
	/// Reads only direct children of the root named Item and skips other elements. Inside an item,
	/// a repeated Price or PurchaseLimit replaces the earlier one, while each Stock is appended.
	/// </summary>
	private void LoadAsset( TextAsset xmlTextAsset )
	{
		XmlDocument xDoc = TGXmlReader.loadXml( xmlTextAsset );
	
		foreach( XmlNode xNode in xDoc.DocumentElement.ChildNodes )
		{
			if( xNode.Name.Equals( "Item" ) )
			{
				Item item = new Item();

				if( xNode.Attributes["Index"] != null )
				{
					item.Index = -1;
					int.TryParse( xNode.Attributes["Index"].Value != null ? xNode.Attributes["Index"].Value : "-1", out item.Index );
				}

				if( xNode.Attributes["Name"] != null )
				{
					item.Name = xNode.Attributes["Name"].Value;
				}
				
				if( xNode.Attributes["NameSID"] != null )
				{
					item.NameSID = xNode.Attributes["NameSID"].Value;
				}
				
				foreach( XmlNode child in xNode.ChildNodes )
				{
					if( child.Name.Equals( "AndroidShopCode" ) )
					{
						item.AndroidShopCode = child.InnerText;
					}
					else if( child.Name.Equals( "Dialog" ) )
					{
						item.Dialog = child.InnerText;
					}
					else if( child.Name.Equals( "Icon" ) )
					{
						item.Icon = child.InnerText;
					}
					else if( child.Name.Equals( "Price" ) )
					{
						// A fresh sPrice replaces the default one, so a Price element without a
						// Type child leaves Type at the enum's default value.
						Item.sPrice pr = new Item.sPrice();

						foreach( XmlNode gchild in child.ChildNodes )
						{
							if( gchild.Name.Equals( "Type" ) )
							{
								pr.Type = GetShopItemType( gchild.InnerText );
							}
							else if( gchild.Name.Equals( "Value" ) )
							{
								pr.Value = -1;
								int.TryParse( gchild.InnerText != null ? gchild.InnerText : "-1", out pr.Value );
							}
						}

						item.Price = pr;
					}
					else if( child.Name.Equals( "PurchaseLimit" ) )
					{
						Item.sPurchaseLimit pl = new Item.sPurchaseLimit();
	
						foreach( XmlNode gchild in child.ChildNodes )
						{
							if( gchild.Name.Equals( "isLimit" ) )
							{
								// The text is upper-cased before the comparison, so "true" and
								// "True" both count as true, and any other text gives false.
								pl.isLimit = gchild.InnerText.ToUpper().Equals("TRUE");
							}
						}

						item.PurchaseLimit = pl;
					}
					else if( child.Name.Equals( "ShopType" ) ) 
					{
						item.ShopType = GetShopType( child.InnerText );
					}
					else if( child.Name.Equals( "Stock" ) ) 
					{
						Item.sStock st = new Item.sStock();

						foreach( XmlNode gchild in child.ChildNodes )
						{
							if( gchild.Name.Equals( "Count" ) )
							{
								st.Count = -1;
								int.TryParse( gchild.InnerText != null ? gchild.InnerText : "-1", out st.Count );
							}
							else if( gchild.Name.Equals( "Type" ) )
							{
								st.Type = GetShopItemType( gchild.InnerText );
							}
							else if( gchild.Name.Equals( "Value" ) )
							{
								st.Value = -1;
								int.TryParse( gchild.InnerText != null ? gchild.InnerText : "-1", out st.Value );
							}
						}

						item.Stocks.Add( st );
					}
					else if( child.Name.Equals( "isPackage" ) ) 
					{
						item.isPackage = child.InnerText.ToUpper().Equals("TRUE");
					}
				}

				m_Items.Add( item );
			}
		}
	}

	/// <summary>
	/// Splits on commas. A missing or empty second component becomes 1.0, so "3," gives (3, 1).
	/// float.Parse uses the current culture and throws if the first component is not a number.
	/// </summary>
	private Vector2 GetVector2( string data )
	{
		string[] arrayData = data.Split( new char[]{ ',' } );
		
		Vector2 Data = new Vector2( float.Parse( arrayData[0] ), ( arrayData.Length > 1 && !string.IsNullOrEmpty( arrayData[1] ) ? float.Parse( arrayData[1] ) : 1.0f ) );
		return Data;
	}
	
	/// <summary>
	/// The same defaulting applies per component: "2,,5" gives (2, 1, 5).
	/// </summary>
	private Vector3 GetVector3( string data )
	{
		string[] arrayData = data.Split( new char[]{ ',' } );
		
		Vector3 Data = new Vector3( float.Parse( arrayData[0] ), ( arrayData.Length > 1 && !string.IsNullOrEmpty( arrayData[1] ) ? float.Parse( arrayData[1] ) : 1.0f ), ( arrayData.Length > 2 && !string.IsNullOrEmpty( arrayData[2] ) ? float.Parse( arrayData[2] ) : 1.0f ) );
		return Data;
	}
	
	/// <summary>
	/// Every component after the first defaults to 1.0 when missing or empty, so "0.5" gives (0.5,
	/// 1, 1, 1).
	/// </summary>
	private Vector4 GetVector4( string data )
	{
		string[] arrayData = data.Split( new char[]{ ',' } );
		
		Vector4 Data = new Vector4( float.Parse( arrayData[0] ), ( arrayData.Length > 1 && !string.IsNullOrEmpty( arrayData[1] ) ? float.Parse( arrayData[1] ) : 1.0f ), ( arrayData.Length > 2 && !string.IsNullOrEmpty( arrayData[2] ) ? float.Parse( arrayData[2] ) : 1.0f ), ( arrayData.Length > 3 && !string.IsNullOrEmpty( arrayData[3] ) ? float.Parse( arrayData[3] ) : 1.0f )  );
		return Data;
	}
}
