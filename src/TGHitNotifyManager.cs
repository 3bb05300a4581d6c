/*
 * Exposes the most recently awakened instance through a weak static reference; Instance is null
 * until then.
 */
using System;
using UnityEngine;

public class TGHitNotifyManager : MonoBehaviour
{
    void Awake()
    {
        s_Instance.Target = this;
    }

    public static TGHitNotifyManager Instance
    {
        get
        {
            return s_Instance.Target as TGHitNotifyManager;
        }
    }

    protected static WeakReference s_Instance = new WeakReference(null);
}
