/*
 * Builds a "get_post_all" request. Encrypt only writes the base fields.
 */
using UnityEngine;
using LitJson;

public class TGPacketGetPostAll : TGPacketBase {
	
	public TGPacketGetPostAll() {
		
		Command = "get_post_all";
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
        base.Encrypt(ref json);
    }
}
