/*
 * Scene component that runs in edit mode too and links to the next node, forming a chain.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TGEventNode : MonoBehaviour
{
	public TGEventNode NextNode;
}
