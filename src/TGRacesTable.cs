/*
 * Loads race definitions, with names, a category, an internal name and a set of stat bonuses, from
 * one XML text asset and serves them by Index. PopulateDataTable fills only the list;
 * ResetDictionary must run afterwards to copy it into the dictionary that GetRace and Races read.
 * The constructor publishes the newest object through the static Instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class TGRacesTable : TGTableBase
{
    /// <summary>
    /// Overwritten by each constructor call; null until the first table is created.
    /// </summary>
    private static TGRacesTable _instance = null;//인스턴스

    public List<TGRacesTable.Race> m_Races = new List<TGRacesTable.Race>();

    private Dictionary<int, TGRacesTable.Race> m_RacesDict = new Dictionary<int, TGRacesTable.Race>();



    public static TGRacesTable Instance
	{
		get
		{
			return _instance;
		}
	}

	public TGRacesTable ()
	{
		_instance = this;	
	}

	public Dictionary<int, TGRacesTable.Race> Races
	{
		get
		{
			return m_RacesDict;
		}
	}

	/// <summary>
	/// Returns null for an unknown Index and for every Index before ResetDictionary has run.
	/// </summary>
	public TGRacesTable.Race GetRace(int Index)
	{
		TGRacesTable.Race result = null;
		if (!this.m_RacesDict.TryGetValue(Index, out result))
		{
			return null;
		}
		return result;
	}

	public override void ResetDictionary()
	{
		this.m_RacesDict.Clear();
		using (List<TGRacesTable.Race>.Enumerator enumerator = this.m_Races.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				// Dictionary.Add throws ArgumentException on a repeated Index, so each race needs
				// its own Index.
				this.m_RacesDict.Add(enumerator.Current.Index, enumerator.Current);
			}
		}
	}

	public override void PopulateDataTable ()
	{
		this.m_Races.Clear();
		// Clearing the list first makes a repeat call replace the races instead of adding to them.
		TextAsset xmlTextAsset = TGLoader.Load("Table/races", "txt") as TextAsset;
		XmlDocument xmlDocument = TGXmlReader.loadXml(xmlTextAsset);
		IEnumerator enumerator = xmlDocument.DocumentElement.ChildNodes.GetEnumerator();
		while (enumerator.MoveNext())
		{
			XmlNode xmlNode = (XmlNode)enumerator.Current;
			if (xmlNode.Name.Equals("Race"))
			{
				TGRacesTable.Race race = new TGRacesTable.Race();
				if (xmlNode.Attributes["Index"] != null)
				{
					// An empty attribute gives -1; non-numeric text makes int.Parse throw and
					// stops the load.
					race.Index = ((xmlNode.Attributes["Index"].Value != null && !xmlNode.Attributes["Index"].Value.Equals(string.Empty)) ? int.Parse(xmlNode.Attributes["Index"].Value) : -1);
				}
				if (xmlNode.Attributes["Name"] != null)
				{
					race.Name = xmlNode.Attributes["Name"].Value;
				}
				if (xmlNode.Attributes["RaceSID"] != null)
				{
					race.RaceSID = xmlNode.Attributes["RaceSID"].Value;
				}
				IEnumerator enumerator2 = xmlNode.ChildNodes.GetEnumerator();
				while (enumerator2.MoveNext())
				{
					XmlNode xmlNode2 = (XmlNode)enumerator2.Current;
					if (xmlNode2.Name.Equals("Category"))
					{
						race.Category = xmlNode2.InnerText;
					}
					else if (xmlNode2.Name.Equals("InternalName"))
					{
						race.InternalName = xmlNode2.InnerText;
					}
					else if (xmlNode2.Name.Equals("StatBonuses"))
					{
						// A later StatBonuses element replaces the earlier one whole, and stats
						// missing from it keep their defaults.
						Race.sStatBonuses sStatBonuses = new Race.sStatBonuses();
						IEnumerator enumerator3 = xmlNode2.ChildNodes.GetEnumerator();
						while (enumerator3.MoveNext())
						{
							XmlNode xmlNode3 = (XmlNode)enumerator3.Current;
							if (xmlNode3.Name.Equals("ACT"))
							{
								// Float stats use the invariant culture, so "1.5" reads as 1.5 on
								// every device; empty or non-numeric text throws instead of
								// defaulting.
								sStatBonuses.ACT = float.Parse(xmlNode3.InnerText, CultureInfo.InvariantCulture);
							}
							else if (xmlNode3.Name.Equals("ATK"))
							{
								sStatBonuses.ATK = float.Parse(xmlNode3.InnerText, CultureInfo.InvariantCulture);
							}
							else if (xmlNode3.Name.Equals("CRIT"))
							{
								// Integer stats treat empty text as -1 and throw on anything
								// non-numeric, including a decimal such as "2.5".
								sStatBonuses.CRIT = ((xmlNode3.InnerText != null && !xmlNode3.InnerText.Equals(string.Empty)) ? int.Parse(xmlNode3.InnerText) : -1);
							}
							else if (xmlNode3.Name.Equals("CRITBonus"))
							{
								sStatBonuses.CRITBonus = ((xmlNode3.InnerText != null && !xmlNode3.InnerText.Equals(string.Empty)) ? int.Parse(xmlNode3.InnerText) : -1);
							}
							else if (xmlNode3.Name.Equals("DAA"))
							{
								sStatBonuses.DAA = ((xmlNode3.InnerText != null && !xmlNode3.InnerText.Equals(string.Empty)) ? int.Parse(xmlNode3.InnerText) : -1);
							}
							else if (xmlNode3.Name.Equals("DAR"))
							{
								sStatBonuses.DAR = ((xmlNode3.InnerText != null && !xmlNode3.InnerText.Equals(string.Empty)) ? int.Parse(xmlNode3.InnerText) : -1);
							}
							else if (xmlNode3.Name.Equals("DEF"))
							{
								sStatBonuses.DEF = float.Parse(xmlNode3.InnerText, CultureInfo.InvariantCulture);
							}
							else if (xmlNode3.Name.Equals("DPEN"))
							{
								sStatBonuses.DPEN = ((xmlNode3.InnerText != null && !xmlNode3.InnerText.Equals(string.Empty)) ? int.Parse(xmlNode3.InnerText) : -1);
							}
							else if (xmlNode3.Name.Equals("HP"))
							{
								sStatBonuses.HP = float.Parse(xmlNode3.InnerText, CultureInfo.InvariantCulture);
							}
						}
						race.StatBonuses = sStatBonuses;
					}
				}
				this.m_Races.Add(race);
			}
		}
	}

	private Vector2 GetVector2 (string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		Vector2 result = new Vector2(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]));
		return result;
	}

	private Vector3 GetVector3 (string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		Vector3 result = new Vector3(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]));
		return result;
	}

	private Vector4 GetVector4 (string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		Vector4 result = new Vector4(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]), (array.Length <= 3 || string.IsNullOrEmpty(array[3])) ? 1f : float.Parse(array[3]));
		return result;
	}

	[Serializable]
	public class Race
	{
		[Serializable]
		public class sStatBonuses
		{
			/// <summary>
			/// Float stats default to 0 when absent, while the integer stats below default to -1.
			/// </summary>
			public float ACT;

			public float ATK;

			public int CRIT = -1;

			public int CRITBonus = -1;

			public int DAA = -1;

			public int DAR = -1;

			public float DEF;

			public int DPEN = -1;

			public float HP;
		}

		public string Category = string.Empty;

		public int Index = -1;

		public string InternalName = string.Empty;

		public string Name = string.Empty;

		public string RaceSID = string.Empty;

		/// <summary>
		/// Created up front so races without a StatBonuses element still carry default bonuses
		/// rather than null.
		/// </summary>
		public Race.sStatBonuses StatBonuses = new Race.sStatBonuses();
	}

}
