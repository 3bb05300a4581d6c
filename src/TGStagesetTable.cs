/*
 * Reads stage-set rows from XML text assets into a list and serves them by Index through a
 * dictionary. PopulateDataTable clears the list, loads the base asset, then loads the numbered
 * companions, and LoadAsset turns each StageSet element and its Mode and StageIndex children into
 * objects. The dictionary is filled separately by ResetDictionary. GetStageSet and StageSets
 * therefore only see loaded rows after that call has run on the current list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class TGStagesetTable : TGTableBase
{
	/// <summary>
	/// Set by the constructor, so Instance returns the most recently constructed table, and null
	/// before any is built.
	/// </summary>
	static TGStagesetTable            _instance;

	public List<StageSet>			m_StageSets = new List<StageSet>();
	/// <summary>
	/// Built from m_StageSets by ResetDictionary; when two rows share an Index, the first one in
	/// list order is kept.
	/// </summary>
	Dictionary<int, StageSet>		m_StageSetsDict = new Dictionary<int, StageSet>();
	//==========================================================
	public TGStagesetTable()
	{
		_instance = this;
	}
	//==========================================================
	[System.Serializable]
	public class StageSet
	{
		public StageSet()
		{

		}
		public int Index = -1;
		public string Name = string.Empty;
		public List<sMode> Modes = new List<sMode>();
		[System.Serializable]
		public class sMode
		{
			public sMode()
			{

			}
			public int Diff = -1;
			public List<int> StageIndexs = new List<int>();
		}
	}
	//==========================================================
	public static TGStagesetTable Instance
	{
		get{ return _instance; }
	}
	//==========================================================
	public Dictionary<int, StageSet> StageSets
	{
		get{ return m_StageSetsDict; }
	}
	public StageSet GetStageSet(int Index)
	{
		StageSet OutputValue = null;

		// An Index with no row yields null rather than throwing.
		if(m_StageSetsDict.TryGetValue(Index, out OutputValue) == false)
		{
			return null;
		}

		return OutputValue;
	}
	//==========================================================
	public override void ResetDictionary()
	{
		m_StageSetsDict.Clear();
		foreach(var Obj in m_StageSets)
		{
			if(m_StageSetsDict.ContainsKey(Obj.Index) == true)
			{
				continue;
			}
			m_StageSetsDict.Add(Obj.Index, Obj);
		}

	}
	//==========================================================
	public override void PopulateDataTable()
	{	
		// Only the list is cleared here; the dictionary keeps its old entries until
		// ResetDictionary runs again.
		m_StageSets.Clear();
		var AssetObj = TGLoader.Load("Table/stageset", "txt");
		if(AssetObj)
		{
			LoadAsset(AssetObj as TextAsset);
		}

		// Numbered assets are tried from _1 upward and loading stops at the first missing one, so
		// with stageset_1 and stageset_3 present, stageset_3 is never read.
		var idx = 1;
		while(true)
		{
			AssetObj = TGLoader.Load("Table/stageset" + "_" + idx, "txt");
			if(AssetObj == null) break;
			LoadAsset(AssetObj as TextAsset);
			idx++;
		}

	}
	//==========================================================
	void LoadAsset(TextAsset xmlTextAsset)
	{	
		XmlDocument doc = TGXmlReader.loadXml(xmlTextAsset);
		
		foreach(XmlNode childNode in doc.DocumentElement.ChildNodes)
		{
			if(true == childNode.Name.Equals("StageSet"))
			{
				StageSet tmpStageSet = new StageSet();
				if(null != childNode.Attributes["Index"])
				{
					tmpStageSet.Index = -1;
					// int.TryParse writes 0 to its out argument when parsing fails, so a
					// non-numeric Index becomes 0, not -1, while a missing Index attribute keeps
					// the default -1; Diff below behaves the same way.
					int.TryParse((childNode.Attributes["Index"].Value != null ? childNode.Attributes["Index"].Value : "-1"), out tmpStageSet.Index);
				}
				if(null != childNode.Attributes["Name"])
				    tmpStageSet.Name = childNode.Attributes["Name"].Value;
				foreach(XmlNode childChildNode in childNode.ChildNodes)
				{
					if(true == childChildNode.Name.Equals("Mode"))
					{
						StageSet.sMode tmpMode = new StageSet.sMode();
						if(null != childChildNode.Attributes["Diff"])
						{
							tmpMode.Diff = -1;
							int.TryParse((childChildNode.Attributes["Diff"].Value != null ? childChildNode.Attributes["Diff"].Value : "-1"), out tmpMode.Diff);
						}
						foreach(XmlNode childChildChildNode in childChildNode.ChildNodes)
						{
							if(true == childChildChildNode.Name.Equals("StageIndex"))
							{
								// An empty StageIndex becomes -1, and any other text goes through
								// int.Parse, which throws on non-numeric text; a Mode with Diff
								// "2", a StageIndex of 5 and an empty StageIndex gets Diff 2 and
								// StageIndexs [5, -1].
								tmpMode.StageIndexs.Add(((childChildChildNode.InnerText == null || childChildChildNode.InnerText.Equals(string.Empty) == true) ? -1 : int.Parse(childChildChildNode.InnerText)));
							}
						}
						tmpStageSet.Modes.Add(tmpMode);
					}
				}
				m_StageSets.Add(tmpStageSet);
			}
		}
				
	}

	//==========================================================
	Vector2 GetVector2(string data)
	{
		// Missing or empty components after the first default to 1.0f, so "2.5" and "2.5," both
		// give (2.5, 1); the first component always goes through float.Parse.
		string[] strSplit = data.Split(new char[]{','});
		Vector2 v2 = new Vector2(	float.Parse(strSplit[0]),
			(strSplit.Length > 1 && string.IsNullOrEmpty(strSplit[1]) == false) ? float.Parse(strSplit[1]) : 1.0f		);
		return v2;
	}
	Vector3 GetVector3(string data)
	{
		string[] strSplit = data.Split(new char[]{','});
		Vector3 v3 = new Vector3(	float.Parse(strSplit[0]),
			(strSplit.Length > 1 && string.IsNullOrEmpty(strSplit[1]) == false) ? float.Parse(strSplit[1]) : 1.0f,
			(strSplit.Length > 2 && string.IsNullOrEmpty(strSplit[2]) == false) ? float.Parse(strSplit[2]) : 1.0f			);
		return v3;
	}
	Vector4 GetVector4(string data)
	{
		string[] strSplit = data.Split(new char[]{','});
		Vector4 v4 = new Vector4(	float.Parse(strSplit[0]),
			(strSplit.Length > 1 && string.IsNullOrEmpty(strSplit[1]) == false) ? float.Parse(strSplit[1]) : 1.0f,
			(strSplit.Length > 2 && string.IsNullOrEmpty(strSplit[2]) == false) ? float.Parse(strSplit[2]) : 1.0f,
			(strSplit.Length > 3 && string.IsNullOrEmpty(strSplit[3]) == false) ? float.Parse(strSplit[3]) : 1.0f		);
		return v4;
	}
}
