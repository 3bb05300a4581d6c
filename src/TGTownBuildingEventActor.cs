/*
 * Forwards quest updates for a town building to its event actor, which reprocesses its event at
 * once. EventActor must be set, because it is not null-checked.
 */
using UnityEngine;

public class TGTownBuildingEventActor : TGEventActorInterface {
	
	public TGEventActor EventActor;
	
	#region Destroy
	void OnDestroy() {
	}
	#endregion
	
	#region TGEventActorInterface Members
	public void PlayEventAnimation(string aniName) { }
  	public void ShowDialog() { }
	public void MoveToNode(int location) { }
	public void MoveToPosition(Vector3 pos) { }
	public void SetActive(bool isActive) { }
	public void QuestInfoUpdated() {
		EventActor.ProcessEventImmediately();
	}
	public void OnValueChanged(string Key) { }
	#endregion
}
