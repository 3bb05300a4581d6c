/*
 * Builds outgoing request packets for movement, stages, dungeons, quests, arena, raids, fishing
 * and field events, with one class per command string. Each constructor sets Command and copies
 * its arguments into private fields. No other code here assigns those fields, so a packet's
 * contents are fixed once it is built. Where Encrypt is overridden with fields, it first runs the
 * base Encrypt on the shared LitJson writer and then appends one name/value pair per field in a
 * fixed order. Classes that do not override Encrypt, or whose override only calls the base, add
 * nothing beyond what the base writes.
 */
using LitJson;

/// <summary>
/// Keeps the town and dungeon flags as bytes, so they reach the JSON as the numbers 0 or 1 rather
/// than as JSON true/false.
/// </summary>
public class TGPacketMove : TGPacketBase
{
    /// <summary>
    /// The byte type limits rotation to 0–255, and it is written as a plain number.
    /// </summary>
    byte rotation = 0;
    int field_index = 0;
    int field_location = 0;
    byte istown = 0;
    long town_location = 0;
    byte isdungeon = 0;
    int dungeon_location = 0;

    public TGPacketMove(byte in_rotation, int in_field_index, int in_field_location
        , bool in_istown, long in_town_location, bool in_isdungeon, int in_dungeon_location)
    {
        Command = "move";
        rotation = in_rotation;
        field_index = in_field_index;
        field_location = in_field_location;
        // Maps the bool to a byte. Passing in_istown = true stores 1 and sends "istown": 1;
        // passing false sends "istown": 0.
        istown = (byte)((in_istown == false) ? 0 : 1);
        town_location = in_town_location;
        // Same 0/1 mapping as istown, so in_isdungeon = false sends "isdungeon": 0.
        isdungeon = (byte)((in_isdungeon == false) ? 0 : 1);
        dungeon_location = in_dungeon_location;
    }

    /// <summary>
    /// Writes seven pairs after the base output, each keyed exactly like its field. town_location
    /// is the only 64-bit value and goes through the long overload, so large location values keep
    /// full precision.
    /// </summary>
    public override void Encrypt(ref JsonWriter json)
    {
        // The base call runs before any field is written, so whatever it emits comes first. Each
        // WritePropertyName must be followed by exactly one Write, because the LitJson writer
        // expects a value after every property name inside an object.
        base.Encrypt(ref json);

        json.WritePropertyName("rotation");
        json.Write(rotation);

        json.WritePropertyName("field_index");
        json.Write(field_index);

        json.WritePropertyName("field_location");
        json.Write(field_location);

        json.WritePropertyName("istown");
        json.Write(istown);

        json.WritePropertyName("town_location");
        json.Write(town_location);

        json.WritePropertyName("isdungeon");
        json.Write(isdungeon);

        json.WritePropertyName("dungeon_location");
        json.Write(dungeon_location);
    }
}

/// <summary>
/// Converts the three integer arguments to strings when the packet is built, so the JSON carries
/// them as quoted text. For example, new TGPacketFieldMove(3, 7, 2) sends "cur_field": "3",
/// "dest_field": "7" and "dest_fieldnode": "2".
/// </summary>
public class TGPacketFieldMove : TGPacketBase
{
    string cur_field;
    string dest_field;
    string dest_fieldnode;

    public TGPacketFieldMove(int Incur_field, int Indest_field, int Indest_fieldnode)
    {
        Command = "field_move";
        cur_field = Incur_field.ToString();
        dest_field = Indest_field.ToString();
        dest_fieldnode = Indest_fieldnode.ToString();
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("cur_field");
        json.Write(cur_field);

        json.WritePropertyName("dest_field");
        json.Write(dest_field);

        json.WritePropertyName("dest_fieldnode");
        json.Write(dest_fieldnode);
    }
}

/// <summary>
/// Sends a dungeon id, a party id and a one-byte state. Because state is a byte, callers can only
/// pass values from 0 to 255.
/// </summary>
public class TGPacketScoutDungeonUpdate : TGPacketBase
{
    int dungeonid = 0;
    int partyid = 0;
    byte state = 0;

    public TGPacketScoutDungeonUpdate(int inDungeonid, int inPartyid, byte inState)
    {
        Command = "scout_dungeon_update";
        dungeonid = inDungeonid;
        partyid = inPartyid;
        state = inState;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("dungeonid");
        json.Write(dungeonid);

        json.WritePropertyName("partyid");
        json.Write(partyid);

        json.WritePropertyName("state");
        json.Write(state);
    }
}

