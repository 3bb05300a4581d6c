/*
 * Loads dungeon schedule entries from the XML resource "Table/dungeonschedule" and its numbered
 * follow-ons into m_Schedules. It serves them by Index through a dictionary that ResetDictionary
 * rebuilds from the list. Each Schedule element carries identifying numbers and Name as
 * attributes. Its child elements hold the dungeon and event kinds, a month, seven weekday flags
 * and a list of start/end time pairs. Enum text passes through three mapping helpers that fall
 * back to a fixed value on unknown text.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class TGDungeonscheduleTable : TGTableBase
{
	/// <summary>
	/// Null until constructed; after that it is the most recently constructed table.
	/// </summary>
	private static TGDungeonscheduleTable _instance = null;
	
	[Serializable]
	public class Schedule
	{
		public int DungeonIndex = -1;
		public string DungeonSID = string.Empty;
		public int Dungeon_array = -1;
		public TGEnums.ScheduleEventDungeonType DungeonType;
		public TGEnums.ScheduleEventScheduleType Event;
		public int EventTime = -1;
		/// <summary>
		/// Weekday flags default to false, so a Schedule with no day elements has all seven false.
		/// </summary>
		public bool Fri;
		public int Index = -1;
		public bool Mon;
		public string Name = string.Empty;
		/// <summary>
		/// Holds default(TGEnums.MonthType) when no Month element is present.
		/// </summary>
		public TGEnums.MonthType Month;
		[Serializable]
		public class sTimes{
			[Serializable]
			public class sTime{
				public int EndTime = -1;
				public int StartTime = -1;
				
				
			}
			/// <summary>
			/// One sTime per Time element, in document order.
			/// </summary>
			public List<sTime> Times = new List<sTime>();
			
			
		}
		/// <summary>
		/// Replaced by the last Times element; an empty list when none appear.
		/// </summary>
		public sTimes Times = new sTimes();
		public bool Sat;
		public bool Sun;
		public bool Thu;
		public bool Tue;
		public bool Wed;
		
	}
	public List<Schedule> m_Schedules = new List<Schedule>();
	private Dictionary< int, Schedule > m_SchedulesDict = new Dictionary< int, Schedule >();
	
	
	//----------------FUNCTIONS-----------------------
	public TGDungeonscheduleTable() 
	{
		_instance = this;
	}

	public static TGDungeonscheduleTable Instance {
		get { return _instance; }
	}

	//--Wrapper functions for enum parsing
	
	TGEnums.ScheduleEventDungeonType GetScheduleEventDungeonType(String typeString)
	{
		// Case-sensitive match; unknown text falls back to Daily.
		if(typeString.Equals("Daily"))
			return TGEnums.ScheduleEventDungeonType.Daily;
		else if(typeString.Equals("Monthly"))
			return TGEnums.ScheduleEventDungeonType.Monthly;
		else if(typeString.Equals("Event"))
			return TGEnums.ScheduleEventDungeonType.Event;
		else
			return TGEnums.ScheduleEventDungeonType.Daily;
	}

	TGEnums.ScheduleEventScheduleType GetScheduleEventScheduleType(String typeString)
	{
		// Case-sensitive match; unknown text falls back to Schedule.
		if(typeString.Equals("Schedule"))
			return TGEnums.ScheduleEventScheduleType.Schedule;
		else if(typeString.Equals("Date"))
			return TGEnums.ScheduleEventScheduleType.Date;
		else if(typeString.Equals("TimeAttack"))
			return TGEnums.ScheduleEventScheduleType.TimeAttack;
		else
			return TGEnums.ScheduleEventScheduleType.Schedule;
	}

	TGEnums.MonthType GetMonthType(String typeString)
	{
		// Expects three-letter English month names with an initial capital; "JAN" or "January"
		// fall back to None.
		if(typeString.Equals("None"))
			return TGEnums.MonthType.None;
		else if(typeString.Equals("Jan"))
			return TGEnums.MonthType.Jan;
		else if(typeString.Equals("Feb"))
			return TGEnums.MonthType.Feb;
		else if(typeString.Equals("Mar"))
			return TGEnums.MonthType.Mar;
		else if(typeString.Equals("Apr"))
			return TGEnums.MonthType.Apr;
		else if(typeString.Equals("May"))
			return TGEnums.MonthType.May;
		else if(typeString.Equals("Jun"))
			return TGEnums.MonthType.Jun;
		else if(typeString.Equals("Jul"))
			return TGEnums.MonthType.Jul;
		else if(typeString.Equals("Aug"))
			return TGEnums.MonthType.Aug;
		else if(typeString.Equals("Sep"))
			return TGEnums.MonthType.Sep;
		else if(typeString.Equals("Oct"))
			return TGEnums.MonthType.Oct;
		else if(typeString.Equals("Nov"))
			return TGEnums.MonthType.Nov;
		else if(typeString.Equals("Dec"))
			return TGEnums.MonthType.Dec;
		else
			return TGEnums.MonthType.None;
	}

	public Dictionary<int, Schedule> Schedules
	{
		get { return m_SchedulesDict; }
	}
	
	public Schedule GetSchedule(int Index) {
		Schedule tableData = null;
		if(!m_SchedulesDict.TryGetValue(Index,out tableData))
			return null;
		return tableData;
	}
	
	public override void ResetDictionary () {
        m_SchedulesDict.Clear();
        foreach(Schedule data in m_Schedules) {
            // The first row wins for a repeated Index; later ones are skipped so Add cannot throw.
            if (m_SchedulesDict.ContainsKey(data.Index)) {
                continue;
            }
            m_SchedulesDict.Add(data.Index, data);
        }
	}
	
	public override void PopulateDataTable () {
		m_Schedules.Clear();
		
		UnityEngine.Object	locRes				= TGLoader.Load("Table/dungeonschedule", "txt");
		
		if(locRes)
			LoadAsset(locRes as TextAsset);
		
		// Reads _1, _2 and so on, stopping at the first missing numbered resource.
		int nextIndex = 1;
		//Load again if resource with sequence suffix exist
		while(true) {
			locRes = TGLoader.Load("Table/dungeonschedule" + "_" + nextIndex.ToString(), "txt");
			
			if(locRes == null) break;
			
			LoadAsset(locRes as TextAsset);
			nextIndex++;
		}
		
	}
	
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDocument 	= TGXmlReader.loadXml(xmlTextAsset);
		
		XmlNode root = xmlDocument.DocumentElement;
		foreach(XmlNode node in root.ChildNodes)
		{
			if(node.Name.Equals("Schedule"))
			{
				Schedule tableData = new Schedule();
				if(node.Attributes["DungeonIndex"] != null)
				{
					tableData.DungeonIndex = -1;
					// A present but non-numeric attribute stores 0, since TryParse writes 0 on
					// failure, while an absent one keeps -1. Dungeon_array and Index below follow
					// the same rule.
					int.TryParse(((node.Attributes["DungeonIndex"].Value!=null)?node.Attributes["DungeonIndex"].Value:"-1"), out tableData.DungeonIndex);
				}
				if(node.Attributes["Dungeon_array"] != null)
				{
					tableData.Dungeon_array = -1;
					int.TryParse(((node.Attributes["Dungeon_array"].Value!=null)?node.Attributes["Dungeon_array"].Value:"-1"), out tableData.Dungeon_array);
				}
				if(node.Attributes["Index"] != null)
				{
					tableData.Index = -1;
					int.TryParse(((node.Attributes["Index"].Value!=null)?node.Attributes["Index"].Value:"-1"), out tableData.Index);
				}
				if(node.Attributes["Name"] != null)
				{
					tableData.Name = node.Attributes["Name"].Value;
				}
				// Children are matched by exact name; unknown names are ignored and a repeated
				// element overwrites the earlier one.
				foreach(XmlNode node3 in node.ChildNodes) {
					if(node3.Name.Equals("DungeonSID"))
					{
						
						tableData.DungeonSID = node3.InnerText;
					}
					else if(node3.Name.Equals("DungeonType"))
					{
						tableData.DungeonType = GetScheduleEventDungeonType(node3.InnerText);
					}
					else if(node3.Name.Equals("Event"))
					{
						tableData.Event = GetScheduleEventScheduleType(node3.InnerText);
					}
					else if(node3.Name.Equals("EventTime"))
					{
						tableData.EventTime = -1;
						// Empty or non-numeric EventTime text stores 0, not -1.
						int.TryParse(((node3.InnerText!=null)?node3.InnerText:"-1"), out tableData.EventTime);
					}
					else if(node3.Name.Equals("Fri"))
					{
						
						// A case-insensitive "true" sets the flag and any other text clears it;
						// every weekday element follows this rule.
						tableData.Fri = (node3.InnerText.ToUpper().Equals("TRUE"));
					}
					else if(node3.Name.Equals("Mon"))
					{
						
						tableData.Mon = (node3.InnerText.ToUpper().Equals("TRUE"));
					}
					else if(node3.Name.Equals("Month"))
					{
						tableData.Month = GetMonthType(node3.InnerText);
					}
					else if(node3.Name.Equals("Sat"))
					{
						
						tableData.Sat = (node3.InnerText.ToUpper().Equals("TRUE"));
					}
					else if(node3.Name.Equals("Sun"))
					{
						
						tableData.Sun = (node3.InnerText.ToUpper().Equals("TRUE"));
					}
					else if(node3.Name.Equals("Thu"))
					{
						
						tableData.Thu = (node3.InnerText.ToUpper().Equals("TRUE"));
					}
					else if(node3.Name.Equals("Times"))
					{
						Schedule.sTimes item_Times = new Schedule.sTimes();
						// Only Time children are collected; other names inside Times are skipped.
						foreach(XmlNode node4 in node3.ChildNodes) {
							if(node4.Name.Equals("Time"))
							{
								Schedule.sTimes.sTime Times_Time = new Schedule.sTimes.sTime();
								foreach(XmlNode node5 in node4.ChildNodes) {
									if(node5.Name.Equals("EndTime"))
									{
										Times_Time.EndTime = -1;
										// Each bound stays -1 if its element is absent and becomes
										// 0 if it is present but non-numeric. For example,
										// <Time><StartTime>900</StartTime></Time> gives StartTime
										// 900 and EndTime -1.
										int.TryParse(((node5.InnerText!=null)?node5.InnerText:"-1"), out Times_Time.EndTime);
									}
									else if(node5.Name.Equals("StartTime"))
									{
										Times_Time.StartTime = -1;
										int.TryParse(((node5.InnerText!=null)?node5.InnerText:"-1"), out Times_Time.StartTime);
									}
								}
								item_Times.Times.Add(Times_Time);
							}
						}
						tableData.Times = item_Times;
					}
					else if(node3.Name.Equals("Tue"))
					{
						
						tableData.Tue = (node3.InnerText.ToUpper().Equals("TRUE"));
					}
					else if(node3.Name.Equals("Wed"))
					{
						
						tableData.Wed = (node3.InnerText.ToUpper().Equals("TRUE"));
					}
				}
				
				
				
				
				// Added even without an Index attribute; such rows are keyed as -1 by
				// ResetDictionary.
				m_Schedules.Add(tableData);
			}
			
		}
		
	}
	
	/// <summary>
	/// Components after the first default to 1.0 when absent or empty; float.Parse throws on
	/// non-numeric text.
	/// </summary>
	Vector2 GetVector2(String data) {
		string[] array = data.Split(',');
		Vector2 ret = new Vector2(float.Parse(array[0]), ((array.Length > 1 && !string.IsNullOrEmpty(array[1]))? float.Parse(array[1]): 1.0f));
		return ret;
	}
	
	Vector3 GetVector3(String data) {
		string[] array = data.Split(',');
		Vector3 ret = new Vector3(float.Parse(array[0]), ((array.Length > 1 && !string.IsNullOrEmpty(array[1]))? float.Parse(array[1]): 1.0f),((array.Length > 2 && !string.IsNullOrEmpty(array[2]))? float.Parse(array[2]): 1.0f));
		return ret;
	}
	
	Vector4 GetVector4(String data) {
		string[] array = data.Split(',');
		Vector4 ret = new Vector4(float.Parse(array[0]), ((array.Length > 1 && !string.IsNullOrEmpty(array[1]))? float.Parse(array[1]): 1.0f),((array.Length > 2 && !string.IsNullOrEmpty(array[2]))? float.Parse(array[2]): 1.0f),((array.Length > 3 && !string.IsNullOrEmpty(array[3]))? float.Parse(array[3]): 1.0f));
		return ret;
	}
}
