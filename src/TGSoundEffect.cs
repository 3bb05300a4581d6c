/*
 * Once at Awake, sets every AudioSource on this object and its children, inactive ones included,
 * to TGSoundManager's EffectVolume whenever that manager exists.
 */
using UnityEngine;

public class TGSoundEffect : MonoBehaviour
{
	void Awake()
	{
		AudioSource[] audios = GetComponentsInChildren<AudioSource>( true );
		if( audios.Length == 0 || TGSoundManager.Instance == null )
			return;
		for( int i = 0; i < audios.Length; i++ )
		{
			audios[i].volume = TGSoundManager.Instance.EffectVolume;
		}
	}
}
