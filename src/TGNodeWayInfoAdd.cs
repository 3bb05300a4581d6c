/*
 * Stores a list of way nodes and a total weight per goal node index in a serialized,
 * inspector-editable dictionary, and looks them up for a TGFieldNode.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class TGNodeWayInfoAdd : DictionaryInInspector
{
    [System.Serializable]
    private class NodeInfoDic : SerializableDictionary<int, TGNodesWeightInfo> { }

    [SerializeField]
    private NodeInfoDic GoalNode = new NodeInfoDic();

    [System.Serializable]
    public class TGNodesWeightInfo
    {
        [SerializeField]
        private float CurTotalWeight;
        [SerializeField]
        private List<TGBaseNode> WayNode;

        [SerializeField]
        private TGBaseNode parentnode;

        public TGNodesWeightInfo(List<TGBaseNode> _WayNode, float _TotalWeight)
        {
            WayNode = _WayNode;
            CurTotalWeight = _TotalWeight;
        }

        public float GetCurTotalWeight()
        {
            return CurTotalWeight;
        }

        public List<TGBaseNode> GetWayNode()
        {
            return WayNode;
        }
    }

    

    public List<TGBaseNode> GetGoalWay(TGFieldNode _goalnode)
    {
        TGNodeWayInfoAdd.TGNodesWeightInfo _nowinfo = null;

        // Returns a copy of the stored list, so callers may change it without altering the
        // serialized data; returns null when the goal has no entry.
        if (GoalNode.TryGetValue(_goalnode.nodeIndex, out _nowinfo) == true)
        {
            return new List<TGBaseNode>(_nowinfo.GetWayNode());
        }
        return null;
    }

    
    public float GetTotalWeight(TGFieldNode _goalnode)
    {
        TGNodeWayInfoAdd.TGNodesWeightInfo _nowinfo = null;

        // A goal without an entry reports float.MaxValue, so it loses any comparison for the
        // lowest weight.
        if (GoalNode.TryGetValue(_goalnode.nodeIndex, out _nowinfo) == true)
        {
            return _nowinfo.GetCurTotalWeight();
        }
        return float.MaxValue;
    }
}
