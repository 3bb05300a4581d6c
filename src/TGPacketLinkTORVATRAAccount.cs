using UnityEngine;
using LitJson;

/// <summary>
/// Links an olgid to a TORVATRA session key; both go out as strings.
/// </summary>
public class TGPacketLinkTORVATRAAccount : TGPacketBase {
	
	string OlgID = string.Empty;
	string TORVATRA_Session_Key = string.Empty;
	
	public TGPacketLinkTORVATRAAccount(string InOlgID, string InTORVATRA_Session_Key) {
		
		Command = "link_torvatra_account";
		
		OlgID = InOlgID;
		TORVATRA_Session_Key = InTORVATRA_Session_Key;
	}
	
	/// <summary>
	/// Property names are lowercase and must match the server's keys.
	/// </summary>
	public override void Encrypt(ref JsonWriter json) {
		
		base.Encrypt(ref json);
		
		json.WritePropertyName("olgid");
		json.Write(OlgID);
		
		json.WritePropertyName("torvatra_session_key");
		json.Write(TORVATRA_Session_Key);
	}
}
