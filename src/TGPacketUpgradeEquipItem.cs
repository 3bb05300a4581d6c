/*
 * Builds an "upgrade_equipitem" request that sends one item id under "equipitemid" after the base
 * fields.
 */
using UnityEngine;
using LitJson;

public class TGPacketUpgradeEquipItem : TGPacketBase {

	long ItemID;
	
	public TGPacketUpgradeEquipItem(long InItemID) {
		
		Command = "upgrade_equipitem";
		ItemID = InItemID;
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("equipitemid");
		json.Write(ItemID);
    }
}
