/*
 * Stores sampled positions along the way between two nodes and finds them by node pair in either
 * direction. Awake removes this component when TGUIHome.Instance is set, and otherwise registers
 * it as Instance. Start then builds the dictionary from the serialized list, so GetNodeWayInfo
 * only finds entries after Start has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class TGBaseNodeWayEditor : MonoBehaviour {
	public static float LengthPerSample = 0.5f;
	[System.Serializable]
	public class NodeWayInfo{
		public TGBaseNode StartNode;
		public TGBaseNode DestNode;
		public List<Vector3> SamplePositions = new List<Vector3>();

		/// <summary>
		/// Matches when both nodes are equal in the same or reversed order; null gives false.
		/// </summary>
		public bool IsSameNodeWay(NodeWayInfo nodewayInfo){
			if(nodewayInfo == null){
				return false;
			}
			if((StartNode == nodewayInfo.StartNode && DestNode == nodewayInfo.DestNode)
			  || (StartNode == nodewayInfo.DestNode && DestNode == nodewayInfo.StartNode)){
				return true;
			}
			return false;
		}
		
		public void CopyDatas(NodeWayInfo nodewayInfo){
			if(nodewayInfo == null){
				return;
			}
			StartNode = nodewayInfo.StartNode;
			DestNode = nodewayInfo.DestNode;
			SamplePositions = new List<Vector3>(nodewayInfo.SamplePositions);
		}
	}

	public List<NodeWayInfo> NodeWayInfos = new List<NodeWayInfo>();
	public Dictionary<string, NodeWayInfo> NodeWayInfoDict = new Dictionary<string, NodeWayInfo>();

	private static System.WeakReference s_Instance = new System.WeakReference(null);
	void Awake(){
		if(TGUIHome.Instance){
			DestroyImmediate(this);
			return;
		}
		s_Instance.Target = this;
	}

	void Start(){
		for(int i = 0; i < NodeWayInfos.Count; ++i){
			// Each way gets two keys, so nodes 3 and 7 give "3_7" and "7_3". Dictionary.Add throws
			// if two ways share a node pair in either order.
			NodeWayInfoDict.Add(NodeWayInfos[i].StartNode.nodeIndex.ToString()+"_"+NodeWayInfos[i].DestNode.nodeIndex.ToString(), NodeWayInfos[i]);
			NodeWayInfoDict.Add(NodeWayInfos[i].DestNode.nodeIndex.ToString()+"_"+NodeWayInfos[i].StartNode.nodeIndex.ToString(), NodeWayInfos[i]);
		}
	}
	
	public NodeWayInfo GetNodeWayInfo(TGBaseNode startNode, TGBaseNode endNode){
		NodeWayInfo nodewayInfo = null;
		string key = startNode.nodeIndex.ToString() + "_" +endNode.nodeIndex.ToString();
		NodeWayInfoDict.TryGetValue(key, out nodewayInfo);
		return nodewayInfo;
	}

	public static TGBaseNodeWayEditor Instance{
		get {
			return (TGBaseNodeWayEditor) s_Instance.Target;
		}
	}
}
