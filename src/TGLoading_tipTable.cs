using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The tips the loading screen picks from at random, read from the loading_tip file; the screen
/// reads the list as it is, so there is no lookup by index.
/// </summary>
public class TGLoading_tipTable : TGTableBase
{
	private static TGLoading_tipTable _instance;

	public List<TGLoading_tipTable.Loadingtip> m_Loadingtips = new List<TGLoading_tipTable.Loadingtip>();

	[Serializable]
	public class Loadingtip
	{
		public int Index = -1;
		public string TEXT = string.Empty;
	}

	public TGLoading_tipTable()
	{
		TGLoading_tipTable._instance = this;
	}

	public static TGLoading_tipTable Instance
	{
		get
		{
			return TGLoading_tipTable._instance;
		}
	}

	public override void PopulateDataTable()
	{
		this.m_Loadingtips.Clear();
		XmlDocument xmlDocument = TGXmlReader.loadXml(TGLoader.Load("Table/loading_tip", "txt") as TextAsset);
		foreach (object obj in xmlDocument.DocumentElement.ChildNodes)
		{
			XmlNode xmlNode = (XmlNode)obj;
			if (xmlNode.Name.Equals("Loadingtip"))
			{
				TGLoading_tipTable.Loadingtip tip = new TGLoading_tipTable.Loadingtip();
				if (xmlNode.Attributes["Index"] != null)
				{
					int.TryParse(xmlNode.Attributes["Index"].Value, out tip.Index);
				}
				foreach (object obj2 in xmlNode.ChildNodes)
				{
					XmlNode xmlNode2 = (XmlNode)obj2;
					if (xmlNode2.Name.Equals("TEXT"))
					{
						tip.TEXT = xmlNode2.InnerText;
					}
				}
				this.m_Loadingtips.Add(tip);
			}
		}
	}
}
