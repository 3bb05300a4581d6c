/*
 * Builds a "decompose_equipitem" request listing equipment item ids under "equipitemids".
 */
using UnityEngine;
using LitJson;

public class TGPacketDecomposeEquipItem : TGPacketBase {
	
	
	/// <summary>
	/// Held by reference. An empty array sends [], and a null one throws when Encrypt reads its
	/// Length.
	/// </summary>
	long[] ItemIDs;
	
	public TGPacketDecomposeEquipItem(long[] InItemIDs) {
		
		Command = "decompose_equipitem";
		ItemIDs = InItemIDs;
	}
	
	public override void Encrypt (ref JsonWriter json) {
		
        base.Encrypt (ref json);
		
		json.WritePropertyName("equipitemids");
		json.WriteArrayStart();
		for(int i = 0; i < ItemIDs.Length; ++i) {
			
			json.Write(ItemIDs[i]);
		}
		json.WriteArrayEnd();
    }
}
