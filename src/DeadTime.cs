/*
 * Destroys its game object deadTime seconds after Start, or as soon as the component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DeadTime : MonoBehaviour
{
    public float deadTime;
    public bool UseRealTime;

    private IEnumerator Start()
    {
        if (UseRealTime)
        {
            // With UseRealTime set, the wait is deadTime times Time.timeScale.
            yield return TGUtil.GetWaitForSeconds(deadTime * Time.timeScale);
        }
        else
        {
            yield return TGUtil.GetWaitForSeconds(deadTime);
        }
        Destroy(gameObject);
    }

    private void OnDisable()
    {
        Destroy(gameObject);
    }
}
