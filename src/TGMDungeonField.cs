/// <summary>
/// Runs one dungeon field scene: it loads shared assets, chooses the tile the player stands on,
/// spawns that tile with its lightmaps, then creates the main character and party and hands control
/// to taps on field nodes. Player location lives in TGMasterLocationInfo as one packed integer
/// (tile index in the high bits, node index in the low bits), which ComposeNodeIndex builds and
/// most methods read back. Warp nodes send a move packet and, on a successful response,
/// OnReceiveWarpTile restarts the tile load through WarpTileRoutine. The flag
/// TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode works as a shared busy lock: it is set
/// before prompts or exit requests, and the cancel and request callbacks clear it again. The static
/// Instance property exposes the live component to other code.
/// </summary>
public class TGMDungeonField : UnityEngine.MonoBehaviour {
    public UnityEngine.Camera MainCamera;
    [System.NonSerialized]
    [UnityEngine.HideInInspector]
    public TGMDungeonFieldCharacter MainCharacter;
    [System.NonSerialized]
    [UnityEngine.HideInInspector]
    public System.Collections.Generic.List<TGMDungeonFieldCharacter> PartyCharacters = new System.Collections.Generic.List<TGMDungeonFieldCharacter>();
    /// <summary>
    /// Dungeon row for TGMasterLocationInfo.Instance.DungeonID, set in Start; its MassiveIndex
    /// selects MassiveDungeonFieldTable, and its Prefab name builds lightmap paths.
    /// </summary>
    [System.NonSerialized]
    [UnityEngine.HideInInspector]
    public TGDungeonsTable.Dungeon RelDungeonTable;
    [System.NonSerialized]
    [UnityEngine.HideInInspector]
    public TGMassivedungeonfieldsTable.MassiveDungeonField MassiveDungeonFieldTable;
    /// <summary>
    /// Table row of the tile currently shown; it is kept in step with CurTileIndex, and LoadTile
    /// reads its Prefab and ClearFlag.
    /// </summary>
    [System.NonSerialized]
    [UnityEngine.HideInInspector]
    public TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile CurTile;
    /// <summary>
    /// Stays -1 until Start or WarpTileRoutine picks a tile.
    /// </summary>
    public int CurTileIndex = -1;
    /// <summary>
    /// Instantiated tile prefab; LoadTile destroys the previous one before loading the next.
    /// </summary>
    private UnityEngine.GameObject CurDungeonTileObject;
    /// <summary>
    /// Loaded in Start before CreateCharacter runs, because every character creator instantiates
    /// it.
    /// </summary>
    private UnityEngine.GameObject CharacterPrefab;
    /// <summary>
    /// Warp node that sent the pending move packet; OnReceiveWarpTile reads it to rebuild the
    /// destination, and WarpTileRoutine clears it.
    /// </summary>
    private TGMDungeonFieldNode WarpStartNode;
    /// <summary>
    /// True from the moment a warp request is sent until WarpTileRoutine finishes, and OnNodeTapped
    /// ignores taps while it is set.
    /// </summary>
    [System.NonSerialized]
    [UnityEngine.HideInInspector]
    public bool NowTryWarpNode;
    /// <summary>
    /// False until Start has built the tile and the characters and has shown the opening effect.
    /// </summary>
    [System.NonSerialized]
    [UnityEngine.HideInInspector]
    public bool InitFinished;
    [System.NonSerialized]
    [UnityEngine.HideInInspector]
    private TGLightMapDataHandler lightMapHandler;
    /// <summary>
    /// Shared buffer that DecomposePos returns; each call overwrites it, so a caller must copy both
    /// values before calling again.
    /// </summary>
    private static int[] DecomposePosedGridPos = new System.Int32[2];
    /// <summary>
    /// Holds the component without keeping it reachable for the garbage collector, and Awake sets
    /// it.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);

