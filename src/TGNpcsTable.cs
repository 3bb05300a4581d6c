/*
 * Loads NPC definitions from XML text assets into a list and indexes them by Index for lookup.
 * PopulateDataTable reads a base asset and numbered follow-ups through LoadAsset. LoadAsset reads
 * identity and voice data from attributes, and prefab, town and type from child elements. GetNPC
 * and NPCs use the dictionary, which only ResetDictionary fills, so it has to be called after each
 * load.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class TGNpcsTable : TGTableBase {
	/// <summary>
	/// Each constructor call assigns this, so Instance refers to the most recently constructed
	/// table.
	/// </summary>
	private static TGNpcsTable _instance;
	public List<NPC> m_NPCs = new List<NPC>();
	private Dictionary<int, NPC> m_NPCsDict = new Dictionary<int, NPC>();

	public TGNpcsTable() {
		_instance = this;
	}

	public static TGNpcsTable Instance {
		get{ return _instance; }
	}

	/// <summary>
	/// Matches exactly and case-sensitively against eight names; anything else, including an empty
	/// Type element, becomes Normal.
	/// </summary>
	private TGEnums.NPCTypes GetNPCTypes(string typeString) {
		if (typeString.Equals ("Normal"))
			return TGEnums.NPCTypes.Normal;
		if (typeString.Equals ("SellShop"))
			return TGEnums.NPCTypes.SellShop;
		if (typeString.Equals ("SpritAbsorb"))
			return TGEnums.NPCTypes.SpritAbsorb;
		if (typeString.Equals ("TransJob"))
			return TGEnums.NPCTypes.TransJob;
		if (typeString.Equals ("Lottery"))
			return TGEnums.NPCTypes.Lottery;
		if (typeString.Equals ("DevLegacyScout"))
			return TGEnums.NPCTypes.DevLegacyScout;
		if (typeString.Equals ("DevLegacyUpgrade"))
			return TGEnums.NPCTypes.DevLegacyUpgrade;
		if (typeString.Equals ("Portal"))
			return TGEnums.NPCTypes.Portal;
		return TGEnums.NPCTypes.Normal;
	}

	public Dictionary<int,NPC> NPCs {
		get{ return m_NPCsDict;}
	}

	/// <summary>
	/// Returns null for an Index that is not in the dictionary.
	/// </summary>
	public NPC GetNPC(int Index) {
		NPC _NPC = null;

		if (m_NPCsDict.TryGetValue (Index, out _NPC) == false)
			return null;

		return _NPC;
	}

	public override void ResetDictionary() {
		m_NPCsDict.Clear ();

		// Keeps the first occurrence of each Index in load order: the base asset first, then _1,
		// _2 and so on.
		foreach (NPC _ins in m_NPCs) {
			if (m_NPCsDict.ContainsKey (_ins.Index))
				continue;

			m_NPCsDict.Add (_ins.Index, _ins);
		}
	}

	public override void PopulateDataTable() {
		m_NPCs.Clear();

		Object obj = TGLoader.Load("Table/npcs", "txt");
		if(obj) 
			LoadAsset(obj as TextAsset);

		int index = 1;
		while(true) {
			// Reading stops at the first numbered asset that is not found; later numbers are not
			// tried.
			obj = TGLoader.Load("Table/npcs_"+index, "txt");
			if(obj == null)
				break;
			LoadAsset(obj as TextAsset);
			index ++;
		}
	}

	void LoadAsset (TextAsset xmlTextAsset)  {
		XmlDocument xmlDoc = TGXmlReader.loadXml(xmlTextAsset);

		foreach(XmlNode xNode in xmlDoc.DocumentElement.ChildNodes) {
			if(xNode.Name.Equals("NPC")) {
				NPC NPCInstance = new NPC ();

				// A missing attribute keeps the field's initial value (-1 or empty string); a
				// present but non-numeric Index or VoicePass becomes 0 through TryParse.
				if(xNode.Attributes["Index"] != null) { NPCInstance.Index = -1; int.TryParse(xNode.Attributes["Index"].Value != null ? xNode.Attributes["Index"].Value : "-1", out NPCInstance.Index); }
				if(xNode.Attributes["Name"] != null) { NPCInstance.Name = xNode.Attributes["Name"].Value; }
				if(xNode.Attributes["NameSID"] != null) { NPCInstance.NameSID = xNode.Attributes["NameSID"].Value; }
				if(xNode.Attributes["VoiceFile"] != null) { NPCInstance.VoiceFile = xNode.Attributes["VoiceFile"].Value; }
				if(xNode.Attributes["VoicePass"] != null) { NPCInstance.VoicePass = -1; int.TryParse(xNode.Attributes["VoicePass"].Value != null ? xNode.Attributes["VoicePass"].Value : "-1", out NPCInstance.VoicePass); }

				// Child element order does not matter, and a repeated element overwrites the
				// earlier value.
				foreach(XmlNode oNode in xNode.ChildNodes) {
					if(oNode.Name.Equals("CharPrefab")) { NPCInstance.CharPrefab = -1; int.TryParse(oNode.InnerText != null ? oNode.InnerText : "-1", out NPCInstance.CharPrefab); }
					else if(oNode.Name.Equals("Town")) { NPCInstance.Town = -1; int.TryParse(oNode.InnerText != null ? oNode.InnerText : "-1", out NPCInstance.Town); }
					else if(oNode.Name.Equals("Type")) { NPCInstance.Type = GetNPCTypes(oNode.InnerText); }
				}

				m_NPCs.Add(NPCInstance);
			}
		}
	}

	/// <summary>
	/// Parses comma-separated floats; later components default to 1 when absent or empty, so "4,"
	/// splits into "4" and "" and gives (4, 1).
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
	public class NPC {
		/// <summary>
		/// Type has no initializer, so an NPC without a Type element holds the enum's default value
		/// rather than one chosen by GetNPCTypes.
		/// </summary>
		public TGEnums.NPCTypes Type;
		public int CharPrefab = -1;
		public int Index = -1;
		public string Name = string.Empty;
		public string NameSID = string.Empty;
		public int Town = -1;
		public string VoiceFile = string.Empty;
		public int VoicePass = -1;
	}
}
