/*
 * Runs a turn-based battle scene as a Unity component, from loading the stage to reporting the
 * result. Awake registers the static instance. Start then runs OnStart, which loads shared assets,
 * the stage tables, the enemies and the allies, and plays an optional intro before StageProcedure
 * repeats the current stage node's procedure until the stage is over. Characters are kept in
 * shared collections: m_allies holds one slot dictionary per corps, and m_enemies and m_summons
 * hold the rest. The Create methods fill these collections and link each character to its slot,
 * while RemoveChar and StageChangeRoutine take characters out again. TurnProcedure picks each
 * actor by the smallest remaining action time divided by ACT, serves queued ultimate and item
 * skills first, and runs every chosen skill through SkillProcedure. GetBattleSyncData saves
 * progress as JSON, and ParseBattleSync with ParseBattleSyncChars restores it while loading.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

/// <summary>
/// The single live battle is reached through the static Instance property, which reads a weak
/// reference that OnAwake sets. Many methods read state through Instance rather than through this,
/// so they assume only one battle exists at a time.
/// </summary>
[AddComponentMenu("TG/Battle/BattlePanel")]
class TGBattle : MonoBehaviour
{        
    /// <summary>
    /// Camera assigned in the inspector. OnAwake disables it as soon as the battle wakes; the
    /// battle draws through BattleCamera, which OnStart takes from Camera.main.
    /// </summary>
    public Camera Scene2DCamera;

    #region Member
    /// <summary>
    /// Allied characters grouped by corps. The list index is the corps number, and each dictionary
    /// maps a slot to the character standing there. CreateFriendCharacter adds dictionaries up to
    /// the requested corps. Many paths read index 0 only: sync, turn HP snapshots, movement,
    /// rebirth and the kill flags. At least one dictionary must therefore exist before they run,
    /// and CreateCharacters guarantees it even when the party is switched off.
    /// </summary>
    [NonSerialized][HideInInspector]
    public List<Dictionary<TGSlotPosition, TGBattleCharacter>> m_allies = new List<Dictionary<TGSlotPosition, TGBattleCharacter>>();    //ЙЧПыСЁ_ОЦБК
    /// <summary>
    /// Enemy characters keyed by slot. CreateAIParty clears and refills it for each battle of a
    /// stage. Enemy event characters and enemy-side summons are added here too, and Dictionary.Add
    /// throws if a slot is already taken.
    /// </summary>
    [NonSerialized][HideInInspector]
    public Dictionary<TGSlotPosition, TGBattleCharacter> m_enemies = new Dictionary<TGSlotPosition, TGBattleCharacter>();           //ЙЧПыСЁ_РћСО
    /// <summary>
    /// Every summoned character of either side, in creation order, on top of its entry in the side
    /// dictionary. RemoveChar drops summons from it, and StageChangeRoutine destroys their objects.
    /// </summary>
    [NonSerialized][HideInInspector]
    public List<TGBattleCharacter> m_summons = new List<TGBattleCharacter>();           //ЙЧПыСЁ_МвШЏМі

    /// <summary>
    /// Character that carries the battle item skills. Skills[0] and Skills[1] hold the two item
    /// slots read and written as ItemUse1 and ItemUse2 by the sync code. CreateCharacters creates
    /// it once, and it is never placed in a slot dictionary.
    /// </summary>
    [NonSerialized][HideInInspector]
    public TGBattleCharacter MasterCharacter;                       //ИЖНКХЭ ФГИЏ
    /// <summary>
    /// Cleared by DoDestroy and StageChangeRoutine. The turn loop keeps the acting character in
    /// CurrentCharacter instead.
    /// </summary>
    [NonSerialized][HideInInspector]
    public TGBattleCharacter m_curCharacter;                        //ЧіРч ЧрЕПСпРЮ ФГИЏХЭ

    /// <summary>
    /// Outcome flags for the current stage. StageProcedure sets m_win from the enemy HP, and
    /// SkillProcedure sets m_useUltiSkill when a friendly ultimate runs. SendStageEnd turns these
    /// flags into achievement bits.
    /// </summary>
    [NonSerialized][HideInInspector]
    public TGBattle.BattleResult m_battleResult = new TGBattle.BattleResult();  //РќХѕАсАњ

    /// <summary>
    /// Backing field of ProcessedTime, reset to zero by StageChangeRoutine.
    /// </summary>
    [NonSerialized][HideInInspector]
    float m_processedTime = 0.0f;                       //ХЯ АдРЬСі ФкНК

    /// <summary>
    /// OnStart finds the roots by child name under this object ("3DRoot", "Slots", "Characters").
    /// Spawned characters are parented to CharacterRoot and slot colliders to SlotRoot, and the
    /// rebirth effects go under Root3D.
    /// </summary>
    [NonSerialized][HideInInspector]
    public GameObject Root3D;                           //3D Object ЗчЦЎ
    [NonSerialized][HideInInspector]
    public GameObject SlotRoot;                         //Slot Object ЗчЦЎ
    [NonSerialized][HideInInspector]
    public GameObject CharacterRoot;                    //Character Object ЗчЦЎ
    /// <summary>
    /// OnStart sets this to Camera.main. Its parent transform is the rig that moves to each stage
    /// node, while the camera's own local z is the zoom distance that ZoomOut, ZoomIn and CloseUp
    /// animate.
    /// </summary>
    [NonSerialized][HideInInspector]
    public Camera BattleCamera;
    /// <summary>
    /// Real time taken in OnStart. PlayResult subtracts it from the current real time to show the
    /// clear time in the win window, and StageChangeRoutine resets it to zero.
    /// </summary>
    [NonSerialized][HideInInspector]
    public float StartTime = 0.0f;

    /// <summary>
    /// Bridge to the stage's scripted event actor, created while loading when the stage has one.
    /// DoDestroy and StageChangeRoutine detach it from the actor before dropping it.
    /// </summary>
    protected TGStageEventActor StageEventActor = null;

    /// <summary>
    /// Index of the stage music taken from the BGM table entry. PlayBGM and the intro switch to it.
    /// </summary>
    [NonSerialized][HideInInspector]
    public int BGM;
    /// <summary>
    /// Index of the boss music track, resolved and loaded along with the stage music in Loading.
    /// </summary>
    [NonSerialized][HideInInspector]
    public int BossBGM;

    //Common
    [NonSerialized][HideInInspector]
    protected GameObject CharacterPrefab;
    /// <summary>
    /// UI prefab instantiated for each created character and parented under the battle UI root.
    /// </summary>
    [NonSerialized][HideInInspector]
    protected GameObject CharacterUIPrefab;
    /// <summary>
    /// When IsSetForceAuto is true, IsPlay returns IsForceAuto instead of the user setting. Both
    /// are reset to false at load and on stage change, and on quest stages the play button is
    /// hidden while auto is forced.
    /// </summary>
    [NonSerialized][HideInInspector]
    public bool IsSetForceAuto = false;
    [NonSerialized][HideInInspector]
    public bool IsForceAuto = false;

    /// <summary>
    /// Backing value of UltiGauge. StageChangeRoutine writes it directly, which skips the hero UI
    /// refresh done by the property setter.
    /// </summary>
    [NonSerialized][HideInInspector]
    protected int mUltiGauge; //БиЛьБт АдРЬСі (РћОЦБКРЯ АцПьИИ)
    #endregion
    /// <summary>
    /// The setter ignores any value above TGMasterInfos.MaxUltiGuage and keeps the previous one,
    /// but it still refreshes the hero gauge UI. For example, with a maximum of 10 and a gauge of
    /// 8, setting 12 leaves 8. There is no lower bound, so a negative value is stored.
    /// </summary>
    public virtual int UltiGauge
    {
        set
        {
            if (value <= TGMasterInfos.Instance.MaxUltiGuage)
                mUltiGauge = value;

            TGBattleHeroUIManager.Instance.RefreshUltiGauge();
        }
        get
        {
            return mUltiGauge;
        }
    }

    /// <summary>
    /// StageChangeRoutine resets this to zero. SkillCutInProcedure keeps its own local variable of
    /// the same name instead of using this field.
    /// </summary>
    [NonSerialized][HideInInspector]
    public float oriTimeScale;

    /// <summary>
    /// When false, CreateAIParty returns without spawning any enemies.
    /// </summary>
    [NonSerialized][HideInInspector]
    public bool UseAIParties = true;
    /// <summary>
    /// When false, CreateCharacters skips the player's party but still makes sure one empty ally
    /// dictionary exists.
    /// </summary>
    [NonSerialized][HideInInspector]
    public bool UseMyParties = true;

    /// <summary>
    /// A weak reference, so the static accessor does not hold the battle object alive for the
    /// garbage collector. Instance returns null before OnAwake runs and after the target has been
    /// collected.
    /// </summary>
    protected static System.WeakReference s_Instance = new System.WeakReference(null);

    public static TGBattle Instance
    {
        get
        {
            return (TGBattle)s_Instance.Target;
        }
    }

    #region Public Get / Set
    /// <summary>
    /// BM_ADVENTURE and BM_DUNGEON are aliases with the same value as BM_NORMAL. Any comparison
    /// with BM_NORMAL also matches them, so the three cannot be told apart at run time.
    /// </summary>
    public enum BattleModeEnum
    {
        BM_NORMAL,
        BM_ARENA,
        BM_RAID,
        BM_ADVENTURE = BM_NORMAL,
        BM_DUNGEON = BM_NORMAL,
    }    
    private TGBattle.BattleModeEnum mBattleMode = BattleModeEnum.BM_NORMAL;
    public TGBattle.BattleModeEnum BattleMode
    {
        get { return mBattleMode; }
        set { mBattleMode = value; }
    }

    /// <summary>
    /// CreateSummonCharacter raises OnCharacterAdded and RemoveChar raises OnCharacterRemoved, each
    /// only when a handler is attached.
    /// </summary>
    public delegate void CharacterAddedDelegate(TGBattleCharacter character);
    public delegate void CharacterRemovedDelegate(TGBattleCharacter character);

    public CharacterAddedDelegate OnCharacterAdded;
    public CharacterRemovedDelegate OnCharacterRemoved;

    private float ProcessedTime
    {
        get
        {
            return m_processedTime;
        }
        set
        {
            m_processedTime = value;
        }
    }

    /// <summary>
    /// False only in raid mode on a client that is not the raid room host. Such a client does not
    /// queue skills in CurrentSkillQueue or add gauge points itself. The check reads the static
    /// Instance rather than this object.
    /// </summary>
    public bool NeedControlBattle
    {
        get
        {
            if (Instance.BattleMode == BattleModeEnum.BM_RAID && !TGRaidManager.Instance.IsRaidRoomHost)
                return false;

            return true;
        }
    }

    /// <summary>
    /// True in raid mode when this client controls the battle and a raid manager exists. It guards
    /// every raid relay and raid gauge call made from SkillProcedure.
    /// </summary>
    public bool NeedSendRaidPacket
    {
        get
        {
            if (Instance.BattleMode == BattleModeEnum.BM_RAID && NeedControlBattle && TGRaidManager.Instance != null)
                return true;

            return false;
        }
    }

    /// <summary>
    /// Leader skill of the party leader. It is resolved in Loading and again on stage change, and
    /// it is set to null when the leader's skill index is not in the table.
    /// </summary>
    [NonSerialized][HideInInspector]
    public TGLeaderskillsTable.LeaderSkill LeaderSkill;
    /// <summary>
    /// Leader skill of the helper friend or event friend, resolved only on non-quest stages.
    /// </summary>
    [NonSerialized][HideInInspector]
    public TGLeaderskillsTable.LeaderSkill FriendSkill;

    /// <summary>
    /// Formation of the current party, looked up from the party info at load and on stage change.
    /// </summary>
    [NonSerialized][HideInInspector]
    public TGFormationsTable.Formation PartyFormation;
    #endregion

    /// <summary>
    /// Created at the start of Loading. Preloaded effects and the inactive helper character objects
    /// are parented under it.
    /// </summary>
    [NonSerialized][HideInInspector]
    public GameObject PreLoadRoot;

    /// <summary>
    /// Set by FadeOutUI and cleared by FadeInUI. While it is true, TurnProcedure skips updating the
    /// turn order display.
    /// </summary>
    [NonSerialized][HideInInspector]
    public bool IsUIFadeOut = false;

    /// <summary>
    /// Marker object for the reserved target. RemoveReservedTarget destroys it, and the two fade
    /// methods hide and show it along with the UI.
    /// </summary>
    [NonSerialized][HideInInspector]
    public GameObject TargetEffect;

    [NonSerialized][HideInInspector]
    public float RemainChargeUltiGauge = TGGlobal.GlobalActTime;
    [NonSerialized][HideInInspector]
    public float SpeedChargeUltiGauge = 4.0f;

    /// <summary>
    /// Instantiated AI party objects keyed by character id. LoadingAIResourcesBase and DoDestroy
    /// destroy these objects and clear the dictionary, and a key already present makes the AI
    /// loader skip that id.
    /// </summary>
    protected Dictionary<int, GameObject> LoadedAIPartyObject = new Dictionary<int, GameObject>();

    /// <summary>
    /// Set by ParseBattleSync when saved progress matches the current stage. It makes Loading skip
    /// the opening zoom and the hero UI setup, and it makes IntroProcedure skip the start notice.
    /// StageProcedure clears it after the stage end response arrives.
    /// </summary>
    [NonSerialized][HideInInspector]
    public bool UseSavedData;
    /// <summary>
    /// Copy of the stage's achievement bits, taken in SendStageEnd before this battle's results are
    /// written into them.
    /// </summary>
    [NonSerialized][HideInInspector]
    public System.Collections.BitArray BeforeAchivements;

    /// <summary>
    /// SkillProcedure clears this flag whenever a skill runs.
    /// </summary>
    public bool IsSkillInfoMode;
    public TGSkillBase InfoSkill;

    /// <summary>
    /// Set by ParseBattleSyncChars after saved characters are restored. The next TurnProcedure
    /// skips Shuffle once so the restored action times are kept, and then clears the flag.
    /// </summary>
    private bool IsSyncBattle;
    [NonSerialized][HideInInspector]
    public bool NeedSkipIntroFade;

    /// <summary>
    /// Flags polled by the loops. Rebirth and RetreatOnce end the wait in EliminatedProcedure, and
    /// Retreat ends the stage through IsStageOver and IsBattleOver. KillAllUs and KillAll make the
    /// next OnUpdate set every corps 0 ally, or every enemy, to 0 HP.
    /// </summary>
    [NonSerialized][HideInInspector]
    public bool Rebirth;
    [NonSerialized][HideInInspector]
    public bool Retreat;
    [NonSerialized][HideInInspector]
    public bool RetreatOnce;
    [NonSerialized][HideInInspector]
    public bool KillAllUs;
    [NonSerialized][HideInInspector]
    public bool KillAll;

    /// <summary>
    /// Skill chosen for CurrentCharacter in the turn loop. It is cleared at the start of every pass
    /// and after the loop ends.
    /// </summary>
    [NonSerialized][HideInInspector]
    public TGSkillBase CurrentSkill;
    /// <summary>
    /// Actor chosen by TurnProcedure for this pass, or the caster of a queued skill while that
    /// skill runs. SkillProcedure also checks it when it sets voice damping in raids.
    /// </summary>
    [NonSerialized][HideInInspector]
    public TGBattleCharacter CurrentCharacter;
    /// <summary>
    /// Last actor that had a usable skill, or the caster of the last queued skill. The turn loop
    /// waits on its running skills before letting the next actor start.
    /// </summary>
    [NonSerialized][HideInInspector]
    public TGBattleCharacter LastCharacter;
    [NonSerialized][HideInInspector]
    public List<TGBattleCharacter> IsActionComplete = new List<TGBattleCharacter>();
    [NonSerialized][HideInInspector]
    public bool IsCombo = true;
    [NonSerialized][HideInInspector]
    public float GlobalTime;
    [NonSerialized][HideInInspector]
    public float ProcessTime;
    [NonSerialized][HideInInspector]
    public TGSkillBase[] ActiveSkills;
    [NonSerialized][HideInInspector]
    private TGSkillBase _ReservationSkill;
    /// <summary>
    /// One reserved target shared by all corps. The virtual GetReservedTarget and SetReservedTarget
    /// accept a corps number, but the base versions store and return this single field.
    /// </summary>
    [NonSerialized][HideInInspector]
    private TGBattleCharacter _ReservedTarget;
    /// <summary>
    /// First-in, first-out queue of ultimate skills waiting to run. TurnProcedure serves its head
    /// before any item or normal turn, and the whole queue is cleared when a turn loop ends.
    /// </summary>
    [NonSerialized][HideInInspector]
    public List<TGSkillBase> ReservedUltiSkill = new List<TGSkillBase>();
    /// <summary>
    /// First-in, first-out queue of item skills, served after queued ultimates. After a queued item
    /// skill runs, the item button linked to it asks to consume the item.
    /// </summary>
    [NonSerialized][HideInInspector]
    public List<TGSkillBase> ReservedItemSkill = new List<TGSkillBase>();

    public List<TGSlotPosition> ActiveSlots = new List<TGSlotPosition>();
    public List<TGSlotPosition> SelectedSlots = new List<TGSlotPosition>();
    /// <summary>
    /// Skill picked by the player. The turn loop takes it as CurrentSkill and sets it back to null.
    /// </summary>
    public TGSkillBase SelectedSkill;

    /// <summary>
    /// Returned as the live list by GetCurrentCharacters; callers get no copy.
    /// </summary>
    private List<TGBattleCharacter> CurrentCharacters = new List<TGBattleCharacter>();
    private List<TGSkillBase> CurrentSkills = new List<TGSkillBase>();
    /// <summary>
    /// Skills that are in progress. SkillProcedure adds a skill on entry and removes it after
    /// SkillStart, but only when this client controls the battle.
    /// </summary>
    public List<TGSkillBase> CurrentSkillQueue = new List<TGSkillBase>();

    /// <summary>
    /// Cut-in window, created the first time an ultimate cut-in plays and reused afterwards.
    /// </summary>
    public GameObject SkillCutInObject;
    /// <summary>
    /// Instantiated and deactivated while loading. IntroProcedure shows it and destroys it five
    /// seconds later.
    /// </summary>
    protected GameObject StageStartNotify;

    [HideInInspector]
    public bool SkillChanged;
    public TGSkillBase _AIReservationSkill;
    /// <summary>
    /// Set to end the wait for player input in TurnProcedure once. The wait loop clears it and
    /// re-chooses without using a skill.
    /// </summary>
    public bool TurnReset;

    #region Pure Virtual

    /// <summary>
    /// Tears down battle-wide state. It destroys the battle UI, unloads global resources, clears
    /// pinpoint effects, detaches the stage event actor and empties the character collections.
    /// Character objects themselves are not destroyed here.
    /// </summary>
    public virtual void DoDestroy()
    {
        if( TGBattleUI.Instance && TGBattleUI.Instance.gameObject )
        {
            Destroy( TGBattleUI.Instance.gameObject );
        }        

        TGLoader.UnloadGlobalResources();
        TGPinPoint.ClearAllEffectsPinpoint();

        if (StageEventActor != null)
        {
            StageEventActor.EventActor.RemoveAllQuestObject();
            StageEventActor.EventActor.EventActorInterface = null;
            StageEventActor = null;
        }

        if (TGSoundManager.Instance)
        {
            TGSoundManager.Instance.ClearPreLoadSound();
        }

        // AI party objects owned by this battle are destroyed before the dictionary is emptied, so
        // none remain in the scene.
        foreach (var go in LoadedAIPartyObject.Values)
            Destroy(go);
        LoadedAIPartyObject.Clear();

        if (TGWndOpenHelper.Instance)
        {
            TGWndOpenHelper.Instance.HideSkillTooltip();
        }

        m_curCharacter = null;
        m_allies.Clear();
        m_enemies.Clear();
        m_summons.Clear();
    }

    /// <summary>
    /// Unity destroy hook. The cleanup lives in the virtual DoDestroy, so derived battle types can
    /// add to it.
    /// </summary>
    void OnDestroy()
    {
        DoDestroy();
    }

    /// <summary>
    /// Runs before Start. It resets and hides the main render, and then OnAwake registers the
    /// instance so that Instance works throughout the loading chain.
    /// </summary>
    void Awake()
    {
        TGGlobal.ResetMainCamera();
        TGGlobal.ToggleMainRender(false);

        OnAwake();
    }

    /// <summary>
    /// Registers this object as the battle instance, disables the 2D camera and empties the static
    /// list of preloaded movie prefabs.
    /// </summary>
    public virtual void OnAwake()
    {
        s_Instance.Target = this;
        Scene2DCamera.enabled = false;

        TGMovie.PreloadPrefabs.Clear();
    }

    /// <summary>
    /// Sets the camera to a narrow 10-degree perspective with clip planes at 10 and 300. It places
    /// the camera at the zoomed-in local z with no rotation on its parent rig. It is called at
    /// start and again after the intro releases the camera.
    /// </summary>
    public virtual void SetCamera()
    {
        BattleCamera.orthographic = false;
        BattleCamera.fieldOfView = 10;
        BattleCamera.farClipPlane = 300;
        BattleCamera.nearClipPlane = 10;
        BattleCamera.transform.localPosition = new Vector3( 0, 0, TGBattleConst.Instance.CameraZoomInZ );
        BattleCamera.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Whether the battle plays automatically. A forced value wins whenever IsSetForceAuto is set.
    /// Raid mode always plays, and arena and normal modes follow the user's play setting.
    /// </summary>
    public virtual bool IsPlay
    {
        get
        {
            if (IsSetForceAuto)
                return IsForceAuto;
            else
            {
                if (BattleMode == BattleModeEnum.BM_ARENA)
                {
                    return TGSettings.Instance.IsSettingPlay;
                }
                else if (BattleMode == BattleModeEnum.BM_RAID)
                {                                       
                    return true;
                }
                else
                {
                    return TGSettings.Instance.IsSettingPlay;
                }
            }
        }
    }

    /// <summary>
    /// For allies it returns one random corps dictionary, using an integer Random.Range(0, Count),
    /// so at least one corps must exist. For enemies it returns the shared dictionary itself, not a
    /// copy.
    /// </summary>
    public Dictionary<TGSlotPosition, TGBattleCharacter> GetTeam(bool IsFriendly)
    {
        if (IsFriendly == true)
        {
            int idx = Random.Range(0, m_allies.Count);
            return m_allies[idx];
        }
        else
        {
            return m_enemies;
        }
    }

    /// <summary>
    /// Preloads character data for every AI character in every battle of the stage, one load at a
    /// time. FrontLoadedChar removes duplicate ids only within one battle, so an id that appears in
    /// several battles is requested again for each of them. Cells holding -1 are empty, and ids
    /// missing from the character table are skipped.
    /// </summary>
    public IEnumerator LoadingAllAI()
    {
        for (int bi = 0; bi < TGBattleStageManager.Instance.stage.Battles.Battles.Count; ++bi)
        {
            TGStagesTable.Stage.sBattles.sBattle battle = TGBattleStageManager.Instance.stage.Battles.Battles[ bi ];
            var FrontLoadedChar = new HashSet<int>();

            for( int row = 0; row < battle.AIParty.Rows.Count; ++row )
            {
                for( int col = 0; col < battle.AIParty.Rows[row].Cols.Count; ++col )
                {
                    int charID = battle.AIParty.Rows[ row ].Cols[ col ].Value;

                    if (charID != -1)
                    {
                        if (FrontLoadedChar.Contains(charID))
                            continue;

                        TGCharsTable.Character CharacterTable = TGCharsTable.Instance.GetCharacter( charID );

                        if( CharacterTable == null )
                        {                            
                            continue;
                        }

                        // NeedLoadAllCharResource returns false for every character, so
                        // needCheckFB always ends up true on this path.
                        bool needCheckFB = false;

                        if( !NeedLoadAllCharResource( CharacterTable ) )
                        {
                            needCheckFB = true;
                        }

                        FrontLoadedChar.Add( charID );
                        yield return TGLoader.Instance.StartCoroutine( TGLoader.LoadCharacterDataObject(CharacterTable, needCheckFB, false, PreLoadRoot) );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Virtual hook for loading one battle's AI resources; the base version only delegates.
    /// </summary>
    public virtual IEnumerator LoadingAIResources(int curBattleIndex)
    {
        yield return LoadingAIResourcesBase(curBattleIndex);
    }

    /// <summary>
    /// Loads data for the AI party of one battle and preloads the effects and hit sound of each
    /// active skill. Outside raid mode it then starts loading voice lines for the player's party.
    /// Previously instantiated AI objects are destroyed first, and an index outside the battle list
    /// stops right after that cleanup.
    /// </summary>
    public virtual IEnumerator LoadingAIResourcesBase(int curBattleIndex)
    {
        foreach (var go in LoadedAIPartyObject.Values)
            Destroy(go);
        LoadedAIPartyObject.Clear();

        // Destroy takes effect at the end of the frame, so waiting here lets the old objects go
        // before new data loads.
        yield return TGUtil.WaitForEndOfFrame;

        TGBattleStageManager battleStageManager = TGBattleStageManager.Instance;

        if (curBattleIndex < 0 || curBattleIndex >= battleStageManager.stage.Battles.Battles.Count)
            yield break;

        TGStagesTable.Stage.sBattles.sBattle battle = TGBattleStageManager.Instance.stage.Battles.Battles[curBattleIndex];
        List<TGCharsTable.Character> Npc = new List<TGCharsTable.Character>();

        for( int row = 0; row < battle.AIParty.Rows.Count; ++row )
        {           
            for( int col = 0; col < battle.AIParty.Rows[row].Cols.Count; ++col )
            {
                int charID = battle.AIParty.Rows[row].Cols[ col ].Value;

                if( charID != -1 )
                {
                    GameObject InstanceObject;
                    // An id already held in LoadedAIPartyObject is skipped, so its data is not
                    // loaded twice.
                    if (LoadedAIPartyObject.TryGetValue(charID, out InstanceObject))
                        continue;

                    TGCharsTable.Character CharacterTable = TGCharsTable.Instance.GetCharacter( charID );

                    if( CharacterTable == null )
                    {
                        continue;
                    }

                    TGCharprefabsTable.CharPrefab CharacterPrefab = TGCharprefabsTable.Instance.GetCharPrefab( CharacterTable.CharPrefab );

                    if( CharacterTable == null )
                    {
                        continue;
                    }

                    if( CharacterPrefab == null )
                    {
                        continue;
                    }

                    Npc.Add( CharacterTable );

                    //NPCДТ reptileFBПЭ sideFBИИ ЗЮЕхЧЯИщ ЕЗДЯДй.
                    bool needCheckFB = false;

                    // Raid mode keeps needCheckFB false. Elsewhere it becomes true, because
                    // NeedLoadAllCharResource returns false.
                    if( !NeedLoadAllCharResource( CharacterTable ) && this.BattleMode != TGBattle.BattleModeEnum.BM_RAID)
                    {
                        needCheckFB = true;
                    }

                    yield return TGLoader.Instance.StartCoroutine( TGLoader.LoadCharacterData( CharacterPrefab, needCheckFB, false ) );

                    //ГЏЖѓАЁДТ НКХГ ИЎМвНКЕщ

                    for (int i = 0; i < CharacterTable.Skills.Actives.Count; ++i)
                    {
                        // Every effect slot of each active skill is preloaded under PreLoadRoot,
                        // so the effects are ready before the skill is first cast. Skill ids
                        // missing from the table are skipped.
                        TGSkillsTable.Skill Skill = TGSkillsTable.Instance.GetSkill(CharacterTable.Skills.Actives[i].Skill.Value);

                        if (Skill == null)
                            continue;

                        TGLoader.PreLoadEffect(Skill.Effects.Hit, this.PreLoadRoot);
                        TGLoader.PreLoadEffect(Skill.Effects.Critical, this.PreLoadRoot);
                        TGLoader.PreLoadEffect(Skill.Effects.Recv, this.PreLoadRoot);
                        TGLoader.PreLoadEffect(Skill.Effects.Weapon, this.PreLoadRoot);
                        TGLoader.PreLoadEffect(Skill.Effects.Caster, this.PreLoadRoot);
                        TGLoader.PreLoadEffect(Skill.Effects.CasterCenter, this.PreLoadRoot);

                        TGLoader.PreLoadEffect(Skill.Effects.MeleeAttack.Impact, this.PreLoadRoot);
                        TGLoader.PreLoadEffect(Skill.Effects.MeleeAttack.Swing, this.PreLoadRoot);
                        TGLoader.PreLoadEffect(Skill.Effects.RangeAttack.Projectile, this.PreLoadRoot);
                        TGLoader.PreLoadEffect(Skill.Effects.RangeAttack.EachTargetBeforeFly, this.PreLoadRoot);
                        TGLoader.PreLoadEffect(Skill.Effects.Cast.EachTargetAfterInvoke, this.PreLoadRoot);
                        TGLoader.PreLoadEffect(Skill.Effects.Cast.CenterTargetStartSkill, this.PreLoadRoot);

                        // The sound preload is started but not awaited, so loading goes on while
                        // the sound is fetched.
                        TGLoader.Instance.StartCoroutine(TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/" + TGUtil.GetSoundResource(Skill.SoundEffects.Hit)));
                    }
                }
            }                    
        }

        // Runs outside raid mode only, so the raid argument passed to GetCurrentPartyInfo below is
        // false here.
        if (mBattleMode != BattleModeEnum.BM_RAID)
        {
            //И№Еч ГЛ ЦФЦМ ИёМвИЎ ЗЮЕљ
            TGMasterInfos.PartyInfo curPartyInfo = TGMasterInfos.Instance.GetCurrentPartyInfo(mBattleMode == BattleModeEnum.BM_RAID);

            // Fixed list of voice numbers; each one is formatted to three digits in the voice
            // path.
            int[] voiceNums = { 15, 18, 19, 22, 23, 24, 25, 26, 27, 28, 29, 30 };

            for (int i = 0; i < curPartyInfo.PartyMembers.Length; ++i)
            {
                // Party member 0 marks an empty party position.
                if (curPartyInfo.PartyMembers[i] == 0)
                    continue;

                TGHeroes.TGHeroSlot heroData = TGHeroes.Instance.GetHero(curPartyInfo.PartyMembers[i]);

                if (heroData == null)
                    continue;

                int voiceid = TGCharsTable.Instance.Characters[heroData.CharacterInfo.CharacterID].VoicePass;
                string charactername = TGCharsTable.Instance.Characters[heroData.CharacterInfo.CharacterID].VoiceFile;

                for (int j = 0; j < voiceNums.Length; ++j)
                {
                    // The path uses the hero's voice channel and voice file. For example, channel
                    // 7, file abc and number 15 give 007_abc/S007_F1_015 under Sound/Voice.
                    string name = string.Format("{0}_{1}/S{2}_F1_{3}", voiceid.ToString("000"), charactername, voiceid.ToString("000"), voiceNums[j].ToString("000"));
                    string path = string.Format("Sound/Voice/{0}", name);

                    // Voice loads run in parallel on the sound manager. The second argument is
                    // true only for the first voice of each hero.
                    TGSoundManager.Instance.StartCoroutine(TGSoundManager.Instance.PreLoadVoice(path, j == 0));
                }
            }
        }
    }

    /// <summary>
    /// Main load sequence, called from LoadAndSetValues after the stage is set. It builds the
    /// dungeon and loads the stage music, then the slot and character prefabs. It places slots and
    /// camera at the current stage node, resolves the leader and helper skills, and runs any stage
    /// event. It may restore saved progress, and then it creates the enemies and allies. The
    /// loading bar moves from 0.4 to about 0.61 here.
    /// </summary>
    public virtual IEnumerator Loading()
    {
        PreLoadRoot = new GameObject("PreLoadObjects");

        TGUtil.ResetGlobalShaderProp(Color.white);

        yield return StartCoroutine(TGBattleStageManager.Instance.InitDungeon());

        TGUIWndScrLoading.Instance.SetProgress(0.4f);

        // A missing stage is logged and loading stops, leaving everything after this point undone.
        if (TGBattleStageManager.Instance.stage == null)
        {
            ExceptionLog.Log<TGBattle>(ExceptionLog.LogType.NullRef, this);
            yield break;
        }
        // Each BGM entry found stores its table index and loads its audio before PlayBGM starts
        // the stage track.
        TGBgmsTable.BGM bgmTable = TGBgmsTable.Instance.GetBGM(TGBattleStageManager.Instance.stage.BGM);
        if (bgmTable != null)
        {
            BGM = bgmTable.Index;
            yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadGlobalResource("Sound/BGM/" + bgmTable.Resource, "adc"));
            TGUIWndScrLoading.Instance.SetProgress(0.43f);
        }
        bgmTable = TGBgmsTable.Instance.GetBGM(TGBattleStageManager.Instance.stage.BossBGM);
        if (bgmTable != null)
        {
            BossBGM = bgmTable.Index;
            yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadGlobalResource("Sound/BGM/" + bgmTable.Resource, "adc"));
            TGUIWndScrLoading.Instance.SetProgress(0.47f);
        }

        PlayBGM();

        TGUIWndScrLoading.Instance.SetProgress(0.6f);

        // SlotRoot and BattleCamera come from OnStart. Without them loading stops here.
        if (SlotRoot == null || BattleCamera == null)
        {
            ExceptionLog.Log<TGBattle>(ExceptionLog.LogType.NullRef, this);
            yield break;
        }

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Battle/BattleSlot", "prf", TGLoader.AssetType.VOLITILE));
        // The prefab is loaded asynchronously first and then fetched with Load. A missing prefab
        // is only logged, and the slot colliders are not added.
        GameObject SlotPrefab = TGLoader.Load("TogData/Battle/BattleSlot", "prf") as GameObject;

        if (SlotPrefab != null)
        {
            TGBattleSlotManager.Instance.AddSlotColliders(SlotPrefab, SlotRoot);
        }
        else
        {
            ExceptionLog.Log<TGBattle>(ExceptionLog.LogType.NullRef, this);
        }

        //ФГИЏХЭ ЧСИЎЦе ЗЮЕљ
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Battle/BattleCharacter", "prf", TGLoader.AssetType.VOLITILE));
        CharacterPrefab = TGLoader.Load("TogData/Battle/BattleCharacter", "prf") as GameObject;
        yield return TGLoader.Instance.StartCoroutine( TGLoader.LoadAsync( "UI/Battle/UIWiz_BattleCharacterUI", "prf" , TGLoader.AssetType.VOLITILE ) );
        CharacterUIPrefab = TGLoader.Load( "UI/Battle/UIWiz_BattleCharacterUI", "prf" ) as GameObject;

        TGUIWndScrLoading.Instance.SetProgress(0.61f);

        // Slots move to the current stage node and the camera rig follows with a fixed offset.
        // Only the rig's yaw is replaced by the node's camera angle; pitch and roll are kept.
        SlotRoot.transform.position = TGBattleStageManager.Instance.GetCurrentStagePos();
        BattleCamera.transform.parent.position = TGBattleStageManager.Instance.GetCurrentStagePos() + TGBattleConst.Instance.CameraOffset;
        Quaternion curRotation = BattleCamera.transform.parent.localRotation;
        BattleCamera.transform.parent.localRotation = Quaternion.Euler(curRotation.eulerAngles.x, TGBattleStageManager.Instance.CurStageNode.cameraYAngle, curRotation.eulerAngles.z);

        TGLogHandler.DebugLog("DungenProcedure Start");

        // Slots start fully transparent at once, with zero duration.
        TweenAlpha.Begin(SlotRoot, 0.0f, 0.0f);

        //ИЎДѕНКХГ
        TGMasterInfos.PartyInfo partyInfo = TGMasterInfos.Instance.GetCurrentPartyInfo(mBattleMode == BattleModeEnum.BM_RAID);
        // The party's Leader index picks the leader's hero id among the party members. A leader
        // skill index that is not in the table leaves LeaderSkill null.
        long leaderHeroData = partyInfo.PartyMembers[partyInfo.Leader];
        TGHeroes.TGHeroSlot heroSlot = TGHeroes.Instance.GetHero(leaderHeroData);
        int leaderSkillIndex = heroSlot.CharacterInfo.Table.Skills.LeaderSkill;

        if (!TGLeaderskillsTable.Instance.LeaderSkills.TryGetValue(leaderSkillIndex, out LeaderSkill))
        {
            LeaderSkill = null;
        }
        PartyFormation = TGFormationsTable.Instance.GetFormation(TGMasterInfos.Instance.GetCurrentPartyInfo(mBattleMode == BattleModeEnum.BM_RAID).PartyFormation);

        //ЧяЧСНКХГ
        if (TGBattleStageManager.Instance.stage.Type != TGEnums.DungeonTypes.Quest)
        {
            // On non-quest stages the helper is looked up among friends and then among recommended
            // users. If neither has it, the current event friend's leader skill is used when there
            // is one.
            TGUserData heroData = TGUserManager.Instance.GetFriend(TGStageInfos.Instance.HelperID);
            if (heroData == null)
            {
                heroData = TGUserManager.Instance.GetRecommendedUser(TGStageInfos.Instance.HelperID);                
            }

            if (heroData != null)
            {
                FriendSkill = TGLeaderskillsTable.Instance.GetLeaderSkill(heroData.CharacterInfo.Table.Skills.LeaderSkill);                
            }
            else if (TGUserManager.Instance.CurrentEventFriend != null)
            {
                FriendSkill = TGLeaderskillsTable.Instance.GetLeaderSkill(TGUserManager.Instance.CurrentEventFriend.CharacterInfo.Table.Skills.LeaderSkill);
            }
        }

        IsSetForceAuto = false;
        IsForceAuto = false;

        // When the stage has an event actor, its events run and its event characters load before
        // any party is created.
        TGEventActor eventActor = TGEventManager.Instance.GetEventActor(TGEventActor.EventActorType.Stage, TGEventActor.ComposeKey(TGMasterLocationInfo.Instance.StageID, 0));

        if (eventActor != null)
        {
            StageEventActor = new TGStageEventActor();
            StageEventActor.EventActor = eventActor;
            eventActor.EventActorInterface = StageEventActor;

            yield return StartCoroutine(eventActor.ProcessEvent());

            yield return StartCoroutine(StageEventActor.LoadEventCharResources());
        }

        JsonData battleinfoJson = null;
        // Saved progress is parsed only on non-quest stages that have no event actor and a
        // non-empty sync string. ParseBattleSync may set UseSavedData and move the slots and
        // camera to the saved battle.
        if (eventActor == null && TGBattleStageManager.Instance.stage.Type != TGEnums.DungeonTypes.Quest && !string.IsNullOrEmpty(TGStageInfos.Instance.BattleSync))
        {
            battleinfoJson = ParseBattleSync();
        }

        // The opening zoom runs in parallel with the rest of loading. A restored battle skips it,
        // because ParseBattleSync has already placed the camera.
        if (!UseSavedData)
            StartCoroutine(ZoomOut(TGBattleConst.SlotCenterPosition + TGBattleConst.Instance.CameraOffset + SlotRoot.transform.localPosition));

        // Order matters: AI data for all battles, then the first enemy party, then the allies.
        // Saved state can only be applied after all of these characters exist.
        yield return StartCoroutine(LoadingAllAI());
        yield return StartCoroutine(TGBattleStageManager.Instance.CreateFirstEnemyParty());
        yield return StartCoroutine(CreateCharacters(true));

        // ParseBattleSyncChars reads battleinfoJson, which ParseBattleSync returned in the same
        // call that set UseSavedData.
        if (UseSavedData)
        {
            ParseBattleSyncChars(battleinfoJson);
        }

        //А­СІРћРЮ ИЗДТДй
        if (TGBattleStageManager.Instance.stage.Type == TGEnums.DungeonTypes.Quest)
        {
            // Quest stages hide the settings button, and they also hide the play button when auto
            // play is forced.
            if (TGBattleUI.Instance.BtnSetting !=null)
                TGBattleUI.Instance.BtnSetting.gameObject.SetActive(false);

            if (IsSetForceAuto == true)
            {
                if (TGBattleUI.Instance.PlayButton != null)
                    TGBattleUI.Instance.PlayButton.gameObject.SetActive(false);
            }
        }

        yield return TGUtil.WaitForEndOfFrame;

        //НКХзРЬСњ НУРл ОЫИВ УЪБтШ­
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/Battle/StageStartNotify/StageStartNotify", "prf", TGLoader.AssetType.VOLITILE));
        // The start notice is instantiated now but kept inactive until IntroProcedure shows it.
        StageStartNotify = Instantiate(TGLoader.Load("UI/Battle/StageStartNotify/StageStartNotify", "prf")) as GameObject;
        if (StageStartNotify != null)
            StageStartNotify.SetActive(false);

        // With saved data, ParseBattleSyncChars has already initialised the hero UI after
        // restoring the gauge.
        if (UseSavedData == false)
            TGBattleHeroUIManager.Instance.Initialize();
    }

    /// <summary>
    /// Applies a saved snapshot to freshly created characters. It restores the item-use flags of
    /// the master's two item skills and the ultimate gauge, then each corps 0 ally and each enemy
    /// by slot. A character whose slot is missing from the saved array, or whose saved HP is 0,
    /// counts as dead. Dead allies get 0 HP, drop items and are destroyed. Dead enemies drop items,
    /// release their slot link and are destroyed.
    /// </summary>
    private void ParseBattleSyncChars( JsonData battleinfoJson )
    {
        // Makes the next TurnProcedure keep the restored action times instead of shuffling them.
        TGBattle.Instance.IsSyncBattle = true;

        if (battleinfoJson.HasValue("ItemUse1") && TGBattle.Instance.MasterCharacter.Skills[0] != null)
            TGBattle.Instance.MasterCharacter.Skills[0].IsUsedHelp = (bool)battleinfoJson["ItemUse1"];
        if (battleinfoJson.HasValue("ItemUse2") && TGBattle.Instance.MasterCharacter.Skills[1] != null)
            TGBattle.Instance.MasterCharacter.Skills[1].IsUsedHelp = (bool)battleinfoJson["ItemUse2"];
        if (battleinfoJson.HasValue("UltiGauge"))
        {
            // The setter drops values above the maximum gauge, and the gauge widget is then set
            // from whatever value was stored.
            this.UltiGauge = (int)battleinfoJson["UltiGauge"];

            TGUltiGauge.Instance.SetGauge(UltiGauge);
        }

        TGBattleHeroUIManager.Instance.Initialize();

        if (battleinfoJson.HasValue("Allies"))
        {
            JsonData arrayData = battleinfoJson["Allies"];
            // Iterates over a copy, so the live dictionary may change while dead characters are
            // destroyed.
            Dictionary<TGSlotPosition, TGBattleCharacter> backUp = new Dictionary<TGSlotPosition, TGBattleCharacter>(m_allies[0]);
            foreach (var kv in backUp)
            {
                bool found = false;
                for (int i = 0; i < arrayData.Count; ++i)
                {
                    // Saved slots are strings parsed back into TGSlotPosition and matched with
                    // Equals. A matching entry with HP 0 breaks out with found still false, so
                    // that character goes through the death path below.
                    TGSlotPosition slotPos = new TGSlotPosition((string)arrayData[i]["SlotPosition"]);
                    if (slotPos.Equals(kv.Value.SlotPosition))
                    {
                        if (arrayData[i].HasValue("HP"))
                        {
                            if ((int)arrayData[i]["HP"] == 0)
                            {
                                break;
                            }
                        }
                        kv.Value.ReadData(arrayData[i]);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    kv.Value.SetHP(0, null, null);
                    TGBattleHeroUIManager.Instance.GetHeroUI(kv.Value).RefreshHP(kv.Value);
                    kv.Value.SpawnDropItem();
                    kv.Value.DestroyCharacter();
                }
            }
        }
        if(battleinfoJson.HasValue("Enemies"))
        {
            JsonData arrayData = battleinfoJson["Enemies"];
            Dictionary<TGSlotPosition, TGBattleCharacter> backUp = new Dictionary<TGSlotPosition, TGBattleCharacter>(m_enemies);
            foreach (var kv in backUp)
            {
                bool found = false;
                for (int i = 0; i < arrayData.Count; ++i)
                {
                    TGSlotPosition slotPos = new TGSlotPosition((string)arrayData[i]["SlotPosition"]);
                    if (slotPos.Equals(kv.Value.SlotPosition))
                    {
                        if (arrayData[i].HasValue("HP"))
                        {
                            if ((int)arrayData[i]["HP"] == 0)
                            {
                                break;
                            }
                        }
                        kv.Value.ReadData(arrayData[i]);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    kv.Value.SpawnDropItem();
                    TGBattleSlot battleSlot = TGBattleSlotManager.Instance.GetSlot(kv.Value.SlotPosition);
                    if (battleSlot)
                    {
                        battleSlot.LinkedCharacter = null;
                    }
                    kv.Value.DestroyCharacter();
                }
            }
        }

        // Runs once all allies and enemies have been restored.
        TGRewardInfo.Instance.AddPreItems();
    }

    /// <summary>
    /// Parses the pending sync string and then clears it, so each saved string is used once. If
    /// StageIndex matches the current stage and CurBattleIndex is present, the stage restarts at
    /// that battle and the slots and camera move to that node. A different stage index returns
    /// null. JSON without StageIndex is returned unchanged and leaves UseSavedData false, so
    /// Loading does not apply it.
    /// </summary>
    private JsonData ParseBattleSync()
    {
        JsonData savedJson = null;

        savedJson = JsonMapper.ToObject(TGStageInfos.Instance.BattleSync);

        if (savedJson.HasValue("StageIndex"))
        {
            if (TGBattleStageManager.Instance.stage.Index == (int)savedJson["StageIndex"])
            {
                if (savedJson.HasValue("CurBattleIndex"))
                {
                    UseSavedData = true;
                    TGBattleStageManager.Instance.ResetBattleIndexOnStart((int)savedJson["CurBattleIndex"]);
                    SlotRoot.transform.position = TGBattleStageManager.Instance.CurStageNode.transform.position;
                    // The rig position includes SlotCenterPosition, the same target the opening
                    // ZoomOut uses, because a restored battle skips that zoom.
                    BattleCamera.transform.parent.position = SlotRoot.transform.position + TGBattleConst.Instance.CameraOffset + TGBattleConst.SlotCenterPosition;
                }
            }
            else
            {
                savedJson = null;
            }
        }

        TGStageInfos.Instance.BattleSync = string.Empty;

        return savedJson;
    }

    public void PlayBGM()
    {
        TGSoundManager.Instance.ChangeBGM(BGM);
    }

    #endregion

    /// <summary>
    /// Unity runs Start as a coroutine, so it can wait on the virtual OnStart.
    /// </summary>
    IEnumerator Start()
    {
        yield return StartCoroutine( OnStart() );
    }

    /// <summary>
    /// Scans one battle's AI grid for an occupied cell whose boss adjustment entry is marked as a
    /// stage boss. A boss index that is not in the table returns false at once, even if a later
    /// cell would match. The break leaves only the current row, but the result stays true.
    /// </summary>
    public bool IsBossBattle(int InCurrentBattle)
    {
        bool HasBossAdj = false;

        for (int row = 0; row < TGBattleStageManager.Instance.stage.Battles.Battles[InCurrentBattle].AIParty.Rows.Count; ++row)
        {
            for (int col = 0; col < TGBattleStageManager.Instance.stage.Battles.Battles[InCurrentBattle].AIParty.Rows[row].Cols.Count; ++col)
            {
                int getTable = TGBattleStageManager.Instance.stage.Battles.Battles[InCurrentBattle].AIParty.Rows[row].Cols[col].Value;
                if (getTable != -1)
                {
                    int getBossAdj = TGBattleStageManager.Instance.stage.Battles.Battles[InCurrentBattle].AIParty.Rows[row].Cols[col].BossAdj;
                    if (getBossAdj != -1)
                    {
                        TGBossadjsTable.BossAdj stageboss = TGBossadjsTable.Instance.GetBossAdj(getBossAdj);

                        if (stageboss == null)
                            return false;

                        if (stageboss.IsStageBoss == true)
                        {
                            HasBossAdj = true;
                            break;
                        }
                    }
                }
            }
        }

        return HasBossAdj;
    }
    /// <summary>
    /// Start sequence. It resets scene resources, adds the battle managers as components and loads
    /// the BattleConst prefab. It then finds the roots, sets the camera and runs both loading
    /// routines. Without an intro prefab the stage starts right away. With one, the intro animation
    /// plays first and the stage starts afterwards.
    /// </summary>
    public virtual IEnumerator OnStart()
    {
        TGSceneManager.Instance.ResetReources();
        TGSceneManager.Instance.AttachToUICamera(TGBattleUI.Instance.gameObject);

        // The managers are added before loading, and Loading reaches them through their Instance
        // accessors.
        this.gameObject.AddComponent<TGBattleSlotManager>();
        this.gameObject.AddComponent<TGContinousEffectManager>();
        this.gameObject.AddComponent<TGHitNotifyManager>();
        this.gameObject.AddComponent<TGBattleDropManager>();

        // Goes through the setter, which also refreshes the hero gauge UI.
        UltiGauge = 0;

        //РќХѕ БтКЛАЊ УЪБтШ­
        yield return TGLoader.Instance.StartCoroutine( TGLoader.LoadAsync( "TogData/Battle/BattleConst", "prf", TGLoader.AssetType.VOLITILE ) );
        // Instantiated before SetCamera, which reads CameraZoomInZ from TGBattleConst.Instance.
        GameObject prfBattleConst = Instantiate( TGLoader.Load( "TogData/Battle/BattleConst", "prf" ) ) as GameObject;

        Root3D = TGUtil.GetChild( this.transform, "3DRoot" );
        BattleCamera = Camera.main;
        CharacterRoot = TGUtil.GetChild( this.transform, "Characters" );
        SlotRoot = TGUtil.GetChild( this.transform, "Slots" );

        StartTime = Time.realtimeSinceStartup;

        SetCamera();

        yield return StartCoroutine(LoadGlobalResources());
        yield return StartCoroutine(LoadAndSetValues());

        //Intro ПЃРБРЬ ОјДТАцПьИИ
        if (TGBattleStageManager.Instance.IntroObjectPrefab == null)
        {
            // Without an intro prefab, both intro hooks run back to back and StageProcedure starts
            // before the loading screen hides.
            yield return StartCoroutine(OnIntroAnimStart());
            yield return StartCoroutine(OnIntroAnimEnd());

            StartCoroutine(StageProcedure(TGBattleStageManager.Instance.stage));
        }

        TGUIWndScrLoading.Instance.SetProgress(1.0f);
        yield return TGUtil.WaitForEndOfFrame;

        Transform OriCameraParent = BattleCamera.transform.parent;

        GameObject IntroObject = null;
        // With an intro prefab, the stage music starts and the battle UI hides. The battle camera
        // then rides the intro's first camera with that camera's clip planes.
        if (TGBattleStageManager.Instance.IntroObjectPrefab)
        {
            TGBgmsTable.BGM bgmTable = TGBgmsTable.Instance.GetBGM(TGBattleStageManager.Instance.stage.BGM);
            if (bgmTable != null)
            {
                BGM = bgmTable.Index;
            }

            TGSoundManager.Instance.ChangeBGM(BGM);
            TGBattleUI.Instance.gameObject.SetActive(false);

            IntroObject = Object.Instantiate(TGBattleStageManager.Instance.IntroObjectPrefab);

            // The intro's own camera is disabled; the battle camera is parented to its transform
            // with zero offset instead.
            Camera introCamera = IntroObject.GetComponentsInChildren<Camera>(true)[0];
            introCamera.enabled = false;

            BattleCamera.nearClipPlane = introCamera.nearClipPlane;
            BattleCamera.farClipPlane = introCamera.farClipPlane;

            BattleCamera.transform.parent = introCamera.transform;
            BattleCamera.transform.localPosition = Vector3.zero;
            BattleCamera.transform.localRotation = Quaternion.identity;

            yield return StartCoroutine(OnIntroAnimStart());

            // Each raid stage prefab enables the aggressive colour and waits a fixed time before
            // its cutscene sound. Other prefabs play nothing extra.
            switch (TGBattleStageManager.Instance.stage.Prefab)
            {
                case TGGlobal.RaidSylarStagePrefab:   //НЧЖѓ
                    TGRaid.raidInstance.SetRaidAggressiveColor(true);
                    yield return TGUtil.GetWaitForSeconds(3.0f);
                    TGSoundManager.Instance.PlaySound("SylarIntro", "Sound/SoundEffects/Raid_Sylar_Cutscene");
                    break;
                case TGGlobal.RaidIzacStagePrefab:   //РЬРЇХЉ
                    TGRaid.raidInstance.SetRaidAggressiveColor(true);
                    yield return TGUtil.GetWaitForSeconds(0.75f);
                    TGSoundManager.Instance.PlaySound("SylarIntro", "Sound/SoundEffects/Raid_Izac_Cutscene");
                    break;
                case TGGlobal.RaidGaillerStagePrefab:   //АДЗЏ
                    TGRaid.raidInstance.SetRaidAggressiveColor(true);
                    yield return TGUtil.GetWaitForSeconds(5.2f);
                    TGSoundManager.Instance.PlaySound("SylarIntro", "Sound/SoundEffects/Raid_Gailler_Cutscene");
                    break;
                case TGGlobal.RaidLarspirasStagePrefab:   //ЗЙНКЧЧЖѓНК
                    TGRaid.raidInstance.SetRaidAggressiveColor(true);
                    yield return TGUtil.GetWaitForSeconds(0.7f);
                    TGSoundManager.Instance.PlaySound("LarspirasIntro", "Sound/SoundEffects/Raid_Larspiras_Cutscene");
                    break;
                case TGGlobal.RaidVallorionStagePrefab:   //ЙкЗЙОюНК
                    TGRaid.raidInstance.SetRaidAggressiveColor(true);
                    yield return TGUtil.GetWaitForSeconds(0.7f);
                    TGSoundManager.Instance.PlaySound("SylarIntro", "Sound/SoundEffects/Raid_Vallorion_Cutscene");
                    break;
                default:
                    break;
            }


        }

        TGUIWndScrLoading.Instance.Hide();

        TGMasterLocationInfo.Instance.onReqChangeSceneOnBattle = false;

        if (IntroObject)
        {
            // Characters are removed from the camera's culling mask while the intro plays. The
            // loop waits until layer 0's normalized time reaches 1.
            BattleCamera.cullingMask &= ~(1 << TGGlobal.CharacterLayer);

            Animator animator = IntroObject.GetComponent<Animator>();

            while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
            {
                yield return TGUtil.WaitForEndOfFrame;
            }

            if (!NeedSkipIntroFade)
            {
                yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.FadeEffectRoutine(0.0f, 0.3f, false));
            }

            TGRaidUI.RaidInstance.ShowPartyCondition();

            // The camera goes back to its original parent and settings before the UI returns and
            // StageProcedure starts.
            BattleCamera.transform.parent = OriCameraParent;
            BattleCamera.cullingMask |= 1 << TGGlobal.CharacterLayer;

            SetCamera();

            TGBattleUI.Instance.gameObject.SetActive(true);

            yield return StartCoroutine(OnIntroAnimEnd());

            StartCoroutine(StageProcedure(TGBattleStageManager.Instance.stage));

            yield return TGUtil.WaitForEndOfFrame;

            // The intro object is destroyed one frame after StageProcedure has started. The
            // closing fade then plays unless NeedSkipIntroFade is set.
            Destroy(IntroObject);

            if (!NeedSkipIntroFade)
            {
                yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.FadeEffectRoutine(0.0f, 0.3f, true));
            }
        }
    }

    /// <summary>
    /// Empty virtual hook before the intro; derived battle types may yield here.
    /// </summary>
    public virtual IEnumerator OnIntroAnimStart()
    {
        yield break;
    }

    /// <summary>
    /// Empty virtual hook after the intro, called just before StageProcedure starts.
    /// </summary>
    public virtual IEnumerator OnIntroAnimEnd()
    {
        yield break;
    }

    /// <summary>
    /// Loads shared battle assets one after another, moving the loading bar from 0.21 to 0.3.
    /// CreateDameNums runs only after the damage font and critical prefabs are loaded.
    /// </summary>
    public IEnumerator LoadGlobalResources()
    {
        

        //ЛчПюЕх
        yield return StartCoroutine(TGLoader.LoadGlobalResource("Sound/SoundEffects/sys_step", "adc"));

        TGUIWndScrLoading.Instance.SetProgress(0.21f);

        //ХШРЬХЉ РЬЦхЦЎ
        TGUIWndScrLoading.Instance.SetProgress(0.25f);

        //ЕхЖј ОЦРЬХл
        yield return StartCoroutine(TGLoader.LoadGlobalResource("Effect/DropItem/DropItem", "prf"));

        TGUIWndScrLoading.Instance.SetProgress(0.26f);

        yield return StartCoroutine(TGLoader.LoadGlobalResource("TogData/Battle/ContEffApplying", "prf"));
        yield return StartCoroutine(TGLoader.LoadGlobalResource("UI/UIWnd_SkillCutin", "prf"));

        TGUIWndScrLoading.Instance.SetProgress(0.27f);

        //Atlas Prefab
        yield return StartCoroutine(TGLoader.LoadGlobalResource("UI/Atlases/UIAtlas_IconBattle", "prf"));

        TGUIWndScrLoading.Instance.SetProgress(0.29f);

        yield return StartCoroutine(TGLoader.LoadGlobalResource("UI/Atlases/UIAtlas_IconBattleGray", "prf"));

        yield return StartCoroutine(TGLoader.LoadGlobalResource("Effect/UI_Effect/UI_Ulti_Point_Get", "prf"));
        yield return StartCoroutine(TGLoader.LoadGlobalResource("Effect/UI_Effect/UI_Combo_Point_Get", "prf"));
        yield return StartCoroutine(TGLoader.LoadGlobalResource("UI/Battle/UI_Battle_DamageFont", "prf"));
        yield return StartCoroutine(TGLoader.LoadGlobalResource("UI/Battle/UI_Battle_Critical", "prf"));

        TGBattleEffectHelper.Instance.CreateDameNums();

        yield return StartCoroutine(TGLoader.LoadGlobalResource("Effect/Target", "prf"));

        TGUIWndScrLoading.Instance.SetProgress(0.3f);

        yield return StartCoroutine(TGLoader.LoadGlobalResource("UI/Battle/StageEndNotify/StageEndNotify_Win", "prf"));
        yield return StartCoroutine(TGLoader.LoadGlobalResource("UI/UI_new/Battle/UIWnd_Win", "prf"));
        yield return StartCoroutine(TGLoader.LoadGlobalResource("UI/Battle/StageEndNotify/StageEndNotify_Lost", "prf"));
        yield return StartCoroutine(TGLoader.LoadGlobalResource("TogData/Battle/BattleSlot", "prf"));
        yield return StartCoroutine(TGLoader.LoadGlobalResource("UI/Battle/StageEndNotify/StageEndNotify_Lost", "prf"));
        yield return StartCoroutine(TGLoader.LoadGlobalResource("UI/SpineUI/Boss_warning/Boss_warning", "prf"));
        yield return StartCoroutine(TGLoader.LoadGlobalResource("TogData/Battle/BattleCharacter", "prf"));
    }

    /// <summary>
    /// Clears both skill button panels and sets the stage from the current stage id before Loading
    /// runs, since Loading reads that stage. Basic hit effects are preloaded afterwards.
    /// </summary>
    public virtual IEnumerator LoadAndSetValues()
    {
        TGSkillButtonPanel.Instance.ClearButtons();
        TGItemSkillButtonPanel.Instance.ClearButtons();

        TGBattleStageManager.Instance.stage = TGStagesTable.Instance.GetStage(TGMasterLocationInfo.Instance.StageID);

        yield return TGUtil.WaitForEndOfFrame;

        yield return StartCoroutine(Loading());

        PreLoadBaseEffects();

        yield return TGUtil.WaitForEndOfFrame;
    }

    /// <summary>
    /// Starts loading another stage inside the same scene.
    /// </summary>
    public void StageChanged()
    {
        StartCoroutine(StageChangeRoutine());
    }

    /// <summary>
    /// Reloads the battle for a new stage without leaving the scene. The dungeon is rebuilt only
    /// when the stage prefab differs; otherwise the stage manager is reset. It then destroys all
    /// character objects and resets the battle state. It repeats the placement, leader skill,
    /// character and event steps of Loading and starts StageProcedure.
    /// </summary>
    IEnumerator StageChangeRoutine()
    {
        yield return StartCoroutine(TGUIWndScrLoading.Instance.Show(TGSceneManager.Instance.GetCurrentScene()));

        if (TGBattleStageManager.Instance.stage.Prefab != TGStagesTable.Instance.GetStage(TGMasterLocationInfo.Instance.StageID).Prefab)
        {
            TGBattleStageManager.Instance.stage = TGStagesTable.Instance.GetStage(TGMasterLocationInfo.Instance.StageID);
            TGBattleStageManager.Instance.Clear();
            yield return StartCoroutine(TGBattleStageManager.Instance.InitDungeon());
            BGM = TGBattleStageManager.Instance.stage.BGM;
            TGUIWndScrLoading.Instance.SetProgress(0.43f);
            BossBGM = TGBattleStageManager.Instance.stage.BossBGM;
            TGUIWndScrLoading.Instance.SetProgress(0.47f);
        }
        else
        {
            TGBattleStageManager.Instance.stage = TGStagesTable.Instance.GetStage(TGMasterLocationInfo.Instance.StageID);
            TGBattleStageManager.Instance.Reset();
        }

        // Every ally, enemy and summon object is destroyed before the collections are replaced.
        for (int i = 0; i < m_allies.Count; ++i)
        {
            foreach (var kv in m_allies[i])
            {                
                Destroy(kv.Value.gameObject);                
            }
        }
        m_allies.Clear();

        foreach (var pair in m_enemies)
        {                
            Destroy(pair.Value.gameObject);   
        }
        m_enemies.Clear();

        for (int i = 0; i < m_summons.Count; ++i)
        {
            Destroy(m_summons[i].gameObject);
        }

        // Destroy is deferred to the end of the frame, so the waits between the two resets come
        // after the character objects are gone.
        TGSceneManager.Instance.ResetReources();
        yield return TGUtil.WaitForEndOfFrame;
        yield return TGUtil.WaitForEndOfFrame;
        TGSceneManager.Instance.ResetReources();
        yield return TGUtil.WaitForEndOfFrame;

        // Collections and per-stage state are recreated or zeroed, so nothing from the old stage
        // is carried into the new one.
        m_allies = new List<Dictionary<TGSlotPosition, TGBattleCharacter>>();
        m_enemies = new Dictionary<TGSlotPosition, TGBattleCharacter>();
        m_summons = new List<TGBattleCharacter>();
        m_curCharacter = null; //ЧіРч ЧрЕПСпРЮ ФГИЏХЭ
        m_battleResult = new TGBattle.BattleResult(); //РќХѕАсАњ
        m_processedTime = 0.0f; //ХЯ АдРЬСі ФкНК
        StartTime = 0.0f;

        if (StageEventActor != null)
        {
            if (StageEventActor.EventActor != null)
            {
                StageEventActor.EventActor.EventActorInterface = null;
            }
            StageEventActor = null;
        }

        // Writes the field directly, skipping the hero UI refresh of the UltiGauge setter.
        mUltiGauge = 0;
        oriTimeScale = 0.0f;

        TGSoundManager.Instance.ChangeBGM(BGM);

        TGUtil.ResetGlobalShaderProp(Color.white);

        TGUIWndScrLoading.Instance.SetProgress(0.61f);

        SlotRoot.transform.position = TGBattleStageManager.Instance.GetCurrentStagePos();
        BattleCamera.transform.parent.position = TGBattleStageManager.Instance.GetCurrentStagePos() + TGBattleConst.Instance.CameraOffset;
        Quaternion curRotation = BattleCamera.transform.parent.localRotation;
        BattleCamera.transform.parent.localRotation = Quaternion.Euler(curRotation.eulerAngles.x, TGBattleStageManager.Instance.CurStageNode.cameraYAngle, curRotation.eulerAngles.z);

        StartCoroutine(ZoomOut(TGBattleConst.SlotCenterPosition + TGBattleConst.Instance.CameraOffset + SlotRoot.transform.localPosition));

        TweenAlpha.Begin(SlotRoot, 0.0f, 0.0f);

        TGMasterInfos.PartyInfo partyInfo = TGMasterInfos.Instance.GetCurrentPartyInfo(mBattleMode == BattleModeEnum.BM_RAID);
        long leaderHeroData = partyInfo.PartyMembers[partyInfo.Leader];
        TGHeroes.TGHeroSlot heroSlot = TGHeroes.Instance.GetHero(leaderHeroData);
        int leaderSkillIndex = heroSlot.CharacterInfo.Table.Skills.LeaderSkill;

        if (!TGLeaderskillsTable.Instance.LeaderSkills.TryGetValue(leaderSkillIndex, out LeaderSkill))
        {
            LeaderSkill = null;
        }
        PartyFormation = TGFormationsTable.Instance.GetFormation(TGMasterInfos.Instance.GetCurrentPartyInfo(mBattleMode == BattleModeEnum.BM_RAID).PartyFormation);
        FriendSkill = null;

        // Here the helper is looked up only in Friends, with a HelperID other than -1, and then
        // falls back to the event friend. FriendSkill was cleared above, so it stays null when
        // neither applies.
        if (TGBattleStageManager.Instance.stage.Type != TGEnums.DungeonTypes.Quest)
        {
            if (TGStageInfos.Instance.HelperID != -1 && TGUserManager.Instance.Friends.ContainsKey(TGStageInfos.Instance.HelperID))
            {
                FriendSkill = TGLeaderskillsTable.Instance.GetLeaderSkill(TGUserManager.Instance.Friends[TGStageInfos.Instance.HelperID].CharacterInfo.Table.Skills.LeaderSkill);
            }
            else if (TGUserManager.Instance.CurrentEventFriend != null)
            {
                FriendSkill = TGLeaderskillsTable.Instance.GetLeaderSkill(TGUserManager.Instance.CurrentEventFriend.CharacterInfo.Table.Skills.LeaderSkill);
            }
        }

        //Characters
        yield return CreateCharacters(true);
        // The enemy party is created after the allies here; Loading creates it before them.
        yield return TGBattleStageManager.Instance.CreateFirstEnemyParty();

        IsSetForceAuto = false;
        IsForceAuto = false;

        TGEventActor eventActor = TGEventManager.Instance.GetEventActor(TGEventActor.EventActorType.Stage, TGEventActor.ComposeKey(TGMasterLocationInfo.Instance.StageID, 0));

        if (eventActor != null)
        {
            StageEventActor = new TGStageEventActor();
            StageEventActor.EventActor = eventActor;
            eventActor.EventActorInterface = StageEventActor;

            yield return StartCoroutine(eventActor.ProcessEvent());
        }

        //А­СІРћРЮ ИЗДТДй
        if (TGBattleStageManager.Instance.stage.Type == TGEnums.DungeonTypes.Quest)
        {
            TGBattleUI.Instance.BtnSetting.gameObject.SetActive(false);

            if (IsSetForceAuto == true)
                TGBattleUI.Instance.PlayButton.gameObject.SetActive(false);
        }

        yield return TGUtil.WaitForEndOfFrame;

        //НКХзРЬСњ НУРл ОЫИВ УЪБтШ­
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/Battle/StageStartNotify/StageStartNotify", "prf", TGLoader.AssetType.VOLITILE));
        // The new start notice is kept inactive until IntroProcedure shows it.
        StageStartNotify = Instantiate(TGLoader.Load("UI/Battle/StageStartNotify/StageStartNotify", "prf")) as GameObject;
        StageStartNotify.SetActive(false);

        TGBattleHeroUIManager.Instance.Initialize();

        PreLoadBaseEffects();

        yield return TGUtil.WaitForEndOfFrame;

        // StageProcedure starts in parallel, and the loading screen hides right after.
        StartCoroutine(StageProcedure(TGBattleStageManager.Instance.stage));
        TGUIWndScrLoading.Instance.Hide();
    }

    /// <summary>
    /// Rounds a stage index down to a multiple of ten; for example, 1234 gives 1230. C# keeps the
    /// sign on the remainder, so -7 gives 0.
    /// </summary>
    private int GetDungeonIndexByStageIndex(int stageIndex)
    {
        int level = stageIndex % 10;
        return stageIndex - level;
    }

    /// <summary>
    /// Spawns the enemies of the current battle. It loads their resources and clears m_enemies.
    /// Then, for each grid cell with a positive id, it creates an NPC at the matching slot with the
    /// minimum EXP of its level and waits for its morph data. Ids missing from the character table
    /// are skipped.
    /// </summary>
    public virtual IEnumerator CreateAIParty( float moveDistance )
    {
        if( UseAIParties == false )
        {
            yield break;
        }

        TGBattleStageManager stageManager = TGBattleStageManager.Instance;

        yield return StartCoroutine( LoadingAIResources( stageManager.CurBattleIdx ) );

        m_enemies.Clear();

        int count = 0;

        for( int row = 0; row < stageManager.stage.Battles.Battles[ stageManager.CurBattleIdx ].AIParty.Rows.Count; ++row )
        {
            for( int col = 0; col < stageManager.stage.Battles.Battles[ stageManager.CurBattleIdx ].AIParty.Rows[row].Cols.Count; ++col )
            {
                TGStagesTable.Stage.sBattles.sBattle.sAIParty.sRow.sCol colData = stageManager.stage.Battles.Battles[
                    stageManager.CurBattleIdx ].AIParty.Rows[ row ].Cols[ col ];

                int charID = colData.Value;

                if( charID > 0 )
                {
                    // Grid cells map to slot offsets around the middle cell. For example, column
                    // 0, row 2 becomes EnemyCenter + (-1, 1).
                    TGSlotPosition newPos = TGSlotPosition.EnemyCenter + new TGSlotPosition( col - 1, row - 1 );

                    TGCharsTable.Character charTable = TGCharsTable.Instance.GetCharacter( charID );

                    if (charTable == null)
                        continue;

                    var GrowthType = charTable.GrowthType;

                    // Levels below 1 become 1, so the level table index starts at 0; level 5 reads
                    // Lvs[4].ExpMin.
                    int npcLevel = colData.Lv;
                    if( npcLevel < 1 )
                    {
                        npcLevel = 1;
                    }

                    TGBattleCharacter character = CreateNPC( newPos, charID, TGCharexpsTable.Instance.GetExpTable( GrowthType ).Lvs[npcLevel - 1].
                        ExpMin, colData.BossAdj, moveDistance , true , colData);

                    // Each enemy's morph data finishes loading before the next cell is processed.
                    yield return character.LoadMorphData();

                    count++;
                }
            }
        }
    }
    #region Create Functions
    /// <summary>
    /// Preloads basic effects for the letters A, D, E, F and L with suffixes 00 to 02. Each
    /// combination gets two hit effects and one projectile, 45 effects in all. It runs after
    /// Loading and after a stage change.
    /// </summary>
    protected void PreLoadBaseEffects()
    {
        for (int i = 0; i < 3; ++i )
        {
            TGLoader.PreLoadEffect("Hits/Basic_Hit/Hit_A_P_0" + i, PreLoadRoot);
            TGLoader.PreLoadEffect("Hits/Basic_Hit/Hit_A_0" + i, PreLoadRoot);
            TGLoader.PreLoadEffect("Projs/Basic_Proj/Proj_A_0" + i, PreLoadRoot);

            TGLoader.PreLoadEffect("Hits/Basic_Hit/Hit_D_P_0" + i, PreLoadRoot);
            TGLoader.PreLoadEffect("Hits/Basic_Hit/Hit_D_0" + i, PreLoadRoot);
            TGLoader.PreLoadEffect("Projs/Basic_Proj/Proj_D_0" + i, PreLoadRoot);

            TGLoader.PreLoadEffect("Hits/Basic_Hit/Hit_E_P_0" + i, PreLoadRoot);
            TGLoader.PreLoadEffect("Hits/Basic_Hit/Hit_E_0" + i, PreLoadRoot);
            TGLoader.PreLoadEffect("Projs/Basic_Proj/Proj_E_0" + i, PreLoadRoot);

            TGLoader.PreLoadEffect("Hits/Basic_Hit/Hit_F_P_0" + i, PreLoadRoot);
            TGLoader.PreLoadEffect("Hits/Basic_Hit/Hit_F_0" + i, PreLoadRoot);
            TGLoader.PreLoadEffect("Projs/Basic_Proj/Proj_F_0" + i, PreLoadRoot);

            TGLoader.PreLoadEffect("Hits/Basic_Hit/Hit_L_P_0" + i, PreLoadRoot);
            TGLoader.PreLoadEffect("Hits/Basic_Hit/Hit_L_0" + i, PreLoadRoot);
            TGLoader.PreLoadEffect("Projs/Basic_Proj/Proj_L_0" + i, PreLoadRoot);
        }
    }

    /// <summary>
    /// Preloads all six effect paths of one continuous effect. An id that is not in the table does
    /// nothing.
    /// </summary>
    public void PreLoadContEffect( int contEffectID )
    {
        var effect = TGConteffectsTable.Instance.GetContEff(contEffectID);
        if (effect != null)
        {
            TGLoader.PreLoadEffect(effect.Effects.Begin, PreLoadRoot);
            TGLoader.PreLoadEffect(effect.Effects.Critical, PreLoadRoot);
            TGLoader.PreLoadEffect(effect.Effects.End, PreLoadRoot);
            TGLoader.PreLoadEffect(effect.Effects.Hit, PreLoadRoot);
            TGLoader.PreLoadEffect(effect.Effects.Status_B, PreLoadRoot);
            TGLoader.PreLoadEffect(effect.Effects.Status_F, PreLoadRoot);
        }
    }

    /// <summary>
    /// Creates the master character once, then one ally per playable formation cell in row-major
    /// order. A helper is added in the formation's friend slot on non-quest, normal-mode stages.
    /// Each character's data and morph data are awaited, so characters appear one at a time.
    /// </summary>
    public virtual IEnumerator CreateCharacters( bool needPreloadObjects )
    {
        //ИЖНКХЭ ФГИЏ
        if( MasterCharacter == null )
        {
            // The master is kept across calls, so a later call such as RebirthProcedure's reuses
            // it.
            MasterCharacter = CreateMasterCharacter(new TGCharacterInfo(1, 0, 0, 0, 0, 0L, 0, 0L, 0, null, true));
        }

        // With the player's party switched off, one empty ally dictionary is still kept, so code
        // that indexes m_allies[0] finds it.
        if( UseMyParties == false )
        {
            if( m_allies.Count == 0 )
            {
                m_allies.Add( new Dictionary<TGSlotPosition, TGBattleCharacter>() );
            }

            yield break;
        }

        TGMasterInfos.PartyInfo PartyInfo = TGMasterInfos.Instance.GetCurrentPartyInfo(mBattleMode == BattleModeEnum.BM_RAID);

        TGFormationsTable.Formation formation =
            TGFormationsTable.Instance.GetFormation(PartyInfo.PartyFormation);

        int memberIndex = 0;

        for (int i = 0; i < formation.Rows.Count; i++)
        {
            for ( int j = 0; j < formation.Rows[i].Cols.Count; j++ )
            {
                // Progress rises by 0.1 per cell; for example, row 0, column 2 gives 0.61 + 2 *
                // 0.1 = 0.81.
                TGUIWndScrLoading.Instance.SetProgress(0.61f + (i * 3 + j) * 0.1f);

                // Empty-job cells and the friend cell are skipped without advancing memberIndex.
                // Party members therefore fill only the playable cells, in order.
                if (formation.Rows[i].Cols[j].Job == TGEnums.CharFormationTypes.None ||
                    formation.Rows[i].Cols[j].IsFriend == true)
                {
                    continue;
                }

                long charID = PartyInfo.PartyMembers[memberIndex];

                // A member id of 0 still advances memberIndex, so its cell stays empty and the
                // next member goes to the next cell.
                if( charID != 0 )
                {
                    TGCharsTable.Character
                        charTable = TGCharsTable.Instance.GetCharacter(TGHeroes.Instance.GetHero(charID).CharacterInfo.CharacterID);

                    TGCharprefabsTable.CharPrefab
                        CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(charTable.CharPrefab);

                    bool needCheckFB = false;

                    // The nested routine loads the hero's character data before the battle
                    // character is created.
                    yield return TGLoader.LoadCharacterData(CharPrefabTable, needCheckFB, true);

                    // The slot index in the Party1 area is row * PartyColNum + column; for
                    // example, row 1, column 2 with a PartyColNum of 3 gives index 5.
                    TGBattleCharacter character =
                    CreateFriendCharacter(TGBattleSlotManager.Instance.GetSlotByIndex(TGSlotPosition.BattleLocation.Party1,
                    i * TGGlobal.PartyColNum + j),
                    charID, 0, needPreloadObjects);

                    yield return character.LoadMorphData();
                }

                memberIndex++;
            }
        }
        
        if( TGBattleStageManager.Instance.stage.Type != TGEnums.DungeonTypes.Quest )
        {
            TGSlotPosition FriendSlot = TGBattleSlotManager.Instance.GetSlotByIndex(TGSlotPosition.BattleLocation.Party1,
                TGFormationsTable.Instance.GetFriendSlot(PartyInfo.PartyFormation));

            // A helper found in Friends takes priority. Otherwise the event friend is added, but
            // only if the friend slot is valid and not already taken in corps 0.
            if (mBattleMode == BattleModeEnum.BM_NORMAL && TGStageInfos.Instance.HelperID != -1 && TGUserManager.Instance.Friends.ContainsKey(TGStageInfos.Instance.HelperID))
            {
                if (FriendSlot.Equals(TGSlotPosition.INVALID_SLOT_IDX) == false)
                {
                    TGCharprefabsTable.CharPrefab CharPrefabTable = TGUserManager.Instance.Friends[TGStageInfos.Instance.HelperID].CharacterInfo.CharacterPrefab;
                    yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, true));

                    TGBattleCharacter character = CreateHelperCharacter(TGUserManager.Instance.Friends[TGStageInfos.Instance.HelperID].CharacterInfo, FriendSlot, needPreloadObjects);
                    yield return character.LoadMorphData();
                }
            }
            else if (mBattleMode == BattleModeEnum.BM_NORMAL && TGUserManager.Instance.CurrentEventFriend != null && FriendSlot.Equals(TGSlotPosition.INVALID_SLOT_IDX) == false)
            {
                if (m_allies.Count == 0 || m_allies[0].ContainsKey(FriendSlot) == false)
                {
                    TGCharprefabsTable.CharPrefab CharPrefabTable = TGUserManager.Instance.CurrentEventFriend.CharacterInfo.CharacterPrefab;
                    yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, true));

                    TGBattleCharacter character = CreateHelperCharacter(TGUserManager.Instance.CurrentEventFriend.CharacterInfo, FriendSlot, needPreloadObjects);
                    yield return character.LoadMorphData();
                }
            }
        }
    }


    /// <summary>
    /// Creates a character requested by a stage event at a given slot, loading its data first. Ally
    /// characters take the inventory id of an owned hero and join corps 0; enemies join m_enemies.
    /// The event element can make the character undying and set its EXP.
    /// </summary>
    public IEnumerator CreateEventCharacter(TGSlotPosition slotPosition, int CharID, TGEventElement eventElement)
    {
        TGCharsTable.Character
            charTable = TGCharsTable.Instance.GetCharacter(CharID);

        TGCharprefabsTable.CharPrefab
            CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(charTable.CharPrefab);

        yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, true));

        TGBattleCharacter character = Instantiate(CharacterPrefab).GetComponent<TGBattleCharacter>();

        string CharType = eventElement.GetString("CharType", "Ally");

        if (CharType.Equals("Ally"))
        {
            List<int> CharIds = new List<int>();
            TGCharsTable.Character tmpTable = charTable;
            CharIds.Add(CharID);
            // Collects this character id and every id along its promotion chain.
            while (tmpTable.Promoting.isPromotable)
            {
                tmpTable = TGCharsTable.Instance.GetCharacter(tmpTable.Promoting.Result);
                CharIds.Add(tmpTable.Index);
            }

            TGHeroes.TGHeroSlot InvSlot = null;
            // The first owned hero, in inventory order, whose character is any id in the chain is
            // used. If none matches, InventoryID is left unset.
            for (int i = 0; i < TGHeroes.Instance.Heroes.Count; ++i )
            {
                for( int j = CharIds.Count - 1; j >= 0; --j )
                {
                    if( TGHeroes.Instance.Heroes[ i ].CharacterInfo.CharacterID == CharIds[ j ] )
                    {
                        InvSlot = TGHeroes.Instance.Heroes[ i ];
                        break;
                    }
                }

                if( InvSlot != null )
                    break;
            }

            if (InvSlot != null)
                character.InventoryID = InvSlot.SpawnID;

            if (m_allies.Count == 0)
            {
                m_allies.Add(new Dictionary<TGSlotPosition, TGBattleCharacter>());
            }

            // The slot must be free, because Dictionary.Add throws on a duplicate key.
            m_allies[0].Add(slotPosition, character);

            character.IsFriendly = true;
        }
        else
        {
            character.IsFriendly = false;
            
            m_enemies.Add(slotPosition, character);
        }

        character.IsUndying = eventElement.GetBool("IsUndying", false);

        // EXP is either MAX, meaning the ExpMax of the top level in the growth table, or an
        // integer read with int.Parse, which throws on any other text. An empty value leaves the
        // EXP unchanged.
        string exp = eventElement.GetString("EXP", string.Empty);
        if (String.IsNullOrEmpty(exp) == false)
        {
            if (exp.Equals("MAX"))
            {
                var expTable = TGCharexpsTable.Instance.GetExpTable(charTable.GrowthType);
                character.EXP = expTable.Lvs[expTable.Lvs.Count - 1].ExpMax;
            }
            else
            {
                character.EXP = int.Parse(exp);
            }
        }

        character.CharacterTable = charTable;
        character._SlotPosition = slotPosition;
        // Passes true to CreateSprite; OnEventCharToBattleChar passes false after taking over an
        // existing resource.
        character.CreateSprite(true);
        character.CreateSkills();

        GameObject _UIRoot = GameObject.Instantiate(CharacterUIPrefab);
        _UIRoot.transform.localScale = Vector3.one;

        character.m_CharacterUI = _UIRoot.GetComponent<TGBattleCharacterUI>();
        character.m_CharacterUI.gameObject.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
        character.m_CharacterUI.gameObject.transform.localScale = Vector3.one;
        character.m_CharacterUI.SetCharacterInfo(character, false);

        //Set Parent
        character.transform.parent = CharacterRoot.transform;

        Vector3 slotPos = TGBattleSlotManager.Instance.GetSlotPos(character._SlotPosition);
        character.Position = slotPos;
        TGBattleSlotManager.Instance.SetLinkedCharacter(character._SlotPosition, character);

        // The hero UI is initialised again after the roster changes.
        TGBattleHeroUIManager.Instance.Initialize();

        character.PreLoadEffect(PreLoadRoot);

        yield return character.LoadMorphData();
    }

    /// <summary>
    /// Turns an event character already in the scene into a battle character by taking over its
    /// CharResource instead of loading data. A null argument, a missing table or prefab, or an
    /// instantiation without a TGBattleCharacter component ends the routine without creating
    /// anything.
    /// </summary>
    public IEnumerator OnEventCharToBattleChar(TGEventCharacter eventChar, TGEventElement eventElement)
    {
        if (eventElement == null || eventChar == null)
            yield break;

        int CharID = eventElement.GetInt("CharTable", -1);
        TGSlotPosition slotPosition = eventElement.GetSlotPosition("SlotPosition");

        if( TGCharsTable.Instance == null || CharacterPrefab == null )
        {
            yield break;
        }

        TGCharsTable.Character
            charTable = TGCharsTable.Instance.GetCharacter(CharID);
        
        GameObject characterobj = Instantiate(CharacterPrefab);

        if (characterobj == null)
            yield break;

        TGBattleCharacter character = characterobj.GetComponent<TGBattleCharacter>();

        if (character == null)
            yield break;

        // Adjustment factor read from the event, defaulting to 1.
        character.EventCharADJ = eventElement.GetFloat("EventCharADJ", 1f);

        string CharType = eventElement.GetString("CharType", "Ally");

        if (CharType.Equals("Ally"))
        {
            List<int> CharIds = new List<int>();
            TGCharsTable.Character tmpTable = charTable;
            CharIds.Add(CharID);
            while (tmpTable.Promoting.isPromotable)
            {
                tmpTable = TGCharsTable.Instance.GetCharacter(tmpTable.Promoting.Result);
                CharIds.Add(tmpTable.Index);
            }

            TGHeroes.TGHeroSlot InvSlot = null;
            for (int i = 0; i < TGHeroes.Instance.Heroes.Count; ++i)
            {
                for (int j = CharIds.Count - 1; j >= 0; --j)
                {
                    if (TGHeroes.Instance.Heroes[i].CharacterInfo.CharacterID == CharIds[j])
                    {
                        InvSlot = TGHeroes.Instance.Heroes[i];
                        break;
                    }
                }

                if (InvSlot != null)
                    break;
            }

            if (InvSlot != null)
                character.InventoryID = InvSlot.SpawnID;

            if (m_allies.Count == 0)
            {
                m_allies.Add(new Dictionary<TGSlotPosition, TGBattleCharacter>());
            }

            m_allies[0].Add(slotPosition, character);

            character.IsFriendly = true;
        }
        else
        {
            character.IsFriendly = false;

            m_enemies.Add(slotPosition, character);
        }

        character.IsUndying = eventElement.GetBool("IsUndying", false);

        string exp = eventElement.GetString("EXP", string.Empty);
        if (String.IsNullOrEmpty(exp) == false)
        {
            if (exp.Equals("MAX"))
            {
                var expTable = TGCharexpsTable.Instance.GetExpTable(charTable.GrowthType);
                character.EXP = expTable.Lvs[expTable.Lvs.Count - 1].ExpMax;
            }
            else
            {
                character.EXP = int.Parse(exp);
            }
        }
        character.CharacterTable = charTable;

        character._SlotPosition = slotPosition;
        
        // Ownership of the resource moves: the event character's reference is cleared and the
        // resource is reparented to the new battle character.
        character.CharResource = eventChar.CharResource;
        eventChar.CharResource = null;
        character.CharResource.ChangeParent(character);
        
        character.CreateSprite(false);
        character.CreateSkills();

        GameObject _UIRoot = GameObject.Instantiate(CharacterUIPrefab);
        _UIRoot.transform.localScale = Vector3.one;

        character.m_CharacterUI = _UIRoot.GetComponent<TGBattleCharacterUI>();
        character.m_CharacterUI.gameObject.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
        character.m_CharacterUI.gameObject.transform.localScale = Vector3.one;
        character.m_CharacterUI.SetCharacterInfo(character, false);

        //Set Parent
        character.transform.parent = CharacterRoot.transform;

        Vector3 slotPos = TGBattleSlotManager.Instance.GetSlotPos(character._SlotPosition);
        character.Position = slotPos;
        TGBattleSlotManager.Instance.SetLinkedCharacter(character._SlotPosition, character);

        TGBattleHeroUIManager.Instance.Initialize();

        character.PreLoadEffect(PreLoadRoot);

        yield return character.LoadMorphData();
    }

    /// <summary>
    /// Touch handler for slots; it only logs the touched slot.
    /// </summary>
    public void OnSlotEvent(object TouchedSlot)
    {
        TGLogHandler.DebugLog(TouchedSlot);
    }

    /// <summary>
    /// Instantiates one party hero into a slot of the given corps. It builds the sprite, skills and
    /// UI, links the slot, and optionally preloads effects. Without a scene manager the character
    /// table falls back to character 1 instead of the hero's own.
    /// </summary>
    public TGBattleCharacter CreateFriendCharacter( TGSlotPosition slotIdx, long inventoryID, int CorpsNum, bool needPreloadObjects )
    {
        TGBattleCharacter character = Instantiate(CharacterPrefab).GetComponent<TGBattleCharacter>();
        character.IsFriendly = true;
        character.InventoryID = inventoryID;
        character._SlotPosition = slotIdx;
        character.CorpsNum = CorpsNum;
        if( TGSceneManager.Instance == null )
        {
            character.CharacterTable = TGCharsTable.Instance.GetCharacter(1);
        }
        else
        {
            character.CharacterTable = TGCharsTable.Instance.GetCharacter( TGHeroes.Instance.GetHero(inventoryID).CharacterInfo.CharacterID );
        }

        character.CreateSprite(true);
        character.CreateSkills();

        GameObject _UIRoot = Instantiate(CharacterUIPrefab);
        _UIRoot.transform.localScale = Vector3.one;

        character.m_CharacterUI = _UIRoot.GetComponent<TGBattleCharacterUI>();
        character.m_CharacterUI.gameObject.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
        character.m_CharacterUI.gameObject.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
        character.m_CharacterUI.gameObject.transform.localScale = Vector3.one;
        // The UI is parked at local x 10000 right after it is created.
        character.m_CharacterUI.gameObject.transform.localPosition = new Vector3( 10000.0f, 0.0f, 0.0f );
        character.m_CharacterUI.SetCharacterInfo( character, false );

        //Set Parent
        character.transform.parent = CharacterRoot.transform;

        Vector3 slotPos = TGBattleSlotManager.Instance.GetSlotPos(character._SlotPosition);
        character.Position = slotPos;

        // Adds empty dictionaries up to CorpsNum; for example, with Count 1 and CorpsNum 2 it adds
        // indices 1 and 2.
        for (int i = m_allies.Count; i <= CorpsNum; ++i )
        {
            m_allies.Add( new Dictionary<TGSlotPosition, TGBattleCharacter>() );
        }

        // Throws if that corps already has a character in this slot.
        m_allies[CorpsNum].Add( slotIdx, character );
		TGBattleSlotManager.Instance.SetLinkedCharacter( character._SlotPosition, character );

        if (needPreloadObjects)
        {
            character.PreLoadEffect(PreLoadRoot);
        }
        return character;
    }

    /// <summary>
    /// Creates the master character that carries the item skills. It gets no slot, sprite or UI,
    /// and its shadow child is removed. One skill entry is added per battle item slot, and it is
    /// null when the slot is 0 or the item is not in the bag. Skills indexes therefore line up with
    /// item slots.
    /// </summary>
    public TGBattleCharacter CreateMasterCharacter(TGCharacterInfo InMasterInfo)
    {
        TGBattleCharacter character = Instantiate(CharacterPrefab).GetComponent<TGBattleCharacter>();
        character.IsFriendly = true;
        character.IsMaster = true;
        character.HelperCharacterInfo = InMasterInfo;
        character.CharacterTable = InMasterInfo.Table;

        Transform shadowTrans = character.transform.FindChild("CharacterShadow");
        if (shadowTrans)
            Destroy(shadowTrans.gameObject);

        for( int i = 0; i < TGMasterInfos.Instance.BattleItems.Length; ++i )
        {
            if (TGMasterInfos.Instance.BattleItems[i] != 0 &&
                TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[i]) != null)
                character.Skills.Add(TGSkillFactory.Instance.CreateSkill(TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[i]).ItemTable.LinkedSkill, string.Empty, character));
            else
                character.Skills.Add(null);
        }

        return character;
    }
    /// <summary>
    /// Creates the helper ally from another user's character info at the given slot in corps 0.
    /// With preloading on, it also instantiates that character's data objects inactive under
    /// PreLoadRoot. Corps 0 must already exist in m_allies.
    /// </summary>
    public TGBattleCharacter CreateHelperCharacter(TGCharacterInfo InFriendCharacterInfo, TGSlotPosition slot, bool needPreloadObjects)
    {
        TGBattleCharacter character = Instantiate(CharacterPrefab).GetComponent<TGBattleCharacter>();

        character.IsFriendly = true;
        character.IsHelper = true;
        character.HelperCharacterInfo = InFriendCharacterInfo;
        character._SlotPosition = slot;
        character.CharacterTable = InFriendCharacterInfo.Table;

        character.CreateSprite(true);
        character.CreateSkills();

        GameObject _UIRoot = Instantiate(CharacterUIPrefab);
        _UIRoot.transform.localScale = Vector3.one;

        character.m_CharacterUI = _UIRoot.GetComponent<TGBattleCharacterUI>();
        character.m_CharacterUI.gameObject.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
        character.m_CharacterUI.gameObject.transform.localScale = Vector3.one;
        character.m_CharacterUI.gameObject.transform.localPosition = new Vector3(10000.0f, 0.0f, 0.0f);
        character.m_CharacterUI.SetCharacterInfo(character, false);

        //Set Parent
        character.transform.parent = CharacterRoot.transform;

        Vector3 slotPos = TGBattleSlotManager.Instance.GetSlotPos(character._SlotPosition);
        character.Position = slotPos;

        m_allies[0].Add(slot, character);

        TGBattleSlotManager.Instance.SetLinkedCharacter(character._SlotPosition, character);

        if (needPreloadObjects)
        {
            List<GameObject> loadFBObjects = TGLoader.InstantiateCharacterData(InFriendCharacterInfo.CharacterPrefab, false, true);
            for ( int i = 0; i < loadFBObjects.Count; ++i)
            {
                loadFBObjects[i].transform.parent = this.PreLoadRoot.transform;
                loadFBObjects[i].SetActive(false);
            }

            character.PreLoadEffect(PreLoadRoot);
        }

        return character;
    }
    /// <summary>
    /// Creates an enemy with the given EXP and an optional boss adjustment, where -1 means none. It
    /// aims the enemy at a random ally corps and places it moveDistance away from its slot along
    /// the slot root's facing.
    /// </summary>
    public TGBattleCharacter CreateNPC(TGSlotPosition slotIdx, int npcID, int InExp, int InBossAdj, float moveDistance, bool isSkill, TGStagesTable.Stage.sBattles.sBattle.sAIParty.sRow.sCol colData)
    {
        TGBattleCharacter character = Instantiate(CharacterPrefab).GetComponent<TGBattleCharacter>();

        if (InBossAdj != -1)
        {
            TGBossadjsTable.BossAdj stageBossAdj = TGBossadjsTable.Instance.GetBossAdj(InBossAdj);
            character.BossAdj = stageBossAdj;
        }

        character.EXP = InExp;
        character.IsFriendly = false;
        character._SlotPosition = slotIdx;
        character.CharacterTable = TGCharsTable.Instance.GetCharacter(npcID);
        // An integer Random.Range(0, Count) gives a corps between 0 and Count - 1.
        character.TargetCorpsNum = Random.Range(0, m_allies.Count);
        character.CreateSprite(true);
        character.CreateSkills();
        character.ColData = colData;

        GameObject _UIRoot = Instantiate(CharacterUIPrefab);
        character.m_CharacterUI = _UIRoot.GetComponent<TGBattleCharacterUI>();
        character.m_CharacterUI.gameObject.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
        character.m_CharacterUI.gameObject.transform.localScale = Vector3.one;
        character.m_CharacterUI.gameObject.transform.localPosition = new Vector3(10000.0f, 0.0f, 0.0f);
        character.m_CharacterUI.SetCharacterInfo(character, true);

        //Set Parent
        character.transform.parent = CharacterRoot.transform;

        Vector3 slotPos = TGBattleSlotManager.Instance.GetSlotPos(character._SlotPosition);

        // The offset direction comes from the slot root's yaw as (cos y, 0, -sin y): yaw 0 gives
        // +x and yaw 90 gives -z. StartAIPartyEnterCutScene later tweens enemies to their exact
        // slot positions.
        float radian = SlotRoot.transform.rotation.eulerAngles.y;
        radian *= Mathf.Deg2Rad;

        Vector3 dir = new Vector3((float)System.Math.Cos(radian), 0, (float)-System.Math.Sin(radian));
        dir.Normalize();
        character.Position = slotPos + (dir * moveDistance);

        m_enemies.Add(slotIdx, character);

        TGBattleSlotManager.Instance.SetLinkedCharacter(character._SlotPosition, character);

        character.PreLoadEffect(PreLoadRoot);

        return character;
    }

    /// <summary>
    /// Creates a summon on its caster's side. It takes its life turns from the summon skill and
    /// stores the caster's maximum HP. It is added to the caster's corps or to m_enemies, and also
    /// to m_summons. Both the battle's add notification and the character's own are then raised.
    /// </summary>
    public TGBattleCharacter CreateSummonCharacter(TGSlotPosition slotIdx, TGSkillBase InSummonerSkill)
    {
        TGBattleCharacter character = Instantiate(CharacterPrefab).GetComponent<TGBattleCharacter>();

        character.IsFriendly = InSummonerSkill.Caster.IsFriendly;
        character.CharacterType = TGBattleCharacter.CharacterTypeEnum.SUMMON;
        character.SummonerSkill = InSummonerSkill;
        character.SummonerHP = InSummonerSkill.Caster.MAXHP;
        character.LifeTurn = InSummonerSkill.SkillTable.Properties.Summon.LifeTurn;
        character.MaxTurn = InSummonerSkill.SkillTable.Properties.Summon.LifeTurn;
        character._SlotPosition = slotIdx;
        character.CharacterTable = TGCharsTable.Instance.GetCharacter(InSummonerSkill.SkillTable.Properties.Summon.Character);

        character.CreateSprite(true);
        character.CreateSkills();

        GameObject _UIRoot = Instantiate(CharacterUIPrefab);
        _UIRoot.transform.localScale = Vector3.one;

        character.m_CharacterUI = _UIRoot.GetComponent<TGBattleCharacterUI>();
        character.m_CharacterUI.gameObject.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
        character.m_CharacterUI.gameObject.transform.localScale = Vector3.one;
        character.m_CharacterUI.gameObject.transform.localPosition = new Vector3(10000.0f, 0.0f, 0.0f);
        character.m_CharacterUI.SetCharacterInfo(character, false);

        //Set Parent
        character.transform.parent = CharacterRoot.transform;

        // Friendly summons join their caster's corps dictionary, so that corps must exist.
        if (InSummonerSkill.Caster.IsFriendly)
        {
            character.CorpsNum = InSummonerSkill.Caster.CorpsNum;

            m_allies[character.CorpsNum].Add(slotIdx, character);
        }
        else
        {
            m_enemies.Add(slotIdx, character);
        }

        m_summons.Add(character);

        Vector3 slotPos = TGBattleSlotManager.Instance.GetSlotPos(character._SlotPosition);
        character.Position = slotPos;

        TGBattleSlotManager.Instance.SetLinkedCharacter(character._SlotPosition, character);

        character.PreLoadEffect(PreLoadRoot);

        if (OnCharacterAdded != null)
        {
            OnCharacterAdded(character);
        }

        character.OnCharacterAdded(character);

        return character;
    }

    /// <summary>
    /// Unlinks a character from its slot and removes it from its side's dictionary by slot; summons
    /// are also removed from m_summons. OnCharacterRemoved is then raised. The character's object
    /// is not destroyed here.
    /// </summary>
    public void RemoveChar(TGBattleCharacter InCharacter)
    {
        if (InCharacter.CharacterType == TGBattleCharacter.CharacterTypeEnum.SUMMON)
        {
            if (InCharacter.IsFriendly)
            {
                TGBattleSlotManager.Instance.GetSlot(InCharacter.SlotPosition).LinkedCharacter = null;
                m_allies[InCharacter.CorpsNum].Remove(InCharacter.SlotPosition);
            }
            else
            {
                TGBattleSlotManager.Instance.GetSlot(InCharacter.SlotPosition).LinkedCharacter = null;
                m_enemies.Remove(InCharacter.SlotPosition);
            }
            m_summons.Remove(InCharacter);

            if (OnCharacterRemoved != null)
            {
                OnCharacterRemoved(InCharacter);
            }
        }
        else
        {
            if (InCharacter.IsFriendly)
            {
                TGBattleSlotManager.Instance.GetSlot(InCharacter.SlotPosition).LinkedCharacter = null;
                m_allies[InCharacter.CorpsNum].Remove(InCharacter.SlotPosition);
            }
            else
            {
                TGBattleSlotManager.Instance.GetSlot(InCharacter.SlotPosition).LinkedCharacter = null;
                m_enemies.Remove(InCharacter.SlotPosition);
            }

            if (OnCharacterRemoved != null)
            {
                OnCharacterRemoved(InCharacter);
            }
        }
    }

    /// <summary>
    /// Reusable buffer. ClearSummons collects summons in one pass over the dictionaries and acts on
    /// them in a second pass, outside those loops.
    /// </summary>
    List<TGBattleCharacter> TmpSummons = new List<TGBattleCharacter>();
    /// <summary>
    /// Asks every summon on either side to destroy itself.
    /// </summary>
    public void ClearSummons()
    {
        TmpSummons.Clear();

        for (int i = 0; i < m_allies.Count; ++i)
        {
            foreach (var pair in m_allies[i].Values)
            {
                if (pair.CharacterType == TGBattleCharacter.CharacterTypeEnum.SUMMON)
                {
                    TmpSummons.Add(pair);
                }
            }
        }

        foreach (var pair in m_enemies.Values)
        {
            if (pair.CharacterType == TGBattleCharacter.CharacterTypeEnum.SUMMON)
            {
                TmpSummons.Add(pair);
            }
        }

        for( int i = 0; i < TmpSummons.Count; ++i )
        {
            TmpSummons[ i ].NeedDestroySummonChar();
        }

        TmpSummons.Clear();
    }
    #endregion

    #region FINISH ConditionS
    /// <summary>
    /// True when no enemy has HP above 0, and also when m_enemies is empty.
    /// </summary>
    public bool IsEnemyPartyDisabled()
    {
        foreach (var pair in m_enemies)
        {
            if (pair.Value.HP > 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A corpsNum of -1 checks every corps; otherwise only that corps is checked. An empty list or
    /// an out-of-range corps counts as disabled.
    /// </summary>
    public bool IsAllyPartyDisabled(int corpsNum = -1)
    {
        for (int i = 0; i < m_allies.Count; ++i)
        {
            if (corpsNum != -1 && corpsNum != i)
                continue;

            foreach (var pair in m_allies[i])
            {                
                if (pair.Value.HP > 0)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Like IsEnemyPartyDisabled, but it uses IsReservationDeath, so enemies already marked to die
    /// count as down. An empty side returns true.
    /// </summary>
    public bool IsEnemyPartyReservedDisabled()
    {
        foreach (var pair in m_enemies)
        {
            if( pair.Value.IsReservationDeath() == false )
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Ally version of the reserved-death check, with the same corps filter as IsAllyPartyDisabled.
    /// </summary>
    public bool IsAllyPartyReservedDisabled(int corpsNum = -1)
    {
        for (int i = 0; i < m_allies.Count; ++i)
        {
            if (corpsNum != -1 && corpsNum != i)
                continue;

            foreach (var pair in m_allies[i])
            {                
                if( pair.Value.IsReservationDeath() == false )
                {
                    return false;
                }
            }
        }
        return true;
    }
    #endregion

    #region Misc
    /// <summary>
    /// Clears the reserved target and destroys its marker object, if any.
    /// </summary>
    public virtual void RemoveReservedTarget(int CorpsNum)
    {
        SetReservedTarget(CorpsNum, null);

        if (TargetEffect != null)
        {
            Destroy(TargetEffect);
        }
        TargetEffect = null;
    }
    
    /// <summary>
    /// Hides chat and restores battle speed. On a win it shows the win notice for BattleResultTime
    /// and then, except on Dev stages, the win window with rewards and clear time, waiting for its
    /// procedure to finish. A loss shows nothing here.
    /// </summary>
    public virtual IEnumerator PlayResult()
    {
        if (TGUIWndChat.Instance != null)
        {
            TGUIWndChat.Instance.Hide();
        }

        GameObject chat_back = TGUtil.GetChild(TGBattleUI.Instance.transform, "Chat_backParent");
        chat_back.SetActive(false);
        GameObject chat_back2 = TGUtil.GetChild(TGBattleUI.Instance.transform, "ChatIcon_back");
        chat_back2.SetActive(false);

        TGBattleUI.Instance.RestoreBattleSpeed();

        if (m_battleResult.m_win)
        {
            WinVoice();
            yield return TGUtil.WaitForEndOfFrame;

            GameObject battleResult = Instantiate(TGLoader.Load("UI/Battle/StageEndNotify/StageEndNotify_Win", "prf")) as GameObject;
            battleResult.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
            battleResult.transform.localScale = new Vector3(1f, 1f, 1f);
            battleResult.transform.localPosition = new Vector3(0f, 0f, -100.0f);

            var ASources = battleResult.GetComponentsInChildren<AudioSource>();
            foreach (var ASource in ASources)
            {
                // Every audio source in the notice plays at the effect volume.
                ASource.volume = TGSoundManager.Instance.EffectVolume;
            }

            yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.BattleResultTime);

            Destroy(battleResult);

            if (TGBattleStageManager.Instance.stage.Type != TGEnums.DungeonTypes.Dev)
            {
                GameObject WinWnd = Instantiate(TGLoader.Load("UI/UI_new/Battle/UIWnd_Win", "prf")) as GameObject;

                WinWnd.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
                WinWnd.transform.localScale = Vector3.one;

                WinWnd.transform.localPosition = Vector3.zero;

                TGWndWin.Instance.SetWinInfo(TGRewardInfo.Instance.Items, TGRewardInfo.Instance.DestGold + TGRewardInfo.Instance.GetStageGold(), TGRewardInfo.Instance.DestSuperGodStone + TGRewardInfo.Instance.GetStageSuperGodStone(),
                    TGRewardInfo.Instance.DarkToken, TGRewardInfo.Instance.LightToken, TGRewardInfo.Instance.FireToken, TGRewardInfo.Instance.AquaToken, TGRewardInfo.Instance.EarthToken, Time.realtimeSinceStartup - StartTime);

                TGWndWin.Instance.WinRoot.SetActive(true);

                yield return StartCoroutine( TGWndWin.Instance.WinProcedure() );
            }
        }
        // The non-null yield value only waits one frame.
        yield return false;
    }
    
    /// <summary>
    /// Plays voice number 30 for a random hero. The raid party is used when a raid exists,
    /// otherwise the current party.
    /// </summary>
    void WinVoice()
    {
        //ЗЃД§РЬ ОјАэ 1ЙјДтРЛ ЧзЛѓ ЧУЗЙРЬЧбДй.
        int VoicePassNum = 30;

        //ЧйНЩ ПыКД
        int HeroNum = TGSoundManager.Instance.GetRandomPartyHeroID(TGRaid.raidInstance ? TGMasterInfos.Instance.CurrentRaidParty : TGMasterInfos.Instance.CurrentParty);

        TGSoundManager.Instance.PlayVoices(HeroNum, VoicePassNum, false);
    }

    /// <summary>
    /// Endless loop that moves every corps 0 ally along its pathNodes; it ends only when the
    /// coroutine is stopped. Each frame a character travels deltaTime * MoveSpeed * the node's
    /// moveScale and uses up whole nodes while distance remains. For example, with 5 units to
    /// travel and nodes 3 and then 4 away, it reaches the first node and moves 2 toward the second.
    /// </summary>
    public IEnumerator StartUpdateCharacterPosition()
    {        
        foreach (TGBattleCharacter Character in m_allies[0].Values)
        {
            Character.PlayAnimation("move", true);
        }

        while (true)
        {
            TGBattleStageManager stageManager = TGBattleStageManager.Instance;

            //Иѓ ДмРЇЧьХзНКЦЎ
            foreach (TGBattleCharacter Character in m_allies[0].Values)
            {
                // Distance is measured ignoring height, and the height snaps to each node on
                // arrival. The idle animation resumes when the last node is reached.
                float length = Time.deltaTime * TGBattleConst.Instance.MoveSpeed * stageManager.CurStageNode.moveScale;

                while (length >= Mathf.Epsilon && Character.pathNodes.Count != 0)
                {
                    Vector3 curPosition = Character.Position;
                    Vector3 goalPosition = Character.pathNodes[0];
                    curPosition.y = goalPosition.y;
                    Vector3 path = goalPosition - curPosition;
                    if (path.magnitude < length)
                    {
                        length -= path.magnitude;
                        Character.pathNodes.RemoveAt(0);
                        Character.Position = goalPosition;
                        Character.UpdateSprite();
                        if (Character.pathNodes.Count == 0)
                        {
                            Character.PlayAnimation(Character.GetIdleName(), true);
                            break;
                        }
                    }
                    else
                    {
                        Vector3 dir = path;
                        dir.Normalize();
                        Character.Position = Character.Position + dir * length;
                        length = 0.0f;
                        Character.UpdateSprite();
                    }
                }
            }
            // Waiting zero seconds resumes on a following frame.
            yield return TGUtil.GetWaitForSeconds(0);
        }
    }

    /// <summary>
    /// Tweens every enemy from where CreateNPC placed it to its slot over the given duration,
    /// playing move and then idle. The tweens follow the time scale.
    /// </summary>
    public IEnumerator StartAIPartyEnterCutScene(float duration)
    {
        foreach (TGBattleCharacter BattleCharacter in m_enemies.Values)
        {
            BattleCharacter.PlayAnimation("move", true);
            Vector3 pos = TGBattleSlotManager.Instance.GetSlotPos(BattleCharacter.SlotPosition);
            UITweener tweener = TweenPosition.Begin(BattleCharacter.gameObject, duration, pos);
            tweener.ignoreTimeScale = false;
        }

        yield return TGUtil.GetWaitForSeconds(duration);
        foreach (TGBattleCharacter BattleCharacter in m_enemies.Values)
        {
            BattleCharacter.PlayAnimation(BattleCharacter.GetIdleName(), true);
        }
    }

    /// <summary>
    /// True when the slot index is in the stage's item drop target list.
    /// </summary>
    public bool CheckDropItem(int InSlotIndex)
    {
        for (int i = 0; i < TGStageInfos.Instance.ItemListTarget.Count; ++i)
        {
            if (TGStageInfos.Instance.ItemListTarget[i] == InSlotIndex)
                return true;
        }
        return false;
    }

    /// <summary>
    /// True when the slot index is in the stage's gold drop target list.
    /// </summary>
    public bool CheckDropGold(int InSlotIndex)
    {
        for (int i = 0; i < TGStageInfos.Instance.GoldListTarget.Count; ++i)
        {
            if (TGStageInfos.Instance.GoldListTarget[i] == InSlotIndex)
                return true;
        }
        return false;
    }

    #endregion

    #region  Skills
    private int _ComboCount = 0;
    /// <summary>
    /// Setting 0 also resets the combo effect when one exists; any other value is only stored.
    /// </summary>
    public int ComboCount
    {
        get { return _ComboCount;}
        set
        {
            _ComboCount = value;
            if ((_ComboCount == 0) && TGBattleComboEffect.Instance)
            {
                TGBattleComboEffect.Instance.Reset();
            }
        }
    }

    /// <summary>
    /// Shared by the zoom routines. Starting ZoomOut or ZoomIn sets CurrentState, and a running one
    /// stops early once another state replaces its own.
    /// </summary>
    protected enum ZoomState
    {
        ZoomOut,
        ZoomIn,
        CloseDown,
        CloseUp,
        None,
    }

    protected ZoomState CurrentState = ZoomState.None;

    /// <summary>
    /// Moves the camera rig to InPosition over ZoomOutTime while pulling the camera's local z from
    /// CameraZoomInZ toward CameraZoomOutZ along ZoomOutCurve. For example, with In 20, Out 10 and
    /// a curve value of 0.5, z is 15. On a normal end z is snapped to the exact zoom-out value. An
    /// interrupted zoom is left where it stopped.
    /// </summary>
    public virtual IEnumerator ZoomOut( Vector3 InPosition )
    {
        CurrentState = ZoomState.ZoomOut;

        float AccumTime = 0.0f;
        float TimeSpeed = 1.0f / TGBattleConst.Instance.ZoomOutTime;

        TweenPosition.Begin(BattleCamera.transform.parent.gameObject, TGBattleConst.Instance.ZoomOutTime, InPosition);

        while (BattleCamera.transform.localPosition.z > TGBattleConst.Instance.CameraZoomOutZ)
        {
            if (CurrentState != ZoomState.ZoomOut)
            {
                yield break;
            }

            // z = In + (Out - In) * curve(elapsed / ZoomOutTime).
            BattleCamera.transform.localPosition = new Vector3(0.0f, 0.0f, TGBattleConst.Instance.CameraZoomInZ + ((TGBattleConst.Instance.CameraZoomOutZ - TGBattleConst.Instance.CameraZoomInZ) * TGBattleConst.Instance.ZoomOutCurve.Evaluate(AccumTime * TimeSpeed)));

            AccumTime += Time.deltaTime;

            yield return TGUtil.WaitForEndOfFrame;
        }

        BattleCamera.transform.localPosition = new Vector3(0.0f, 0.0f, TGBattleConst.Instance.CameraZoomOutZ);
    }

    /// <summary>
    /// Mirror of ZoomOut, moving z from CameraZoomOutZ toward CameraZoomInZ along ZoomInCurve. It
    /// also takes its duration from ZoomOutTime.
    /// </summary>
    public virtual IEnumerator ZoomIn(Vector3 InPosition)
    {
        CurrentState = ZoomState.ZoomIn;

        float AccumTime = 0.0f;
        float TimeSpeed = 1.0f / TGBattleConst.Instance.ZoomOutTime;

        TweenPosition.Begin(BattleCamera.transform.parent.gameObject, TGBattleConst.Instance.ZoomOutTime, InPosition);

        while (BattleCamera.transform.localPosition.z < TGBattleConst.Instance.CameraZoomInZ)
        {
            if (CurrentState != ZoomState.ZoomIn)
            {
                yield break;
            }

            // z = Out - (Out - In) * ZoomInCurve(elapsed / ZoomOutTime), looping while z is below
            // the zoom-in value.
            BattleCamera.transform.localPosition = new Vector3(0.0f, 0.0f, TGBattleConst.Instance.CameraZoomOutZ -
                ((TGBattleConst.Instance.CameraZoomOutZ - TGBattleConst.Instance.CameraZoomInZ) * TGBattleConst.Instance.ZoomInCurve.Evaluate(AccumTime * TimeSpeed)));

            AccumTime += Time.deltaTime;

            yield return TGUtil.WaitForEndOfFrame;
        }

        BattleCamera.transform.localPosition = new Vector3(0.0f, 0.0f, TGBattleConst.Instance.CameraZoomInZ);
    }

    /// <summary>
    /// Starts two tweens and returns at once. The rig moves to a blend of the slot centre and
    /// InPosition; the default PosMixValue of 0.3 gives 70 percent centre and 30 percent target.
    /// The camera's z goes to CameraCloseUpZ divided by closeUpValue, so a value of 2 halves it.
    /// CurrentState is not changed.
    /// </summary>
    public virtual IEnumerator CloseUp(Vector3 InPosition, float duration = 0.5f , float closeUpValue = 1.0f , float PosMixValue = 0.3f)
    {
        //СвРЎ ИтРЮЙцЧтРИЗЮ УрИЎ
        Vector3 Dest = (TGBattleConst.SlotCenterPosition + SlotRoot.transform.localPosition) * (1.0f - PosMixValue) + InPosition* PosMixValue;
        TweenPosition Tweener = TweenPosition.Begin(BattleCamera.transform.parent.gameObject, duration, Dest);
        Tweener.ignoreTimeScale = false;
        Tweener.animationCurve = TGBattleConst.Instance.ZoomInCurve;

        Tweener = TweenPosition.Begin(BattleCamera.gameObject, duration, new Vector3(0f, 0f, TGBattleConst.Instance.CameraCloseUpZ * (1.0f/ closeUpValue)));
        Tweener.ignoreTimeScale = false;
        Tweener.animationCurve = TGBattleConst.Instance.ZoomInCurve;

        yield break;
    }


    /// <summary>
    /// Tweens the rig to InPosition and the camera's z to CameraZoomInZ divided by closeUpValue,
    /// then returns without waiting.
    /// </summary>
    public virtual IEnumerator CloseDown(Vector3 InPosition, float duration = 0.5f, float closeUpValue = 1.0f)
    {
        //СжРЮАј УѕБтШ­ РЇФЁ
        Vector3 Dest = InPosition;
        TweenPosition Tweener = TweenPosition.Begin(BattleCamera.transform.parent.gameObject, duration, Dest);
        Tweener.ignoreTimeScale = false;
        Tweener.animationCurve = TGBattleConst.Instance.ZoomInCurve;
        Tweener = TweenPosition.Begin(BattleCamera.gameObject, duration, new Vector3(0f, 0f, TGBattleConst.Instance.CameraZoomInZ * (1.0f/closeUpValue)));
        Tweener.ignoreTimeScale = false;
        Tweener.animationCurve = TGBattleConst.Instance.ZoomInCurve;

        yield break;
    }

    /// <summary>
    /// Returns false for every character, so callers take the needCheckFB path, except raid mode in
    /// LoadingAIResourcesBase.
    /// </summary>
    public bool NeedLoadAllCharResource( TGCharsTable.Character CharTable )
    {
        return false;
    }

    void Update()
    {
        OnUpdate();
    }

    /// <summary>
    /// Handles each kill flag once and then clears it. KillAllUs affects corps 0 only.
    /// </summary>
    protected virtual void OnUpdate()
    {
        if (KillAllUs)
        {
            // Iterates over a copy so the source dictionary may change while HP is set to 0.
            foreach (var kv in new Dictionary<TGSlotPosition, TGBattleCharacter>(m_allies[0]))
                kv.Value.SetHP(0, null, null);
            KillAllUs = false;
        }

        if (KillAll)
        {
            foreach (var kv in new Dictionary<TGSlotPosition, TGBattleCharacter>(m_enemies))
                kv.Value.SetHP(0, null, null);
            KillAll = false;
        }
    }

    public TGSkillBase ReservationSkill
    {
        get { return _ReservationSkill; }
        set { _ReservationSkill = value; }
    }

    public TGSkillBase AIReservationSkill
    {
        get { return _AIReservationSkill; }
        set { _AIReservationSkill = value; }
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<TGBattleCharacter> GetCurrentCharacters()
    {
        return CurrentCharacters;
    }

    public List<TGSkillBase> GetCurrentSkills()
    {
        return CurrentSkills;
    }

    /// <summary>
    /// Marks the UI as faded, tweens its alpha to 0, deactivates the battle UI and hides an active
    /// target marker. FadeInUI reverses each step.
    /// </summary>
    public void FadeOutUI()
    {
        IsUIFadeOut = true;
        TweenAlpha.Begin(TGBattleUI.Instance.BattleUIRoot, 0.2f, 0f);
        TGBattleUI.Instance.gameObject.SetActive(false);
        if (TargetEffect && TargetEffect.activeSelf)
        {
            TargetEffect.SetActive(false);
        }
    }

    public void FadeInUI()
    {
        IsUIFadeOut = false;
        TweenAlpha.Begin(TGBattleUI.Instance.BattleUIRoot, 0.2f, 1f);
        TGBattleUI.Instance.gameObject.SetActive(true);
        if (TargetEffect && !TargetEffect.activeSelf)
        {
            TargetEffect.SetActive(true);
        }
    }

    /// <summary>
    /// Serialises progress in normal mode only. It returns an empty string when there is no
    /// instance or the stage is over, when no allies exist, or when there is no stage or it is a
    /// quest stage. The JSON holds StageIndex, CurBattleIndex, ItemUse1 and ItemUse2, UltiGauge,
    /// and Allies (corps 0) and Enemies arrays written by each character. ParseBattleSync and
    /// ParseBattleSyncChars read the same keys.
    /// </summary>
    public static string GetBattleSyncData()
    {
        if (Instance == null)
            return string.Empty;

        if (Instance.BattleMode == BattleModeEnum.BM_NORMAL)
        {
            if (Instance.IsStageOver() || Instance.m_allies.Count == 0)
                return string.Empty;

            TGBattleStageManager stageManager = TGBattleStageManager.Instance;
            if (stageManager.stage == null || stageManager.stage.Type == TGEnums.DungeonTypes.Quest)
                return string.Empty;

            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();

            writer.WritePropertyName("StageIndex");
            writer.Write(stageManager.stage.Index);
            writer.WritePropertyName("CurBattleIndex");
            writer.Write(stageManager.CurBattleIdx);

            writer.WritePropertyName("ItemUse1");
            // Needs MasterCharacter with at least two skill entries; an empty item slot is written
            // as false.
            if (Instance.MasterCharacter.Skills[0] == null)
                writer.Write(false);
            else
                writer.Write(Instance.MasterCharacter.Skills[0].IsUsedHelp);

            writer.WritePropertyName("ItemUse2");
            if (Instance.MasterCharacter.Skills[1] == null)
                writer.Write(false);
            else
                writer.Write(Instance.MasterCharacter.Skills[1].IsUsedHelp);

            writer.WritePropertyName("UltiGauge");
            writer.Write(Instance.UltiGauge);

            writer.WritePropertyName("Allies");
            writer.WriteArrayStart();
            foreach (var kv in Instance.m_allies[0])
            {
                kv.Value.WriteData(ref writer);
            }
            writer.WriteArrayEnd();

            writer.WritePropertyName("Enemies");
            writer.WriteArrayStart();
            foreach (var kv in Instance.m_enemies)
            {
                kv.Value.WriteData(ref writer);
            }
            writer.WriteArrayEnd();

            writer.WriteObjectEnd();

            return writer.ToString();
        }

        return string.Empty;
    }

    /// <summary>
    /// Sends the snapshot when there is one and returns whether a request went out. The response
    /// delegate may be null, as in TurnProcedure and RebirthProcedure.
    /// </summary>
    public static bool SendBattleSync(TGWWW.OnResponseDelegate InDelegate)
    {
        string syncData = GetBattleSyncData();
        if (!string.IsNullOrEmpty(syncData))
        {
            TGWWW.Instance.RequestHttp(new TGPacketSyncBattle(syncData), InDelegate, false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Over when retreating, or when the battle index has moved past the last battle; for example,
    /// index 3 with 3 battles. Without a stage manager or stage it is not over.
    /// </summary>
    public bool IsStageOver()
    {
        if (Retreat)
            return true;

        TGBattleStageManager stageManager = TGBattleStageManager.Instance;
        if (stageManager == null || stageManager.stage == null)
            return false;

        if (stageManager.CurBattleIdx >= stageManager.stage.Battles.Battles.Count)
            return true;

        return false;
    }

    /// <summary>
    /// A destroyed notice compares equal to null in Unity, so this returns false once
    /// IntroProcedure has destroyed it.
    /// </summary>
    public bool isStageStartNotify()
    {
        if (StageStartNotify == null)
            return false;

        return StageStartNotify.activeSelf;
    }

    /// <summary>
    /// Runs a whole stage. It fires the stage-start event, starts the intro notice in parallel and
    /// runs the current node's procedure until IsStageOver. It then decides the win by enemy HP,
    /// sends the stage end and waits for the response. It propagates the win or ally-death event,
    /// either of which can request a scene change and stop here. Finally it shows the result on
    /// non-quest stages and returns to the world.
    /// </summary>
    public virtual IEnumerator StageProcedure(TGStagesTable.Stage InStage)
    {
        TGDungeonInfo.Instance.ShowDungeonInfo();

        yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionStageStart.Create(TGBattleStageManager.Instance.stage.Index)));

        StartCoroutine(IntroProcedure());

        while (true)
        {
            // A restored battle whose allies are all down goes through elimination handling before
            // the node runs. Arena and raid retreat instead.
            if (UseSavedData && IsAllyPartyDisabled())
            {
                if (BattleMode != BattleModeEnum.BM_ARENA && BattleMode != BattleModeEnum.BM_RAID)
                {
                    yield return StartCoroutine(EliminatedProcedure());

                    if (Rebirth)
                    {
                        yield return StartCoroutine(RebirthProcedure());
                    }
                }
                else
                {
                    Retreat = true;
                }
            }

            yield return StartCoroutine(TGBattleStageManager.Instance.CurStageNode.StartNodeProcedure());

            if (IsStageOver())
                break;
        }

        if (TGBattleUISetting.Instance)
        {
            TGBattleUISetting.Instance.OnClose();
        }

        if (TGUIMsg.Instance)
        {
            TGUIMsg.Instance.ForceHide();
        }

        if (IsEnemyPartyDisabled())
        {
            m_battleResult.m_win = true;

            if (TGBattleStageManager.Instance.stage.Type != TGEnums.DungeonTypes.Quest)
            {
                // Non-quest wins switch to a fixed BGM index and start the win animation.
                TGSoundManager.Instance.ChangeBGM(102);
                PlayWinAnim();
            }
        }
        else
        {
            m_battleResult.m_win = false;
        }

        if (TGOverlayEffectManager.Instance)
        {
            TGOverlayEffectManager.Instance.RemoveAll();
        }

        // Clear state is read before the stage end is sent, so ClearNode is true only when this
        // result cleared the stage for the first time.
        bool isPreClearStage = TGStageInfos.Instance.IsClearStage(TGMasterLocationInfo.Instance.StageID);

        SendStageEnd();

        // Waits frame by frame until the stage end flag that SendStageEnd reset to false becomes
        // true.
        while (!TGWWWPacketHandler.Instance.getStageEnd)
        {
            yield return TGUtil.WaitForEndOfFrame;
        }

        if (!isPreClearStage && TGStageInfos.Instance.IsClearStage(TGMasterLocationInfo.Instance.StageID))
            TGNodeAnimationHandler.ClearNode = true;
        else
            TGNodeAnimationHandler.ClearNode = false;

        UseSavedData = false;

        if (m_battleResult.m_win)
        {
            if (TGUIWndChat.Instance != null)
            {
                TGUIWndChat.Instance.Hide();
            }

            yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionStageEnd.Create(TGMasterLocationInfo.Instance.StageID)));

            // An event that requested a scene change ends the routine here, without the result
            // screen or the return to the world.
            if (TGMasterLocationInfo.Instance.onReqChangeSceneOnBattle)
            {
                TGMasterLocationInfo.Instance.onReqChangeSceneOnBattle = false;
                yield break;
            }
        }
        else if (Retreat && TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionAllyDead.Create(TGMasterLocationInfo.Instance.StageID)))
        {
            if (TGUIWndChat.Instance != null)
            {
                TGUIWndChat.Instance.Hide();
            }

            yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionAllyDead.Create(TGMasterLocationInfo.Instance.StageID)));

            if (TGMasterLocationInfo.Instance.onReqChangeSceneOnBattle)
            {
                TGMasterLocationInfo.Instance.onReqChangeSceneOnBattle = false;
                yield break;
            }
        }

        yield return TGUtil.WaitForEndOfFrame;
        yield return TGUtil.WaitForEndOfFrame;

        if (TGBattleStageManager.Instance.stage.Type != TGEnums.DungeonTypes.Quest)
        {
            yield return StartCoroutine(PlayResult());
        }

        yield return TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.GotoWorld(false));
    }

    /// <summary>
    /// Starts the non-looping win animation on every ally, in every corps, that isn't already
    /// playing it.
    /// </summary>
    protected void PlayWinAnim()
    {
        for (int i = 0; i < m_allies.Count; ++i)
        {
            foreach (var ACharacter in m_allies[i].Values)
            {
                if (!ACharacter.IsPlayingAnimation("win"))
                {
                    ACharacter.PlayAnimation("win", false);
                }
            }
        }
    }

    /// <summary>
    /// Skipped for restored battles. It shows the start notice on the battle UI, plays an intro
    /// voice and marks the raid as started, then destroys the notice after five seconds.
    /// </summary>
    protected IEnumerator IntroProcedure()
    {
        if (UseSavedData)
            yield break;

        TGLogHandler.DebugLog("IntroProcedure Start");

        StageStartNotify.SetActive(true);
        StageStartNotify.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
        StageStartNotify.transform.localScale = new Vector3(1f, 1f, 1f);
        StageStartNotify.transform.localPosition = new Vector3(0f, 0f, -2500.0f);

        IntroVoice();

        var ASources = StageStartNotify.GetComponentsInChildren<AudioSource>();
        foreach (var ASource in ASources)
        {
            ASource.volume = TGSoundManager.Instance.EffectVolume;
        }

        if (TGRaid.raidInstance != null)
        {
            TGRaid.raidInstance.isRaidStart = true;
        }

        yield return TGUtil.GetWaitForSeconds(5.0f);

        Destroy(StageStartNotify);

        yield return null;
    }

    /// <summary>
    /// An integer Random.Range(0, 2) gives 0 or 1, choosing voice number 28 or 18 for a random hero
    /// of the active party.
    /// </summary>
    void IntroVoice()
    {
        int voiceType = Random.Range(0, 2);

        if (voiceType == 0)
        {
            TGSoundManager.Instance.PlayVoices(TGSoundManager.Instance.GetRandomPartyHeroID(TGRaid.raidInstance ? TGMasterInfos.Instance.CurrentRaidParty : TGMasterInfos.Instance.CurrentParty), 28, false);
        }
        else if (voiceType == 1)
        {
            TGSoundManager.Instance.PlayVoices(TGSoundManager.Instance.GetRandomPartyHeroID(TGRaid.raidInstance ? TGMasterInfos.Instance.CurrentRaidParty : TGMasterInfos.Instance.CurrentParty), 18, false);
        }
    }

    /// <summary>
    /// Over on retreat, or when either side has no character with HP above 0.
    /// </summary>
    public bool IsBattleOver()
    {
        if (Retreat)
            return true;

        if (IsAllyPartyDisabled())
            return true;

        if (IsEnemyPartyDisabled())
            return true;

        return false;
    }

    /// <summary>
    /// Handles a wipe of the party. An active ally-death event or a quest stage retreats at once.
    /// Otherwise the eliminated screen waits until the player picks retreat (RetreatOnce) or
    /// rebirth. Rebirth returns with Retreat unchanged so the caller can revive the party. Retreat
    /// plays the loss music and notice for BattleResultTime and then sets Retreat.
    /// </summary>
    public IEnumerator EliminatedProcedure()
    {
        if (TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionAllyDead.Create(TGMasterLocationInfo.Instance.StageID)))
        {
            Retreat = true;
            yield break;
        }

        if (TGBattleStageManager.Instance.stage.Type == TGEnums.DungeonTypes.Quest)
        {
            Retreat = true;
            yield break;
        }

        TGBattleUI.Instance.RestoreBattleSpeed();
        TGEliminated.Instance.Show();

        while (true)
        {
            if (RetreatOnce)
            {
                TGEliminated.Instance.Hide();
                break;
            }

            if (Rebirth)
            {
                TGBattleUI.Instance.ResetBattleSpeed();
                TGEliminated.Instance.Hide();
                yield break;
            }

            yield return TGUtil.WaitForEndOfFrame;
        }

        TGBgmsTable.BGM lostbgm = TGBgmsTable.Instance.GetBGM(TGGlobal.BGMLost);
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Sound/BGM/" + lostbgm.Resource, "adc", TGLoader.AssetType.VOLITILE));
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/Battle/StageEndNotify/StageEndNotify_Lost", "prf", TGLoader.AssetType.VOLITILE));

        TGSoundManager.Instance.ChangeBGM(TGGlobal.BGMLost);

        GameObject battleResult = Instantiate(TGLoader.Load("UI/Battle/StageEndNotify/StageEndNotify_Lost", "prf")) as GameObject;
        battleResult.transform.parent = TGBattleUI.Instance.transform;
        battleResult.transform.localScale = new Vector3(1f, 1f, 1f);
        battleResult.transform.localPosition = new Vector3(0f, 0f, -100.0f);

        var ASources = battleResult.GetComponentsInChildren<AudioSource>();
        foreach (var ASource in ASources)
        {
            ASource.volume = TGSoundManager.Instance.EffectVolume;
        }

        yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.BattleResultTime);

        Destroy(battleResult);

        Retreat = true;
    }

    /// <summary>
    /// Recreates the party through CreateCharacters without preloading and plays a rebirth effect
    /// and the win animation at each corps 0 ally's slot. It then rebuilds the hero UI, reshuffles
    /// the action times, clears Rebirth and sends a sync snapshot.
    /// </summary>
    public IEnumerator RebirthProcedure()
    {
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Effect/Rebirth", "prf", TGLoader.AssetType.VOLITILE));

        yield return StartCoroutine(CreateCharacters(false));

        foreach (TGBattleCharacter battleCharacter in m_allies[0].Values)
        {
            GameObject rebirthEffect = Instantiate(TGLoader.Load("Effect/Rebirth", "prf")) as GameObject;
            rebirthEffect.transform.parent = Root3D.transform;
            rebirthEffect.transform.position = TGBattleSlotManager.Instance.GetSlotPos(battleCharacter.SlotPosition);
            rebirthEffect.transform.localScale = new Vector3(1f, 1f, 1f);

            battleCharacter.PlayAnimation("win", false);
        }

        yield return TGUtil.GetWaitForSeconds(0.5f);

        TGBattleHeroUIManager.Instance.Initialize();

        Shuffle();

        Rebirth = false;

        SendBattleSync(null);
    }

    /// <summary>
    /// Moves Time.timeScale toward the target for half a second. Each frame it lerps from the
    /// current value with t = elapsed * 2, then sets the target exactly at the end.
    /// </summary>
    IEnumerator Slowly(float InTargetScale)
    {
        float AccumTime = 0.0f;
        while( AccumTime < 0.5f )
        {
            AccumTime += Time.deltaTime;

            Time.timeScale = Mathf.Lerp(Time.timeScale, InTargetScale, AccumTime * 2.0f);

            yield return TGUtil.WaitForEndOfFrame;
        }

        Time.timeScale = InTargetScale;

        yield break;
    }

    /// <summary>
    /// Plays an ultimate cut-in. It plays the caster's voice, waits SDDelay plus 0.1 seconds,
    /// pauses camera shake and slows time through a named time scale entry. It then shows the
    /// cut-in window and tweens the camera toward the caster's head. When the cut-in reports its
    /// end, the camera tweens back and the time scale and shake are restored.
    /// </summary>
    IEnumerator SkillCutInProcedure(TGSkillBase InSkill)
    {
        int characterid = InSkill.Caster.CharacterTable.Base;
        SkillVoice(characterid);

        yield return TGUtil.GetWaitForSeconds(InSkill.SkillTable.SDDelay);

        yield return TGUtil.GetWaitForSeconds(0.1f);

        TGCameraShake.Instance.DisableShake();

        // The local oriTimeScale captures the scale before slowing. Tween durations are divided by
        // it, so at a scale of 0.5 the 0.5-second move takes 1 second.
        float oriTimeScale = Time.timeScale;

        if (SkillCutInObject == null)
        {
            SkillCutInObject = Instantiate(TGLoader.Load("UI/UIWnd_SkillCutin", "prf")) as GameObject;
            SkillCutInObject.transform.parent = TGBattleUI.Instance.transform;
            SkillCutInObject.transform.localScale = Vector3.one;
            SkillCutInObject.transform.localPosition = Vector3.zero;
        }

        TGTimeManager.AddTimeScale("SkillCutInProcedure", 0.005f);
        SkillCutInObject.GetComponent<Animator>().speed = oriTimeScale;
        SkillCutInObject.SetActive(true);
        TGSkillButtonPanel.Instance.ClearButtons();
        StartCoroutine(SkillCutInObject.GetComponent<TGUISkillCutIn>().Show(InSkill));

        Vector3 oriPosition = BattleCamera.transform.position;
        Vector3 casterPos = InSkill.Caster.transform.position + InSkill.Caster.GetBonePosition("Head");
        // The destination is 40 units back along the camera's forward from the caster's head and 2
        // units to its right.
        Vector3 DestPos = casterPos + BattleCamera.transform.forward * -40.0f + BattleCamera.transform.right * 2.0f;
        UITweener tweener = TweenPosition.Begin(BattleCamera.gameObject, 0.5f / oriTimeScale, DestPos, true);
        tweener.method = UITweener.Method.EaseInOut;
        tweener.ignoreTimeScale = true;

        while( SkillCutInObject.GetComponent<TGUISkillCutIn>().IsEnd == false )
        {
             yield return TGUtil.WaitForEndOfFrame;
        }

        SkillCutInObject.SetActive(false);
        // Time.timeScale is written directly here, before the named entry is removed once the
        // return tween finishes.
        Time.timeScale = oriTimeScale;

        tweener = TweenPosition.Begin(BattleCamera.gameObject, 0.3f / oriTimeScale, oriPosition, true);
        tweener.method = UITweener.Method.EaseInOut;
        tweener.ignoreTimeScale = true;
        while (tweener.isActiveAndEnabled)
            yield return TGUtil.WaitForEndOfFrame;

        TGTimeManager.RemoveTimeScale("SkillCutInProcedure");
        TGCameraShake.Instance.EnableShake();
    }

    /// <summary>
    /// Builds a voice path from the character's voice channel and file with a random id from
    /// GetRandomVoiceID(1, 3). For example, channel 7, file abc and id 2 give
    /// 007_abc/S007_F1_017_2. Characters missing from the table play nothing.
    /// </summary>
    private void SkillVoice(int characterid)
    {
        int VoicePassNum = TGSoundManager.Instance.GetRandomVoiceID(1, 3);

        if (TGCharsTable.Instance.Characters.ContainsKey(characterid))
        {
            int channelnum = TGCharsTable.Instance.Characters[characterid].VoicePass;
            string filename = TGCharsTable.Instance.Characters[characterid].VoiceFile;

            string name = string.Format("{0}_{1}/S{2}_F1_017_{3}", channelnum.ToString("000"), filename, channelnum.ToString("000"), VoicePassNum);
            TGSoundManager.Instance.PlayVoice(name, VoicePassNum);
        }
    }

    /// <summary>
    /// Plays an attribute battle sound for Earth, Fire and Light characters. Other attributes and
    /// unknown ids play nothing.
    /// </summary>
    private void SkillSound(int characterid)
    {        
        if (TGCharsTable.Instance.Characters.ContainsKey(characterid))
        {
            switch (TGCharsTable.Instance.Characters[characterid].Stats.ATTR)
            {
                case TGEnums.AttrTypes.Aqua:
                    break;
                case TGEnums.AttrTypes.Dark:
                    break;
                case TGEnums.AttrTypes.Earth:
                    TGSoundManager.Instance.PlayBattleSound((int)TGSoundManager.SkillSoundEffect.Earth);
                    break;
                case TGEnums.AttrTypes.Fire:
                    TGSoundManager.Instance.PlayBattleSound((int)TGSoundManager.SkillSoundEffect.Fire);
                    break;
                case TGEnums.AttrTypes.Light:
                    TGSoundManager.Instance.PlayBattleSound((int)TGSoundManager.SkillSoundEffect.Light);
                    break;
                case TGEnums.AttrTypes.Neutral:
                    break;
            }
        } 
    }

    /// <summary>
    /// Runs one skill from start to end. It handles the voice or ultimate bookkeeping, optional
    /// pre-calculation and the raid relay, then highlights caster and targets in normal mode and
    /// plays the ultimate cut-in. After SkillStart it adds gauge points for friendly normal attacks
    /// and restores the UI after ultimates. SkillEnd is awaited for non-raid ultimates and started
    /// in parallel otherwise. With NeedCalculate false, a non-ultimate skill also ends the caster's
    /// turn here.
    /// </summary>
    public IEnumerator SkillProcedure( TGSkillBase InSkill , int InComboCount = 0 , TGCombobonusTable.ComboBonus.sBonus InBonus = null , bool NeedCalculate = true)
    {
        IsSkillInfoMode = false;
        if (InSkill.IsUltiSkill == false)
        {
            bool damping = false;
            // Damping is true when a raid manager exists, a current character is set, and the
            // caster's corps is not this client's raid slot. It is passed to the voice call, which
            // plays only outside raid mode.
            if (TGRaidManager.Instance != null && CurrentCharacter != null && TGRaidManager.Instance.RaidRoomSlotIdx != InSkill.Caster.CorpsNum)
            {
                damping = true;
            }

            //РЯЙн НКХГ,ОЦРЬХл РЇЗкЙЎБИ ЖзБт
            //ULTIРЮ АцПьПЁДТ День§ ОШ ЖпДј АжРИДЯБю РЯДм ЛЉЙіИГДЯДй.
            if (this.BattleMode != BattleModeEnum.BM_RAID)
            {
                TGSoundManager.Instance.PlayVoices(InSkill.Caster.CharacterTable.Base, TGSoundManager.Instance.GetRandomVoiceID(22, 24), damping);
            }
        }
        else
        {
            if (InSkill.Caster.IsFriendly)
            {
                // Friendly ultimates mark the result for the ultimate achievement and, when
                // relaying, stop the raid timer until the skill ends.
                m_battleResult.m_useUltiSkill = true;

                if (NeedSendRaidPacket)
                {
                    TGRaid.raidInstance.ToggleRaidTime(TGRaid.ToggleRaidTimeType.USE_ULTI, true);
                    TGRaidManager.Instance.ReqC2CSendRelayBattleTimeStop(TGRaid.raidInstance.StoppedRaidTime);
                }
            }
        }
        //КёЕ№ПРИІ РЇЧиМ­ НКХГПЁ ДыЧб АсАњ АшЛъРЛ ЙЬИЎ N ЧСЗЙРг Дй РкПРБ№БюДТ ЧиЕЮРк
        if (NeedCalculate)
        {
            InSkill.Calculate();
        }

        if (Instance.NeedSendRaidPacket)
            TGRaidManager.Instance.ReqC2CSendRelayNotiUseSkill(InSkill);

        if (Instance.NeedControlBattle)
            CurrentSkillQueue.Add(InSkill);

        // InvokeCount is 0 for ordinary skills and 1 when the skill is one of the master's item
        // skills.
        InSkill.Caster.InvokeCount = 0;

        //НКХГРЬ ЛчПыЕЧДТ ФГИЏХЭДТ ИЖНКХЭПЁАд НКХГ ЛчПыЙЋ ПЌЛъРЛ ИБИЎФЊОюЧиСиДй.
        if (Instance.MasterCharacter != null && Instance.MasterCharacter.Skills.Contains(InSkill))
        {
            InSkill.Caster.InvokeCount = 1;
        }

        InSkill.Caster.CurrentSkill = InSkill;

        if (Instance.BattleMode == BattleModeEnum.BM_NORMAL)
        {

            // In normal mode an ultimate or movie skill stops pinpoint on everyone, then starts it
            // on the caster and on the characters the targeting type covers.
            if (InSkill.IsUltiSkill || InSkill.IsUseExMovie)
            {
                foreach (TGBattleCharacter ACharacter in m_allies[0].Values)
                {
                    TGPinPoint.PinPointStop(ACharacter.gameObject, true);
                }
                foreach (TGBattleCharacter ACharacter in m_enemies.Values)
                {
                    TGPinPoint.PinPointStop(ACharacter.gameObject, true);
                }

                TGPinPoint.AddAndStart(InSkill.Caster.gameObject, false);

                // Plain ultimates without a movie also hide the friend UI, item buttons and combo
                // display, and fade the screen. They are restored after SkillStart.
                if (InSkill.IsUseExMovie == false && InSkill.IsUltiSkill)
                {
                    if (TGBattleHeroUIManager.Instance != null)
                    {
                        TGBattleHeroUIManager.Instance.HideFriend();
                    }
                    if (TGItemSkillButtonPanel.Instance != null)
                    {
                        TGItemSkillButtonPanel.Instance.ClearButtons();
                    }
                    if (TGBattleComboEffect.Instance != null)
                    {
                        TGBattleComboEffect.Instance.Hide();
                    }
                    if (!IsPlay && TGSkillButtonPanel.Instance != null)
                    {
                        TGSkillButtonPanel.Instance.ClearButtons();
                    }

                    TGEffectFade.Instance.SetDefault();
                    TGEffectFade.Instance.FadeOut();
                }                

                if (InSkill.TargetSlots.Count > 0)
                {
                    if (InSkill.SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Entireness ||
                        InSkill.SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.RaidEntireness)
                    {
                        // Whole-side targeting highlights the corps of the first target slot when
                        // the skill hits the caster's own side, and all enemies otherwise.
                        bool ally = (InSkill.Caster.IsFriendly == InSkill.IsCastToFriend()) ? true : false;

                        if (ally)
                        {
                            TGSlotPosition.BattleLocation Loc = TGSlotPosition.GetBattlePosition(InSkill.TargetSlots[0]);
                            foreach (TGBattleCharacter ACharacter in m_allies[(int)Loc].Values)
                            {
                                TGPinPoint.AddAndStart(ACharacter.gameObject, false);
                            }
                        }
                        else
                        {
                            foreach (TGBattleCharacter ACharacter in m_enemies.Values)
                            {
                                TGPinPoint.AddAndStart(ACharacter.gameObject, false);
                            }
                        }
                    }
                    else if (InSkill.SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Row)
                    {
                        // Row keeps the target's x offset from the centre and walks y from -1 to
                        // 1. For a target at centre + (1, 0) that gives centre + (1, -1), (1, 0)
                        // and (1, 1).
                        TGSlotPosition Center = TGSlotPosition.GetCenterPosition(TGSlotPosition.GetBattlePosition(InSkill.TargetSlots[0]));
                        TGSlotPosition Offset = InSkill.TargetSlots[0] - Center;

                        for (int i = -1; i <= 1; ++i)
                        {
                            if (TGBattleSlotManager.Instance.GetSlot(new TGSlotPosition(Offset.x, i) + Center).LinkedCharacter)
                            {
                                TGPinPoint.AddAndStart(TGBattleSlotManager.Instance.GetSlot(new TGSlotPosition(Offset.x, i) + Center).LinkedCharacter.gameObject, false);
                            }
                        }
                    }
                    else if (InSkill.SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Column)
                    {
                        // Column keeps the target's y offset and walks x from -1 to 1.
                        TGSlotPosition Center = TGSlotPosition.GetCenterPosition(TGSlotPosition.GetBattlePosition(InSkill.TargetSlots[0]));
                        TGSlotPosition Offset = InSkill.TargetSlots[0] - Center;

                        for (int i = -1; i <= 1; ++i)
                        {
                            if (TGBattleSlotManager.Instance.GetSlot(new TGSlotPosition(i, Offset.y) + Center).LinkedCharacter)
                            {
                                TGPinPoint.AddAndStart(TGBattleSlotManager.Instance.GetSlot(new TGSlotPosition(i, Offset.y) + Center).LinkedCharacter.gameObject, false);
                            }
                        }
                    }
                    else if (InSkill.SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Cross)
                    {
                        TGSlotPosition Center = TGSlotPosition.GetCenterPosition(TGSlotPosition.GetBattlePosition(InSkill.TargetSlots[0]));
                        TGSlotPosition Offset = InSkill.TargetSlots[0] - Center;

                        for (int i = -1; i <= 1; ++i)
                        {
                            for (int j = -1; j <= 1; ++j)
                            {
                                // Cross walks the 3x3 offsets around the centre and skips any
                                // offset (j, i) whose difference from the target slot has Length
                                // above 1.
                                if ((new TGSlotPosition(j, i) - InSkill.TargetSlots[0]).Length > 1)
                                {
                                    continue;
                                }

                                if (TGBattleSlotManager.Instance.GetSlot(new TGSlotPosition(j, i) + Center).LinkedCharacter)
                                {
                                    TGPinPoint.AddAndStart(TGBattleSlotManager.Instance.GetSlot(new TGSlotPosition(j, i) + Center).LinkedCharacter.gameObject, false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other targeting types highlight each target slot that holds a character.
                        for (int i = 0; i < InSkill.TargetSlots.Count; ++i)
                        {
                            TGBattleCharacter ATarget = TGBattleSlotManager.Instance.GetSlot(InSkill.TargetSlots[i]).LinkedCharacter;
                            if (ATarget != null)
                            {
                                TGPinPoint.AddAndStart(ATarget.gameObject, false);
                            }
                        }
                    }
                }
            }
        }

        //РЬЙЬ НКХГПЁ ДыЧб ФЋИоЖѓ ШИРќ АЊРЬ МГСЄЕЧОњРИЙЧЗЮ НКХГ ЙпЕПКИДй ЙЋКИ ШИРќАЊ Ся НЧЧрНУХВДй.
        if (InSkill.Caster.IsFriendly)
        {
            if (InSkill.IsUltiSkill || InSkill.IsUseExMovie)
            {
                // Movie skills get the first target's linked character as the Target actor, or
                // null when there is no target or no character in the slot.
                if (InSkill.IsUseExMovie)
                    if (InSkill.TargetSlots.Count > 0)
                    {
                        TGBattleSlot BattleSlot = TGBattleSlotManager.Instance.GetSlot(InSkill.TargetSlots[0]);
                        if (BattleSlot && BattleSlot.LinkedCharacter)
                            InSkill.Caster.SetMovieActor(BattleSlot.LinkedCharacter, "Target");
                        else
                            InSkill.Caster.SetMovieActor(null, "Target");
                    }
                    else
                        InSkill.Caster.SetMovieActor(null, "Target");
            }
        }


        if (InSkill.Caster.IsFriendly)
        {
            if (InSkill.IsUltiSkill || InSkill.IsUseExMovie)
            {
                // Outside raid mode the caster's illustration loads and the cut-in starts in
                // parallel. Raid mode plays only the skill voice.
                if (InSkill.IsUltiSkill)
                {
                    //ЗЙРЬЕхРПЕЖРК ФЋРЮДѕИІ ГЊУФСрЦМ ЧЯИщ ОШЕЪ
                    if (this.BattleMode != BattleModeEnum.BM_RAID)
                    {
                        yield return TGLoader.Instance.StartCoroutine(TGUtil.LoadCharIllust(InSkill.Caster.CharacterPrefab.ADV, TGADV.Facial.Battle, TGLoader.AssetType.VOLITILE));
                        StartCoroutine(SkillCutInProcedure(InSkill));
                    }
                    else
                    {
                        int characterid = InSkill.Caster.CharacterTable.Base;
                        SkillVoice(characterid);
                    }
                }
            }
        }

        if (this.BattleMode == BattleModeEnum.BM_RAID)
        {
            // In raid mode enemy casters turn to face their target before the skill starts.
            if (!InSkill.Caster.IsFriendly)
                InSkill.Caster.RotateToTarget();
        }

        yield return StartCoroutine(InSkill.SkillStart());

        InSkill.ApplyContEffect_Advanced(InSkill.Caster.SlotPosition);

        if (InBonus != null)
        {
            TGBattleComboEffect.Instance.ShowCombo(InComboCount, InBonus);
        }

        // Friendly normal attacks by normal characters gain GainUltiPoint. When relaying, the raid
        // gauge of the caster's corps is updated as well.
        if (InSkill.Caster.IsFriendly && InSkill.IsNormalAttack() && InSkill.Caster.CharacterType == TGBattleCharacter.CharacterTypeEnum.NORMAL)
        {
            if (NeedSendRaidPacket)
            {
                TGRaid.raidInstance.SetUltiGauge(InSkill.Caster.CorpsNum, TGRaid.raidInstance.UltiGauges[InSkill.Caster.CorpsNum] + InSkill.SkillTable.GainUltiPoint);
            }

            if (BattleMode == BattleModeEnum.BM_NORMAL || InSkill.Caster.CorpsNum == TGRaidManager.Instance.RaidRoomSlotIdx)
            {
                if (NeedControlBattle)
                    UltiGauge += InSkill.SkillTable.GainUltiPoint;
                if (TGUltiGauge.Instance)
                {
                    // One flying point per gain starts from the first target slot, 0.1 seconds
                    // apart, so a gain of 3 spawns three points over 0.2 seconds.
                    for( int i = 0; i < InSkill.SkillTable.GainUltiPoint; ++i )
                    {
                        if (i > 0)
                        {
                            yield return TGUtil.GetWaitForSeconds(0.1f);
                        }
                        TGBattleUI.Instance.UltiEffectRoot.CreateUltiPoint( TGUtil.GetPosInScreen( TGBattleSlotManager.Instance.GetSlot( InSkill.TargetSlots[ 0 ] ).transform.position ) );
                    }
                }
            }
        }

        //БиЛьБт ГЪЙЋ ИЙРЬ ЕюРы
        if (InSkill.Caster.IsFriendly)
        {
            if (BattleMode == BattleModeEnum.BM_NORMAL || InSkill.Caster.CorpsNum == TGRaidManager.Instance.RaidRoomSlotIdx)
            {
                if (InSkill.IsUltiSkill && TGUltiGauge.Instance && NeedControlBattle)
                {
                    // After a friendly ultimate the gauge widget is set to the current value.
                    TGUltiGauge.Instance.SetGauge(UltiGauge);
                }
            }
        }

        if (!InSkill.IsUseExMovie && InSkill.IsNormalAttack() == false && InSkill.IsUltiSkill)
        {
            if (TGBattleHeroUIManager.Instance != null)
            {
                TGBattleHeroUIManager.Instance.ShowFriend();
            }
            if (TGItemSkillButtonPanel.Instance != null)
            {
                TGItemSkillButtonPanel.Instance.SetCharacter(Instance.MasterCharacter);
            }
            if (TGBattleComboEffect.Instance != null)
            {
                TGBattleComboEffect.Instance.Show();
            }

            TGEffectFade.Instance.SetDefault();
            TGEffectFade.Instance.FadeIn();
        }

        // Removed from the queue after SkillStart, before SkillEnd runs.
        if (NeedControlBattle)
            CurrentSkillQueue.Remove(InSkill);


        //ЦЏРњБт ШПАњПЁ РчЙжДйАэ ЧиМ­ ИЖЙЋИЎЗЮ УГИЎ ОШЕЧДТ ШПАњДТ АГКА УГИЎРЧ ЙЎСІЖЇЙЎПЁ
        //CalculateДТ ДйИЅ ЧЄРЇПЁМ­ ТЫААРЬ ЧЯАэДй ПЉБтМ­ РкИЇ
        if (InSkill.IsUltiSkill && Instance.BattleMode != BattleModeEnum.BM_RAID)
            yield return StartCoroutine(InSkill.SkillEnd());
        else
            StartCoroutine(InSkill.SkillEnd());
        //(C) ПЌУтЦР ГЁГЏЖЇ ПЌУтПЁ ЗЙРЬОюАЁ БєИЃДТ ЧіЛѓЙќКЙ
        if (InSkill.IsUseExMovie)
        {
            // Movie skills hold the routine until the movie stops playing. ReferenceEquals checks
            // only the C# reference, not Unity's destroyed state.
            while (!ReferenceEquals(InSkill.CurrentMovie, null) && InSkill.CurrentMovie.isPlaying)
            {
                yield return TGUtil.WaitForEndOfFrame;
            }
        }

        //ЧіЛѓККБЭ
        if (Instance.BattleMode == BattleModeEnum.BM_NORMAL)
        {            
            if (InSkill.IsUltiSkill || InSkill.IsUseExMovie)
            {
                // Pinpoint is stopped on the caster and on every corps 0 ally and enemy, and all
                // pinpoint effects are cleared.
                if (InSkill.Caster != null)
                {
                    TGPinPoint.PinPointStop(InSkill.Caster.gameObject, true);
                }

                foreach (TGBattleCharacter ACharacter in m_allies[0].Values)
                {
                    TGPinPoint.PinPointStop(ACharacter.gameObject, true);
                }
                foreach (TGBattleCharacter ACharacter in m_enemies.Values)
                {
                    TGPinPoint.PinPointStop(ACharacter.gameObject, true);
                }

                TGPinPoint.ClearAllEffectsPinpoint();
            }
        }
        //ЧіЛѓККБЭ

        if (NeedCalculate == false && InSkill.IsUltiSkill == false)
        {
            // With NeedCalculate false the caster's turn ends here for non-ultimate skills.
            InSkill.Caster.TurnEnd();
        }

        // Raid ultimates restart the raid timer that was stopped at the start.
        if (NeedSendRaidPacket)
        {
            if (InSkill.IsUltiSkill)
            {
                TGRaid.raidInstance.ToggleRaidTime(TGRaid.ToggleRaidTimeType.USE_ULTI, false);
                TGRaidManager.Instance.ReqC2CSendRelayBattleTimeStart(TGRaid.raidInstance.StoppedRaidTime);
            }
        }
    }

    /// <summary>
    /// Simulates upcoming turns for the order display without touching the real timers. It copies
    /// RemainActionTime and SavedActionTime of each living character into reservation fields and
    /// picks MaxShowOrderCount entries. Reading it overwrites those reservation fields. A character
    /// can appear more than once, and an empty list comes back when nobody is alive.
    /// </summary>
    public List<TGBattleCharacter> BattleCharacterOrder
    {
        get
        {
            List<TGBattleCharacter> SortedByTime = new List<TGBattleCharacter>();
            List<TGBattleCharacter> Character = new List<TGBattleCharacter>();

            //Sort for reseration
            for (int i = 0; i < m_allies.Count; ++i )
            {
                foreach (TGBattleCharacter ACharacter in m_allies[i].Values)
                {
                    if (ACharacter.IsDeath() || ACharacter.IsReservationDeath())
                    {
                        continue;
                    }

                    ACharacter.ReservationActionTime = ACharacter.RemainActionTime;
                    ACharacter.ReservationSavedActionTime = ACharacter.SavedActionTime;
                    Character.Add(ACharacter);
                }
            }

            foreach (TGBattleCharacter ACharacter in m_enemies.Values)
            {
                if (ACharacter.IsDeath() || ACharacter.IsReservationDeath())
                {
                    continue;
                }

                ACharacter.ReservationActionTime = ACharacter.RemainActionTime;
                ACharacter.ReservationSavedActionTime = ACharacter.SavedActionTime;
                Character.Add(ACharacter);
            }

            if (Character.Count == 0)
            {
                return SortedByTime;
            }

            for (int i = 0; i < TGBattleTurnOrder.MaxShowOrderCount; ++i)
            {                
                int selectedIdx = 0;
                float min = float.MaxValue;

                for (int j = 0; j < Character.Count; ++j)
                {
                    // Time to act is remaining / ACT, and ties go to the earlier character, allies
                    // before enemies. For example, ACT 2 with 10 left and ACT 1 with 8 left give 5
                    // and 8, so the first character is picked.
                    float remmianTime = Character[j].ReservationActionTime / Character[j].ACT;

                    if (min > remmianTime)
                    {
                        min = remmianTime;
                        selectedIdx = j;
                    }
                }

                TGBattleCharacter currentCharacter = Character[selectedIdx];
                SortedByTime.Add(currentCharacter);

                float time = currentCharacter.ReservationActionTime / currentCharacter.ACT;

                // Everyone advances by the picked time times their ACT, so in that example the
                // timers become 0 and 3.
                for (int j = 0; j < Character.Count; ++j)
                {
                    Character[j].ReservationActionTime -= time * Character[j].ACT;
                }

                // The picked character gets GlobalActTime for its next turn, minus any saved
                // action time, which is used up once.
                currentCharacter.ReservationActionTime += TGGlobal.GlobalActTime;
                if (currentCharacter.ReservationSavedActionTime > 0.0f)
                {
                    currentCharacter.ReservationActionTime -= currentCharacter.ReservationSavedActionTime;
                    currentCharacter.ReservationSavedActionTime = 0.0f;
                }
            }

            return SortedByTime;
        }
    }

    /// <summary>
    /// Shows the unable text of the first disabling effect found, checked in the order Stunned,
    /// Frozen, Entangle, Silence, Morph and Chaos. Returns an empty string and shows nothing when
    /// none applies.
    /// </summary>
    public string BalloonProcedure(TGBattleCharacter InCharacter)
    {
        string Balloon = string.Empty;

        if (InCharacter.GetContEffectIndexByType(TGEnums.ContEffTypes.Stunned) != -1)
        {
            Balloon = InCharacter.GetContEffectByType(TGEnums.ContEffTypes.Stunned).EffectTable.Unabled.Text;
        }
        else if (InCharacter.GetContEffectIndexByType(TGEnums.ContEffTypes.Frozen) != -1)
        {
            Balloon = InCharacter.GetContEffectByType(TGEnums.ContEffTypes.Frozen).EffectTable.Unabled.Text;
        }
        else if (InCharacter.GetContEffectIndexByType(TGEnums.ContEffTypes.Entangle) != -1)
        {
            Balloon = InCharacter.GetContEffectByType(TGEnums.ContEffTypes.Entangle).EffectTable.Unabled.Text;
        }
        else if (InCharacter.GetContEffectIndexByType(TGEnums.ContEffTypes.Silence) != -1)
        {
            Balloon = InCharacter.GetContEffectByType(TGEnums.ContEffTypes.Silence).EffectTable.Unabled.Text;
        }
        else if (InCharacter.GetContEffectIndexByType(TGEnums.ContEffTypes.Morph) != -1)
        {
            Balloon = InCharacter.GetContEffectByType(TGEnums.ContEffTypes.Morph).EffectTable.Unabled.Text;
        }
        else if (InCharacter.GetContEffectIndexByType(TGEnums.ContEffTypes.Chaos) != -1)
        {
            Balloon = InCharacter.GetContEffectByType(TGEnums.ContEffTypes.Chaos).EffectTable.Unabled.Text;
        }

        if (!string.IsNullOrEmpty(Balloon))
        {
            InCharacter.m_CharacterUI.ShowBalloon(Balloon);
        }

        return Balloon;
    }

    /// <summary>
    /// Index of the character's first appearance in a fresh order simulation, or -1. Each call
    /// rebuilds the order and rewrites the reservation fields.
    /// </summary>
    public int GetTurnOrder(TGBattleCharacter InCharacter)
    {
        return BattleCharacterOrder.FindIndex((TGBattleCharacter ACharacter) => { return ACharacter == InCharacter; });
    }

    /// <summary>
    /// Refreshes character UI by hiding and then immediately showing the UI of corps 0 allies and
    /// all enemies.
    /// </summary>
    protected void SetTurnOrder(List<TGBattleCharacter> InOrder)
    {
        if (m_allies != null && m_allies.Count != 0)
        {
            foreach (var ACharacter in m_allies[0].Values)
            {
                ACharacter.m_CharacterUI.Hide();
            }
        }

        if (m_enemies != null)
        {
            foreach (var ACharacter in m_enemies.Values)
            {
                ACharacter.m_CharacterUI.Hide();
            }
        }

        if (m_allies != null && m_allies.Count != 0)
        {
            foreach (var ACharacter in m_allies[0].Values)
            {
                ACharacter.m_CharacterUI.ShowImmediately();
            }
        }

        if (m_enemies != null)
        {
            foreach (var ACharacter in m_enemies.Values)
            {
                ACharacter.m_CharacterUI.ShowImmediately();
            }
        }
    }

    /// <summary>
    /// Enemies with a boss adjustment are not shown here; allies in every corps are.
    /// </summary>
    public void ShowCharacterUI()
    {
        foreach (var ACharacter in m_enemies.Values)
        {
            if (ACharacter.BossAdj == null)
            {
                ACharacter.m_CharacterUI.ShowImmediately();
            }
        }

        for (int i = 0; i < m_allies.Count; ++i)
        {
            foreach (var ACharacter in m_allies[i].Values)
            {
                ACharacter.m_CharacterUI.ShowImmediately();
            }
        }
    }

    #region Boss HorA
    /// <summary>
    /// Rebuilds the starting action times. Allies and enemies are each sorted by RemainActionTime /
    /// ACT, the first ally leads, and the two lists are then merged at random. At least one ally
    /// must exist, because FriendlyOrder[0] is read.
    /// </summary>
    private void Shuffle()
    {
        List<TGBattleCharacter> ShuffledCharacterOrder = new List<TGBattleCharacter>();

        #region FriendlyOrder and EnemyOrder
        List<TGBattleCharacter> FriendlyOrder = new List<TGBattleCharacter>();

        for (int i = 0; i < m_allies.Count; ++i )
        {
            foreach (var ACharacter in m_allies[i].Values)
            {
                FriendlyOrder.Add(ACharacter);
            }
        }

        List<TGBattleCharacter> EnemyOrder = new List<TGBattleCharacter>();

        foreach (var ACharacter in m_enemies.Values)
        {
            EnemyOrder.Add(ACharacter);
        }
        #endregion

        #region Sort
        FriendlyOrder.Sort((TGBattleCharacter s1, TGBattleCharacter s2) =>
        {
            return (s1.RemainActionTime / s1.ACT).CompareTo(s2.RemainActionTime / s2.ACT);
        });

        EnemyOrder.Sort((TGBattleCharacter s1, TGBattleCharacter s2) =>
        {
            return (s1.RemainActionTime / s1.ACT).CompareTo(s2.RemainActionTime / s2.ACT);
        });
        #endregion

        int FriendlyOrderIndex = 0;
        int EnemyOrderIndex = 0;

        ShuffledCharacterOrder.Add(FriendlyOrder[0]);
        FriendlyOrderIndex++;

        while (FriendlyOrderIndex < FriendlyOrder.Count || EnemyOrderIndex < EnemyOrder.Count)
        {
            if (FriendlyOrderIndex == FriendlyOrder.Count)
            {
                ShuffledCharacterOrder.Add(EnemyOrder[EnemyOrderIndex]);
                EnemyOrderIndex++;
            }
            else if (EnemyOrderIndex == EnemyOrder.Count)
            {
                ShuffledCharacterOrder.Add(FriendlyOrder[FriendlyOrderIndex]);
                FriendlyOrderIndex++;
            }
            else
            {
                float EnemyProb = UnityEngine.Random.Range(0.0f, 1.0f);
                // An ally is chosen with probability equal to the allies' share of those left.
                // With 2 allies and 3 enemies left, an ally is picked when the random value is at
                // most 0.4.
                float FriendlyProb = (float)(FriendlyOrder.Count - FriendlyOrderIndex) / (float)((EnemyOrder.Count - EnemyOrderIndex) + (FriendlyOrder.Count - FriendlyOrderIndex));

                if (EnemyProb > FriendlyProb)
                {
                    ShuffledCharacterOrder.Add(EnemyOrder[EnemyOrderIndex]);
                    EnemyOrderIndex++;
                }
                else
                {
                    ShuffledCharacterOrder.Add(FriendlyOrder[FriendlyOrderIndex]);
                    FriendlyOrderIndex++;
                }
            }
        }

        int DropItemOrder = 10;
        for (int i = 0; i < ShuffledCharacterOrder.Count; ++i)
        {
            // While a quest procedure runs, fixed times are assigned. After the merge
            // FriendlyOrderIndex equals the ally count, so the branch depends on party size: up to
            // 2, exactly 3, or more. Specific character indexes get set values, and the rest take
            // numbers counting up from 10.
            if (TGQuestProcedure.isRunning)
            {
                if (FriendlyOrderIndex <= 2)
                {
                    if (ShuffledCharacterOrder[i].CharacterTable.Index == TGGlobal.KailCharacterIndex)             //ДыСіРЯ
                    {
                        ShuffledCharacterOrder[i].RemainActionTime = 0;
                    }
                    else if (ShuffledCharacterOrder[i].CharacterTable.Index == 25010011)        //ПЁОчДЩ
                    {
                        ShuffledCharacterOrder[i].RemainActionTime = 1;
                    }
                    else
                    {
                        ShuffledCharacterOrder[i].RemainActionTime = DropItemOrder++;
                    }
                }
                else if (FriendlyOrderIndex <= 3)
                {
                    if (ShuffledCharacterOrder[i].CharacterTable.Index == TGGlobal.KailCharacterIndex)             //ДыСіРЯ
                    {
                        ShuffledCharacterOrder[i].RemainActionTime = 3;
                    }
                    else if (ShuffledCharacterOrder[i].CharacterTable.Index == 25010011)        //ПЁОчДЩ
                    {
                        ShuffledCharacterOrder[i].RemainActionTime = 0;
                    }
                    else if (ShuffledCharacterOrder[i].CharacterTable.Index == 25030011)        //РЧРЧНУ
                    {
                        ShuffledCharacterOrder[i].RemainActionTime = 2;
                    }
                    else
                    {
                        // The first other character gets 1 and later ones get 12, 13 and so on,
                        // because the post-increment compares the old value with 10.
                        ShuffledCharacterOrder[i].RemainActionTime = (DropItemOrder++) != 10 ? DropItemOrder : 1;
                    }
                }
                else
                {
                    ShuffledCharacterOrder[i].RemainActionTime = i;
                }

                continue;
            }

            // Time is position * 5 * ACT, so dividing by ACT later gives position * 5. For
            // example, position 2 with ACT 3 stores 30, which reads as 10, and the order follows
            // the shuffled list.
            ShuffledCharacterOrder[i].RemainActionTime = i * 5 * ShuffledCharacterOrder[i].ACT;
        }
    }

    /// <summary>
    /// Applies a combo bonus. SP adds Value to the gauge and flies one point per unit, 0.1 seconds
    /// apart. Redo marks a reattack and subtracts GlobalActTime from the character's timer.
    /// CoolReset zeroes the remaining cooldown turns of every skill and of the ultimate. Other
    /// bonus types do nothing.
    /// </summary>
    private IEnumerator CreateComboBonus(TGBattleCharacter InCharacter, TGCombobonusTable.ComboBonus.sBonus InBonus)
    {
        switch( InBonus.Type )
        {
            case TGEnums.ComboBonusType.SP:
                UltiGauge += InBonus.Value;

                for( int i = 0; i < InBonus.Value; ++i )
                {
                    TGGetComboPoiint.CreateComboPoint(new Vector3(-640f, 250f), TGUltiGauge.Instance.LabelGauge.transform.position);

                    yield return new WaitForSeconds( 0.1f );
                }
                break;
            case TGEnums.ComboBonusType.Redo:
                InCharacter.IsReAttack = true;
                InCharacter.RemainActionTime -= TGGlobal.GlobalActTime;
                TGGetComboPoiint.CreateComboPoint(new Vector3(-640f, 250f), TGBattleHeroUIManager.Instance.GetHeroUI(InCharacter).transform.position);
                break;
            case TGEnums.ComboBonusType.CoolReset:
                foreach (TGSkillBase ASkill in InCharacter.Skills)
                {
                    ASkill.RemainTurn = 0;
                }
                InCharacter.UltiSkill.RemainTurn = 0;
                TGGetComboPoiint.CreateComboPoint(new Vector3(-640f, 250f), TGBattleHeroUIManager.Instance.GetHeroUI(InCharacter).transform.position);
                break;
        }
    }

    /// <summary>
    /// The base version ignores the corps number and returns the single shared target.
    /// </summary>
    public virtual TGBattleCharacter GetReservedTarget(int CorpsNum)
    {
        return _ReservedTarget;
    }

    public virtual void SetReservedTarget(int CorpsNum, TGBattleCharacter target)
    {
        _ReservedTarget = target;
    }

    /// <summary>
    /// Runs one battle's turn loop until a side falls or the party retreats or is wiped. Each pass
    /// collects the living characters, refreshes the order display and finds the smallest
    /// RemainActionTime / ACT. It advances every timer by that time and then serves, in priority
    /// order, a queued ultimate, a queued item skill, or the ready character's turn. Before acting,
    /// that character waits for earlier skills to finish and then for a skill from auto play, the
    /// AI or the player.
    /// </summary>
    public virtual IEnumerator TurnProcedure()
    {
        List<TGBattleCharacter> BattleCharacters = new List<TGBattleCharacter>();

        // HP is copied into ReservedHP before the loop, and copied again whenever the acting side
        // switches while the other side is idle.
        foreach (var Ally in m_allies[0].Values)
        {
            Ally.ReservedHP = Ally.HP;
        }

        foreach (var Enemy in m_enemies.Values)
        {
            Enemy.ReservedHP = Enemy.HP;
        }

        // Shuffle is skipped once after a restore, so the saved action times are used.
        if( IsSyncBattle == false )
            Shuffle();
        IsSyncBattle = false;
        //ХЯ АдРЬСіАЁ ЙЋЗТЧЯАд R ХАЗЮ ММЦУЕЧДТАЁ?
        ComboCount = 0;
        // A sync snapshot is sent at the start of each turn loop.
        SendBattleSync(null);

        // Empties the order display before the loop starts.
        yield return StartCoroutine(TGBattleTurnOrder.Instance.SetCharacterOrder(new List<TGBattleCharacter>()));

        while (true)
        {
            BattleCharacters.Clear();

            for (int i = 0; i < m_allies.Count; ++i )
            {
                foreach (var ACharacter in m_allies[i].Values)
                {
                    if (ACharacter.IsReservationDeath() || ACharacter.IsDeath())
                    {
                        continue;
                    }

                    BattleCharacters.Add(ACharacter);
                }
            }

            foreach (var ACharacter in m_enemies.Values)
            {
                if (ACharacter.IsReservationDeath() || ACharacter.IsDeath())
                {
                    continue;
                }

                BattleCharacters.Add(ACharacter);
            }

            CurrentCharacter = null;
            CurrentSkill = null;

            if (BattleCharacters.Count == 0)
            {
                //ЧЬЕы ХЯ
                break;
            }

            //јшј­ ГСРН
            List<TGBattleCharacter> CurBattleCharacterOrder = BattleCharacterOrder;
            // The order is computed on every pass, which rewrites the reservation fields, but it
            // is shown only while the UI isn't faded out.
            if (IsUIFadeOut == false)
            {
                yield return StartCoroutine(TGBattleTurnOrder.Instance.SetCharacterOrder(CurBattleCharacterOrder));
            }

            SetTurnOrder(CurBattleCharacterOrder);
            
            //РЬЙј ХЯ ФГИЏ ЛЬОЦ
            int curCharIdx = 0;
            // Picks the character that needs the least time: 6 left with ACT 3 (time 2) beats 3
            // left with ACT 1 (time 3).
            float smallestTime = float.MaxValue;

            for (int i = 0; i < BattleCharacters.Count; ++i)
            {
                float curCharTime = BattleCharacters[i].RemainActionTime / BattleCharacters[i].ACT;
                if (smallestTime > curCharTime)
                {
                    smallestTime = curCharTime;
                    curCharIdx = i;
                }
            }

            TGBattleCharacter curChar = BattleCharacters[curCharIdx];

            //ХЯ БтДйИЎБт
            float ProcessTime = 0.0f;

            // A chosen timer already at or below 0 advances nobody.
            if (BattleCharacters.Count > 0)
            {
                if (curChar.RemainActionTime > 0.0f)
                {
                    ProcessTime = curChar.RemainActionTime / curChar.ACT;
                }
            }

            //ХЯ АЛНХ
            for (int i = 0; i < BattleCharacters.Count; ++i)
            {
                // Every timer drops by ProcessTime * ACT, so the chosen one reaches 0 and the
                // others keep their relative distance. The chosen timer is then set to exactly 0.
                BattleCharacters[i].RemainActionTime -= ProcessTime * BattleCharacters[i].ACT;
            }

            //ЛЌДйАЁ ГжДТДй.
            curChar.RemainActionTime = 0;

            //ЧрЕП АсСЄ
            for (int i = 0; i < BattleCharacters.Count; ++i)
            {
                TGBattleCharacter ACharacter = BattleCharacters[i];

                // The first character in list order whose timer is at or below float.Epsilon
                // becomes the actor. First it waits until none of its own skills or its ultimate
                // are running.
                if (!ACharacter.IsReservationDeath() && !ACharacter.IsDeath() && ACharacter.RemainActionTime <= float.Epsilon)
                {
                    //ЙЎ ЦпЖє РЬЙЬСі РЇЧи
                    while (true)
                    {
                        bool IsWait = false;

                        if (ACharacter.UltiSkill != null && ACharacter.UltiSkill.IsSkillOn)
                            IsWait = true;

                        for (int j = 0; j < ACharacter.Skills.Count; ++j)
                        {
                            if (ACharacter.Skills[j].IsSkillOn)
                                IsWait = true;
                        }

                        if( !IsWait )
                            break;

                        yield return TGUtil.WaitForEndOfFrame;
                    }

                    //РЬ ФкЕхАЁ РЇПЁ РжДТ ФкЕхПЭ ДйИЅСЁРК РЬСІ АјАнЛгРЮЕЅ ЧіРч NРЮ АЊРЛ СІДыЗЮ АЛНХ ОШЧиСм ДРГІРЬДй.
                    while (LastCharacter != null)
                    {
                        // Then it waits while the last actor's ultimate is running.
                        bool IsWait = false;

                        if (LastCharacter.UltiSkill != null && LastCharacter.UltiSkill.IsSkillOn)
                            IsWait = true;

                        if (IsWait)
                            yield return TGUtil.WaitForEndOfFrame;
                        else
                            break;
                    }

                    // When the same character acts again, it waits for all of its own skills to
                    // finish.
                    while (ACharacter == LastCharacter)
                    {
                        bool IsWait = false;

                        if (LastCharacter.UltiSkill != null && LastCharacter.UltiSkill.IsSkillOn)
                            IsWait = true;

                        for (int j = 0; j < LastCharacter.Skills.Count; ++j)
                        {
                            if (LastCharacter.Skills[j].IsSkillOn)
                                IsWait = true;
                        }

                        if (IsWait)
                            yield return TGUtil.WaitForEndOfFrame;
                        else
                            break;
                    }

                    // When the side changes, it waits for the other side's last actor to finish,
                    // then resyncs ReservedHP with HP.
                    while (ACharacter != null && LastCharacter != null && ACharacter.IsFriendly != LastCharacter.IsFriendly)
                    {
                        bool IsWait = false;

                        if (LastCharacter.UltiSkill != null && LastCharacter.UltiSkill.IsSkillOn)
                            IsWait = true;

                        for (int x = 0; x < LastCharacter.Skills.Count; ++x)
                        {
                            if (LastCharacter.Skills[x] != null && LastCharacter.Skills[x].IsSkillOn)
                                IsWait = true;
                        }

                        if (IsWait)
                            yield return TGUtil.WaitForEndOfFrame;
                        else
                        {
							foreach (var Ally in m_allies[0].Values)
							{
								Ally.ReservedHP = Ally.HP;
							}

							foreach (var Enemy in m_enemies.Values)
							{
								Enemy.ReservedHP = Enemy.HP;
							}
							break;
						}
                    }

                    CurrentCharacter = ACharacter;

                    // LastCharacter moves only when the actor has a usable skill.
                    bool IsSkillAvailable = false;
                    for (int j = 0; j < ACharacter.Skills.Count; ++j)
                    {
                        if (ACharacter.Skills[j].IsUsable())
                        {
                            IsSkillAvailable = true;
                            break;
                        }
                    }

                    if (IsSkillAvailable)
                    {
                        LastCharacter = CurrentCharacter;
                    }

                    break;
                }
            }
            
            // While an event is playing, the pass only waits a frame.
            if (TGEventManager.Instance.NowEventPlaying)
            {
                yield return TGUtil.WaitForEndOfFrame;
            }
            else
            {
                // An ally wipe outside arena and raid goes through elimination. A rebirth restarts
                // the loop, and any other outcome ends it. Arena and raid set Retreat and end the
                // loop.
                if( IsAllyPartyDisabled() )
                {
                    if (BattleMode != BattleModeEnum.BM_ARENA && BattleMode != BattleModeEnum.BM_RAID)
                    {
                        yield return StartCoroutine(EliminatedProcedure());

                        if (Rebirth)
                        {
                            yield return StartCoroutine(RebirthProcedure());
                            continue;
                        }
                    }
                    else
                    {
                        Retreat = true;
                    }
                    break;
                }

                // An enemy wipe ends the loop. When a side is only marked for death, the pass
                // waits a frame until the deaths happen.
                if (IsEnemyPartyDisabled())
                    break;

                //РчРќХѕ - ННЗд №Щ УЪБтШ­ ЧЯСі ОЪАэ JSON ЕЅРЬХЭ ЧЪПфЧв АцПь ЇгбН ИиУу
                if (IsEnemyPartyReservedDisabled() || IsAllyPartyReservedDisabled())
                {
                    //Чб ХЯ ДѕЕЙирЦђ
                    yield return TGUtil.WaitForEndOfFrame;
                }
                else if (ReservedUltiSkill.Count != 0)
                {
                    //ЙЎ ЦпЖє РЬЙЬСі РЇЧи
                    while (true)
                    {
                        // Queued ultimate: wait for its caster's skills, then for the last actor
                        // when the sides differ, then for every skill on the opposing team.
                        bool IsWait = false;

                        for (int j = 0; j < ReservedUltiSkill[0].Caster.Skills.Count; ++j)
                        {
                            if (ReservedUltiSkill[0].Caster.Skills[j].IsSkillOn)
                                IsWait = true;
                        }

                        if (!IsWait)
                            break;

                        yield return TGUtil.WaitForEndOfFrame;
                    }

                    //РЬ ФкЕхАЁ РЇПЁ РжДТ ФкЕхПЭ ДйИЅСЁРК РЬСІ АјАнЛгРЮЕЅ ЧіРч NРЮ АЊРЛ СІДыЗЮ АЛНХ ОШЧиСм ДРГІРЬДй.
                    while (LastCharacter != null && ReservedUltiSkill[0].Caster.IsFriendly != LastCharacter.IsFriendly)
                    {
                        // Resync of ReservedHP happens once the last actor's side is idle, as in
                        // the normal turn path.
                        bool IsWait = false;

                        if (LastCharacter.UltiSkill != null && LastCharacter.UltiSkill.IsSkillOn)
                            IsWait = true;

                        for (int j = 0; j < LastCharacter.Skills.Count; ++j)
                        {
                            if (LastCharacter.Skills[j].IsSkillOn)
                                IsWait = true;
                        }

                        if (IsWait)
                        {
                            yield return TGUtil.WaitForEndOfFrame;
                        }
                        else
                        {
							foreach (var Ally in m_allies[0].Values)
							{
								Ally.ReservedHP = Ally.HP;
							}

							foreach (var Enemy in m_enemies.Values)
							{
								Enemy.ReservedHP = Enemy.HP;
							}
							break;
						}
                    }

                    //ЧЪЛьБт РгНУЗЮ СжМЎ ЧЯАэ РЬЙЬ ЛчПыЧб НКХГРЬЖѓИщ, QAРЇЧи ПщАмКИГЛБт
                    while (true)
                    {
                        // The opposing team is the enemies for a friendly caster and corps 0
                        // allies otherwise.
                        bool IsWait = false;

                        Dictionary<TGSlotPosition, TGBattleCharacter> EnemyTeam;

                        if (ReservedUltiSkill[0].Caster.IsFriendly)
                            EnemyTeam = m_enemies;
                        else
                            EnemyTeam = m_allies[0];

                        foreach (var ACharacter in EnemyTeam.Values)
                        {
                            if (ACharacter.UltiSkill != null && ACharacter.UltiSkill.IsSkillOn)
                                IsWait = true;

                            for (int i = 0; i < ACharacter.Skills.Count; ++i)
                            {
                                if (ACharacter.Skills[i].IsSkillOn)
                                    IsWait = true;
                            }
                        }

                        if (!IsWait)
                        {
                            break;
                        }
                        else
                        {
                            yield return TGUtil.WaitForEndOfFrame;
                        }
                    }

                    // The checks run in order, so a null skill or caster is caught before its
                    // methods are called. A caster that cannot act or is dead drops the entry.
                    if (ReservedUltiSkill[0] == null || ReservedUltiSkill[0].Caster == null || !ReservedUltiSkill[0].Caster.IsCanAct() || ReservedUltiSkill[0].Caster.IsReservationDeath() || ReservedUltiSkill[0].Caster.IsDeath())
                    {
                        ReservedUltiSkill.RemoveAt(0);
                    }
                    else
                    {
                        ReservedUltiSkill[0].CalcAvailableSlots();

                        // An ultimate with no available slot stays queued and is retried on the
                        // next pass. An item skill in the same situation is dropped.
                        if (ReservedUltiSkill[0].AvailableSlots.Count <= 0)
                        {
                            //ХИАй ОјРН
                            yield return TGUtil.WaitForEndOfFrame;
                        }
                        else
                        {
                            CurrentCharacter = ReservedUltiSkill[0].Caster;
                            LastCharacter = CurrentCharacter;

                            yield return StartCoroutine(ReservedUltiSkill[0].AutoTarget());

                            yield return StartCoroutine(SkillProcedure(ReservedUltiSkill[0], 0, null));

                            ReservedUltiSkill[0].Used();
                            ReservedUltiSkill.RemoveAt(0);
                        }
                    }
                }
                else if( ReservedItemSkill.Count != 0 )
                {                    
                    //ЙЎ ЦпЖє РЬЙЬСі РЇЧи                        
                    while (true)
                    {
                        bool IsWait = false;

                        for (int j = 0; j < ReservedItemSkill[0].Caster.Skills.Count; ++j)
                        {
                            if (ReservedItemSkill[0].Caster.Skills[j] != null && ReservedItemSkill[0].Caster.Skills[j].IsSkillOn)
                                IsWait = true;
                        }

                        if (!IsWait)
                            break;

                        yield return TGUtil.WaitForEndOfFrame;
                    }

                    //РЬ ФкЕхАЁ РЇПЁ РжДТ ФкЕхПЭ ДйИЅСЁРК РЬСІ АјАнЛгРЮЕЅ ЧіРч NРЮ АЊРЛ СІДыЗЮ АЛНХ ОШЧиСм ДРГІРЬДй.
                    while (LastCharacter != null && ReservedItemSkill[0].Caster.IsFriendly != LastCharacter.IsFriendly)
                    {
                        bool IsWait = false;

                        if (LastCharacter.UltiSkill != null && LastCharacter.UltiSkill.IsSkillOn)
                            IsWait = true;

                        for (int j = 0; j < LastCharacter.Skills.Count; ++j)
                        {
                            if (LastCharacter.Skills[j].IsSkillOn)
                                IsWait = true;
                        }

                        if (IsWait)
                        {
                            yield return TGUtil.WaitForEndOfFrame;
                        }
                        else
                        {
							foreach (var Ally in m_allies[0].Values)
							{
								Ally.ReservedHP = Ally.HP;
							}

							foreach (var Enemy in m_enemies.Values)
							{
								Enemy.ReservedHP = Enemy.HP;
							}
							break;
						}
                    }

                    //ЧЪЛьБт РгНУЗЮ СжМЎ ЧЯАэ РЬЙЬ ЛчПыЧб НКХГРЬЖѓИщ, QAРЇЧи ПщАмКИГЛБт
                    while (true)
                    {
                        bool IsWait = false;

                        Dictionary<TGSlotPosition, TGBattleCharacter> EnemyTeam;

                        if (ReservedItemSkill[0].Caster.IsFriendly)
                            EnemyTeam = m_enemies;
                        else
                            EnemyTeam = m_allies[0];

                        foreach (var ACharacter in EnemyTeam.Values)
                        {
                            if (ACharacter.UltiSkill != null && ACharacter.UltiSkill.IsSkillOn)
                                IsWait = true;

                            for (int i = 0; i < ACharacter.Skills.Count; ++i)
                            {
                                if (ACharacter.Skills[i].IsSkillOn)
                                    IsWait = true;
                            }
                        }

                        if (!IsWait)
                        {
                            break;
                        }
                        else
                        {
                            yield return TGUtil.WaitForEndOfFrame;
                        }
                    }

                    // Item skills skip the IsCanAct check that queued ultimates have; only a null
                    // or dead caster drops the entry.
                    if (ReservedItemSkill[0] == null || ReservedItemSkill[0].Caster == null || ReservedItemSkill[0].Caster.IsReservationDeath() || ReservedItemSkill[0].Caster.IsDeath())
                    {
                        ReservedItemSkill.RemoveAt(0);
                    }
                    else
                    {
                        ReservedItemSkill[0].CalcAvailableSlots();

                        if (ReservedItemSkill[0].AvailableSlots.Count <= 0)
                        {
                            //ХИАй ОјРН
                            ReservedItemSkill.RemoveAt(0);
                            yield return TGUtil.WaitForEndOfFrame;
                        }
                        else
                        {
                            CurrentCharacter = ReservedItemSkill[0].Caster;
                            LastCharacter = CurrentCharacter;

                            yield return StartCoroutine(ReservedItemSkill[0].AutoTarget());
                            yield return StartCoroutine(SkillProcedure(ReservedItemSkill[0], 0, null));
                            ReservedItemSkill[0].Used();

                            // After use, whichever of the two item buttons links to this skill
                            // asks to consume its item.
                            if (TGItemSkillButtonPanel.Instance.Buttons[0] != null && TGItemSkillButtonPanel.Instance.Buttons[0].GetLinkedSkill() == ReservedItemSkill[0])
                            {
                                TGItemSkillButtonPanel.Instance.Buttons[0].RequestUseItem();
                            }
                            if (TGItemSkillButtonPanel.Instance.Buttons[1] != null && TGItemSkillButtonPanel.Instance.Buttons[1].GetLinkedSkill() == ReservedItemSkill[0])
                            {
                                TGItemSkillButtonPanel.Instance.Buttons[1].RequestUseItem();
                            }

                            ReservedItemSkill.RemoveAt(0);
                        }
                    }
                }
                else
                {
                    // A normal turn needs a living current actor; otherwise the pass only waits a
                    // frame.
                    if( CurrentCharacter == null || CurrentCharacter.IsDeath() || CurrentCharacter.IsReservationDeath() )
                    {
                        yield return TGUtil.WaitForEndOfFrame;
                    }
                    else
                    {
                        if (CurrentCharacter != null && CurrentCharacter.IsCheckCont == false)
                        {
                            CurrentCharacter.IsCheckCont = true;
                        }

                        bool ExitTurnLoop = false;

                        if (CurrentCharacter != null)
                        {
                            // Skill choice loop. If no skill is usable (under Chaos only skill 0
                            // counts), the actor shows its status balloon, waits AttackTerm, ends
                            // its turn and resets the combo.
                            while (true)
                            {
                                bool ReRotation = false;

                                bool IsUsable = false;
                                for (int i = 0; i < CurrentCharacter.Skills.Count; ++i)
                                {
                                    if (CurrentCharacter.GetContEffectByType(TGEnums.ContEffTypes.Chaos) != null && i != 0)
                                        continue;

                                    if (CurrentCharacter.Skills[i].IsUsable())
                                    {
                                        IsUsable = true;
                                        break;
                                    }
                                }

                                if (!IsUsable)
                                {
                                    BalloonProcedure(CurrentCharacter);

                                    yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.AttackTerm);

                                    CurrentCharacter.TurnEnd();
                                    ComboCount = 0;

                                    break;
                                }


                                // Wipe checks inside the choice loop mirror those of the outer
                                // pass. ExitTurnLoop carries them out of both loops.
                                if (IsAllyPartyDisabled())
                                {
                                    if (BattleMode != BattleModeEnum.BM_ARENA && BattleMode != BattleModeEnum.BM_RAID)
                                    {
                                        yield return StartCoroutine(EliminatedProcedure());

                                        if (Rebirth)
                                        {
                                            yield return StartCoroutine(RebirthProcedure());
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        Retreat = true;
                                    }
                                    ExitTurnLoop = true;
                                    break;
                                }

                                if (IsEnemyPartyDisabled())
                                {
                                    ExitTurnLoop = true;
                                    break;
                                }

                                // A side that is only marked for death waits a frame and re-runs
                                // the outer pass.
                                if (IsEnemyPartyReservedDisabled() || IsAllyPartyReservedDisabled())
                                {
                                    yield return TGUtil.WaitForEndOfFrame;
                                    break;
                                }

                                //РчРЬНУРлНУПЁ ННН§РЬ ЛчЖѓСј АцПьПЁИИ ПЙПм УГИЎ Сп
                                if (CurrentCharacter == null || CurrentCharacter.IsDeath() || CurrentCharacter.IsReservationDeath())
                                {
                                    break;
                                }

                                TGOverlayEffectManager.Instance.AddOverlayEffect(CurrentCharacter.gameObject, TGBattleConst.Instance.FriendCurrentSkillUserColor);

                                TGSkillButtonPanel.Instance.SetCharacter(CurrentCharacter);

                                // Chaos forces skill 0. Auto play and enemies pick GetBestSkill.
                                // Otherwise the loop waits for the player's selection.
                                if (CurrentCharacter.GetContEffectByType(TGEnums.ContEffTypes.Chaos) != null)
                                {
                                    CurrentSkill = CurrentCharacter.Skills[0];
                                }
                                else
                                {
                                    if (IsPlay || !CurrentCharacter.IsFriendly)
                                        CurrentSkill = CurrentCharacter.GetBestSkill();
                                }

                                // The wait ends on a skill, a turn reset or a queued skill. Auto
                                // play turning on, a wipe or Chaos sends the choice back to be
                                // made again.
                                while (true)
                                {
                                    if (CurrentSkill != null)
                                        break;

                                    if (SelectedSkill != null)
                                    {
                                        CurrentSkill = SelectedSkill;
                                        SelectedSkill = null;
                                        break;
                                    }

                                    if (TurnReset)
                                    {
                                        TurnReset = false;
                                        break;
                                    }

                                    if (ReservedUltiSkill.Count != 0)
                                        break;

                                    if (ReservedItemSkill.Count != 0)
                                        break;

                                    if( IsPlay )
                                    {
                                        TGSkillButtonPanel.Instance.ClearButtons();
                                        ReRotation = true;
                                        break;
                                    }

                                    if (IsAllyPartyDisabled() || IsEnemyPartyDisabled())
                                    {
                                        TGSkillButtonPanel.Instance.ClearButtons();
                                        ReRotation = true;
                                        break;
                                    }

                                    if (CurrentCharacter.GetContEffectByType(TGEnums.ContEffTypes.Chaos) != null)
                                    {
                                        TGSkillButtonPanel.Instance.ClearButtons();
                                        ReRotation = true;
                                        break;
                                    }

                                    yield return new WaitForEndOfFrame();
                                }

                                if (ReRotation)
                                    continue;

                                break;
                            }
                        }

                        if (ExitTurnLoop)
                            break;

                        // No chosen skill, for example after a turn reset, or a queued skill that
                        // jumped in restarts the outer pass without using anything.
                        if (CurrentSkill == null)
                            continue;

                        if (ReservedUltiSkill.Count != 0)
                            continue;

                        if (ReservedItemSkill.Count != 0)
                            continue;

                        SelectedSkill = null;
                        TGSkillButtonPanel.Instance.ClearButtons();
                        TGOverlayEffectManager.Instance.RemoveOverlayEffect(CurrentCharacter.gameObject);
                        
						yield return StartCoroutine(CurrentSkill.AutoTarget());

						TGCombobonusTable.ComboBonus.sBonus Bonus = null;

                        // Combo rules: enemies reset the count. A friendly actor that isn't
                        // reattacking takes a bonus while a combo is running and then increments
                        // the count. A reattack consumes the flag without counting.
                        if (CurrentCharacter != null)
                        {
                            if (!CurrentCharacter.IsFriendly)
                            {
                                ComboCount = 0;
                            }
                            else if (!CurrentCharacter.IsReAttack)
                            {
                                // The bonus row is the combo count clamped to 1 to 7, so a count
                                // of 9 uses row 7. The column is the bonus index of the current
                                // order entry.
                                if (ComboCount > 0)
                                    Bonus = TGCombobonusTable.Instance.GetComboBonus(Mathf.Clamp(ComboCount, 1, 7)).Bonuss[TGBattleTurnOrder.Instance.GetCurrentOrder().ComboBonusIndex];

                                ++ComboCount;
                            }
                            else
                            {
                                CurrentCharacter.IsReAttack = false;
                            }
                        }

                        // Ultimates and Chaos skills are awaited. With the fast battle setting at
                        // 2, other skills start in parallel and the loop moves on after 0.2
                        // seconds, so skills can overlap.
                        if (CurrentSkill.IsUltiSkill || CurrentSkill.Caster.GetContEffectByType(TGEnums.ContEffTypes.Chaos) != null )
                        {
                            yield return StartCoroutine(SkillProcedure(CurrentSkill, ComboCount, Bonus));
                        }
                        else
                        {
                            if (TGSettings.Instance.IsFastBattle == 2)
                            {
                                StartCoroutine(SkillProcedure(CurrentSkill, ComboCount, Bonus));
                                yield return new WaitForSeconds(0.2f);
                            }
                            else
                            {
                                yield return StartCoroutine(SkillProcedure(CurrentSkill, ComboCount, Bonus));
                            }
                        }

                        if (Bonus != null)
                        {
                            // The bonus effect runs in parallel after the skill.
                            StartCoroutine(CreateComboBonus(CurrentCharacter, Bonus));
                        }

                        CurrentSkill.Used();

                        if (CurrentCharacter != null)
                        {
                            CurrentCharacter.TurnEnd();
                        }

                        CurrentCharacter = null;

                        yield return new WaitForEndOfFrame();
                    }
                }
            }
        }

        // After the loop, queued ultimates are dropped while queued item skills remain. The
        // overlay and skill buttons are cleared, and the bridge and reattack flags of every ally
        // are reset before a fixed end delay.
        ReservedUltiSkill.Clear();

        //ХЯ СОЗс ЧШОї
        if (CurrentCharacter != null)
        {
            TGOverlayEffectManager.Instance.RemoveOverlayEffect(CurrentCharacter.gameObject);
            CurrentCharacter = null;
        }

        if (CurrentSkill != null)
        {
            SelectedSkill = null;
            TGSkillButtonPanel.Instance.ClearButtons();
            CurrentSkill = null;
        }

        for (int i = 0; i < m_allies.Count; ++i)
        {
            foreach (var ACharacter in m_allies[i].Values)
            {
                ACharacter.IsBridge = false;
                ACharacter.IsReAttack = false;
            }
        }

        yield return new WaitForSeconds(TGBattleConst.Instance.BattleProcDelay_TurnEnd);
    }

    /// <summary>
    /// Heals each living corps 0 ally by 30 percent of max HP rounded up and clamped to max. For
    /// MAXHP 95 that is ceil(28.5) = 29, and allies already at full HP get 0.
    /// </summary>
    private void RecoverFriendly()
    {
        foreach (var pair in m_allies[0])
        {
            if (pair.Value.IsDeath() || pair.Value.IsReservationDeath())
            {
                continue;
            }

            float recoveryPercent = 30;
            int recoveryValue = Mathf.CeilToInt(pair.Value.MAXHP * (recoveryPercent / 100.0f));

            if (pair.Value.HP == pair.Value.MAXHP)
            {
                recoveryValue = 0;
            }

            int newHP = pair.Value.HP + recoveryValue;

            pair.Value.SetHP(Mathf.Clamp(newHP, 0, pair.Value.MAXHP), null, null);
        }
    }

    #endregion
    #endregion

    
    /// <summary>
    /// Resets getStageEnd, then sends either the instance dungeon end packet or the normal stage
    /// end. The normal end carries the stage's achievement bits.
    /// </summary>
    public void SendStageEnd()
    {
        TGWWWPacketHandler.Instance.getStageEnd = false;

        if (TGMasterLocationInfo.Instance.IsInInsDungeon)
        {
            TGWWW.Instance.RequestHttp(new TGPacketInstanceStageEnd(TGMasterLocationInfo.Instance.DungeonID, TGMasterLocationInfo.GetMDTileIndex(), TGMasterLocationInfo.GetMDNodeIndex(), m_battleResult.m_win, false), TGWWWPacketHandler.Instance.OnResponseInsStageEnd, false);
        }
        else
        {
            // Existing achievement bits are kept and a win can only add more. Bit 0 is the win,
            // bit 1 an ultimate used, and bit 2 no ally died. A first win with an ultimate and a
            // death gives binary 011, which is 3.
            System.Collections.BitArray achivement = new System.Collections.BitArray(3);
            TGStageInfos.TGStageInfo stageInfo = TGStageInfos.Instance.GetStageInfo(TGMasterLocationInfo.Instance.StageID);

            if (stageInfo != null)
                achivement = stageInfo.Achivement;
            else
                achivement = new System.Collections.BitArray(3);

            BeforeAchivements = new System.Collections.BitArray(achivement);

            if (m_battleResult.m_win)
            {
                achivement.Set(0, true);

                if (m_battleResult.m_useUltiSkill)
                    achivement.Set(1, true);

                if (!m_battleResult.m_allyDied)
                    achivement.Set(2, true);
            }

            // The bits are packed into an int and sent as a byte after being stored locally.
            int[] intAchivement = new int[1];
            achivement.CopyTo(intAchivement, 0);

            TGStageInfos.Instance.SetAchivement(TGMasterLocationInfo.Instance.StageID, achivement);
            TGWWW.Instance.RequestHttp(new TGPacketStageEnd(TGMasterLocationInfo.Instance.StageID, (byte)intAchivement[0], TGMasterLocationInfo.Instance.DungeonID, m_battleResult.m_win, false), TGWWWPacketHandler.Instance.OnResponseStageEnd, false);
        }
    }

    /// <summary>
    /// Plain holder of the three outcome flags of a stage, read by SendStageEnd.
    /// </summary>
    public class BattleResult
    {
        public bool m_win;
        public bool m_useUltiSkill;
        public bool m_allyDied;
    }
}
