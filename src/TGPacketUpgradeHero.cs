/*
 * Builds an "upgrade_hero" request that sends the hero id and the int use_under value, passed
 * through unchanged, under "heroid" and "use_under".
 */
using UnityEngine;
using LitJson;

public class TGPacketUpgradeHero : TGPacketBase {
	
	long HeroID;
	int use_under;
	
	public TGPacketUpgradeHero(long InHeroID, int InUseUnder) {
		
		HeroID = InHeroID;
		use_under = InUseUnder;
		
		Command = "upgrade_hero";
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("heroid");
		json.Write(HeroID);
		
		json.WritePropertyName("use_under");
		json.Write(use_under);
    }
}
