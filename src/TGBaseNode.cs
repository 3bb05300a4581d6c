using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Waypoint searched by TGBaseNodeManager. The search keys its open and closed sets by nodeIndex,
/// so two nodes sharing an index make Dictionary.Add throw during a search.
/// </summary>
public class TGBaseNode : TGIndicatorHandler
{
	public int					nodeIndex = -1;		// Unique index node
	public List<TGBaseNode>		linkedNodes = new List<TGBaseNode>();	// Array of directly linked nodes

	// These A* weighting values only apply in scanning, not globally as in AStarPath stuff.
	[System.NonSerialized][HideInInspector]
	public float		AStarWeightToStart;	// The weight to the start.  F weight is addition of this and AStarWeightToGoal
	[System.NonSerialized][HideInInspector]
	public float		AStarWeightToGoal;	// The weight toward our destination.  F weight is addition of this and AStarWeightToStart
	[System.NonSerialized][HideInInspector]
	public TGBaseNode	ParentNode;			// The parent node to get to this node.  Used to reconstruct paths once destination is reached.

	/// <summary>
	/// Gets a value indicating whether this <see cref="TGBaseNode"/> is activate.
	/// </summary>
	/// <value><c>true</c> if is activate; otherwise, <c>false</c>.</value>
	public virtual bool isActivate(TGBaseNode beforeNode) {
		return true;
	}
	
}
