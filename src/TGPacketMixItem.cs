/*
 * Builds a "mix_item" request that sends the item id, a resources value passed through as one
 * string, and an item index, all under lowercase keys.
 */
using UnityEngine;

public class TGPacketMixItem : TGPacketBase
{
	long ItemID;
	string Resources;
	int ItemIndex;

	public TGPacketMixItem(long InItemID, string InResources, int InItemIndex)
	{
		Command = "mix_item";
		ItemID = InItemID;
		Resources = InResources;
		ItemIndex = InItemIndex;
	}

	public override void Encrypt (ref LitJson.JsonWriter json) {
		
		base.Encrypt(ref json);
		
		json.WritePropertyName("itemid");
		json.Write(ItemID);
		
		json.WritePropertyName("resources");
		json.Write(Resources);
		
		json.WritePropertyName("itemindex");
		json.Write(ItemIndex);
    }
}
