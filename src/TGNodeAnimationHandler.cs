/*
 * Plays or fast-forwards map node animations depending on whether a stage was just cleared. When
 * the static ClearNode flag is set, SetNodeAnimation finds the dungeon field node for the current
 * StageID and plays its NodeInfo animation inside a modal box. Otherwise, every conquered node's
 * animation is jumped to its final frame. CurrentIndex carries the chosen entry from
 * StartAnimation into the ShowModal coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class NodeInfo
{
    [SerializeField]
    private int nodeIndex;

    public int NodeIndex { get { return nodeIndex; } }

    [SerializeField]
    private Animation EventAnimation;

    public bool IsPlaying { get { return EventAnimation != null && EventAnimation.isPlaying; } }

    public void PlayAnimation()
    {
        if (EventAnimation != null)
        {
            EventAnimation.Play();
        }
    }

    /// <summary>
    /// Sets the clip's time to its length and plays, so the animation shows its last frame instead
    /// of running. It stops if no state exists for the clip's name.
    /// </summary>
    public void SetEnd()
    {
        if (EventAnimation != null)
        {
            AnimationState ast = EventAnimation[EventAnimation.clip.name];
            if (ast == null)
            {
                return;
            }
            EventAnimation[EventAnimation.clip.name].time = EventAnimation.clip.length;
            EventAnimation.Play();
        }
    }

}

public class TGNodeAnimationHandler : MonoBehaviour
{
    public static bool ClearNode = false;
    [SerializeField]
    private bool IsBegginingComplete = false;

    [SerializeField]
    private NodeInfo[] NodeInfos;
    private int CurrentIndex;

    public void SetNodeAnimation()
    {
        if (NodeInfos == null || NodeInfos.Length == 0)
        {
            return;
        }

        if (ClearNode == false)
        {
            EndNodeAniamtion();
            return;
        }

        foreach (var Item in TGMDungeonFieldNodeManager.Instance.Nodes.Values)
        {
            if (Item.StageTableData == null)
            {
                continue;
            }
            if (Item.StageTableData.Index == TGMasterLocationInfo.Instance.StageID)
            {
                StartAnimation(Item.nodeIndex);
                break;
            }
        }
    }

    public void EndNodeAniamtion()
    {
        // For each entry, the first field node with stage data and a matching index decides, and
        // only conquered ones are set to their end.
        for (int i = 0; i < NodeInfos.Length; ++i)
        {
            foreach (var Item in TGMDungeonFieldNodeManager.Instance.Nodes.Values)
            {
                if (Item.StageTableData == null)
                {
                    continue;
                }
                if (Item.nodeIndex == NodeInfos[i].NodeIndex)
                {
                    if (Item.IsConquered)
                    {
                        NodeInfos[i].SetEnd();
                    }
                    
                    break;
                }
            }
        }
    }

    private void StartAnimation(int nodeindex)
    {
        for (int i = 0; i < NodeInfos.Length; ++i)
        {
            if (NodeInfos[i].NodeIndex == nodeindex)
            {
                CurrentIndex = i;
                // Stopped by name before restarting, so only one ShowModal runs and a new node
                // replaces any animation in progress.
                StopCoroutine("ShowModal");
                StartCoroutine("ShowModal");
                break;
            }
        }
    }

    /// <summary>
    /// The modal box stays on through the 0.5 s delay and until the animation finishes, checked
    /// once per frame.
    /// </summary>
    IEnumerator ShowModal()
    {
        TGModalBox.OnModalBox();
        yield return TGUtil.GetWaitForSeconds(0.5f);

        NodeInfos[CurrentIndex].PlayAnimation();
        
        while (NodeInfos[CurrentIndex].IsPlaying)
        {
            yield return TGUtil.WaitForEndOfFrame;
        }

        TGModalBox.OffModalBox();
    }
}
