/*
 * Connects a field node to its event actor. Event values set flags on the node, load a prefab at
 * its position, or mark it blocked. A quest update resets those flags and removes the loaded
 * prefab before the actor's event is processed again.
 */
using System.Collections;
using UnityEngine;

public class TGFieldNodeEventActor : TGEventActorInterface {
	
	public TGFieldNode FieldNode;
	public TGEventActor EventActor;
	
	#region Custom Members
	public bool IsBlocked() {
		if (EventActor != null) {
			// The node is blocked only when a Reachable value exists and is false; with no
			// Reachable value it is open.
			if (EventActor.Values.ContainsKey("Reachable") && !EventActor.GetBool("Reachable")) {
				return true;
			}
		}

		return false;
	}
	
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
			// Resets the node state so the reprocessed event starts from defaults.
			FieldNode.mBlockEnter = false;
			FieldNode.mIsSetForceReachable = false;
			FieldNode.mForceReachable = false;
			if (LoadedPrefab) {
				GameObject.Destroy(LoadedPrefab);
			}
			EventActor.ProcessEventImmediately();
		}
	}
	public void OnValueChanged(string Key) {
		if (string.Equals(Key, "ForceReachable")) {
			bool bFlag = EventActor.GetBool(Key);
			// Both fields are set, recording that a value was given as well as the value itself.
			FieldNode.mIsSetForceReachable = true;
			FieldNode.mForceReachable = bFlag;
		}
		else if (string.Equals(Key, "BlockEnter")) {
			bool bFlag = EventActor.GetBool(Key);
			FieldNode.mBlockEnter = bFlag;
		}
		else if (string.Equals(Key, "LoadPrefab")) {
			// Started on FieldNode's coroutine runner. A second load replaces the LoadedPrefab
			// reference, so a quest update destroys only the latest instance.
			FieldNode.StartCoroutine(LoadPrefab(EventActor.GetString(Key)));
		}
	}
	#endregion
	
	private GameObject LoadedPrefab;
	
	IEnumerator LoadPrefab(string prefabName) {
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync(prefabName, "prf", TGLoader.AssetType.VOLITILE));
		GameObject Prefab = TGLoader.Load(prefabName, "prf") as GameObject;
		if (Prefab) {
			LoadedPrefab = GameObject.Instantiate(Prefab);
			LoadedPrefab.transform.position = FieldNode.transform.position;
		}
	}
}
