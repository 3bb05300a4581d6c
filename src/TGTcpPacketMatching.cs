/*
 * Sends "matching" and adds no fields beyond the base serialization.
 */
using UnityEngine;
using LitJson;

public class TGTcpPacketMatching : TGPacketBase {
	
	public TGTcpPacketMatching() {
		
		Command 		= "matching";
	}
}
