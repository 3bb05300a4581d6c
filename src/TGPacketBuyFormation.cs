/*
 * Builds a "buy_formation" request whose JSON carries the formation index as "formationIndex",
 * written after the base fields.
 */
using UnityEngine;

public class TGPacketBuyFormation : TGPacketBase
{
	int formationIndex;
	public TGPacketBuyFormation(int InformationIndex)
	{
		formationIndex = InformationIndex;
		Command = "buy_formation";
	}
	
	public override void Encrypt (ref LitJson.JsonWriter json) {
		base.Encrypt (ref json);
		json.WritePropertyName("formationIndex");
		json.Write(formationIndex);
	}
}