/// <summary>
/// Starts a stage with an optional supporting friend. The friend's id is a long and the helper kind
/// is a byte.
/// </summary>
public class TGPacketStageStart : TGPacketBase
{
    int stageid = 0;
    int dungeonid = 0;
    long FriendID = 0;
    byte helpertype = 0;

    public TGPacketStageStart(int inStageid, int inDungeonid, long InFriendID, byte Inhelpertype)
    {
        Command = "stage_start";
        stageid = inStageid;
        dungeonid = inDungeonid;
        FriendID = InFriendID;
        helpertype = Inhelpertype;
    }

    /// <summary>
    /// Writes stageid, dungeonid, helper and helpertype in that order after the base output.
    /// </summary>
    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("stageid");
        json.Write(stageid);

        json.WritePropertyName("dungeonid");
        json.Write(dungeonid);

        // The wire key is "helper" even though the field is FriendID, so renaming the field does
        // not change the key.
        json.WritePropertyName("helper");
        json.Write(FriendID);

        json.WritePropertyName("helpertype");
        json.Write(helpertype);
    }
}

/// <summary>
/// Unlike the move packet's 0/1 bytes, clearinfo and UseBattleItem stay bool and are written as
/// JSON true/false.
/// </summary>
public class TGPacketStageEnd : TGPacketBase
{
    int stageid = 0;
    byte achievement = 0;
    bool clearinfo = false;
    bool UseBattleItem = false;
    int dungeonid = 0;

    /// <summary>
    /// The constructor takes the dungeon id third and the two flags last, in a different order from
    /// the fields. Positional callers must follow this signature, not the declaration order.
    /// </summary>
    public TGPacketStageEnd(int inStageid, byte inAchievement, int inDungeonid, bool inClearinfo, bool InUseBattleItem)
    {
        Command = "stage_end";
        stageid = inStageid;
        achievement = inAchievement;
        clearinfo = inClearinfo;
        dungeonid = inDungeonid;
        UseBattleItem = InUseBattleItem;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("stageid");
        json.Write(stageid);

        json.WritePropertyName("achievement");
        json.Write(achievement);

        json.WritePropertyName("dungeonid");
        json.Write(dungeonid);

        json.WritePropertyName("clearinfo");
        json.Write(clearinfo);

        // The key is the all-lowercase "usebattleitem" while the field is UseBattleItem.
        json.WritePropertyName("usebattleitem");
        json.Write(UseBattleItem);
    }
}


/// <summary>
/// Carries no data of its own. Its Encrypt override only forwards to the base, so the output is
/// whatever the base writes for "rebirth".
/// </summary>
public class TGPacketRebirth : TGPacketBase
{
    public TGPacketRebirth()
    {
        Command = "rebirth";
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);
    }
}

/// <summary>
/// Passes the battle_sync text through unchanged as one JSON string. Any structure inside that text
/// is the caller's to build.
/// </summary>
public class TGPacketSyncBattle : TGPacketBase
{
    string battle_sync = string.Empty;

    public TGPacketSyncBattle(string Inbattle_sync)
    {
        Command = "sync_battle";
        battle_sync = Inbattle_sync;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("battle_sync");
        json.Write(battle_sync);
    }
}


//아이템 사용
public class TGPacketUseItem : TGPacketBase
{
    /// <summary>
    /// The item is named by a 64-bit id plus an int index, and ItemCount says how many to use. All
    /// three are sent under the lowercase keys itemid, itemindex and itemcount.
    /// </summary>
    long ItemID = 0;
    int ItemIndex = 0;
    int ItemCount = 0;

    public TGPacketUseItem(long InItemID, int InItemIndex, int InItemCount)
    {
        Command = "use_item";
        ItemID = InItemID;
        ItemIndex = InItemIndex;
        ItemCount = InItemCount;
    }

    /// <summary>
    /// ItemID goes through the long overload, so ids beyond the int range keep full precision in
    /// the JSON.
    /// </summary>
    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("itemid");
        json.Write(ItemID);

        json.WritePropertyName("itemindex");
        json.Write(ItemIndex);

        json.WritePropertyName("itemcount");
        json.Write(ItemCount);
    }
}

/// <summary>
/// Sends the dungeon id and the requested stage level as plain ints under dungeonid and stagelevel.
/// </summary>
public class TGPacketEnterMassiveDungeon : TGPacketBase
{
    int dungeonid;
    int stagelevel;

    public TGPacketEnterMassiveDungeon(int InDungeonid, int InStagelevel)
    {
        Command = "enter_massive_dungeon";
        dungeonid = InDungeonid;
        stagelevel = InStagelevel;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("dungeonid");
        json.Write(dungeonid);

        json.WritePropertyName("stagelevel");
        json.Write(stagelevel);
    }
}

