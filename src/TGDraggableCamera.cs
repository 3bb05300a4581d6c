/*
 * Moves a camera rig across the horizontal plane and zooms the camera along its local z axis. The
 * component sits on the camera, and Awake stores the camera and its parent. Drags move that
 * parent, which is then held inside CameraMoveBound (or a fixed local range during a raid) and
 * pushed off colliders in the camera layer mask. Zoom clamps the camera's local z per mode,
 * rescales dragScale from the new distance and saves the value. A follow mode steers the rig
 * toward DestPos either at once or with a TweenPosition, and any press or drag cancels it.
 */
using UnityEngine;
using System;

[AddComponentMenu( "TG/Draggable Camera" )]
public class TGDraggableCamera : MonoBehaviour {

    public float FollowCharDur;

    #region Member Val

    /// <summary>
    /// Weak reference to the last component whose OnEnable ran; Instance reads it without keeping
    /// the component alive.
    /// </summary>
    static System.WeakReference s_Instance = new System.WeakReference(null);

    /// <summary>
    /// World-space area that the rig's x and z must stay within; its center y is also the height
    /// the rig is placed at.
    /// </summary>
    [NonSerialized, HideInInspector]
    Bounds CameraMoveBound;

    /// <summary>
    /// Sum of the scaled drag lengths since the last press or enable.
    /// </summary>
    [NonSerialized, HideInInspector]
    public float TotalScroll;

    public Camera mCam;
    [HideInInspector]
    public Transform mTrans;

    /// <summary>
    /// mPressed mirrors the last Press call; NeedFollowCharacter lets SetDestPos steer the rig
    /// toward DestPos.
    /// </summary>
    bool mPressed, NeedFollowCharacter;

    Vector3 DestPos;

    TweenPosition CameraTweener;

    /// <summary>
    /// Per-axis factor from screen delta to world motion; ResetScale overwrites it from the zoom
    /// distance.
    /// </summary>
    public Vector2 dragScale = new Vector2(0.1f, 0.1f);

    /// <summary>
    /// Cleared by SetBounds when the bound is too narrow; while false, drags and position requests
    /// are ignored and no clamping happens.
    /// </summary>
    [NonSerialized, HideInInspector]
    public bool DragEnable = true;

    #endregion
    #region Properties

    public bool Dragging
    {
        get { return mPressed; }
        // The setter can only clear the pressed flag; assigning true does nothing.
        set { if (!value) mPressed = false; }
    }

    void Awake ()
    {
        mCam = GetComponent<Camera>();
        // mTrans is the parent rig, not the camera's own transform, and all panning moves this
        // parent.
        mTrans = transform.parent;
    }

    /// <summary>
    /// Transform is updated on demand. You should not attempt to set it directly.
    /// </summary>

    public Transform Trans { get { return mTrans; } }

    #endregion
    #region Methods

    void Start()
    {
        ResetScale();
        TotalScroll = 0;
    }

	void ResetScale()
	{
		// Scales with distance: local z of -110 gives 0.05 and -220 gives 0.1, so panning speed
		// keeps pace with zoom.
		dragScale.x = mCam.transform.localPosition.z / -110f * 0.05f;
		dragScale.y = mCam.transform.localPosition.z / -110f * 0.05f;
    }

    public void SetBounds( Bounds bound )
    {
        CameraMoveBound = bound;

        // A bound 0.1 units wide or less disables dragging, but the rig is still centered on it.
        if ( bound.size.x > 0.1f )
        {
            DragEnable = true;
            CameraMoveBound = bound;
            ForceSetPos( bound.center, true );
        }
        else
        {
            ForceSetPos( bound.center, true );
            DragEnable = false;
        }

        // Zoom(0) reapplies the zoom clamp and constrains the rig to the new bound.
        Zoom(0);
    }

    public void SetNeedFollow( bool InNeedFollowCharacter )
    {
    }

    public void ForceSetPos( Vector3 position, bool CallFromSetBounds = false )
    {
        // Unless called from SetBounds, this does nothing while dragging is disabled.
        if ( CallFromSetBounds == false && DragEnable == false)
            return;

        position = CalculateConstrain( position );
        position.y = CameraMoveBound.center.y;

        mTrans.gameObject.transform.position = position;

        // Placing the rig cancels any drag and stops a running tween, so neither can pull it back.
        Dragging = false;

        if (CameraTweener)
            CameraTweener.enabled = false;
    }

