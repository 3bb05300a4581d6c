using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Plays the game's sound: one BGM source, one effect source, one voice source and named channels
/// (ADV voice, cinematic sound ...). Sounds are TGSoundsTable rows under Sound/SoundEffects, BGMs
/// TGBgmsTable rows under Sound/BGM and voices hero voice files under Sound/Voice, loaded through
/// TGLoader. The three volumes are the player's settings, kept in PlayerPrefs.
/// </summary>
public class TGSoundManager : MonoBehaviour
{
	/// <summary>
	/// Voice numbers of a hero's voice set that code plays by name.
	/// </summary>
	public enum VoiceTypes
	{
		Status = 20,
	}

	/// <summary>
	/// Sound table indices of the attribute sounds played with a skill cut-in.
	/// </summary>
	public enum SkillSoundEffect
	{
		Fire = 1071,
		Earth = 1072,
		Light = 1073,
	}

	const string SoundPath = "Sound/SoundEffects/";
	const string BGMPath = "Sound/BGM/";
	const string VoicePath = "Sound/Voice/";

	static TGSoundManager s_Instance;

	/// <summary>
	/// The one sound manager; made on first use and kept across scenes.
	/// </summary>
	public static TGSoundManager Instance
	{
		get
		{
			if (s_Instance == null)
			{
				GameObject go = new GameObject("TGSoundManager");
				DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<TGSoundManager>();
			}
			return s_Instance;
		}
	}

	public AudioSource BGMSound;
	public AudioSource EffectSound;
	public AudioSource VoiceSound;

	/// <summary>
	/// Off while an event has turned the default BGM off; PlayDefaultBGM then plays nothing.
	/// </summary>
	[System.NonSerialized]
	public bool DegaultBGMOn = true;

	Dictionary<string, AudioSource> Channels = new Dictionary<string, AudioSource>();
	Dictionary<string, AudioClip> PreLoadedSounds = new Dictionary<string, AudioClip>();
	Dictionary<string, AudioClip> PreLoadedVoices = new Dictionary<string, AudioClip>();
	int CurrentBGM = -1;

	float m_BGMVolume;
	float m_EffectVolume;
	float m_VoiceVolume;

	void Awake()
	{
		s_Instance = this;

		m_BGMVolume = PlayerPrefs.GetFloat("BGMVolume", 0.5f);
		m_EffectVolume = PlayerPrefs.GetFloat("EffectVolume", 0.2f);
		m_VoiceVolume = PlayerPrefs.GetFloat("VoiceVolume", 0.5f);

		if (BGMSound == null) BGMSound = gameObject.AddComponent<AudioSource>();
		if (EffectSound == null) EffectSound = gameObject.AddComponent<AudioSource>();
		if (VoiceSound == null) VoiceSound = gameObject.AddComponent<AudioSource>();

		BGMSound.loop = true;
		BGMSound.volume = m_BGMVolume;
		EffectSound.volume = m_EffectVolume;
		VoiceSound.volume = m_VoiceVolume;
	}

