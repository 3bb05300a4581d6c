/*
 * Turns NGUI press and drag events on a collider into camera and construction input. OnPress
 * forwards single-touch presses to TGDraggableCamera and reports releases on empty ground to the
 * town system. While a building is held, it switches the select-collider layer off in UICamera's
 * receive mask. OnDrag sends each drag to one of three handlers: moving the held building in
 * construct mode, raid panning, or normal panning, which also refreshes the placement UI of a
 * building being placed. Every drag ends in HandleZoom, which turns a two-finger pinch into zoom,
 * and isDrag and isBuilding carry state from press through drags to release.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
[AddComponentMenu("TG/Drag Camera Object")]
public class TGDragCameraObject : MonoBehaviour
{
	/// <summary>
	/// Set by any drag and cleared on release, so a release after movement is not reported as an
	/// empty click.
	/// </summary>
	bool isDrag = false;    
	/// <summary>
	/// True from a press on a building until release; it lets later drags move the building and
	/// tells release to restore the receive mask.
	/// </summary>
	bool isBuilding = false;
	void OnPress( bool isPressed )
	{
		// Presses during multi-touch are ignored entirely, including the release bookkeeping
		// below.
		if (UICamera.CountInputSources() == 1)
		{
	    	if (enabled && NGUITools.GetActive(gameObject) && TGDraggableCamera.Instance != null)
	        {
                TGDraggableCamera.Instance.Press( isPressed );
	        }

            if (TGHolyTownSystem.Instance)
            {
                if (TGHolyTownSystem.Instance.IsConstructMode == TGHolyTownSystem.ConstructMODE.Normal)
                {
                    if (!isPressed && !isDrag)
                    {
                        // Passes when either the object or its root lacks a building component and
                        // the object is no character; a plain ground collider qualifies.
                        if ((transform.GetComponent<TGHolyTownBuilding>() == null
                        || transform.root.GetComponent<TGHolyTownBuilding>() == null) && transform.GetComponent<TGHTCharacter>() == null)
                        {
                            TGHolyTownSystem.Instance.EmptyClick();
                        }
                    }
                }
            }

            if (TGHolyTownSystem.Instance)
            {
                if (isPressed)
                {
                    // A hit counts as a building if the object itself has the component, or its
                    // root does and is the building currently being placed.
                    isBuilding = (transform.GetComponent<TGHolyTownBuilding>() != null) ||
                        (transform.root.GetComponent<TGHolyTownBuilding>() != null && transform.root.gameObject == TGHolyTownSystem.Instance.CurrentBuildingObject);

                    if (isBuilding)
                    {
                        // Excluding the select layer while a building is held keeps those
                        // colliders from taking events during the drag; release switches the layer
                        // back on.
                        UICamera.ToggleReceiveMask(false, TGGlobal.HolyTownSelectColliderLayerMask);
                    }
                }
                else
                {
                    if (isBuilding)
                    {
                        UICamera.ToggleReceiveMask(true, TGGlobal.HolyTownSelectColliderLayerMask);
                    }
                    isBuilding = false;
                    isDrag = false;
                }
            }


	        }
	}

    void OnDrag( Vector2 delta )
    {   
        isDrag = true;

        // Scales the raw delta once; the construct and raid branches use this scaled value.
        delta *= TGGlobal.DefaultScreenPerScreen;

        #region HolyTown Construct
        if (TGHolyTownSystem.Instance && TGHolyTownSystem.Instance.IsConstructMode != TGHolyTownSystem.ConstructMODE.Normal && isBuilding )
        {
            // The building only moves while the pointer is over the object named HT_Ground.
            if (UICamera.hoveredObject.name.Equals("HT_Ground"))
            {
                TGHolyTownSystem.Instance.Drag(delta);
            }
        }
        #endregion
        #region Raid

        else if (TGRaid.raidInstance != null && !TGRaidManager.Instance.IsGetRaidEnd)
        {
            OnRaidDrag(delta);
        }
        #endregion
        else if ( UICamera.CountInputSources() == 1 )
        {
            // With exactly one input source this is 0, so only events with currentTouchID 0 pass,
            // and the average below equals that touch's scaled delta.
            int lastTouchID = UICamera.CountInputSources()-1;
            if( UICamera.currentTouchID == lastTouchID )
            {
                Vector2 finalDelta = UICamera.GetTouch(0).delta * TGGlobal.DefaultScreenPerScreen;
                for( int i=1; i < UICamera.CountInputSources(); i++ )
                {
                    finalDelta += UICamera.GetTouch(i).delta * TGGlobal.DefaultScreenPerScreen;
                }
                finalDelta /= UICamera.CountInputSources();

                if (enabled && NGUITools.GetActive(gameObject) && TGDraggableCamera.Instance != null)
                {
                    TGDraggableCamera.Instance.Drag(finalDelta);
                    if (TGHolyTownSystem.Instance!=null && TGHolyTownSystem.Instance.CurrentBuildingObject!=null)
                    {
                        Vector3 pos = TGHolyTownSystem.Instance.CurrentBuildingObject.transform.position;
                        Bounds bound = new Bounds(Vector3.zero, Vector3.zero);

                        Renderer[] renders = TGHolyTownSystem.Instance.RelRenderers;
                        Bounds RelBound = TGHolyTownSystem.Instance.RelBound;
                        for (int i = 0; i < renders.Length; i++)
                        {
                            for (int j = 0; j < renders[i].materials.Length; j++)
                            {
                                if (renders[i].materials[j].HasProperty("_BoundArea"))
                                {
                                    // Each material that has _BoundArea receives the building's x
                                    // and y plus the reciprocals of RelBound's x and y sizes.
                                    renders[i].materials[j].SetVector("_BoundArea", new Vector4(pos.x, pos.y, 1 / RelBound.size.x, 1 / RelBound.size.y));
                                }
                            }
                            // bound starts at the origin with zero size, so the encapsulated box
                            // also spans the world origin.
                            bound.Encapsulate(renders[i].bounds);
                        }
                        // Lifts the anchor by the combined renderer height so the confirm UI sits
                        // above the building.
                        pos = pos + Vector3.up * bound.size.y;
                        TGHolyTownUI.Instance.ConsConfirmUI.transform.localPosition = TGUtil.GetPosInScreen(pos);

                        Quaternion rot = TGHolyTownSystem.Instance.CurrentBuildingObject.transform.localRotation;
                        // Quarter-turn index of the yaw: 0° gives 0, 90° gives 1, 270° gives 3.
                        int rotDir = Mathf.RoundToInt((rot.eulerAngles.y % 360) / 90);
                        int[] pos2 = TGHolyTownSystem.Instance.GetBuildingGridPos(pos, TGHolyTownSystem.Instance.CurBuildingInfo, rotDir);

                        // Placement is checked at the grid cell found for the lifted position.
                        bool canBuild = TGHolyTownManager.Instance.IsCanConstruct(pos2[0], pos2[1], TGHolyTownSystem.Instance.CurBuildingInfo, rotDir);
                        TGHolyTownUI.Instance.UpdateConsConfirmUI(TGHolyTownSystem.Instance.CurBuildingInfo, TGHolyTownSystem.Instance.CurrentBuildingObject.transform.position + Vector3.up * bound.size.y, TGHolyTownSystem.Instance.CurrentBuildingObject, bound, canBuild);
                    }
                }
            }
        }

        // Runs on every drag, whichever branch was taken.
        HandleZoom();
    }

    void OnRaidDrag(Vector2 delta)
    {
        if (TGDraggableCamera.Instance == null) return;

        float applyRate = 0 ;
        // Truncates the rig's yaw to a quarter turn: anything from 0° to just under 90° gives 0,
        // and 90° gives 1.
        int curRotIndex = (int)(TGDraggableCamera.Instance.mTrans.parent.localRotation.eulerAngles.y / 90);
        if (curRotIndex == 0 || curRotIndex == 2)
        {
            applyRate = curRotIndex == 0 ? 1 : -1;
        }
        else
        {
            // At 90° or 270° the screen axes are swapped; for example, delta (10, 4) becomes
            // (7.08, -5.6) before the sign and scale below.
            float x = -delta.x;
            float y = delta.y;
            delta.x = y * 1.77f;
            delta.y = x * 0.56f;
			applyRate = curRotIndex == 1 ? -1 : 1;
        }

		// OnDrag already multiplied delta by DefaultScreenPerScreen, so raid drags get this factor
		// twice, along with the direction sign and 0.7.
		delta *= TGGlobal.DefaultScreenPerScreen * applyRate * 0.7f;

        TGDraggableCamera.Instance.Drag(delta);
    }

    void HandleZoom()
    {
		// A pinch is read only with exactly two input sources, a case that OnDrag's one-source
		// camera pan never handles.
		if (UICamera.CountInputSources() == 2)
        {
			UICamera.MouseOrTouch touch_0 = UICamera.GetTouch(0);
			UICamera.MouseOrTouch touch_1 = UICamera.GetTouch(1);

            if (touch_0 == null || touch_1 == null) return;

            Vector2 touch0Position = touch_0.pos;
            Vector2 touch1Position = touch_1.pos;
            Vector2 touch0Delta = touch_0.delta;
            Vector2 touch1Delta = touch_1.delta;

            if (enabled && NGUITools.GetActive(gameObject) && TGDraggableCamera.Instance != null)
            {
                Vector2 previousDistanceVector = touch0Position - touch1Position;

                Vector2 currentTouch0Position = touch0Position - touch0Delta;
                Vector2 currentTouch1Position = touch1Position - touch1Delta;

                Vector2 currentDistanceVector = currentTouch0Position - currentTouch1Position;

                // The currentTouch positions subtract the latest delta, so they are where the
                // fingers were one step earlier. Spreading the fingers from 100 to 120 px apart on
                // a 1000 px wide screen gives (100-120)*10/1000 = -0.2, which calls Zoom(-1).
                float difference = (currentDistanceVector.magnitude - previousDistanceVector.magnitude) * 10 / Screen.width;

                TGDraggableCamera.Instance.Zoom(difference * 5);

                if (TGHolyTownSystem.Instance)
                {
                    TGHolyTownSystem.Instance.OnZoom();
                }

            }
        }

    }
}
