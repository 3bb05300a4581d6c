using UnityEngine;
using LitJson;

/// <summary>
/// Base of every HTTP packet: Command names the server handler. Encrypt writes the base content
/// (command, user uid, session key and device identifier) into the JSON object that TGWWW opens;
/// each packet overrides it, calls base.Encrypt first and adds its own fields.
/// </summary>
public class TGPacketBase {

	public string Command = string.Empty;

	public virtual void Encrypt(ref JsonWriter json) {

		json.WritePropertyName("cmd");
		json.Write(Command);

		TGMasterInfos master = TGMasterInfos.Instance;

		json.WritePropertyName("uid");
		json.Write(master != null ? master.UserUID : -1L);

		json.WritePropertyName("session_key");
		json.Write(master != null ? master.SessionKey : string.Empty);

		json.WritePropertyName("identifier");
		json.Write(master != null ? master.Identifier : string.Empty);
	}
}
