/*
 * Loads ADVFile rows from the Table/scenario text asset and its numbered follow-on assets into
 * m_ADVFiles; each row is an attribute-only record of two integers and three strings.
 * ResetDictionary then keys the rows by Index, and GetADVFile and ADVFiles read only that
 * dictionary. PopulateDataTable clears the list first, so each call rebuilds it from the assets
 * rather than appending.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

public class TGScenarioTable : TGTableBase
{
	/// <summary>
	/// Overwritten by each construction, and Instance returns null until a table is built.
	/// </summary>
	private static TGScenarioTable _instance;
	
	public List<ADVFile> m_ADVFiles = new List<ADVFile>();
	private Dictionary<int, ADVFile> m_ADVFilesDict = new Dictionary<int, ADVFile>();
	
	public TGScenarioTable()
	{
		_instance = this;
	}
	
	public static TGScenarioTable Instance
	{
		get
		{
			return _instance;
		}
	}
	
	public Dictionary<int, ADVFile> ADVFiles
	{
		get
		{
			return m_ADVFilesDict;
		}
	}
	
	public ADVFile GetADVFile(int Index)
	{
		ADVFile outADVFile = null;
		if(m_ADVFilesDict.TryGetValue(Index, out outADVFile) == false)
		{
			return null;
		}
		
		return outADVFile;
	}
	
	
	public override void ResetDictionary()
	{
		m_ADVFilesDict.Clear();
		
		foreach(ADVFile advfile in m_ADVFiles)
		{
			// Keeps the first ADVFile for each Index. Later ones are left out of the dictionary,
			// including any others that hold the default -1 from a missing Index attribute.
			if(m_ADVFilesDict.ContainsKey(advfile.Index))
			{
				continue;
			}
			
			m_ADVFilesDict.Add(advfile.Index, advfile);
		}
	}

	[System.Serializable]
	public class ADVFile
	{
		public System.Int32 Chapter = -1;
		public System.Int32 Index = -1;
		public System.String ADV = string.Empty;
		public System.String Name = string.Empty;
		public System.String NameSID = string.Empty;

	}

	
	
	
	public override void PopulateDataTable()
	{      
		m_ADVFiles.Clear();
		
        UnityEngine.Object baseTable = TGLoader.Load("Table/scenario", "txt");
        // A missing base asset is skipped, and the numbered assets are still loaded.
        if (baseTable)
        {
		    LoadAsset(baseTable as TextAsset);
        }
		
		int subTableIdx = 1;
		while(true)
		{
            // Numbers start at 1 and rise by one until a load returns null.
            baseTable = TGLoader.Load("Table/scenario_" + subTableIdx.ToString(), "txt");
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
	
			// No child elements are read for an ADVFile; every field comes from attributes.
			if (Node.Name.Equals("ADVFile"))
			{
				ADVFile item = new ADVFile(); 
				

				if(Node.Attributes["ADV"] != null)
				{
					item.ADV = Node.Attributes["ADV"].Value;
				}

				if(Node.Attributes["Chapter"] != null)
				{
					item.Chapter = -1;
					// A missing Chapter keeps -1, and a non-numeric one becomes 0 because
					// int.TryParse writes 0 on failure.
					int.TryParse(Node.Attributes["Chapter"].Value != null ? Node.Attributes["Chapter"].Value: "-1", out item.Chapter);
				}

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


				m_ADVFiles.Add(item);
		    }

         }
    }


	private UnityEngine.Vector2 GetVector2(string data)
	{
		string[] split = data.Split(',');
		// The first comma part must parse, and later parts that are missing or empty become 1, so
		// "7" gives (7, 1).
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
