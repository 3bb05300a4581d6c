/*
 * Builds one "mission_complete_all" request with three id lists, written in a fixed order as the
 * "missionids", "daily_missionids" and "weekly_missionids" arrays after the base fields.
 */
using UnityEngine;
using LitJson;

public class TGPacketCompleteAllMissions : TGPacketBase {
	
	/// <summary>
	/// The three arrays are stored by reference, so changes the caller makes before Encrypt runs
	/// appear in the sent packet.
	/// </summary>
	long[] MissionIDs;
	long[] DailyMissionIDs;
	long[] WeeklyMissionIDs;
	
	public TGPacketCompleteAllMissions(long[] InMissionIDs, long[] InDailyMissionIDs, long[] InWeeklyMissionIDs) {

		Command = "mission_complete_all";
		MissionIDs = InMissionIDs;	
		DailyMissionIDs = InDailyMissionIDs;
		WeeklyMissionIDs = InWeeklyMissionIDs;
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt(ref json);
		
		// An empty array writes []. A null array throws on .Length, so all three must be non-null.
		json.WritePropertyName("missionids");
		json.WriteArrayStart();
		for(int i = 0; i < MissionIDs.Length; ++i) {
			
			json.Write(MissionIDs[i]);
		}
		json.WriteArrayEnd();
		
		json.WritePropertyName("daily_missionids");
		json.WriteArrayStart();
		for(int i = 0; i < DailyMissionIDs.Length; ++i) {
			
			json.Write(DailyMissionIDs[i]);
		}
		json.WriteArrayEnd();

		json.WritePropertyName("weekly_missionids");
		json.WriteArrayStart();
		for(int i = 0; i < WeeklyMissionIDs.Length; ++i) {
			
			json.Write(WeeklyMissionIDs[i]);
		}
		json.WriteArrayEnd();

    }
}
