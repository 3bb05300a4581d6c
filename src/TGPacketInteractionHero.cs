/*
 * Builds an "interaction_hero" request that sends one hero id under "heroid" after the base
 * fields.
 */
using UnityEngine;
using LitJson;

public class TGPacketInteractionHero : TGPacketBase {
	
	long HeroID;
	
	public TGPacketInteractionHero(long InHeroID) {
		
		HeroID = InHeroID;
		
		Command = "interaction_hero";
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("heroid");
		json.Write(HeroID);
    }
}
