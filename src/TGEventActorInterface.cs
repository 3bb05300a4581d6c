/*
 * Contract of seven actor calls: an animation by name, a dialog, a move to a node or a position,
 * activation, and two update notifications.
 */
using UnityEngine;

public interface TGEventActorInterface
{
	void PlayEventAnimation(string aniName);

	void ShowDialog();

	void MoveToNode(int location);

	void MoveToPosition(Vector3 pos);

	void SetActive(bool isActive);

	void QuestInfoUpdated();

	void OnValueChanged(string Key);
}
