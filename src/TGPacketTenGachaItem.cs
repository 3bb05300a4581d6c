/*
 * Builds a "ten_gacha_item" request that sends the gacha type under "gacha_type", the same payload
 * as the single gacha request.
 */
using UnityEngine;
using LitJson;

public class TGPacketTenGachaItem : TGPacketBase {

	int gachaType;
	
	public TGPacketTenGachaItem(int InGachaType)
	{
		Command = "ten_gacha_item";
		gachaType = InGachaType;
	}
	
	public override void Encrypt(ref JsonWriter json) {

        base.Encrypt(ref json);
		
        json.WritePropertyName("gacha_type");
        json.Write(gachaType);
    }
}
