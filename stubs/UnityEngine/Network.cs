// Stands in for the Unity engine: WWW and UnityWebRequest, real HTTP through HttpClient
// (which honours the standard HTTP proxy environment variables); an asset bundle request goes
// through Caching (AssetBundles.cs).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Runs WWW and UnityWebRequest as real HTTP requests on thread-pool tasks. Send builds the
	/// request and reads the body in 16 KB chunks, reporting progress when the length is known. It
	/// returns a Result whose error is set on an exception, a cancellation or a non-success status,
	/// and whose header names are upper-cased. The shared client is rebuilt whenever the proxy
	/// variable changes. Each wrapper reports isDone once its volatile result field is set. An
	/// asset bundle request is read from Caching by URL and version when it is there, and written
	/// to Caching after a successful download.
	/// </summary>
	internal static class Http
	{
		static HttpClient client;
		static string clientProxy;

		// The proxy variable is read at each request, as a player started with it would see it.
		internal static HttpClient Client
		{
			get
			{
				string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
				if (client == null || proxy != clientProxy)
				{
					clientProxy = proxy;
					client = new HttpClient(string.IsNullOrEmpty(proxy) ? new HttpClientHandler { UseProxy = false } : new HttpClientHandler { Proxy = new System.Net.WebProxy(proxy) });
				}
				return client;
			}
		}

		internal sealed class Result
		{
			public byte[] body = new byte[0];
			public string error;
			public Dictionary<string, string> headers = new Dictionary<string, string>();
		}

		// sends the request; the result comes back with error set on a failure or an HTTP error status
		internal static async Task<Result> Send(string method, string url, byte[] body, Dictionary<string, string> headers, Action<float> progress, CancellationToken cancel)
		{
			Result r = new Result();
			try
			{
				using (HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), url))
				{
					if (body != null)
					{
						req.Content = new ByteArrayContent(body);
						req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					}
					if (headers != null)
						foreach (KeyValuePair<string, string> h in headers)
							if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
							{
								req.Content.Headers.Remove(h.Key);
								req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
					using (HttpResponseMessage resp = await Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel).ConfigureAwait(false))
					{
						foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers) r.headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers) r.headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						long? total = resp.Content.Headers.ContentLength;
						using (System.IO.Stream s = await resp.Content.ReadAsStreamAsync(cancel).ConfigureAwait(false))
						using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
						{
							byte[] buf = new byte[16384];
							int n;
							while ((n = await s.ReadAsync(buf, 0, buf.Length, cancel).ConfigureAwait(false)) > 0)
							{
								ms.Write(buf, 0, n);
								if (total.HasValue && total.Value > 0) progress?.Invoke((float)ms.Length / total.Value);
							}
							r.body = ms.ToArray();
						}
						if (!resp.IsSuccessStatusCode) r.error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				r.error = e is OperationCanceledException ? "Request aborted" : (e.InnerException ?? e).Message;
			}
			return r;
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile Http.Result result;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Task.Run(async () => result = await Http.Send(postData != null ? "POST" : "GET", url, postData, headers, null, cancel.Token));
		}

		public bool isDone { get { return result != null; } }
		public override bool keepWaiting { get { return !isDone; } }
		public string error { get { return result?.error; } }
		public byte[] bytes { get { return result != null ? result.body : new byte[0]; } }
		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return System.Text.Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		public void Dispose() { if (!isDone) cancel.Cancel(); }
	}
}

namespace UnityEngine.Experimental.Networking
{
	public class DownloadHandler
	{
		internal byte[] m_Data = new byte[0];
		public string text { get { return System.Text.Encoding.UTF8.GetString(m_Data); } }
	}

	public class UnityWebRequest
	{
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile Http.Result result;
		float m_Progress;

		UnityWebRequest(string url, string method) { this.url = url; this.method = method; downloadHandler = new DownloadHandler(); }

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET"); }
		// the bundle at uri, from the local cache at this version or downloaded into it (the CRC is
		// not checked: every bundle here is a blank placeholder)
		public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
		{
			return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAssetBundle(version) };
		}

		readonly string url, method;
		public DownloadHandler downloadHandler { get; set; }
		public bool isDone { get { return result != null; } }
		public string error { get { return result?.error; } }
		public float downloadProgress { get { return isDone ? 1f : m_Progress; } }

		public AsyncOperation Send()
		{
			AsyncOperation op = new AsyncOperation();
			DownloadHandlerAssetBundle bundle = downloadHandler as DownloadHandlerAssetBundle;
			Task.Run(async () =>
			{
				byte[] cached = bundle != null ? Caching.Read(url, bundle.m_Version) : null;
				Http.Result r = cached != null ? new Http.Result { body = cached } : await Http.Send(method, url, null, null, p => m_Progress = p, cancel.Token);
				if (bundle != null && r.error == null)
				{
					if (cached == null) Caching.Write(url, bundle.m_Version, r.body);
					bundle.m_Opened = true;
				}
				if (downloadHandler != null) downloadHandler.m_Data = r.body;
				result = r;
				op.Finish();
			});
			return op;
		}
	}
}

namespace UnityEngine.UI
{
	// the namespace that `using UnityEngine.UI;` names in src; nothing in it is used
	internal static class UnusedNamespace { }
}
