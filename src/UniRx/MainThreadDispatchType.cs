/*
 * Six dispatch timings numbered 0 to 5; AfterUpdate, the last one, is marked Obsolete.
 */
using UniRx.InternalUtil;
using System;
using UnityEngine;

namespace UniRx
{
    public enum MainThreadDispatchType
    {
        Update,
        FixedUpdate,
        EndOfFrame,
        GameObjectUpdate,
        LateUpdate,
        [Obsolete]
        AfterUpdate
    }
}
