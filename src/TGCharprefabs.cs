/*
 * Builds and drives a character's visual model from one char-prefab table row.
 * CreateCharResourceHandler picks a subclass by the row's Type and AniCtrlType, stores the owner,
 * row and scale through SetData, and then calls CreateResource. Callers then use the virtual
 * methods for rotation, animation, bones and movies, whose base versions do nothing or return
 * defaults. The Native3D handler instantiates one prefab under the character, plays legacy
 * Animation clips or TGMovie sequences, and falls back to the idle clip when playback ends. The
 * Native handler loads paired "_B" and "_F" prefabs with Animators, shows one of them by facing
 * angle, and carries the animator state over when they swap.
 */
using System;
using UnityEngine;

public class TGCharNative3DResourceHandler : TGCharResourceHandler
{
    public GameObject m_charResource = null;
    public Animation  AnimComp;
    public TGMovie    Movie = null;
    /// <summary>
    /// Bone transforms by name, filled by GatherBones and read by GetBonePosition.
    /// </summary>
    public System.Collections.Generic.Dictionary<string , Transform> Bones = new System.Collections.Generic.Dictionary<string, Transform>();  
    public TGAnimationEventHelper AnimEventHelper = null;

    /// <summary>
    /// Lets PlayAnimation start at most one CheckAnimFinish watcher. The coroutine sets it on entry
    /// and clears it after returning to idle, but CreateResource starts its watcher without
    /// checking it.
    /// </summary>
    public bool       IsAnimFinishIsRunning = false;

    public override void CreateResource()
    {
        // Loads "Character/<Race>/<Prefab>" of type "prf" and instantiates it.
        GameObject temp = TGLoader.Load("Character/" + CharPrefabTable.Race + "/" + CharPrefabTable.Prefab, "prf") as GameObject;

        m_charResource                     = GameObject.Instantiate(temp);

        GameObject root = TGUtil.GetChild(m_charResource.transform, "root");
        // The table's pivot scale goes on the child "root", and its x value is used for both x and
        // z. ScaleBonus goes on the instance itself, so the two scales multiply.
        root.transform.localScale     = new Vector3(CharPrefabTable.Pivots.Scale.x, CharPrefabTable.Pivots.Scale.y, CharPrefabTable.Pivots.Scale.x);

        // Parented to the character at local origin, so bone offsets in GetBonePosition are
        // measured from CharBase.
        m_charResource.transform.parent    = CharBase.transform;
        m_charResource.transform.localScale= ScaleBonus;
        m_charResource.transform.localPosition = Vector3.zero;

        AnimComp = m_charResource.GetComponentInChildren<Animation>();
        Movie = m_charResource.GetComponentInChildren<TGMovie>();
        // Movie events send "HitInvoke" to the animation event helper, and movie completion
        // crossfades back to idle.
        if(Movie)
        {
            Movie.OnEvent      += OnEvent;
            Movie.OnComplete   += OnMovieComplete;
            Movie.NeedUpdateAlways = true;
        }

        GatherBones();
        // This class is not a MonoBehaviour, so its coroutine runs on CharBase.
        CharBase.StartCoroutine(CheckAnimFinish());
    }

    void GatherBones()
    {
        // Looks up a child named "Root". If none is found, Bones stays empty and GetBonePosition
        // returns its fallback offset.
        GameObject root = TGUtil.GetChild(m_charResource.transform, "Root");

        if(root)
        {
            var list = TGUtil.GetChildrenByComponentType(root.transform
                , typeof(Transform));

            for(int count = 0; count < list.Count; ++count)
            {
                // With duplicate bone names, the first transform in the list is kept.
                if(!Bones.ContainsKey(list[count].name))
                    Bones.Add(list[count].name, list[count].transform);
            }
        }
    }

    public override void AddEventHandleDatas()
    {
        AnimEventHelper = m_charResource.GetComponentInChildren<TGAnimationEventHelper>();
        // Must run after CreateResource, and it expects a TGAnimationEventHelper under the
        // instance. The "as" cast yields null when CharBase is not a TGBattleCharacter.
        AnimEventHelper.ParentChar = CharBase as TGBattleCharacter;
    }

