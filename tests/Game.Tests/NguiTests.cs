using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The game's own scripts on NGUI widgets, frame by frame: the splash and UIButton.
	public class NguiTests
	{
		static UITexture Texture(string name)
		{
			return new GameObject(name).AddComponent<UITexture>();
		}

		// The splash holds the update step off while its logos play and starts it once they are done.
		[Fact]
		public void SplashStartsTheUpdateOnlyAfterItsLogos()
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
			splash.ElrivexLogoAni = splash.ElrivexLogo.AddComponent<Animator>();
			splash.ElrivexCI = go.AddComponent<AudioSource>();
			splash.SplashVoice = new GameObject("Voice").AddComponent<TGSplashVoice>();
			go.SetActive(true);

			// the logos and their fades take 7.8 s
			for (int i = 0; i < 150; i++) EngineHost.Frame(0.05f);
			Assert.False(splash.TGUpdate.enabled);
			for (int i = 0; i < 30; i++) EngineHost.Frame(0.05f);
			Assert.True(splash.TGUpdate.enabled);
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
