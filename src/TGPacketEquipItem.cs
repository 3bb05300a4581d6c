/*
 * Builds an "equip_equipitem" request naming the spawn, the item and an inventory slot.
 */
using UnityEngine;
using LitJson;

public class TGPacketEquipItem : TGPacketBase {
	
	long SpawnID;
	long ItemID;
	int InvenID;
	
	/// <summary>
	/// InInvenID defaults to 0, and "invenid" is written even then, so every request of this type
	/// carries that key.
	/// </summary>
	public TGPacketEquipItem(long InSpawnID, long InItemID, int InInvenID = 0) {
		
		Command = "equip_equipitem";

		SpawnID = InSpawnID;
		ItemID = InItemID;
		InvenID = InInvenID;
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("spawnid");
		json.Write(SpawnID);
		
		json.WritePropertyName("itemid");
		json.Write(ItemID);
		
		json.WritePropertyName("invenid");
		json.Write(InvenID);
    }
}
