/*
 * Calls DontDestroyOnLoad in Awake so its GameObject survives scene loads.
 */
using UnityEngine;

public class TGDontDestroyOnLoad : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(this);
    }
}
