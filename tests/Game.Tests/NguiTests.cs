using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The NGUI stand-in (stubs/NGUI) as the game's own code drives it, frame by frame.
	public class NguiTests
	{
		static UITexture Texture(string name)
		{
			return new GameObject(name).AddComponent<UITexture>();
		}

		[Fact]
		public void SplashFadesTheLogoInAndTheTweenRunsItsFinishedDelegate()
		{
			EngineHost.Reset();
			new GameObject("Quality").AddComponent<TGQualitySelector>();
			GameObject update = new GameObject("Update");
			update.SetActive(false);

			GameObject go = new GameObject("Splash");
			go.SetActive(false);
			TGSplash splash = go.AddComponent<TGSplash>();
			splash.TGUpdate = update.AddComponent<TGUpdate>();
			splash.TORVATRALogo = Texture("Logo");
			splash.DMMBG = Texture("DMMBG");
			splash.ElrivexBG = Texture("ElrivexBG");
			splash.ElrivexLogo = new GameObject("ElrivexLogo");
			splash.SplashVoice = new GameObject("Voice").AddComponent<TGSplashVoice>();
			go.SetActive(true);

			// after the splash's first 0.1 s wait it begins the logo's fade-in (0 to 1 over 1 s)
			for (int i = 0; i < 4; i++) EngineHost.Frame(0.05f);
			TweenAlpha tween = splash.TORVATRALogo.GetComponent<TweenAlpha>();
			Assert.NotNull(tween);
			bool finished = false;
			EventDelegate.Add(tween.onFinished, () => finished = true);

			for (int i = 0; i < 10; i++) EngineHost.Frame(0.05f);
			Assert.InRange(splash.TORVATRALogo.alpha, 0.3f, 0.7f);
			Assert.False(finished);

			for (int i = 0; i < 14; i++) EngineHost.Frame(0.05f);
			Assert.True(finished);
			Assert.Equal(1f, splash.TORVATRALogo.alpha);
			Assert.False(tween.enabled);
		}

		[Fact]
		public void ButtonClickRunsItsOnClickAndIgnoresClicksUntilTheDelayHasPassed()
		{
			EngineHost.Reset();
			GameObject go = new GameObject("Button");
			go.AddComponent<BoxCollider>();
			UIButton button = go.AddComponent<UIButton>();
			button.IsSoundEditor = false;
			int clicks = 0;
			EventDelegate.Set(button.onClick, () => clicks++);
			EngineHost.Frame(0.02f);

			go.SendMessage("OnClick");
			Assert.Equal(1, clicks);

			// a second tap inside ButtonDelay (0.3 s) does nothing
			go.SendMessage("OnClick");
			Assert.Equal(1, clicks);

			for (int i = 0; i < 20; i++) EngineHost.Frame(0.02f);
			go.SendMessage("OnClick");
			Assert.Equal(2, clicks);
		}
	}
}
