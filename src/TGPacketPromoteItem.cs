/*
 * Builds a "promote_item" request that sends the target item id under "target_itemid" after the
 * base fields.
 */
using UnityEngine;

public class TGPacketPromoteItem  : TGPacketBase
{
	
	long targetItemID;

	public TGPacketPromoteItem(long InTargetItemID)
	{
		Command = "promote_item";
		targetItemID = InTargetItemID;
	}
	
	public override void Encrypt (ref LitJson.JsonWriter json) {
		
		base.Encrypt(ref json);
		
		json.WritePropertyName("target_itemid");
		json.Write(targetItemID);
	}
}
