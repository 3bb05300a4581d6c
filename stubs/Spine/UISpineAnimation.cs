// Stands in for UISpineAnimation, the NGUI-side component that puts a Spine skeleton into the
// interface's draw order at its depth. Nothing is drawn here: the depth is kept, and marking it
// changed has nothing to redraw.
using UnityEngine;

public class UISpineAnimation : MonoBehaviour
{
	public int depth;

	public void MarkAsChanged()
	{
	}
}