    /// <summary>
    /// Set while StartChangeDifficulty has the event UI enabled, so OnDestroy and OnReceiveWarpTile
    /// can disable it if that coroutine is cut off.
    /// </summary>
    private bool NeedCallDisableEventUI;
    /// <summary>
    /// Warp node waiting on the instance-dungeon prompt; OnContinueInstanceDungeon warps from it.
    /// </summary>
    private TGMDungeonFieldNode CurrentFieldNode;
    // Methods
    public TGMDungeonField ( ) {
    }
    /// <summary>
    /// Packs a tile index above bit 16 and a node index below it, e.g. tile 3, node 5 gives (3
    /// &lt;&lt; 16) + 5 = 196613.
    /// </summary>
    public static int ComposeNodeIndex(int tileIndex, int nodeIndex) {
        return (tileIndex << 16) + nodeIndex;
    }
    /// <summary>
    /// Splits a packed value back into [tile, node]: the tile comes from the bits above 16 and the
    /// node from the low 8 bits, so 196613 gives [3, 5].
    /// </summary>
    public static System.Int32[] DecomposePos(int ipos) {
        TGMDungeonField.DecomposePosedGridPos[0] = ipos >> 16;
        TGMDungeonField.DecomposePosedGridPos[1] = ipos & 255;
        return TGMDungeonField.DecomposePosedGridPos;
    }
    /// <summary>
    /// Unsubscribing before subscribing leaves exactly one ApplyQuality and one OnSceneChangeStart
    /// handler for this instance, even if the same handler was already attached.
    /// </summary>
    private void Awake () {
        TGMDungeonField.s_Instance.Target = this;
        TGGlobal.ResetMainCamera();
        TGGlobal.ToggleMainRender(false);
        TGQualitySelector.OnChangeQualityDelegate -= new TGQualitySelector.OnChangeQuality(this.ApplyQuality);
        TGQualitySelector.OnChangeQualityDelegate += new TGQualitySelector.OnChangeQuality(this.ApplyQuality);
        TGSceneManager.OnSceneChangeStart -= new TGSceneManager.SceneChangeCallback(this.OnSceneChangeStart);
        TGSceneManager.OnSceneChangeStart += new TGSceneManager.SceneChangeCallback(this.OnSceneChangeStart);
        TGUITopBar.Instance.ClearGage.SetActive(true);
    }
    /// <summary>
    /// Removes the static event handlers that Awake added, so the static delegates no longer
    /// reference this component after it is destroyed.
    /// </summary>
    private void OnDestroy () {
        TGQualitySelector.OnChangeQualityDelegate -= new TGQualitySelector.OnChangeQuality(this.ApplyQuality);
        TGSceneManager.OnSceneChangeStart -= new TGSceneManager.SceneChangeCallback(this.OnSceneChangeStart);
        if (TGUITopBar.Instance && TGUITopBar.Instance.ClearGage) {
            TGUITopBar.Instance.ClearGage.SetActive(false);
        }
        if (TGUIWndStageRewardItem.Instance != null) {
            TGUIWndStageRewardItem.Instance.OnClose();
        }
        this.PartyCharacters.Clear();
        this.MainCharacter = null;
        this.lightMapHandler = null;
        // Covers the case where StartChangeDifficulty was stopped before its own DisableEventUI
        // call.
        if (this.NeedCallDisableEventUI) {
            if (TGEventManager.Instance) {
                TGEventManager.Instance.DisableEventUI();
            }
            this.NeedCallDisableEventUI = false;
        }
    }
    /// <summary>
    /// Halts the main character so it does not keep walking while the scene switches.
    /// </summary>
    private void OnSceneChangeStart (TGSceneManager.TGScene InScene) {
        if (this.MainCharacter) {
            this.MainCharacter.StopMove();
        }
    }
    /// <summary>
    /// Startup sequence whose order matters: resources before the tile, the tile before node
    /// lookups and lightmaps, and the character before the camera, since SetCamera aims at
    /// MainCharacter.
    /// </summary>
    private System.Collections.IEnumerator Start () {
        TGSceneManager.Instance.ResetReources();
        TGEventManager.Instance.EnableEventUI();
        this.InitFinished = false;
        // The constant prefab is loaded asynchronously in LoadGlobalResources, so the synchronous
        // Load on the next line can return it.
        yield return this.StartCoroutine(this.LoadGlobalResources());
        UnityEngine.GameObject dungeonFieldConstPrefab = (UnityEngine.GameObject) TGLoader.Load("TogData/DungeonField/MDungeonFieldConst", "prf");
        UnityEngine.Object.Instantiate<UnityEngine.GameObject>(dungeonFieldConstPrefab);
        TGUIWndScrLoading.Instance.SetProgress(0.12f);
        this.RelDungeonTable = TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.DungeonID);
        this.MassiveDungeonFieldTable = TGMassivedungeonfieldsTable.Instance.GetMassiveDungeonField(this.RelDungeonTable.MassiveIndex);
        // May reset the stored location to -1 or move it to an instance entrance, so it must run
        // before the branch below.
        this.ValidateUserPos();
        // -1 means no usable location. GetStartTile(true) then finds the entrance tile and also
        // stores and sends the new location.
        if (TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex == -1) {
            this.CurTile = this.GetStartTile(true);
            this.CurTileIndex = this.CurTile.TileIndex;
        } else {
            this.CurTileIndex = TGMasterLocationInfo.GetMDTileIndex();
            this.CurTile = this.MassiveDungeonFieldTable.DungeonTiles[this.CurTileIndex];
        }
        this.PlayBGM();
        yield return this.StartCoroutine(this.LoadTile());
        TGUITopBar.Instance.ResetDifficultyBtn(TGSceneManager.Instance.GetCurrentScene());
        // If the stored node does not exist on the loaded tile, the location falls back to
        // whichever node the manager's Nodes collection enumerates first, packed with the current
        // tile index.
        if (TGMDungeonFieldNodeManager.Instance.GetNode(TGMasterLocationInfo.GetMDNodeIndex()) == null) {
            foreach (System.Collections.Generic.KeyValuePair<int, TGMDungeonFieldNode> nodePair in TGMDungeonFieldNodeManager.Instance.Nodes) {
                TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = TGMasterLocationInfo.ComposeMDNodeIndex(this.CurTileIndex, nodePair.Value.nodeIndex);
                break;
            }
        }
        // Read after LoadTile because the handler sits on the newly instantiated tile object.
        this.lightMapHandler = this.CurDungeonTileObject.GetComponent<TGLightMapDataHandler>();
        yield return this.StartCoroutine(this.ApplyTOD());
        yield return TGUtil.WaitForEndOfFrame;
        this.CharacterPrefab = TGLoader.Load("TogData/DungeonField/MDungeonFieldCharacter", "prf") as UnityEngine.GameObject;
        yield return this.StartCoroutine(this.CreateCharacter());
        TGMDungeonFieldNodeManager.Instance.ResetReachable();
        this.SetCamera();
        TGUIWndScrLoading.Instance.SetProgress(1f);
        yield return TGUtil.WaitForEndOfFrame;
        TGUIWndScrLoading.Instance.Hide();
        // StartEffectRoutine ends at once, so this only costs one coroutine start before
        // StartEffectForce resets the camera.
        yield return this.StartCoroutine(this.StartEffectRoutine());
        this.StartEffectForce();
        TGEventManager.Instance.DisableEventUI();
        this.InitFinished = true;
        TGUITopBar.Instance.SetClearGage();
        yield return TGUtil.GetWaitForSeconds(0.5f);
        yield return TGEventManager.Instance.ShowCompletePoopups();
        // The greeting voice is skipped when returning from a battle.
        if (TGSceneManager.Instance.PrevScene != TGSceneManager.TGScene.TG_BATTLE) {
            TGSoundManager.Instance.PlayVoice(TGSoundManager.Instance.GetLeaderHeroID(TGMasterInfos.Instance.CurrentParty, true), 10);
        }
    }
    /// <summary>
    /// Loads the tile's lightmap textures and applies them. With time-of-day enabled, the path gets
    /// an extra folder named after the current TimeOfDay and weather is reset; otherwise the plain
    /// path is used and the handler's own light color and weather settings apply.
    /// </summary>
    public System.Collections.IEnumerator ApplyTOD () {
        TGEnvSystem.TimeOfDay curTime = TGEnvSystem.Instance.ResetTimeOfDay();
        if (this.lightMapHandler && this.lightMapHandler.UseTimeOfDay) {
            TGEnvSystem.Instance.ResetWeather();
            // One texture per index from 0 to LightMapTextureCnt - 1, each awaited before the next
            // starts.
            for (int i = 0; i < TGLightMapDataHandler.LightMapTextureCnt; i++) {
                yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/LightMaps/MDungeonFields/" + this.RelDungeonTable.Prefab + "/" + curTime.ToString() + "/Lightmap-" + i.ToString() + "_comp_light", "tex", TGLoader.AssetType.VOLITILE, null, false));
            }
            TGLightMapDataHandler.ApplyLightMap("Textures/LightMaps/MDungeonFields/" + this.RelDungeonTable.Prefab + "/" + curTime.ToString());
            TGEnvSystem.Instance.PopulateTOD();
        } else {
            // With no handler on the tile, this branch still loads and applies the plain lightmaps
            // but skips weather and light color.
            for (int i = 0; i < TGLightMapDataHandler.LightMapTextureCnt; i++) {
                yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/LightMaps/MDungeonFields/" + this.RelDungeonTable.Prefab + "/Lightmap-" + i.ToString() + "_comp_light", "tex", TGLoader.AssetType.VOLITILE, null, false));
            }
            TGLightMapDataHandler.ApplyLightMap("Textures/LightMaps/MDungeonFields/" + this.RelDungeonTable.Prefab);
            if (this.lightMapHandler) {
                if (this.lightMapHandler.UseWeather) {
                    TGEnvSystem.Instance.ResetWeather();
                }
                this.lightMapHandler.SetLightColor();
            }
        }
    }
    /// <summary>
    /// Reloads the field after a successful warp; the destination tile comes from the packed
    /// location that OnReceiveWarpTile has just stored.
    /// </summary>
    public System.Collections.IEnumerator WarpTileRoutine () {
        this.CurTileIndex = TGMasterLocationInfo.GetMDTileIndex();
        // A tile index outside the table means the warp leads out of this field, so the player
        // exits the dungeon instead, unless a request is already pending.
        if (this.CurTileIndex >= this.MassiveDungeonFieldTable.DungeonTiles.Count || this.CurTileIndex < 0) {
            if (TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode) {
                yield break;
            }
            TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode = true;
            // Marks the player as outside the dungeon field before the exit move packet is sent.
            TGMasterLocationInfo.Instance.IsInDungeonField = false;
            TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(TGWWWPacketHandler.Instance.OnReceiveExitDungeonPacket));
            yield break;
        }
        this.CurTile = this.MassiveDungeonFieldTable.DungeonTiles[this.CurTileIndex];
        yield return this.StartCoroutine(TGUIWndScrLoading.Instance.Show(TGSceneManager.Instance.GetCurrentScene()));
        // Stopped before the old tile is destroyed in LoadTile, and again after the load, so no
        // movement continues across the reload.
        this.MainCharacter.StopMove();
        this.SetCamera();
        yield return this.StartCoroutine(this.LoadTile());
        yield return TGUtil.WaitForEndOfFrame;
        this.WarpStartNode = null;
        this.MainCharacter._Location = TGMasterLocationInfo.GetMDNodeIndex();
        this.MainCharacter.StopMove();
        this.MainCharacter.transform.localPosition = this.GetNodePosition(TGMasterLocationInfo.GetMDNodeIndex());
        // Party members are stacked on the main character at the new node and hidden.
        for (int i = 0; i < this.PartyCharacters.Count; i++) {
            this.PartyCharacters[i].transform.localPosition = this.MainCharacter.transform.localPosition;
            this.PartyCharacters[i]._Location = TGMasterLocationInfo.GetMDNodeIndex();
            this.PartyCharacters[i].StopMove();
            this.PartyCharacters[i].SetInvisible(true);
        }
        TGMDungeonFieldNodeManager.Instance.ResetReachable();
        TGUITopBar.Instance.ResetDifficultyBtn(TGSceneManager.Instance.GetCurrentScene());
        TGUITopBar.Instance.ResetTopBarTitle(TGSceneManager.Instance.GetCurrentScene());
        TGUIWndScrLoading.Instance.Hide();
        this.StartEffectForce();
        // Clearing this last keeps node taps blocked for the whole reload.
        this.NowTryWarpNode = false;
        TGSceneEffectManager.Instance.Stop();
        // Copies CurFieldNodeIndex into DungeonID after every warp.
        TGMasterLocationInfo.Instance.DungeonID = TGMasterLocationInfo.Instance.CurFieldNodeIndex;
        TGUITopBar.Instance.SetClearGage();
        TGEnvSystem.Instance.PopulateTOD();
    }
    /// <summary>
    /// Preloads shared prefabs and textures into the loader, each awaited in turn, and moves the
    /// loading bar from 0.01 to 0.1; Start fills in the rest later.
    /// </summary>
    public System.Collections.IEnumerator LoadGlobalResources () {
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/DungeonField/MDungeonFieldConst", "prf", TGLoader.AssetType.VOLITILE, null, false));
        TGUIWndScrLoading.Instance.SetProgress(0.01f);
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/DungeonField/MDungeonFieldCharacter", "prf", TGLoader.AssetType.VOLITILE, null, false));
        TGUIWndScrLoading.Instance.SetProgress(0.04f);
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/DungeonField/TreasureBox_Gold", "prf", TGLoader.AssetType.VOLITILE, null, false));
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/DungeonField/TreasureBox_Item", "prf", TGLoader.AssetType.VOLITILE, null, false));
        TGUIWndScrLoading.Instance.SetProgress(0.07f);
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Common/F_O_SteppingStone_NoSC", "prf", TGLoader.AssetType.VOLITILE, null, false));
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Common/F_O_Arrow_Blue", "prf", TGLoader.AssetType.VOLITILE, null, false));
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Common/F_O_Arrow_Gray", "prf", TGLoader.AssetType.VOLITILE, null, false));
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Common/F_O_Arrow_Yellow", "prf", TGLoader.AssetType.VOLITILE, null, false));
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Character/Portal/Portal_Fire", "prf", TGLoader.AssetType.VOLITILE, null, false));
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/FieldObjs/textures/Tex_F_O_SteppingStone_clear", "tex", TGLoader.AssetType.VOLITILE, null, false));
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/FieldObjs/textures/Tex_F_O_SteppingStone_impossible", "tex", TGLoader.AssetType.VOLITILE, null, false));
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/FieldObjs/textures/Tex_F_O_SteppingStone_ins_dun_clear", "tex", TGLoader.AssetType.VOLITILE, null, false));
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/FieldObjs/textures/Tex_F_O_SteppingStone_Possible", "tex", TGLoader.AssetType.VOLITILE, null, false));
        TGUIWndScrLoading.Instance.SetProgress(0.1f);
    }
    /// <summary>
    /// Places the camera for the field view and points it at MainCharacter plus
    /// TGGlobal.FieldCameraOffset, so MainCharacter must already exist.
    /// </summary>
    public void SetCamera () {
        this.MainCamera.orthographic = false;
        this.MainCamera.fieldOfView = 20f;
        this.MainCamera.farClipPlane = 300f;
        this.MainCamera.nearClipPlane = 10f;
        this.MainCamera.transform.localPosition = new UnityEngine.Vector3(-30f, 0f, -185f);
        // Setting forward turns the camera to face along the vector from its own position to the
        // target point.
        this.MainCamera.transform.forward = this.MainCharacter.transform.position + TGGlobal.FieldCameraOffset - this.MainCamera.transform.position;
        this.MainCamera.transform.parent.localRotation = UnityEngine.Quaternion.Euler(30f, 45f, 0f);
    }
    /// <summary>
    /// Resets the camera's local rotation and its zoom distance (SceneManager ZoomValue) and starts
    /// every TGFadeOutAfterLoad coroutine found on the current tile.
    /// </summary>
    public void StartEffectForce () {
        this.MainCamera.transform.localRotation = UnityEngine.Quaternion.Euler(0f, 0f, 0f);
        this.MainCamera.transform.localPosition = new UnityEngine.Vector3(0f, 0f, TGSceneManager.Instance.ZoomValue);
        if (this.CurDungeonTileObject) {
            TGFadeOutAfterLoad[] fadeOuts = this.CurDungeonTileObject.GetComponentsInChildren<TGFadeOutAfterLoad>();
            for (int i = 0; i < fadeOuts.Length; i++) {
                this.StartCoroutine(fadeOuts[i].StartFadeOut());
            }
        }
    }
    public System.Collections.IEnumerator StartEffectRoutine () {
        yield break;
    }
    /// <summary>
    /// Checks the stored location against this field. An out-of-range tile index becomes -1, which
    /// sends Start to the entrance tile.
    /// </summary>
    private void ValidateUserPos () {
        int tileIndex = TGMasterLocationInfo.GetMDTileIndex();
        if (tileIndex < 0 || this.MassiveDungeonFieldTable.DungeonTiles.Count <= tileIndex) {
            TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = -1;
        } else {
            int instanceIndex = this.MassiveDungeonFieldTable.DungeonTiles[tileIndex].InstanceIndex;
            // An instance tile is only kept when the player's InsDungeonID matches this field;
            // otherwise the location moves to that instance's entrance node.
            if (instanceIndex != -1 && TGMasterInfos.Instance.InsDungeonID != this.MassiveDungeonFieldTable.Index) {
                TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = TGMasterLocationInfo.Instance.GetInsDungeonEntranceIndex(instanceIndex);
            }
        }
    }
    /// <summary>
    /// Returns the first tile with an Entrance link whose value equals the current DungeonID, or,
    /// failing that, one equal to the dungeon's MassiveIndex; null if neither exists.
    /// </summary>
    public TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile GetStartTile (bool resetLocation) {
        System.Collections.Generic.List<TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile>.Enumerator tileEnumerator = this.MassiveDungeonFieldTable.DungeonTiles.GetEnumerator();
        while (tileEnumerator.MoveNext()) {
            TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile.sLinks links = tileEnumerator.Current.Links;
            for (int i = 0; i < links.LinkInfos.Count; i++) {
                if (links.LinkInfos[i].Type == TGEnums.NodeType.Entrance && links.LinkInfos[i].Value == TGMasterLocationInfo.Instance.DungeonID) {
                    if (resetLocation) {
                        // The entrance link node's index is its direction value offset by
                        // LinkNodeStart; SetCurDungeonIndex also sends the move packet.
                        this.SetCurDungeonIndex(tileEnumerator.Current.TileIndex, (int) links.LinkInfos[i].Dir + TGMDungeonFieldNode.LinkNodeStart);
                    }
                    return tileEnumerator.Current;
                }
            }
        }
        tileEnumerator = this.MassiveDungeonFieldTable.DungeonTiles.GetEnumerator();
        while (tileEnumerator.MoveNext()) {
            TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile.sLinks links = tileEnumerator.Current.Links;
            for (int i = 0; i < links.LinkInfos.Count; i++) {
                if (links.LinkInfos[i].Type == TGEnums.NodeType.Entrance && links.LinkInfos[i].Value == this.RelDungeonTable.MassiveIndex) {
                    if (resetLocation) {
                        this.SetCurDungeonIndex(tileEnumerator.Current.TileIndex, (int) links.LinkInfos[i].Dir + TGMDungeonFieldNode.LinkNodeStart);
                    }
                    return tileEnumerator.Current;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Picks the Entrance or Exit tile that links to this dungeon's MassiveIndex and has the tile
    /// index nearest to insertTile, but only once the dungeon is conquered; until then it returns
    /// the start tile without changing the location.
    /// </summary>
    public TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile ClosestExitTile (int insertTile) {
        bool isConquered = TGStagesTable.Instance.CheckIsConquered(RelDungeonTable.MassiveIndex);
        if (!isConquered) {
            return GetStartTile(false);
        }
        System.Collections.Generic.List<TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile> exitTiles = new System.Collections.Generic.List<TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile>();
        System.Collections.Generic.List<TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile>.Enumerator tileEnumerator = this.MassiveDungeonFieldTable.DungeonTiles.GetEnumerator();
        while (tileEnumerator.MoveNext()) {
            TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile.sLinks links = tileEnumerator.Current.Links;
            for (int i = 0; i < links.LinkInfos.Count; i++) {
                if (links.LinkInfos[i].Type == TGEnums.NodeType.Entrance || links.LinkInfos[i].Type == TGEnums.NodeType.Exit) {
                    if (links.LinkInfos[i].Value == RelDungeonTable.MassiveIndex) {
                        exitTiles.Add(tileEnumerator.Current);
                    }
                }
            }
        }
        TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile closestTile = null;
        int closestDistance = int.MaxValue;
        // The strict comparison keeps the earlier tile on ties: with insertTile 5 and exit tiles 3
        // and 7, both are 2 away and tile 3 wins. With no matching tiles the method returns null.
        for (int i = 0; i < exitTiles.Count; i++) {
            if (UnityEngine.Mathf.Abs(exitTiles[i].TileIndex - insertTile) < closestDistance) {
                closestTile = exitTiles[i];
                closestDistance = UnityEngine.Mathf.Abs(exitTiles[i].TileIndex - insertTile);
            }
        }
        return closestTile;
    }
    /// <summary>
    /// Stores the packed location and immediately reports it with a move packet that has no
    /// response handler.
    /// </summary>
    public void SetCurDungeonIndex (int tileIndex, int nodeIndex) {
        TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = TGMDungeonField.ComposeNodeIndex(tileIndex, nodeIndex);
        TGMasterLocationInfo.Instance.SendMovePacket(null);
    }
    /// <summary>
    /// Replaces the tile object: it destroys the old one, loads and instantiates CurTile's prefab
    /// under the 3DRoot child, resets its node manager and fits the draggable camera bounds to its
    /// colliders.
    /// </summary>
    private System.Collections.IEnumerator LoadTile () {
        TGUtil.ResetGlobalShaderProp(UnityEngine.Color.white);
        if (this.CurDungeonTileObject) {
            UnityEngine.Object.Destroy(this.CurDungeonTileObject);
        }
        string prefabPath = "Models/Environment/MDungeonField/" + CurTile.Prefab;
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync(prefabPath, "prf", TGLoader.AssetType.VOLITILE, null, false));
        // The asynchronous load above fills the loader, so this synchronous call can fetch the
        // prefab object.
        UnityEngine.Object loadObj = TGLoader.Load(prefabPath, "prf");
        if (loadObj != null) {
            UnityEngine.GameObject root = TGUtil.GetChild(this.transform, "3DRoot");
            this.CurDungeonTileObject = UnityEngine.Object.Instantiate(loadObj) as UnityEngine.GameObject;
            if (root != null) {
                this.CurDungeonTileObject.transform.parent = root.transform;
            }
            this.CurDungeonTileObject.transform.localPosition = UnityEngine.Vector3.zero;
        }
        TGUIWndScrLoading.Instance.SetProgress(0.53f);
        TGMDungeonFieldNodeManager fieldManager = this.CurDungeonTileObject.GetComponent<TGMDungeonFieldNodeManager>();
        if (fieldManager != null) {
            fieldManager.ResetNodes();
        }
        UnityEngine.Collider[] colliders = this.CurDungeonTileObject.GetComponentsInChildren<UnityEngine.Collider>();
        UnityEngine.Bounds Bounds = TGDraggableCamera.CalcBoundsAndSetDragObject(colliders);
        TGDraggableCamera.Instance.SetBounds(Bounds);
        // When the tile's ClearFlag node is conquered, its child named exterior is hidden.
        if (CurTile.ClearFlag != -1 && fieldManager != null) {
            TGMDungeonFieldNode node = fieldManager.GetNode(CurTile.ClearFlag);
            if (node && node.IsConquered) {
                UnityEngine.GameObject ChildObject = TGUtil.GetChild(this.CurDungeonTileObject.transform, "exterior");
                if (ChildObject) {
                    ChildObject.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// Builds the main character from the default hero at the stored node and rotation, loads its
    /// character data before creating the sprite, and then rebuilds the party.
    /// </summary>
    public System.Collections.IEnumerator CreateCharacter () {
        this.MainCharacter = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.CharacterPrefab).GetComponent<TGMDungeonFieldCharacter>();
        this.MainCharacter.transform.parent = this.transform.FindChild("3DRoot");
        this.MainCharacter.transform.localPosition = this.GetNodePosition(TGMasterLocationInfo.GetMDNodeIndex());
        this.MainCharacter._Location = TGMasterLocationInfo.GetMDNodeIndex();
        this.MainCharacter.transform.localScale = TGMDungeonFieldConst.Instance.CharacterScale;
        this.MainCharacter.characterType = TGMDungeonFieldCharacter.CharacterType.MAIN_CHARACTER;
        this.MainCharacter.Rotation = TGMasterLocationInfo.Instance.CurRotation;
        this.MainCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(TGHeroes.Instance.GetHero(TGMasterInfos.Instance.DefaultcharacterIndex).CharacterInfo.CharacterID);
        TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(this.MainCharacter.CharacterTable.CharPrefab);
        yield return this.StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, false));
        this.MainCharacter.CreateSprite();
        this.MainCharacter.UpdateSprite();
        this.MainCharacter.StartCharacterBase();
        TGUIWndScrLoading.Instance.SetProgress(0.67f);
        yield return this.StartCoroutine(ResetPartyCharacters());
    }
    /// <summary>
    /// Destroys any existing party objects and creates one for each current member other than the
    /// default character; zero or negative entries are skipped.
    /// </summary>
    public System.Collections.IEnumerator ResetPartyCharacters () {
        for (int i = 0; i < this.PartyCharacters.Count; i++) {
            UnityEngine.Object.Destroy(this.PartyCharacters[i].gameObject);
        }
        this.PartyCharacters.Clear();
        long[] members = TGMasterInfos.Instance.GetCurrentMembers(false);
        for (int i = 0; i < members.Length; i++) {
            if (members[i] > 0L && members[i] != TGMasterInfos.Instance.DefaultcharacterIndex) {
                yield return this.StartCoroutine(this.CreatePartyCharacter(members[i], -1));
                // Progress grows by 0.2 per member slot index, e.g. the member at index 1 sets
                // 0.67 + 0.2 = 0.87.
                TGUIWndScrLoading.Instance.SetProgress(0.67f + i * 0.2f);
            }
        }
    }
    /// <summary>
    /// Creates one party follower that copies the main character's position, location and rotation,
    /// so MainCharacter must exist first. An inventoryID of -1 selects the character by charIdx
    /// instead of by hero.
    /// </summary>
    public System.Collections.IEnumerator CreatePartyCharacter (long inventoryID, int charIdx) {
        TGMDungeonFieldCharacter PartyCharacter = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.CharacterPrefab).GetComponent<TGMDungeonFieldCharacter>();
        PartyCharacter.transform.parent = this.transform.FindChild("3DRoot");
        PartyCharacter.transform.localPosition = this.MainCharacter.transform.localPosition;
        PartyCharacter._Location = this.MainCharacter._Location;
        PartyCharacter.transform.localScale = TGMDungeonFieldConst.Instance.CharacterScale;
        PartyCharacter.characterType = TGMDungeonFieldCharacter.CharacterType.PARTY_CHARS;
        PartyCharacter.Rotation = this.MainCharacter.Rotation;
        if (inventoryID != -1L) {
            PartyCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(TGHeroes.Instance.GetHero(inventoryID).CharacterInfo.CharacterID);
        } else {
            PartyCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(charIdx);
        }
        TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(PartyCharacter.CharacterTable.CharPrefab);
        yield return this.StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, false));
        PartyCharacter.CreateSprite();
        PartyCharacter.UpdateSprite();
        PartyCharacter.StartCharacterBase();
        // Added only after its data has loaded and its sprite has been built.
        this.PartyCharacters.Add(PartyCharacter);
    }
    /// <summary>
    /// Creates the display character standing on a stage node: it returns null when the node has no
    /// stage, when the stage is already cleared, or when the display character is missing from the
    /// table. It is placed 1 unit above the node, scaled 1.2 times larger and facing the node's
    /// forward.
    /// </summary>
    public TGMDungeonFieldCharacter CreateNodeDispCharacters (TGMDungeonFieldNode dungeonFieldNode) {
        if (dungeonFieldNode.StageTableData == null) {
            return null;
        }
        if (TGStageInfos.Instance.IsClearStage(dungeonFieldNode.StageTableData.Index)) {
            return null;
        }
        TGCharsTable.Character dispCharacter = TGCharsTable.Instance.GetCharacter(dungeonFieldNode.StageTableData.DispChar);
        if (dispCharacter == null) {
            return null;
        }
        TGMDungeonFieldCharacter TDungeonFieldChar = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.CharacterPrefab).GetComponent<TGMDungeonFieldCharacter>();
        TDungeonFieldChar.transform.parent = this.transform.FindChild("3DRoot");
        TDungeonFieldChar.transform.localPosition = dungeonFieldNode.transform.position + new UnityEngine.Vector3(0f, 1f, 0f);
        TDungeonFieldChar._Location = dungeonFieldNode.nodeIndex;
        TDungeonFieldChar.transform.localScale = TGMDungeonFieldConst.Instance.CharacterScale * 1.2f;
        TDungeonFieldChar.characterType = TGMDungeonFieldCharacter.CharacterType.NODE_DISP_CHAR;
        TDungeonFieldChar.Forward = dungeonFieldNode.transform.forward;
        TDungeonFieldChar.CharacterTable = dispCharacter;
        TDungeonFieldChar.CreateSprite();
        TDungeonFieldChar.UpdateSprite();
        TDungeonFieldChar.StartCharacterBase();
        return TDungeonFieldChar;
    }
    /// <summary>
    /// Switches the background music to the dungeon row's BGM entry.
    /// </summary>
    public void PlayBGM () {
        TGBgmsTable.BGM bgmTable = TGBgmsTable.Instance.GetBGM(RelDungeonTable.BGM);
        TGSoundManager.Instance.ChangeBGM(bgmTable.Index);
    }
    /// <summary>
    /// Returns the world position of the node, or Vector3.zero when the node manager does not have
    /// it.
    /// </summary>
    public UnityEngine.Vector3 GetNodePosition (int nodeIndex) {
        TGMDungeonFieldNode fieldNode = TGMDungeonFieldNodeManager.Instance.GetNode(nodeIndex);
        if (fieldNode) {
            return fieldNode.transform.position;
        }
        return UnityEngine.Vector3.zero;
    }
    public void SetCameraPos (UnityEngine.Vector3 position) {
        TGDraggableCamera.Instance.SetDestPos(position);
    }
    /// <summary>
    /// Entry point for taps on a field node. Taps are dropped during a warp, a pending request, a
    /// scene change, an open top-bar window or a visible wait ring.
    /// </summary>
    public void OnNodeTapped (TGMDungeonFieldNode node) {
        if (this.NowTryWarpNode) {
            return;
        }
        if (TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode) {
            return;
        }
        if (TGSceneManager.Instance.NowChangingScene) {
            return;
        }
        if (TGUITopBar.Instance.GetCurWindow() != null) {
            return;
        }
        if (TGWaitRing.Instance.ShowCount > 0) {
            return;
        }
        // A tap on the node the character stands on, while it is not moving, acts on that node.
        // Any other tap assigns the node through the Location property, unlike the direct
        // _Location writes used elsewhere.
        if (node.nodeIndex == this.MainCharacter.Location && MainCharacter.IsMoving != true) {
            if (node.nodeType == TGMDungeonFieldNode.NodeType.WarpNode) {
                this.DoLinkAction(node);
            } else {
                TGWorldUI.Instance.ShowEntryButton(node);
            }
        } else {
            this.MainCharacter.Location = node.nodeIndex;
        }
    }
    /// <summary>
    /// Cancel handler of the continue prompt, so its second button asks for a new instance.
    /// </summary>
    private void OnNewInstanceDungeon () {
        this.OnReqEnterInstance();
    }
    /// <summary>
    /// Clears the busy flag, then runs the same warp request as DoLinkAction, but from
    /// CurrentFieldNode. It saves the location, stores the packed target, sends the move packet
    /// with OnReceiveWarpTile as callback, then resets the location info.
    /// </summary>
    private void OnContinueInstanceDungeon () {
        TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode = false;
        this.NowTryWarpNode = true;
        this.WarpStartNode = this.CurrentFieldNode;
        int destWarpNodeIndex = this.GetDestWarpNodeIndex(this.CurrentFieldNode.LinkDir);
        TGMasterLocationInfo.Instance.SaveCurLocationInfo();
        TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = TGMDungeonField.ComposeNodeIndex(this.CurrentFieldNode.LinkInfo.Value, destWarpNodeIndex);
        TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(this.OnReceiveWarpTile));
        TGMasterLocationInfo.Instance.ResetLocationInfo();
    }
    /// <summary>
    /// Handles a warp node by link type. WarpTile and InstanceEntrance links check that the target
    /// tile index is in range. An instance tile opens a confirm window, InstanceExit asks before
    /// leaving, and Entrance or Exit leaves the dungeon. Every other case with a link falls through
    /// to the plain warp request at the end.
    /// </summary>
    public void DoLinkAction (TGMDungeonFieldNode InFieldNode) {
        if (TGSceneManager.Instance.NowChangingScene == true) {
            return;
        }
        if (InFieldNode.nodeType != TGMDungeonFieldNode.NodeType.WarpNode) {
            return;
        }
        if (TGUIWndChat.Instance != null) {
            if (TGUIWndChat.Instance.IsShow() == true) {
                return;
            }
        }
        if (TGUIWndStageRewardItem.Instance) {
            TGUIWndStageRewardItem.Instance.OnClose();
        }
        // A warp node without LinkInfo does nothing.
        if (InFieldNode.LinkInfo != null) {
            if (InFieldNode.LinkInfo.Type == TGEnums.NodeType.WarpTile) {
                if (InFieldNode.LinkInfo.Value >= this.MassiveDungeonFieldTable.DungeonTiles.Count) {
                    return;
                }
            } else {
                if (InFieldNode.LinkInfo.Type == TGEnums.NodeType.InstanceEntrance) {
                    if (InFieldNode.LinkInfo.Value >= this.MassiveDungeonFieldTable.DungeonTiles.Count) {
                        return;
                    }
                    // An InstanceEntrance whose target tile has InstanceIndex -1 is treated as an
                    // ordinary warp below.
                    if (this.MassiveDungeonFieldTable.DungeonTiles[InFieldNode.LinkInfo.Value].InstanceIndex != -1) {
                        this.CurrentFieldNode = InFieldNode;
                        // Without a matching instance the player can only enter a new one; with
                        // one, the prompt offers continue or renew.
                        if (TGMasterInfos.Instance.InsDungeonID != this.MassiveDungeonFieldTable.Index) {
                            // The flag stays set while the window is open and is cleared by
                            // whichever callback runs.
                            TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode = true;
                            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgCheckEnterInstance", TGUIMsg.MsgType.OK_CANCEL, new TGUIMsg.OkDelegate(this.OnReqEnterInstance), new TGUIMsg.CancelDelegate(this.OnReqCancelEnterInstance), string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, new TGUIMsg.CancelDelegate(this.OnReqCancelEnterInstance));
                            return;
                        }
                        TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode = true;
                        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgCheckContinueInstance", TGUIMsg.MsgType.OK_CANCEL, new TGUIMsg.OkDelegate(this.OnContinueInstanceDungeon), new TGUIMsg.CancelDelegate(this.OnNewInstanceDungeon), "UIMsgContinue", "UIMsgRenew", 0, TGUIMsg.MoneyViewTpye.None, new TGUIMsg.CancelDelegate(this.OnReqCancelEnterInstance));
                        return;
                    }
                } else {
                    if (InFieldNode.LinkInfo.Type == TGEnums.NodeType.InstanceExit) {
                        TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode = true;
                        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgCheckExitInstance", TGUIMsg.MsgType.YES_NO, new TGUIMsg.OkDelegate(this.OnReqExitInsDungeon), new TGUIMsg.CancelDelegate(this.OreReqExitInstanceCancel), string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, new TGUIMsg.CancelDelegate(this.OreReqExitInstanceCancel));
                        return;
                    }
                    if (InFieldNode.LinkInfo.Type == TGEnums.NodeType.Entrance || InFieldNode.LinkInfo.Type == TGEnums.NodeType.Exit) {
                        this.OnMDungeonFieldExit(InFieldNode);
                        TGSoundManager.Instance.PlayVoice(TGSoundManager.Instance.GetLeaderHeroID(TGMasterInfos.Instance.CurrentParty, true), 11);
                        return;
                    }
                }
            }
            // Blocks further taps until WarpTileRoutine finishes, and remembers the start node for
            // the response handler.
            this.NowTryWarpNode = true;
            this.WarpStartNode = InFieldNode;
            int destWarpNodeIndex = this.GetDestWarpNodeIndex(InFieldNode.LinkDir);
            TGMasterLocationInfo.Instance.SaveCurLocationInfo();
            TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = TGMDungeonField.ComposeNodeIndex(InFieldNode.LinkInfo.Value, destWarpNodeIndex);
            TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(this.OnReceiveWarpTile));
            TGMasterLocationInfo.Instance.ResetLocationInfo();
        }
    }
    /// <summary>
    /// Maps the link direction to a link node index on the destination tile: Left gives
    /// LinkNodeStart + 1, Right gives LinkNodeStart, Top gives +3 and Bottom gives +2. Any other
    /// value gives -1.
    /// </summary>
    public int GetDestWarpNodeIndex (TGEnums.MDungeonLinkDirType Dir) {
        int destWarpNodeIdx = -1;
        if (Dir == TGEnums.MDungeonLinkDirType.Left) {
            destWarpNodeIdx = TGMDungeonFieldNode.LinkNodeStart + 1;
        } else if (Dir == TGEnums.MDungeonLinkDirType.Right) {
            destWarpNodeIdx = TGMDungeonFieldNode.LinkNodeStart;
        } else if (Dir == TGEnums.MDungeonLinkDirType.Top) {
            destWarpNodeIdx = TGMDungeonFieldNode.LinkNodeStart + 3;
        } else if (Dir == TGEnums.MDungeonLinkDirType.Bottom) {
            destWarpNodeIdx = TGMDungeonFieldNode.LinkNodeStart + 2;
        }
        return destWarpNodeIdx;
    }
    /// <summary>
    /// Leaves the dungeon through a node's link. The target is the linked town when the player is
    /// flagged as in town and the town exists, and the node's link value otherwise. The busy flag
    /// prevents a second exit request.
    /// </summary>
    public void OnMDungeonFieldExit (TGMDungeonFieldNode InFieldNode) {
        if (TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode) {
            return;
        }
        TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode = true;
        TGTownsTable.Town linkTown = TGTownsTable.Instance.GetTown(RelDungeonTable.LinkTown);
        if (TGMasterLocationInfo.Instance.IsInTown && linkTown != null) {
            TGMasterLocationInfo.Instance.CurFieldNodeIndex = linkTown.Index;
        } else {
            TGMasterLocationInfo.Instance.CurFieldNodeIndex = InFieldNode.LinkInfo.Value;
        }
        // IsInDungeonField is false only while SendMovePacket runs and is set back to true right
        // after it returns.
        TGMasterLocationInfo.Instance.IsInDungeonField = false;
        TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(TGWWWPacketHandler.Instance.OnReceiveExitDungeonPacket));
        TGMasterLocationInfo.Instance.IsInDungeonField = true;
    }
    /// <summary>
    /// Same exit as the overload above, but without a node. When the town case does not apply,
    /// CurFieldNodeIndex keeps its existing value.
    /// </summary>
    public void OnMDungeonFieldExit () {
        if (TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode) {
            return;
        }
        TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode = true;
        TGTownsTable.Town linkTown = TGTownsTable.Instance.GetTown(RelDungeonTable.LinkTown);
        if (TGMasterLocationInfo.Instance.IsInTown && linkTown != null) {
            TGMasterLocationInfo.Instance.CurFieldNodeIndex = linkTown.Index;
        }
        TGMasterLocationInfo.Instance.IsInDungeonField = false;
        TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(TGWWWPacketHandler.Instance.OnReceiveExitDungeonPacket));
        TGMasterLocationInfo.Instance.IsInDungeonField = true;
    }
    /// <summary>
    /// Requests entry to a new instance of this field at the current difficulty plus one, reading
    /// the table through the static Instance, and clears the busy flag once the request has been
    /// issued.
    /// </summary>
    private void OnReqEnterInstance () {
        TGPacketEnterMassiveDungeon enterPacket = new TGPacketEnterMassiveDungeon(Instance.MassiveDungeonFieldTable.Index, (int) TGMasterInfos.GetCurrentDifficulty(-1) + 1);
        TGWWW.Instance.RequestHttp(enterPacket, new TGWWW.OnResponseDelegate(this.OnEnterInstance), true);
        TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode = false;
    }
    private void OnReqCancelEnterInstance () {
        TGSceneEffectManager.Instance.Stop();
        TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode = false;
    }
    /// <summary>
    /// The &amp;&amp; stops evaluation when Success is false, so Recv["ret"] is read only on
    /// success.
    /// </summary>
    private void OnEnterInstance (bool Success, LitJson.JsonData Recv) {
        if (Success && (bool) Recv["ret"]) {
            this.OnEnterInstance(Recv);
        }
    }
    /// <summary>
    /// Confirmed exit from an instance, moving the player to the entrance of the current tile's
    /// instance.
    /// </summary>
    private void OnReqExitInsDungeon () {
        TGMasterLocationInfo.Instance.MoveToInsDungeonEntrance(this.CurTile.InstanceIndex, false);
        TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode = false;
    }
    private void OreReqExitInstanceCancel () {
        TGWWWPacketHandler.Instance.ReqEnterDungeonFieldNode = false;
    }
    /// <summary>
    /// On success, rebuilds the destination from WarpStartNode, stops every coroutine on this
    /// component and starts the tile reload.
    /// </summary>
    private void OnReceiveWarpTile (bool Success, LitJson.JsonData Recv) {
        if (Success && (bool) Recv["ret"]) {
            int destWarpNodeIndex = this.GetDestWarpNodeIndex(this.WarpStartNode.LinkDir);
            TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = TGMDungeonField.ComposeNodeIndex(this.WarpStartNode.LinkInfo.Value, destWarpNodeIndex);
            // This also ends a running StartChangeDifficulty, so the event UI it enabled is
            // disabled just below.
            this.StopAllCoroutines();
            if (this.NeedCallDisableEventUI) {
                if (TGEventManager.Instance) {
                    TGEventManager.Instance.DisableEventUI();
                }
                this.NeedCallDisableEventUI = false;
            }
            this.StartCoroutine(this.WarpTileRoutine());
        }
    }
    /// <summary>
    /// Started by name so the routine can be found through its string name.
    /// </summary>
    public void ResetPartyDest () {
        this.StartCoroutine("ResetPartyDestRoutine");
    }
    /// <summary>
    /// Sends each follower to the main character's goal, read once at the start, with 0.2 s between
    /// them; three followers leave after 0.2, 0.4 and 0.6 s.
    /// </summary>
    private System.Collections.IEnumerator ResetPartyDestRoutine () {
        int curGoal = this.MainCharacter.GoalLocation;
        for (int i = 0; i < this.PartyCharacters.Count; i++) {
            yield return TGUtil.GetWaitForSeconds(0.2f);
            this.PartyCharacters[i].Location = curGoal;
        }
    }
    public void ApplyQuality () {
    }
    /// <summary>
    /// After the instance data decodes, takes the node at the stored location and continues with
    /// the instance warp from it. It stops if decoding fails or the node is not on the loaded tile.
    /// </summary>
    public void OnEnterInstance (LitJson.JsonData Recv) {
        if (!TGMasterInfos.Instance.DecryptInsDungeonInfo(Recv, false)) {
            return;
        }
        int nodeIndex = TGMasterLocationInfo.GetMDNodeIndex();
        TGMDungeonFieldNode node = TGMDungeonFieldNodeManager.Instance.GetNode(nodeIndex);
        if (node == null) {
            return;
        }
        this.CurrentFieldNode = node;
        this.OnContinueInstanceDungeon();
    }
    public void OnDiffiCultyChanged (TGEnums.DungeonDifficulty InDifficulty) {
        this.StartCoroutine(this.StartChangeDifficulty(InDifficulty));
    }
    /// <summary>
    /// Plays a dissolve effect, rebuilds the nodes and their reachability for the new difficulty
    /// and then checks the stored location again. The event UI stays enabled during this, and
    /// NeedCallDisableEventUI marks that state.
    /// </summary>
    private System.Collections.IEnumerator StartChangeDifficulty (TGEnums.DungeonDifficulty InDifficulty) {
        this.NeedCallDisableEventUI = true;
        TGEventManager.Instance.EnableEventUI();
        yield return this.StartCoroutine(TGSceneEffectManager.Instance.StartDissolveEffectRoutine(0.5f));
        TGMDungeonFieldNodeManager.Instance.ResetNodes();
        TGMDungeonFieldNodeManager.Instance.ResetReachable();
        this.ValidateUserPos();
        TGSceneEffectManager.Instance.Stop();
        TGEventManager.Instance.DisableEventUI();
        this.NeedCallDisableEventUI = false;
    }
    /// <summary>
    /// Scans every Stage node in every tile, resolves it to the stage at the current difficulty and
    /// returns the first tile whose stage has InStageIndex; -1 if none does.
    /// </summary>
    public int GetStageTile (int InStageIndex) {
        for (int tileIdx = 0; tileIdx < this.MassiveDungeonFieldTable.DungeonTiles.Count; tileIdx++) {
            for (int nodeIdx = 0; nodeIdx < this.MassiveDungeonFieldTable.DungeonTiles[tileIdx].Nodes.Nodes.Count; nodeIdx++) {
                if (this.MassiveDungeonFieldTable.DungeonTiles[tileIdx].Nodes.Nodes[nodeIdx].Type == TGEnums.NodeType.Stage) {
                    int stageValue = this.MassiveDungeonFieldTable.DungeonTiles[tileIdx].Nodes.Nodes[nodeIdx].Value;
                    TGStagesTable.Stage stage = TGStagesTable.Instance.GetDiffStage(stageValue, TGMasterInfos.GetCurrentDifficulty(-1));
                    if (stage != null && stage.Index == InStageIndex) {
                        return this.MassiveDungeonFieldTable.DungeonTiles[tileIdx].TileIndex;
                    }
                }
            }
        }
        return -1;
    }
    /// <summary>
    /// Depth-first search over WarpTile and InstanceExit links. CurTile is the tile just come from
    /// and is skipped. Tiles already visited in the search are not entered again, so a longer
    /// cycle such as A to B to C to A also ends.
    /// </summary>
    public bool IsLinkToTile (int InDestTileIndex, int InStartTileIndex, int CurTile) {
        return this.IsLinkToTile(InDestTileIndex, InStartTileIndex, CurTile, new System.Collections.Generic.HashSet<int>());
    }
    /// <summary>
    /// Recursive step for the public overload. visitedTiles is shared across the whole search, so
    /// each start tile is expanded at most once.
    /// </summary>
    private bool IsLinkToTile (int InDestTileIndex, int InStartTileIndex, int CurTile, System.Collections.Generic.HashSet<int> visitedTiles) {
        if (InDestTileIndex == InStartTileIndex) {
            return true;
        }
        // HashSet.Add returns false for a tile already seen, which ends this branch.
        if (!visitedTiles.Add(InStartTileIndex)) {
            return false;
        }
        TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile findTile = null;
        TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile findStartTile = null;
        for (int i = 0; i < this.MassiveDungeonFieldTable.DungeonTiles.Count; i++) {
            if (this.MassiveDungeonFieldTable.DungeonTiles[i].TileIndex == InDestTileIndex) {
                findTile = this.MassiveDungeonFieldTable.DungeonTiles[i];
            }
            if (this.MassiveDungeonFieldTable.DungeonTiles[i].TileIndex == InStartTileIndex) {
                findStartTile = this.MassiveDungeonFieldTable.DungeonTiles[i];
            }
        }
        // Returns false when either tile index is missing from the table.
        if (findTile == null || findStartTile == null) {
            return false;
        }
        for (int i = 0; i < findStartTile.Links.LinkInfos.Count; i++) {
            if (findStartTile.Links.LinkInfos[i].Type != TGEnums.NodeType.WarpTile && findStartTile.Links.LinkInfos[i].Type != TGEnums.NodeType.InstanceExit) {
                continue;
            }
            // Skips the link back to the tile this step came from; on recursion the current start
            // tile becomes that tile.
            if (findStartTile.Links.LinkInfos[i].Value == CurTile) {
                continue;
            }
            if (this.IsLinkToTile(InDestTileIndex, findStartTile.Links.LinkInfos[i].Value, InStartTileIndex, visitedTiles)) {
                return true;
            }
        }
        return false;
    }
    private void Update () {
    }
    /// <summary>
    /// Asks the server for the clear reward of the current dungeon at the current difficulty, with
    /// OnGetDungeonReward as callback.
    /// </summary>
    public void OnDungeonClearReward () {
        TGPacketGetDungeonReward rewardPacket = new TGPacketGetDungeonReward(TGMasterLocationInfo.Instance.DungeonID, (int) TGMasterInfos.GetCurrentDifficulty(-1));
        TGWWW.Instance.RequestHttp(rewardPacket, new TGWWW.OnResponseDelegate(this.OnGetDungeonReward), false);
    }
    /// <summary>
    /// Only a successful response with ret true plays the effect, updates the reward data and
    /// refreshes the clear gauge. Both failure paths just reset the reward window's button state.
    /// </summary>
    private void OnGetDungeonReward (bool Success, LitJson.JsonData Recv) {
        if (Success) {
            if ((bool) Recv["ret"]) {
                if (TGUIWndStageRewardItem.Instance != null) {
                    TGUIWndStageRewardItem.Instance.OnEffect();
                }
                TGDungeonReward.Instance.UpdateDungeonReward((string) Recv["reward"]);
                TGUITopBar.Instance.SetClearGage();
                this.OnEffect();
            } else {
                this.OnRewardState();
            }
        } else {
            this.OnRewardState();
        }
    }
    /// <summary>
    /// Resets the button state before completing the reward window's process, and does nothing when
    /// that window does not exist.
    /// </summary>
    private void OnEffect () {
        if (TGUIWndStageRewardItem.Instance != null) {
            this.OnRewardState();
            TGUIWndStageRewardItem.Instance.CompleteProcess();
        }
    }
    private void OnRewardState () {
        if (TGUIWndStageRewardItem.Instance != null) {
            TGUIWndStageRewardItem.Instance.IsbtnNet = false;
        }
    }
    // Properties
    public static TGMDungeonField Instance {
        // Returns null once the referenced object has been collected or before any Awake has run.
        get {
            return (TGMDungeonField) TGMDungeonField.s_Instance.Target;
        }
    }
}
