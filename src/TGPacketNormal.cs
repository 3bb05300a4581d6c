/*
 * Builds the login-reward claim and the guerrilla event fetch. The reward id is written as a long
 * under the key "id". The event fetch's Encrypt override only calls the base, so it adds nothing
 * after the base output.
 */
using LitJson;

public class TGPacketGetLoginReward : TGPacketBase
{
    long ID = 0;
    public TGPacketGetLoginReward(long InLoginRewardID)
    {
        Command = "get_login_reward";
        ID = InLoginRewardID;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("id");
        json.Write(ID);
    }
}

public class TGPacketGetGuerrillaEvent : TGPacketBase
{
    public TGPacketGetGuerrillaEvent()
    {
        Command = "get_guerrilla_event";
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);
    }
}
