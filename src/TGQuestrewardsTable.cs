/*
 * Loads quest rewards from the XML text asset "Table/questrewards" into a dictionary keyed by each
 * reward's Index, and answers lookups from it. The one shared instance is created when Instance is
 * first read, and its constructor runs LoadTable, so the table is full before any lookup. Each
 * QuestReward element yields a reward with optional Crone and Mandole numbers and a list of items
 * with quantities. Absent or empty numbers stay -1. The vector helpers turn comma-separated text
 * into Unity vectors.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class TGQuestrewardsTable
{
	/// <summary>
	/// Null until Instance is first read.
	/// </summary>
	private static TGQuestrewardsTable _instance;

	private Dictionary<int, QuestReward> m_QuestRewards = new Dictionary<int, QuestReward>();

	public static TGQuestrewardsTable Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TGQuestrewardsTable();
			}
			return _instance;
		}
	}

	public Dictionary<int, QuestReward> QuestRewards
	{
		get
		{
			return m_QuestRewards;
		}
	}

	/// <summary>
	/// One parsed reward; every number defaults to -1 so that a missing element or attribute
	/// differs from a zero.
	/// </summary>
	public class QuestReward
	{
		public int Crone = -1;

		public int Index = -1;

		public sItems Items = new sItems();

		public int Mandole = -1;

		public string Name = string.Empty;

		public class sItems
		{
			public List<sItem> Items = new List<sItem>();

			public class sItem
			{
				public int Quantity = -1;

				public int Value = -1;
			}
		}
	}

	public TGQuestrewardsTable()
	{
		LoadTable();
	}

	/// <summary>
	/// Logs and returns null when Index has no entry instead of throwing, so callers must check the
	/// result.
	/// </summary>
	public QuestReward GetQuestReward(int Index)
	{
		if (!m_QuestRewards.ContainsKey(Index))
		{
			TGLogHandler.DebugLog("Can not find QuestReward : " + Index);
			return null;
		}
		return m_QuestRewards[Index];
	}

	public void LoadTable()
	{
		TextAsset textAsset = TGLoader.Load("Table/questrewards", "txt") as TextAsset;
		XmlDocument xmlDocument = TGXmlReader.loadXml(textAsset);
		foreach (XmlNode xmlNode in xmlDocument.DocumentElement.ChildNodes)
		{
			// Top-level elements with other names are skipped.
			if (xmlNode.Name != "QuestReward")
			{
				continue;
			}
			QuestReward questReward = new QuestReward();
			if (xmlNode.Attributes["Index"] != null)
			{
				// An empty Index attribute gives -1, while non-numeric text makes Convert.ToInt32
				// throw FormatException and ends the load.
				questReward.Index = ((xmlNode.Attributes["Index"].Value == null || !(xmlNode.Attributes["Index"].Value != string.Empty)) ? (-1) : Convert.ToInt32(xmlNode.Attributes["Index"].Value));
			}
			if (xmlNode.Attributes["Name"] != null)
			{
				questReward.Name = xmlNode.Attributes["Name"].Value;
			}
			foreach (XmlNode xmlNode3 in xmlNode.ChildNodes)
			{
				if (xmlNode3.Name == "Crone")
				{
					questReward.Crone = ((xmlNode3.InnerText == null || !(xmlNode3.InnerText != string.Empty)) ? (-1) : Convert.ToInt32(xmlNode3.InnerText));
					continue;
				}
				// If a reward has several Items elements, the last one replaces the earlier lists.
				if (xmlNode3.Name == "Items")
				{
					QuestReward.sItems sItems = new QuestReward.sItems();
					foreach (XmlNode xmlNode4 in xmlNode3.ChildNodes)
					{
						if (xmlNode4.Name == "Item")
						{
							QuestReward.sItems.sItem sItem = new QuestReward.sItems.sItem();
							if (xmlNode4.Attributes["Quantity"] != null)
							{
								sItem.Quantity = ((xmlNode4.Attributes["Quantity"].Value == null || !(xmlNode4.Attributes["Quantity"].Value != string.Empty)) ? (-1) : Convert.ToInt32(xmlNode4.Attributes["Quantity"].Value));
							}
							// The Quantity attribute is optional and stays -1 if absent; the
							// item's inner text becomes its Value.
							sItem.Value = ((xmlNode4.InnerText == null || !(xmlNode4.InnerText != string.Empty)) ? (-1) : Convert.ToInt32(xmlNode4.InnerText));
							sItems.Items.Add(sItem);
						}
					}
					questReward.Items = sItems;
				}
				else if (xmlNode3.Name == "Mandole")
				{
					questReward.Mandole = ((xmlNode3.InnerText == null || !(xmlNode3.InnerText != string.Empty)) ? (-1) : Convert.ToInt32(xmlNode3.InnerText));
				}
			}
			// Dictionary.Add throws ArgumentException on a repeated Index, including two rewards
			// that both lack Index and so share -1. Calling LoadTable a second time on the same
			// instance throws for the same reason.
			m_QuestRewards.Add(questReward.Index, questReward);
		}
	}

	/// <summary>
	/// Missing or empty components after the first default to 1. For example, "2.5" gives (2.5, 1),
	/// and "3,,4" in GetVector3 gives (3, 1, 4). An empty first component throws.
	/// </summary>
	private Vector2 GetVector2(string data)
	{
		string[] obj = data.Split(',');
		Vector2 result = new Vector2((float)Convert.ToDouble(obj[0]), (obj.Length > 1 && obj[1] != string.Empty) ? ((float)Convert.ToDouble(obj[1])) : 1f);
		return result;
	}

	private Vector3 GetVector3(string data)
	{
		string[] obj = data.Split(',');
		Vector3 result = new Vector3((float)Convert.ToDouble(obj[0]), (obj.Length > 1 && obj[1] != string.Empty) ? ((float)Convert.ToDouble(obj[1])) : 1f, (obj.Length > 2 && obj[2] != string.Empty) ? ((float)Convert.ToDouble(obj[2])) : 1f);
		return result;
	}

	/// <summary>
	/// Follows the same rule as GetVector2, over four components.
	/// </summary>
	private Vector4 GetVector4(string data)
	{
		string[] obj = data.Split(',');
		Vector4 result = new Vector4((float)Convert.ToDouble(obj[0]), (obj.Length > 1 && obj[1] != string.Empty) ? ((float)Convert.ToDouble(obj[1])) : 1f, (obj.Length > 2 && obj[2] != string.Empty) ? ((float)Convert.ToDouble(obj[2])) : 1f, (obj.Length > 3 && obj[3] != string.Empty) ? ((float)Convert.ToDouble(obj[3])) : 1f);
		return result;
	}
}
