/*
 * Holds battle tuning values on one scene object. Two statics set the slot layout, and public
 * fields, editable in the Inspector, cover camera distances, zoom curves, movement and effect
 * timings. Other battle code reads them through Instance, which Awake sets and which returns null
 * before that. TGBattleCharacterUI takes its HP animation length from here.
 */
using UnityEngine;

class TGBattleConst : MonoBehaviour {
    public static float SlotScale = 5.5f;
    /// <summary>
    /// Computed once, when the class is first used, so changing SlotScale later leaves it
    /// unchanged. With SlotScale 5.5 the x value is -11 minus half of TGBattleSlot.SlotDistance.
    /// </summary>
    public static Vector3 SlotCenterPosition = new Vector3(-1.0f * 2 * SlotScale - TGBattleSlot.SlotDistance / 2, 0, 0); // 슬롯 포지션 센터의 실제 카메라 상에서의 좌표 
    public AnimationCurve ZoomInCurve;
    public AnimationCurve ZoomOutCurve;
    public AnimationCurve GetCharacterCurve;
	public AnimationCurve GetCharacterUpCurve;
    public float AttackTerm = 0.3f;
    public Vector3 CameraOffset = new Vector3(0.0f, -2.0f, 0.0f);
    public float CameraCloseUpZ = -80.0f;
    public float CameraZoomInZ = -120.0f;
    public float CameraZoomOutZ = -150.0f;
    public float TownZoomOutSize = 22.0f;
    public float TownZoomInSize = 10.0f;
    public float ZoomOutTime = 0.5f;
    public float MoveSpeed = 16.0f;
    public Vector3 CharacterDefaultScale = new Vector3(0.5f, 0.5f, 1.0f);
    public float ChainLightningEffectHeight = 8.0f;
    public Vector3 EffectPosition = new Vector3(0.0f, 3.0f, 0.0f);
    public float BattleHealProp = 0.7f;
    public float BattleProcDelay_BattleStart = 1.5f;
    public float BattleProcDelay_TurnEnd = 1.5f;
    public float BattleProcDelay_BattleEnd = 1.5f;
    public float BattleResultTime = 3.0f;
    public float AIPartyEnterDuration = 0.5f;
    public float AIPartyEnterDistance = 30.0f;
    public float RangeEffectRemoveTime = 0.2f;
    public float HealEffectRemoveTime = 0.2f;
    public float ChainLightningProjectileTime = 0.1f;
    public float ChainLightningProjectileWaitTime = 0.1f;
    public float ChainLightningProjectileNextTargetTime = 0.2f;
    public float ChainLightningProjectileApplyDamageTime = 0.3f;
    public float ChainLightningProjectileRemoveTime = 0.1f;
    public float ChainLightningProjectileNextApplyDamageTime = 0.1f;
    /// <summary>
    /// Seconds that ShowHP waits after each gauge change, whether it snaps or slides.
    /// </summary>
    public float HPAnimationDur = 0.5f;
    public float GetCharacterCurveLen = 1.0f;
    public float GetCharacterEffectTime = 0.8f;
	public float GetCharacterUpHeight = 200.0f;
    public Color FriendCurrentSkillUserColor = Color.white;

    public float UltiGuageAnimDur = 1.0f;

    /// <summary>
    /// The weak reference does not keep this object alive; Instance reads its Target, which is null
    /// until Awake has run.
    /// </summary>
    static System.WeakReference s_Instance = new System.WeakReference(null);
    void Awake()
    {
        // Singleton Rule
        s_Instance.Target = this;
    }

    public static TGBattleConst Instance
    {
        get
        {
            return (TGBattleConst)s_Instance.Target;
        }
    }
}
