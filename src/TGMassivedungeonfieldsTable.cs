/*
 * Loads massive dungeon field definitions from XML text assets into a list, then indexes them by
 * Index for lookup. PopulateDataTable clears the list and reads a base asset followed by numbered
 * assets, passing each one to LoadAsset. LoadAsset walks the field, tile, link and node elements
 * into the nested serializable classes. The list and the dictionary are separate state: only
 * ResetDictionary rebuilds the dictionary, so it must run after PopulateDataTable before
 * GetMassiveDungeonField and MassiveDungeonFields reflect newly loaded data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class TGMassivedungeonfieldsTable : TGTableBase {
	/// <summary>
	/// Every constructor call sets this, so Instance returns the most recently constructed table,
	/// or null before any table is built.
	/// </summary>
	private static TGMassivedungeonfieldsTable _instance;
	public List<MassiveDungeonField> m_MassiveDungeonFields = new List<MassiveDungeonField>();
	/// <summary>
	/// Only ResetDictionary fills this; when two fields share an Index, the first in list order is
	/// kept.
	/// </summary>
	private Dictionary<int, MassiveDungeonField> m_MassiveDungeonFieldsDict = new Dictionary<int, MassiveDungeonField>();

	public TGMassivedungeonfieldsTable() {
		_instance = this;
	}

	public static TGMassivedungeonfieldsTable Instance {
		get{ return _instance; }
	}

	/// <summary>
	/// Matches the text exactly and case-sensitively; any unrecognised value, such as "left" or an
	/// empty string, falls back to Left, so it reads the same as a real Left entry.
	/// </summary>
	private TGEnums.MDungeonLinkDirType GetMDungeonLinkDirType(string typeString) {
		if (typeString.Equals ("Left"))
			return TGEnums.MDungeonLinkDirType.Left;
		if (typeString.Equals ("Right"))
			return TGEnums.MDungeonLinkDirType.Right;
		if (typeString.Equals ("Top"))
			return TGEnums.MDungeonLinkDirType.Top;
		if (typeString.Equals ("Bottom"))
			return TGEnums.MDungeonLinkDirType.Bottom;
		return TGEnums.MDungeonLinkDirType.Left;
	}
	/// <summary>
	/// Uses the same exact-match scheme as GetMDungeonLinkDirType; unknown text maps to Entrance.
	/// </summary>
	private TGEnums.NodeType GetNodeType(string typeString) {
		if (typeString.Equals ("Entrance"))
			return TGEnums.NodeType.Entrance;
		if (typeString.Equals ("Stage"))
			return TGEnums.NodeType.Stage;
		if (typeString.Equals ("StageSet"))
			return TGEnums.NodeType.StageSet;
		if (typeString.Equals ("TreasureBox"))
			return TGEnums.NodeType.TreasureBox;
		if (typeString.Equals ("InstanceEntrance"))
			return TGEnums.NodeType.InstanceEntrance;
		if (typeString.Equals ("InstanceExit"))
			return TGEnums.NodeType.InstanceExit;
		if (typeString.Equals ("WarpTile"))
			return TGEnums.NodeType.WarpTile;
		if (typeString.Equals ("Exit"))
			return TGEnums.NodeType.Exit;
		return TGEnums.NodeType.Entrance;
	}

	public Dictionary<int,MassiveDungeonField> MassiveDungeonFields {
		get{ return m_MassiveDungeonFieldsDict;}
	}

	/// <summary>
	/// Returns null rather than throwing when Index is not in the dictionary, including when
	/// ResetDictionary has not been called since loading.
	/// </summary>
	public MassiveDungeonField GetMassiveDungeonField(int Index) {
		MassiveDungeonField _MassiveDungeonField = null;

		if (m_MassiveDungeonFieldsDict.TryGetValue (Index, out _MassiveDungeonField) == false)
			return null;

		return _MassiveDungeonField;
	}

	public override void ResetDictionary() {
		m_MassiveDungeonFieldsDict.Clear ();

		foreach (MassiveDungeonField _ins in m_MassiveDungeonFields) {
			// Skipping here avoids the ArgumentException that Dictionary.Add raises on a duplicate
			// key.
			if (m_MassiveDungeonFieldsDict.ContainsKey (_ins.Index))
				continue;

			m_MassiveDungeonFieldsDict.Add (_ins.Index, _ins);
		}
	}

	public override void PopulateDataTable() {
		// Only the list is cleared; the dictionary keeps its previous entries until
		// ResetDictionary runs.
		m_MassiveDungeonFields.Clear();

		// The base asset is optional: if it fails to load, the numbered assets are still read.
		Object obj = TGLoader.Load("Table/massivedungeonfields", "txt");
		if(obj) 
			LoadAsset(obj as TextAsset);

		// Numbered assets are read from _1 upward, and the loop stops at the first index that
		// returns null, so with _1, _2 and _4 present, _4 is never loaded.
		int index = 1;
		while(true) {
			obj = TGLoader.Load("Table/massivedungeonfields_"+index, "txt");
			if(obj == null)
				break;
			LoadAsset(obj as TextAsset);
			index ++;
		}
	}

	/// <summary>
	/// Only direct children of the root named MassiveDungeonField are read, and other elements are
	/// ignored; every parsed field is appended even if its Index repeats one already loaded.
	/// </summary>
	void LoadAsset (TextAsset xmlTextAsset)  {
		XmlDocument xmlDoc = TGXmlReader.loadXml(xmlTextAsset);

		foreach(XmlNode xNode in xmlDoc.DocumentElement.ChildNodes) {
			if(xNode.Name.Equals("MassiveDungeonField")) {
				MassiveDungeonField MassiveDungeonFieldInstance = new MassiveDungeonField ();

				// TryParse overwrites the -1 preset and writes 0 when the text is not an integer,
				// so Index="abc" yields 0 while a missing attribute keeps -1.
				if(xNode.Attributes["Index"] != null) { MassiveDungeonFieldInstance.Index = -1; int.TryParse(xNode.Attributes["Index"].Value != null ? xNode.Attributes["Index"].Value : "-1", out MassiveDungeonFieldInstance.Index); }
				if(xNode.Attributes["Name"] != null) { MassiveDungeonFieldInstance.Name = xNode.Attributes["Name"].Value; }

				foreach(XmlNode oGroupNode in xNode.ChildNodes) {
					if(oGroupNode.Name.Equals("DungeonTile")) {
						MassiveDungeonField.sDungeonTile DungeonTileInstance = new MassiveDungeonField.sDungeonTile ();

						if(oGroupNode.Attributes["ClearFlag"] != null) { DungeonTileInstance.ClearFlag = -1; int.TryParse(oGroupNode.Attributes["ClearFlag"].Value != null ? oGroupNode.Attributes["ClearFlag"].Value : "-1", out DungeonTileInstance.ClearFlag); }
						if(oGroupNode.Attributes["InstanceIndex"] != null) { DungeonTileInstance.InstanceIndex = -1; int.TryParse(oGroupNode.Attributes["InstanceIndex"].Value != null ? oGroupNode.Attributes["InstanceIndex"].Value : "-1", out DungeonTileInstance.InstanceIndex); }
						if(oGroupNode.Attributes["NameSID"] != null) { DungeonTileInstance.NameSID = oGroupNode.Attributes["NameSID"].Value; }
						if(oGroupNode.Attributes["Prefab"] != null) { DungeonTileInstance.Prefab = oGroupNode.Attributes["Prefab"].Value; }
						if(oGroupNode.Attributes["TileIndex"] != null) { DungeonTileInstance.TileIndex = -1; int.TryParse(oGroupNode.Attributes["TileIndex"].Value != null ? oGroupNode.Attributes["TileIndex"].Value : "-1", out DungeonTileInstance.TileIndex); }

						// Child elements may appear in any order; a second Links or Nodes element
						// replaces the object built from the first rather than merging with it.
						foreach(XmlNode cNode in oGroupNode.ChildNodes) {
							if(cNode.Name.Equals("Links")) {
								MassiveDungeonField.sDungeonTile.sLinks LinksInstance = new MassiveDungeonField.sDungeonTile.sLinks ();

								foreach(XmlNode oNode in cNode.ChildNodes) {
									if(oNode.Name.Equals("LinkInfo")) {
										MassiveDungeonField.sDungeonTile.sLinks.sLinkInfo LinkInfoInstance = new MassiveDungeonField.sDungeonTile.sLinks.sLinkInfo ();

										foreach(XmlNode iNode in oNode.ChildNodes) {
											// Dir, Type and Value children are optional: a missing
											// Dir or Type leaves the enum's default value, and a
											// missing Value leaves -1.
											if(iNode.Name.Equals("Dir")) { LinkInfoInstance.Dir = GetMDungeonLinkDirType(iNode.InnerText); }
											else if(iNode.Name.Equals("Type")) { LinkInfoInstance.Type = GetNodeType(iNode.InnerText); }
											else if(iNode.Name.Equals("Value")) { LinkInfoInstance.Value = -1; int.TryParse(iNode.InnerText != null ? iNode.InnerText : "-1", out LinkInfoInstance.Value); }
										}
										LinksInstance.LinkInfos.Add (LinkInfoInstance);
									}
								}
								DungeonTileInstance.Links = LinksInstance;
							}
							else if(cNode.Name.Equals("Nodes")) {
								MassiveDungeonField.sDungeonTile.sNodes NodesInstance = new MassiveDungeonField.sDungeonTile.sNodes ();

								foreach(XmlNode oNode in cNode.ChildNodes) {
									if(oNode.Name.Equals("Node")) {
										MassiveDungeonField.sDungeonTile.sNodes.sNode NodeInstance = new MassiveDungeonField.sDungeonTile.sNodes.sNode ();

										foreach(XmlNode iNode in oNode.ChildNodes) {
											if(iNode.Name.Equals("NodeIndex")) { NodeInstance.NodeIndex = -1; int.TryParse(iNode.InnerText != null ? iNode.InnerText : "-1", out NodeInstance.NodeIndex); }
											else if(iNode.Name.Equals("Type")) { NodeInstance.Type = GetNodeType(iNode.InnerText); }
											else if(iNode.Name.Equals("Value")) { NodeInstance.Value = -1; int.TryParse(iNode.InnerText != null ? iNode.InnerText : "-1", out NodeInstance.Value); }
										}
										NodesInstance.Nodes.Add (NodeInstance);
									}
								}
								DungeonTileInstance.Nodes = NodesInstance;
							}
						}

						MassiveDungeonFieldInstance.DungeonTiles.Add (DungeonTileInstance);
					}
				}

				m_MassiveDungeonFields.Add(MassiveDungeonFieldInstance);
			}
		}
	}

	/// <summary>
	/// Splits on commas. The first component is required, and float.Parse throws if it is missing
	/// or not a number. An absent or empty second component becomes 1, so "3" gives (3, 1).
	/// </summary>
	Vector2 GetVector2(string data) {
		string[] _temp = data.Split (',');
		Vector2 _v = new Vector2 (float.Parse (_temp [0]), (_temp.Length > 1 && !string.IsNullOrEmpty(_temp [1])) ? float.Parse (_temp [1]) : 1);
		return _v;
	}

	/// <summary>
	/// Each component after the first defaults to 1 when absent or empty, so "2,,5" gives (2, 1,
	/// 5).
	/// </summary>
	Vector3 GetVector3(string data) {
		string[] _temp = data.Split (',');
		Vector3 _v = new Vector3 (float.Parse (_temp [0]), (_temp.Length > 1 && !string.IsNullOrEmpty(_temp [1])) ? float.Parse (_temp [1]) : 1, (_temp.Length > 2 && !string.IsNullOrEmpty(_temp [2])) ? float.Parse (_temp [2]) : 1);
		return _v;
	}

	/// <summary>
	/// Applies the same rule across four components, so "0.5" gives (0.5, 1, 1, 1).
	/// </summary>
	Vector4 GetVector4(string data) {
		string[] _temp = data.Split (',');
		Vector4 _v = new Vector4 (float.Parse (_temp [0]), (_temp.Length > 1 && !string.IsNullOrEmpty(_temp [1])) ? float.Parse (_temp [1]) : 1, (_temp.Length > 2 && !string.IsNullOrEmpty(_temp [2])) ? float.Parse (_temp [2]) : 1, (_temp.Length > 3 && !string.IsNullOrEmpty(_temp [3])) ? float.Parse (_temp [3]) : 1);
		return _v;
	}

	[System.Serializable]
	public class MassiveDungeonField {
		public List<sDungeonTile> DungeonTiles = new List<sDungeonTile>();
		public int Index = -1;
		public string Name = string.Empty;

		[System.Serializable]
		public class sDungeonTile {
			public int ClearFlag = -1;
			public int InstanceIndex = -1;
			public sLinks Links = new sLinks ();
			public string NameSID = string.Empty;
			public sNodes Nodes = new sNodes ();
			public string Prefab = string.Empty;
			public int TileIndex = -1;

			[System.Serializable]
			public class sLinks {
				public List<sLinkInfo> LinkInfos = new List<sLinkInfo>();

				[System.Serializable]
				public class sLinkInfo {
					public TGEnums.MDungeonLinkDirType Dir;
					public TGEnums.NodeType Type;
					public int Value = -1;
				}
			}

			[System.Serializable]
			public class sNodes {
				public List<sNode> Nodes = new List<sNode>();

				[System.Serializable]
				public class sNode {
					public TGEnums.NodeType Type;
					public int NodeIndex = -1;
					public int Value = -1;
				}
			}
		}
	}
}
