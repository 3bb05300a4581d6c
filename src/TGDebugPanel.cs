/*
 * An empty component, listed under "TG/Common/TGDebugPanel" in the component menu.
 */
using UnityEngine;

[AddComponentMenu("TG/Common/TGDebugPanel")]
public class TGDebugPanel : MonoBehaviour
{    

}
