/*
 * Loads item gacha definitions from XML text assets into a list of nested records and offers
 * lookup by Index. PopulateDataTable clears the list, loads the base "Table/itemgacha" asset and
 * then numbered assets, and passes each to LoadAsset, which appends ItemGacha entries with their
 * GachaGroup and GachaItem children. GetItemGacha and ItemGachas read only the dictionary, which
 * ResetDictionary rebuilds from the list, so loading alone does not update lookups. The
 * constructor publishes the most recently built table as the static Instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class TGItemgachaTable : TGTableBase
{	
	[Serializable]
	public class ItemGacha
	{
		/// <summary>
		/// Stays -1 only when the XML has no Index attribute; see the parse in LoadAsset for
		/// malformed values.
		/// </summary>
		public int Index= -1;
		public string Name= string.Empty;
		public string NameSID= string.Empty;
		public int Region= -1;
		public List<sGachaGroup> GachaGroups= new List<sGachaGroup>();


		[Serializable]
		public class sGachaGroup
		{
			public int GroupIndex= -1;
			public string Name= string.Empty;
			/// <summary>
			/// Defaults to 0 when the group has no Prob attribute.
			/// </summary>
			public float Prob;
			public int Rarity= -1;

			public List<sGachaItem> GachaItems= new List<sGachaItem>();

			[Serializable]
			public class sGachaItem
			{
				public int GachaIndex= -1;
				public int ItemIndex= -1;

			}
		}


	}

	




	private static TGItemgachaTable _instance;

	/// <summary>
	/// Each new table replaces the static instance, so Instance points at the last one constructed.
	/// </summary>
	public TGItemgachaTable()
	{
		_instance = this;
	}

	public static TGItemgachaTable Instance
	{
		get
		{
			return _instance;
		}
	}

	public List<ItemGacha> m_ItemGachas = new List<ItemGacha>();
	Dictionary<int, ItemGacha> m_ItemGachasDict = new Dictionary<int, ItemGacha>();

	public Dictionary<int, ItemGacha> ItemGachas
	{
		get
		{
			return m_ItemGachasDict;
		}
	}
	
	public ItemGacha GetItemGacha(int Index)
	{
		ItemGacha aItemGacha;
		
		if (m_ItemGachasDict.TryGetValue(Index, out aItemGacha))
		{
			return aItemGacha;
		}
		return null;
	}
	
	public override void ResetDictionary()
	{
		m_ItemGachasDict.Clear();
		foreach (ItemGacha item in m_ItemGachas)
		{
			// When two entries share an Index, the one earlier in the list wins. For example, if
			// Index 5 appears in itemgacha.txt and again in itemgacha_1.txt, the base file's entry
			// is kept.
			if(!m_ItemGachasDict.ContainsKey(item.Index))
			{
				m_ItemGachasDict.Add(item.Index, item);
			}
		}
	}
	
	public override void PopulateDataTable()
	{
		m_ItemGachas.Clear();
		UnityEngine.Object aObject = TGLoader.Load("Table/itemgacha","txt");
		// The base asset is optional; the numbered assets are still tried when it fails to load.
		if (aObject)
		{
			LoadAsset(aObject as TextAsset);
		}
		// Numbered assets are read as _1, _2, _3 and so on. The first one that fails to load ends
		// the loop, so with _2 absent, _3 is never read.
		int Index = 1;
		while(true)
		{
			aObject = TGLoader.Load("Table/itemgacha_"+Index,"txt");
			if (aObject == null)
				break;
			LoadAsset(aObject as TextAsset);
			Index++;
		}
	}
	
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument aXmlDoc = TGXmlReader.loadXml(xmlTextAsset);
		XmlNodeList aNodeList = aXmlDoc.DocumentElement.ChildNodes;

		foreach (XmlNode aNode in aNodeList)
		{
			// Only child elements named ItemGacha are read; any other top-level elements are
			// ignored.
			if (aNode.Name.Equals("ItemGacha"))
			{
				ItemGacha aItemGacha = new ItemGacha();
				if (aNode.Attributes["Index"] != null)
				{
					aItemGacha.Index = -1;
					// TryParse writes 0 into the field when the text does not parse, so a
					// malformed Index becomes 0 rather than -1. The same applies to the other
					// integer attributes below.
					Int32.TryParse(aNode.Attributes["Index"].Value != null? aNode.Attributes["Index"].Value : "-1", out aItemGacha.Index);
				}
				if (aNode.Attributes["Name"] != null)
				{
					aItemGacha.Name = aNode.Attributes["Name"].Value;
				}	
				if (aNode.Attributes["NameSID"] != null)
				{
					aItemGacha.NameSID = aNode.Attributes["NameSID"].Value;
				}	
				if (aNode.Attributes["Region"] != null)
				{
					aItemGacha.Region = -1;
					Int32.TryParse(aNode.Attributes["Region"].Value != null? aNode.Attributes["Region"].Value : "-1", out aItemGacha.Region);
				}




			foreach (XmlNode bNode in aNode.ChildNodes)
			{			
				if (bNode.Name.Equals("GachaGroup"))
				{
						ItemGacha.sGachaGroup aItemGachaGroup = new ItemGacha.sGachaGroup();
						if (bNode.Attributes["GroupIndex"] != null)
						{
							aItemGachaGroup.GroupIndex = -1;
							Int32.TryParse(bNode.Attributes["GroupIndex"].Value != null? bNode.Attributes["GroupIndex"].Value : "-1", out aItemGachaGroup.GroupIndex);
						}
						if (bNode.Attributes["Name"] != null)
						{
							aItemGachaGroup.Name = bNode.Attributes["Name"].Value;
						}	
						if (bNode.Attributes["Prob"] != null)
						{
							aItemGachaGroup.Prob = 0.0f;
							// Parsing with the invariant culture makes "0.5" read the same on any
							// device locale. AllowThousands lets "1,000.5" parse as 1000.5.
							Single.TryParse(bNode.Attributes["Prob"].Value != null? bNode.Attributes["Prob"].Value : "0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out aItemGachaGroup.Prob);
						}			
						if (bNode.Attributes["Rarity"] != null)
						{
							aItemGachaGroup.Rarity = -1;
							Int32.TryParse(bNode.Attributes["Rarity"].Value != null? bNode.Attributes["Rarity"].Value : "-1", out aItemGachaGroup.Rarity);
						}

						// Items are kept in document order within their group, and groups in
						// document order within their gacha.
						foreach (XmlNode cNode in bNode.ChildNodes)
						{
							if (cNode.Name.Equals("GachaItem"))
							{
								ItemGacha.sGachaGroup.sGachaItem aItem = new ItemGacha.sGachaGroup.sGachaItem();
								
								if (cNode.Attributes["GachaIndex"] != null)
								{
									aItem.GachaIndex = -1;
									Int32.TryParse(cNode.Attributes["GachaIndex"].Value != null? cNode.Attributes["GachaIndex"].Value : "-1", out aItem.GachaIndex);
								}	
								if (cNode.Attributes["ItemIndex"] != null)
								{
									aItem.ItemIndex = -1;
									Int32.TryParse(cNode.Attributes["ItemIndex"].Value != null? cNode.Attributes["ItemIndex"].Value : "-1", out aItem.ItemIndex);
								}					

								aItemGachaGroup.GachaItems.Add(aItem);

							}


						}
						aItemGacha.GachaGroups.Add(aItemGachaGroup);
				
				}
			}
						// The gacha is appended only after all its groups and items are built.
						m_ItemGachas.Add(aItemGacha);
			}
		}

	

		
	}

	/// <summary>
	/// Splits on commas; the first component must parse, and any missing or empty later component
	/// defaults to 1. For example, "2" gives (2,1), and GetVector3("2,,3") gives (2,1,3).
	/// </summary>
	Vector2 GetVector2(string data)
	{
		string[] split = data.Split(new char[] { ',' });
		Vector2 vector = new Vector2(float.Parse(split[0]), split.Length > 1 && !string.IsNullOrEmpty(split[1]) ? float.Parse(split[1]) : 1.0f);
		return vector;
	}
	Vector3 GetVector3(string data)
	{
		string[] split = data.Split(new char[] { ',' });
		Vector3 vector = new Vector3(float.Parse(split[0]), split.Length > 1 && !string.IsNullOrEmpty(split[1]) ? float.Parse(split[1]) : 1.0f, split.Length > 2 && !string.IsNullOrEmpty(split[2]) ? float.Parse(split[2]):1.0f);
		return vector;
	}
	Vector4 GetVector4(string data)
	{
		string[] split = data.Split(new char[] { ',' });
		Vector4 vector = new Vector4(float.Parse(split[0]), split.Length > 1 && !string.IsNullOrEmpty(split[1]) ? float.Parse(split[1]) : 1.0f, split.Length > 2 && !string.IsNullOrEmpty(split[2]) ? float.Parse(split[2]) : 1.0f, split.Length > 3 && !string.IsNullOrEmpty(split[3]) ? float.Parse(split[3]) : 1.0f);
		return vector;
	}


}
