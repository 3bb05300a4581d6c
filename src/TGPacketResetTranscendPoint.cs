/*
 * Builds a "reset_transcend_point" request that sends one hero id under "heroid" after the base
 * fields.
 */
using UnityEngine;
using LitJson;

public class TGPacketResetTranscendPoint : TGPacketBase {
	
	long HeroID;
	
	
	public TGPacketResetTranscendPoint(long InHeroID) {
		
		HeroID = InHeroID;
		Command = "reset_transcend_point";
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("heroid");
		json.Write(HeroID);
    }
}
