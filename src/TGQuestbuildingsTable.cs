/*
 * Loads quest building entries, each an Index and a Name, from one XML text asset and serves them
 * by Index. PopulateDataTable clears and refills the list only; ResetDictionary must then copy the
 * list into the dictionary before GetQuestBuilding or QuestBuildings find anything. The
 * constructor publishes the newest object through the static Instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class TGQuestbuildingsTable : TGTableBase
{
    /// <summary>
    /// Overwritten by each constructor call; null until the first table is created.
    /// </summary>
    private static TGQuestbuildingsTable _instance = null;//인스턴스

    public List<TGQuestbuildingsTable.QuestBuilding> m_QuestBuildings = new List<TGQuestbuildingsTable.QuestBuilding>();

    private Dictionary<int, TGQuestbuildingsTable.QuestBuilding> m_QuestBuildingsDict = new Dictionary<int, TGQuestbuildingsTable.QuestBuilding>();

    public static TGQuestbuildingsTable Instance
	{
		get
		{
			return _instance;
		}
	}

	public TGQuestbuildingsTable ()
	{
		_instance = this;	
	}

	public Dictionary<int, TGQuestbuildingsTable.QuestBuilding> QuestBuildings
	{
		get
		{
			return m_QuestBuildingsDict;
		}
	}

	/// <summary>
	/// Returns null for an unknown Index and for every Index before ResetDictionary has run.
	/// </summary>
	public TGQuestbuildingsTable.QuestBuilding GetQuestBuilding(int Index)
	{
		TGQuestbuildingsTable.QuestBuilding result = null;
		if (!this.m_QuestBuildingsDict.TryGetValue(Index, out result))
		{
			return null;
		}
		return result;
	}

	public override void ResetDictionary()
	{
		this.m_QuestBuildingsDict.Clear();
		using (List<TGQuestbuildingsTable.QuestBuilding>.Enumerator enumerator = this.m_QuestBuildings.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				// Dictionary.Add throws ArgumentException when two buildings share an Index,
				// including two with no Index attribute, which both hold -1.
				this.m_QuestBuildingsDict.Add(enumerator.Current.Index, enumerator.Current);
			}
		}
	}

	public override void PopulateDataTable ()
	{
		this.m_QuestBuildings.Clear();
		// Only this one asset is read; a missing asset leaves the list empty if
		// TGXmlReader.loadXml and the document allow it.
		TextAsset xmlTextAsset = TGLoader.Load("Table/questbuildings", "txt") as TextAsset;
		XmlDocument xmlDocument = TGXmlReader.loadXml(xmlTextAsset);
		IEnumerator enumerator = xmlDocument.DocumentElement.ChildNodes.GetEnumerator();
		while (enumerator.MoveNext())
		{
			XmlNode xmlNode = (XmlNode)enumerator.Current;
			if (xmlNode.Name.Equals("QuestBuilding"))
			{
				TGQuestbuildingsTable.QuestBuilding questBuilding = new TGQuestbuildingsTable.QuestBuilding();
				if (xmlNode.Attributes["Index"] != null)
				{
					// An empty attribute gives -1, while non-numeric text makes int.Parse throw
					// and stops the whole load.
					questBuilding.Index = ((xmlNode.Attributes["Index"].Value != null && !xmlNode.Attributes["Index"].Value.Equals(string.Empty)) ? int.Parse(xmlNode.Attributes["Index"].Value) : -1);
				}
				if (xmlNode.Attributes["Name"] != null)
				{
					questBuilding.Name = xmlNode.Attributes["Name"].Value;
				}
				// Entries without attributes are still added with Index -1 and an empty Name.
				this.m_QuestBuildings.Add(questBuilding);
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
	public class QuestBuilding
	{
		public int Index = -1;

		public string Name = string.Empty;
	}
}
