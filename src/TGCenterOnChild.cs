using UnityEngine;

/// <summary>
/// Attaching this script to a scroll view will make it snap to the nearest object
/// within the scroll view's children based upon the closest proximity to the center.
/// </summary>

public class TGCenterOnChild : UICenterOnChild
{
}
