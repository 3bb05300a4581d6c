/*
 * Loads background music records from XML text assets into a list and indexes them by Index in a
 * dictionary. PopulateDataTable clears the list, then refills it from the unnumbered asset and
 * from numbered ones until a number fails to load. ResetDictionary must then rebuild the
 * dictionary, keeping the first record for each Index, before GetBGM or BGMs reflect what was
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class TGBgmsTable : TGTableBase
{

	private static TGBgmsTable _instance;

	public List<TGBgmsTable.BGM> m_BGMs = new List<TGBgmsTable.BGM>();
	private Dictionary<int, TGBgmsTable.BGM> m_BGMsDict = new Dictionary<int, TGBgmsTable.BGM>();

	public TGBgmsTable()
	{
		TGBgmsTable._instance = this;
	}

	public static TGBgmsTable Instance
	{
		get
		{
			return TGBgmsTable._instance;
		}
	}

	/// <summary>
	/// Returns the live dictionary, not a copy.
	/// </summary>
	public Dictionary<int, TGBgmsTable.BGM> BGMs
	{
		get
		{
			return this.m_BGMsDict;
		}
	}

	/// <summary>
	/// Returns null when the Index is unknown or when the dictionary has not been rebuilt since
	/// loading.
	/// </summary>
	public TGBgmsTable.BGM GetBGM(int Index)
	{
		TGBgmsTable.BGM result = null;
		return (!this.m_BGMsDict.TryGetValue(Index, out result)) ? null : result;
	}

	public override void ResetDictionary()
	{
		this.m_BGMsDict.Clear();
		using (List<TGBgmsTable.BGM>.Enumerator enumerator = this.m_BGMs.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				// The first record for each Index wins; later duplicates remain in m_BGMs but
				// cannot be reached by index.
				if (!this.m_BGMsDict.ContainsKey(enumerator.Current.Index))
				{
					this.m_BGMsDict.Add(enumerator.Current.Index, enumerator.Current);
				}
			}
		}
	}

	public override void PopulateDataTable()
	{
		this.m_BGMs.Clear();
		UnityEngine.Object @object = TGLoader.Load("Table/bgms", "txt");
		if (@object)
		{
			this.LoadAsset(@object as TextAsset);
		}
		int num = 1;
		while (true)
		{
			@object = TGLoader.Load("Table/bgms_" + num, "txt");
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
			if (xmlNode.Name.Equals("BGM"))
			{
				TGBgmsTable.BGM bgm = new TGBgmsTable.BGM();
				if (xmlNode.Attributes["Index"] != null)
				{
					bgm.Index = -1;
					// A missing Index stays -1; text that is not an integer becomes 0.
					int.TryParse((xmlNode.Attributes["Index"].Value == null) ? "-1" : xmlNode.Attributes["Index"].Value, out bgm.Index);
				}
				if (xmlNode.Attributes["Name"] != null)
				{
					bgm.Name = xmlNode.Attributes["Name"].Value;
				}
				if (xmlNode.Attributes["NameSID"] != null)
				{
					bgm.NameSID = xmlNode.Attributes["NameSID"].Value;
				}
				foreach (object obj2 in xmlNode.ChildNodes)
				{
					XmlNode xmlNode2 = (XmlNode)obj2;
					if (xmlNode2.Name.Equals("Loop"))
					{
						TGBgmsTable.BGM.sLoop sLoop = new TGBgmsTable.BGM.sLoop();
						if (xmlNode2.Attributes["End"] != null)
						{
							sLoop.End = 0f;
							// This float.TryParse overload uses the current culture, so the
							// decimal separator it accepts depends on the device locale;
							// unparsable text becomes 0, and a missing End or Start attribute
							// leaves the value at 0.
							float.TryParse((xmlNode2.Attributes["End"].Value == null) ? "0" : xmlNode2.Attributes["End"].Value, out sLoop.End);
						}
						if (xmlNode2.Attributes["Start"] != null)
						{
							sLoop.Start = 0f;
							float.TryParse((xmlNode2.Attributes["Start"].Value == null) ? "0" : xmlNode2.Attributes["Start"].Value, out sLoop.Start);
						}
						// A later Loop element in the same BGM replaces the earlier one.
						bgm.Loop = sLoop;
					}
					else if (xmlNode2.Name.Equals("Metadata"))
					{
						// InnerText joins all the text under the element, including text inside
						// any child elements.
						bgm.Metadata = xmlNode2.InnerText;
					}
					else if (xmlNode2.Name.Equals("Resource"))
					{
						bgm.Resource = xmlNode2.InnerText;
					}
				}
				this.m_BGMs.Add(bgm);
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
	public class BGM
	{
		public int Index = -1;

		/// <summary>
		/// Never null: a BGM without a Loop element keeps this default, with Start and End both 0.
		/// </summary>
		public BGM.sLoop Loop = new BGM.sLoop();

		public string Metadata = string.Empty;

		public string Name = string.Empty;

		public string NameSID = string.Empty;

		public string Resource = string.Empty;
		[Serializable]
		public class sLoop
		{
			public float End;

			public float Start;
		}
	}
}
