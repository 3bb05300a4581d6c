/*
 * Each frame after updates, moves this object to PositionTarget's position and turns it to look at
 * target plus offset.
 */
using UnityEngine;

public class TGGachaTargetCamera : MonoBehaviour
{

    public Transform target;
    public Transform PositionTarget;
    public Vector3 offset = new Vector3(0f, 0f, 0f);

    // Update is called once per frame
    void LateUpdate()
    {
        transform.position = PositionTarget.transform.position;
        transform.LookAt(target.position + offset);
    }
}
