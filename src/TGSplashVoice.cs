using UnityEngine;

/// <summary>
/// Voice line played over the publisher logo on the splash screen: one of Voices, picked at random,
/// at the player's voice volume unless sound is off.
/// </summary>
public class TGSplashVoice : MonoBehaviour
{
	public AudioSource VoiceSource;
	public AudioClip[] Voices;

	public void PlaySplashVoice()
	{
		if (VoiceSource == null || Voices == null || Voices.Length == 0)
			return;

		if (TGSoundManager.Instance.IsDisableSound())
			return;

		VoiceSource.clip = Voices[Random.Range(0, Voices.Length)];
		VoiceSource.volume = TGSoundManager.Instance.VoiceVolume;
		VoiceSource.Play();
	}
}
