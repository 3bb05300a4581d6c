/*
 * Builds a "get_guest_cur_link_code" request that carries the guest's userid and authkey, written
 * in that order after the base fields.
 */
using UnityEngine;
using LitJson;

public class TGPacketGetGuestCurLinkCode : TGPacketBase {
	
	string userid = string.Empty;
	string authkey = string.Empty;
	
	public TGPacketGetGuestCurLinkCode(string InUserID, string InAuthKey) {
		
		Command = "get_guest_cur_link_code";
		
		userid = InUserID;
		authkey = InAuthKey;
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
		base.Encrypt(ref json);
		
		json.WritePropertyName("userid");
		json.Write(userid);
		
		json.WritePropertyName("authkey");
		json.Write(authkey);
	}
}