    public override void DestroyResource()
    {
        GameObject.Destroy(m_charResource);
    }

    public override void RotateData(Vector3 Forward, Vector3 WorldBaseDir, float Angle)
    {
        if (m_charResource == null || m_charResource.gameObject.transform.parent == null)
            return;

        // Heading in degrees within (-180, 180], e.g. Forward (1,0,0) gives 0, (-1,0,0) gives 180
        // and (0,0,1) gives -90.
        float RotAngle = Mathf.Atan2(-Forward.z, Forward.x);
        RotAngle *= Mathf.Rad2Deg;

        Quaternion parentRot             = m_charResource.gameObject.transform.parent.rotation;
        Vector3    dir                   = parentRot.eulerAngles;
        // The parent's current yaw, which Unity reports within [0, 360).
        float beforeRotAngle             = dir.y;

        //처음 왼쪽 방향으로 보고 있다가 오른쪽으로 뛰어갈때
        if (Mathf.Abs(RotAngle) < Mathf.Epsilon || Mathf.Abs(RotAngle - 360f) < Mathf.Epsilon)
        {
            // A target of 0 while the parent's yaw is above 180 becomes 359, keeping the target on
            // the same side of the wrap as the current yaw.
            if (m_charResource.gameObject.transform.parent.rotation.eulerAngles.y > 180f)
                RotAngle = 359f;
        }
        //처음 오른쪽 방향으로 보고 있다가 왼쪽으로 뛰어갈때
        else if(Mathf.Abs(beforeRotAngle) < 2f
             || Mathf.Abs(beforeRotAngle - 360f) < 2f)
        { 
            // A parent yaw within 2 degrees of 0 or 360 is snapped to exactly 359 or 0 before the
            // tween starts, depending on RotAngle.
            if (RotAngle > 180f)
                m_charResource.gameObject.transform.parent.rotation = Quaternion.Euler(0, 359,0);
            else 
                m_charResource.gameObject.transform.parent.rotation = Quaternion.Euler(0, 0, 0);
        }

        // A zero-duration tween on the parent applies the yaw. With ignoreTimeScale false it
        // follows Time.timeScale.
        TweenRotation tweenRot = TweenRotation.Begin(m_charResource.transform.parent.gameObject
                                                , 0f, Quaternion.Euler( 0, RotAngle, 0));
        tweenRot.ignoreTimeScale = false; 
    }

    public override void PlayAnimation(string animName, bool IsLoop, float animSpeedScale)
    {
        if (AnimComp == null)
            return;

        // Order of precedence: a movie sequence with that name plays first. Any other request is
        // dropped while a movie is playing. An idle request is dropped too, so idle is reached
        // only through CheckAnimFinish or OnMovieComplete.
        if(Movie && Movie.HasMovie(animName))
        {
            Movie.Play(animName);
            return;
        }

        if(Movie && Movie.isPlaying)
        {
            return;
        }

        if (animName.Equals(CharBase.GetIdleName()))
        {
            return;
        }

        // Crossfades over 0.1 seconds, then starts a finish watcher unless one is already running.
        AnimComp.CrossFade(animName, 0.1f);
        if (IsAnimFinishIsRunning == false)
            CharBase.StartCoroutine(CheckAnimFinish());
    }

    public override bool IsPlayingAnimation(string InAnimName)
    {
        // A matching movie counts as playing before the legacy Animation is asked.
        if(Movie && Movie.IsPlayingAnimation(InAnimName))
        {
            return true;
        }

        if (AnimComp == null)
            return false;

        return AnimComp.IsPlaying(InAnimName);
    }

    public void OnEvent(string EventName)
    {
        // Only "HitInvoke" is forwarded; all other event names are ignored.
        if(AnimEventHelper && EventName == "HitInvoke")
        {
            AnimEventHelper.HitInvoke();
        }
    }

    public void OnMovieComplete()
    {
        AnimComp.CrossFade(CharBase.GetIdleName(), 0.1f);
    }

