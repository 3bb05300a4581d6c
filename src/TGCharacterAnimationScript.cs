/*
 * Holds a root colour, gray by default, and a flag for applying it; setting the colour or calling
 * Play raises the flag, and Stop clears it.
 */
using UnityEngine;

public class TGCharacterAnimationScript : MonoBehaviour
{
    [HideInInspector]
    public bool ApplyRootColor = true;

    Color _RootColor = Color.gray;
    public Color RootColor
    {
        get {return _RootColor;}
        set 
        {
            ApplyRootColor = true;
            _RootColor = value; 
        }
    }

    public void Play()
    {
        ApplyRootColor = true;
    }

    public void Stop()
    {
        ApplyRootColor = false;
    }

    void Update()
    {
    }
}
