/*
 * Builds outgoing town-building requests: construct, move, remove and level up, finish timers, and
 * per-building actions such as altar stats, temple hero, hero training, item reinforcement,
 * resource gathering and tower actions. Each constructor sets Command and copies its arguments.
 * Each Encrypt runs the base Encrypt and then writes building_index or building_id plus its own
 * keys through the LitJson writer. The usestone flag takes two wire forms: the construct and
 * level-up requests write it as JSON true/false, while the complete and end requests turn it into
 * a byte and write 0 or 1.
 */
using LitJson;

/// <summary>
/// A new building is named by its int type index under "building_index". Every other packet here
/// refers to an existing building by its long id under "building_id".
/// </summary>
public class TGPacketConstructBuilding : TGPacketBase
{
    int buildingIndex = 0;
    int position = 0;
    /// <summary>
    /// The byte type limits rotate to 0–255, and it is written as a plain number.
    /// </summary>
    byte rotate = 0;
    bool usestone = false;

    public TGPacketConstructBuilding(int inBuildingIndex, int inPosition, byte inRotate, bool inusestone)
    {
        Command = "construct_building";
        buildingIndex = inBuildingIndex;
        position = inPosition;
        rotate = inRotate;
        usestone = inusestone;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_index");
        json.Write(buildingIndex);

        json.WritePropertyName("position");
        json.Write(position);

        json.WritePropertyName("rotate");
        json.Write(rotate);

        json.WritePropertyName("usestone");
        json.Write(usestone);
    }
}

public class TGPacketCompleteConstructBuilding : TGPacketBase
{
    long buildingId = 0;
    byte usestone = 0;

    public TGPacketCompleteConstructBuilding(long inbuildingId, bool inusestone)
    {
        Command = "complete_construct_building";
        buildingId = inbuildingId;
        // true becomes 1 and false becomes 0, so completing with stones sends "usestone": 1, not
        // true.
        usestone = (byte)((inusestone == false) ? 0 : 1);
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);

        json.WritePropertyName("usestone");
        json.Write(usestone);
    }
}

/// <summary>
/// Takes an existing building's id with its new position and rotation, written under the same
/// position and rotate keys as construction.
/// </summary>
public class TGPacketMoveBuilding : TGPacketBase
{
    long buildingId = 0;
    int position = 0;
    byte rotate = 0;

    public TGPacketMoveBuilding(long inBuildingId, int inPosition, byte inRotate)
    {
        Command = "move_building";
        buildingId = inBuildingId;
        position = inPosition;
        rotate = inRotate;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);

        json.WritePropertyName("position");
        json.Write(position);

        json.WritePropertyName("rotate");
        json.Write(rotate);
    }
}

public class TGPacketRemoveBuilding : TGPacketBase
{
    long buildingId = 0;

    public TGPacketRemoveBuilding(long inbuildingId)
    {
        Command = "remove_building";
        buildingId = inbuildingId;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);
    }
}

/// <summary>
/// Keeps usestone as a bool, so this request sends true/false while TGPacketCompleteLevelupBuilding
/// sends 0/1 for the same key.
/// </summary>
public class TGPacketLevelupBuilding : TGPacketBase
{
    long buildingId = 0;
    bool usestone = false;

    public TGPacketLevelupBuilding(long inbuildingId, bool inusestone)
    {
        Command = "levelup_building";
        buildingId = inbuildingId;
        usestone = inusestone;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);

        json.WritePropertyName("usestone");
        json.Write(usestone);
    }
}

public class TGPacketCompleteLevelupBuilding : TGPacketBase
{
    long buildingId = 0;
    byte usestone = 0;

    public TGPacketCompleteLevelupBuilding(long inbuildingId, bool inusestone)
    {
        Command = "complete_levelup_building";
        buildingId = inbuildingId;
        // Same bool-to-byte mapping as TGPacketCompleteConstructBuilding, so true sends
        // "usestone": 1.
        usestone = (byte)((inusestone == false) ? 0 : 1);
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);

        json.WritePropertyName("usestone");
        json.Write(usestone);
    }
}

/// <summary>
/// Sends six int stat values in order. Constructor arguments map one to one onto the keys, so
/// instat3 becomes "stat3".
/// </summary>
public class TGPacketUpdateAltar : TGPacketBase
{
    long buildingId = 0;

    int stat1 = 0;
    int stat2 = 0;
    int stat3 = 0;
    int stat4 = 0;
    int stat5 = 0;
    int stat6 = 0;

    public TGPacketUpdateAltar(long inbuildingId, int instat1, int instat2, int instat3, int instat4, int instat5, int instat6)
    {
        Command = "update_altar";
        buildingId = inbuildingId;

        stat1 = instat1;
        stat2 = instat2;
        stat3 = instat3;
        stat4 = instat4;
        stat5 = instat5;
        stat6 = instat6;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);

