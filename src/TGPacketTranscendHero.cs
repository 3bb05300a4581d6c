/*
 * Builds a "transcend_hero" request. The skill index is written under the key "index", after
 * "heroid".
 */
using UnityEngine;
using LitJson;

public class TGPacketTranscendHero : TGPacketBase {
	
	long HeroID;
	int SkillIndex;
	
	
	public TGPacketTranscendHero(long InHeroID, int InSkillIndex) {
		
		HeroID = InHeroID;
		SkillIndex = InSkillIndex;

		Command = "transcend_hero";
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("heroid");
		json.Write(HeroID);
		
		json.WritePropertyName("index");
		json.Write(SkillIndex);
    }
}
