using UnityEngine;

/// <summary>
/// Asks about a TORVATRA account by olgid, sent as a string here.
/// </summary>
public class TGPacketCheckTORVATRAAccount : TGPacketBase {
	
	string OlgID = string.Empty;
	int AccountType;
	
	public TGPacketCheckTORVATRAAccount(string InOlgid, int InAccountType) {
		
		Command = "check_torvatra_account";
		
		OlgID = InOlgid;
		AccountType = InAccountType;
	}
	
	public override void Encrypt(ref LitJson.JsonWriter json) {
		
		base.Encrypt(ref json);
		
		json.WritePropertyName("olgid");
		json.Write(OlgID);
		
		// Key "accounttype" is all lowercase, unlike "accountType" in create_user_torvatra.
		json.WritePropertyName("accounttype");
		json.Write(AccountType);
	}
}
