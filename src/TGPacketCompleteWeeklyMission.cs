/*
 * Builds a "mission_weekly_complete" request. Only the command differs from the daily and plain
 * mission packets, which also send "missionid".
 */
using UnityEngine;
using LitJson;

public class TGPacketCompleteWeeklyMission : TGPacketBase {
	
	int missionID;
	
	public TGPacketCompleteWeeklyMission(int InMissionID) {
		
		Command = "mission_weekly_complete";
		missionID = InMissionID;
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
        base.Encrypt(ref json);
		
		json.WritePropertyName("missionid");
		json.Write(missionID);
    }
	
}
