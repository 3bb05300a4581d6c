using UnityEngine;
using LitJson;

/// <summary>
/// Signs in a TORVATRA account by olgid (a string, as in the link and check packets) and the
/// TORVATRA session key.
/// </summary>
public class TGPacketValidateTORVATRAAccount : TGPacketBase {

	string OlgID = string.Empty;
	string TORVATRA_Session_Key = string.Empty;
	string PushToken = string.Empty;
	int AccountType;
	int DevicePlatform;

	public TGPacketValidateTORVATRAAccount(string InOlgID, string InTORVATRA_Session_Key, string InPushToken, int InAccountType, int InDevicePlatform) {

		Command = "validate_torvatra_account";

		OlgID = InOlgID;
		TORVATRA_Session_Key = InTORVATRA_Session_Key;
		PushToken = InPushToken;
		AccountType = InAccountType;
		DevicePlatform = InDevicePlatform;
	}

	public override void Encrypt(ref JsonWriter json) {

		base.Encrypt(ref json);

		json.WritePropertyName("olgid");
		json.Write(OlgID);

		json.WritePropertyName("torvatra_session_key");
		json.Write(TORVATRA_Session_Key);

		json.WritePropertyName("push_token");
		json.Write(PushToken);

		json.WritePropertyName("accounttype");
		json.Write(AccountType);

		json.WritePropertyName("device_platform");
		json.Write(DevicePlatform);
	}
}
