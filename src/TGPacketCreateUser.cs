/*
 * Builds a "create_user" request that sends nick, userid, authkey and platform, in that order,
 * after the base fields.
 */
using UnityEngine;
using LitJson;

public class TGPacketCreateUser : TGPacketBase {
	
	string Nick = string.Empty;
	string Userid = string.Empty;
	string Authkey = string.Empty;
	int Platform;
	
	public TGPacketCreateUser(string InNick, string InUserid, string InAuthkey, int InPlatform) {
		
		Command = "create_user";
		
		// These assignments replace the string.Empty defaults, so a null argument is stored as
		// null and written as it is. Platform goes out as a plain int.
		Nick = InNick;
		Userid = InUserid;
		Authkey = InAuthkey;
		Platform = InPlatform;
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
		base.Encrypt(ref json);
		
		json.WritePropertyName("nick");
		json.Write(Nick);
		
		json.WritePropertyName("userid");
		json.Write(Userid);
		
		json.WritePropertyName("authkey");
		json.Write(Authkey);
		
		json.WritePropertyName("platform");
		json.Write(Platform);
	}
}
