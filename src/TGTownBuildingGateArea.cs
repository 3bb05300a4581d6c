/*
 * Gate area type with no members of its own; TGTownBuildingInside finds its gates by this type.
 */
using UnityEngine;

public class TGTownBuildingGateArea : TGBaseTownGateArea
{
}
