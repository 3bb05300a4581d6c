/*
 * Builds a "sell_hero" request that lists hero ids under "heroids". The passed array is kept by
 * reference and read only in Encrypt.
 */
using UnityEngine;
using LitJson;

public class TGPacketSell : TGPacketBase {
	
	long[] HeroIDs;
	
	public TGPacketSell(long[] InTargetIDs) {
		
		HeroIDs = InTargetIDs;
		
		Command = "sell_hero";
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("heroids");
		json.WriteArrayStart();
		for(int i = 0; i < HeroIDs.Length; ++i) {
			
			json.Write(HeroIDs[i]);
		}
		json.WriteArrayEnd();
    }
}
