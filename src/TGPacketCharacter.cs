/*
 * Builds outgoing requests for channels and the follow list: entering a channel, following and
 * unfollowing, removing a follower, finding players by nickname, and fetching a friend's town.
 * Constructors set Command and copy their arguments, and each Encrypt override appends its fields
 * after the base output.
 */
using LitJson;

public class TGPacketGetChannelInfo : TGPacketBase
{
    public TGPacketGetChannelInfo()
    {
        Command = "get_channel_info";
    }
}

public class TGPacketEnterChannel : TGPacketBase
{
    int ChannelID;

    public TGPacketEnterChannel(int InChannelID)
    {
        Command = "enter_channel";
        ChannelID = InChannelID;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("channel_id");
        json.Write(ChannelID);
    }
}

/// <summary>
/// Follow, unfollow and remove-follower each send one long friend_uid, so only the command string
/// differs among them.
/// </summary>
public class TGPacketAddFollow : TGPacketBase
{
    long friend_uid = 0;

    public TGPacketAddFollow(long Infriend_uid)
    {
        Command = "add_follow";
        friend_uid = Infriend_uid;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);
        json.WritePropertyName("friend_uid");
        json.Write(friend_uid);
    }
}

public class TGPacketRemoveFollow : TGPacketBase
{
    long friend_uid = 0;

    public TGPacketRemoveFollow(long Infriend_uid)
    {
        Command = "remove_follow";
        friend_uid = Infriend_uid;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);
        json.WritePropertyName("friend_uid");
        json.Write(friend_uid);
    }
}

public class TGPacketRemoveFollower : TGPacketBase
{
    long friend_uid = 0;

    public TGPacketRemoveFollower(long Infriend_uid)
    {
        Command = "remove_follower";
        friend_uid = Infriend_uid;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);
        json.WritePropertyName("friend_uid");
        json.Write(friend_uid);
    }
}


/// <summary>
/// The command is "find_friend", and the nickname is sent under the key "nick".
/// </summary>
public class TGPacketFindFriends : TGPacketBase
{
    string nickname;

    public TGPacketFindFriends(string Innickname)
    {
        Command = "find_friend";
        nickname = Innickname;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("nick");
        json.Write(nickname);
    }
}

/// <summary>
/// Requests without fields inherit Encrypt, so only the base output is sent.
/// </summary>
public class TGPacketGetFollowers : TGPacketBase
{
    public TGPacketGetFollowers()
    {
        Command = "get_follower";
    }
}

public class TGPacketGetRecommenedFollows : TGPacketBase
{
    public TGPacketGetRecommenedFollows()
    {
        Command = "get_recommended_follows";
    }
}

/// <summary>
/// Sends the friend's long uid to fetch that friend's town data.
/// </summary>
public class TGPacketGetFriendTownInfo : TGPacketBase
{
    long friend_uid = 0;

    public TGPacketGetFriendTownInfo(long infriend_uid)
    {
        Command = "get_friend_town_info";
        friend_uid = infriend_uid;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);
        json.WritePropertyName("friend_uid");
        json.Write(friend_uid);
    }
}
