/*
 * Loads master records from XML text assets into a list and indexes them by Index.
 * PopulateDataTable reads a base asset and then numbered assets, handing each to LoadAsset, which
 * fills one Master per Master element from an Index attribute and child elements. Loading touches
 * only the list, so ResetDictionary must run afterwards for GetMaster and Masters to see the new
 * records.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class TGMasterTable : TGTableBase {
	/// <summary>
	/// Each constructor call assigns this, so Instance returns the latest table built.
	/// </summary>
	private static TGMasterTable _instance;
	public List<Master> m_Masters = new List<Master>();
	private Dictionary<int, Master> m_MastersDict = new Dictionary<int, Master>();

	public TGMasterTable() {
		_instance = this;
	}

	public static TGMasterTable Instance {
		get{ return _instance; }
	}

	public Dictionary<int,Master> Masters {
		get{ return m_MastersDict;}
	}

	public Master GetMaster(int Index) {
		Master _Master = null;

		if (m_MastersDict.TryGetValue (Index, out _Master) == false)
			return null;

		return _Master;
	}

	/// <summary>
	/// Rebuilds lookups from the list; for a repeated Index the earliest record wins, and later
	/// ones remain only in m_Masters.
	/// </summary>
	public override void ResetDictionary() {
		m_MastersDict.Clear ();

		foreach (Master _ins in m_Masters) {
			if (m_MastersDict.ContainsKey (_ins.Index))
				continue;

			m_MastersDict.Add (_ins.Index, _ins);
		}
	}

	public override void PopulateDataTable() {
		m_Masters.Clear();

		Object obj = TGLoader.Load("Table/master", "txt");
		if(obj) 
			LoadAsset(obj as TextAsset);

		// Stops at the first missing numbered asset, so numbering must be contiguous from _1.
		int index = 1;
		while(true) {
			obj = TGLoader.Load("Table/master_"+index, "txt");
			if(obj == null)
				break;
			LoadAsset(obj as TextAsset);
			index ++;
		}
	}

	void LoadAsset (TextAsset xmlTextAsset)  {
		XmlDocument xmlDoc = TGXmlReader.loadXml(xmlTextAsset);

		foreach(XmlNode xNode in xmlDoc.DocumentElement.ChildNodes) {
			if(xNode.Name.Equals("Master")) {
				Master MasterInstance = new Master ();

				if(xNode.Attributes["Index"] != null) { MasterInstance.Index = -1; int.TryParse(xNode.Attributes["Index"].Value != null ? xNode.Attributes["Index"].Value : "-1", out MasterInstance.Index); }

				// Unrecognised child elements are skipped; a numeric child that fails to parse
				// ends as 0, because TryParse overwrites the -1 preset.
				foreach(XmlNode oNode in xNode.ChildNodes) {
					if(oNode.Name.Equals("Diff")) { MasterInstance.Diff = -1; int.TryParse(oNode.InnerText != null ? oNode.InnerText : "-1", out MasterInstance.Diff); }
					else if(oNode.Name.Equals("ExpMax")) { MasterInstance.ExpMax = -1; int.TryParse(oNode.InnerText != null ? oNode.InnerText : "-1", out MasterInstance.ExpMax); }
					else if(oNode.Name.Equals("ExpMin")) { MasterInstance.ExpMin = -1; int.TryParse(oNode.InnerText != null ? oNode.InnerText : "-1", out MasterInstance.ExpMin); }
					else if(oNode.Name.Equals("MaxAPoint")) { MasterInstance.MaxAPoint = -1; int.TryParse(oNode.InnerText != null ? oNode.InnerText : "-1", out MasterInstance.MaxAPoint); }
					else if(oNode.Name.Equals("MaxBPoint")) { MasterInstance.MaxBPoint = -1; int.TryParse(oNode.InnerText != null ? oNode.InnerText : "-1", out MasterInstance.MaxBPoint); }
					else if(oNode.Name.Equals("MaxCost")) { MasterInstance.MaxCost = -1; int.TryParse(oNode.InnerText != null ? oNode.InnerText : "-1", out MasterInstance.MaxCost); }
					else if(oNode.Name.Equals("Tier")) {
						// Order comes from the Tier element's attribute and Value from its own
						// text, so <Tier Order="2">5</Tier> gives Order 2 and Value 5; a later
						// Tier element replaces an earlier one.
						Master.sTier TierInstance = new Master.sTier ();

						if(oNode.Attributes["Order"] != null) { TierInstance.Order = -1; int.TryParse(oNode.Attributes["Order"].Value != null ? oNode.Attributes["Order"].Value : "-1", out TierInstance.Order); }
						// Value is parsed even when the element has no text, so an empty Tier sets
						// Value to 0 rather than leaving -1.
						TierInstance.Value = -1; int.TryParse(oNode.InnerText != null ? oNode.InnerText : "-1", out TierInstance.Value);

						MasterInstance.Tier = TierInstance;
					}
				}

				m_Masters.Add(MasterInstance);
			}
		}
	}

	/// <summary>
	/// Parses comma-separated floats, setting missing or empty trailing components to 1;
	/// float.Parse throws on a bad first component.
	/// </summary>
	Vector2 GetVector2(string data) {
		string[] _temp = data.Split (',');
		Vector2 _v = new Vector2 (float.Parse (_temp [0]), (_temp.Length > 1 && !string.IsNullOrEmpty(_temp [1])) ? float.Parse (_temp [1]) : 1);
		return _v;
	}

	Vector3 GetVector3(string data) {
		string[] _temp = data.Split (',');
		Vector3 _v = new Vector3 (float.Parse (_temp [0]), (_temp.Length > 1 && !string.IsNullOrEmpty(_temp [1])) ? float.Parse (_temp [1]) : 1, (_temp.Length > 2 && !string.IsNullOrEmpty(_temp [2])) ? float.Parse (_temp [2]) : 1);
		return _v;
	}

	Vector4 GetVector4(string data) {
		string[] _temp = data.Split (',');
		Vector4 _v = new Vector4 (float.Parse (_temp [0]), (_temp.Length > 1 && !string.IsNullOrEmpty(_temp [1])) ? float.Parse (_temp [1]) : 1, (_temp.Length > 2 && !string.IsNullOrEmpty(_temp [2])) ? float.Parse (_temp [2]) : 1, (_temp.Length > 3 && !string.IsNullOrEmpty(_temp [3])) ? float.Parse (_temp [3]) : 1);
		return _v;
	}

	[System.Serializable]
	public class Master {
		public int Diff = -1;
		public int ExpMax = -1;
		public int ExpMin = -1;
		public int Index = -1;
		public int MaxAPoint = -1;
		public int MaxBPoint = -1;
		public int MaxCost = -1;
		public sTier Tier = new sTier ();

		[System.Serializable]
		public class sTier {
			public int Order = -1;
			public int Value = -1;
		}
	}
}
