/*
 * Calls PostRenderCallback, when one is set, after this camera finishes rendering.
 */
using UnityEngine;

public class TGCameraCallbackHandler : MonoBehaviour {

    public delegate void PostRender();
    public PostRender PostRenderCallback = null;

    void OnPostRender()
    {
        if (PostRenderCallback != null) PostRenderCallback();
    }

}
