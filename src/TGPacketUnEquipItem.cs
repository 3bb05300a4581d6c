/*
 * Builds an "unequip_equipitem" request naming the spawn and the item. Unlike TGPacketEquipItem,
 * it sends no "invenid".
 */
using UnityEngine;
using LitJson;

public class TGPacketUnEquipItem : TGPacketBase {	
	
	long SpawnID;
	long ItemID;
	
	public TGPacketUnEquipItem(long InSpawnID, long InItemID) {
		
		Command = "unequip_equipitem";

		SpawnID = InSpawnID;
		ItemID = InItemID;
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("spawnid");
		json.Write(SpawnID);
		
		json.WritePropertyName("itemid");
		json.Write(ItemID);
    }
}