    public void ForceSetDestPos( bool CallFromSetBounds = false )
    {
        if ( CallFromSetBounds == false && DragEnable == false)
            return;

        mTrans.localPosition = CalculateConstrain( DestPos );
    }

    /// <summary>
    /// Scroll the object by the specified amount.
    /// </summary>
    public void SetDestPos( Vector3 position )
    {
        if ( enabled == false )
            return;

        if ( DragEnable == false )
            return;

        // Requests are dropped while TGEventManager reports that an event is playing.
        if ( TGEventManager.Instance.NowEventPlaying == true )
            return;

        DestPos = position;

        if ( Dragging == false && NeedFollowCharacter == true )
        {
            if (CameraTweener)
            {
                CameraTweener.enabled = true;
                CameraTweener.worldSpace = true;
            }

            // A zero duration places the rig at once; otherwise a TweenPosition on the rig moves
            // it there over FollowCharDur seconds.
            if (FollowCharDur == 0f)
            {
                Vector3 pos = CalculateConstrain(position);
                pos.y = CameraMoveBound.center.y;
				mTrans.position = pos;
            }
            else
			{
				Vector3 pos = CalculateConstrain( position );
				pos.y = CameraMoveBound.center.y;
				CameraTweener = TweenPosition.Begin( mTrans.gameObject , FollowCharDur, pos );
            }
        }
        else
        {
            if (CameraTweener == null)
                CameraTweener = transform.parent.gameObject.GetComponent<TweenPosition>();

            if (CameraTweener)
                CameraTweener.enabled = false;

            // Outside follow mode, the clamped target is only stored.
            DestPos = CalculateConstrain( position );
        }
    }

    /// <summary>
    /// Calculate the constraint.
    /// </summary>

    public Vector3 CalculateConstrain( Vector3 position )
    {
        if ( DragEnable == false )
            return position;

        // A zero-size rect at the position's x and z is tested against the bound's x and z extent;
        // the Rect's y stands for world z.
        Rect CameraRect = new Rect( position.x, position.z, 0, 0 );
        Rect BounderRect = new Rect( CameraMoveBound.min.x, CameraMoveBound.min.z, CameraMoveBound.size.x, CameraMoveBound.size.z );
        Vector3 Offset = GetConstOffset(ref CameraRect, ref BounderRect );
        position += Offset;

        position.y = CameraMoveBound.center.y;

        // The second offset uses the rect at the corrected position, so it is zero once the
        // position lies inside the bound.
        CameraRect = new Rect( position.x, position.z, 0, 0 );
        Offset = GetConstOffset( ref CameraRect, ref BounderRect );

        return position + Offset;
    }

    /// <summary>
    /// Calculate the constrain offset.
    /// </summary>
    Vector3 CalculateConstrainOffset()
    {
        if ( DragEnable == false )
            return Vector3.zero;

        Rect CameraRect = new Rect( mTrans.position.x, mTrans.position.z, 0, 0 );
        Rect BounderRect = new Rect( CameraMoveBound.min.x, CameraMoveBound.min.z, CameraMoveBound.size.x, CameraMoveBound.size.z );

        return GetConstOffset(ref CameraRect, ref BounderRect );
    }

    /// <summary>
    /// Returns the shift that brings camRect's edges within BoundRect on x and z; a rect wider than
    /// the bound on an axis gets no shift there. For example, a bound with x from -10 to 10 and a
    /// point at x = 14 gives an offset of -4.
    /// </summary>
    Vector3 GetConstOffset( ref Rect camRect, ref Rect BoundRect )
    {
        Vector3 Offset = Vector3.zero;

        //X축 좌우 영역 제한
        if( camRect.xMin < BoundRect.xMin && camRect.xMax > BoundRect.xMax )
        {
            Offset.x = 0;
        }
        else if( camRect.xMin < BoundRect.xMin )
        {
            Offset.x = BoundRect.xMin - camRect.xMin;
        }
        else if( camRect.xMax > BoundRect.xMax )
        {
            Offset.x = BoundRect.xMax - camRect.xMax;
        }

        //Z축 상하 영역 제한
        if ( camRect.yMin < BoundRect.yMin && camRect.yMax > BoundRect.yMax )
        {
            Offset.z = 0;
        }
        else if ( camRect.yMin < BoundRect.yMin )
        {
            Offset.z = BoundRect.yMin - camRect.yMin;
        }
        else if ( camRect.yMax > BoundRect.yMax )
        {
            Offset.z = BoundRect.yMax - camRect.yMax;
        }

        return Offset;
    }

