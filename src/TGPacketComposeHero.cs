/*
 * Builds a "compose_hero" request naming one target hero and a fixed-size list of feed heroes.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using LitJson;

public class TGPacketComposeHero : TGPacketBase {
	
	long TargetHeroID;
	long[] FeedHeroIDs = new long[TGGlobal.MaxSpawnFeed];
	
	public TGPacketComposeHero(long InTargetHeroID, long[] InFeedHeroIDs) {
		
		Command = "compose_hero";
		
		TargetHeroID = InTargetHeroID;
		// CopyTo throws if InFeedHeroIDs is longer than TGGlobal.MaxSpawnFeed. A shorter array
		// leaves trailing zeros, and Encrypt writes every slot, zeros included. The copy keeps
		// later changes to the caller's array out of the packet.
		InFeedHeroIDs.CopyTo(FeedHeroIDs, 0);
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("targetHeroId");
		json.Write(TargetHeroID);
		
		json.WritePropertyName("feedHeroIds");
		json.WriteArrayStart();
		for(int i = 0; i < FeedHeroIDs.Length; ++i) {
			
			json.Write(FeedHeroIDs[i]);
		}
		json.WriteArrayEnd();
    }
}
