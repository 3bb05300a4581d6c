/*
 * Builds a "get_help_godstone" request. Its Encrypt adds nothing beyond the base fields.
 */
using UnityEngine;
using LitJson;

public class TGPacketGetHelpGodStone : TGPacketBase {
	
	public TGPacketGetHelpGodStone() {
		
		Command = "get_help_godstone";
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
        base.Encrypt(ref json);
    }
}
