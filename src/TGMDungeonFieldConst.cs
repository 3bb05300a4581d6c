/*
 * Holds tunable dungeon-field movement and placement values, reachable through a static Instance
 * that is set in Awake.
 */
using System;
using UnityEngine;

public class TGMDungeonFieldConst : MonoBehaviour
{
    public Vector3 CharacterScale;
    public Vector3 CharacterOffset;
    public float MoveScale = 2.0f;
    public float MoveSpeed = 20;
    public float TabNodeRadius = 10;
    
    /// <summary>
    /// Held as a weak reference. The last component to run Awake is the one Instance returns.
    /// </summary>
    private static WeakReference s_Instance = new WeakReference(null);
    private void Awake()
    {
        s_Instance.Target = this;
    }

    public static TGMDungeonFieldConst Instance
    {
        get
        {
            return (TGMDungeonFieldConst)s_Instance.Target;
        }
    }
}
