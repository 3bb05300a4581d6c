// Stands in for the person at the screen, and for the screen itself: after each frame it prints the
// label texts that changed and the windows that opened or closed, and taps through each window as a
// player does (a window is answered once it has been open for half a second). At the title it taps
// the screen, or, given a user ID and auth key, logs in through the title's account-link windows.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	class User
	{
		readonly string nick;
		readonly string[] link;
		readonly Dictionary<int, string> labels = new Dictionary<int, string>();
		readonly Dictionary<GameObject, float> openSince = new Dictionary<GameObject, float>();
		readonly HashSet<GameObject> answered = new HashSet<GameObject>();
		bool tappedTitle;

		public User(string InNick, string InLink)
		{
			nick = InNick;
			link = InLink != null ? InLink.Split(new[] { ':' }, 2) : null;
		}

		public void Look()
		{
			foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
			{
				string text = label.text ?? string.Empty;
				string seen;
				if (labels.TryGetValue(label.GetInstanceID(), out seen) && seen == text)
					continue;
				labels[label.GetInstanceID()] = text;
				if (text.Length > 0)
					Console.WriteLine("[label] " + PathOf(label.transform) + ": " + text.Replace("\n", " / "));
			}

			foreach (GameObject window in Scenes.Windows())
			{
				bool open = window && window.activeInHierarchy;
				if (open && !openSince.ContainsKey(window))
				{
					openSince[window] = Time.time;
					Console.WriteLine("[window] " + window.name + " opened");
				}
				else if (!open && openSince.Remove(window))
				{
					answered.Remove(window);
					Console.WriteLine("[window] " + window.name + " closed");
				}
				else if (open && !answered.Contains(window) && Time.time - openSince[window] >= 0.5f)
				{
					answered.Add(window);
					Answer(window);
				}
			}

			// The title takes a tap once its background does.
			GameObject background = Scenes.Object("Bg/Background");
			if (!tappedTitle && background && background.activeInHierarchy && background.GetComponent<BoxCollider>().enabled)
			{
				tappedTitle = true;
				Tap(link != null ? Scenes.Object("btnLinkAccout") : background);
			}
		}

		void Answer(GameObject window)
		{
			switch (window.name)
			{
				case "ConfirmRootTerms":
					// the last row checks every term
					UIButton[] checks = Array.FindAll(window.GetComponentsInChildren<UIButton>(true), b => b.name == "btnCheck");
					Tap(checks[checks.Length - 1].gameObject);
					Tap(Child(window, "btnOK"));
					break;
				case "ConfirmRootAll":
					// the first run's download window: all of the data
					Tap(Child(window, "btnAll"));
					break;
				case "SelPlatformRoot":
					Tap(Child(window, "btnLinkGuest"));
					break;
				case "GuestLogin":
					Console.WriteLine("[user] enters the user ID \"" + link[0] + "\" and the auth key \"" + (link.Length > 1 ? link[1] : "") + "\"");
					Child(window, "InputID").GetComponent<UIInput>().value = link[0];
					Child(window, "InputAuthKey").GetComponent<UIInput>().value = link.Length > 1 ? link[1] : "";
					Tap(Child(window, "btnLogin"));
					break;
				case "UIWnd_Naming_Popup":
					Console.WriteLine("[user] enters the nickname \"" + nick + "\"");
					Child(window, "Input_Name").GetComponent<UIInput>().value = nick;
					Tap(Child(window, "btn_Decision"));
					break;
				case "MsgRoot":
					foreach (string name in new[] { "btn_OK", "btn_RED" })
					{
						GameObject button = Child(window, name);
						if (button && button.activeInHierarchy)
							Tap(button);
					}
					break;
				default:
					Tap(Child(window, "btnOK"));
					break;
			}
		}

		static void Tap(GameObject button)
		{
			if (!button)
				return;
			Console.WriteLine("[user] taps " + PathOf(button.transform));
			button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		static GameObject Child(GameObject window, string name)
		{
			foreach (Transform t in window.GetComponentsInChildren<Transform>(true))
				if (t.name == name)
					return t.gameObject;
			return null;
		}

		static string PathOf(Transform t)
		{
			return t.parent ? t.parent.name + "/" + t.name : t.name;
		}
	}
}
