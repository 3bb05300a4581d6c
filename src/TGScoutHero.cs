/*
 * Builds a "scouts_hero" request that sends the scout type under "scout_type" after the base
 * fields.
 */
using UnityEngine;
using LitJson;

public class TGScoutHero : TGPacketBase
{
	int scout_type;
	public TGScoutHero(int Inscout_type)
	{
		Command = "scouts_hero";
		scout_type = Inscout_type;
	}

	public override void Encrypt (ref JsonWriter json) {
        base.Encrypt (ref json);
        json.WritePropertyName ("scout_type");
        json.Write (scout_type);
    }
}
