using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using LitJson;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Runs the start (stubs/Player) and its file host, which serves files/ beside the program (here the
	// tests' output folder): the update's download of the release data's asset bundles.
	public class UpdateDownloadTests
	{
		static string MB(long bytes)
		{
			return (bytes / (1024.0f * 1024.0f)).ToString("0.00") + "MB";
		}

		static string Run(string data)
		{
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(log);
			try
			{
				Player.Program.Run(new Player.Options { DataFolder = data, Frames = 4000, Seconds = 90 });
			}
			finally
			{
				Console.SetOut(console);
			}
			return log.ToString();
		}

		static string DownInfo(GameObject window)
		{
			return window.transform.Find("lblDownInfo").GetComponent<UILabel>().text;
		}

		[Fact]
		public void FirstRunDownloadsAllBundlesAndARaisedVersionIsAskedForAloneAndDownloaded()
		{
			string relData = Path.Combine(AppContext.BaseDirectory, "files", "files.example", "cdn_amazon_dev", "gamefiles", "Android", "ETC_RGB4", "RelDataInfo_1.json");
			string saved = File.ReadAllText(relData);
			string data = Path.Combine(Path.GetTempPath(), "download-test-" + Guid.NewGuid().ToString("N"));
			try
			{
				JsonData release = JsonMapper.ToObject(saved);
				List<string> names = new List<string>();
				long total = 0;
				JsonData largest = null;
				foreach (JsonData bundle in release["VersionValues"])
				{
					names.Add((string)bundle["Filename"]);
					total += (int)bundle["Filesize"];
					if (largest == null || (int)bundle["Filesize"] > (int)largest["Filesize"])
						largest = bundle;
				}

				// an empty data folder: the release data lists only bundles the update names, so
				// what is needed is all of it; "all" fills the gauge and the cache, then the title
				string log = Run(data);
				Assert.Equal(Localization.Format("UIMsgFirstDownload", MB(total), MB(total)), DownInfo(TGUpdate.Instance.ConfirmRootAll));
				// the "all" gauge (three decimals) follows the bytes received
				float gauge = 0;
				foreach (Match m in Regex.Matches(log, Regex.Escape(Localization.Get("UIMsgNowDownloading")) + @" : (\d+\.\d{3})%"))
					gauge = Math.Max(gauge, float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
				Assert.True(gauge > 90f, "the download gauge reached " + gauge + "%");
				Assert.Equal(0, TGLoader.CheckAndGetDownloadFileSize(names.ToArray()));
				Assert.True(TGUpdate.Instance.IsSceneChanged);

				// one bundle's version raised on the host: the next run asks for it alone and gets it
				largest["Version"] = (int)largest["Version"] + 1;
				File.WriteAllText(relData, release.ToJson());
				Run(data);
				Assert.Equal(Localization.Format("UIMsgNeedDownload", MB((int)largest["Filesize"])), DownInfo(TGUpdate.Instance.ConfirmRoot));
				Assert.Equal(0, TGLoader.CheckAndGetDownloadFileSize(names.ToArray()));
				Assert.True(TGUpdate.Instance.IsSceneChanged);
			}
			finally
			{
				File.WriteAllText(relData, saved);
			}
		}
	}
}
