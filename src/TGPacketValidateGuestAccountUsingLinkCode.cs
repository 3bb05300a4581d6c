/*
 * Builds a "validate_guest_account_using_linkcode" request that sends the password, gen_code and
 * user_agent strings, in that order, after the base fields. Unlike the link-code request packets,
 * it includes no userid or authkey.
 */
using UnityEngine;
using LitJson;

public class TGPacketValidateGuestAccountUsingLinkCode : TGPacketBase {
	
	string Password = string.Empty;
	string GenCode = string.Empty;
	string User_Agent = string.Empty;
	
	public TGPacketValidateGuestAccountUsingLinkCode(string InPassword, string InGenCode, string InUser_Agent) {
		
		Command = "validate_guest_account_using_linkcode";
		
		Password = InPassword;
		GenCode = InGenCode;
		User_Agent = InUser_Agent;
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
		base.Encrypt(ref json);
		
		json.WritePropertyName("password");
		json.Write(Password);
		
		json.WritePropertyName("gen_code");
		json.Write(GenCode);
		
		json.WritePropertyName("user_agent");
		json.Write(User_Agent);
	}
}
