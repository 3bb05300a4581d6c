using UnityEngine;


/// <summary>
/// Arena battle; it uses TGBattle as it stands.
/// </summary>
[AddComponentMenu("TG/Battle/TGArena")]
class TGArena : TGBattle
{
}
