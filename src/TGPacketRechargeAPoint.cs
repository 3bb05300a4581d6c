/*
 * Sends "recharge_apoint" with no Encrypt override, so only the base serialization applies.
 */
using UnityEngine;
using LitJson;

public class TGPacketRechargeAPoint : TGPacketBase {

	public TGPacketRechargeAPoint() {
        Command = "recharge_apoint";
    }
}
