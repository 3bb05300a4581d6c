/*
 * Builds a "buy_shop_item" request that writes the shop item id under the lowercase key
 * "shopitemid", after the base fields.
 */
using UnityEngine;
using LitJson;

public class TGPacketBuyShopItem : TGPacketBase {
	
	int ShopItemID;
	
	public TGPacketBuyShopItem(int InShopItemID) {
		
		ShopItemID	= InShopItemID;
		Command		= "buy_shop_item";
	}
	
	public override void Encrypt(ref JsonWriter json) {
		
        base.Encrypt(ref json);
		
		json.WritePropertyName("shopitemid");
		json.Write(ShopItemID);
    }
}
