/*
 * Binds a town node to its event actor. It runs the actor's event, reprocesses it on quest
 * updates, and applies MoveNode and RemoveNode values to the node. Moving keeps
 * TGTownNodeManager.mTownNodes keyed by the node's current grid cell.
 */
using System.Collections;
using UnityEngine;

public class TGTownNodeEventActor : TGEventActorInterface {
	
	public TGTownNode TownNode;
	public TGEventActor EventActor;
	
	#region Custom Members
	public IEnumerator ProcessEvent() {
		if (TGEventManager.Instance != null && EventActor != null ) {
			yield return TGEventManager.Instance.StartCoroutine(EventActor.ProcessEvent());
		}
	}
	#endregion
		
	#region Destroy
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
		if (string.Equals(Key, "MoveNode")) {
			if (TGTownNodeManager.Instance == null) { return; }

			int[] Pos = EventActor.GetTownGridPos(Key);
			int SrcPos = TGNavGridHelper.ComposePos(TownNode.GridPos[0], TownNode.GridPos[1]);
			int DstPos = TGNavGridHelper.ComposePos(Pos[0], Pos[1]);
			// The map changes only when the cell differs. The target cell must be free, because
			// Dictionary.Add throws on an existing key.
			if (SrcPos != DstPos) {
				if (TGTownNodeManager.Instance.mTownNodes.ContainsKey(SrcPos)) {
					TGTownNodeManager.Instance.mTownNodes.Remove(SrcPos);
				}
				TGTownNodeManager.Instance.mTownNodes.Add(DstPos, TownNode);
			}
			TownNode.GridPos[0] = Pos[0];
			TownNode.GridPos[1] = Pos[1];
			TownNode.transform.position = TGTownNodeManager.Instance.GetGridPos(Pos[0],Pos[1]);
			
			// The NPC character follows the node to its new world position.
			if (TownNode.NPCCharacter != null) {
				TownNode.NPCCharacter.transform.position = TownNode.transform.position;
			}
		}
		else if (string.Equals(Key, "RemoveNode")) {
			// Only a true value destroys the node; false leaves it in place.
			if (EventActor.GetBool(Key)) {
				GameObject.Destroy( TownNode.gameObject );
			}
		}
	}
	#endregion
}
