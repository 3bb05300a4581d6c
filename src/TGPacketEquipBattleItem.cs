/*
 * Builds an "equip_battle_item" request that always sends exactly two item ids, "itemid1" then
 * "itemid2", after the base fields.
 */
using UnityEngine;
using LitJson;

public class TGPacketEquipBattleItem : TGPacketBase {
	
	long ItemID1;
	long ItemID2;
	
	
	public TGPacketEquipBattleItem(long InItemID1, long InItemID2) {
		
		Command = "equip_battle_item";
		ItemID1 = InItemID1;
		ItemID2 = InItemID2;

	}
	
	public override void Encrypt(ref JsonWriter json) {
		
        base.Encrypt(ref json);
		
		json.WritePropertyName("itemid1");
		json.Write(ItemID1);
		
		json.WritePropertyName("itemid2");
		json.Write(ItemID2);
    }
}