    void RaidConstrainToBounds()
    {
        // Raid panning uses a fixed local box: x in [-20, 20] and z in [0, 40].
        float moveRange = 20f;

        if ( mTrans.localPosition.x < -moveRange )
        {
            mTrans.localPosition = new Vector3 (-moveRange,mTrans.localPosition.y,mTrans.localPosition.z);
        }
        if ( mTrans.localPosition.x > moveRange )
        {
            mTrans.localPosition = new Vector3 (moveRange, mTrans.localPosition.y, mTrans.localPosition.z);
        }
        if ( mTrans.localPosition.z > moveRange+20f )
        {
            mTrans.localPosition = new Vector3 (mTrans.localPosition.x, mTrans.localPosition.y, moveRange+20f );
        }
        if ( mTrans.localPosition.z < -moveRange+20f )
        {
            mTrans.localPosition = new Vector3 (mTrans.localPosition.x, mTrans.localPosition.y,-moveRange +20f);
        }
    }

    /// <summary>
    /// Always returns true; the work is the side effect on the rig.
    /// </summary>
    public bool ConstrainToBounds()
    {
        if(DragEnable == false)
            return true;

        if ( mTrans != null)
        {
            Vector3 offset = CalculateConstrainOffset();

            if ( offset.sqrMagnitude > 0.0f)
            {
                // offset becomes the corrected rig position, with y reset to the bound's center
                // height.
                offset += mTrans.position;
                offset.y = CameraMoveBound.center.y;
                mTrans.position = offset;
            }


            // Should we ensure that this object is not underground?
            float y = mCam.transform.localPosition.magnitude;

            Vector3 camPos = mTrans.transform.position;
            camPos.y = mCam.transform.position.y;
            // camPos is the rig's x and z at the camera's height, so the ray runs horizontally
            // from above or below the rig toward the camera.
            Vector3 camDir = mCam.transform.position - camPos;
            if (Physics.Raycast(	camPos, 
			                   	camDir.normalized, 
			                   	out TGGlobal.HitInfo, 
			                   	camDir.magnitude, 
			                   	TGGlobal.CameraColliderLayerMask) )
            {
                // Terrain was hit -- make sure we're above it
                offset = TGGlobal.HitInfo.point - mCam.transform.position;
                // Only the horizontal shift is applied, so the camera's x and z land on the hit
                // point.
                offset.y = 0f;
                mTrans.transform.position += offset;
            }
        }

        return true;
    }

    void CheckNeedSetDestPos()
    {
        // Re-issues the stored target once the pointer is up and follow mode is active.
        if (!mPressed && NeedFollowCharacter)
            SetDestPos(DestPos);
    }

    /// <summary>
    /// Manually start the dragging process.
    /// </summary>
    public void Press ( bool isPressed )
    {
        if ( enabled == false )
            return;

        // mPressed is updated before the follow check, so a release can resume following but a
        // press cannot.
        mPressed = isPressed;

        CheckNeedSetDestPos();

        if (isPressed)
        {
            // A new press cancels following and starts TotalScroll from zero.
            NeedFollowCharacter = false;
            TotalScroll = 0;
        }
    }

    /// <summary>
    /// Manually drag the panel by the specified amount.
    /// </summary>

