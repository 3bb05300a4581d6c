/// <summary>
/// Sound table indices of battle sounds that code plays by name.
/// </summary>
public class TGSoundEnums
{
	public enum TGBattleSoundEvent
	{
		UI_Battle_Combo_Con_Click = 1503,
	}
}