/// <summary>
/// Sends only the dungeon id under the command clear_massive_dungeon.
/// </summary>
public class TGPacketClearMassiveDungeon : TGPacketBase
{
    int dungeonid;

    public TGPacketClearMassiveDungeon(int InDungeonid)
    {
        Command = "clear_massive_dungeon";
        dungeonid = InDungeonid;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("dungeonid");
        json.Write(dungeonid);
    }
}

/// <summary>
/// Identifies the stage by a dungeon, tile and node index triple instead of a stage id. It reuses
/// the "helper" and "helpertype" keys of TGPacketStageStart for the supporting friend.
/// </summary>
public class TGPacketInstanceStageStart : TGPacketBase
{
    int dungeonindex = 0;
    int tileindex = 0;
    int nodeindex = 0;
    long FriendID = 0;
    byte helpertype = 0;

    public TGPacketInstanceStageStart(int InDungeonindex, int InTileindex, int InNodeindex, long InFriendID, byte Inhelpertype)
    {
        Command = "instance_stage_start";
        dungeonindex = InDungeonindex;
        tileindex = InTileindex;
        nodeindex = InNodeindex;
        FriendID = InFriendID;
        helpertype = Inhelpertype;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("dungeonindex");
        json.Write(dungeonindex);

        json.WritePropertyName("tileindex");
        json.Write(tileindex);

        json.WritePropertyName("nodeindex");
        json.Write(nodeindex);

        json.WritePropertyName("helper");
        json.Write(FriendID);

        json.WritePropertyName("helpertype");
        json.Write(helpertype);
    }
}

/// <summary>
/// Repeats the dungeon, tile and node indexes of TGPacketInstanceStageStart and adds the clear and
/// battle-item flags, which are written as JSON booleans.
/// </summary>
public class TGPacketInstanceStageEnd : TGPacketBase
{
    int dungeonindex = 0;
    int tileindex = 0;
    int nodeindex = 0;
    bool clearinfo;
    bool usebattleitem = false;

    public TGPacketInstanceStageEnd(int InDungeonindex, int InTileindex, int InNodeindex, bool InClearInfo, bool InUseBattleItem)
    {
        Command = "instance_stage_end";
        dungeonindex = InDungeonindex;
        tileindex = InTileindex;
        nodeindex = InNodeindex;
        clearinfo = InClearInfo;
        usebattleitem = InUseBattleItem;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("dungeonindex");
        json.Write(dungeonindex);

        json.WritePropertyName("tileindex");
        json.Write(tileindex);

        json.WritePropertyName("nodeindex");
        json.Write(nodeindex);

        json.WritePropertyName("clearinfo");
        json.Write(clearinfo);

        json.WritePropertyName("usebattleitem");
        json.Write(usebattleitem);
    }
}

/// <summary>
/// Addresses a treasure box by the same dungeon, tile and node triple used by the instance stage
/// packets.
/// </summary>
public class TGPacketOpenTreasurebox : TGPacketBase
{
    int dungeonindex = 0;
    int tileindex = 0;
    int nodeindex = 0;

    public TGPacketOpenTreasurebox(int InDungeonindex, int InTileindex, int InNodeindex)
    {
        Command = "open_treasurebox";
        dungeonindex = InDungeonindex;
        tileindex = InTileindex;
        nodeindex = InNodeindex;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("dungeonindex");
        json.Write(dungeonindex);

        json.WritePropertyName("tileindex");
        json.Write(tileindex);

        json.WritePropertyName("nodeindex");
        json.Write(nodeindex);
    }
}

/// <summary>
/// Has no fields and no Encrypt override, so the inherited Encrypt alone produces its payload.
/// </summary>
public class TGPacketGetEventDungeons : TGPacketBase
{
    public TGPacketGetEventDungeons()
    {
        Command = "get_event_dungeons";
    }
}

/// <summary>
/// Like TGPacketGetEventDungeons, this sends only what the inherited Encrypt writes.
/// </summary>
public class TGPacketOpenDungeons : TGPacketBase
{
    public TGPacketOpenDungeons()
    {
        Command = "open_dungeons";
    }
}

/// <summary>
/// Stores the value as dungeonindex but writes it under the key "dungeonid". The caller passes an
/// index that the JSON labels as an id.
/// </summary>
public class TGPacketGetDungeonReward : TGPacketBase
{
    int dungeonindex = 0;
    int difficulty = 0;