    public void Drag(Vector2 delta)
    {
        if (DragEnable == false)
            return;

        if (enabled == false)
            return;

        if ( CameraTweener )
            CameraTweener.enabled = false;

        NeedFollowCharacter = false;

        // BasedOnDelta makes NGUI judge from how far the touch travelled whether its release still
        // counts as a click.
        UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

        // Negated so the view moves against the finger.
        Vector2 realTimeDelta =Vector2.Scale(delta, -dragScale);
        TotalScroll += realTimeDelta.magnitude;

        Vector3 camForward = mTrans.forward;
        camForward.y = 0;
        camForward.Normalize();

        // Crossing the flattened forward with down gives the rig's right; forward (0,0,1) yields
        // (1,0,0).
        Vector3 camRight = Vector3.Cross(camForward, new Vector3(0, -1, 0));
        camRight.Normalize();

        // Forward motion counts double compared with sideways motion.
        mTrans.localPosition += realTimeDelta.x * camRight + realTimeDelta.y * camForward * 2f;
        
        if (TGRaid.raidInstance != null)
        {
            RaidConstrainToBounds();
        }
        else
        {
            ConstrainToBounds();
        }


    }

	public void Zoom(float delta)
	{
		if (enabled == false)
			return;

		Vector3 camPos = mCam.transform.localPosition;

		if (TGHolyTownSystem.Instance)
		{
			// Town mode uses its own minimum with the general maximum; because delta is
			// subtracted, a positive delta lowers local z.
			camPos.z = Mathf.Clamp(mCam.transform.localPosition.z - delta, TGGlobal.PerspectiveHolyTownZoomSizeMin, TGGlobal.PerspectiveZoomSizeMax);
		}
		else if (TGRaid.raidInstance)
		{
			camPos.z = Mathf.Clamp(mCam.transform.localPosition.z - delta, TGGlobal.PerspectiveRaidZoomSizeMin, TGGlobal.PerspectiveRaidZoomSizeMax);
		}
		else
		{
			camPos.z = Mathf.Clamp(mCam.transform.localPosition.z - delta, TGGlobal.PerspectiveZoomSizeMin, TGGlobal.PerspectiveZoomSizeMax);
		}
		
		mCam.transform.localPosition = camPos;
		// dragScale follows the new distance before the rig is constrained.
		ResetScale();

        if (TGRaid.raidInstance == null)
        {
            ConstrainToBounds();
        }

        TGSceneManager.Instance.ZoomValue = mCam.transform.localPosition.z;
        // Every call writes and saves the zoom, including the Zoom(0) made by SetBounds.
        PlayerPrefs.SetFloat("ZoomValue", mCam.transform.localPosition.z);
        PlayerPrefs.Save();
    }

    void Update()
    {
        // FollowCharDur counts down to 0 each frame, so follow tweens get shorter and then become
        // instant.
        if (FollowCharDur > 0)
        {
            FollowCharDur -= Time.deltaTime;
            if ( FollowCharDur < 0 )
                FollowCharDur = 0;
        }

        if ( !mPressed && NeedFollowCharacter)
            CheckNeedSetDestPos();

        if (mPressed)
            NeedFollowCharacter = false;
    }

    void OnEnable () 
    { 
        // The most recently enabled component becomes Instance.
        s_Instance.Target = this;

        ResetScale();
        TotalScroll = 0;
    }

    public static Bounds CalcBoundsAndSetDragObject( Collider[] colliders )
    {
        Bounds b = new Bounds();

        for ( int i = 0; i < colliders.Length; i++ )
        {
            Collider c = colliders[i];

            // Only colliders on ScrollAreaLayer shape the bound.
            if ( colliders[i].gameObject.layer != TGGlobal.ScrollAreaLayer )
                continue;

            // A new Bounds sits at the origin, so while its center is zero the collider's center
            // is copied in before growing; otherwise the origin would stay inside. With no
            // scroll-area colliders, the result has zero size, which SetBounds treats as no
            // dragging.
            if ( b.center == Vector3.zero )
                b.center = c.bounds.center;

            b.Encapsulate( c.bounds );
        }

        // Every collider outside CameraColliderLayer, scroll-area or not, gets a
        // TGDragCameraObject so that it relays input to the camera.
        for ( int i = 0; i < colliders.Length; i++ )
        {
			if (colliders[i].gameObject.layer == TGGlobal.CameraColliderLayer)
				continue;
			
            Collider c = colliders[i];

            if ( c.gameObject.GetComponent<TGDragCameraObject>() == null )
                c.gameObject.AddComponent<TGDragCameraObject>();
        }
        return b;
    }

    public static TGDraggableCamera Instance
    {
		get
		{
	        return s_Instance.Target as TGDraggableCamera;
		}
    }
    #endregion
}
