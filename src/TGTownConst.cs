/*
 * Holds scene-wide town tuning values: character offset, zoom and effect curves, movement speed,
 * camera offsets and timings. Other code reads them through the static Instance.
 */
using UnityEngine;

public class TGTownConst : MonoBehaviour
{
    /// <summary>
    /// Instance is null until a TGTownConst runs Awake, and the last one to wake replaces earlier
    /// ones.
    /// </summary>
    static System.WeakReference s_Instance = new System.WeakReference( null );

    void Awake()
    {
        s_Instance.Target = this;
    }

    public static TGTownConst Instance
    {
        get { return (TGTownConst)s_Instance.Target; }
    }

    public Vector3 CharacterScale;
    public Vector3 CharacterOffset;

    public AnimationCurve ZoomInCurve;
    public AnimationCurve ZoomOutCurve;
    public AnimationCurve ExteriorEffectEnterCurve;
    public AnimationCurve ExteriorEffectLeaveCurve;

    public float MoveScale = 2;
    public float MoveSpeed = 20;
	public float TabNodeRadius = 10.0f;
	public float TownZoomOutSize = 22.0f;
    public float TownZoomInSize = 10.0f;
	public float ZoomOutTime = 0.5f;

    public Vector3 AltarCameraOffset = new Vector3(6, 4, 0);
    public Vector3 AcademyCameraOffset = new Vector3(6, 4, 0);
    public Vector3 MercCampCameraOffset = new Vector3(6, 4, 0);

    public float GetSpiritDuration = 1.0f;
    public float ExteriorEffectTime = 0.5f;
}
