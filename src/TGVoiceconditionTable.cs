/*
 * Reads VoiceCondition elements from Table/voicecondition and its numbered follow-ons until one is
 * missing. Each element holds lists of FriendshipCondition and TimeCondition ranges. The table
 * keeps no list or lookup: each parsed element overwrites MainVoiceCondition, so only the last
 * VoiceCondition in the last asset loaded is kept. Numbers use int.Parse, so empty text gives -1
 * but non-numeric text throws a FormatException. Instance returns the table constructed last.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class TGVoiceconditionTable : TGTableBase
{
	#region TGXML Public Variables
	[Serializable]
	public class VoiceCondition
	{
		public int			Index				= -1;
		[Serializable]
		public class sFriendshipCondition
		{
			public int			EndIndex			= -1;
			public int			Friendship			= -1;
			public int			StartIndex			= -1;
		}
		/// <summary>
		/// One entry per FriendshipCondition element, in document order. Fields whose child
		/// elements are absent stay -1.
		/// </summary>
		public List<sFriendshipCondition>	FriendshipConditions = new List<sFriendshipCondition>();
		[Serializable]
		public class sTimeCondition
		{
			public int			EndDayTime			= -1;
			public int			EndIndex			= -1;
			public int			StartDayTime			= -1;
			public int			StartIndex			= -1;
		}
		/// <summary>
		/// One entry per TimeCondition element, in document order. Nothing here checks that
		/// StartDayTime comes before EndDayTime.
		/// </summary>
		public List<sTimeCondition>	TimeConditions		= new List<sTimeCondition>();
	}
	#endregion

	#region TGXML Private Variables
	private static TGVoiceconditionTable											_instance				= null;

	#endregion

	#region TGXML Accessors
	#endregion

	#region TGXML Public Methods
	public TGVoiceconditionTable()
	{
		_instance = this;
	}

	public static TGVoiceconditionTable Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Stays null until a loaded asset contains a VoiceCondition element. PopulateDataTable does
	/// not reset it, so a reload that finds no element leaves the previous value in place.
	/// </summary>
	public VoiceCondition MainVoiceCondition;

	/// <summary>
	/// There is nothing to clear before loading, because results replace MainVoiceCondition
	/// directly.
	/// </summary>
	public override void PopulateDataTable()
	{
		UnityEngine.Object txtRes;
		txtRes = TGLoader.Load("Table/voicecondition", "txt");
		if(txtRes != null)
		{
			LoadAsset(txtRes as TextAsset);
		}
		
		// Numbering starts at 1 and stops at the first gap.
		int originIndex = 1;
		while(true)
		{
			txtRes = TGLoader.Load("Table/voicecondition_" + originIndex, "txt");
			if(txtRes == null)
			{
				break;
			}
			
			LoadAsset(txtRes as TextAsset);
			++originIndex;
		}
	}

	#endregion

	#region TGXML Private Methods
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDoc;
		xmlDoc = TGXmlReader.loadXml(xmlTextAsset);
		
		foreach(XmlNode xmlNode in xmlDoc.DocumentElement)
		{
			if(xmlNode.Name.Equals("VoiceCondition"))
			{
				VoiceCondition rowData										= new VoiceCondition();				
				// An empty Index gives -1. A non-numeric value throws, which ends this LoadAsset
				// call and the PopulateDataTable call above it.
				if(xmlNode.Attributes["Index"]	!= null){rowData.Index				= xmlNode.Attributes["Index"].Value == null || xmlNode.Attributes["Index"].Value.Equals(string.Empty) ? -1 : int.Parse(xmlNode.Attributes["Index"].Value);}

				foreach(XmlNode childNode in xmlNode.ChildNodes)
				{
					if(childNode.Name.Equals("FriendshipCondition"))
					{
						VoiceCondition.sFriendshipCondition FriendshipCondition	= new VoiceCondition.sFriendshipCondition();
						foreach(XmlNode childChildNode in childNode.ChildNodes)
						{
							// Each known child overwrites its field, so a repeated EndIndex keeps
							// the last value; child elements with other names are ignored.
							if(childChildNode.Name.Equals("EndIndex")){FriendshipCondition.EndIndex	= childChildNode.InnerText == null || childChildNode.InnerText.Equals(string.Empty) ? -1 : int.Parse(childChildNode.InnerText);}
							else if(childChildNode.Name.Equals("Friendship")){FriendshipCondition.Friendship	= childChildNode.InnerText == null || childChildNode.InnerText.Equals(string.Empty) ? -1 : int.Parse(childChildNode.InnerText);}
							else if(childChildNode.Name.Equals("StartIndex")){FriendshipCondition.StartIndex	= childChildNode.InnerText == null || childChildNode.InnerText.Equals(string.Empty) ? -1 : int.Parse(childChildNode.InnerText);}
                    	}

						rowData.FriendshipConditions.Add(FriendshipCondition);
					}
					else if(childNode.Name.Equals("TimeCondition"))
					{
						VoiceCondition.sTimeCondition TimeCondition				= new VoiceCondition.sTimeCondition();
						foreach(XmlNode childChildNode in childNode.ChildNodes)
						{
							// The same parse rule applies here. Empty text gives -1, and "12"
							// gives 12.
							if(childChildNode.Name.Equals("EndDayTime")){TimeCondition.EndDayTime	= childChildNode.InnerText == null || childChildNode.InnerText.Equals(string.Empty) ? -1 : int.Parse(childChildNode.InnerText);}
							else if(childChildNode.Name.Equals("EndIndex")){TimeCondition.EndIndex	= childChildNode.InnerText == null || childChildNode.InnerText.Equals(string.Empty) ? -1 : int.Parse(childChildNode.InnerText);}
							else if(childChildNode.Name.Equals("StartDayTime")){TimeCondition.StartDayTime	= childChildNode.InnerText == null || childChildNode.InnerText.Equals(string.Empty) ? -1 : int.Parse(childChildNode.InnerText);}
							else if(childChildNode.Name.Equals("StartIndex")){TimeCondition.StartIndex	= childChildNode.InnerText == null || childChildNode.InnerText.Equals(string.Empty) ? -1 : int.Parse(childChildNode.InnerText);}
                    	}

						rowData.TimeConditions.Add(TimeCondition);
					}
				}
					
				// This replaces the kept condition instead of adding to it. With two
				// VoiceCondition elements, the first is discarded.
				MainVoiceCondition													= rowData;
			}
		}
	}

	/// <summary>
	/// Splits on commas with a strict first value. A missing or empty second value becomes 1, so
	/// "3" gives (3, 1).
	/// </summary>
	private Vector2 GetVector2(string data)
	{
		string[]									tokens										= data.Split(',');
		Vector2 Vector																= new Vector2(float.Parse(tokens[0]), tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]) ? float.Parse(tokens[1]) : 1);
		return Vector;
	}

	/// <summary>
	/// Three values: "3,,8" gives (3, 1, 8).
	/// </summary>
	private Vector3 GetVector3(string data)
	{
		string[]									tokens										= data.Split(',');
		Vector3 Vector																= new Vector3(float.Parse(tokens[0]), tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]) ? float.Parse(tokens[1]) : 1, tokens.Length > 2 && !string.IsNullOrEmpty(tokens[2]) ? float.Parse(tokens[2]) : 1);
		return Vector;
	}

	/// <summary>
	/// Four values: "3,2" gives (3, 2, 1, 1).
	/// </summary>
	private Vector4 GetVector4(string data)
	{
		string[]									tokens										= data.Split(',');
		Vector4 Vector																= new Vector4(float.Parse(tokens[0]), tokens.Length > 1 && !string.IsNullOrEmpty(tokens[1]) ? float.Parse(tokens[1]) : 1, tokens.Length > 2 && !string.IsNullOrEmpty(tokens[2]) ? float.Parse(tokens[2]) : 1, tokens.Length > 3 && !string.IsNullOrEmpty(tokens[3]) ? float.Parse(tokens[3]) : 1);
		return Vector;
	}
	#endregion
}
