/*
 * Builds a "sell_item" request that lists item ids under "itemids". A null array throws when
 * Encrypt reads its Length.
 */
using UnityEngine;
using LitJson;

public class TGPacketSellItem : TGPacketBase {
	
	long[] ItemIDs;
	
	public TGPacketSellItem(long[] InItemIDs) {
		
		Command = "sell_item";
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