    System.Collections.IEnumerator CheckAnimFinish()
    {
        IsAnimFinishIsRunning = true;
        
        // Yields once, then polls isPlaying at each end of frame until no clip plays, then
        // crossfades to the idle clip.
        yield return TGUtil.WaitForEndOfFrame;

        while (AnimComp.isPlaying)
        {
            yield return TGUtil.WaitForEndOfFrame;
        }

        AnimComp.CrossFade(CharBase.GetIdleName(), 0.1f);
        IsAnimFinishIsRunning = false;
        yield break;
    }

    public override bool HasMovie(string aniName)
    {
        return Movie!=null && Movie.HasMovie(aniName);
    }

    public override Vector3 GetBonePosition(string InBoneName)
    {
        if(Bones.ContainsKey(InBoneName))
        {
            // A world-space offset from the character's position, not a local-space position. An
            // unknown bone name gets (0, 0.5, 0).
            Vector3 pos = Bones[InBoneName].position - CharBase.transform.position; 
            return pos;
        }

        return new Vector3(0,0.5f,0);
    }
}

public class TGCharNativeResourceHandler : TGCharResourceHandler
{
    /// <summary>
    /// The two instances; after RotateData only one of them is active.
    /// </summary>
    public GameObject m_charResourceB = null;
    public GameObject m_charResourceF = null;

    public Animator   AnimB;
    public Animator   AnimF;

    public override void CreateResource()
    {
        GameObject tempB = TGLoader.Load("Character/" + this.CharPrefabTable.Race + "/" + this.CharPrefabTable.Prefab + "_B", "prf") as GameObject;
        GameObject tempF = TGLoader.Load("Character/" + this.CharPrefabTable.Race + "/" + this.CharPrefabTable.Prefab + "_F", "prf") as GameObject;

        // If either prefab is missing, it logs a warning and returns with both fields still null.
        // PlayAnimation and IsPlayingAnimation return early on a null _B instance.
        if (tempB == null)
        {
            TGLogHandler.DebugWarning("not found resource " + this.CharPrefabTable.Race + "/" + this.CharPrefabTable.Prefab + "_B");
            return;
        }

        if (tempF == null)
        {
            TGLogHandler.DebugWarning("not found resource " + this.CharPrefabTable.Race + "/" + this.CharPrefabTable.Prefab + "_F");
            return;
        }

        m_charResourceB = GameObject.Instantiate(tempB);
        m_charResourceF = GameObject.Instantiate(tempF);

        GameObject root = TGUtil.GetChild(m_charResourceB.transform, "root");
        // ScaleBonus is multiplied into root's x and y here, and z keeps the prefab value, e.g. x
        // 1 × pivot 0.8 × bonus 1.5 = 1.2. The instance scale is then reset to one.
        root.transform.localScale = new Vector3(root.transform.localScale.x * this.CharPrefabTable.Pivots.Scale.x * ScaleBonus.x
            , root.transform.localScale.y * this.CharPrefabTable.Pivots.Scale.y * ScaleBonus.y
            , root.transform.localScale.z);

        root = TGUtil.GetChild(m_charResourceF.transform, "root");
        root.transform.localScale = new Vector3(root.transform.localScale.x * this.CharPrefabTable.Pivots.Scale.x * ScaleBonus.x
            , root.transform.localScale.y * this.CharPrefabTable.Pivots.Scale.y * ScaleBonus.y
            , root.transform.localScale.z);

        m_charResourceB.transform.parent = CharBase.transform;
        m_charResourceF.transform.parent = CharBase.transform;

        m_charResourceB.transform.localScale = Vector3.one;
        m_charResourceF.transform.localScale = Vector3.one;

        m_charResourceB.transform.localPosition = new Vector3(0, 0, 0);
        m_charResourceF.transform.localPosition = new Vector3(0, 0, 0);

        AnimB = m_charResourceB.GetComponent<Animator>();
        AnimF = m_charResourceF.GetComponent<Animator>();
    }

    public override void DestroyResource()
    {
        GameObject.Destroy(m_charResourceB);
        GameObject.Destroy(m_charResourceF);
    }

