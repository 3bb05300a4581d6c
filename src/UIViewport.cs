/*
 * Fits this camera to the screen rectangle between two marker transforms. Each LateUpdate projects
 * them through sourceCamera, turns the pixel box into a 0–1 viewport rect, and scales
 * orthographicSize by the rect height. The camera is turned off while topLeft is inactive, and
 * left untouched if either marker is unset.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
  public Camera sourceCamera;
  public Transform topLeft;
  public Transform bottomRight;
  public float fullSize = 1f;

  private Camera mCam;

  private void Start()
  {
    mCam = GetComponent<Camera>();
    if (sourceCamera == null)
      sourceCamera = Camera.main;
  }

  private void LateUpdate()
  {
    if ((bool) ((Object) topLeft) && (bool) ((Object) bottomRight))
    {
      if (topLeft.gameObject.activeInHierarchy)
      {
        Vector3 screenPoint1 = this.sourceCamera.WorldToScreenPoint(this.topLeft.position);
        Vector3 screenPoint2 = this.sourceCamera.WorldToScreenPoint(this.bottomRight.position);
        // Example: on a 1000×500 screen, topLeft at (100,400) and bottomRight at (300,300) give
        // rect (0.1, 0.6, 0.2, 0.2). With fullSize 1, orthographicSize becomes 0.2.
        Rect rect = new Rect(screenPoint1.x / (float) Screen.width, screenPoint2.y / (float) Screen.height, (screenPoint2.x - screenPoint1.x) / (float) Screen.width, (screenPoint1.y - screenPoint2.y) / (float) Screen.height);
        float num = this.fullSize * rect.height;
        if (rect != this.mCam.rect)
          this.mCam.rect = rect;
        if ((double) this.mCam.orthographicSize != (double) num)
          this.mCam.orthographicSize = num;
        this.mCam.enabled = true;
      }
      else
        this.mCam.enabled = false;
    }
  }
}
