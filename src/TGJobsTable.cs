using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Hero jobs read from the jobs file: each row's Index, Name and the NameSID shown on the hero
/// screens. The dictionary is filled only by ResetDictionary.
/// </summary>
public class TGJobsTable : TGTableBase
{
	private static TGJobsTable _instance;

	public List<TGJobsTable.Job> m_Jobs = new List<TGJobsTable.Job>();
	private Dictionary<int, TGJobsTable.Job> m_JobsDict = new Dictionary<int, TGJobsTable.Job>();

	[Serializable]
	public class Job
	{
		public int Index = -1;
		public string Name = string.Empty;
		public string NameSID = string.Empty;
	}

	public TGJobsTable()
	{
		TGJobsTable._instance = this;
	}

	public static TGJobsTable Instance
	{
		get
		{
			return TGJobsTable._instance;
		}
	}

	/// <summary>
	/// Returns null for an unknown Index.
	/// </summary>
	public TGJobsTable.Job GetJob(int Index)
	{
		TGJobsTable.Job result = null;
		return (!this.m_JobsDict.TryGetValue(Index, out result)) ? null : result;
	}

	/// <summary>
	/// The first row with a given Index wins.
	/// </summary>
	public override void ResetDictionary()
	{
		this.m_JobsDict.Clear();
		foreach (TGJobsTable.Job job in this.m_Jobs)
		{
			if (!this.m_JobsDict.ContainsKey(job.Index))
			{
				this.m_JobsDict.Add(job.Index, job);
			}
		}
	}

	public override void PopulateDataTable()
	{
		this.m_Jobs.Clear();
		XmlDocument xmlDocument = TGXmlReader.loadXml(TGLoader.Load("Table/jobs", "txt") as TextAsset);
		foreach (object obj in xmlDocument.DocumentElement.ChildNodes)
		{
			XmlNode xmlNode = (XmlNode)obj;
			if (xmlNode.Name.Equals("Job"))
			{
				TGJobsTable.Job job = new TGJobsTable.Job();
				if (xmlNode.Attributes["Index"] != null)
				{
					int.TryParse(xmlNode.Attributes["Index"].Value, out job.Index);
				}
				if (xmlNode.Attributes["Name"] != null)
				{
					job.Name = xmlNode.Attributes["Name"].Value;
				}
				if (xmlNode.Attributes["NameSID"] != null)
				{
					job.NameSID = xmlNode.Attributes["NameSID"].Value;
				}
				this.m_Jobs.Add(job);
			}
		}
	}
}