	void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}

	public float BGMVolume
	{
		get { return m_BGMVolume; }
		set
		{
			m_BGMVolume = Mathf.Clamp01(value);
			PlayerPrefs.SetFloat("BGMVolume", m_BGMVolume);
			BGMSound.volume = m_BGMVolume;
		}
	}

	public float EffectVolume
	{
		get { return m_EffectVolume; }
		set
		{
			m_EffectVolume = Mathf.Clamp01(value);
			PlayerPrefs.SetFloat("EffectVolume", m_EffectVolume);
			EffectSound.volume = m_EffectVolume;
		}
	}

	public float VoiceVolume
	{
		get { return m_VoiceVolume; }
		set
		{
			m_VoiceVolume = Mathf.Clamp01(value);
			PlayerPrefs.SetFloat("VoiceVolume", m_VoiceVolume);
			VoiceSound.volume = m_VoiceVolume;
		}
	}

	/// <summary>
	/// Sound is off when the player has turned every volume down to zero.
	/// </summary>
	public bool IsDisableSound()
	{
		return m_BGMVolume <= 0f && m_EffectVolume <= 0f && m_VoiceVolume <= 0f;
	}

	#region BGM
	public void ChangeBGM(int InBGMIndex)
	{
		// The tables load in the init scene; before that (the splash) there is no BGM to play.
		if (TGBgmsTable.Instance == null)
			return;

		TGBgmsTable.BGM bgm = TGBgmsTable.Instance.GetBGM(InBGMIndex);
		if (bgm == null)
			return;

		// The same BGM keeps playing rather than starting over.
		if (CurrentBGM == InBGMIndex && BGMSound.clip != null)
			return;

		CurrentBGM = InBGMIndex;
		BGMSound.Stop();
		BGMSound.clip = GetClip(BGMPath + bgm.Resource);
		BGMSound.volume = m_BGMVolume;
		if (BGMSound.clip != null)
			BGMSound.Play();
	}

	public void ChangeLoginBGM()
	{
		ChangeBGM(TGGlobal.BGMLogin);
	}

	/// <summary>
	/// Plays the BGM that belongs to the current scene: the home, holy town and login BGMs of
	/// TGGlobal, the field's or the town's own BGM. Nothing plays while DegaultBGMOn is off.
	/// </summary>
	public void PlayDefaultBGM()
	{
		if (DegaultBGMOn == false)
		{
			BGMSound.Stop();
			CurrentBGM = -1;
			return;
		}

		TGSceneManager.TGScene scene = TGSceneManager.Instance != null ? TGSceneManager.Instance.GetCurrentScene() : TGSceneManager.TGScene.TG_HOME;
		switch (scene)
		{
			case TGSceneManager.TGScene.TG_START:
				ChangeBGM(TGGlobal.BGMLogin);
				break;
			case TGSceneManager.TGScene.TG_HOLYTOWN:
				ChangeBGM(TGGlobal.BGMHolyTown);
				break;
			case TGSceneManager.TGScene.TG_FIELD:
				TGFieldsTable.Field field = TGFieldsTable.Instance.GetField(TGMasterLocationInfo.Instance.CurFieldIndex);
				if (field != null)
					ChangeBGM(field.BGM);
				break;
			case TGSceneManager.TGScene.TG_TOWN:
				TGTownsTable.Town town = TGTownsTable.Instance.GetTown(TGMasterLocationInfo.Instance.CurFieldNodeIndex);
				if (town != null)
					ChangeBGM(town.BGM);
				break;
			default:
				ChangeBGM(TGGlobal.BGMHome);
				break;
		}
	}
	#endregion

	#region Sound effects
	/// <summary>
	/// The clip at InPath: preloaded, else loaded now; null when there is none.
	/// </summary>
	AudioClip GetClip(string InPath)
	{
		AudioClip clip;
		if (PreLoadedSounds.TryGetValue(InPath, out clip) || PreLoadedVoices.TryGetValue(InPath, out clip))
			return clip;

		return TGLoader.Load(InPath, "adc") as AudioClip;
	}

	/// <summary>
	/// Plays a sound of the sound table on the effect source: overlapping the one that plays when
	/// InOverlap is set, else in its place.
	/// </summary>
	public void PlaySound(int InSoundIndex, bool InOverlap)
	{
		// Before the init scene loads the tables (the update screen's buttons) there is no sound.
		if (TGSoundsTable.Instance == null)
			return;

		string resource = TGUtil.GetSoundResource(InSoundIndex);
		if (string.IsNullOrEmpty(resource))
			return;

		AudioClip clip = GetClip(SoundPath + resource);
		if (clip == null)
			return;

		EffectSound.volume = m_EffectVolume;
		if (InOverlap)
		{
			EffectSound.PlayOneShot(clip);
		}
		else
		{
			EffectSound.Stop();
			EffectSound.clip = clip;
			EffectSound.Play();
		}
	}

	/// <summary>
	/// Plays a sound of the sound table on the named channel, stopping what that channel played,
	/// and gives the clip back (null when there is none).
	/// </summary>
	public AudioClip PlaySound(string InChannel, int InSoundIndex)
	{
		if (TGSoundsTable.Instance == null)
			return null;

		string resource = TGUtil.GetSoundResource(InSoundIndex);
		if (string.IsNullOrEmpty(resource))
			return null;

		return PlaySound(InChannel, SoundPath + resource);
	}

	/// <summary>
	/// Plays the clip at InPath (a resource path, or a name under Sound/SoundEffects) on the named
	/// channel and gives it back.
	/// </summary>
	public AudioClip PlaySound(string InChannel, string InPath)
	{
		if (string.IsNullOrEmpty(InPath))
			return null;

		if (InPath.StartsWith("Sound/") == false)
			InPath = SoundPath + InPath;

		AudioSource source = GetChannel(InChannel);
		AudioClip clip = GetClip(InPath);

		source.Stop();
		source.clip = clip;
		source.volume = m_EffectVolume;
		if (clip != null)
			source.Play();
		return clip;
	}

	public void StopSound(string InChannel)
	{
		AudioSource source;
		if (Channels.TryGetValue(InChannel, out source))
			source.Stop();
	}

	AudioSource GetChannel(string InChannel)
	{
		AudioSource source;
		if (!Channels.TryGetValue(InChannel, out source))
		{
			source = gameObject.AddComponent<AudioSource>();
			Channels.Add(InChannel, source);
		}
		return source;
	}

	/// <summary>
	/// Plays a battle sound of the sound table; it overlaps whatever else plays.
	/// </summary>
	public void PlayBattleSound(int InSoundIndex)
	{
		if (InSoundIndex == -1)
			return;

		PlaySound(InSoundIndex, true);
	}

	public void PlayBattleSound(TGSoundEnums.TGBattleSoundEvent InEvent)
	{
		PlayBattleSound((int)InEvent);
	}

	/// <summary>
	/// Loads a clip ahead of its first play, so a battle does not wait for it.
	/// </summary>
	public IEnumerator PreLoadSound(string InPath)
	{
		if (string.IsNullOrEmpty(InPath) || InPath.EndsWith("/") || PreLoadedSounds.ContainsKey(InPath))
			yield break;

		yield return StartCoroutine(TGLoader.LoadAsync(InPath, "adc", TGLoader.AssetType.VOLITILE));

		AudioClip clip = TGLoader.Load(InPath, "adc") as AudioClip;
		if (clip != null)
			PreLoadedSounds[InPath] = clip;
	}

	public void ClearPreLoadSound()
	{
		PreLoadedSounds.Clear();
	}
	#endregion

	#region Voice
	/// <summary>
	/// Voice file of a hero: "VVV_File/SVVV_F1_NNN", VVV the hero's VoicePass, File its VoiceFile
	/// and NNN the voice number. Null when the hero has no voice.
	/// </summary>
	string GetVoiceName(int InCharacterIndex, int InVoiceID)
	{
		TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter(InCharacterIndex);
		if (character == null || string.IsNullOrEmpty(character.VoiceFile))
			return null;

		return string.Format("{0}_{1}/S{2}_F1_{3}", character.VoicePass.ToString("000"), character.VoiceFile, character.VoicePass.ToString("000"), InVoiceID.ToString("000"));
	}

	public void PlayVoice(int InCharacterIndex, int InVoiceID)
	{
		string name = GetVoiceName(InCharacterIndex, InVoiceID);
		if (name != null)
			PlayVoice(name, InVoiceID);
	}

	/// <summary>
	/// Plays the voice file InVoiceName (under Sound/Voice) on the voice source, in place of the
	/// voice that plays.
	/// </summary>
	public void PlayVoice(string InVoiceName, int InVoiceID)
	{
		AudioClip clip = GetClip(VoicePath + InVoiceName);
		if (clip == null)
			return;

		VoiceSound.Stop();
		VoiceSound.clip = clip;
		VoiceSound.volume = m_VoiceVolume;
		VoiceSound.Play();
	}

	/// <summary>
	/// Battle voice: with InDamping set it does not cut into a voice that is playing.
	/// </summary>
	public void PlayVoices(int InCharacterIndex, int InVoiceID, bool InDamping)
	{
		if (InDamping && VoiceSound.isPlaying)
			return;

		PlayVoice(InCharacterIndex, InVoiceID);
	}

	public void StopVoice()
	{
		VoiceSound.Stop();
	}

	/// <summary>
	/// Loads a voice clip ahead of its play; the first of a set (InClear) drops the voices loaded
	/// before.
	/// </summary>
	public IEnumerator PreLoadVoice(string InPath, bool InClear)
	{
		if (InClear)
			PreLoadedVoices.Clear();

		if (PreLoadedVoices.ContainsKey(InPath))
			yield break;

		yield return StartCoroutine(TGLoader.LoadAsync(InPath, "adc", TGLoader.AssetType.VOLITILE));

		AudioClip clip = TGLoader.Load(InPath, "adc") as AudioClip;
		if (clip != null)
			PreLoadedVoices[InPath] = clip;
	}

	/// <summary>
	/// A voice number from InMin to InMax, both included.
	/// </summary>
	public int GetRandomVoiceID(int InMin, int InMax)
	{
		return Random.Range(InMin, InMax + 1);
	}

	/// <summary>
	/// Character index of the party leader (its base character with InBase), or -1 for no leader.
	/// </summary>
	public int GetLeaderHeroID(int InParty, bool InBase = false)
	{
		TGMasterInfos.PartyInfo party = TGMasterInfos.Instance.GetPartyInfo(InParty);
		if (party == null || !party.IsLeaderValid())
			return -1;

		return GetHeroCharacterID(party.PartyMembers[party.Leader], InBase);
	}

	/// <summary>
	/// Character index of a member of the party picked at random, or -1 for an empty party.
	/// </summary>
	public int GetRandomPartyHeroID(int InParty)
	{
		TGMasterInfos.PartyInfo party = TGMasterInfos.Instance.GetPartyInfo(InParty);
		if (party == null)
			return -1;

		List<long> members = new List<long>();
		for (int i = 0; i < party.PartyMembers.Length; i++)
		{
			if (party.PartyMembers[i] != 0)
				members.Add(party.PartyMembers[i]);
		}

		if (members.Count == 0)
			return -1;

		return GetHeroCharacterID(members[Random.Range(0, members.Count)], false);
	}

	int GetHeroCharacterID(long InHeroID, bool InBase)
	{
		TGHeroes.TGHeroSlot hero = TGHeroes.Instance.GetHero(InHeroID);
		if (hero == null || hero.CharacterInfo == null)
			return -1;

		return InBase ? hero.CharacterInfo.Table.Base : hero.CharacterInfo.CharacterID;
	}
	#endregion
}
