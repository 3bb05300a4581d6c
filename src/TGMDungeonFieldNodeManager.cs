/*
 * Keeps a lookup of the dungeon field nodes under this object and drives their resets in
 * dependency order. ResetNodes rebuilds the index and resets every node's data before any
 * empty-node check, since that check reads neighbours' conquered flags; ResetReachable is a
 * separate later pass.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGMDungeonFieldNodeManager : TGBaseNodeManager
{
	private static TGMDungeonFieldNodeManager sInatance = null;
	[System.NonSerialized][HideInInspector]public Dictionary<int, TGMDungeonFieldNode> Nodes = new Dictionary<int, TGMDungeonFieldNode>();
	
	public void ResetNodes()
	{
		Nodes.Clear();
		TGMDungeonFieldNode[] Childs = GetComponentsInChildren<TGMDungeonFieldNode>();
		for(int i = 0; i < Childs.Length; i++)
		{
			if(Childs[i].nodeType != TGMDungeonFieldNode.NodeType.PathNode)
			{
				 // Path nodes are not indexed; Dictionary.Add throws if two nodes share an index.
				 Nodes.Add(Childs[i].nodeIndex, Childs[i]);
			}
		}
		
		for(int i = 0; i < Childs.Length; i++)
		{
			Childs[i].ResetNodeData();
		}
		
		for(int i = 0; i < Childs.Length; i++)
		{
			Childs[i].CheckEmptyNode();
		}

		SetAnimationHandler();
	}

	public void ResetReachable()
	{
		TGMDungeonFieldNode[] Childs = GetComponentsInChildren<TGMDungeonFieldNode>();
		for(int i = 0; i < Childs.Length; i++)
		{
			Childs[i].ResetReachable();
		}
	}
	
	public TGMDungeonFieldNode GetNode(int nodeIndex)
	{
		TGMDungeonFieldNode thereturn = null;
		Nodes.TryGetValue(nodeIndex, out thereturn);
		return thereturn;
	}

	//Reset able intro animation
	void SetAnimationHandler()
	{
		TGNodeAnimationHandler nodeAnimHandler = GetComponent<TGNodeAnimationHandler>();
		if(nodeAnimHandler == null) return;
		if(TGSceneManager.Instance.PrevScene == TGSceneManager.TGScene.TG_BATTLE)
			nodeAnimHandler.SetNodeAnimation();
		else
			nodeAnimHandler.EndNodeAniamtion();
	}

	void Awake()
	{
		// The last manager to wake becomes Instance; it is null before then.
		sInatance = this;
	}
	
	public static TGMDungeonFieldNodeManager Instance
	{
		get
		{
			return sInatance;
		}
	}
}
