/*
 * Builds a "ten_scouts_hero" request that sends the scout type under "scout_type", the same key as
 * the single scout request.
 */
using UnityEngine;
using LitJson;

public class TGTenScoutHero : TGPacketBase
{
	int scout_type;
	public TGTenScoutHero(int Inscout_type)
	{
		Command = "ten_scouts_hero";
		scout_type = Inscout_type;
	}

	public override void Encrypt (ref JsonWriter json) {
        base.Encrypt (ref json);
        json.WritePropertyName ("scout_type");
        json.Write (scout_type);
    }
}
