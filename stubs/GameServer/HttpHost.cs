// Stands in for the game's HTTP hosts: the login server (port 19000), the game server (port 10100)
// and, through the HTTP proxy port that the start names in HTTP_PROXY, the notice and file hosts
// of RalnoNorInterface. One loopback listener per port; each request is answered by host and path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
	public class HttpHost
	{
		public const int LoginPort = 19000;
		public const int GamePort = 10100;

		readonly Commands commands;
		readonly string filesFolder;
		readonly List<TcpListener> listeners = new List<TcpListener>();
		readonly List<TcpClient> clients = new List<TcpClient>();

		public int ProxyPort { get; private set; }

		public HttpHost(Commands InCommands, string InFilesFolder)
		{
			commands = InCommands;
			filesFolder = InFilesFolder;
		}

		public void Start(int InProxyPort)
		{
			Listen(LoginPort);
			Listen(GamePort);
			ProxyPort = Listen(InProxyPort);
		}

		public void Stop()
		{
			foreach (TcpListener listener in listeners)
				listener.Stop();
			lock (clients)
				foreach (TcpClient client in clients)
					client.Close();
		}

		int Listen(int port)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			listeners.Add(listener);
			new Thread(() => Accept(listener)) { IsBackground = true }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		void Accept(TcpListener listener)
		{
			while (true)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); }
				catch (SocketException) { return; }
				catch (ObjectDisposedException) { return; }
				int port = ((IPEndPoint)listener.LocalEndpoint).Port;
				new Thread(() => Serve(client, port)) { IsBackground = true }.Start();
			}
		}

		void Serve(TcpClient client, int port)
		{
			lock (clients)
				clients.Add(client);
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					while (ServeOne(stream, port)) { }
				}
				catch (IOException) { }
				catch (SocketException) { }
				catch (ObjectDisposedException) { }
				catch (Exception e)
				{
					Console.WriteLine("[server] request dropped: " + e.Message);
				}
				finally
				{
					lock (clients)
						clients.Remove(client);
				}
			}
		}

		// One request on a kept-alive connection; false when the client has closed it.
		bool ServeOne(Stream stream, int port)
		{
			string requestLine = ReadLine(stream);
			if (string.IsNullOrEmpty(requestLine))
				return false;
			string[] parts = requestLine.Split(' ');
			string method = parts[0];
			string target = parts.Length > 1 ? parts[1] : "/";

			Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (string line = ReadLine(stream); !string.IsNullOrEmpty(line); line = ReadLine(stream))
			{
				int colon = line.IndexOf(':');
				if (colon > 0)
					headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
			}

			byte[] body = new byte[0];
			string length;
			if (headers.TryGetValue("Content-Length", out length))
			{
				body = new byte[int.Parse(length)];
				int read = 0;
				while (read < body.Length)
				{
					int n = stream.Read(body, read, body.Length - read);
					if (n <= 0)
						return false;
					read += n;
				}
			}

			// A proxied request names the whole URL; a direct one names the path and the Host header.
			string host;
			headers.TryGetValue("Host", out host);
			Uri uri = target.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
				? new Uri(target)
				: new Uri("http://" + (host ?? "127.0.0.1:" + port) + target);

			int status = 200;
			string contentType = "application/octet-stream";
			byte[] answer;
			bool loopback = uri.Host == "127.0.0.1" || uri.Host == "localhost";
			if (loopback && uri.Port == LoginPort && method == "POST")
			{
				answer = Encoding.UTF8.GetBytes(commands.AnswerLogin(Encoding.UTF8.GetString(body)));
				contentType = "text/plain; charset=utf-8";
			}
			else if (loopback && uri.Port == GamePort && method == "POST")
			{
				answer = Encoding.UTF8.GetBytes(commands.AnswerGame(Encoding.UTF8.GetString(body)));
				contentType = "text/plain; charset=utf-8";
			}
			else
			{
				answer = ReadHostedFile(uri);
				if (answer == null)
				{
					status = 404;
					answer = Encoding.UTF8.GetBytes("not found");
				}
			}
			if (!loopback)
				Console.WriteLine("[server] " + method + " " + uri.GetLeftPart(UriPartial.Path) + " -> " + status);

			string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\n"
				+ "Content-Type: " + contentType + "\r\n"
				+ "Content-Length: " + answer.Length + "\r\n"
				+ "Connection: keep-alive\r\n\r\n";
			byte[] headBytes = Encoding.ASCII.GetBytes(head);
			stream.Write(headBytes, 0, headBytes.Length);
			if (method != "HEAD")
				stream.Write(answer, 0, answer.Length);
			stream.Flush();
			return true;
		}

		// The notice and file hosts serve what is stored under files/<host>/<path>.
		byte[] ReadHostedFile(Uri uri)
		{
			string relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
			string root = Path.GetFullPath(Path.Combine(filesFolder, uri.Host));
			string path = Path.GetFullPath(Path.Combine(root, relative));
			if (!path.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(path))
				return null;
			return File.ReadAllBytes(path);
		}

		static string ReadLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			while (true)
			{
				int b = stream.ReadByte();
				if (b < 0)
					return line.Length == 0 ? null : line.ToString();
				if (b == '\n')
					return line.ToString().TrimEnd('\r');
				line.Append((char)b);
			}
		}
	}
}
