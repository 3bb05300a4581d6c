/*
 * Builds a "mission_daily_complete" request that sends one mission id under "missionid", the same
 * key the plain and weekly completion packets use.
 */
using UnityEngine;
using LitJson;

public class TGPacketCompleteDailyMission : TGPacketBase {
	
	int missionID;
	
	public TGPacketCompleteDailyMission(int InMissionID) {
		
		Command = "mission_daily_complete";
		missionID = InMissionID;
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
        base.Encrypt(ref json);
		
		json.WritePropertyName("missionid");
		json.Write(missionID);
    }
}
