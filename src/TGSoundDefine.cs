/// <summary>
/// Voice numbers of a hero's voice set, as the voice files name them (S###_F1_NNN).
/// </summary>
public class TGSoundDefine
{
	/// <summary>
	/// Holy town event lines, played at random from HTEvent1 to HTEvent3.
	/// </summary>
	public enum TGVoiceCategory
	{
		HTEvent1 = 31,
		HTEvent2,
		HTEvent3,
	}
}
