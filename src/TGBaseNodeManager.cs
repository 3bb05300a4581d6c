using UnityEngine;
using System.Collections.Generic;

public class TGBaseNodeManager : MonoBehaviour
{
	private TGBaseNode					CurNode;
	// Shortest closed node, used for get the firstway if destnode was blocked
	// pathway is "playerNode->BlockNode1-BlockNode2...--ShortestClosedNode"
	private TGBaseNode					ShortestClosedNode;
	private bool						GoalReached;
	
	private List<TGBaseNode>			OpenNodeArray = new List<TGBaseNode>();		// Array I/O of currently active nodes.  This is sorted.
	private Dictionary<int, TGBaseNode>	OpenNodes = new Dictionary<int, TGBaseNode>();
	private Dictionary<int, TGBaseNode>	ClosedNodes = new Dictionary<int, TGBaseNode>();

	/// <summary>
	/// Appends the route after startNode up to destnode, or up to the closest reached node when
	/// destnode is unreachable. Returns false on null input or when no node beyond startNode is
	/// found. destnode equal to startNode adds it alone.
	/// </summary>
	public virtual bool CalcNodesOnWay(TGBaseNode destnode, TGBaseNode startNode, ref List<TGBaseNode> nodesOnWay, bool CheckActiveNode) {
		if(destnode == null || startNode == null){
			return false;
		}
		
		GoalReached = false;
		OpenNodeArray.Clear();
		OpenNodes.Clear();
		ClosedNodes.Clear();
		
		CurNode = startNode;
		// Clearing the parent ends the path walk below. Otherwise a stale parent from an earlier
		// search would be followed.
		CurNode.ParentNode = null;
		ShortestClosedNode = null;
		
		if(destnode == startNode){
			nodesOnWay.Add(destnode);
			return true;
		}
		
		// The start's AStarWeightToStart is not reset here, so neighbour costs build on whatever
		// value it holds from earlier searches.
		OpenNodes.Add(CurNode.nodeIndex, CurNode);
		CurNode.AStarWeightToGoal = (destnode.transform.position - CurNode.transform.position).magnitude;
		
		// Loop through available nodes
		while ( OpenNodes.Count > 0 ){
			_CalcNodesOnWay(CurNode, destnode, CheckActiveNode);
			
			// Nothing left to expand, so the goal is unreachable from here.
			if(OpenNodeArray.Count == 0){
				break;
			}
			
			if (GoalReached) {
				CurNode = destnode;
				break;
			} else{
				CurNode = OpenNodeArray[ 0 ];
			}
		}
		
		if(ShortestClosedNode == null){
			return false;
		}
		
		// If we didn't find the goal, use the shortest closed node
		if(!GoalReached){
			CurNode = ShortestClosedNode;
			// Added so the open set is not empty, since the fallback node was removed from it when
			// it was closed.
			OpenNodes.Add(ShortestClosedNode.nodeIndex, ShortestClosedNode);
		}
		
		// Only the start was reached, so there is no step to take.
		if(CurNode == startNode){
			return false;
		}

		// Now we've completed our search.  Take the selected node and crawl it's tree to get a path solution that's optimal
		while (CurNode != null)	{
			nodesOnWay.Insert( 0, CurNode );
			CurNode = CurNode.ParentNode;
		}
		
		// The start is the first entry and is dropped, so the list begins with the first node to
		// move to.
		nodesOnWay.Remove(startNode);

		return true;
	}
	
	/// <summary>
	/// Closes currentNode, keeps the closed node nearest the goal by straight-line distance, and
	/// opens or re-parents its neighbours. Returns as soon as the goal has been opened.
	/// </summary>
	void _CalcNodesOnWay(TGBaseNode currentNode, TGBaseNode goalNode, bool CheckActiveNode) {
		ClosedNodes.Add(currentNode.nodeIndex, currentNode);
		if(ShortestClosedNode){
			if(ShortestClosedNode.AStarWeightToGoal > currentNode.AStarWeightToGoal){
				ShortestClosedNode = currentNode;
			}
		}else{
			ShortestClosedNode = currentNode;
		}
		
		// Remove this node from list of possibles, since we're now searching it.
		OpenNodeArray.Remove(currentNode);
		OpenNodes.Remove(currentNode.nodeIndex);
		
		// Loop through connected nodes now.
		for(int i = 0; i < currentNode.linkedNodes.Count; i++){
			TGBaseNode CheckNode = currentNode.linkedNodes[i];
			if(CheckNode == null){
				continue;
			}
			
			if(CheckActiveNode){
				// Inactive node, we can't go that way.
				if(!CheckNode.isActivate(currentNode)){
					continue;
				}
			}
			
			if(!ClosedNodes.ContainsKey(CheckNode.nodeIndex) && !OpenNodes.ContainsKey(CheckNode.nodeIndex)){
				// If this node isn't found yet, run it through a basic check for item on the open list
				CheckNextNode(CheckNode, currentNode, goalNode);
			}else if(OpenNodes.ContainsKey(CheckNode.nodeIndex) 
			         && ClosedNodes.ContainsKey(currentNode.ParentNode.nodeIndex) 
			         && OpenNodes[CheckNode.nodeIndex].AStarWeightToStart < ClosedNodes[currentNode.ParentNode.nodeIndex].AStarWeightToStart){
				// If this node has been found and has a shorter path, set the new parent so the path can be resolved and restart node.
				currentNode.ParentNode = CheckNode;
				currentNode.AStarWeightToStart = CheckNode.AStarWeightToStart + (CheckNode.transform.position - currentNode.transform.position).magnitude;
				_CalcNodesOnWay(CheckNode, goalNode, CheckActiveNode );
			}else if(ClosedNodes.ContainsKey(CheckNode.nodeIndex) 
			         && ClosedNodes.ContainsKey(currentNode.ParentNode.nodeIndex) 
			         && ClosedNodes[CheckNode.nodeIndex].AStarWeightToStart < ClosedNodes[currentNode.ParentNode.nodeIndex].AStarWeightToStart){
				currentNode.ParentNode = CheckNode;
				currentNode.AStarWeightToStart = CheckNode.AStarWeightToStart + (CheckNode.transform.position - currentNode.transform.position).magnitude;
			}
			
			if(GoalReached){
				return;
			}
		}
	}
	
	bool CheckNextNode(TGBaseNode curNode, TGBaseNode parentNode, TGBaseNode GoalNode) {
		OpenNodes.Add(curNode.nodeIndex, curNode);
		
		curNode.AStarWeightToStart = parentNode.AStarWeightToStart + (curNode.transform.position - parentNode.transform.position).magnitude;
		curNode.AStarWeightToGoal = ( curNode.transform.position - GoalNode.transform.position ).magnitude;
		curNode.ParentNode = parentNode;
		
		if(OpenNodeArray.Count > 0){
			// Only the head is compared. A cheaper node goes in front, otherwise at the back, so
			// the list is not fully sorted.
			if(OpenNodeArray[ 0 ].AStarWeightToStart + OpenNodeArray[ 0 ].AStarWeightToStart > curNode.AStarWeightToStart + curNode.AStarWeightToStart){
				OpenNodeArray.Insert(0, curNode);
			}else{
				OpenNodeArray.Add(curNode);
			}
		}else{
			OpenNodeArray.Add(curNode);
		}
		
		// The goal counts as reached when it is opened, not when it is expanded.
		if(curNode == GoalNode){
			GoalReached = true;
			return true;
		}
		
		return false;
	}
}
