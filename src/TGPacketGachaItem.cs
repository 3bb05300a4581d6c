/*
 * Builds a "gacha_item" request whose only payload is the gacha type, sent as "gacha_type" after
 * the base fields.
 */
using UnityEngine;

public class TGPacketGachaItem : TGPacketBase
{
	int gachaType;

	public TGPacketGachaItem(int InGachaType)
	{
		Command = "gacha_item";
		gachaType = InGachaType;
	}

	public override void Encrypt (ref LitJson.JsonWriter json) {
		base.Encrypt(ref json);
		
		json.WritePropertyName("gacha_type");
		json.Write(gachaType);
	}
}
