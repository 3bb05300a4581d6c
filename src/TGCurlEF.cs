/*
 * Each frame while the front's SpringPosition is enabled, pins this object at a fixed position and
 * derives a fold angle from the front's local offset. It then rotates the front, and places and
 * rotates the mask and outer gradient halfway between this object and the front.
 */
using UnityEngine;


public class TGCurlEF : MonoBehaviour
{
    public Transform _Front;
    public Transform _Mask;
    public Transform _GradOutter;
    public Vector3 _Pos = new Vector3(-240, -470, 0) * 0.01f;

    void Update()
    {
        if (_Front.GetComponent<SpringPosition>() != null && _Front.GetComponent<SpringPosition>().enabled == true)
        {
            transform.position = _Pos;
            transform.eulerAngles = Vector3.zero;
            Vector3 pos = _Front.localPosition;
            float angle = Mathf.Atan2(pos.y, pos.x) * 180 / Mathf.PI;
            // Only offsets strictly inside the first quadrant produce a fold; otherwise the pieces
            // keep their last pose.
            if (angle <= 0 || angle >= 90)
                return;
            // For example, an offset at 60 degrees gives -(90 - 60) * 2 = -60; the mask takes
            // half, -30, and the gradient -30 + 80 = 50.
            float applyangle = -(90 - angle) * 2;
            _Front.eulerAngles = new Vector3(0, 0, applyangle);
            _Mask.position = (transform.position + _Front.position) * 0.5f;
            _Mask.eulerAngles = new Vector3(0, 0, applyangle * 0.5f);
            _GradOutter.position = _Mask.position;
            _GradOutter.eulerAngles = new Vector3(0, 0, applyangle * 0.5f + 80);
            transform.position = _Pos;
            transform.eulerAngles = Vector3.zero;
        }
    }
}
