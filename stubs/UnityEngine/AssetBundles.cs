// Stands in for the Unity engine: Caching, the local cache of asset bundles by version (one real
// file a bundle name and version under EngineHost.DataFolder/Cache); DownloadHandlerAssetBundle,
// which UnityWebRequest.GetAssetBundle fills from the cache or from the download it then caches; and
// AssetBundle. The bundles here are blank placeholders (the art is not here): one opens, and holds
// no asset.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Caching
	{
		static string FileOf(string url, uint version)
		{
			return Path.Combine(EngineHost.DataFolder, "Cache", Path.GetFileName(url), version.ToString());
		}

		public static bool IsVersionCached(string url, int version) { return File.Exists(FileOf(url, (uint)version)); }

		internal static byte[] Read(string url, uint version)
		{
			string file = FileOf(url, version);
			return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}

		internal static void Write(string url, uint version, byte[] bytes)
		{
			string file = FileOf(url, version);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, bytes);
		}
	}

	// a blank placeholder: no asset is found in it, and unloading it lets go of nothing
	public class AssetBundle : Object
	{
		public Object LoadAsset(string name, Type type) { return null; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}

namespace UnityEngine.Experimental.Networking
{
	public class DownloadHandlerAssetBundle : DownloadHandler
	{
		internal readonly uint m_Version;
		internal volatile bool m_Opened;
		AssetBundle m_Bundle;

		internal DownloadHandlerAssetBundle(uint version) { m_Version = version; }

		// the bundle, once the request has it from the cache or the download
		public AssetBundle assetBundle { get { return m_Opened ? m_Bundle ?? (m_Bundle = new AssetBundle()) : null; } }
	}
}
