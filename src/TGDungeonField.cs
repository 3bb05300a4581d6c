/*
 * Builds and runs the dungeon field scene: the Start coroutine preloads shared assets,
 * instantiates the field prefab under the "3DRoot" child, applies lightmaps, creates the main
 * character, its party followers and other users' characters, then places the camera, hides the
 * loading screen and sets InitFinished. The component registers itself in Awake as a weakly held
 * singleton. Node taps flow through OnNodeTapped into either a character move or OnNodeArrive,
 * which shows the entry button or starts the exit request. Server move notifications arrive
 * through UserMove, which moves, creates or removes other users' characters and drops dungeon
 * moves until InitFinished is set. OnDestroy destroys every tracked character and the exit
 * indicator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TGDungeonField : MonoBehaviour
{
    /// <summary>
    /// Assigned in the inspector; SetCamera also rotates this camera's parent transform, so the
    /// camera must have one.
    /// </summary>
    public Camera MainCamera;

    [System.NonSerialized]
    [HideInInspector]
    public TGDungeonFieldCharacter MainCharacter;

    [System.NonSerialized]
    [HideInInspector]
    public List<TGDungeonFieldCharacter> PartyCharacters = new List<TGDungeonFieldCharacter>();

    [System.NonSerialized]
    [HideInInspector]
    public Dictionary<long, TGDungeonFieldCharacter> UserCharacters = new Dictionary<long, TGDungeonFieldCharacter>();

    [System.NonSerialized]
    [HideInInspector]
    public bool InitFinished = false;

    /// <summary>
    /// Looked up in Start before LoadDungeonField; PlayBGM and ApplyTOD read its BGM and Prefab
    /// fields, so they must run after it is set.
    /// </summary>
    TGDungeonsTable.Dungeon RelDungeonTable;

    GameObject DungeonFieldObject = null;
    /// <summary>
    /// Loaded in Start after LoadGlobalResources has preloaded it; every character creator
    /// instantiates it.
    /// </summary>
    GameObject CharacterPrefab = null;

    [System.NonSerialized]
    [HideInInspector]
    private TGLightMapDataHandler lightMapHandler;

    /// <summary>
    /// Positioned each frame by LateUpdate whenever it exists.
    /// </summary>
    GameObject ExitIndicator;

    /// <summary>
    /// True while StartChangeDifficulty has the event UI enabled, so OnDestroy can still disable it
    /// if the object dies mid-transition.
    /// </summary>
    bool NeedCallDiableEventUI = false;

    #region Singleton
    /// <summary>
    /// Holds the instance without a strong static reference; Instance casts its Target, which is
    /// null until Awake runs.
    /// </summary>
    static System.WeakReference s_Instance = new System.WeakReference(null);

    public static TGDungeonField Instance
    {
        get
        {
            return (TGDungeonField)s_Instance.Target;
        }
    }

    void Awake()
    {
        // Registers this component as the singleton before TGGlobal resets the main camera.
        s_Instance.Target = this;

        TGGlobal.ResetMainCamera();
    }
    #endregion

    void OnDestroy()
    {
        // Unity's bool conversion on UnityEngine.Object is false for both null and destroyed
        // objects.
        if (ExitIndicator)
        {
            GameObject.Destroy(ExitIndicator);
            ExitIndicator = null;
        }

        if (MainCharacter)
        {
            GameObject.Destroy(MainCharacter.gameObject);
        }

        // Destroy is deferred to the end of the frame, so the list entries remain usable while the
        // loop runs.
        for (int i = 0; i < PartyCharacters.Count; i++)
        {
            GameObject.Destroy(PartyCharacters[i].gameObject);
        }

        PartyCharacters.Clear();

        // The dictionary is cleared only after enumeration finishes, because changing it while
        // enumerating would throw.
        var Enumerator = UserCharacters.GetEnumerator();
        while (Enumerator.MoveNext())
        {
            var Value = Enumerator.Current;
            GameObject.Destroy(Value.Value.gameObject);
        }

        UserCharacters.Clear();

        if (NeedCallDiableEventUI)
        {
            TGEventManager.Instance.DisableEventUI();
            NeedCallDiableEventUI = false;
        }
    }

    /// <summary>
    /// Perspective setup with a narrow 20 degree field of view and a 10 to 300 clip range; it aims
    /// at the main character plus TGGlobal.FieldCameraOffset, so it must run after CreateCharacter.
    /// </summary>
    public void SetCamera()
    {
        MainCamera.orthographic = false;
        MainCamera.fieldOfView = 20;
        MainCamera.farClipPlane = 300.0f;
        MainCamera.nearClipPlane = 10.0f;

        MainCamera.transform.localPosition = new Vector3(-30.0f, 0.0f, -185.0f);

        MainCamera.transform.forward = MainCharacter.transform.position + TGGlobal.FieldCameraOffset - MainCamera.transform.position;
        MainCamera.transform.parent.localRotation = Quaternion.Euler(30, 45, 0);
    }

    /// <summary>
    /// Puts the camera back on its parent's local z axis at the scene manager's ZoomValue with no
    /// local rotation, replacing the local placement set by SetCamera.
    /// </summary>
    public void StartEffectForce()
    {
        MainCamera.transform.localRotation = Quaternion.Euler(0, 0, 0);
        MainCamera.transform.localPosition = new Vector3(0, 0, TGSceneManager.Instance.ZoomValue);
    }

    

    /// <summary>
    /// Each asset loads one after another, since each yield waits for the loader coroutine to
    /// finish; Start later fetches DungeonFieldConst and DungeonFieldCharacter with synchronous
    /// TGLoader.Load, which depends on this preload.
    /// </summary>
    public IEnumerator LoadGlobalResources()
    {
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/DungeonField/DungeonFieldConst", "prf"));
        TGUIWndScrLoading.Instance.SetProgress(0.03f);

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/World/UIWiz_FieldCharacter", "prf"));
        TGUIWndScrLoading.Instance.SetProgress(0.08f);

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/UI_HeroSlots_Square", "prf"));

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Common/F_O_SteppingStone_NoSC", "prf"));

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Common/F_O_Arrow_Blue", "prf"));

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Common/F_O_Arrow_Gray", "prf"));

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Common/F_O_Arrow_Yellow", "prf"));

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/FieldObjs/textures/Tex_F_O_SteppingStone_clear", "tex"));

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/FieldObjs/textures/Tex_F_O_SteppingStone_impossible", "tex"));

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/FieldObjs/textures/Tex_F_O_SteppingStone_Possible", "tex"));

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/DungeonField/DungeonFieldCharacter", "prf"));

        TGUIWndScrLoading.Instance.SetProgress(0.1f);
    }

    /// <summary>
    /// The order of steps matters: the draggable camera component is added before LoadDungeonField
    /// calls TGDraggableCamera.Instance.SetBounds, RelDungeonTable is set before it is read, and
    /// nodes are reset before anything queries them.
    /// </summary>
    IEnumerator Start()
    {
        TGSceneManager.Instance.ResetReources();

        yield return StartCoroutine(LoadGlobalResources());        

        GameObject DungeonFieldConstPrefab = TGLoader.Load("TogData/DungeonField/DungeonFieldConst", "prf") as GameObject;
        GameObject.Instantiate(DungeonFieldConstPrefab);

        // Added only when absent, so a camera that already carries the component keeps it and no
        // duplicate is attached.
        if (MainCamera.GetComponent<TGDraggableCamera>() == null)
        {
            MainCamera.gameObject.AddComponent<TGDraggableCamera>();
        }

        TGUIWndScrLoading.Instance.SetProgress(0.2f);

        RelDungeonTable = TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.DungeonID);

        yield return StartCoroutine(LoadDungeonField());

        CharacterPrefab = TGLoader.Load("TogData/DungeonField/DungeonFieldCharacter", "prf") as GameObject;

        TGDungeonFieldNodeManager.Instance.ResetNodes();

        // MainCharacter is still null here, so this call only corrects the stored node index and
        // may send a move packet; the repositioning coroutine is skipped.
        ValidateUserPos();        

        yield return StartCoroutine(CreateCharacter());

        // Users are started as separate coroutines and are not awaited, so their characters can
        // finish loading after Start has completed.
        CreateUsers();

        SetCamera();

        TGUIWndScrLoading.Instance.SetProgress(1.0f);

        // Waiting until the end of the frame lets the loading screen render once at full progress
        // before it is hidden.
        yield return TGUtil.WaitForEndOfFrame;

        TGUIWndScrLoading.Instance.Hide();

        StartEffectForce();

        // The loaded-field event is propagated only when an active condition matches, and Start
        // waits for it before setting InitFinished.
        if (TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionDungeonFieldLoaded.Create(TGMasterLocationInfo.Instance.DungeonID)))
        {
            yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionDungeonFieldLoaded.Create(TGMasterLocationInfo.Instance.DungeonID)));
        }

        InitFinished = true;
    }

    /// <summary>
    /// Starts by stopping any staggered follow routine, which only works because ResetPartyDest
    /// starts it by its string name.
    /// </summary>
    void ValidateUserPos()
    {
        StopCoroutine("ResetPartyDestRoutine");

        TGDungeonFieldNode CurNode = TGDungeonFieldNodeManager.Instance.GetNode(TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex);
        // A missing or unreachable saved node falls back to the gate, and the correction is sent
        // to the server.
        if (CurNode == null || CurNode.IsReachable == false)
        {
            TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = TGDungeonFieldNode.GateNodeIndex;
            TGMasterLocationInfo.Instance.SendMovePacket();
        }

        if (MainCharacter)
        {
            StartCoroutine(StartResetUserPos());
        }
    }

    /// <summary>
    /// The main character snaps to the stored node, and every follower is stacked on it and hidden.
    /// </summary>
    IEnumerator StartResetUserPos()
    {
        MainCharacter.StopMove();
        MainCharacter.transform.localPosition = GetNodePosition(TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex);
        MainCharacter._Location = TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex;

        for (int idx = 0; idx < PartyCharacters.Count; ++idx)
        {
            PartyCharacters[idx].StopMove();
            PartyCharacters[idx].transform.localPosition = MainCharacter.transform.localPosition;
            PartyCharacters[idx]._Location = MainCharacter._Location;

            PartyCharacters[idx].SetInvisible(true);
        }

        yield return TGUtil.GetWaitForSeconds(0.5f);
    }

    /// <summary>
    /// Maps loader progress from 0 to 1 onto the 0.4 to 0.73 band of the loading bar; for example
    /// 0.5 gives 0.4 + 0.165 = 0.565.
    /// </summary>
    void DungeonFieldLoading(float progress)
    {
        TGUIWndScrLoading.Instance.SetProgress(0.4f + progress * 0.33f);
    }


    IEnumerator LoadDungeonField()
    {
        PlayBGM();

        TGUIWndScrLoading.Instance.SetProgress(0.4f);

        // The asset is preloaded asynchronously as VOLITILE with progress reporting, and the
        // synchronous Load on the next line then fetches it.
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Models/Environment/DungeonField/" + RelDungeonTable.Prefab, "prf", TGLoader.AssetType.VOLITILE, DungeonFieldLoading));

        GameObject DungeonFieldObjectPrefab = TGLoader.Load("Models/Environment/DungeonField/" + RelDungeonTable.Prefab, "prf") as GameObject;
        // If the prefab is missing, no field is instantiated, lightMapHandler stays null and no
        // camera bounds are set.
        if (DungeonFieldObjectPrefab != null)
        {
            DungeonFieldObject = GameObject.Instantiate(DungeonFieldObjectPrefab);
            lightMapHandler = DungeonFieldObject.GetComponent<TGLightMapDataHandler>();
            DungeonFieldObject.transform.parent = transform.FindChild("3DRoot");
            DungeonFieldObject.transform.localPosition = Vector3.zero;

            Collider[] colliders = DungeonFieldObject.GetComponentsInChildren<Collider>();
            // Camera drag bounds are computed from all colliders inside the field, including
            // inactive-free child colliders returned by GetComponentsInChildren.
            Bounds Bounds = TGDraggableCamera.CalcBoundsAndSetDragObject(colliders);
            TGDraggableCamera.Instance.SetBounds(Bounds);
        }

        TGUIWndScrLoading.Instance.SetProgress(0.73f);

        // Global shader properties are reset to white before the lightmaps and light colour are
        // applied.
        TGUtil.ResetGlobalShaderProp(Color.white);

        yield return StartCoroutine(ApplyTOD());
    }

    /// <summary>
    /// Loads LightMapTextureCnt lightmap textures in sequence; with Prefab "P" and i = 0 the path
    /// is "Textures/LightMaps/DungeonFields/P/&lt;curTime&gt;/Lightmap-0_comp_light" when time of
    /// day is used, or the same path without the time folder otherwise.
    /// </summary>
    public IEnumerator ApplyTOD()
    {
        // Time of Day.
        TGEnvSystem.TimeOfDay curTime = TGEnvSystem.Instance.ResetTimeOfDay();

        // Only a handler that opts into time of day uses the per-time folder; the else branch also
        // runs when lightMapHandler is null, so default lightmaps are still loaded and applied.
        if (lightMapHandler && lightMapHandler.UseTimeOfDay)
        {
            TGEnvSystem.Instance.ResetWeather();

            for (int i = 0; i < TGLightMapDataHandler.LightMapTextureCnt; i++)
            {
                yield return TGLoader.Instance.StartCoroutine(
                    TGLoader.LoadAsync("Textures/LightMaps/DungeonFields/" + RelDungeonTable.Prefab + "/" + curTime + "/Lightmap-" + i.ToString() + "_comp_light", "tex"));
            }

            TGLightMapDataHandler.ApplyLightMap("Textures/LightMaps/DungeonFields/" + RelDungeonTable.Prefab + "/" + curTime);
            TGEnvSystem.Instance.PopulateTOD();
        }
        else
        {
            for (int i = 0; i < TGLightMapDataHandler.LightMapTextureCnt; i++)
            {
                yield return TGLoader.Instance.StartCoroutine(
                    TGLoader.LoadAsync("Textures/LightMaps/DungeonFields/" + RelDungeonTable.Prefab + "/Lightmap-" + i.ToString() + "_comp_light", "tex"));
            }

            TGLightMapDataHandler.ApplyLightMap("Textures/LightMaps/DungeonFields/" + RelDungeonTable.Prefab);

            // Weather and light colour need the handler, so they are skipped when the field has
            // none.
            if (lightMapHandler)
            {
                // Environmental Data.
                if (lightMapHandler.UseWeather)
                {
                    TGEnvSystem.Instance.ResetWeather();
                }

                lightMapHandler.SetLightColor();
            }
        }
    }

    /// <summary>
    /// Places the character by assigning _Location directly, whereas tap handling and the party
    /// follow routine assign Location.
    /// </summary>
    public IEnumerator CreateCharacter()
    {
        MainCharacter = Instantiate(CharacterPrefab).GetComponent<TGDungeonFieldCharacter>();
        MainCharacter.transform.parent = transform.FindChild("3DRoot");
        MainCharacter.transform.localPosition = GetNodePosition(TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex);
        MainCharacter._Location = TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex;
        MainCharacter.transform.localScale = TGDungeonFieldConst.Instance.CharacterScale;
        MainCharacter.characterType = TGDungeonFieldCharacter.CharacterType.MAIN_CHARACTER;

        // At the gate the character faces its first linked node, which requires the gate to have
        // at least one link; elsewhere it restores the saved rotation.
        if (MainCharacter.Location == TGDungeonFieldNode.GateNodeIndex)
        {
            TGDungeonFieldNode Node = TGDungeonFieldNodeManager.Instance.GetNode(TGDungeonFieldNode.GateNodeIndex);
            Vector3 dir = Node.linkedNodes[0].transform.position - Node.transform.position;
            MainCharacter.Forward = dir.normalized;

        }
        else
        {
            MainCharacter.Rotation = TGMasterLocationInfo.Instance.CurRotation;
        }

        MainCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(TGHeroes.Instance.GetHero(TGMasterInfos.Instance.DefaultcharacterIndex).CharacterInfo.CharacterID);

        TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(MainCharacter.CharacterTable.CharPrefab);
        // Character data must finish loading before the sprite is created.
        yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable));

        MainCharacter.CreateSprite();
        MainCharacter.UpdateSprite();

        MainCharacter.StartCharacterBase();

        TGUIWndScrLoading.Instance.SetProgress(0.8f);

        // Followers copy the main character's position, location and rotation, so they are built
        // only after it is set up.
        yield return StartCoroutine(ResetPartyCharacters());
    }

    /// <summary>
    /// Users without location data are skipped.
    /// </summary>
    void CreateUsers()
    {
        var CharEnum = TGUserManager.Instance.GetMoveSyncChars().GetEnumerator();
        while (CharEnum.MoveNext())
        {
            TGUserData userData = CharEnum.Current.Value;
            if (userData.getUserLocationData == false)
                continue;

            StartCoroutine(CreateUser(userData));

            // CreateUser adds to UserCharacters before its first yield, so the count already
            // includes a user accepted by the call just started.
            TGUIWndScrLoading.Instance.SetProgress(0.95f + UserCharacters.Count * 0.1f);
        }
    }

    /// <summary>
    /// Characters are made only for users in a dungeon on the same field node index as the local
    /// player, and only when TGGlobal.ShowCharacters is set.
    /// </summary>
    IEnumerator CreateUser(TGUserData userdata)
    {
        if (!TGGlobal.ShowCharacters)
        {
            yield break;
        }

        if (UserCharacters.ContainsKey(userdata.UserUID))
        {
            yield break;
        }

        if (userdata.fieldlocation == TGMasterLocationInfo.Instance.CurFieldNodeIndex &&
            userdata.isDungeon == true)
        {
            TGDungeonFieldCharacter userCharacter = Instantiate(CharacterPrefab).GetComponent<TGDungeonFieldCharacter>();
            userCharacter.transform.parent = transform.FindChild("3DRoot");
            userCharacter.transform.localScale = TGDungeonFieldConst.Instance.CharacterScale;
            userCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(userdata.DefaultCharacter);
            userCharacter.characterType = TGDungeonFieldCharacter.CharacterType.FRIEND_CHARACTER;
            userCharacter.FriendData = userdata;
            userCharacter.Rotation = userdata.rotation;

            //validate the dungeonLocation data
            if (TGDungeonFieldNodeManager.Instance.GetNode(userdata.dungeonLocation) == null)
            {
                userdata.dungeonLocation = TGDungeonFieldNode.GateNodeIndex;
            }
            userCharacter._Location = userdata.dungeonLocation;
            userCharacter.transform.localPosition = TGDungeonFieldNodeManager.Instance.GetNode(userdata.dungeonLocation).transform.position;

            // The entry is registered before the asynchronous load, so a repeated call in the
            // meantime exits at the ContainsKey check.
            UserCharacters.Add(userdata.UserUID, userCharacter);

            if (userCharacter.CharacterTable != null)
            {
                TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(userCharacter.CharacterTable.CharPrefab);
                yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable));
            }
            // Unity's == reports a destroyed object as null, so a character removed by RemoveUser
            // during loading is not initialised.
            if (userCharacter == null)
            {
                yield break;
            }

            userCharacter.CreateSprite();
            userCharacter.UpdateSprite();
            userCharacter.StartCharacterBase();
        }
    }

    /// <summary>
    /// Rebuilds the followers from scratch, creating them one at a time.
    /// </summary>
    public IEnumerator ResetPartyCharacters()
    {
        for (int i = 0; i < PartyCharacters.Count; i++)
        {
            GameObject.Destroy(PartyCharacters[i].gameObject);
        }

        PartyCharacters.Clear();

        long[] members = TGMasterInfos.Instance.GetCurrentMembers(false);
        for (int i = 0; i < members.Length; i++)
        {
            // Empty slots (zero or less) and the main character's own entry are skipped; progress
            // uses the raw slot index, so slot 1 shows 0.9.
            if (members[i] > 0 && members[i] != TGMasterInfos.Instance.DefaultcharacterIndex)
            {
                TGUIWndScrLoading.Instance.SetProgress(0.8f + i * 0.1f);
                yield return StartCoroutine(CreatePartyCharacter(members[i], -1));
            }
        }
    }

    /// <summary>
    /// An inventoryID of -1 means charIdx is used directly as the character table ID; otherwise the
    /// hero's character ID is looked up.
    /// </summary>
    public IEnumerator CreatePartyCharacter(long inventoryID, int charIdx)
    {
        TGDungeonFieldCharacter PartyCharacter = Instantiate(CharacterPrefab).GetComponent<TGDungeonFieldCharacter>();
        PartyCharacter.transform.parent = transform.FindChild("3DRoot");
        PartyCharacter.transform.localPosition = MainCharacter.transform.localPosition;
        PartyCharacter._Location = MainCharacter._Location;
        PartyCharacter.transform.localScale = TGDungeonFieldConst.Instance.CharacterScale;
        PartyCharacter.characterType = TGDungeonFieldCharacter.CharacterType.PARTY_CHARS;
        PartyCharacter.Rotation = MainCharacter.Rotation;

        if (inventoryID != -1)
        {
            PartyCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(TGHeroes.Instance.GetHero(inventoryID).CharacterInfo.CharacterID);
        }
        else
        {
            PartyCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(charIdx);
        }

        TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(PartyCharacter.CharacterTable.CharPrefab);
        yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable));

        PartyCharacter.CreateSprite();
        PartyCharacter.UpdateSprite();

        PartyCharacter.StartCharacterBase();

        // The follower joins the list only after its data and sprite are ready.
        PartyCharacters.Add(PartyCharacter);
    }

    /// <summary>
    /// Returns null when the node has no stage, the stage is already cleared, or the display
    /// character is not in the table; the returned object is not tracked here, so OnDestroy does
    /// not remove it.
    /// </summary>
    public TGDungeonFieldCharacter CreateNodeDispCharacters(TGDungeonFieldNode dungeonFieldNode)
    {
        if (dungeonFieldNode.StageTableData == null)
        {
            return null;
        }

        if (TGStageInfos.Instance.IsClearStage(dungeonFieldNode.StageTableData.Index))
        {
            return null;
        }

        TGCharsTable.Character Character = TGCharsTable.Instance.GetCharacter(dungeonFieldNode.StageTableData.DispChar);
        if (Character == null)
        {
            return null;
        }

        TGDungeonFieldCharacter characterMapObj = Instantiate(CharacterPrefab).GetComponent<TGDungeonFieldCharacter>();
        characterMapObj.transform.parent = transform.FindChild("3DRoot");
        // The character is placed one unit above the node, at 1.2 times the normal character
        // scale, facing along the node's forward direction.
        characterMapObj.transform.localPosition = dungeonFieldNode.transform.position + new Vector3(0, 1.0f, 0);
        characterMapObj._Location = dungeonFieldNode.nodeIndex;
        characterMapObj.transform.localScale = TGDungeonFieldConst.Instance.CharacterScale * 1.2f;
        characterMapObj.characterType = TGDungeonFieldCharacter.CharacterType.NODE_DISP_CHAR;
        characterMapObj.Forward = dungeonFieldNode.transform.forward;

        characterMapObj.CharacterTable = Character;

        characterMapObj.CreateSprite();
        characterMapObj.UpdateSprite();

        characterMapObj.StartCharacterBase();

        return characterMapObj;
    }

    public void PlayBGM()
    {
        TGSoundManager.Instance.ChangeBGM(TGBgmsTable.Instance.GetBGM(RelDungeonTable.BGM).Index);//DungeonBGM
    }

    /// <summary>
    /// Returns the node's world position, or the zero vector for an unknown index; callers assign
    /// it as a local position under "3DRoot".
    /// </summary>
    public Vector3 GetNodePosition(int nodeIndex)
    {
        TGDungeonFieldNode CurNode = TGDungeonFieldNodeManager.Instance.GetNode(nodeIndex);
        if (CurNode)
        {
            return CurNode.transform.position;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Taps are ignored during a scene change, while a node request is pending, while a top bar
    /// window is open, or while a wait ring is showing.
    /// </summary>
    public void OnNodeTapped(TGDungeonFieldNode node)
    {
        if (TGSceneManager.Instance.NowChangingScene)
            return;

        if (TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode)
            return;

        if (TGUITopBar.Instance.GetCurWindow() != null)
            return;

        if (TGWaitRing.Instance.ShowCount > 0)
            return;

        // Tapping the node the idle character already stands on counts as arriving there;
        // otherwise the tapped node becomes the new Location.
        if (node.nodeIndex == MainCharacter.Location && MainCharacter.IsMoving == false)
        {
            OnNodeArrive(node);
            return;
        }

        MainCharacter.Location = node.nodeIndex;
    }

    /// <summary>
    /// Entry nodes show the entry button, gate and exit nodes leave the field, and any other node
    /// type does nothing.
    /// </summary>
    public void OnNodeArrive(TGDungeonFieldNode node)
    {
        if (node.nodeType == TGDungeonFieldNode.NodeType.EntryNode)
        {
            TGWorldUI.Instance.ShowEntryButton(node);
        }
        else if (node.nodeType == TGDungeonFieldNode.NodeType.GateNode ||
                 node.nodeType == TGDungeonFieldNode.NodeType.ExitNode)
        {
            OnDungeonFieldExit();
        }
    }

    public void OnDungeonFieldExit()
    {
        // ReqEnterDungeonFieldNode acts as a single-request guard, and while it is set
        // OnNodeTapped also ignores taps.
        if (TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode)
            return;

        TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode = true;

        // The current location is saved before the node index is overwritten with the gate and the
        // exit packet is sent.
        TGMasterLocationInfo.Instance.SaveCurLocationInfo();

        TGMasterLocationInfo.Instance.IsInDungeonField = false;
        TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = TGDungeonFieldNode.GateNodeIndex;
        TGMasterLocationInfo.Instance.SendMovePacket(TGWWWPacketHandler.Instance.OnReceiveExitDungeonPacket);

        TGMasterLocationInfo.Instance.ResetLocationInfo();
    }

    /// <summary>
    /// Clamps the exit indicator to an ellipse: with ScreenRate 1 and a 1000 pixel screen, the x
    /// semi-axis is 800 and the y semi-axis is 400, so a point at (1600, 0) fails the test
    /// (1600²/800² = 4) and gets Ratio = 320000 / 640000 = 0.5, landing on (800, 0).
    /// </summary>
    void LateUpdate()
    {
        if (ExitIndicator)
        {
            float ScreenRate = Screen.height / TGGlobal.DefaultScreenHeight;

            // The indicator sits 150 units above the start node's projected screen position.
            Vector3 ScreenPos = TGUtil.GetPosInScreen(TGDungeonFieldNodeManager.Instance.StartNode.transform.position) + new Vector3(0, 150.0f, 0);

            float Height = Screen.height * 1.6f * 0.5f / ScreenRate;
            float Width = Screen.height * 0.8f * 0.5f / ScreenRate;

            float WidthSq = Width * Width;
            float HeightSq = Height * Height;

            if (ScreenPos.x * ScreenPos.x / HeightSq + ScreenPos.y * ScreenPos.y / WidthSq > 1.0f)
            {
                // Scaling by this ratio moves the point along its direction from the origin until
                // it lies exactly on the ellipse.
                float Ratio = Height * Width / Mathf.Sqrt(HeightSq * ScreenPos.y * ScreenPos.y + WidthSq * ScreenPos.x * ScreenPos.x);

                ScreenPos.x = Ratio * ScreenPos.x;
                ScreenPos.y = Ratio * ScreenPos.y;

                Vector3 ScreenDir = ScreenPos.normalized;
                float Angle = Mathf.Atan2(ScreenDir.y, ScreenDir.x) * Mathf.Rad2Deg;

                // Outside the ellipse the arrow is rotated by the direction angle plus 90 degrees;
                // inside it keeps no rotation.
                TGUtil.GetChild(ExitIndicator.transform, "sprArrow").transform.localRotation = Quaternion.Euler(0.0f, 0.0f, Angle + 90.0f);
            }
            else
            {
                TGUtil.GetChild(ExitIndicator.transform, "sprArrow").transform.localRotation = Quaternion.identity;
            }

            ExitIndicator.transform.localPosition = ScreenPos;
        }
    }

    public void OnDiffiCultyChanged(TGEnums.DungeonDifficulty InDifficulty)
    {
        StartCoroutine(StartChangeDifficulty(InDifficulty));
    }

    /// <summary>
    /// The event UI is enabled and flagged during the 0.5 second dissolve, the nodes are reset and
    /// positions revalidated, and then the UI is disabled and the flag cleared.
    /// </summary>
    IEnumerator StartChangeDifficulty(TGEnums.DungeonDifficulty InDifficulty)
    {
        NeedCallDiableEventUI = true;
        TGEventManager.Instance.EnableEventUI();

        yield return StartCoroutine(TGSceneEffectManager.Instance.StartDissolveEffectRoutine(0.5f));

        TGDungeonFieldNodeManager.Instance.ResetNodes();
        ValidateUserPos();

        TGSceneEffectManager.Instance.Stop();

        TGEventManager.Instance.DisableEventUI();
        NeedCallDiableEventUI = false;
    }

    public void ResetPartyDest()
    {
        // Started by string name so that ValidateUserPos can stop it with StopCoroutine by name.
        StartCoroutine("ResetPartyDestRoutine");
    }

    /// <summary>
    /// The goal is read once, and followers are sent to it one after another with a 0.2 second gap;
    /// three followers leave at 0.2, 0.4 and 0.6 seconds.
    /// </summary>
    IEnumerator ResetPartyDestRoutine()
    {
        int CurGoal = MainCharacter.GoalLocation;
        for (int i = 0; i < PartyCharacters.Count; i++)
        {
            yield return TGUtil.GetWaitForSeconds(0.2f);
            PartyCharacters[i].Location = CurGoal;
        }
    }

    /// <summary>
    /// A known user is moved, an unknown user present in the move-sync list is created, and a move
    /// that is not in a dungeon removes the user.
    /// </summary>
    public void UserMove(TGPacketS2CNotiMoveUser notiMoveUser)
    {
        if (notiMoveUser.isDungeon)
        {
            if (InitFinished == false)
                return;

            if (UserCharacters.ContainsKey(notiMoveUser.uid))
            {
                TGDungeonFieldCharacter userCharacter = UserCharacters[notiMoveUser.uid];
                userCharacter.Location = notiMoveUser.dungeonLocation;
            }
            else
            {
                TGUserData userdata = null;
                if (TGUserManager.Instance.GetMoveSyncChars().TryGetValue(notiMoveUser.uid, out userdata))
                {
                    StartCoroutine(CreateUser(userdata));
                }
            }
        }
        else
        {
            RemoveUser(notiMoveUser.uid);
        }
    }

    /// <summary>
    /// Does nothing when the user has no character.
    /// </summary>
    public void RemoveUser(long userUID)
    {
        TGDungeonFieldCharacter userCharacter = null;
        if (UserCharacters.TryGetValue(userUID, out userCharacter))
        {
            UserCharacters.Remove(userUID);
            GameObject.Destroy(userCharacter.gameObject);
        }
    }
}
