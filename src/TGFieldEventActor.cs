/*
 * Links a field object to its event actor. Only quest updates do anything here: they re-run the
 * actor's event at once, while the other interface calls are no-ops.
 */
using UnityEngine;

public class TGFieldEventActor : TGEventActorInterface {

	public TGEventActor EventActor;

	public void OnDestroy() {
		// Clears both directions of the link.
		if (EventActor != null) {
			EventActor.EventActorInterface = null;
			EventActor = null;
		}
	}
	
	#region TGEventActorInterface Members
	public void PlayEventAnimation(string aniName) { }
  	public void ShowDialog() { }
	public void MoveToNode(int location) { }
	public void MoveToPosition(Vector3 pos) { }
	public void SetActive(bool isActive) { }
	public void ProcessEventImmediately() {
		if (EventActor != null) {
			EventActor.ProcessEventImmediately();
		}
	}
	public void QuestInfoUpdated() {
		ProcessEventImmediately();
	}
	public void OnValueChanged(string Key) { }
	#endregion
}
