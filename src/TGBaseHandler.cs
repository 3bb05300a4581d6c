/*
 * Base for self-registering handler components: Awake stores the component in a static weak
 * reference, one slot per T, then calls the overridable Init; Instance casts that reference to T,
 * and Type returns the overridable GetAccessType.
 */
using System;
using UnityEngine;

public class TGBaseHandler<T> : MonoBehaviour
{
    public enum AccessType
    {
        None = 0,
        TORVATRA,
        Twitter,
        Facebook,
    }
    
    public AccessType Type
    {
        get
        {
            return GetAccessType();
        }
    }

    static WeakReference s_Instance = new WeakReference(null);
    
    void Awake()
    {
        s_Instance.Target = this;
        Init();
    }

    protected virtual void Init()
    {
        
    }

    protected virtual AccessType GetAccessType()
    {
        return AccessType.None;
    }
    
    public static T Instance
    {
        get
        {
            return (T)s_Instance.Target;
        }
    }
}
