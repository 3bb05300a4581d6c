/*
 * Collects the TGFieldNode components under this object into a dictionary keyed by nodeIndex and
 * an ordered list, then runs their setup in passes over the whole list. Awake gathers the nodes
 * unless TGUIHome.Instance already exists. InitFieldNodeManager depends on the list that gathering
 * fills. A weak static reference, set in OnEnable, exposes the enabled instance.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("TG/Field/FieldNodeManager")]
[ExecuteInEditMode]
public class TGFieldNodeManager : TGBaseNodeManager
{
    static System.WeakReference s_Instance = new System.WeakReference(null);
	
	public float RoadUnitSize = 1;
	public int StartNodeIndex = 500;
	[System.NonSerialized]
	[HideInInspector]
	public Dictionary<int, TGFieldNode> FieldNodes = new Dictionary<int, TGFieldNode>();		//< 로딩단계 에서 Dictionary 로 체크 가능하도록 관리
	[System.NonSerialized]
	[HideInInspector]
	public List<TGFieldNode> FieldNodeList = new List<TGFieldNode>();						//< Editor 단계에서 
	
	public TGFieldNode GetNode(int nodeIndex)
	{
		// Returns null for any index that was not gathered, including nodes skipped as
		// IsDevdungeon.
		if (FieldNodes.ContainsKey(nodeIndex))
			return FieldNodes[nodeIndex];
		
		return null;
	}

    void Awake()
    {
        // When TGUIHome.Instance is set, the component removes itself at once and gathers nothing.
        if (TGUIHome.Instance)
        {
            DestroyImmediate(this);
            return;
        }

        TGLogHandler.DebugLog("TGFieldNodeManager Awake");

        GatherAllNodes();
    }

    void OnDestroy()
    {
        FieldNodes.Clear();
        FieldNodeList.Clear();
	}
	
	public override bool CalcNodesOnWay( TGBaseNode destnode, TGBaseNode startNode, ref List<TGBaseNode> nodesOnWay, bool CheckActiveNode )
	{
		return base.CalcNodesOnWay(destnode, startNode, ref nodesOnWay, CheckActiveNode);
	}
	
    public void GatherAllNodes()
    {	
		List<GameObject> list = TGUtil.GetChildrenByComponentType(transform, System.Type.GetType("TGFieldNode"));
		
		FieldNodes.Clear();
		FieldNodeList.Clear();
		
		// Nodes reporting IsDevdungeon are left out of both collections, and Dictionary.Add throws
		// if two kept nodes share a nodeIndex.
		foreach( GameObject obj in  list)
		{
			TGFieldNode node = obj.GetComponent<TGFieldNode>();
			if( node.IsDevdungeon() == true )
				continue;
			
			FieldNodes.Add(node.nodeIndex, node);
			FieldNodeList.Add(node);
		}
    }
	
    public void InitFieldNodeManager()
    {
		// Each pass runs over every node before the next pass starts, so no node computes conquest
		// or roads before all nodes have run InitNode.
		for(int i = 0; i < FieldNodeList.Count; i++)
			FieldNodeList[i].InitNode();
		
		for(int i = 0; i < FieldNodeList.Count; i++)
			FieldNodeList[i].CalcIsConquered(true);
		
		for(int i = 0; i < FieldNodeList.Count; i++)
		{
			FieldNodeList[i].CalcRoadInfo();
			StartCoroutine( FieldNodeList[i].ResetLabel() );
		}
		
		TGSightOfField.Instance.CalcSightMask();
    }
	
	public void ResetRoadInfos()
	{
		for(int i = 0; i < FieldNodeList.Count; i++)
			FieldNodeList[i].CalcRoadInfo();
	}

	void OnEnable()
    {
        s_Instance.Target = this;
    }
	
    public static TGFieldNodeManager Instance
    {
        get
        {
			return (TGFieldNodeManager)s_Instance.Target;
		}
    }
}
