// Stands in for the Unity engine: rendering. Plain holders that keep what is set on them and draw nothing
// (Camera, Renderer, Material, Shader, Texture, Mesh, Sprite, Light, GL, Screen, QualitySettings, SystemInfo).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { Alpha8 = 1, RGBA32 = 4 }
	public enum RenderTextureFormat { ARGB32 = 0, ARGBHalf = 2 }
	public enum FontStyle { Normal }

	public class Camera : Behaviour
	{
		static readonly List<Camera> cameras = new List<Camera>();

		public Camera() { cameras.Add(this); }

		// the first enabled camera tagged MainCamera
		public static Camera main
		{
			get
			{
				cameras.RemoveAll(c => !IsAlive(c));
				foreach (Camera c in cameras) if (c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = Color.black;
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		/// <summary>
		/// The setter ignores its value, unlike Unity, where setting aspect overrides the
		/// width-to-height ratio.
		/// </summary>
		public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } set { } }
		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; }
		}
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (orthographic) return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
			float w = clip.w != 0f ? clip.w : 1f;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(); }

		public void Render() { }
		public void RenderWithShader(Shader shader, string replacementTag) { }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		/// <summary>
		/// Any name gives a shader, made and cached on first use, unlike Unity, which returns null
		/// for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; shaders[name] = s; }
			return s;
		}
		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				int id;
				if (!ids.TryGetValue(name, out id)) { id = ids.Count + 1; ids[name] = id; }
				return id;
			}
		}
		// the name an id stands for, so a property set by name and read by id is the same property
		internal static string NameOfID(int id)
		{
			lock (ids)
				foreach (KeyValuePair<string, int> p in ids)
					if (p.Value == id) return p.Key;
			return "#" + id;
		}
		/// <summary>
		/// These global setters drop their values, while Unity keeps them for every material's
		/// shader.
		/// </summary>
		public static void SetGlobalColor(string name, Color value) { }
		public static void SetGlobalVector(string name, Vector4 value) { }
		public static void SetGlobalTexture(string name, Texture value) { }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			foreach (KeyValuePair<string, object> p in source.props) props[p.Key] = p.Value;
			name = source.name;
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		static string Key(int id) { return Shader.NameOfID(id); }
		T Get<T>(string name, T fallback) { object v; return props.TryGetValue(name, out v) && v is T t ? t : fallback; }

		/// <summary>
		/// True only after some Set call has stored that name on this material, unlike Unity, which
		/// asks the shader whether it defines the property.
		/// </summary>
		public bool HasProperty(string name) { return props.ContainsKey(name); }
		public bool HasProperty(int nameID) { return props.ContainsKey(Key(nameID)); }
		public void SetColor(string name, Color value) { props[name] = value; }
		public void SetColor(int nameID, Color value) { props[Key(nameID)] = value; }
		public Color GetColor(int nameID) { return Get(Key(nameID), Color.clear); }
		public void SetVector(string name, Vector4 value) { props[name] = value; }
		public void SetVector(int nameID, Vector4 value) { props[Key(nameID)] = value; }
		public Vector4 GetVector(int nameID) { return Get(Key(nameID), Vector4.zero); }
		public void SetFloat(string name, float value) { props[name] = value; }
		public void SetFloat(int nameID, float value) { props[Key(nameID)] = value; }
		public void SetTexture(string name, Texture value) { props[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetTextureOffset(string name, Vector2 value) { props[name + "_ST_offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST_offset", Vector2.zero); }
		public void SetTextureScale(string name, Vector2 value) { props[name + "_ST_scale"] = value; }
		public Vector2 GetTextureScale(string name) { return Get(name + "_ST_scale", Vector2.one); }
		public bool SetPass(int pass) { return true; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		static Texture2D white, black;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[Math.Max(0, width * height)];
		}

		public static Texture2D whiteTexture { get { return white ?? (white = Filled(Color.white)); } }
		public static Texture2D blackTexture { get { return black ?? (black = Filled(Color.black)); } }
		static Texture2D Filled(Color c)
		{
			Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
			for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = c;
			return t;
		}

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		/// <summary>
		/// An array of the wrong length is silently ignored, unlike Unity, which reports an error.
		/// </summary>
		public void SetPixels(Color[] colors) { if (colors.Length == pixels.Length) Array.Copy(colors, pixels, colors.Length); }
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		bool created;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		public static RenderTexture active { get; set; }
		public bool Create() { created = true; return true; }
		public bool IsCreated() { return created; }
		public void Release() { created = false; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; }
		public Rect rect { get; internal set; }
		public Rect textureRect { get { return rect; } }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv3 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public int[] triangles { get; set; } = new int[0];
		public int vertexCount { get { return vertices.Length; } }
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		public Mesh sharedMesh { get; set; }
		public Mesh mesh
		{
			// The copy is not written back to sharedMesh, unlike Unity, where sharedMesh then
			// returns the same copy.
			get { if (m_Mesh == null) m_Mesh = sharedMesh != null ? (Mesh)Instantiate(sharedMesh) : new Mesh(); return m_Mesh; }
			set { m_Mesh = value; sharedMesh = value; }
		}
	}

	public class Renderer : Component
	{
		[SerializeField] Material[] m_Shared = new Material[0];
		Material[] m_Instances;
		bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		/// <summary>
		/// Always false here, while Unity reports whether some camera renders it.
		/// </summary>
		public bool isVisible { get { return false; } }
		/// <summary>
		/// A zero-size box at the transform's position, unlike Unity, which gives the world-space
		/// bounds of what is drawn.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public int lightmapIndex { get; set; } = -1;
		public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

		public Material sharedMaterial
		{
			get { return m_Shared.Length > 0 ? m_Shared[0] : null; }
			set { m_Shared = value != null ? new[] { value } : new Material[0]; m_Instances = null; }
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])m_Shared.Clone(); }
			set { m_Shared = value != null ? (Material[])value.Clone() : new Material[0]; m_Instances = null; }
		}
		// the first use of material(s) gives this renderer its own copies
		public Material material
		{
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { sharedMaterial = value; }
		}
		public Material[] materials
		{
			get
			{
				if (m_Instances == null)
				{
					m_Instances = Array.ConvertAll(m_Shared, s => s != null ? new Material(s) : null);
					m_Shared = (Material[])m_Instances.Clone();
				}
				return (Material[])m_Instances.Clone();
			}
			set { sharedMaterials = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}

	public class LightmapData
	{
		public Texture2D lightmapFar { get; set; }
	}

	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
	}

	public static class GL
	{
		public const int LINES = 1;
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
	}

	// one fixed screen
	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; }
		/// <summary>
		/// Only the fullscreen flag is kept: width and height stay 1280 by 720, unlike Unity, which
		/// changes the resolution.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { fullScreen = fullscreen; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class QualitySettings
	{
		public static float lodBias { get; set; } = 1f;
		public static int maximumLODLevel { get; set; }
		public static int vSyncCount { get; set; } = 1;
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "PC"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		// stable for this machine
		public static string deviceUniqueIdentifier
		{
			get { return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant(); }
		}
		public static string graphicsDeviceName { get { return "None"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static bool supportsShadows { get { return false; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		/// <summary>
		/// Always true, while Unity answers from what the graphics device supports.
		/// </summary>
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
	}
}
