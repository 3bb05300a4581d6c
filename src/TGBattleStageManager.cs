/*
 * Builds the battle dungeon from the current stage's prefab, snaps its stage nodes onto the
 * ground, and tracks the party's position along the node graph. InitDungeon loads and instantiates
 * the prefab, runs ApplyTOD for lightmaps, collects the nodes and picks the first one. Later calls
 * move CurrentNode forward and read per-battle AI adjustment from the stage table. Clear and Reset
 * share the node, index and cache fields, so they must be reset together. The component registers
 * itself in Awake, and other code reaches it through Instance.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[AddComponentMenu("TG/Battle/StageManager")]
public class TGBattleStageManager : MonoBehaviour
{
    /// <summary>
    /// A weak reference holds the singleton, so Instance is null before Awake runs or after the
    /// component has been collected.
    /// </summary>
    static System.WeakReference s_Instance = new System.WeakReference(null);
    public static TGBattleStageManager Instance
    {
        get {return (TGBattleStageManager)s_Instance.Target; }
    }

    TGStageNode CurrentNode = null;

    [System.NonSerialized] [HideInInspector]
    public TGStageNode StartNode = null;

    [System.NonSerialized] [HideInInspector]
    public int CurBattleIdx = 0;

    [System.NonSerialized] [HideInInspector]
    public TGStagesTable.Stage stage;

    [System.NonSerialized] [HideInInspector]
    TGLightMapDataHandler lightMapHandler;

    List<TGStageNode> stageNodes = new List<TGStageNode>();

    public TGStageNode CurStageNode
    {
        get {return CurrentNode; }
        // The outgoing node is added to passedNode before it is replaced, so the history also gets
        // a null entry if CurrentNode was unset.
        set { passedNode.Add(CurrentNode);  CurrentNode = value; }
    }

    const string dungeonPath = "Models/Environment/Stage";

    // dungeon 하위에 속해야 한다.
    GameObject dungeonObject = null;

    [System.NonSerialized] [HideInInspector]
    string CurPrefabName = string.Empty;
    
    //스킬 인트로 연출용 오브젝트, 마을의 일부 파츠를 포함하고 있다.
    [System.NonSerialized] [HideInInspector]
    public GameObject IntroObjectPrefab = null;
    
    void Awake()
    {
        s_Instance.Target = this;
    }

    //------------------------------------------------
    void DungeonLoadCallback(float progress)
    {
        // Scales dungeon load progress into the loading bar's 0.3 to 0.39 slice: progress 0 shows
        // 0.3, and progress 1 shows 0.39.
        TGUIWndScrLoading.Instance.SetProgress(0.3f + 0.09f*progress);
    }

    /// <summary>
    /// Does nothing unless a dungeon is instantiated, so calling it twice or before InitDungeon
    /// leaves all state unchanged.
    /// </summary>
    public void Clear()
    {
        if(dungeonObject)
        {
            Destroy(dungeonObject);
            stageNodes = new List<TGStageNode>();
            CurrentNode = null;
            StartNode = null;
            CurBattleIdx = 0;
            lightMapHandler = null;
            CurPrefabName = string.Empty;
            passedNode.Clear();
            // Setting -1 forces CurAIADJ to read from the table again on its next access.
            CheckedBattleIndex = -1;
        }
    }

    /// <summary>
    /// Rewinds to the first node while keeping the loaded dungeon and collected nodes.
    /// </summary>
    public void Reset()
    {
        CurrentNode = FindFirstNode();
        passedNode.Clear();
        CurBattleIdx = 0;
        CheckedBattleIndex = -1;
    }

    /// <summary>
    /// Requires stage to be set, because the background table turns stage.Prefab into the prefab
    /// name used for every asset path here, including the lightmap paths in ApplyTOD.
    /// </summary>
    public IEnumerator InitDungeon()
    {
        IntroObjectPrefab = null;

        CurPrefabName = TGStagebgsTable.Instance.GetStageBg(stage.Prefab).Prefab;

        yield return TGLoader.Instance.StartCoroutine( TGLoader.LoadAsync(dungeonPath + "/" +CurPrefabName, "prf", TGLoader.AssetType.VOLITILE, DungeonLoadCallback) );

        // The intro prefab is loaded ahead of time so the synchronous Load further down can return
        // it.
        yield return TGLoader.Instance.StartCoroutine( TGLoader.LoadAsync(dungeonPath + "/" +CurPrefabName + "_Intro", "prf") );

        Object DungeonPrefab = TGLoader.Load(dungeonPath + "/" +CurPrefabName, "prf");

        // Without a prefab, no dungeon is created, stageNodes stays empty and CurrentNode is not
        // changed.
        if(DungeonPrefab == null)
            yield break;

        // Raid stages preload their cutscene sound before the dungeon is instantiated; other
        // prefabs skip this step.
        switch(stage.Prefab)
        {
        case TGGlobal.RaidSylarStagePrefab:
            yield return TGLoader.Instance.StartCoroutine( TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/Raid_Sylar_Cutscene") );
            break;
        case TGGlobal.RaidIzacStagePrefab:
            yield return TGLoader.Instance.StartCoroutine( TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/Raid_Izac_Cutscene") );
            break;
        case TGGlobal.RaidGaillerStagePrefab:
            yield return TGLoader.Instance.StartCoroutine( TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/Raid_Gailler_Cutscene") );
            break;
        case TGGlobal.RaidLarspirasStagePrefab:
            yield return TGLoader.Instance.StartCoroutine( TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/Raid_Larspiras_Cutscene") );
            break;
        case TGGlobal.RaidVallorionStagePrefab:
            yield return TGLoader.Instance.StartCoroutine( TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/Raid_Vallorion_Cutscene") );
            break;
        }

        Object DungeonIntroPrefab = TGLoader.Load(dungeonPath + "/" +CurPrefabName + "_Intro", "prf");
        IntroObjectPrefab = DungeonIntroPrefab as GameObject;

        dungeonObject = (GameObject)Instantiate(DungeonPrefab);
        lightMapHandler = dungeonObject.GetComponent<TGLightMapDataHandler>();

        // Must run after lightMapHandler and CurPrefabName are set, because ApplyTOD picks its
        // lightmap folder from both.
        yield return StartCoroutine(ApplyTOD());

        dungeonObject.transform.parent = transform.root;
        dungeonObject.transform.localPosition = new Vector3(0,0,0);
        dungeonObject.transform.localScale = new Vector3(1,1,1);

        List<GameObject> stageObjects = TGUtil.GetChildrenByComponentType(dungeonObject.transform, System.Type.GetType("TGStageNode"));

        foreach(GameObject stageNodeObject in stageObjects)
        {
            Vector3 position = stageNodeObject.transform.position;
        
            Vector3 start = position;
            // Casts from 5 units above the node, straight down, for up to 100 units: a node at y=2
            // is tested from y=7 down to y=-93. On a hit it moves onto the geometry surface; on a
            // miss it keeps its authored height.
            start.y += 5.0f;

            if(Physics.Raycast(start, new Vector3(0, -1.0f, 0), out TGGlobal.HitInfo, 100.0f, TGGlobal.GeometryColliderLayerMask))
            {
                stageNodeObject.transform.position = TGGlobal.HitInfo.point;
            }

            stageNodes.Add( stageNodeObject.GetComponent<TGStageNode>());
        }

        // stageNodes must be filled before this call, since FindFirstNode searches that list
        // unless StartNode is set.
        CurrentNode = FindFirstNode();

        //Raid 에서는 Wall Colliders 를 Bounds 로 설정함.
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
        {
            Collider[] colliders = dungeonObject.GetComponentsInChildren<Collider>();

            // Camera bounds are only replaced when the dungeon has at least one collider.
            if(colliders.Length > 0)
            {
                Bounds Bounds = TGDraggableCamera.CalcBoundsAndSetDragObject(colliders);
                TGDraggableCamera.Instance.SetBounds(Bounds);
            }
        }

        //CameraOverlay 에는 연출을 위해 미리 몇가지 설정을 해놓았으니 그것을 그대로 가져와야 한다.
        Transform CameraOverlay = dungeonObject.transform.FindChild("CameraOverlay");

        GameObject BattleCameraOverlayObject = GameObject.Find("BattleCameraOverlay");

        if(BattleCameraOverlayObject)
        {
            Transform BattleCameraOverlay = BattleCameraOverlayObject.transform;

            if(CameraOverlay)
            {
                int childCount = CameraOverlay.childCount;

                // Children are copied first because reparenting removes them from CameraOverlay,
                // which would shift the indices used by GetChild during the loop.
                List<Transform> children = new List<Transform>();

                for(int i = 0; i < childCount;i++)
                {
                    Transform ChildObject = CameraOverlay.GetChild(i);

                    children.Add(ChildObject);
                }

                foreach(Transform ChildObject in children)
                {
                    ChildObject.parent = BattleCameraOverlay;
                    ChildObject.localPosition = Vector3.zero;
                    ChildObject.localRotation = Quaternion.Euler(0, 0, 0);
                }
            }
        }
    }

    public IEnumerator ApplyTOD()
    {
        // The time of day is reset first, and its returned value picks the lightmap subfolder.
        TGEnvSystem.TimeOfDay curTime = TGEnvSystem.Instance.ResetTimeOfDay();

        if(lightMapHandler && lightMapHandler.UseTimeOfDay == true)
        {
            TGEnvSystem.Instance.ResetWeather();

            for(int i = 0; i < TGLightMapDataHandler.LightMapTextureCnt; i++)
            {
                // Each texture path embeds the time-of-day value as text, giving one lightmap set
                // per time under the stage folder.
                yield return TGLoader.Instance.StartCoroutine( TGLoader.LoadAsync("Textures/LightMaps/Stages/" + CurPrefabName + "/" + curTime + "/Lightmap-"+i+"_comp_light", "tex", TGLoader.AssetType.VOLITILE) );
            }
            
            TGLightMapDataHandler.ApplyLightMap("Textures/LightMaps/Stages/" + CurPrefabName +"/"+curTime);

            TGEnvSystem.Instance.PopulateTOD();
        }else
        {
            // Stages without time of day load lightmaps from the stage folder itself; weather and
            // light color are applied only when a handler exists.
            for(int i = 0; i < TGLightMapDataHandler.LightMapTextureCnt; i++)
            {
                yield return TGLoader.Instance.StartCoroutine( TGLoader.LoadAsync("Textures/LightMaps/Stages/" + CurPrefabName + "/Lightmap-"+i+"_comp_light", "tex", TGLoader.AssetType.VOLITILE) );
            }
            
            TGLightMapDataHandler.ApplyLightMap("Textures/LightMaps/Stages/" + CurPrefabName);

            if(lightMapHandler)
            {
                if(lightMapHandler.UseWeather == true)
                {
                    TGEnvSystem.Instance.ResetWeather();
                }

                // 라이트 컬러
                lightMapHandler.SetLightColor();
            }
        }
    }

    public Vector3 GetCurrentStagePos()
    {
        // CurrentNode must already be set by InitDungeon, Reset or ResetBattleIndexOnStart.
        return CurrentNode.transform.position;
    }

    /// <summary>
    /// StartNode overrides the search. Otherwise the first node in list order that no node lists in
    /// nextNodes is returned. This is a quadratic scan, and it yields null for an empty list or
    /// when every node is some node's successor.
    /// </summary>
    TGStageNode FindFirstNode()
    {
        if(StartNode != null)
            return StartNode;

        foreach(var node in stageNodes)
        {
            bool isFirstNode = true;

            foreach(var eachNode in stageNodes)
            {
                if(eachNode.nextNodes.Contains(node))
                {
                    isFirstNode = false;
                    break;
                }
            }

            if(isFirstNode)
                return node;
        }

        return null;
    }

    public void HideExterior()
    {
        if(dungeonObject)
        {
            GameObject exteriorObject = TGUtil.GetChild(dungeonObject.transform, "exterior");

            if(exteriorObject)
            {
                exteriorObject.SetActive(false);
            }
        }
    }

    public List<TGStageNode> passedNode = new List<TGStageNode>();
    public float CurAIADJ
    {
        get
        {
            // The value is cached per battle index, so the table is read only when CurBattleIdx
            // changes or the cache is cleared.
            if(CheckedBattleIndex == CurBattleIdx)
            {
                return LastADJ;
            }
            else
            {
                if(stage.Battles.Battles.Count > CurBattleIdx)
                {
                    LastADJ = stage.Battles.Battles[CurBattleIdx].AIAdj;
                }else
                {
                    // An index past the end reuses the last battle: with 3 battles and
                    // CurBattleIdx 5, the value comes from Battles[2].
                    LastADJ = stage.Battles.Battles[stage.Battles.Battles.Count - 1].AIAdj;
                }

                CheckedBattleIndex = CurBattleIdx;

                // A zero or negative table value falls back to 1.0.
                if(LastADJ <= 0.0f)
                {
                    LastADJ = 1.0f;
                }

                return LastADJ;
            }
        }
    }
    private float LastADJ = 1.0f;
    private int CheckedBattleIndex = -1;

    /// <summary>
    /// Raids create no party here. Saved data builds the party for CurBattleIdx. Otherwise the
    /// party is built at the first battle or raid node.
    /// </summary>
    public IEnumerator CreateFirstEnemyParty()
    {
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
        {
            yield break;
        }
        else
        {
            if (TGBattle.Instance.UseSavedData)
                yield return StartCoroutine(TGBattle.Instance.CreateAIParty(CurBattleIdx));
            else
            {
                TGStageNode FirstNode = Instance.FindFirstNode();

                // 보스 전투라면
                while (FirstNode.nodeType != TGStageNode.NodeType.BattleNode)
                {
                    if (FirstNode.nodeType == TGStageNode.NodeType.RaidNode)
                        break;

                    FirstNode = FirstNode.nextNodes[0];
                }

                // 패스장 포지션 연출을 위해 Root 자리 옮겨 놓는다.
                Vector3 OriPos = TGBattle.Instance.SlotRoot.transform.position;
                // SlotRoot is placed on that node while the party is created and then put back, so
                // the enemies are created at the node's position.
                TGBattle.Instance.SlotRoot.transform.position = FirstNode.transform.position;

                if (FirstNode.enemyEnterType == TGStageNode.eEnemyEnterType.MoveTogether)
                {
                    yield return StartCoroutine(TGBattle.Instance.CreateAIParty(TGBattleConst.Instance.AIPartyEnterDuration));
                    // The entrance cutscene runs on TGBattle and is not waited for, so SlotRoot is
                    // restored while it plays. Enter types other than these two create no party.
                    TGBattle.Instance.StartCoroutine(TGBattle.Instance.StartAIPartyEnterCutScene(0.5f));
                }
                else if (FirstNode.enemyEnterType == TGStageNode.eEnemyEnterType.OneByOne)
                    yield return StartCoroutine(TGBattle.Instance.CreateAIParty(0.0f));

                // 패스장 떠났으면 원위치
                TGBattle.Instance.SlotRoot.transform.position = OriPos;
            }
        }
    }

    /// <summary>
    /// Sets CurBattleIdx and moves CurrentNode to the battle node with that zero-based index along
    /// the first-successor path, without touching passedNode.
    /// </summary>
    public void ResetBattleIndexOnStart(int battleIndex)
    {
        CurBattleIdx = battleIndex;

        TGStageNode tempNode = Instance.FindFirstNode();
        // This local hides the field and is written to it only at the end.
        TGStageNode CurrentNode = null;

        // 전투 노드를 만나기 전까지 포인터 위치를 이동시켜 놓는다.
        while(tempNode.nodeType != TGStageNode.NodeType.BattleNode)
        {
            tempNode = tempNode.nextNodes[0];
            CurrentNode = tempNode;
        }

        // Each pass advances to the next battle node: with battleIndex 2, the pointer goes from
        // the first battle node to the second, then to the third. If the path ends first, tempNode
        // stops at the last node.
        for(int i = 0; i < battleIndex; ++i)
        {
            // 패스가 갈림길이나 지나는 길이 아니고 다음 스테이지 노드가 있으면
            while (tempNode.nextNodes.Count > 0 && tempNode.nextNodes[0] != null)
            {
                // 다음 스테이지 노드를 현재 패스 노드에 대입하고
                tempNode = tempNode.nextNodes[0];

                // 현재 노드가 전투 노드(<--중간 패스 끊어주는)이면 결과 노드(현재 노드) 넣어준다.
                if (tempNode.nodeType == TGStageNode.NodeType.BattleNode)
                {
                    CurrentNode = tempNode;
                    break;
                }

                // 현재 노드가 중간 노드면 계속 루프 돌린다.
            }
        }

        // When the walk ended on a non-battle node, the last battle node found is kept instead.
        if(tempNode && tempNode.nodeType == TGStageNode.NodeType.BattleNode)
            CurrentNode = tempNode;

        this.CurrentNode = CurrentNode;
    }
}
