/*
 * Numbers the dungeon field's nodes and looks them up by index. ResetNodes walks the chain of
 * links from the gate, gives the gate and exit their fixed indices and every other node 1, 2, 3 in
 * walk order, then runs ResetNodeData on every node before ResetReachable on every node. Instance
 * is registered in Awake.
 */
using UnityEngine;
using System.Collections.Generic;


public class TGDungeonFieldNodeManager : TGBaseNodeManager {
    [System.NonSerialized, HideInInspector]
    public TGDungeonFieldNode StartNode = null;
    public Dictionary<int, TGDungeonFieldNode> DungeonFields = new Dictionary<int, TGDungeonFieldNode> ();
    public void ResetNodes () {
        DungeonFields.Clear ();
        int curIndex = 1;
        TGDungeonFieldNode[] nodes = GetComponentsInChildren<TGDungeonFieldNode> ();
        TGDungeonFieldNode curNode = null;
        // The first gate among the child nodes becomes the start; curNode stays null when there is
        // none.
        for (int i = 0; i < nodes.Length; i++) {
            if (nodes[i].nodeType == TGDungeonFieldNode.NodeType.GateNode) {
                curNode = nodes[i];
                StartNode = nodes[i];
                break;
            }
        }
        TGDungeonFieldNode preNode = null;
        TGDungeonFieldNode tempPreNode;
        // The walk moves to the first linked node that isn't the previous one and stops when no
        // such link exists. At a branch only that first link is followed. For example,
        // Gate-A-B-Exit gives A=1 and B=2. Dictionary.Add throws if an index repeats.
        while (true) {
            if (curNode.nodeType == TGDungeonFieldNode.NodeType.GateNode) {
                curNode.nodeIndex = TGDungeonFieldNode.GateNodeIndex;
                DungeonFields.Add (curNode.nodeIndex, curNode);
            } else if (curNode.nodeType == TGDungeonFieldNode.NodeType.ExitNode) {
                curNode.nodeIndex = TGDungeonFieldNode.ExitNodeIndex;
                DungeonFields.Add (curNode.nodeIndex, curNode);
            } else {
                curNode.nodeIndex = curIndex++;
                DungeonFields.Add (curNode.nodeIndex, curNode);
            }
            tempPreNode = preNode;
            for (int i = 0; i < curNode.linkedNodes.Count; i++) {
                if (curNode.linkedNodes[i] != preNode) {
                    preNode = curNode;
                    curNode = curNode.linkedNodes[i] as TGDungeonFieldNode;
                    break;
                }
            }
            if (tempPreNode == preNode) {
                break;
            }
        }

        foreach (var iter in DungeonFields) {
            iter.Value.ResetNodeData ();
        }

        foreach (var iter in DungeonFields) {
            iter.Value.ResetReachable ();
        }
    }

    /// <summary>
    /// An unknown index returns null, and MoveToNode checks for that.
    /// </summary>
    public TGDungeonFieldNode GetNode (int nodeIndex) {
        TGDungeonFieldNode node = null;
        if (DungeonFields.TryGetValue (nodeIndex, out node)) {
            return node;
        }

        return null;
    }

    static System.WeakReference s_Instance = new System.WeakReference (null);

    void Awake () {
        s_Instance.Target = this;
    }

    public static TGDungeonFieldNodeManager Instance {
        get {
            return (TGDungeonFieldNodeManager)s_Instance.Target;
        }
    }
}
