/*
 * Builds a "get_guest_link_code" request that sends userid, authkey and password strings after the
 * base fields. TGPacketGetGuestCurLinkCode sends the same first two keys but no password.
 */
using UnityEngine;
using LitJson;

public class TGPacketGuestLinkCode : TGPacketBase {
	
	string UserID = string.Empty;
	string Authkey = string.Empty;
	string Password = string.Empty;
	
	public TGPacketGuestLinkCode(string InUserID, string InAuthkey, string InPassword) {
		
		Command = "get_guest_link_code";
		
		UserID = InUserID;
		Authkey = InAuthkey;
		Password = InPassword;
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
		base.Encrypt(ref json);
		
		json.WritePropertyName("userid");
		json.Write(UserID);
		
		json.WritePropertyName("authkey");
		json.Write(Authkey);
		
		json.WritePropertyName("password");
		json.Write(Password);
	}
}