    public TGPacketGetDungeonReward(int InDungeonindex, int InDifficulty)
    {
        Command = "get_dungeon_reward";
        dungeonindex = InDungeonindex;
        difficulty = InDifficulty;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        // The wire key is "dungeonid", not "dungeonindex".
        json.WritePropertyName("dungeonid");
        json.Write(dungeonindex);

        json.WritePropertyName("difficulty");
        json.Write(difficulty);
    }
}

/// <summary>
/// Regular quest packets use int quest ids. The daily quest packets below use long ids, which are
/// written through the long overload.
/// </summary>
public class TGPacketQuestBegin : TGPacketBase
{
    int questid = 0;

    public TGPacketQuestBegin(int _questid)
    {
        Command = "quest_begin";
        questid = _questid;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("questid");
        json.Write(questid);
    }
}

public class TGPacketQuestEnd : TGPacketBase
{
    int questid;

    public TGPacketQuestEnd(int _questid)
    {
        Command = "quest_end";
        questid = _questid;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("questid");
        json.Write(questid);
    }
}

/// <summary>
/// The command text is "quest_update", not a name built from the class. complete is sent as JSON
/// true/false next to the progress count.
/// </summary>
public class TGPacketQuestProgress : TGPacketBase
{
    int questid = 0;
    int progress;
    bool complete = false;

    public TGPacketQuestProgress(int _questid, int _progress, bool _complete)
    {
        Command = "quest_update";
        questid = _questid;
        progress = _progress;
        complete = _complete;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("questid");
        json.Write(questid);

        json.WritePropertyName("progress");
        json.Write(progress);

        json.WritePropertyName("complete");
        json.Write(complete);
    }
}

/// <summary>
/// Same as TGPacketQuestProgress without the complete flag, sent under "quest_update_back".
/// </summary>
public class TGPacketQuestProgressBack : TGPacketBase
{
    int questid = 0;
    int progress;

    public TGPacketQuestProgressBack(int _questid, int _progress)
    {
        Command = "quest_update_back";
        questid = _questid;
        progress = _progress;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("questid");
        json.Write(questid);

        json.WritePropertyName("progress");
        json.Write(progress);
    }
}

/// <summary>
/// Sends only the quest id, under "quest_delete".
/// </summary>
public class TGPacketQuestDelete : TGPacketBase
{
    int questid = 0;

    public TGPacketQuestDelete(int _questid)
    {
        Command = "quest_delete";
        questid = _questid;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("questid");
        json.Write(questid);
    }
}

/// <summary>
/// Daily quest ids are long, so they can exceed the int range used by the regular quest packets.
/// </summary>
public class TGPacketDailyQuestBegin : TGPacketBase
{
    long questid = 0;

    public TGPacketDailyQuestBegin(long _questid)
    {
        Command = "daily_quest_begin";
        questid = _questid;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("questid");
        json.Write(questid);
    }
}

public class TGPacketDailyQuestEnd : TGPacketBase
{
    long questid;

    public TGPacketDailyQuestEnd(long _questid)
    {
        Command = "daily_quest_end";
        questid = _questid;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("questid");
        json.Write(questid);
    }
}

/// <summary>
/// The daily counterpart of TGPacketQuestProgress: same three keys, but with a long quest id.
/// </summary>
public class TGPacketDailyQuestProgress : TGPacketBase
{
    long questid = 0;
    int progress;
    bool complete = false;

    public TGPacketDailyQuestProgress(long _questid, int _progress, bool _complete)
    {
        Command = "daily_quest_update";
        questid = _questid;
        progress = _progress;
        complete = _complete;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("questid");
        json.Write(questid);

        json.WritePropertyName("progress");
        json.Write(progress);

        json.WritePropertyName("complete");
        json.Write(complete);
    }
}

/// <summary>
/// The daily counterpart of TGPacketQuestProgressBack, with a long quest id and no complete flag.
/// </summary>
public class TGPacketDailyQuestProgressBack : TGPacketBase
{
    long questid = 0;
    int progress;

    public TGPacketDailyQuestProgressBack(long _questid, int _progress)
    {
        Command = "daily_quest_update_back";
        questid = _questid;
        progress = _progress;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("questid");
        json.Write(questid);

        json.WritePropertyName("progress");
        json.Write(progress);
    }
}

/// <summary>
/// Sends only the long quest id, under "daily_quest_give_up".
/// </summary>
public class TGPacketDailyQuestGiveUp : TGPacketBase
{
    long questid = 0;

