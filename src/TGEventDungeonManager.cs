/*
 * Tracks timed event dungeons from two sources and raises notices about them: a list fetched from
 * the server, and schedules read from the local dungeon schedule table. ReqEventDungeonsRoutine
 * asks the server for the list, at most once per minute. OnRecvEventDungeons rebuilds
 * EventDungeons from the reply and then calls UpdateEventDungeonInfo. Every five seconds while the
 * home UI exists, Update rebuilds the table-derived entries and ActiveEventDungeons, then passes
 * every entry of both dictionaries through UpdateEventDungeon. UpdateEventDungeon raises the
 * warning, start and finish callbacks, and each notice is marked so it is raised only once.
 */
using UnityEngine;
using System;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml.Serialization;
using LitJson;

public class TGEventDungeonManager : MonoBehaviour {
	/// <summary>
	/// One occurrence of a timed dungeon. Server entries carry the server's EventDungeonID and keep
	/// RelScheduleIndex at -1. Table entries keep EventDungeonID at -1 and store the schedule Index
	/// they were built from.
	/// </summary>
	public class EventDungeon{
		/// <summary>
		/// A warning time paired with a flag that records whether its notice has already been
		/// raised.
		/// </summary>
		public class WillTime{
			public DateTime Time;
			public bool isSend;

			public WillTime(DateTime _Time){
				this.Time = _Time;
			}
		}

		public TGEnums.DungeonTypes DungeonType;
		public long EventDungeonID = -1;
		public int DungeonIndex = -1;
		public int RelScheduleIndex = -1;

		public DateTime StartTime;
		public bool SendStartTime;
		/// <summary>
		/// Index 0 holds the time five minutes before StartTime and index 1 the time ten minutes
		/// before. UpdateEventDungeonInfo relies on this order when it overwrites the times of an
		/// existing list, and WillEndTime uses the same layout.
		/// </summary>
		public List<WillTime> WillStartTime = new List<WillTime>();

		public DateTime EndTime;
		public bool SendEndTime;
		public List<WillTime> WillEndTime = new List<WillTime>();
	}

	public delegate void OnEventStateChanged(EventDungeon InEventDungeon);

	private TGWWW.OnResponseDelegate ReqReceiveCallback = null;
	/// <summary>
	/// A notice's sent flag is set only when the matching delegate is non-null, so a notice due
	/// while nobody is subscribed stays pending until a subscriber exists.
	/// </summary>
	public OnEventStateChanged OnEventWillActive = null;
	public OnEventStateChanged OnEventWillInactive = null;
	public OnEventStateChanged OnEventStarted = null;
	public OnEventStateChanged OnEventFinished = null;

	/// <summary>
	/// Keyed by dungeon index and filled only from the server reply; only the first record for a
	/// given index is kept.
	/// </summary>
	public Dictionary<int, EventDungeon> EventDungeons = new Dictionary<int, EventDungeon>();
	/// <summary>
	/// Keyed by dungeon index, so all schedules that share a dungeon share one entry. A new entry
	/// replaces the old one only when UpdateEventDungeonInfo decides on a new occurrence.
	/// </summary>
	public Dictionary<int, EventDungeon> TableEventDungeons = new Dictionary<int, EventDungeon>();
	/// <summary>
	/// Cleared and rebuilt by every UpdateEventDungeonInfo call, so it describes the moment of that
	/// call only.
	/// </summary>
	public Dictionary<TGEnums.DungeonTypes, List<EventDungeon>> ActiveEventDungeons = new Dictionary<TGEnums.DungeonTypes, List<EventDungeon>> ();
	private List<EventDungeon> LastActiveDungeons = new List<EventDungeon> ();

	/// <summary>
	/// Starts at MinValue so that the first request is never throttled.
	/// </summary>
	private DateTime LastCheckedTime = DateTime.MinValue;
	private DateTime LastSendEventTime = DateTime.MinValue;
	private bool GetResponse = false;

	/// <summary>
	/// Instance returns null until some Awake has run, and the most recent Awake decides which
	/// object it returns.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	void Awake() {
		s_Instance.Target = this;

