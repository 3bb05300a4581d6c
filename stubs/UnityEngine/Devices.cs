// Stands in for the Unity engine: input and devices. Plain holders: no keys are pressed, there are no
// touches, no movie plays, and there is no Java VM (calls return nothing).
using System;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	public enum IMECompositionMode
	{
		Auto,
		On,
		Off
	}

	public static class Input
	{
		public static IMECompositionMode imeCompositionMode { get; set; }

		public static bool GetKeyUp(KeyCode key) { return false; }
	}

	public enum FullScreenMovieControlMode
	{
		Full,
		Minimal,
		CancelOnInput,
		Hidden
	}

	public static class Handheld
	{
		// no movie player here: the movie is over at once
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) { return false; }
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }

		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return default(T); }
		public T Get<T>(string fieldName) { return default(T); }
		public void Set<T>(string fieldName, T val) { }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
