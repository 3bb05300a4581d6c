/*
 * Builds a "login" request that also sends an int battle id under "battleid", after the base
 * fields.
 */
using UnityEngine;
using LitJson;

public class TGTcpPacketLoginBattle : TGPacketBase {
	
	int BattleID;
	
	public TGTcpPacketLoginBattle(int InBattleID) {
		
		Command = "login";
		
		BattleID = InBattleID;
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
        base.Encrypt(ref json);
		
		json.WritePropertyName("battleid");
		json.Write(BattleID);
    }
}
