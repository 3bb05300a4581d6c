/*
 * Sends "disconnect" and adds no fields beyond the base serialization.
 */
using UnityEngine;
using LitJson;

public class TGTcpPacketDisconnect : TGPacketBase {
	
	public TGTcpPacketDisconnect() {
		
		Command = "disconnect";
	}
}
