/*
 * Opens a URL by calling the static Launch method on the game's Android main activity, passing the
 * current Unity activity and a day-check flag. Awake registers the component as the weakly held
 * Instance, which is null until then.
 */
using System;
using UnityEngine;

public class TGWebPageHandler : MonoBehaviour
{
    static WeakReference s_Instance = new WeakReference(null);
    
    void Awake()
    {
        s_Instance.Target = this;
    }
    
    public void OpenUrl(string url, bool showDayCheck)
    {
        AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = player.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaClass androidCls = new AndroidJavaClass("com.torvatra.games.kamihora.TGMainActivity");
        androidCls.CallStatic("Launch", currentActivity, url, showDayCheck);
    }
    
    public static TGWebPageHandler Instance
    {
        get
        {
            return (TGWebPageHandler)s_Instance.Target;
        }
    }
}
