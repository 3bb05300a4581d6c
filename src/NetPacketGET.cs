/*
 * Request packets for a JSON protocol: each constructor sets a Command string, and Encrypt writes
 * the base packet into the given writer first. The three query packets add nothing beyond the base
 * output. The billing packet keeps four strings from its constructor and appends them as
 * properties after the base output.
 */
using LitJson;

public class TGPacketGetMissions : TGPacketBase
{
    public TGPacketGetMissions()
    {
        Command = "get_missions";
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);
    }
}

public class TGPacketGetDailyQuests : TGPacketBase
{
    public TGPacketGetDailyQuests()
    {
        Command = "get_daily_quests";
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);
    }
}

public class TGPacketGachaWeight : TGPacketBase
{
    public TGPacketGachaWeight()
    {
        Command = "get_gacha_info";
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);
    }
}

public class TGPacketCheckAndInAppBilling : TGPacketBase
{
	string signiture = string.Empty;
	string skuid = string.Empty;
	string token = string.Empty;
	string purchaseData = string.Empty;

	public TGPacketCheckAndInAppBilling(string insigniture, string inskuid, string intoken, string inpurchaseData)
	{
		Command = "check_and_inapp_billing";
		
		signiture = insigniture;
		skuid = inskuid;
		token = intoken;
		purchaseData = inpurchaseData;
	}
	
	public override void Encrypt(ref JsonWriter json)
	{
		// The base output goes first, so these four properties follow it in the same writer,
		// always in this order. The keys, "signiture" included, are sent exactly as spelled here.
		base.Encrypt(ref json);
		
		json.WritePropertyName("signiture");
		json.Write(signiture);
		
		json.WritePropertyName("skuid");
		json.Write(skuid);
		
		json.WritePropertyName("token");
		json.Write(token);

		json.WritePropertyName("purchaseData");
		json.Write(purchaseData);
	}
}
