/*
 * Builds character prefab descriptions from XML text assets and serves them by index.
 * PopulateDataTable clears the list, then loads the base "charprefabs" asset followed by numbered
 * assets "charprefabs_1", "charprefabs_2" and so on until one is missing. LoadAsset reads Index,
 * Name and Prefab from attributes and every other field from child elements, including the nested
 * ADV and Pivots blocks. ResetDictionary then rebuilds the lookup behind CharPrefabs and
 * GetCharPrefab from that list. The constructor publishes the newest instance through Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Xml;
using System.Globalization;

public class TGCharprefabsTable : TGTableBase
{
	/// <summary>
	/// Set by the constructor, so Instance returns the most recently constructed table and is null
	/// before any is built.
	/// </summary>
	private static TGCharprefabsTable _instance;
	/// <summary>
	/// Index, Name and Prefab come from attributes. The remaining fields come from child elements
	/// and keep their initial values when the element is absent.
	/// </summary>
	[Serializable]
	public class CharPrefab
	{
		[Serializable]
		public class sADV
		{
			public string FacialPath = string.Empty;

			public string Path = string.Empty;
		}

		[Serializable]
		public class sPivots
		{
			/// <summary>
			/// Each Pivots element creates a fresh sPivots, so any vector it does not list stays
			/// (0, 0).
			/// </summary>
			public Vector2 FieldScale = new Vector2(0f, 0f);

			public Vector2 Head = new Vector2(0f, 0f);

			public Vector2 InfoOffset = new Vector2(0f, 0f);

			public Vector2 Scale = new Vector2(0f, 0f);

			public Vector2 ShadowScale = new Vector2(0f, 0f);

			public Vector2 UIOffset = new Vector2(0f, 0f);
		}

		/// <summary>
		/// Holds the enum's default value when no AniCtrlType element is present.
		/// </summary>
		public TGEnums.CharAniCtrlTypes AniCtrlType;

		public bool Loading;

		public TGCharprefabsTable.CharPrefab.sADV ADV = new TGCharprefabsTable.CharPrefab.sADV();

		public int ADVCharacter = -1;

		public int Area = -1;

		public string IconSquare = string.Empty;

		public int Index = -1;

		public string Name = string.Empty;

		public TGCharprefabsTable.CharPrefab.sPivots Pivots = new TGCharprefabsTable.CharPrefab.sPivots();

		public string Prefab = string.Empty;

		public string Race = string.Empty;

		public int StepSet = -1;

		public TGEnums.CharPrefabTypes Type;
	}

	public List<TGCharprefabsTable.CharPrefab> m_CharPrefabs = new List<TGCharprefabsTable.CharPrefab>();

	private Dictionary<int, TGCharprefabsTable.CharPrefab> m_CharPrefabsDict = new Dictionary<int, TGCharprefabsTable.CharPrefab>();

	public TGCharprefabsTable()
	{
		TGCharprefabsTable._instance = this;
	}

	public static TGCharprefabsTable Instance
	{
		get
		{
			return TGCharprefabsTable._instance;
		}
	}

	/// <summary>
	/// Matching is exact and case-sensitive, so "single" or any unknown text falls back to Legacy.
	/// </summary>
	private TGEnums.CharAniCtrlTypes GetCharAniCtrlTypes(string typeString)
	{
		if (typeString.Equals("Legacy"))
		{
			return TGEnums.CharAniCtrlTypes.Legacy;
		}
		if (typeString.Equals("TOGBeta"))
		{
			return TGEnums.CharAniCtrlTypes.TOGBeta;
		}
		if (typeString.Equals("Single"))
		{
			return TGEnums.CharAniCtrlTypes.Single;
		}
		return TGEnums.CharAniCtrlTypes.Legacy;
	}

	/// <summary>
	/// Matching is exact and case-sensitive; "spine" or an unknown type falls back to Native.
	/// </summary>
	private TGEnums.CharPrefabTypes GetCharPrefabTypes(string typeString)
	{
		if (typeString.Equals("Native"))
		{
			return TGEnums.CharPrefabTypes.Native;
		}
		if (typeString.Equals("Native3D"))
		{
			return TGEnums.CharPrefabTypes.Native3D;
		}
		if (typeString.Equals("Spine"))
		{
			return TGEnums.CharPrefabTypes.Spine;
		}
		if (typeString.Equals("SpineF"))
		{
			return TGEnums.CharPrefabTypes.SpineF;
		}
		return TGEnums.CharPrefabTypes.Native;
	}

	/// <summary>
	/// Returns the live dictionary, which is filled only by ResetDictionary.
	/// </summary>
	public Dictionary<int, TGCharprefabsTable.CharPrefab> CharPrefabs
	{
		get
		{
			return this.m_CharPrefabsDict;
		}
	}

	/// <summary>
	/// Returns null for an index that is not in the dictionary.
	/// </summary>
	public TGCharprefabsTable.CharPrefab GetCharPrefab(int Index)
	{
		TGCharprefabsTable.CharPrefab result = null;
		if (!this.m_CharPrefabsDict.TryGetValue(Index, out result))
		{
			return null;
		}
		return result;
	}

	/// <summary>
	/// Clearing first drops entries whose prefabs have since left the list.
	/// </summary>
	public override void ResetDictionary()
	{
		this.m_CharPrefabsDict.Clear();
		using (List<TGCharprefabsTable.CharPrefab>.Enumerator enumerator = this.m_CharPrefabs.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				// On a duplicate Index the first prefab in list order wins, so the base asset
				// shadows numbered assets.
				if (!this.m_CharPrefabsDict.ContainsKey(enumerator.Current.Index))
				{
					this.m_CharPrefabsDict.Add(enumerator.Current.Index, enumerator.Current);
				}
			}
		}
	}

	/// <summary>
	/// Only the list is cleared; lookups keep old data until ResetDictionary runs.
	/// </summary>
	public override void PopulateDataTable()
	{
		this.m_CharPrefabs.Clear();
		UnityEngine.Object @object = TGLoader.Load("Table/charprefabs", "txt");
		if (@object)
		{
			TextAsset xmlTextAsset = @object as TextAsset;
			this.LoadAsset(xmlTextAsset);
		}
		// Example: with charprefabs_1 and charprefabs_3 but no charprefabs_2, loading stops after
		// charprefabs_1.
		int num = 1;
		do
		{
			@object = TGLoader.Load("Table/charprefabs_" + num, "txt");
			if (@object == null)
			{
				break;
			}
			this.LoadAsset(@object as TextAsset);
			num++;
		}
		while (@object != null);
	}

	/// <summary>
	/// Appends to m_CharPrefabs without clearing it; top-level elements not named CharPrefab are
	/// skipped.
	/// </summary>
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDocument = TGXmlReader.loadXml(xmlTextAsset);
		foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
		{
			if (xmlNode.Name.Equals("CharPrefab"))
			{
				TGCharprefabsTable.CharPrefab charPrefab = new TGCharprefabsTable.CharPrefab();
				if (xmlNode.Attributes["Index"] != null)
				{
					charPrefab.Index = -1;
					int.TryParse((xmlNode.Attributes["Index"].Value == null) ? "-1" : xmlNode.Attributes["Index"].Value, out charPrefab.Index);
				}
				if (xmlNode.Attributes["Name"] != null)
				{
					charPrefab.Name = xmlNode.Attributes["Name"].Value;
				}
				if (xmlNode.Attributes["Prefab"] != null)
				{
					charPrefab.Prefab = xmlNode.Attributes["Prefab"].Value;
				}
				// Each child element is matched by exact name and unknown names are ignored. If an
				// element repeats, the later one overwrites the earlier value.
				foreach (XmlNode xmlNode2 in xmlNode.ChildNodes)
				{
					if (xmlNode2.Name.Equals("ADV"))
					{
						TGCharprefabsTable.CharPrefab.sADV sADV = new TGCharprefabsTable.CharPrefab.sADV();
						// Inside ADV only FacialPath and Path are read; either one stays empty
						// when missing.
						foreach (XmlNode xmlNode3 in xmlNode2.ChildNodes)
						{
							if (xmlNode3.Name.Equals("FacialPath"))
							{
								sADV.FacialPath = xmlNode3.InnerText;
							}
							else
							{
								if (xmlNode3.Name.Equals("Path"))
								{
									sADV.Path = xmlNode3.InnerText;
								}
							}
						}
						// Replaces the whole ADV block, so a second ADV element discards the
						// first.
						charPrefab.ADV = sADV;
					}
					else
					{
						if (xmlNode2.Name.Equals("ADVCharacter"))
						{
							charPrefab.ADVCharacter = -1;
							// An empty element makes TryParse fail and store 0, not -1; the same
							// holds for Area and StepSet.
							int.TryParse((xmlNode2.InnerText == null) ? "-1" : xmlNode2.InnerText, out charPrefab.ADVCharacter);
						}
						else
						{
							if (xmlNode2.Name.Equals("AniCtrlType"))
							{
								charPrefab.AniCtrlType = this.GetCharAniCtrlTypes(xmlNode2.InnerText);
							}
							else
							{
								if (xmlNode2.Name.Equals("Area"))
								{
									charPrefab.Area = -1;
									int.TryParse((xmlNode2.InnerText == null) ? "-1" : xmlNode2.InnerText, out charPrefab.Area);
								}
								else
								{
									if (xmlNode2.Name.Equals("IconSquare"))
									{
										charPrefab.IconSquare = xmlNode2.InnerText;
									}
									else
									{
										if (xmlNode2.Name.Equals("Loading"))
										{
											// Case-insensitive, so "True" or "TRUE" gives true
											// while "1" or "yes" gives false.
											charPrefab.Loading = xmlNode2.InnerText.ToUpper().Equals("TRUE");
										}
										else
										{
											if (xmlNode2.Name.Equals("Pivots"))
											{
												TGCharprefabsTable.CharPrefab.sPivots sPivots = new TGCharprefabsTable.CharPrefab.sPivots();
												foreach (XmlNode xmlNode4 in xmlNode2.ChildNodes)
												{
													if (xmlNode4.Name.Equals("FieldScale"))
													{
														sPivots.FieldScale = this.GetVector2(xmlNode4.InnerText);
													}
													else
													{
														if (xmlNode4.Name.Equals("Head"))
														{
															sPivots.Head = this.GetVector2(xmlNode4.InnerText);
														}
														else
														{
															if (xmlNode4.Name.Equals("InfoOffset"))
															{
																sPivots.InfoOffset = this.GetVector2(xmlNode4.InnerText);
															}
															else
															{
																if (xmlNode4.Name.Equals("Scale"))
																{
																	sPivots.Scale = this.GetVector2(xmlNode4.InnerText);
																}
																else
																{
																	if (xmlNode4.Name.Equals("ShadowScale"))
																	{
																		sPivots.ShadowScale = this.GetVector2(xmlNode4.InnerText);
																	}
																	else
																	{
																		if (xmlNode4.Name.Equals("UIOffset"))
																		{
																			sPivots.UIOffset = this.GetVector2(xmlNode4.InnerText);
																		}
																	}
																}
															}
														}
													}
												}
												// Replaces the whole Pivots block, so a second
												// Pivots element discards the first.
												charPrefab.Pivots = sPivots;
											}
											else
											{
												if (xmlNode2.Name.Equals("Race"))
												{
													charPrefab.Race = xmlNode2.InnerText;
												}
												else
												{
													if (xmlNode2.Name.Equals("StepSet"))
													{
														charPrefab.StepSet = -1;
														int.TryParse((xmlNode2.InnerText == null) ? "-1" : xmlNode2.InnerText, out charPrefab.StepSet);
													}
													else
													{
														if (xmlNode2.Name.Equals("Type"))
														{
															charPrefab.Type = this.GetCharPrefabTypes(xmlNode2.InnerText);
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				this.m_CharPrefabs.Add(charPrefab);
			}
		}
	}

	private Vector2 GetVector2(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		// Missing or empty trailing components default to 1, for example "3" gives (3, 1);
		// float.Parse uses the invariant culture, so the decimal separator is always a period.
		return new Vector2(float.Parse(array[0], CultureInfo.InvariantCulture), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1], CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Unlike GetVector2 this parses with the current culture; missing or empty trailing parts
	/// become 1, for example "2,,5" gives (2, 1, 5).
	/// </summary>
	private Vector3 GetVector3(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		return new Vector3(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]));
	}

	/// <summary>
	/// Same rules as GetVector3 with a fourth component, so "1,2" gives (1, 2, 1, 1).
	/// </summary>
	private Vector4 GetVector4(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		return new Vector4(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]), (array.Length <= 3 || string.IsNullOrEmpty(array[3])) ? 1f : float.Parse(array[3]));
	}
}
