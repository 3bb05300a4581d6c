// Stands in for the game's servers as a whole: starts the HTTP hosts (login, game, notice and
// file hosts through the proxy port) and the chat host on 127.0.0.1. The Player starts it in its
// own process; `dotnet run --project stubs/GameServer -- <data folder> [proxy port]` runs it alone.
using System;
using System.IO;

namespace GameServer
{
	public class Server
	{
		public HttpHost Http;
		public ChatHost Chat;

		public string ProxyUrl { get { return "http://127.0.0.1:" + Http.ProxyPort; } }

		public static Server Start(string InDataFolder, int InProxyPort)
		{
			Directory.CreateDirectory(InDataFolder);
			Server server = new Server();
			Commands commands = new Commands(InDataFolder);
			server.Chat = new ChatHost();
			commands.ChatPort = server.Chat.Start();
			server.Http = new HttpHost(commands, Path.Combine(AppContext.BaseDirectory, "files"));
			server.Http.Start(InProxyPort);
			return server;
		}

		public void Stop()
		{
			Http.Stop();
			Chat.Stop();
		}

		static void Main(string[] args)
		{
			string dataFolder = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "data");
			Server server = Start(dataFolder, args.Length > 1 ? int.Parse(args[1]) : 19080);
			Console.WriteLine("[server] login 127.0.0.1:" + HttpHost.LoginPort + ", game 127.0.0.1:" + HttpHost.GamePort
				+ ", proxy " + server.ProxyUrl + ", chat 127.0.0.1:" + server.Chat.Port + "; data in " + dataFolder);
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}
	}
}
