/*
 * A component type with no members beyond MonoBehaviour.
 */
using UnityEngine;

public class TGMeshBatchingHelper : MonoBehaviour
{
}
