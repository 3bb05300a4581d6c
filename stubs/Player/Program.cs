// Stands in for the Unity player: the start. It sets the game's server setting to the local server,
// starts the server stand-in on 127.0.0.1 (the code's other hosts reach it through HTTP_PROXY),
// builds the first scene, registers what each scene name the game loads builds, and runs frames,
// printing what the screens show. It also plays the user: it answers each window the way a player
// taps through it (agree to the terms, download all of the data, tap the title, enter a nickname,
// close messages).
//   dotnet run --project stubs/Player -- [--frames N] [--seconds S] [--data DIR] [--nick NAME] [--link ID:KEY]
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace Player
{
	public class Options
	{
		public int Frames = 3000;
		public double Seconds = 120;
		public string Nick = "Player1";
		public string Link;
		public string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GamePlayer");
		public string ResourcesFolder;
	}

	public static class Program
	{
		public const int ProxyPort = 19080;
		const float FrameTime = 1f / 30f;

		static int Main(string[] args)
		{
			Options o = new Options();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--frames") o.Frames = int.Parse(args[i + 1]);
				else if (args[i] == "--seconds") o.Seconds = double.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
				else if (args[i] == "--nick") o.Nick = args[i + 1];
				else if (args[i] == "--link") o.Link = args[i + 1];
				else if (args[i] == "--data") o.DataFolder = args[i + 1];
				else if (args[i] == "--resources") o.ResourcesFolder = args[i + 1];
			}
			try
			{
				Run(o);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				Console.WriteLine("[player] the server stand-in cannot listen on 127.0.0.1 (ports " + GameServer.HttpHost.LoginPort + ", "
					+ GameServer.HttpHost.GamePort + ", " + ProxyPort + "): " + e.Message);
				return 1;
			}
			return 0;
		}

		// Runs the game until the frame or time limit, or until it quits.
		public static void Run(Options o)
		{
			EngineHost.Reset();
			Scenes.Reset();
			EngineHost.ResourcesFolder = o.ResourcesFolder ?? FindResources();
			EngineHost.DataFolder = o.DataFolder;
			Directory.CreateDirectory(o.DataFolder);

			GameServer.Server server = GameServer.Server.Start(o.DataFolder, ProxyPort);
			// Every address the code names reaches the stand-in; the default proxy is set as well,
			// in case this process read the variables before.
			Environment.SetEnvironmentVariable("http_proxy", server.ProxyUrl);
			Environment.SetEnvironmentVariable("HTTP_PROXY", server.ProxyUrl);
			Environment.SetEnvironmentVariable("no_proxy", null);
			Environment.SetEnvironmentVariable("NO_PROXY", null);
			System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy(server.ProxyUrl);
			try
			{
				TGGlobal.ServerType = TGGlobal.TGServerType.LOCAL_SERVER;
				EngineHost.SceneLoaded += OnSceneLoaded;
				EngineHost.RegisterScene("TGInit", Scenes.Init);
				User user = new User(o.Nick, o.Link);
				Console.WriteLine("[scene] TGSplash (the first scene) built");
				Scenes.Splash();

				Stopwatch clock = Stopwatch.StartNew();
				for (int frame = 0; frame < o.Frames && clock.Elapsed.TotalSeconds < o.Seconds && !Application.isQuitting; frame++)
				{
					EngineHost.Frame(FrameTime);
					user.Look();
					System.Threading.Thread.Sleep(1);
				}
				Console.WriteLine("[player] stopped at " + Time.frameCount + " frames, " + clock.Elapsed.TotalSeconds.ToString("0.0") + " s");
			}
			finally
			{
				EngineHost.SceneLoaded -= OnSceneLoaded;
				server.Stop();
			}
		}

		static void OnSceneLoaded(string name)
		{
			Console.WriteLine("[scene] " + name + " loaded");
		}

		// Resources/ beside Game.csproj, found upward from the program or the working folder.
		static string FindResources()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (File.Exists(Path.Combine(d.FullName, "Game.csproj")))
						return Path.Combine(d.FullName, "Resources");
			return "Resources";
		}
	}
}
