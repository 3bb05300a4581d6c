using UnityEngine;
using LitJson;

/// <summary>
/// Asks for the game account linked to a TORVATRA olgid, with the TORVATRA session key.
/// </summary>
public class TGPacketGetTORVATRAAccount : TGPacketBase {

	string OlgID = string.Empty;
	string TORVATRA_Session_Key = string.Empty;

	public TGPacketGetTORVATRAAccount(string InOlgID, string InTORVATRA_Session_Key) {

		Command = "get_torvatra_account";

		OlgID = InOlgID;
		TORVATRA_Session_Key = InTORVATRA_Session_Key;
	}

	public override void Encrypt(ref JsonWriter json) {

		base.Encrypt(ref json);

		json.WritePropertyName("olgid");
		json.Write(OlgID);

		json.WritePropertyName("torvatra_session_key");
		json.Write(TORVATRA_Session_Key);
	}
}