    public TGPacketDailyQuestGiveUp(long _questid)
    {
        Command = "daily_quest_give_up";
        questid = _questid;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("questid");
        json.Write(questid);
    }
}

/// <summary>
/// Inherits Encrypt unchanged, so the list request carries only the base output.
/// </summary>
public class TGPacketArenaList : TGPacketBase
{
    public TGPacketArenaList()
    {
        Command = "arena_list";
    }
}

/// <summary>
/// The opponent string is sent under the key "target".
/// </summary>
public class TGPacketArenaBegin : TGPacketBase
{
    string Other;

    public TGPacketArenaBegin(string InOther)
    {
        Command = "arena_begin";
        Other = InOther;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("target");
        json.Write(Other);
    }
}

/// <summary>
/// The result is an int rather than a bool, so the JSON holds a number under "win". The opponent
/// goes under "other", not the "target" key of TGPacketArenaBegin, and the constructor takes the
/// result before the opponent.
/// </summary>
public class TGPacketArenaEnd : TGPacketBase
{
    string Other;
    int IsWin;

    public TGPacketArenaEnd(int InIsWin, string InOther)
    {
        Command = "arena_end";
        IsWin = InIsWin;
        Other = InOther;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("win");
        json.Write(IsWin);

        json.WritePropertyName("other");
        json.Write(Other);
    }
}

public class TGPacketRaidStart : TGPacketBase
{
    int dungeonid = 0;
    int stageid = 0;

    /// <summary>
    /// Takes the stage id first and the dungeon id second, the reverse of the field declarations.
    /// Encrypt writes stageid before dungeonid.
    /// </summary>
    public TGPacketRaidStart(int inStageid, int inDungeonid)
    {
        Command = "raid_start";
        stageid = inStageid;
        dungeonid = inDungeonid;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("stageid");
        json.Write(stageid);

        json.WritePropertyName("dungeonid");
        json.Write(dungeonid);
    }
}

/// <summary>
/// dealrank is an int, and no range is applied here before it is sent.
/// </summary>
public class TGPacketRaidEnd : TGPacketBase
{
    int stageid = 0;
    byte achievement = 0;
    bool clearinfo = false;
    int dealrank;

    public TGPacketRaidEnd(int inStageid, byte inAchievement, bool inClearinfo, int indealrank)
    {
        Command = "raid_end";
        stageid = inStageid;
        achievement = inAchievement;
        clearinfo = inClearinfo;
        dealrank = indealrank;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("stageid");
        json.Write(stageid);

        json.WritePropertyName("achievement");
        json.Write(achievement);

        json.WritePropertyName("clearinfo");
        json.Write(clearinfo);

        json.WritePropertyName("dealrank");
        json.Write(dealrank);
    }
}


/// <summary>
/// The constructor takes no arguments. The Encrypt override only forwards to the base, so the
/// payload is what the base writes for "fishing_start".
/// </summary>
public class TGPacketFishingStart : TGPacketBase
{
    string[] corps;

    public TGPacketFishingStart()
    {
        Command = "fishing_start";
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);
    }
}

/// <summary>
/// As with TGPacketFishingStart, Encrypt only calls the base, so the payload is what the base
/// writes for "fishing_end".
/// </summary>
public class TGPacketFishingEnd : TGPacketBase
{
    string[] corps;

    int stageid = 0;
    bool clearinfo = false;
    int dungeonid = 0;

    public TGPacketFishingEnd()
    {
        Command = "fishing_end";
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);
    }
}


/// <summary>
/// Uses a long event id and int field indexes. Its keys field_index and field_node_index contain
/// underscores that the field names lack, and it uses the shared helper keys for the supporting
/// friend.
/// </summary>
public class TGPacketFieldEventStart : TGPacketBase
{
    long fieldeventid = 0;
    int fieldindex = 0;
    int fieldnodeindex = 0;
    long FriendID = 0;
    byte helpertype = 0;

    public TGPacketFieldEventStart(long infieldeventid, int infieldindex, int infieldnodeindex, long InFriendID, byte Inhelpertype)
    {
        Command = "field_event_start";
        fieldeventid = infieldeventid;
        fieldindex = infieldindex;
        fieldnodeindex = infieldnodeindex;
        FriendID = InFriendID;
        helpertype = Inhelpertype;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("fieldeventid");
        json.Write(fieldeventid);

        json.WritePropertyName("field_index");
        json.Write(fieldindex);

        json.WritePropertyName("field_node_index");
        json.Write(fieldnodeindex);

        json.WritePropertyName("helper");
        json.Write(FriendID);

        json.WritePropertyName("helpertype");
        json.Write(helpertype);
    }
}
