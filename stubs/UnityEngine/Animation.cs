// Stands in for the Unity engine: animation. Plain holders with no animation data: a clip or state that
// is played counts as playing until its length has passed (a clip with no data has length 0; an Animator
// state lasts 1 s), so code that waits on them goes on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; } = "";
		public string stringParameter { get; set; } = "";
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
	}

	public class AnimationClip : Object
	{
		readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

		public float length { get; set; }
		public AnimationEvent[] events
		{
			get { return m_Events.ToArray(); }
			set { m_Events.Clear(); if (value != null) m_Events.AddRange(value); }
		}
		public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
	}

	public class AnimationState
	{
		internal float startTime;
		internal bool playing;

		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public float speed { get; set; } = 1f;
		internal WrapMode wrapMode;
		public float length { get { return clip != null ? clip.length : 0f; } }
		public float time
		{
			get { return playing ? (Time.time - startTime) * speed : 0f; }
			set { startTime = Time.time - (speed != 0f ? value / speed : 0f); }
		}
		internal bool IsPlaying()
		{
			if (!playing) return false;
			if (wrapMode == WrapMode.Loop) return true;
			return time < length;
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }
		public bool isPlaying { get { return states.Exists(s => s.IsPlaying()); } }

		public AnimationState this[string name] { get { return State(name); } }

		AnimationState State(string name)
		{
			AnimationState s = states.Find(x => x.name == name);
			if (s == null && clip != null && clip.name == name) s = Add(clip, name);
			return s;
		}

		AnimationState Add(AnimationClip c, string name)
		{
			AnimationState s = new AnimationState { clip = c, name = name, wrapMode = wrapMode };
			states.Add(s);
			return s;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			Add(clip, newName);
		}
		public AnimationClip GetClip(string name) { AnimationState s = State(name); return s != null ? s.clip : null; }

		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string animation)
		{
			AnimationState s = State(animation);
			if (s == null) return false;
			foreach (AnimationState o in states) o.playing = false;
			s.playing = true;
			s.startTime = Time.time;
			return true;
		}
		/// <summary>
		/// Ignores fadeLength and switches at once through Play, unlike Unity, which blends into
		/// the new clip over fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public bool IsPlaying(string name) { AnimationState s = State(name); return s != null && s.IsPlaying(); }
		public void Stop() { foreach (AnimationState s in states) s.playing = false; }

		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
	}

	public struct AnimatorStateInfo
	{
		internal int m_Hash;
		internal float m_NormalizedTime;

		public bool IsName(string name) { return m_Hash != 0 && m_Hash == Animator.StringToHash(name); }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public int fullPathHash { get { return m_Hash; } }
	}

	public class Animator : Behaviour
	{
		int stateHash;
		float stateStart;
		bool unscaled;
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

		public Animator() { stateStart = Time.time; }

		public float speed { get; set; } = 1f;

		// fixed, so that any string gives the same number on every run
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name) { h ^= c; h *= 16777619; }
			return (int)h;
		}

		float Now { get { return unscaled ? Time.unscaledTime : Time.time; } }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			// Ignores layerIndex, and normalizedTime here is the seconds since Play times speed,
			// unlike Unity, which counts in lengths of the state, so here it reaches 1 after 1 s
			// at speed 1.
			return new AnimatorStateInfo { m_Hash = stateHash, m_NormalizedTime = (Now - stateStart) * speed };
		}

		// no controller data here: no state is known
		public bool HasState(int layerIndex, int stateID) { return false; }

		public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			stateHash = stateNameHash;
			stateStart = Now - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
		}
		public void SetTimeUpdateMode(Experimental.Director.DirectorUpdateMode mode)
		{
			float elapsed = Now - stateStart;
			unscaled = mode == Experimental.Director.DirectorUpdateMode.UnscaledGameTime;
			stateStart = Now - elapsed;
		}

		/// <summary>
		/// The value is only stored and nothing here reads it, unlike Unity, where parameters drive
		/// the controller's transitions.
		/// </summary>
		public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
	}
}

namespace UnityEngine.Experimental.Director
{
	public enum DirectorUpdateMode
	{
		UnscaledGameTime = 2
	}
}
