using UnityEngine;

/// <summary>
/// TORVATRA account creation sends olgid as a number, unlike the string olgid in the TORVATRA link and check
/// packets.
/// </summary>
public class TGPacketCreateUserTorvatra : TGPacketBase {
	
	string Nick = string.Empty;
	long Olgid;
	int AccountType;
	
	public TGPacketCreateUserTorvatra(string InNick, long InOlgid, int InAccountType) {
		
		Command = "create_user_torvatra";
		
		Nick = InNick;
		Olgid = InOlgid;
		AccountType = InAccountType;
	}
	
	public override void Encrypt(ref LitJson.JsonWriter json) {
		
		base.Encrypt(ref json);
		
		json.WritePropertyName("nick");
		json.Write(Nick);
		
		json.WritePropertyName("olgid");
		json.Write(Olgid);
		
		// Key is camelCase "accountType"; other packets use "accounttype", so spelling differs per
		// command.
		json.WritePropertyName("accountType");
		json.Write(AccountType);
	}
}
