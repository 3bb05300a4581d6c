/*
 * Assigns lightmap textures and per-renderer lightmap indices for a scene and switches lighting by
 * time of day. The static ApplyLightMap fills every lightmap slot from one folder. The
 * ApplyInsideLightMap coroutine loads town-interior maps into the slots from InsideLightMapOffset
 * upward. In Awake, ApplyLightMapData points each stored renderer at its index, shifted by the
 * same offset when IsTownInside, so interior renderers line up with the interior textures.
 * OnTODChanged is subscribed in Awake and removed in OnDestroy, and it swaps the day, evening and
 * night roots and the global LightColor.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class TGLightMapDataHandler : MonoBehaviour
{	
	[Serializable]
	public class TGLightMapData
	{
		public MeshRenderer LightMapObject = null;
		/// <summary>
		/// Unity uses 65535 to mean "no lightmap", and such entries are never shifted by the
		/// interior offset.
		/// </summary>
		public int LightMapIndex = 65535;
		public Vector4 LightmapScaleOffset = Vector4.zero;
	}
	[HideInInspector][SerializeField] public List<TGLightMapData> LightMapDatas = new List<TGLightMapData>();

	[HideInInspector][SerializeField]
	public string RelSceneName = string.Empty;

	public HashSet<int> RelLightMapIndices = new HashSet<int>();

	/// <summary>
	/// With 10 slots and an offset of 5, the interior coroutine fills slots 5 to 9 with Lightmap-0
	/// to Lightmap-4.
	/// </summary>
	public static int LightMapTextureCnt = 10;

    [TooltipAttribute("UseTimeOfDay 가 true이면 외부라고 생각하고 weather를 무조건 사용")]
    public bool UseTimeOfDay = false;        // 시간대별 라이트 맵을 사용하는지 여부
    [TooltipAttribute("UseTimeOfDay 가 false일때만 사용")]
    public bool UseWeather = false;          // 날씨에 따라 라이트맵 다르게 할건지

    public GameObject DayRoot;
    public GameObject EveningRoot;
    public GameObject NightRoot;

    public bool IsTownInside = false;
    public static int InsideLightMapOffset = 5;

    public Color LightColor = Color.white;
    
    public Color DayLightColor = Color.white;
    public Color EveningLightColor = Color.white;
    public Color NightLightColor = Color.white;

    public static void ApplyLightMap(string folderPath)
	{
		// Builds a new array and replaces the whole lightmap list; a texture that fails the
		// Texture2D cast leaves a null far map in its slot.
		LightmapData[] lightMapArray = new LightmapData[LightMapTextureCnt];
		for(int i = 0; i < LightMapTextureCnt; i++)
		{
			LightmapData mapData = new LightmapData();
			mapData.lightmapFar = TGLoader.Load(folderPath + "/Lightmap-" + i + "_comp_light", "tex") as Texture2D;
			lightMapArray[i] = mapData;
		}

		LightmapSettings.lightmaps = lightMapArray;
    }

    public void Awake()
    {		
		ApplyLightMapData();
        TGEnvSystem.OnTODChanged += OnTODChanged;
    }
	
	void OnDestroy()
	{
	    TGEnvSystem.OnTODChanged -= OnTODChanged;
	}

    public void SetLightColor()
    {
        Shader.SetGlobalColor("LightColor", LightColor);
    }

    /// <summary>
    /// Reuses the current array, so slots below the offset are kept, but that array must already
    /// hold at least LightMapTextureCnt entries for the offset writes to fit.
    /// </summary>
    public IEnumerator ApplyInsideLightMap(TGEnvSystem.TimeOfDay curTOD)
    {
        if (string.IsNullOrEmpty(RelSceneName))
            yield break;

        LightmapData[] lightMapArray = LightmapSettings.lightmaps;
        for (int i = 0; i < LightMapTextureCnt - InsideLightMapOffset; i++)
        {
            string texPath = string.Empty;
            if (UseTimeOfDay)
            {
                texPath = "Textures/LightMaps/Towns/" + RelSceneName + "/" + curTOD /*현재 시간대 폴더*/ + "/Lightmap-" + i + "_comp_light";
            }
            else
            {
                texPath = "Textures/LightMaps/Towns/" + RelSceneName + "/Lightmap-" + i + "_comp_light";
            }
            
            // The coroutine waits for the async load, and the synchronous Load below then fetches
            // the loaded texture.
            yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync(texPath, "tex", TGLoader.AssetType.VOLITILE, null, false));
            LightmapData mapData = new LightmapData();
            mapData.lightmapFar = TGLoader.Load(texPath, "tex") as Texture2D;
            lightMapArray[(InsideLightMapOffset + i)] = mapData;
        }

        LightmapSettings.lightmaps = lightMapArray;
    }

    public void OnTODChanged(TGEnvSystem.TimeOfDay curTime)
    {
        // Time-of-day swapping is off unless UseTimeOfDay is set.
        if (!UseTimeOfDay)
            return;

        // All roots are switched off first so that only the matching one ends up active; any other
        // time value leaves every root off and the color unchanged.
        if (DayRoot)
            DayRoot.SetActive(false);
        if (EveningRoot)
            EveningRoot.SetActive(false);
        if (NightRoot)
            NightRoot.SetActive(false);

        if (curTime == TGEnvSystem.TimeOfDay.DAY)
        {
            Shader.SetGlobalColor("LightColor", DayLightColor);
            if (DayRoot)
                DayRoot.SetActive(true);
        }
        else if (curTime == TGEnvSystem.TimeOfDay.EVENING)
        {
            Shader.SetGlobalColor("LightColor", EveningLightColor);
            if (EveningRoot)
                EveningRoot.SetActive(true);
        }
        else if (curTime == TGEnvSystem.TimeOfDay.NIGHT)
        {
            Shader.SetGlobalColor("LightColor", NightLightColor);
            if (NightRoot)
                NightRoot.SetActive(true);
        }
    }

    public void ApplyLightMapData()
	{
		for(int i = 0; i < LightMapDatas.Count; i++)
		{
			TGLightMapData data = LightMapDatas[i];
			if(data.LightMapObject)
			{
                // For example, with IsTownInside a stored index of 2 becomes 7, which is the slot
                // ApplyInsideLightMap fills from Lightmap-2.
                if (IsTownInside && data.LightMapIndex != 65535)
                {
                    data.LightMapObject.lightmapIndex = data.LightMapIndex + InsideLightMapOffset;
                }
                else
                {
                    data.LightMapObject.lightmapIndex = data.LightMapIndex;
                }
				
                data.LightMapObject.lightmapScaleOffset = data.LightmapScaleOffset;
			}
		}
	}
}