		LastCheckedTime = DateTime.MinValue;
	}

	public static TGEventDungeonManager Instance {
		get { return (TGEventDungeonManager)s_Instance.Target; }
	}

	/// <summary>
	/// Coroutine that returns at once if the last request was under 60 seconds ago. Otherwise it
	/// sends the request and yields one frame at a time until GetResponse is set.
	/// OnRecvEventDungeons sets that flag only when success is true.
	/// </summary>
	public IEnumerator ReqEventDungeonsRoutine() {
		if ((TGUtil.CurTime() - LastCheckedTime).TotalSeconds < 60) {
			yield break;
		}

		LastCheckedTime = TGUtil.CurTime ();
		GetResponse = false;

		TGWWW.Instance.RequestHttp(new TGPacketGetEventDungeons(), OnRecvEventDungeons, false);

		while (!GetResponse) {
			yield return null;
		}
	}

	/// <summary>
	/// Runs its work at most once per five seconds.
	/// </summary>
	public void Update () {
		if ((TGUtil.CurTime() - LastSendEventTime).TotalSeconds < 5) {
			return;
		}

		// The early return leaves LastSendEventTime unchanged, so the work runs on the first
		// Update after the home UI appears.
		if (TGUIHome.Instance == null) {
			return;
		}

		// The entries are refreshed before the notice checks, so those checks read this pass's
		// start and end times.
		UpdateEventDungeonInfo ();

		LastSendEventTime = TGUtil.CurTime ();

		// Callbacks raised from UpdateEventDungeon must not add to or remove from either
		// dictionary while it is being enumerated, or MoveNext throws InvalidOperationException.
		Dictionary<int, EventDungeon>.Enumerator e = EventDungeons.GetEnumerator();
		while (e.MoveNext()) {
			UpdateEventDungeon (e.Current.Value);
		}

		e = TableEventDungeons.GetEnumerator();
		while (e.MoveNext()) {
			UpdateEventDungeon (e.Current.Value);
		}
	}
		
	/// <summary>
	/// Checks the notices in this order: warnings before start, start, warnings before end, and
	/// finish. Start warnings apply only while now is before StartTime. Start fires only inside the
	/// StartTime to EndTime range, and finish fires only after a start was sent, so an entry first
	/// seen after its EndTime raises neither.
	/// </summary>
	private void UpdateEventDungeon(EventDungeon InEventDungeon) {
		// Example: StartTime 12:00 gives warnings at 11:55 (index 0) and 11:50 (index 1). A pass
		// at 11:52 raises index 1. A first pass at 11:56 raises both entries in one call.
		for (int i = 0; i < InEventDungeon.WillStartTime.Count; ++i) {
			if (!InEventDungeon.WillStartTime [i].isSend) {
				if (TGUtil.CurTime () < InEventDungeon.StartTime) {
					if (TGUtil.CurTime () >= InEventDungeon.WillStartTime [i].Time) {
						if (OnEventWillActive != null) {
							OnEventWillActive (InEventDungeon);

							InEventDungeon.WillStartTime [i].isSend = true;
						}
					}
				}
			}
		}

		if (InEventDungeon.SendStartTime == false) {
			if (TGUtil.CurTime () >= InEventDungeon.StartTime) {
				if (TGUtil.CurTime () <= InEventDungeon.EndTime) {
					if (OnEventStarted != null) {
						OnEventStarted (InEventDungeon);

						InEventDungeon.SendStartTime = true;
					}
				}
			}
		}

		// End warnings need now to be at or after StartTime and at or before EndTime, so an entry
		// that is not yet running or has finished gets none.
		for (int i = 0; i < InEventDungeon.WillEndTime.Count; ++i) {
			if (!InEventDungeon.WillEndTime [i].isSend) {
				if (TGUtil.CurTime () >= InEventDungeon.StartTime) {
					if (TGUtil.CurTime () >= InEventDungeon.WillEndTime [i].Time) {
						if (TGUtil.CurTime () <= InEventDungeon.EndTime) {
							if (OnEventWillInactive != null) {
								OnEventWillInactive (InEventDungeon);

								InEventDungeon.WillEndTime [i].isSend = true;
							}
						}
					}
				}
			}
		}

		// Finish is raised at most once per entry, on the first pass after EndTime has passed.
		if (InEventDungeon.SendStartTime == true) {
			if (InEventDungeon.SendEndTime == false) {
				if (TGUtil.CurTime () > InEventDungeon.EndTime) {
					if (OnEventFinished != null) {
						OnEventFinished (InEventDungeon);

						InEventDungeon.SendEndTime = true;
					}
				}
			}
		}
	}

	private bool IsDayOfWeekMatch(TGDungeonscheduleTable.Schedule scheduleTable, DateTime time) {
		if (time.DayOfWeek == DayOfWeek.Monday && scheduleTable.Mon) {
			return true;
		} else if (time.DayOfWeek == DayOfWeek.Tuesday && scheduleTable.Tue) {
			return true;
		} else if (time.DayOfWeek == DayOfWeek.Wednesday && scheduleTable.Wed) {
			return true;
		} else if (time.DayOfWeek == DayOfWeek.Thursday && scheduleTable.Thu) {
			return true;
		} else if (time.DayOfWeek == DayOfWeek.Friday && scheduleTable.Fri) {
			return true;
		} else if (time.DayOfWeek == DayOfWeek.Saturday && scheduleTable.Sat) {
			return true;
		} else if (time.DayOfWeek == DayOfWeek.Sunday && scheduleTable.Sun) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Weekly schedules match on the day-of-week flags and Monthly schedules on the calendar month
	/// number (1–12). Event schedules match every day, and any other type never matches.
	/// </summary>
	private bool CheckDay(TGDungeonscheduleTable.Schedule scheduleTable, DateTime time) {
		if (scheduleTable.DungeonType == TGEnums.ScheduleEventDungeonType.Weekly) {
			bool bMatch = IsDayOfWeekMatch(scheduleTable, time);
			if (bMatch == true) {
				return true;
			}
		} else if (scheduleTable.DungeonType == TGEnums.ScheduleEventDungeonType.Monthly) {
			if (time.Month == (int)scheduleTable.Month) {
				return true;
			}
		} else if (scheduleTable.DungeonType == TGEnums.ScheduleEventDungeonType.Event) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Hour-level test with an exclusive end. For slot 18–20, 19:59 matches and 20:00 does not, and
	/// an end of 24 covers up to 23:59. A slot with start and end both 0 counts as empty.
	/// </summary>
	private bool CheckTime(TGDungeonscheduleTable.Schedule scheduleTable, DateTime time) {
		for (int i = 0; i < scheduleTable.Times.Times.Count; ++i) {
			if (scheduleTable.Times.Times[i].StartTime == 0 && scheduleTable.Times.Times[i].EndTime == 0) {
				continue;
			}

			if (time.Hour >= scheduleTable.Times.Times[i].StartTime && time.Hour < scheduleTable.Times.Times[i].EndTime) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Finds the first flagged weekday from today onward and returns midnight of that day, where
	/// today gives an offset of 0. When all seven days are flagged, it returns the current time
	/// with its time of day kept.
	/// </summary>
	private DateTime GetDay(TGDungeonscheduleTable.Schedule scheduleTable) {
		DateTime time = TGUtil.CurTime();

		int plusDays = 0;
		int dayOfWeekInt = (int)time.DayOfWeek;
		// Ordered Sunday first so that (int)DayOfWeek indexes it directly.
		bool[] dayOfWeek = new bool[] 
			{ scheduleTable.Sun
				, scheduleTable.Mon
				, scheduleTable.Tue
				, scheduleTable.Wed
				, scheduleTable.Thu
				, scheduleTable.Fri
				, scheduleTable.Sat 
		};

		bool isAllDay = true;
		for (int i = 0; i < dayOfWeek.Length; ++i) {
			if (dayOfWeek [i] == false) {
				isAllDay = false;
				break;
			}
		}

		if (isAllDay) {
			return TGUtil.CurTime ();
		} 

		// Example: on Wednesday (index 3) with only Friday and Saturday flagged, it steps
		// Wednesday to Thursday to Friday and returns Friday at midnight (plusDays 2). With no day
		// flagged, the loop ends after seven steps and returns midnight one week ahead.
		for (int i = 0; i < dayOfWeek.Length; ++i) {
			if (dayOfWeek [dayOfWeekInt]) {
				break;
			}

			dayOfWeekInt += 1;
			if (dayOfWeekInt >= dayOfWeek.Length) {
				dayOfWeekInt = 0;
			}

			++plusDays;
		}

		DateTime newTime = time.AddDays (plusDays);
		return new DateTime (newTime.Year, newTime.Month, newTime.Day, 0, 0, 0);
	}

	/// <summary>
	/// TimeAttack schedules, and combinations not handled below, give DateTime.MaxValue.
	/// UpdateEventDungeonInfo uses the result directly as an entry's StartTime.
	/// </summary>
	public DateTime GetStartTime(TGDungeonscheduleTable.Schedule scheduleTable, bool isPush = false) {
		DateTime time = TGUtil.CurTime();

		if (scheduleTable.Event == TGEnums.ScheduleEventScheduleType.TimeAttack) {
		} else if (scheduleTable.Event == TGEnums.ScheduleEventScheduleType.Date) {
			if (scheduleTable.DungeonType == TGEnums.ScheduleEventDungeonType.Weekly) {
				return GetDay (scheduleTable);
			} else if (scheduleTable.DungeonType == TGEnums.ScheduleEventDungeonType.Monthly) {
				// The year comes from the current time, so the start is the first of the
				// schedule's month in this year, even when that month has already passed.
				return new DateTime (time.Year, (int)scheduleTable.Month, 1, 0, 0, 0);
			}
		} else if (scheduleTable.Event == TGEnums.ScheduleEventScheduleType.Time) {
			
			// On a closed day, the start is the first listed slot's start hour on the next open
			// day that GetDay finds.
			if (CheckDay (scheduleTable, time) == false) {
				DateTime newTime = GetDay (scheduleTable);
				return new DateTime (newTime.Year, newTime.Month, newTime.Day, scheduleTable.Times.Times [0].StartTime, 0, 0);
			}

			bool isLastTime = false;
			// Slots are read in list order. A slot that contains the current hour, with its end
			// hour counting as inside, or that lies ahead gives its own start. A slot wholly in
			// the past sets isLastTime, and the next non-empty slot then gives its start.
			for (int i = 0; i < scheduleTable.Times.Times.Count; ++i) {
				if (scheduleTable.Times.Times [i].StartTime == 0 && scheduleTable.Times.Times [i].EndTime == 0) {
					continue;
				}

				if (isLastTime) {
					return new DateTime (time.Year, time.Month, time.Day, scheduleTable.Times.Times [i].StartTime, 0, 0);
				}

				// Example with slots 12–14 and 18–20. At 13:30 the result is 12:00 today. At 15:10
				// the first slot is past, so the result is 18:00 today. At 21:00 both are past, so
				// the code below is used.
				if (time.Hour >= scheduleTable.Times.Times [i].StartTime && time.Hour <= scheduleTable.Times.Times [i].EndTime) {
					return new DateTime (time.Year, time.Month, time.Day, scheduleTable.Times.Times [i].StartTime, 0, 0);	
				} else if (time.Hour < scheduleTable.Times.Times [i].StartTime) {
					return new DateTime (time.Year, time.Month, time.Day, scheduleTable.Times.Times [i].StartTime, 0, 0);
				} else if (time.Hour > scheduleTable.Times.Times [i].EndTime) {
					isLastTime = true;
				}
			}

			// Every slot today has passed, so the first usable slot is taken on the next open day,
			// or a week later when isPush is set.
			if (isLastTime) {
				for (int i = 0; i < scheduleTable.Times.Times.Count; ++i) {
					if (scheduleTable.Times.Times [i].StartTime == 0 && scheduleTable.Times.Times [i].EndTime == 0) {
						continue;
					}

					if (isPush) {
						DateTime newTime = new DateTime (time.Year, time.Month, time.Day, scheduleTable.Times.Times [i].StartTime, 0, 0);
						return newTime.AddDays (7);
					} else {
						DateTime newTime = new DateTime (time.Year, time.Month, time.Day, scheduleTable.Times.Times [i].StartTime, 0, 0);
						do {
							newTime = newTime.AddDays (1);
						} while (CheckDay (scheduleTable, newTime) == false);
						return newTime;
					}
				}
			}
		}

		// Also reached when every slot is empty.
		return DateTime.MaxValue;
	}

	/// <summary>
	/// Gives the end matching GetStartTime's start for the same schedule. TimeAttack schedules and
	/// combinations not handled give DateTime.MinValue.
	/// </summary>
	public DateTime GetEndTime(TGDungeonscheduleTable.Schedule scheduleTable) {
		DateTime time = TGUtil.CurTime();

		if (scheduleTable.Event == TGEnums.ScheduleEventScheduleType.TimeAttack) {
		} else if (scheduleTable.Event == TGEnums.ScheduleEventScheduleType.Date) {
			if (scheduleTable.DungeonType == TGEnums.ScheduleEventDungeonType.Weekly) {
				int plusDays = 0;
				int dayOfWeekInt = (int)time.DayOfWeek;
				bool[] dayOfWeek = new bool[] 
					{ scheduleTable.Sun
						, scheduleTable.Mon
						, scheduleTable.Tue
						, scheduleTable.Wed
						, scheduleTable.Thu
						, scheduleTable.Fri
						, scheduleTable.Sat 
				};

				bool isAllDay = true;
				for (int i = 0; i < dayOfWeek.Length; ++i) {
					if (dayOfWeek [i] == false) {
						isAllDay = false;
						break;
					}
				}

				// Counts forward through consecutive flagged days and returns midnight at the
				// start of the first day without a flag. Example: on Friday, with Friday, Saturday
				// and Sunday flagged, the result is midnight on Monday (plusDays 3). When today
				// has no flag, plusDays stays 0 and the result is today's midnight.
				if (isAllDay) {
					plusDays = 7;
				} else {
					while (true) {
						if (!dayOfWeek [dayOfWeekInt]) {
							break;
						}

						dayOfWeekInt += 1;
						if (dayOfWeekInt >= dayOfWeek.Length) {
							dayOfWeekInt = 0;
						}

						++plusDays;
					}
				}

				DateTime newTime = time.AddDays (plusDays);
				return new DateTime (newTime.Year, newTime.Month, newTime.Day, 0, 0, 0);
			} else if (scheduleTable.DungeonType == TGEnums.ScheduleEventDungeonType.Monthly) {
				// AddMonths moves across the year boundary, so Month 12 ends on the first of
				// January of the next year.
				DateTime newTime = new DateTime (time.Year, (int)scheduleTable.Month, 1, 0, 0, 0).AddMonths (1);
				return new DateTime (newTime.Year, newTime.Month, 1, 0, 0, 0);
			}
		} else if (scheduleTable.Event == TGEnums.ScheduleEventScheduleType.Time) {
			// GetDay's date is today whenever today is flagged, and the slot ends below are placed
			// on this date.
			DateTime newTime = GetDay (scheduleTable);

			if (CheckDay (scheduleTable, time) == false) {
				// AddHours, since an end hour of 24 is midnight of the next day.
				return new DateTime (newTime.Year, newTime.Month, newTime.Day, 0, 0, 0).AddHours (scheduleTable.Times.Times [0].EndTime);
			}

			for (int i = 0; i < scheduleTable.Times.Times.Count; ++i) {
				if (scheduleTable.Times.Times [i].StartTime == 0 && scheduleTable.Times.Times [i].EndTime == 0) {
					continue;
				}

				// The first slot that contains or lies ahead of the current hour gives its end. An
				// end of 24 becomes midnight of the next day, because the DateTime constructor
				// rejects hour 24. At 20:15 with slot 18–20, hour 20 counts as inside, so the
				// result is 20:00 today.
				if (time.Hour >= scheduleTable.Times.Times [i].StartTime && time.Hour <= scheduleTable.Times.Times [i].EndTime) {
					if (scheduleTable.Times.Times [i].EndTime == 24) {
						DateTime newDateTime = newTime.AddDays (1);
						return new DateTime (newDateTime.Year, newDateTime.Month, newDateTime.Day, 0, 0, 0);
					} else {
						return new DateTime (newTime.Year, newTime.Month, newTime.Day, scheduleTable.Times.Times [i].EndTime, 0, 0);	
					}
				} else if (time.Hour < scheduleTable.Times.Times [i].StartTime) {
					if (scheduleTable.Times.Times [i].EndTime == 24) {
						DateTime newDateTime = newTime.AddDays (1);
						return new DateTime (newDateTime.Year, newDateTime.Month, newDateTime.Day, 0, 0, 0);
					} else {
						return new DateTime (newTime.Year, newTime.Month, newTime.Day, scheduleTable.Times.Times [i].EndTime, 0, 0);	
					}
				} 
			}

			// Reached when every slot has passed. It uses the last listed slot's end on GetDay's
			// date.
			if (scheduleTable.Times.Times [scheduleTable.Times.Times.Count - 1].EndTime == 24) {
				DateTime newDateTime = newTime.AddDays (1);
				return new DateTime (newDateTime.Year, newDateTime.Month, newDateTime.Day, 0, 0, 0);
			} else {
				return new DateTime (
					newTime.Year, 
					newTime.Month, 
					newTime.Day, 
					scheduleTable.Times.Times [scheduleTable.Times.Times.Count - 1].EndTime, 
					0, 
					0);	
			}
		}

		return DateTime.MinValue;
	}

	/// <summary>
	/// Sorts the schedules into open now and not open now, then creates or updates one
	/// TableEventDungeons entry per dungeon. It adds open ones to ActiveEventDungeons, then appends
	/// server entries whose window contains now.
	/// </summary>
	public void UpdateEventDungeonInfo () {
		ActiveEventDungeons.Clear ();

		Dictionary<int, TGDungeonscheduleTable.Schedule> dayWeeklySchedule = new Dictionary<int, TGDungeonscheduleTable.Schedule> ();
		Dictionary<int, TGDungeonscheduleTable.Schedule> dayNotWeeklySchedule = new Dictionary<int, TGDungeonscheduleTable.Schedule> ();

		DateTime curTime = TGUtil.CurTime ();

		// Schedules whose dungeon is not in TGDungeonsTable are ignored. Date schedules need only
		// a day match, while Time schedules also need the current hour to fall inside a slot.
		for (int i = 0; i < TGDungeonscheduleTable.Instance.m_Schedules.Count; ++i) {
			TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon (TGDungeonscheduleTable.Instance.m_Schedules [i].DungeonIndex);
			if (dungeon == null) {
				continue;
			}

			if (TGDungeonscheduleTable.Instance.m_Schedules [i].Event == TGEnums.ScheduleEventScheduleType.TimeAttack) {
				continue;				
			} else if (TGDungeonscheduleTable.Instance.m_Schedules [i].Event == TGEnums.ScheduleEventScheduleType.Date) {
				if (CheckDay (TGDungeonscheduleTable.Instance.m_Schedules [i], curTime)) {
					// Dictionary.Add throws ArgumentException on a repeated key, so schedule Index
					// values must be unique.
					dayWeeklySchedule.Add (TGDungeonscheduleTable.Instance.m_Schedules [i].Index, TGDungeonscheduleTable.Instance.m_Schedules [i]);
				} else {
					dayNotWeeklySchedule.Add (TGDungeonscheduleTable.Instance.m_Schedules [i].Index, TGDungeonscheduleTable.Instance.m_Schedules [i]);
				}
			} else if (TGDungeonscheduleTable.Instance.m_Schedules [i].Event == TGEnums.ScheduleEventScheduleType.Time) {
				if (CheckDay (TGDungeonscheduleTable.Instance.m_Schedules [i], curTime) == false) {
					dayNotWeeklySchedule.Add (TGDungeonscheduleTable.Instance.m_Schedules [i].Index, TGDungeonscheduleTable.Instance.m_Schedules [i]);
					continue;
				}

				if (CheckTime (TGDungeonscheduleTable.Instance.m_Schedules [i], curTime) == false) {
					dayNotWeeklySchedule.Add (TGDungeonscheduleTable.Instance.m_Schedules [i].Index, TGDungeonscheduleTable.Instance.m_Schedules [i]);
					continue;
				}

				dayWeeklySchedule.Add (TGDungeonscheduleTable.Instance.m_Schedules [i].Index, TGDungeonscheduleTable.Instance.m_Schedules [i]);
			}
		}

		// This walks the keyed Schedules collection, and only schedules sorted by the first pass
		// get past the checks below.
		Dictionary<int, TGDungeonscheduleTable.Schedule>.Enumerator e = TGDungeonscheduleTable.Instance.Schedules.GetEnumerator();
		while (e.MoveNext()) {
			TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon (e.Current.Value.DungeonIndex);
			if (dungeon == null) {
				continue;
			}

			EventDungeon eventDungeon = null;

			DateTime lastStartTime = DateTime.MinValue;
			DateTime startTime = DateTime.MaxValue;

			if (dayWeeklySchedule.ContainsKey (e.Current.Value.Index)) {
				lastStartTime = GetEndTime (dayWeeklySchedule [e.Current.Value.Index]);
				startTime = GetStartTime (dayWeeklySchedule [e.Current.Value.Index], false);
			} else if (dayNotWeeklySchedule.ContainsKey (e.Current.Value.Index)) {
				lastStartTime = GetEndTime (dayNotWeeklySchedule [e.Current.Value.Index]);
				startTime = GetStartTime (dayNotWeeklySchedule [e.Current.Value.Index], false);
			} else {
				continue;
			}

			bool bPush = false;
			// Decides whether to start a new entry, which drops the old entry's sent flags. This
			// happens when there is no entry yet, and in the three cases tested below.
			if (TableEventDungeons.ContainsKey (e.Current.Value.DungeonIndex)) {

				// The stored entry comes from a schedule that is not open. Its start is later than
				// this schedule's next start and also more than an hour in the past.
				if (dayNotWeeklySchedule.ContainsKey (TableEventDungeons [e.Current.Value.DungeonIndex].RelScheduleIndex)) {
					if (TableEventDungeons [e.Current.Value.DungeonIndex].StartTime > startTime) {
						if (TableEventDungeons [e.Current.Value.DungeonIndex].StartTime < TGUtil.CurTime().AddHours(-1)) {
							bPush = true;
						}
					}
				}

				// The stored entry comes from a schedule that is not open, while this schedule is
				// open now.
				if (dayNotWeeklySchedule.ContainsKey (TableEventDungeons [e.Current.Value.DungeonIndex].RelScheduleIndex)) {
					if (dayWeeklySchedule.ContainsKey (e.Current.Value.Index)) {
						bPush = true;
					}
				}

				// A schedule open again after the stored entry has ended is a new occurrence, so its
				// notices are raised again.
				if (dayWeeklySchedule.ContainsKey (e.Current.Value.Index)) {
					if (startTime >= TableEventDungeons [e.Current.Value.DungeonIndex].EndTime) {
						bPush = true;
					}
				}
			} else {
				bPush = true;
			}

			// A new entry records this schedule as its source. It starts with StartTime at
			// MinValue and empty warning lists, which the branches below fill.
			if (bPush) {
				eventDungeon = new EventDungeon ();

				eventDungeon.DungeonType = dungeon.Type;
				eventDungeon.RelScheduleIndex = e.Current.Value.Index;

				eventDungeon.EventDungeonID = -1;
				eventDungeon.DungeonIndex = e.Current.Value.DungeonIndex;

				if (TableEventDungeons.ContainsKey (eventDungeon.DungeonIndex)) {
					TableEventDungeons [eventDungeon.DungeonIndex] = eventDungeon;
				} else {
					TableEventDungeons.Add (eventDungeon.DungeonIndex, eventDungeon);
				}
			} else {
				// The existing entry may still record a different schedule of the same dungeon,
				// since RelScheduleIndex changes only on a new entry.
				eventDungeon = TableEventDungeons [e.Current.Value.DungeonIndex];
			}

			// Open schedule: the times are refreshed on every pass. When the lists already exist,
			// only their Time values are overwritten, so notices already raised are not repeated
			// after a time shifts.
			if (dayWeeklySchedule.ContainsKey (e.Current.Value.Index)) {
				eventDungeon.StartTime = GetStartTime (dayWeeklySchedule [e.Current.Value.Index]);
				if (eventDungeon.WillStartTime.Count == 0) {
					eventDungeon.WillStartTime.Add (new EventDungeon.WillTime(eventDungeon.StartTime.Subtract (new TimeSpan (0, 5, 0))));
					eventDungeon.WillStartTime.Add (new EventDungeon.WillTime (eventDungeon.StartTime.Subtract (new TimeSpan (0, 10, 0))));
				} else {
					eventDungeon.WillStartTime [0].Time = eventDungeon.StartTime.Subtract (new TimeSpan(0,5,0));
					eventDungeon.WillStartTime [1].Time = eventDungeon.StartTime.Subtract (new TimeSpan(0,10,0));
				}

				eventDungeon.EndTime = GetEndTime (dayWeeklySchedule [e.Current.Value.Index]);
				if (eventDungeon.WillEndTime.Count == 0) {
					eventDungeon.WillEndTime.Add (new EventDungeon.WillTime(eventDungeon.EndTime.Subtract (new TimeSpan (0, 5, 0))));
					eventDungeon.WillEndTime.Add (new EventDungeon.WillTime (eventDungeon.EndTime.Subtract (new TimeSpan (0, 10, 0))));
				} else {
					eventDungeon.WillEndTime [0].Time = eventDungeon.EndTime.Subtract (new TimeSpan(0,5,0));
					eventDungeon.WillEndTime [1].Time = eventDungeon.EndTime.Subtract (new TimeSpan(0,10,0));
				}

				if (ActiveEventDungeons.ContainsKey (dungeon.Type) == false) {
					ActiveEventDungeons.Add (dungeon.Type, new List<EventDungeon> ());
				}
					
				// Keeps one listing per dungeon index when several open schedules map to the same
				// dungeon.
				bool isImcludeList = false;
				for (int i = 0; i < ActiveEventDungeons[dungeon.Type].Count; ++i) {
					if (ActiveEventDungeons [dungeon.Type] [i].DungeonIndex == eventDungeon.DungeonIndex) {
						isImcludeList = true;
						break;
					}
				}
				
				if(!isImcludeList) 
					ActiveEventDungeons [dungeon.Type].Add (eventDungeon);
			} else if (!dayWeeklySchedule.ContainsKey (TableEventDungeons [e.Current.Value.DungeonIndex].RelScheduleIndex)) {
				// Keeps the earliest upcoming start among the closed schedules of a dungeon. A
				// fresh entry has StartTime MinValue and always passes.
				if (eventDungeon.StartTime.Equals (DateTime.MinValue) == false && eventDungeon.StartTime <= GetStartTime (dayNotWeeklySchedule [e.Current.Value.Index], false)) {
					continue;
				}

				eventDungeon.StartTime = GetStartTime (dayNotWeeklySchedule [e.Current.Value.Index], false);
				if (eventDungeon.WillStartTime.Count == 0) {
					eventDungeon.WillStartTime.Add (new EventDungeon.WillTime(eventDungeon.StartTime.Subtract (new TimeSpan (0, 5, 0))));
					eventDungeon.WillStartTime.Add (new EventDungeon.WillTime (eventDungeon.StartTime.Subtract (new TimeSpan (0, 10, 0))));
				} else {
					eventDungeon.WillStartTime [0].Time = eventDungeon.StartTime.Subtract (new TimeSpan(0,5,0));
					eventDungeon.WillStartTime [1].Time = eventDungeon.StartTime.Subtract (new TimeSpan(0,10,0));
				}

				eventDungeon.EndTime = GetEndTime (dayNotWeeklySchedule [e.Current.Value.Index]);
				if (eventDungeon.WillEndTime.Count == 0) {
					eventDungeon.WillEndTime.Add (new EventDungeon.WillTime(eventDungeon.EndTime.Subtract (new TimeSpan (0, 5, 0))));
					eventDungeon.WillEndTime.Add (new EventDungeon.WillTime (eventDungeon.EndTime.Subtract (new TimeSpan (0, 10, 0))));
				} else {
					eventDungeon.WillEndTime [0].Time = eventDungeon.EndTime.Subtract (new TimeSpan(0,5,0));
					eventDungeon.WillEndTime [1].Time = eventDungeon.EndTime.Subtract (new TimeSpan(0,10,0));
				}
			}
		}

		// Server entries are listed under the type sent by the server, and only while now lies
		// between StartTime and EndTime inclusive.
		Dictionary<int, EventDungeon>.Enumerator e1 = EventDungeons.GetEnumerator ();
		while (e1.MoveNext ()) {
			if (TGUtil.CurTime() < e1.Current.Value.StartTime) {
				continue;
			} else if (TGUtil.CurTime() > e1.Current.Value.EndTime) {
				continue;
			}

			TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon (e1.Current.Value.DungeonIndex);

			if (dungeon == null) {
				continue;
			}

			if (ActiveEventDungeons.ContainsKey (e1.Current.Value.DungeonType) == false) {
				ActiveEventDungeons.Add (e1.Current.Value.DungeonType, new List<EventDungeon> ());
			}

			ActiveEventDungeons [e1.Current.Value.DungeonType].Add (e1.Current.Value);
		}
	}

	/// <summary>
	/// Returns a new list, so callers may change it without touching ActiveEventDungeons. An empty
	/// list is returned for a type with nothing active.
	/// </summary>
	public List<EventDungeon> GetActiveEventDungeons(TGEnums.DungeonTypes InDungeonType) {
		if (ActiveEventDungeons.ContainsKey (InDungeonType) == false) {
			return new List<EventDungeon>();	
		}

		List<EventDungeon> result = new List<EventDungeon> (ActiveEventDungeons [InDungeonType]);
		// Orders entries by their schedule's Dungeon_array value. An entry whose schedule lookup
		// gives null is placed after one that has a schedule.
		result.Sort(delegate(EventDungeon lh, EventDungeon rh)
			{
				TGDungeonscheduleTable.Schedule lhSchedule = TGDungeonscheduleTable.Instance.GetSchedule (lh.RelScheduleIndex);
				TGDungeonscheduleTable.Schedule rhSchedule = TGDungeonscheduleTable.Instance.GetSchedule (rh.RelScheduleIndex);

				if (rhSchedule == null) {
					return -1;
				} else if (lhSchedule == null) {
					return 1;
				} else {
					return lhSchedule.Dungeon_array.CompareTo (rhSchedule.Dungeon_array);
				}
			});

		return result;
	}

	/// <summary>
	/// A server entry takes precedence over a table entry for the same dungeon index.
	/// </summary>
	public EventDungeon GetEventDungeon(int dungeonIndex) {
		EventDungeon result = null;
		if (EventDungeons.TryGetValue (dungeonIndex, out result) == true) {
			return result;
		}

		if (TableEventDungeons.TryGetValue (dungeonIndex, out result) == true) {
			return result;
		}

		return null;
	}

	/// <summary>
	/// Handles the server reply. On a transport failure (success false), nothing changes, and
	/// GetResponse stays false.
	/// </summary>
	void OnRecvEventDungeons(bool success, JsonData Recv) {
		if (success) {
			GetResponse = true;

			if ((bool)Recv["ret"]) {
				// A snapshot of the previous server entries, kept so that their sent flags can be
				// looked up after the dictionary is cleared.
				Dictionary<int, EventDungeon> copyEventDungeons = new Dictionary<int, EventDungeon> (EventDungeons);
				EventDungeons.Clear ();

				// The "eventdungeon" field holds JSON text, so it is parsed a second time into an
				// array.
				JsonData EventDungeonData = JsonMapper.ToObject ((string)Recv ["eventdungeon"]);

				for (int i = 0; i < EventDungeonData.Count; ++i) {
					long id = (long)EventDungeonData [i] ["id"];
					int dungeonIndex = (int)EventDungeonData [i] ["dungeon_index"];

					// If the reply lists a dungeon index more than once, only its first record is
					// used.
					if (EventDungeons.ContainsKey (dungeonIndex)) {
						continue;
					}

					EventDungeon eventDungeon = new EventDungeon();
					eventDungeon.DungeonType = (TGEnums.DungeonTypes)(int)EventDungeonData [i] ["dungeon_type"];
					eventDungeon.EventDungeonID = id;
					eventDungeon.DungeonIndex = dungeonIndex;

					eventDungeon.StartTime = DateTime.Parse ((string)EventDungeonData [i] ["start_time"]);
					eventDungeon.WillStartTime.Add (new EventDungeon.WillTime(eventDungeon.StartTime.Subtract (new TimeSpan (0, 5, 0))));
					eventDungeon.WillStartTime.Add (new EventDungeon.WillTime (eventDungeon.StartTime.Subtract (new TimeSpan (0, 10, 0))));

					eventDungeon.EndTime = DateTime.Parse ((string)EventDungeonData [i] ["end_time"]);
					eventDungeon.WillEndTime.Add(new EventDungeon.WillTime(eventDungeon.EndTime.Subtract (new TimeSpan (0, 5, 0))));
					eventDungeon.WillEndTime.Add (new EventDungeon.WillTime (eventDungeon.EndTime.Subtract (new TimeSpan (0, 10, 0))));

					// The same dungeon with the same server ID is the same occurrence. Its flags
					// and its existing warning lists are carried over, so notices already raised
					// are not repeated, and the warning times come from the old lists.
					if (copyEventDungeons.ContainsKey (eventDungeon.DungeonIndex)) {
						if (copyEventDungeons [eventDungeon.DungeonIndex].EventDungeonID == id) {
							eventDungeon.SendStartTime = copyEventDungeons [eventDungeon.DungeonIndex].SendStartTime;
							eventDungeon.WillStartTime = copyEventDungeons [eventDungeon.DungeonIndex].WillStartTime;

							eventDungeon.SendEndTime = copyEventDungeons [eventDungeon.DungeonIndex].SendEndTime;
							eventDungeon.WillEndTime = copyEventDungeons [eventDungeon.DungeonIndex].WillEndTime;
						}
					}

					EventDungeons.Add (dungeonIndex, eventDungeon);
				}

				// Run before ReqReceiveCallback so that ActiveEventDungeons already reflects the
				// new list when the callback runs.
				UpdateEventDungeonInfo ();

				if (this.ReqReceiveCallback != null) {
					this.ReqReceiveCallback (true, Recv);
				}
			} else {
				if (this.ReqReceiveCallback != null) {
					this.ReqReceiveCallback (false, Recv);
				}
			}
		}
	}
}
