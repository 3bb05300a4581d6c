/*
 * Places a renderer's material in the render queue relative to NGUI. With ForceSetQueue,
 * DepthOffset is used at once as the absolute queue. Otherwise a coroutine waits three frame ends
 * and then sets the queue to the highest finalRenderQueue among the parent UIPanel's draw calls
 * plus DepthOffset. It falls back to DepthOffset alone when there is no panel, no draw call or no
 * material. This runs again on every enable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TGRenderOnUIDepthHelper : MonoBehaviour
{
	public int DepthOffset;
	public bool ForceSetQueue;
	
	Renderer mRenderer;

	void OnEnable()
	{
		 mRenderer= GetComponent<Renderer>();

		if( ForceSetQueue)
		{
            mRenderer.material.renderQueue = DepthOffset;
        }
		else
			StartCoroutine (ResetDepth ());
	}

	#region Models

	IEnumerator ResetDepth()
	{		
		// The queue is computed only after three frame ends, so draw calls the panel creates in
		// that time are counted.
		yield return TGUtil.WaitForEndOfFrame;
		yield return TGUtil.WaitForEndOfFrame;
		yield return TGUtil.WaitForEndOfFrame;
		
		if(mRenderer==null)
			yield break;

        if (GetComponent<Renderer>() && GetComponent<Renderer>().material && GetComponentInParent<UIPanel>())
		{
            // Example: draw calls at 3000 and 3005 with a DepthOffset of 2 give a queue of 3007.
            int lastDepth = int.MinValue;

            List<UIDrawCall> tempDList = GetComponentInParent<UIPanel>().drawCalls;
            
            if(tempDList.Count == 0)
			{
                GetComponent<Renderer>().material.renderQueue = DepthOffset;
				yield break;
            }
			
			for (int i = 0; i < tempDList.Count; i++)
            {
                if (lastDepth < tempDList[i].finalRenderQueue)
                    lastDepth = tempDList[i].finalRenderQueue;
            }            
            mRenderer.material.renderQueue = lastDepth + DepthOffset;
        }
        else
		{
            mRenderer.material.renderQueue = DepthOffset;
        }
	}

	#endregion
}
