using UnityEngine;
using LitJson;

/// <summary>
/// Signs in an existing account by user id and auth key on the given platform; the answer is read
/// like that of create_guest_account.
/// </summary>
public class TGPacketValidateAccount : TGPacketBase {

	string UserID = string.Empty;
	string Authkey = string.Empty;
	int Platform;
	string PushToken = string.Empty;
	string User_Agent = string.Empty;

	public TGPacketValidateAccount(string InUserID, string InAuthkey, int InPlatform, string InPushToken, string InUser_Agent) {

		Command = "validate_account";

		UserID = InUserID;
		Authkey = InAuthkey;
		Platform = InPlatform;
		PushToken = InPushToken;
		User_Agent = InUser_Agent;
	}

	public override void Encrypt(ref JsonWriter json) {

		base.Encrypt(ref json);

		json.WritePropertyName("userid");
		json.Write(UserID);

		json.WritePropertyName("authkey");
		json.Write(Authkey);

		json.WritePropertyName("platform");
		json.Write(Platform);

		json.WritePropertyName("push_token");
		json.Write(PushToken);

		json.WritePropertyName("user_agent");
		json.Write(User_Agent);
	}
}