        json.WritePropertyName("stat1");
        json.Write(stat1);

        json.WritePropertyName("stat2");
        json.Write(stat2);

        json.WritePropertyName("stat3");
        json.Write(stat3);

        json.WritePropertyName("stat4");
        json.Write(stat4);

        json.WritePropertyName("stat5");
        json.Write(stat5);

        json.WritePropertyName("stat6");
        json.Write(stat6);
    }
}

/// <summary>
/// Sends only the altar's building id.
/// </summary>
public class TGPacketResetAltar : TGPacketBase
{
    long buildingId = 0;

    public TGPacketResetAltar(long inbuildingId)
    {
        Command = "reset_altar";
        buildingId = inbuildingId;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);
    }
}

/// <summary>
/// Pairs a building id with a long hero id under "hero_id".
/// </summary>
public class TGPacketUpdateTemple : TGPacketBase
{
    long buildingId = 0;

    long hero_id = 0;

    public TGPacketUpdateTemple(long inbuildingId, long inhero_id)
    {
        Command = "update_temple";
        buildingId = inbuildingId;

        hero_id = inhero_id;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);

        json.WritePropertyName("hero_id");
        json.Write(hero_id);
    }
}

/// <summary>
/// Opens a training run for one hero in one building. TGPacketEndTrainHero closes it with the same
/// two ids plus a 0/1 usestone.
/// </summary>
public class TGPacketBeginTrainHero : TGPacketBase
{
    long buildingId = 0;
    long heroId = 0;

    public TGPacketBeginTrainHero(long inBuildingId, long inHeroId)
    {
        Command = "begin_train_hero";
        buildingId = inBuildingId;

        heroId = inHeroId;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);

        json.WritePropertyName("hero_id");
        json.Write(heroId);
    }
}

public class TGPacketEndTrainHero : TGPacketBase
{
    long buildingId = 0;
    long heroId = 0;
    byte usestone = 0;

    public TGPacketEndTrainHero(long inBuildingId, long inHeroId, bool inusestone)
    {
        Command = "end_train_hero";
        buildingId = inBuildingId;

        heroId = inHeroId;
        // true becomes 1 and false becomes 0 before sending.
        usestone = (byte)((inusestone == false) ? 0 : 1);
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);

        json.WritePropertyName("hero_id");
        json.Write(heroId);

        json.WritePropertyName("usestone");
        json.Write(usestone);
    }
}

/// <summary>
/// Names the building and the long item id, written under "item_id". TGPacketEndReinforceItem sends
/// the same ids when finishing.
/// </summary>
public class TGPacketBeginReinforceItem : TGPacketBase
{
    long buildingId = 0;
    long itemId = 0;

    public TGPacketBeginReinforceItem(long inBuildingId, long initemId)
    {
        Command = "begin_reinforce_item";
        buildingId = inBuildingId;

        itemId = initemId;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);

        json.WritePropertyName("item_id");
        json.Write(itemId);
    }
}

public class TGPacketEndReinforceItem : TGPacketBase
{
    long buildingId = 0;
    long itemId = 0;
    byte usestone = 0;

    public TGPacketEndReinforceItem(long inBuildingId, long initemId, bool inusestone)
    {
        Command = "end_reinforce_item";
        buildingId = inBuildingId;

        itemId = initemId;
        // true becomes 1 and false becomes 0 before sending.
        usestone = (byte)((inusestone == false) ? 0 : 1);
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);

        json.WritePropertyName("item_id");
        json.Write(itemId);

        json.WritePropertyName("usestone");
        json.Write(usestone);
    }
}

/// <summary>
/// This packet and the three after it send only the building id, so the command string alone tells
/// them apart.
/// </summary>
public class TGPacketGatherResource : TGPacketBase
{
    long buildingId = 0;

    public TGPacketGatherResource(long inBuildingId)
    {
        Command = "gather_resource";
        buildingId = inBuildingId;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);
    }
}

public class TGPacketMercenaryCampGacha : TGPacketBase
{
    long buildingId = 0;

    public TGPacketMercenaryCampGacha(long inBuildingId)
    {
        Command = "mercenarycamp_gacha";
        buildingId = inBuildingId;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);
    }
}

public class TGPacketHolytowerAction : TGPacketBase
{
    long buildingId = 0;

    public TGPacketHolytowerAction(long inBuildingId)
    {
        Command = "holytower_action";
        buildingId = inBuildingId;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);
    }
}

public class TGPacketAccumHolytowerTime : TGPacketBase
{
    long buildingId = 0;

    public TGPacketAccumHolytowerTime(long inBuildingId)
    {
        Command = "accum_holytower_time";
        buildingId = inBuildingId;
    }

    public override void Encrypt(ref JsonWriter json)
    {
        base.Encrypt(ref json);

        json.WritePropertyName("building_id");
        json.Write(buildingId);
    }
}
