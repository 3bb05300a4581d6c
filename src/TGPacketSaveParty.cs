/*
 * Builds a "save_party" request with the current and raid party numbers and one flat key per
 * member slot.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using LitJson;

public class TGPacketSaveParty : TGPacketBase {

	int Current;
	int CurrentRaid;
	/// <summary>
	/// Fixed at TGGlobal.MaxParty slots. CopyTo throws if InMembers is longer, and any slots it
	/// does not fill stay null.
	/// </summary>
	string[] Members = new string[TGGlobal.MaxParty];
	
	public TGPacketSaveParty(int InCurrent, int InCurrentRaid, string[] InMembers) {
		
		Current = InCurrent;
		CurrentRaid = InCurrentRaid;
		
		Command = "save_party";
		
		InMembers.CopyTo(Members, 0);
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("current_party");
		json.Write(Current);
		
		json.WritePropertyName("current_raid_party");
		json.Write(CurrentRaid);
		
		// Keys are numbered from 1: slot 0 becomes "party1" and slot 2 becomes "party3".
		for(int i = 0; i < Members.Length; ++i) {
			
			json.WritePropertyName("party" + (i + 1)) ;
			json.Write(Members[i]);
		}
    }
}
