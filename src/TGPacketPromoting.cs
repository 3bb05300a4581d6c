/*
 * Builds a "promote_hero" request. The constructor's target id is sent as "heroid", together with
 * the int "characterid".
 */
using UnityEngine;
using LitJson;

public class TGPacketPromoting : TGPacketBase {
	
	long HeroID;
	int CharacterID;
	
	public TGPacketPromoting(long InTargetID, int InCharacterID) {
		
		HeroID = InTargetID;
		CharacterID = InCharacterID;
		
		Command = "promote_hero";
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("heroid");
		json.Write(HeroID);
		
		json.WritePropertyName("characterid");
		json.Write(CharacterID);
    }
}
