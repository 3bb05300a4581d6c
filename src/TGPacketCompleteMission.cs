/*
 * Builds a "mission_complete" request with a single int mission id under "missionid", written
 * after the base packet's own fields.
 */
using UnityEngine;
using LitJson;

public class TGPacketCompleteMission : TGPacketBase {
	
	int missionID;
	
	public TGPacketCompleteMission(int InMissionID) {
		
		Command			= "mission_complete";
		missionID		= InMissionID;
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
        base.Encrypt(ref json);
		
		json.WritePropertyName("missionid");
		json.Write(missionID);
    }
}
