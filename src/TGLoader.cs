using UnityEngine;
using UnityEngine.Experimental.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Loads the game's assets by path and kind ("txt" text, "prf" prefab, "tex" texture, "adc" audio
/// clip, "ani" animation, "sce" scene). The release data of the asset version (a TGRelDataInfo from
/// the first of ServerURLs) names the asset bundle that holds an asset path, and each bundle's size
/// and version; a bundle is opened from the local cache at that version, or downloaded into it
/// first. An asset its bundle does not hold is read from Resources. Loaded assets are kept by path in
/// one of three sets (AssetType): PERMANENT for the whole run, VOLITILE until the next scene drops
/// them, LOADINGIMG for the loading screen's images. A missing asset comes back null.
/// </summary>
public class TGLoader : MonoBehaviour
{
	public enum AssetType
	{
		PERMANENT,
		VOLITILE,
		LOADINGIMG,
	}

	public delegate void LoadingCallback(float progress);

	static TGLoader s_Instance;

	/// <summary>
	/// The one loader; made on first use and kept across scenes.
	/// </summary>
	public static TGLoader Instance
	{
		get
		{
			if (s_Instance == null)
			{
				GameObject go = new GameObject("TGLoader");
				DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<TGLoader>();
			}
			return s_Instance;
		}
	}

	/// <summary>
	/// The request of the download under way (a UnityWebRequest), for progress gauges.
	/// </summary>
	public static WeakReference curWWW = new WeakReference(null);

	static Dictionary<AssetType, Dictionary<string, UnityEngine.Object>> Assets = new Dictionary<AssetType, Dictionary<string, UnityEngine.Object>>();
	static Dictionary<string, UnityEngine.Object> GlobalResources = new Dictionary<string, UnityEngine.Object>();
	static HashSet<long> LoadedPartyChars = new HashSet<long>();

	[NonSerialized] public List<string> ServerURLs = new List<string>();
	[NonSerialized] public string BuildTarget = "Android";
	[NonSerialized] public string TextureType = string.Empty;
	[NonSerialized] public bool bDownload;
	[NonSerialized] public bool IsTutorial;
	TGRelDataInfo RelData;

	void Awake()
	{
		s_Instance = this;
	}

