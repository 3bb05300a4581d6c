/*
 * Preloads character voices for stage events. It gathers every LoadEventCharacter event under the
 * actor's default event and under each condition. For each event whose NeedLoadVoice is true or
 * absent, it preloads a fixed list of voice clips for the character in its CharTable row. The
 * other interface members are no-ops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGStageEventActor : TGEventActorInterface {
	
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
	public void QuestInfoUpdated() {}
	public void OnValueChanged(string Key) { }
	#endregion
	
	#region Custom
	public IEnumerator LoadEventCharResources() {
		// EventActor must be assigned before this coroutine runs, since it is dereferenced without
		// a check.
		if (EventActor.Default != null) {
			List<TGEventElementEvent> EventElementList = new List<TGEventElementEvent>();
			EventActor.Default.FindChildEvents(TGEventElementEvent.EventType.LoadEventCharacter, EventElementList);
			for (int i=0; i<EventElementList.Count; i++) {
				if (EventElementList[i].GetBool("NeedLoadVoice", true)) {
					int charindex = EventElementList[i].GetInt("CharTable", -1);
					yield return LoadVoice(charindex);
				}
			}
		}
		
		if (EventActor.Conditions != null) {
			List<TGEventElementEvent> EventElementList = new List<TGEventElementEvent>();
			for (int i=0; i<EventActor.Conditions.Count; i++) {
				// All conditions fill one list, so voices start loading only after every condition
				// has been searched.
				EventActor.Conditions[i].FindChildEvents(TGEventElementEvent.EventType.LoadEventCharacter, EventElementList);
			}
			for (int i=0; i<EventElementList.Count; i++) {
				if (EventElementList[i].GetBool("NeedLoadVoice", true)) {
					int charindex = EventElementList[i].GetInt("CharTable", -1);
					yield return LoadVoice(charindex);
				}
			}
		}
	}

	IEnumerator LoadVoice(int heroIndex) {
		int[] voiceNums = { 15, 18, 19, 22, 23, 24, 25, 26, 27, 28, 29, 30 };

		TGCharsTable.Character charTable = TGCharsTable.Instance.GetCharacter(heroIndex);
		// A character index with no table row loads nothing.
		if (charTable == null) {
			yield break;
		}

		int voiceid = charTable.VoicePass;
		string charactername = charTable.VoiceFile;
		
		for (int j = 0; j < voiceNums.Length; j++) {
			// Numbers are padded to three digits: VoicePass 7, VoiceFile Ann and clip 15 give
			// 007_Ann/S007_F1_015.
			string name = string.Format("{0}_{1}/S{2}_F1_{3}", voiceid.ToString("000"), charactername, voiceid.ToString("000"), voiceNums[j].ToString("000"));
			string path = string.Format("Sound/Voice/{0}", name);
			// Clips preload one at a time, and only the first call passes true.
			yield return TGSoundManager.Instance.StartCoroutine(TGSoundManager.Instance.PreLoadVoice(path, (j == 0)));
		}
	}
	#endregion
}
