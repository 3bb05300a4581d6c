/*
 * MonoBehaviour base for characters. It holds table data, the current resource handler, color
 * effects and a movement goal. Animation, bone, time-scale and visibility calls go to
 * CharResource, mostly behind null checks. The prefab table is resolved lazily, from the NPC table
 * first and then the character table, and is cached until either setter clears it. Setting
 * Location changes the goal and restarts the movement coroutine named by
 * TGGlobal.GetMoveNodeFuncName. Riding a vehicle swaps CharResource for a vehicle handler and
 * keeps the original in OriCharResource. StartCharacterBase sets up color handling, and
 * OnDestroyCharacterBase releases both handlers and the quality subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGCharacterBase : MonoBehaviour
{
    /// <summary>
    /// Holds the character's own handler while a vehicle handler occupies CharResource;
    /// RideVehicle(false) restores it.
    /// </summary>
    public TGCharResourceHandler OriCharResource;
    public TGCharResourceHandler CharResource;
    [NonSerialized]
    [HideInInspector]
    public GameObject VehicleObject;
    [NonSerialized]
    [HideInInspector]
    public GameObject CharacterShadow;
    [NonSerialized]
    [HideInInspector]
    public bool RideObject;
    [NonSerialized]
    [HideInInspector]
    private TGCharsTable.Character _CharacterTable;
    [NonSerialized]
    [HideInInspector]
    protected bool isMoving;
    protected TGCharprefabsTable.CharPrefab _CharPrefabTable;
    [NonSerialized]
    [HideInInspector]
    protected TGNpcsTable.NPC _NPCTable;
    [NonSerialized]
    [HideInInspector]
    public int _Location;
    [NonSerialized]
    [HideInInspector]
    public int _GoalLocation;

    public TGColorPropertyHandler ColorPropertyHandler = new TGColorPropertyHandler();
    public Dictionary<int, TGCharacterColorChanger> ColorAniComps = new Dictionary<int, TGCharacterColorChanger>();

    public static float GlobalCharTimeScale = 1f;

    /// <summary>
    /// Both this setter and the NPCTable setter clear the cached prefab table, so CharacterPrefab
    /// resolves it again from the new data.
    /// </summary>
    public TGCharsTable.Character CharacterTable
    {
        get
        {
            return this._CharacterTable;
        }
        set
        {
            this._CharacterTable = value;
            this._CharPrefabTable = null;
        }
    }
    public bool IsMoving
    {
        get
        {
            return this.isMoving;
        }
    }
    /// <summary>
    /// NPCTable wins over CharacterTable, and the result is null when neither is set. If
    /// GetCharPrefab returns null, nothing is cached and the lookup is repeated on the next read.
    /// </summary>
    public virtual TGCharprefabsTable.CharPrefab CharacterPrefab
    {
        get
        {
            if (this._CharPrefabTable == null)
            {
                if (this._NPCTable == null)
                {
                    if (this.CharacterTable == null)
                    {
                        return null;
                    }
                    this._CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(this.CharacterTable.CharPrefab);
                }
                else
                {
                    this._CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(this.NPCTable.CharPrefab);
                }
            }
            return this._CharPrefabTable;
        }
    }
    public TGNpcsTable.NPC NPCTable
    {
        get
        {
            return this._NPCTable;
        }
        set
        {
            this._NPCTable = value;
            this._CharPrefabTable = null;
        }
    }
    public int GoalLocation
    {
        get
        {
            return this._GoalLocation;
        }
    }

    /// <summary>
    /// The getter returns _Location, but the setter changes _GoalLocation; _Location is not changed
    /// here.
    /// </summary>
    public int Location
    {
        get
        {
            return this._Location;
        }
        set
        {
            // Skipped while the GameObject is inactive, since Unity cannot start coroutines on an
            // inactive object.
            if (!gameObject.activeSelf)
                return;

            if (this._GoalLocation == value)
            {
                return;
            }
            this.GoalLocationWillChange();
            // The string-named coroutine is stopped before it restarts, so only one movement
            // coroutine started by that name runs toward the new goal. The two virtual hooks
            // bracket the change.
            base.StopCoroutine(TGGlobal.GetMoveNodeFuncName);
            this._GoalLocation = value;
            base.StartCoroutine(TGGlobal.GetMoveNodeFuncName);
            this.GoalLocationChanged();
        }
    }
    #region static methods

    /// <summary>
    /// isBack chooses the "_B" or "_F" variant of the same default prefab; the result is null if
    /// the load fails.
    /// </summary>
    public static GameObject LoadDefaultCharacter(bool isBack)
    {
        GameObject charPrefabResource;
        if (isBack)
        {
            charPrefabResource =
                (TGLoader.Load("Character/Race_FemaleNorm_Magic_OneHand/NordlandCleric1_B", "prf") as GameObject);
        }
        else
        {
            charPrefabResource =
                (TGLoader.Load("Character/Race_FemaleNorm_Magic_OneHand/NordlandCleric1_F", "prf") as GameObject);
        }

        return charPrefabResource;
    }
    #endregion

    #region monobehaviour and virtual methods

    private void Awake()
    {
    }

    public virtual void GoalLocationWillChange()
    { }

    public virtual void GoalLocationChanged()
    { }
    #endregion

    #region common methods

    /// <summary>
    /// Must run before color effects work: it binds the color handler to this object, gathers
    /// renderers, sets a gray base color and subscribes ApplyQuality. OnDestroyCharacterBase
    /// removes that subscription.
    /// </summary>
    public void StartCharacterBase()
    {
        this.ColorPropertyHandler.gameObject = this.gameObject;
        this.ColorPropertyHandler.GatherRenderers();
        this.ColorPropertyHandler.SetBaseColor(Color.gray);
        this.ApplyQuality();
        TGQualitySelector.OnChangeQualityDelegate += ApplyQuality;
    }
    public void SetColor(Color color)
    {
		if( ColorPropertyHandler != null)
		{
			this.ColorPropertyHandler.SetBaseColor(color);
		}
    }
    protected void ResetShadow(Vector3 ScaleBonus)
    {
        if (this.CharacterPrefab == null)
        {
            return;
        }
        Transform charShadow = base.transform.FindChild("CharacterShadow");
        if (charShadow)
        {
            // In raid battles the shadow renderer is turned off, but the shadow is still recorded
            // and scaled.
            if(TGBattle.Instance && TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                charShadow.GetComponent<Renderer>().enabled = false;

            this.CharacterShadow = charShadow.gameObject;
            // Multiplies the shadow's current local x/y scale by the prefab's shadow scale and
            // ScaleBonus.x, and sets z to 1.
            charShadow.localScale = new Vector3(charShadow.localScale.x * this.CharacterPrefab.Pivots.ShadowScale.x * ScaleBonus.x, charShadow.localScale.y * this.CharacterPrefab.Pivots.ShadowScale.y * ScaleBonus.x, 1f);
        }
    }

    /// <summary>
    /// Renderers are gathered again and the color recomputed only once StartCharacterBase has bound
    /// the handler's gameObject.
    /// </summary>
    public void SpriteChanged()
    {
        if (this.ColorPropertyHandler.gameObject)
        {
            this.ColorPropertyHandler.GatherRenderers();
            this.ColorPropertyHandler.CalcColor();
        }
        this.ApplyQuality();
    }

    public void TweakAnimationMixData(SkeletonAnimation SA)
    {
        SA.AnimationName = null;
    }

    public void ApplyQuality()
    {
    }
    #endregion

    #region color handling methods

    /// <summary>
    /// Reusing a key reconfigures and restarts the stored component. A new component is stored only
    /// when LifeTime is -1. Timed ones, such as the 0.18 s hit flash, are not tracked, so
    /// RemoveColorComp cannot find them, and each call with that key adds another component.
    /// </summary>
    public void AddColorAniComp(int key, Vector4 StartColor, Vector4 EndColor, bool isAdd = false, float frequency = 1, float LifeTime = -1)
    {
        TGCharacterColorChanger Comp = null;
        if (this.ColorAniComps.TryGetValue(key, out Comp))
        {
        }
        else
        {
            Comp = this.gameObject.AddComponent<TGCharacterColorChanger>();
            if (LifeTime == -1)
            {
                this.ColorAniComps.Add(key, Comp);
            }
        }

        Comp.TargetObject = gameObject;
        Comp.Frequency = frequency;
        Comp.StartColor = StartColor;
        Comp.EndColor = EndColor;
        Comp.AddColor = isAdd;
        Comp.LifeTime = LifeTime;
        Comp.ColorKey = key;
        Comp.StartColorChange();
    }
    public void RemoveColorComp(int key)
    {
        TGCharacterColorChanger Comp = null;

        if (this.ColorAniComps.TryGetValue(key, out Comp) == false)
        {
            return;
        }

        GameObject.Destroy(Comp);
        this.ColorAniComps.Remove(key);
    }

    /// <summary>
    /// A positive delay defers the call through AddColorRoutine; zero or a negative delay applies
    /// it at once.
    /// </summary>
    public void AddColorProp(TGColorPropKey.Keys key, Vector4 color, bool isAdd = false, float duration = 0, float delay = 0f)
    {
        if (this.ColorPropertyHandler == null)
        {
            return;
        }

        if (delay > 0f)
        {
            StartCoroutine(AddColorRoutine(key, color, isAdd, duration, delay));
        }
        else
        {
            this.ColorPropertyHandler.AddColorProp(key, color, isAdd, duration);
        }
    }

    public void RemoveColorProp(TGColorPropKey.Keys key)
    {
        if (this.ColorPropertyHandler != null)
        {
            this.ColorPropertyHandler.RemoveColorProp(key);
        }
    }

    public bool HasColorProp(TGColorPropKey.Keys key)
    {
        if (this.ColorPropertyHandler != null)
        {
            return this.ColorPropertyHandler.Colors.ContainsKey(key);
        }
        return false;
    }

    private IEnumerator AddColorRoutine(TGColorPropKey.Keys key, Vector4 color, bool isAdd, float duration, float delay)
    {
        yield return TGUtil.GetWaitForSeconds(delay);

        // Runs after the delay and does not check ColorPropertyHandler for null again.
        this.ColorPropertyHandler.AddColorProp(key, color, isAdd, duration);
		
		yield break;
    }

    /// <summary>
    /// Drives the color handler once per frame after animation updates.
    /// </summary>
    public virtual void LateUpdate()
    {
        if (this.ColorPropertyHandler != null)
        {
            this.ColorPropertyHandler.LateUpdate();
        }
    }

    #endregion
    #region new methods

    /// <summary>
    /// Destroys the current handler, which is the vehicle handler while riding, and then the
    /// original one. It then clears and nulls the color handler, so the later color calls that
    /// null-check it return early.
    /// </summary>
    public void OnDestroyCharacterBase()
    {
        CharacterShadow = null;

        if (CharResource != null)
        {
            CharResource.DestroyResource();
            CharResource = null;
        }
        if (OriCharResource != null)
        {
            OriCharResource.DestroyResource();
            OriCharResource = null;
        }

        ColorPropertyHandler.Clear();
        ColorPropertyHandler = null;
        TGQualitySelector.OnChangeQualityDelegate -= ApplyQuality;
    }

    public virtual void ResetSprite(Vector3 Forward, Vector3 WorldBaseDir, float Angle)
    {
        if (CharResource != null)
        {
            CharResource.RotateData(Forward, WorldBaseDir, Angle);
        }
    }

    public virtual string GetIdleName()
    {
        return "idle";
    }

    public virtual void SetTimeScale(float InTimeScale)
    {
        if (CharResource != null)
        {
            CharResource.SetTimeScale(InTimeScale);
        }
    }

    /// <summary>
    /// Only the empty string is skipped; the speed scale defaults to 1.
    /// </summary>
    public virtual void PlayAnimation(string animName, bool IsLoop = false)
    {
        if (animName == string.Empty)
            return;

        PlayAnimation(animName, IsLoop , 1f);
    }

    public virtual void PlayAnimation(string animName,bool IsLoop ,float animSpeedScale)
    {
        if (CharResource != null)
        {
            CharResource.PlayAnimation(animName, IsLoop , animSpeedScale);
        }
    }

    public virtual bool IsPlayingAnimation(string InAnimName)
    {
        return (CharResource != null && CharResource.IsPlayingAnimation(InAnimName));
    }

    public float GetAnimLength(string InAnimName)
    {
        if (CharResource != null)
        {
           return CharResource.GetAnimLength(InAnimName);
        }
        return 0f;
    }

    public Vector3 GetBonePosition(string InBoneName)
    {
        if(CharResource != null)
        {
            return CharResource.GetBonePosition(InBoneName);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Does nothing if the riding state is unchanged. Riding hides the current resource before
    /// swapping, so the original is the one hidden. A field ship is then instantiated under this
    /// object, and its "root" child is wrapped in a native 3D handler that becomes CharResource. No
    /// new ship is made while VehicleObject exists.
    /// </summary>
    public virtual void RideVehicle(bool ride)
    {
        if (RideObject == ride)
        {
            return;
        }
        this.RideObject = ride;

        if (ride)
        {
            if (VehicleObject == null)
            {
                // SetInvisible is called before the swap, so it hides the character's own
                // resource.
                if (CharResource != null)
                    this.SetInvisible(true);

                OriCharResource = CharResource;
                TGCharNative3DResourceHandler TmpDataResource = new TGCharNative3DResourceHandler();
                this.VehicleObject = GameObject.Instantiate(TGField.Instance.FieldShipPrefab);
                this.VehicleObject.transform.parent = transform;
                this.VehicleObject.transform.localPosition = Vector3.zero;
                this.VehicleObject.transform.localScale = Vector3.one;
                TmpDataResource.m_charResource = this.VehicleObject.transform.FindChild("root").gameObject;
                CharResource = TmpDataResource;
			}
			
			if (CharacterShadow)
				CharacterShadow.SetActive(false);
        }
        else
        {
            // Dismounting destroys the ship object and the vehicle handler, restores
            // OriCharResource, shows it again and re-enables the shadow.
            if (VehicleObject) 
            {
                GameObject.Destroy(this.VehicleObject);
                this.VehicleObject = null;
            }

            CharResource.DestroyResource();
            CharResource = OriCharResource;
            if (CharResource != null)
                this.SetInvisible(false);

            if (CharacterShadow)
                CharacterShadow.SetActive(true);
        }
    }

    /// <summary>
    /// Needs a non-null CharResource; the shadow follows the visibility state.
    /// </summary>
    public virtual void SetInvisible(bool invisible)
    {
        CharResource.SetInvisible(invisible);
        if (invisible)
        {
            if (CharacterShadow)
                CharacterShadow.SetActive(false);
        }
        else if (CharacterShadow)
        {
                CharacterShadow.SetActive(true);
        }
    }

    public virtual void StopMove()
    {
        // Setting the goal to the current location means a later Location set equal to this node
        // is treated as a change only if it differs from _Location.
        this._GoalLocation = _Location;
        StopCoroutine(TGGlobal.GetMoveNodeFuncName);
        PlayAnimation("idle", true);
        isMoving = false;
    }
    #endregion
}