    public override void RotateData(Vector3 Forward, Vector3 WorldBaseDir, float Angle)
    {
        if (m_charResourceB == null || m_charResourceF == null)
            return;

        int hash = 0;
        float normalizedTime = 0;
        float speed = 0;

        // Records the state of the currently active instance, with _B chosen when it is active, so
        // that state can be replayed if the other one takes over.
        GameObject originGo = m_charResourceB.activeInHierarchy ? m_charResourceB : m_charResourceF;
        Animator   originAnim = m_charResourceB.activeInHierarchy ? AnimB : AnimF;

        if(originAnim)
        {
            AnimatorStateInfo animState = originAnim.GetCurrentAnimatorStateInfo(0);
            hash = animState.fullPathHash;

            normalizedTime = originAnim.GetCurrentAnimatorStateInfo(0).normalizedTime;
            speed = originAnim.speed;   
        }

        GameObject currentGo = null;
        // Angle bands in degrees: (271, 360) shows _B; [180, 271] shows _F; [89, 180) shows _F
        // mirrored by X scale -1; anything else shows _B mirrored. For example, 300 gives _B, 90
        // gives mirrored _F, and 45 or 360 gives mirrored _B.
        if(Angle > 271 && Angle < 360)
        {
            currentGo = m_charResourceB;

            m_charResourceB.SetActive(true);
            m_charResourceF.SetActive(false);
            m_charResourceB.transform.localScale = Vector3.one;
        }
        else if(Angle >= 180 && Angle <= 271)
        {
            currentGo = m_charResourceF;

            m_charResourceB.SetActive(false);
            m_charResourceF.SetActive(true);
            m_charResourceF.transform.localScale = Vector3.one;            
        }
        else if(Angle >= 89 && Angle < 180)
        {
            currentGo = m_charResourceF;
            
            m_charResourceB.SetActive(false);
            m_charResourceF.SetActive(true);
            m_charResourceF.transform.localScale = new Vector3(-1f , 1f, 1f);
        }
        else
        {
            currentGo = m_charResourceB;
            
            m_charResourceB.SetActive(true);
            m_charResourceF.SetActive(false);
            m_charResourceB.transform.localScale = new Vector3(-1f , 1f, 1f);
        }
        
        // On a swap, the new animator resumes the old state hash on layer 0 at the same normalized
        // time and speed. Without a swap, or without a previous animator, nothing is replayed.
        if(currentGo != originGo && originAnim)
        {
            Animator currentAnim = currentGo == m_charResourceB ? AnimB : AnimF;
            currentAnim.Play(hash, 0, normalizedTime);
            currentAnim.speed = speed;
        }
    }

    public override void PlayAnimation(string animName, bool IsLoop, float animSpeedScale)
    {
        Animator Anim = null;

        if (m_charResourceB == null)
            return;

        if (AnimB == null && AnimF == null)
            return;

        // Plays on whichever instance is active, with _F used whenever _B is inactive. The clip
        // restarts from normalized time 0 on layer 0, and its speed is set to animSpeedScale.
        if (m_charResourceB.activeInHierarchy)
            Anim = AnimB;
        else
            Anim = AnimF;

        Anim.Play(animName, 0, 0);
        Anim.speed = animSpeedScale;
    }

    public override bool IsPlayingAnimation(string InAnimName)
    {
        if (m_charResourceB == null)
            return false;

        if (AnimB == null && AnimF == null)
            return false;

        Animator Anim = null;

        if (m_charResourceB.activeInHierarchy)
            Anim = AnimB;
        else
            Anim = AnimF;

        // Checks only the current state on layer 0 of the active instance.
        return Anim.GetCurrentAnimatorStateInfo(0).IsName(InAnimName);
    }

    public override string GetAnimationName()
    {
        return string.Empty;
    }

    public override bool HasMovie(string aniName)
    {
        return false;
    }
}

public class TGCharResourceHandler
{
    public delegate void OnDataLoaded();
    public TGCharResourceHandler.OnDataLoaded OnReset;

