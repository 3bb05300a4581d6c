/*
 * Builds a "get_limited_shop" request. Its Encrypt adds nothing beyond the base fields.
 */
using UnityEngine;
using LitJson;

public class TGPacketGetLimitedShop : TGPacketBase {
	
	public TGPacketGetLimitedShop() {
		
		Command = "get_limited_shop";
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
        base.Encrypt(ref json);
    }
}
