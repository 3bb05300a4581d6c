/*
 * Loads battle icon records from XML text assets into a list, then indexes them by their Index
 * value in a dictionary. PopulateDataTable clears and refills only the list. The dictionary is
 * rebuilt only by ResetDictionary, so that method has to run after loading before GetBattleIcon or
 * BattleIcons see the new data.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class TGBattleiconsTable : TGTableBase
{

	private static TGBattleiconsTable _instance;

	public List<TGBattleiconsTable.BattleIcon> m_BattleIcons = new List<TGBattleiconsTable.BattleIcon>();
	/// <summary>
	/// Keyed by BattleIcon.Index; it holds the first icon for each index as of the last
	/// ResetDictionary call.
	/// </summary>
	private Dictionary<int, TGBattleiconsTable.BattleIcon> m_BattleIconsDict = new Dictionary<int, TGBattleiconsTable.BattleIcon>();

	public TGBattleiconsTable()
	{
		TGBattleiconsTable._instance = this;
	}

	public static TGBattleiconsTable Instance
	{
		get
		{
			return TGBattleiconsTable._instance;
		}
	}

	/// <summary>
	/// Returns the live dictionary itself, so changes made through it also change what
	/// GetBattleIcon finds.
	/// </summary>
	public Dictionary<int, TGBattleiconsTable.BattleIcon> BattleIcons
	{
		get
		{
			return this.m_BattleIconsDict;
		}
	}

	/// <summary>
	/// Returns null for an index not in the dictionary, which covers every index before
	/// ResetDictionary has run.
	/// </summary>
	public TGBattleiconsTable.BattleIcon GetBattleIcon(int Index)
	{
		TGBattleiconsTable.BattleIcon result = null;
		return (!this.m_BattleIconsDict.TryGetValue(Index, out result)) ? null : result;
	}

	public override void ResetDictionary()
	{
		this.m_BattleIconsDict.Clear();
		using (List<TGBattleiconsTable.BattleIcon>.Enumerator enumerator = this.m_BattleIcons.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				// For duplicate indexes the first icon in list order, which is the earliest one
				// loaded, wins. Later duplicates stay in m_BattleIcons but cannot be looked up.
				// For example, icons with Index 5 in both battleicons and battleicons_1 leave the
				// one from battleicons.
				if (!this.m_BattleIconsDict.ContainsKey(enumerator.Current.Index))
				{
					this.m_BattleIconsDict.Add(enumerator.Current.Index, enumerator.Current);
				}
			}
		}
	}

	public override void PopulateDataTable()
	{
		this.m_BattleIcons.Clear();
		UnityEngine.Object @object = TGLoader.Load("Table/battleicons", "txt");
		if (@object)
		{
			this.LoadAsset(@object as TextAsset);
		}
		int num = 1;
		while (true)
		{
			@object = TGLoader.Load("Table/battleicons_" + num, "txt");
			if (@object == null)
			{
				break;
			}
			this.LoadAsset(@object as TextAsset);
			num++;
		}
	}

	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDocument = TGXmlReader.loadXml(xmlTextAsset);
		foreach (object obj in xmlDocument.DocumentElement.ChildNodes)
		{
			XmlNode xmlNode = (XmlNode)obj;
			if (xmlNode.Name.Equals("BattleIcon"))
			{
				TGBattleiconsTable.BattleIcon battleIcon = new TGBattleiconsTable.BattleIcon();
				if (xmlNode.Attributes["Index"] != null)
				{
					battleIcon.Index = -1;
					// A missing Index stays -1 and an unparsable one becomes 0, so such icons can
					// share a key and lose out in ResetDictionary.
					int.TryParse((xmlNode.Attributes["Index"].Value == null) ? "-1" : xmlNode.Attributes["Index"].Value, out battleIcon.Index);
				}
				if (xmlNode.Attributes["Name"] != null)
				{
					battleIcon.Name = xmlNode.Attributes["Name"].Value;
				}
				foreach (object obj2 in xmlNode.ChildNodes)
				{
					XmlNode xmlNode2 = (XmlNode)obj2;
					if (xmlNode2.Name.Equals("Remark"))
					{
						battleIcon.Remark = xmlNode2.InnerText;
					}
					else if (xmlNode2.Name.Equals("Using"))
					{
						battleIcon.Using = xmlNode2.InnerText;
					}
				}
				// Every BattleIcon element is appended, even one without an Index.
				this.m_BattleIcons.Add(battleIcon);
			}
		}
	}

	private Vector2 GetVector2(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		return new Vector2(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]));
	}

	private Vector3 GetVector3(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		return new Vector3(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]));
	}

	private Vector4 GetVector4(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		return new Vector4(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]), (array.Length <= 3 || string.IsNullOrEmpty(array[3])) ? 1f : float.Parse(array[3]));
	}

	[Serializable]
	public class BattleIcon
	{
		public int Index = -1;

		public string Name = string.Empty;

		public string Remark = string.Empty;

		public string Using = string.Empty;
	}
}