    public TGCharacterBase CharBase;
    public TGCharprefabsTable.CharPrefab CharPrefabTable;

    public Vector3 ScaleBonus = Vector3.one;

    protected Vector3 Forward = Vector3.right;

    public static TGCharResourceHandler CreateCharResourceHandler(TGCharacterBase InCharBase, TGCharprefabsTable.CharPrefab InCharPrefabTable, Vector3 InScaleBonus)
    {
        // A null table row returns null without creating anything.
        if (InCharPrefabTable == null)
        {
            return null;
        }

        TGCharResourceHandler CharResourceHandler = null;

        // Spine and SpineF share the Spine handlers: AniCtrlType Single picks the single handler,
        // and any other value picks the other one.
        if (InCharPrefabTable.Type == TGEnums.CharPrefabTypes.Spine
            || InCharPrefabTable.Type == TGEnums.CharPrefabTypes.SpineF)
        {
            if (InCharPrefabTable.AniCtrlType == TGEnums.CharAniCtrlTypes.Single)
            {
                CharResourceHandler = new TGCharSpineSingleResourceHandler();
            }
            else
            {
                CharResourceHandler = new TGCharSpineResourceHandler();
            }
        }
        else if (InCharPrefabTable.Type == TGEnums.CharPrefabTypes.Native)
        {
            CharResourceHandler = new TGCharNativeResourceHandler();
        }
        else if (InCharPrefabTable.Type == TGEnums.CharPrefabTypes.Native3D)
        {
            CharResourceHandler = new TGCharNative3DResourceHandler();
        }

        // SetData must come first, because CreateResource reads CharBase, CharPrefabTable and
        // ScaleBonus.
        CharResourceHandler.SetData(InCharBase, InCharPrefabTable, InScaleBonus);
        CharResourceHandler.CreateResource();

        return CharResourceHandler;
    }

    void SetData(TGCharacterBase InCharBase, TGCharprefabsTable.CharPrefab InCharPrefabTable, Vector3 InScaleBonus)
    {
        this.CharBase = InCharBase;
        this.CharPrefabTable = InCharPrefabTable;
        this.ScaleBonus = InScaleBonus;
    }

    /// <summary>
    /// Defaults to true; neither subclass in this file overrides it.
    /// </summary>
    public virtual bool IsLoaded()
    {
        return true;
    }

    public virtual void SetActive(bool isActive)
    {
    }


    public virtual void CreateResource()
    {
    }

    public virtual void DestroyResource()
    {
        // Neither override in this file calls this base version, so they keep CharBase set after
        // destroying their objects.
        this.CharBase = null;
    }

    public virtual void RotateData(Vector3 Forward, Vector3 WorldBaseDir, float Angle)
    {
    }

    public virtual void PlayAnimation(string animName, bool IsLoop, float animSpeedScale)
    {
    }


    public virtual void SetTimeScale(float InSpeed)
    {

    }

    public virtual string GetAnimationName()
    {
        return string.Empty;
    }

    public virtual bool IsPlayingAnimation(string InAnimName)
    {
        return false;
    }

    public virtual float GetAnimLength(string InAnimName)
    {
        return 0;
    }

    public virtual bool HasAnimation(string InAnimName)
    {
        return false;
    }

    public virtual Vector3 GetBonePosition(string InBoneName)
    {
        // Default bone offset above the character; the Native3D handler uses its own fallback
        // instead.
        return new Vector3(0f, 5f, 0f);
    }

    public virtual void GatherAnimTimingInfosForSkill(TGSkillBase Skill, string AnimationName)
    {

    }

    public virtual void SetAnimEventReturn(bool isReturn)
    {
    }

    public virtual void AddEventHandleDatas()
    {
    }

    public virtual void SetInvisible(bool invisible)
    {


    }
    public virtual bool HasMovie(string aniName)
    {
        return false;
    }

    public virtual void PreLoadEffect(GameObject PreLoadRoot)
    {

    }

    public virtual void SetMovieActor(TGBattleCharacter character, string actorName)
    {
    }

    public virtual void ChangeParent(TGCharacterBase newChar)
    {

    }
}
