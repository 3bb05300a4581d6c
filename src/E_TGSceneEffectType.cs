/// <summary>
/// The screen effect a stage node plays while the party moves on to the next node.
/// </summary>
public enum E_TGSceneEffectType
{
	DissolveEffect,
	RadialBlurEffect,
}
