/*
 * Covers two paths driven by hand under EngineHost: TGLoader reading from a temporary resources
 * folder, and TGSceneManager's transition coroutine run over a few manual frames. Each test resets
 * EngineHost first and undoes its own setup in a finally block, so nothing it creates reaches the
 * next test.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The loader's missing-asset answer and a scene transition (the HTTP packets and TGAES run in
	// StartTests, against the server stand-in).
	public class PacketTests
	{
		[Fact]
		public void LoaderGivesNullForAMissingAssetSoNumberedTablesStop()
		{
			EngineHost.Reset();
			// A new GUID in the folder name means no earlier run's files can be found here.
			string folder = Path.Combine(Path.GetTempPath(), "packettests-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "Table"));
			File.WriteAllText(Path.Combine(folder, "Table", "items_1.xml"), "<Items/>");
			EngineHost.ResourcesFolder = folder;
			try
			{
				TextAsset first = TGLoader.Load("Table/items_1", "txt") as TextAsset;
				Assert.Equal("<Items/>", first.text);
				// items_2 has no file, so the loader answers null, which is what ends a walk over
				// numbered tables at the first gap.
				Assert.Null(TGLoader.Load("Table/items_2", "txt"));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void SceneTransitionLoadsTheSceneByNameAndTellsListenersFirst()
		{
			EngineHost.Reset();
			List<string> seen = new List<string>();
			EngineHost.RegisterScene("TGHolyTown", () => seen.Add("scene TGHolyTown"));
			TGSceneManager.SceneChangeCallback listener = scene => seen.Add("start " + scene);
			TGSceneManager.OnSceneChangeStart += listener;
			try
			{
				TGSceneManager manager = new GameObject("scenes").AddComponent<TGSceneManager>();
				manager.StartCoroutine(manager.StartSceneTransition(TGSceneManager.TGScene.TG_HOLYTOWN));
				for (int i = 0; i < 5; i++)
					EngineHost.Frame(0.02f);

				// The order is the point: the OnSceneChangeStart listener runs before the scene
				// registered as TGHolyTown is loaded.
				Assert.Equal(new[] { "start TG_HOLYTOWN", "scene TGHolyTown" }, seen);
				Assert.Equal(TGSceneManager.TGScene.TG_HOLYTOWN, manager.GetCurrentScene());
				Assert.Equal(TGSceneManager.TGScene.TG_START, manager.PrevScene);
				Assert.False(manager.NowChangingScene);
			}
			finally
			{
				// OnSceneChangeStart is static, so a listener left attached would fire in later
				// tests.
				TGSceneManager.OnSceneChangeStart -= listener;
			}
		}
	}
}
