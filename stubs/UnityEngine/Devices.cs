// Stands in for the Unity engine: input and devices. Plain holders: no keys are pressed, there are no
// touches, no movie plays, and there is no Java VM: a call on a Java object fails (it throws), a
// static call does nothing, and a call or field read that asks Java for a value gets nothing back.
using System;

namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27
	}

	public enum IMECompositionMode
	{
		Auto,
		On
	}

	public static class Input
	{
		public static IMECompositionMode imeCompositionMode { get; set; }

		public static bool GetKeyUp(KeyCode key) { return false; }
	}

	public enum FullScreenMovieControlMode
	{
		CancelOnInput = 2
	}

	public static class Handheld
	{
		// no movie player here: the movie is over at once
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) { return false; }
	}

	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args) { }

		// There is no Java runtime behind the object, so a call whose answer would come back later
		// (a sign-in request) fails at once, through the caller's own error path; the getters
		// answer with nothing (not signed in).
		public void Call(string methodName, params object[] args) { throw new System.NotSupportedException("no Java runtime: " + methodName); }
		public T Call<T>(string methodName, params object[] args) { return default(T); }
		public void CallStatic(string methodName, params object[] args) { }
		public T GetStatic<T>(string fieldName) { return default(T); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
