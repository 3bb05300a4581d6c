/*
 * Builds a "sell_equipitem" request that lists ids under "itemids", the same key TGPacketSellItem
 * uses. Only the command tells the two apart.
 */
using UnityEngine;
using LitJson;

public class TGPacketSellEquipItem : TGPacketBase {
	
	long[] ItemIDs;
	
	public TGPacketSellEquipItem(long[] InItemIDs) {
		
		Command = "sell_equipitem";
		ItemIDs = InItemIDs;
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("itemids");
		json.WriteArrayStart();
		for(int i = 0; i < ItemIDs.Length; ++i) {
			
			json.Write(ItemIDs[i]);
		}
		json.WriteArrayEnd();
    }
}
