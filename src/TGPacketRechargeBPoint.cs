/*
 * Sends "recharge_bpoint" with no Encrypt override, so only the base serialization applies.
 */
using UnityEngine;
using LitJson;

public class TGPacketRechargeBPoint : TGPacketBase {

	public TGPacketRechargeBPoint() {
        Command = "recharge_bpoint";
    }
}
