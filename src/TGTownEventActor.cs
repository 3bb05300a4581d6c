/*
 * Ties the town to its event actor. It runs the actor's event on the town's coroutine runner,
 * re-runs it on quest updates, and turns CreateNPC values into town nodes or removes them.
 * OnDestroy removes the actor's conditions and unlinks both sides.
 */
using System.Collections.Generic;
using UnityEngine;

public class TGTownEventActor : TGEventActorInterface {
	
	public TGEventActor EventActor;
	
	#region Custom Members
	public void ProcessEvent() {
		if (TGTown.Instance != null && EventActor != null ) {
			// Started without waiting, so the caller continues before the event finishes.
			TGTown.Instance.StartCoroutine(EventActor.ProcessEvent());
		}
	}
	#endregion

	#region destroy
	public void OnDestroy() {
		if (EventActor != null) {
			EventActor.RemoveConditions();
			EventActor.EventActorInterface = null;
			EventActor = null;
		}
	}
	#endregion

	#region TGEventActorInterface Members
	public void PlayEventAnimation(string aniName) { }
  	public void ShowDialog() { }
	public void MoveToNode(int location) { }
	public void MoveToPosition(Vector3 pos) { }
	public void SetActive(bool isActive) { }
	public void QuestInfoUpdated() {
		if (EventActor != null) {
			EventActor.ProcessEventImmediately();
		}
	}
	public void OnValueChanged(string Key) {
		// Any key containing CreateNPC is handled. The value holds colon-separated key=value
		// pairs, for example Show=true:GridPos=3,4:Index=12.
		if (Key.Contains("CreateNPC")) {
			Dictionary<string, string> Values = new Dictionary<string, string>();
			string NPCValue = EventActor.GetString(Key);
			string[] Strs = NPCValue.Split(':');
			foreach (string Str in Strs) {
				string[] DataStr = Str.Split('=');
				// Each pair must contain '=' and each key must be unique, or the indexing or
				// Dictionary.Add throws.
				Values.Add(DataStr[0], DataStr[1]);
			}
			// Only the exact text true creates a node; any other Show value removes the node at
			// GridPos.
			if (Values["Show"] == "true") {
				string[] Pos = Values["GridPos"].Split(',');
				// An occupied grid cell is left as it is, so repeating a create does nothing.
				if (TGTownNodeManager.Instance.mTownNodes.ContainsKey(TGNavGridHelper.ComposePos(int.Parse(Pos[0]), int.Parse(Pos[1])))) {
					return;
				}
				// The name comes from the value under the exact key CreateNPC, not from the
				// matched key.
				GameObject tmpNPCNode = new GameObject(EventActor.GetString("CreateNPC"));
				// A trigger capsule on the WorldNode layer, with radius 1.5 and height 5, centred
				// 2 units up.
				tmpNPCNode.layer = LayerMask.NameToLayer("WorldNode");
				CapsuleCollider tmpCollider = tmpNPCNode.AddComponent<CapsuleCollider>();
				tmpCollider.isTrigger = true;
				tmpCollider.radius = 1.5f;
				tmpCollider.height = 5.0f;
				tmpCollider.center = new Vector3(0.0f, 2.0f, 0.0f);
				tmpNPCNode.transform.parent = TGTownNodeManager.Instance.transform;
				TGTownNode tmpTGTownNode = tmpNPCNode.AddComponent<TGTownNode>();
				tmpTGTownNode.NodeIndex = int.Parse(Values["Index"]);
				tmpTGTownNode.nodeType = TGTownNode.NodeType.NPCNode;
				tmpTGTownNode.GridPos[0] = int.Parse(Pos[0]);
				tmpTGTownNode.GridPos[1] = int.Parse(Pos[1]);
				tmpTGTownNode.transform.position = TGTownNodeManager.Instance.GetGridPos(tmpTGTownNode.GridPos[0],tmpTGTownNode.GridPos[1]);
				// Registered under the same composed grid key that the occupancy check above uses.
				TGTownNodeManager.Instance.mTownNodes.Add(TGNavGridHelper.ComposePos(int.Parse(Pos[0]), int.Parse(Pos[1])), tmpTGTownNode);
			}
			else {
				string[] Pos = Values["GridPos"].Split(',');
				int GridPos = TGNavGridHelper.ComposePos(int.Parse(Pos[0]), int.Parse(Pos[1]));
				// Removing a cell that holds no node does nothing.
				if (TGTownNodeManager.Instance.mTownNodes.ContainsKey(GridPos)) {
					TGTownNode tmpTGTownNode = TGTownNodeManager.Instance.mTownNodes[GridPos];
					TGTownNodeManager.Instance.mTownNodes.Remove(GridPos);
					if (tmpTGTownNode && tmpTGTownNode.gameObject) {
						GameObject.Destroy(tmpTGTownNode.gameObject);
					}
				}
			}
		}
	}
	#endregion
}
