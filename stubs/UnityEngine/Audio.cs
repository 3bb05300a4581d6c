// Stands in for the Unity engine: audio and particles. Plain holders that keep their settings and make
// no sound and no particles.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get { return false; } }
		public void Play() { }
		public void PlayOneShot(AudioClip clip) { }
		public void Stop() { }
	}

	public enum ParticleSystemSimulationSpace
	{
		Local,
		World
	}

	public class ParticleSystem : Component
	{
		public ParticleSystemSimulationSpace simulationSpace { get; set; }
	}
}
