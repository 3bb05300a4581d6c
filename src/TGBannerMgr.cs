using UnityEngine;

/// <summary>
/// Component of the top bar's banner area; the top bar looks it up by type and calls nothing on it.
/// </summary>
public class TGBannerMgr : MonoBehaviour
{
}
