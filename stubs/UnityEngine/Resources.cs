// Stands in for the Unity engine: Resources and TextAsset. Resources.Load reads files under
// EngineHost.ResourcesFolder: a .txt, .xml, .bytes or .json file becomes a TextAsset; there are no other assets.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? "")) { }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }
		// the bytes read as UTF-8, without a byte order mark
		public string text
		{
			get
			{
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}
		public override string ToString() { return text; }
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Resources
	{
		static readonly string[] textKinds = { ".txt", ".xml", ".bytes", ".json" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path) || EngineHost.ResourcesFolder == null) return null;
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			string basePath = Path.Combine(EngineHost.ResourcesFolder, path.Replace('\\', '/'));
			foreach (string kind in textKinds)
			{
				string file = basePath + kind;
				if (File.Exists(file))
				{
					TextAsset asset = new TextAsset(File.ReadAllBytes(file));
					asset.name = Path.GetFileNameWithoutExtension(file);
					return asset;
				}
			}
			return null;
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest { asset = Load(path, type) };
			r.Finish();
			return r;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Finish();
			return op;
		}
	}
}
