/*
 * Builds a "login" request that adds the device platform, cast to int, under "device_platform".
 */
using UnityEngine;
using LitJson;

public class TGPacketLogin : TGPacketBase {

	public TGPacketLogin() {
        Command = "login";
    }

	public override void Encrypt (ref JsonWriter json) {
        base.Encrypt (ref json);
		json.WritePropertyName("device_platform");
		json.Write((int)TGUtil.GetDevicePlatform());

	}
}
