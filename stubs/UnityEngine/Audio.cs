// Stands in for the Unity engine: audio and particles. Plain holders that keep their settings and make
// no sound and no particles.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }
		public int samples { get; internal set; }
		public int channels { get; internal set; } = 1;
		public int frequency { get; internal set; } = 44100;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public float time { get; set; }
		public bool isPlaying { get { return false; } }
		public void Play() { }
		public void Play(ulong delay) { }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { }
		public void Pause() { }
	}

	public enum ParticleSystemSimulationSpace
	{
		Local,
		World,
		Custom
	}

	public class ParticleSystem : Component
	{
		public ParticleSystemSimulationSpace simulationSpace { get; set; }
		public bool isPlaying { get { return false; } }
		public void Play() { }
		public void Stop() { }
	}
}
