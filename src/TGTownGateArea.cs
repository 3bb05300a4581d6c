/*
 * Town gate trigger area; entering it sets the main character's exit direction.
 */
using UnityEngine;

public class TGTownGateArea : TGBaseTownGateArea
{
}
