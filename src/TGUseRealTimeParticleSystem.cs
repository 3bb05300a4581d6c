/*
 * A component with no members; adding it gives a GameObject nothing but its type.
 */
using UnityEngine;

public class TGUseRealTimeParticleSystem : MonoBehaviour
{

}
