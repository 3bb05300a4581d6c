// Stands in for UniRx's main-thread dispatcher, the hidden component whose Update message runs
// what Scheduler.MainThread queued. It is created on first use, kept across scene loads, and
// made again if the engine has destroyed it (with it go the actions it still held).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx.Triggers
{
	internal class MainThreadDispatcher : MonoBehaviour
	{
		class Item
		{
			public float Due;
			public Action Action;
		}

		static MainThreadDispatcher instance;

		readonly List<Item> queue = new List<Item>();

		/// <summary>
		/// Runs action at the first frame update at least dueTime after now; disposing the
		/// result first keeps it from running.
		/// </summary>
		public static IDisposable Post(TimeSpan dueTime, Action action)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("MainThreadDispatcher");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<MainThreadDispatcher>();
			}
			Item item = new Item { Due = Time.realtimeSinceStartup + (float)dueTime.TotalSeconds, Action = action };
			List<Item> queue = instance.queue;
			queue.Add(item);
			return Disposable.Create(() => queue.Remove(item));
		}

		void Update()
		{
			// What the actions queue now waits for the next frame.
			float now = Time.realtimeSinceStartup;
			foreach (Item item in queue.ToArray())
			{
				if (item.Due <= now && queue.Remove(item))
				{
					item.Action();
				}
			}
		}
	}
}
