/*
 * Sends "login" with no extra fields. TGTcpPacketLoginBattle uses the same command but adds a
 * battle id.
 */
using UnityEngine;
using LitJson;

public class TGTcpPacketLogin : TGPacketBase {
	
	public TGTcpPacketLogin() {
		
		Command = "login";
	}
}
