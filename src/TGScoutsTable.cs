/*
 * Loads Scout rows from the Table/scouts text asset and its numbered follow-on assets as a
 * three-level tree. Each Scout holds ScoutGroup entries, and each group holds ScoutItem entries;
 * both levels carry a Prob float. PopulateDataTable clears m_Scouts and passes each asset to
 * LoadAsset, which walks the Scout, ScoutGroup and ScoutItem elements in document order. GetScout
 * and Scouts read only m_ScoutsDict, so ResetDictionary must run after loading before they see the
 * rows. Probabilities are stored as read, and nothing here checks or normalizes their totals.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;

public class TGScoutsTable : TGTableBase
{
	/// <summary>
	/// Replaced on each construction, so Instance gives the latest table.
	/// </summary>
	private static TGScoutsTable _instance;
	
	public List<Scout> m_Scouts = new List<Scout>();
	private Dictionary<int, Scout> m_ScoutsDict = new Dictionary<int, Scout>();
	
	public TGScoutsTable()
	{
		_instance = this;
	}
	
	public static TGScoutsTable Instance
	{
		get
		{
			return _instance;
		}
	}
	
	public Dictionary<int, Scout> Scouts
	{
		get
		{
			return m_ScoutsDict;
		}
	}
	
	public Scout GetScout(int Index)
	{
		Scout outScout = null;
		if(m_ScoutsDict.TryGetValue(Index, out outScout) == false)
		{
			return null;
		}
		
		return outScout;
	}
	
	
	public override void ResetDictionary()
	{
		m_ScoutsDict.Clear();
		
		foreach(Scout scout in m_Scouts)
		{
			// The first Scout for each Index wins, and Scouts without an Index attribute all share
			// -1.
			if(m_ScoutsDict.ContainsKey(scout.Index))
			{
				continue;
			}
			
			m_ScoutsDict.Add(scout.Index, scout);
		}
	}

	[System.Serializable]
	public class Scout
	{
		public List<sScoutGroup> ScoutGroups = new List<sScoutGroup>();
		public System.Int32 Index = -1;
		public System.String Name = string.Empty;
		public System.String NameSID = string.Empty;
		public System.Int32 Region = -1;


		[System.Serializable]
		public class sScoutGroup
		{
			public List<sScoutItem> ScoutItems = new List<sScoutItem>();
			public System.String Name = string.Empty;
			public System.Int32 Rarity = -1;
			public System.Int32 GroupIndex = -1;
			/// <summary>
			/// Stays 0 when the attribute is absent or unparsable, because float.TryParse writes 0
			/// on failure.
			/// </summary>
			public System.Single Prob = 0;

			[System.Serializable]
			public class sScoutItem
			{
				public System.Int32 CharIndex = -1;
				public System.Int32 ItemIndex = -1;
				public System.Single Prob = 0;

			}
		}

	}

	
	
	
	public override void PopulateDataTable()
	{      
		m_Scouts.Clear();
		
        UnityEngine.Object baseTable = TGLoader.Load("Table/scouts", "txt");
        if (baseTable)
        {
		    LoadAsset(baseTable as TextAsset);
        }
		
		int subTableIdx = 1;
		while(true)
		{
            baseTable = TGLoader.Load("Table/scouts_" + subTableIdx.ToString(), "txt");
			// Ends at the first missing number, so a gap hides every later asset.
			if(baseTable == null)
			{
				break; // No more subTables
			}

			LoadAsset(baseTable as TextAsset);
			
			subTableIdx++;
		}
	}
	
	void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xml = TGXmlReader.loadXml(xmlTextAsset);
		foreach (XmlNode Node in xml.DocumentElement.ChildNodes)
		{		
	
			// Root children with other names are skipped, so comment nodes never reach the
			// Attributes lookups below.
			if (Node.Name.Equals("Scout"))
			{
				Scout item = new Scout(); 
				

				if(Node.Attributes["Index"] != null)
				{
					item.Index = -1;
					int.TryParse(Node.Attributes["Index"].Value != null ? Node.Attributes["Index"].Value: "-1", out item.Index);
				}

				if(Node.Attributes["Name"] != null)
				{
					item.Name = Node.Attributes["Name"].Value;
				}

				if(Node.Attributes["NameSID"] != null)
				{
					item.NameSID = Node.Attributes["NameSID"].Value;
				}

				if(Node.Attributes["Region"] != null)
				{
					item.Region = -1;
					// A non-numeric Region gives 0 rather than -1, since int.TryParse writes 0 on
					// failure; only a missing attribute leaves -1.
					int.TryParse(Node.Attributes["Region"].Value != null ? Node.Attributes["Region"].Value: "-1", out item.Region);
				}

				

				foreach(XmlNode SubNode in Node.ChildNodes)
				{ //child
					if(SubNode.Name.Equals("ScoutGroup"))
					{
						// Groups are appended in document order, and a group with no ScoutItem
						// children stays in the list with an empty ScoutItems.
						Scout.sScoutGroup subItem = new Scout.sScoutGroup();

						if(SubNode.Attributes["GroupIndex"] != null)
						{
							subItem.GroupIndex = -1;
							int.TryParse(SubNode.Attributes["GroupIndex"].Value != null ? SubNode.Attributes["GroupIndex"].Value: "-1", out subItem.GroupIndex);
						}

						if(SubNode.Attributes["Name"] != null)
						{
							subItem.Name = SubNode.Attributes["Name"].Value;
						}

						if(SubNode.Attributes["Prob"] != null)
						{
							subItem.Prob = 0;
							// float.TryParse here uses the invariant culture, so a value such as
							// "0.5" parses the same under a culture that uses a comma decimal.
							float.TryParse(SubNode.Attributes["Prob"].Value != null ? SubNode.Attributes["Prob"].Value: "0", NumberStyles.Float, CultureInfo.InvariantCulture, out subItem.Prob);
						}

						if(SubNode.Attributes["Rarity"] != null)
						{
							subItem.Rarity = -1;
							int.TryParse(SubNode.Attributes["Rarity"].Value != null ? SubNode.Attributes["Rarity"].Value: "-1", out subItem.Rarity);
						}

						
						// Only direct ScoutItem children of this group are read, and deeper or
						// differently named nodes are ignored.
						foreach(XmlNode SubData in SubNode.ChildNodes)
						{ //grandson
							if(SubData.Name.Equals("ScoutItem"))
							{
								Scout.sScoutGroup.sScoutItem grandItem = new Scout.sScoutGroup.sScoutItem();

								if(SubData.Attributes["CharIndex"] != null)
								{
									grandItem.CharIndex = -1;
									int.TryParse(SubData.Attributes["CharIndex"].Value != null ? SubData.Attributes["CharIndex"].Value: "-1", out grandItem.CharIndex);
								}

								if(SubData.Attributes["ItemIndex"] != null)
								{
									grandItem.ItemIndex = -1;
									int.TryParse(SubData.Attributes["ItemIndex"].Value != null ? SubData.Attributes["ItemIndex"].Value: "-1", out grandItem.ItemIndex);
								}

								if(SubData.Attributes["Prob"] != null)
								{
									grandItem.Prob = 0;
									// NumberStyles.Float allows a sign, a decimal point, an
									// exponent and surrounding whitespace but no thousands
									// separator. So "1e-2" gives 0.01, while "1,000" fails and
									// leaves 0.
									float.TryParse(SubData.Attributes["Prob"].Value != null ? SubData.Attributes["Prob"].Value: "0", NumberStyles.Float, CultureInfo.InvariantCulture, out grandItem.Prob);
								}

								subItem.ScoutItems.Add(grandItem);
						    }
					    }
						// Added only after all its items are read, so the group is complete when
						// it joins the Scout.
						item.ScoutGroups.Add(subItem);
				    }
			    }


				m_Scouts.Add(item);
		    }

         }
    }


	private UnityEngine.Vector2 GetVector2(string data)
	{
		string[] split = data.Split(',');
		// Parses comma-separated floats with a required first part, and missing or empty later
		// parts become 1. Unlike Prob, these parses use the current culture.
		UnityEngine.Vector2 vector = new UnityEngine.Vector2(float.Parse(split[0]), (split.Length > 1 && !string.IsNullOrEmpty(split[1]))? float.Parse(split[1]): 1);
		return vector;
	}
	
	private UnityEngine.Vector3 GetVector3(string data)
	{
		string[] split = data.Split(',');
		UnityEngine.Vector3 vector = new UnityEngine.Vector3(float.Parse(split[0]), (split.Length > 1 && !string.IsNullOrEmpty(split[1]))? float.Parse(split[1]): 1, (split.Length > 2 && !string.IsNullOrEmpty(split[2]))? float.Parse(split[2]): 1);
		return vector;
	}
	
	private UnityEngine.Vector4 GetVector4(string data)
	{ 
		string[] split = data.Split(',');
		UnityEngine.Vector4 vector = new UnityEngine.Vector4(float.Parse(split[0]), (split.Length > 1 && !string.IsNullOrEmpty(split[1]))? float.Parse(split[1]): 1, (split.Length > 2 && !string.IsNullOrEmpty(split[2]))? float.Parse(split[2]): 1, (split.Length > 3 && !string.IsNullOrEmpty(split[3]))? float.Parse(split[3]): 1);
		return vector;
	}
}