	void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}

	#region Load
	static string Key(string InPath, string InExt)
	{
		return InPath + "." + InExt;
	}

	static Type AssetKind(string InExt)
	{
		switch (InExt)
		{
			case "txt": return typeof(TextAsset);
			case "prf": return typeof(GameObject);
			case "tex": return typeof(Texture);
			case "adc": return typeof(AudioClip);
			case "ani": return typeof(AnimationClip);
			default: return typeof(UnityEngine.Object);
		}
	}

	static UnityEngine.Object Find(string InKey)
	{
		UnityEngine.Object asset;
		foreach (Dictionary<string, UnityEngine.Object> set in Assets.Values)
		{
			if (set.TryGetValue(InKey, out asset) && asset != null)
				return asset;
		}
		if (GlobalResources.TryGetValue(InKey, out asset) && asset != null)
			return asset;
		return null;
	}

	static void Keep(AssetType InType, string InKey, UnityEngine.Object InAsset)
	{
		Dictionary<string, UnityEngine.Object> set;
		if (!Assets.TryGetValue(InType, out set))
		{
			set = new Dictionary<string, UnityEngine.Object>();
			Assets.Add(InType, set);
		}
		set[InKey] = InAsset;
	}

	/// <summary>
	/// The asset at InPath of kind InExt: one loaded before, else read from Resources; null when
	/// there is none.
	/// </summary>
	public static UnityEngine.Object Load(string InPath, string InExt = "tex")
	{
		if (string.IsNullOrEmpty(InPath))
			return null;

		UnityEngine.Object asset = Find(Key(InPath, InExt));
		if (asset != null)
			return asset;

		return Resources.Load(InPath, AssetKind(InExt));
	}

	/// <summary>
	/// Loads the asset at InPath into the InType set and reports progress to InCallback: from its
	/// bundle when the release data names one (downloaded first when it is not cached; InDownload
	/// shows that download in curWWW), else from Resources.
	/// </summary>
	public static IEnumerator LoadAsync(string InPath, string InExt, AssetType InType = AssetType.VOLITILE, LoadingCallback InCallback = null, bool InDownload = false)
	{
		string key = Key(InPath, InExt);
		UnityEngine.Object asset = Find(key);

		TGRelDataInfo.TGAssetBundleInfo bundle = asset == null ? BundleOf(InPath) : null;
		if (bundle != null)
		{
			yield return LoadBundle(bundle, InCallback, InDownload, opened =>
			{
				asset = opened.LoadAsset(System.IO.Path.GetFileName(InPath), AssetKind(InExt));
				opened.Unload(false);
			});
		}

		if (asset == null && !string.IsNullOrEmpty(InPath))
		{
			ResourceRequest request = Resources.LoadAsync(InPath, AssetKind(InExt));
			yield return request;
			asset = request.asset;
		}

		if (asset != null)
			Keep(InType, key, asset);

		if (InCallback != null)
			InCallback(1f);
	}

	/// <summary>
	/// Loads a sound clip of the sound table into the InType set.
	/// </summary>
	public static IEnumerator LoadAsyncSound(int InSoundIndex, AssetType InType)
	{
		string resource = TGUtil.GetSoundResource(InSoundIndex);
		if (string.IsNullOrEmpty(resource))
			yield break;

		yield return LoadAsync("Sound/SoundEffects/" + resource, "adc", InType);
	}

	/// <summary>
	/// Loads an asset that battles share; it stays until UnloadGlobalResources.
	/// </summary>
	public static IEnumerator LoadGlobalResource(string InPath, string InExt)
	{
		string key = Key(InPath, InExt);
		if (GlobalResources.ContainsKey(key))
			yield break;

		ResourceRequest request = Resources.LoadAsync(InPath, AssetKind(InExt));
		yield return request;

		if (request.asset != null)
			GlobalResources[key] = request.asset;
	}

	public static void UnloadGlobalResources()
	{
		GlobalResources.Clear();
	}

	/// <summary>
	/// Hands the assets of the InType set over to the VOLITILE set, which the next scene drops.
	/// </summary>
	public static void MoveAssetToVolitile(AssetType InType)
	{
		Dictionary<string, UnityEngine.Object> set;
		if (InType == AssetType.VOLITILE || !Assets.TryGetValue(InType, out set))
			return;

		foreach (KeyValuePair<string, UnityEngine.Object> pair in set)
			Keep(AssetType.VOLITILE, pair.Key, pair.Value);

		set.Clear();
	}

	/// <summary>
	/// Drops the VOLITILE set; TGSceneManager.ResetReources calls it.
	/// </summary>
	public static void UnloadVolitile()
	{
		Dictionary<string, UnityEngine.Object> set;
		if (Assets.TryGetValue(AssetType.VOLITILE, out set))
			set.Clear();

		Resources.UnloadUnusedAssets();
	}
	#endregion

	#region Shaders
	/// <summary>
	/// Loads the shader pack before any other asset; shaders are then found by name.
	/// </summary>
	public IEnumerator LoadShader(LoadingCallback InCallback)
	{
		yield return LoadPackBundle("shaderpack.sha.unity3d", InCallback, false);
	}

	public static Shader FindShader(string InName)
	{
		return Shader.Find(InName);
	}
	#endregion

	#region Characters
	/// <summary>
	/// Prefab paths of a character's data: the one prefab of a single Spine or other character,
	/// the back and front prefabs of a Spine character (only the front when InCheckFB), the front
	/// prefab of a front-only Spine character.
	/// </summary>
	static List<string> CharacterDataPaths(TGCharprefabsTable.CharPrefab InPrefab, bool InCheckFB)
	{
		List<string> paths = new List<string>();
		if (InPrefab == null)
			return paths;

		string path = "Character/" + InPrefab.Race + "/" + InPrefab.Prefab;
		if (InPrefab.Type == TGEnums.CharPrefabTypes.Spine && InPrefab.AniCtrlType != TGEnums.CharAniCtrlTypes.Single)
		{
			if (!InCheckFB)
				paths.Add(path + "_B");
			paths.Add(path + "_F");
		}
		else if (InPrefab.Type == TGEnums.CharPrefabTypes.SpineF)
		{
			paths.Add(path + "_F");
		}
		else
		{
			paths.Add(path);
		}
		return paths;
	}

	public static IEnumerator LoadCharacterData(TGCharprefabsTable.CharPrefab InPrefab, bool InCheckFB = false, bool InPermanent = false)
	{
		List<string> paths = CharacterDataPaths(InPrefab, InCheckFB);
		for (int i = 0; i < paths.Count; i++)
			yield return LoadAsync(paths[i], "prf", InPermanent ? AssetType.PERMANENT : AssetType.VOLITILE);
	}

	/// <summary>
	/// Loads a character's data and puts an inactive copy of it under InRoot, so the battle does
	/// not wait for it later.
	/// </summary>
	public static IEnumerator LoadCharacterDataObject(TGCharsTable.Character InCharacter, bool InCheckFB, bool InPermanent, GameObject InRoot)
	{
		TGCharprefabsTable.CharPrefab prefab = TGCharprefabsTable.Instance.GetCharPrefab(InCharacter.CharPrefab);
		yield return LoadCharacterData(prefab, InCheckFB, InPermanent);

		List<GameObject> objects = InstantiateCharacterData(prefab, InCheckFB, InPermanent);
		for (int i = 0; i < objects.Count; i++)
		{
			objects[i].transform.parent = InRoot.transform;
			objects[i].SetActive(false);
		}
	}

	/// <summary>
	/// Copies of the character data prefabs that are loaded.
	/// </summary>
	public static List<GameObject> InstantiateCharacterData(TGCharprefabsTable.CharPrefab InPrefab, bool InCheckFB, bool InPermanent)
	{
		List<GameObject> objects = new List<GameObject>();
		List<string> paths = CharacterDataPaths(InPrefab, InCheckFB);
		for (int i = 0; i < paths.Count; i++)
		{
			GameObject prefab = Load(paths[i], "prf") as GameObject;
			if (prefab != null)
				objects.Add(Instantiate(prefab));
		}
		return objects;
	}

	/// <summary>
	/// Loads the illustrations of the heroes of party InPartyNum (-1: the current party); heroes
	/// loaded before are skipped unless InForce.
	/// </summary>
	public static IEnumerator LoadPartyIllustImgs(int InPartyNum, bool InForce = true)
	{
		TGMasterInfos.PartyInfo party = TGMasterInfos.Instance.GetPartyInfo(InPartyNum < 0 ? TGMasterInfos.Instance.CurrentParty : InPartyNum);
		if (party == null)
			yield break;

		for (int i = 0; i < party.PartyMembers.Length; i++)
		{
			long heroID = party.PartyMembers[i];
			if (heroID == 0 || (!InForce && LoadedPartyChars.Contains(heroID)))
				continue;

			TGHeroes.TGHeroSlot hero = TGHeroes.Instance.GetHero(heroID);
			if (hero == null || hero.CharacterInfo == null)
				continue;

			TGCharprefabsTable.CharPrefab prefab = TGCharprefabsTable.Instance.GetCharPrefab(hero.CharacterInfo.Table.CharPrefab);
			if (prefab == null)
				continue;

			yield return TGUtil.LoadCharIllust(prefab.ADV, TGADV.Facial.Normal, AssetType.PERMANENT);
			LoadedPartyChars.Add(heroID);
		}
	}

	/// <summary>
	/// Forgets which party illustrations are loaded, after the party changed.
	/// </summary>
	public static void ResetPartyChars()
	{
		LoadedPartyChars.Clear();
	}

	public static void PreLoadEffect(GameObject InPrefab, GameObject InRoot)
	{
		if (InPrefab == null || InRoot == null)
			return;

		GameObject go = Instantiate(InPrefab);
		go.transform.parent = InRoot.transform;
		go.SetActive(false);
	}

	/// <summary>
	/// Preloads the prefab of effect InEffectIndex of the effects table (-1: none).
	/// </summary>
	public static void PreLoadEffect(int InEffectIndex, GameObject InRoot)
	{
		if (InEffectIndex == -1 || TGEffectsTable.Instance.GetEffect(InEffectIndex) == null)
			return;

		PreLoadEffect(TGEffectsTable.Instance.GetEffectResource(InEffectIndex), InRoot);
	}

	/// <summary>
	/// Preloads the effect prefab at InEffectPath under Effect/.
	/// </summary>
	public static void PreLoadEffect(string InEffectPath, GameObject InRoot)
	{
		if (string.IsNullOrEmpty(InEffectPath))
			return;

		PreLoadEffect(Load("Effect/" + InEffectPath, "prf") as GameObject, InRoot);
	}
	#endregion

	#region Download
	public string GetServerUrl()
	{
		return ServerURLs.Count > 0 ? ServerURLs[0].TrimEnd('/') : string.Empty;
	}

	string FileUrl(string InFile)
	{
		return GetServerUrl() + "/" + BuildTarget + "/" + TextureType + "/" + InFile;
	}

	/// <summary>
	/// Gets the release data of asset version InAssetVersion from the file server, beside
	/// AssetVersion.xml: RelDataInfo_N.json (N the asset version) holds the serialized lists of a
	/// TGRelDataInfo (a plain file, so InCRC checks nothing). Without it nothing is downloaded and
	/// every asset comes from Resources.
	/// </summary>
	public IEnumerator LoadRelData(int InAssetVersion, uint InCRC)
	{
		RelData = null;
		using (WWW www = new WWW(FileUrl("RelDataInfo_" + InAssetVersion + ".json")))
		{
			yield return www;
			if (www.error != null)
			{
				Debug.LogError("TGLoader: no release data of asset version " + InAssetVersion + ": " + www.error);
				yield break;
			}
			RelData = JsonMapper.ToObject<TGRelDataInfo>(www.text);
			RelData.Load();
		}
	}

	/// <summary>
	/// The release data's entry of the bundle InName, or of the bundle that holds the asset at path
	/// InName; null when it names neither.
	/// </summary>
	static TGRelDataInfo.TGAssetBundleInfo BundleOf(string InName)
	{
		TGRelDataInfo data = s_Instance != null ? s_Instance.RelData : null;
		TGRelDataInfo.TGAssetBundleInfo bundle;
		TGRelDataInfo.TGAssetData asset;
		if (data == null || string.IsNullOrEmpty(InName))
			return null;
		if (!data.AssetVersions.TryGetValue(InName, out bundle) && data.RelAssetBundles.TryGetValue(InName.GetHashCode(), out asset))
			data.AssetVersions.TryGetValue(asset.AssetBundleName, out bundle);
		return bundle;
	}

	static bool IsCached(TGRelDataInfo.TGAssetBundleInfo InBundle)
	{
		return Caching.IsVersionCached(Instance.FileUrl(InBundle.Filename), InBundle.Version);
	}

	/// <summary>
	/// Opens InBundle from the local cache at its version, or downloads it into the cache first,
	/// reporting the request's progress to InCallback; an InDownload request is the one curWWW
	/// shows. InOpened gets the bundle; a failure is logged.
	/// </summary>
	static IEnumerator LoadBundle(TGRelDataInfo.TGAssetBundleInfo InBundle, LoadingCallback InCallback, bool InDownload, Action<AssetBundle> InOpened)
	{
		UnityWebRequest www = UnityWebRequest.GetAssetBundle(Instance.FileUrl(InBundle.Filename), (uint)InBundle.Version, InBundle.CRCCode);
		if (InDownload)
		{
			curWWW.Target = www;
			Instance.bDownload = true;
		}

		AsyncOperation op = www.Send();
		while (!op.isDone)
		{
			if (InCallback != null)
				InCallback(www.downloadProgress);
			yield return null;
		}

		if (InDownload)
		{
			Instance.bDownload = false;
			curWWW.Target = null;
		}

		if (www.error != null)
			Debug.LogError("TGLoader: " + InBundle.Filename + " not loaded: " + www.error);
		else
			InOpened(((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle);
	}

	/// <summary>
	/// Bytes of the bundles that InFiles name (bundle names, or asset paths, which may end in their
	/// kind as "Scene/TGInit.sce") and that are not in the local cache at the release data's
	/// version; each bundle counts once.
	/// </summary>
	public static long CheckAndGetDownloadFileSize(string[] InFiles)
	{
		HashSet<string> counted = new HashSet<string>();
		long size = 0;
		for (int i = 0; i < InFiles.Length; i++)
		{
			TGRelDataInfo.TGAssetBundleInfo bundle = BundleOf(InFiles[i]) ?? BundleOf(System.IO.Path.ChangeExtension(InFiles[i], null));
			if (bundle != null && counted.Add(bundle.Filename) && !IsCached(bundle))
				size += bundle.Filesize;
		}
		return size;
	}

	/// <summary>
	/// Bytes of every bundle the release data lists.
	/// </summary>
	public long GetTotalDownloadSize()
	{
		long size = 0;
		if (RelData != null)
		{
			foreach (TGRelDataInfo.TGAssetBundleInfo bundle in RelData.AssetVersions.Values)
				size += bundle.Filesize;
		}
		return size;
	}

	/// <summary>
	/// Downloads into the local cache, one at a time, every bundle of the release data that is not
	/// cached at its version, reporting to InProgress the bytes received so far (a cached bundle
	/// counts as received, so the last report is InTotalSize when all went well).
	/// </summary>
	public IEnumerator DownloadAllFile(long InTotalSize, Action<float> InProgress)
	{
		if (RelData == null)
			yield break;

		long received = 0;
		foreach (TGRelDataInfo.TGAssetBundleInfo bundle in RelData.AssetVersions.Values)
		{
			if (!IsCached(bundle))
				yield return LoadBundle(bundle, progress => InProgress(received + progress * bundle.Filesize), true, opened => opened.Unload(false));
			if (IsCached(bundle))
				received += bundle.Filesize;
			InProgress(received);
		}
	}

	/// <summary>
	/// Brings the pack bundle InBundle into the local cache at its version (InDownload: the download
	/// is shown in curWWW); its assets are opened from it as they are loaded.
	/// </summary>
	public IEnumerator LoadPackBundle(string InBundle, LoadingCallback InCallback, bool InDownload)
	{
		TGRelDataInfo.TGAssetBundleInfo bundle = BundleOf(InBundle);
		if (bundle != null)
			yield return LoadBundle(bundle, InCallback, InDownload, opened => opened.Unload(false));

		if (InCallback != null)
			InCallback(1f);
	}
	#endregion
}
