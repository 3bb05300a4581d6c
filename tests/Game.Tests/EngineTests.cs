/*
 * Checks that an auto-start shaker starts the camera shake only after its delay has passed. It
 * also checks that the shake moves the camera while it plays, and that the camera is back at its
 * starting local position when the shake ends.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class EngineTests
	{
		[Fact]
		public void CameraShakeStartsAfterItsDelayAndPutsTheCameraBack()
		{
			EngineHost.Reset();
			GameObject cam = new GameObject("Camera");
			cam.transform.localPosition = new Vector3(0f, 5f, -10f);
			TGCameraShake shake = cam.AddComponent<TGCameraShake>();
			Assert.Same(shake, TGCameraShake.Instance);

			TGCameraShakeAutoStart auto = new GameObject("Shaker").AddComponent<TGCameraShakeAutoStart>();
			auto.Delay = 0.3f;
			auto.shakeDuration = 0.3f;
			// Three 0.1 s frames add up to Delay (0.3 s) and must not start the shake yet; the
			// fourth frame is the one that starts it.
			for (int i = 0; i < 3; i++) EngineHost.Frame(0.1f);
			Assert.False(shake.IsPlaying);

			EngineHost.Frame(0.1f);
			Assert.True(shake.IsPlaying);
			bool moved = false;
			for (int i = 0; i < 40 && shake.IsPlaying; i++)
			{
				EngineHost.Frame(0.02f);
				moved |= cam.transform.localPosition != new Vector3(0f, 5f, -10f);
			}
			Assert.True(moved);
			Assert.False(shake.IsPlaying);
			Assert.Equal(new Vector3(0f, 5f, -10f), cam.transform.localPosition);
		}
	}
}
