/*
 * Adapter that lets an EnvSystem event actor call back into the environment system; movement,
 * dialog and animation callbacks do nothing, while quest updates reprocess the linked actor's
 * events.
 */
using UnityEngine;

public class TGEnvSystemEventActor : TGEventActorInterface
{
	public TGEventActor	EventActor;
	
	public void OnDestroy()
	{
		if(EventActor != null)
		{
			EventActor.EventActorInterface = null;
			EventActor = null;
		}
	}

	public void PlayEventAnimation(string aniName)
	{
	}
	public void ShowDialog()
	{
	}
	public void MoveToNode(int location)
	{
	}
	public void MoveToPosition(Vector3 pos)
	{
	}
	public void  SetActive(bool isActive)
	{
	}
	//EventValueChanged
	public void ProcessEventImmediately ()
	{
		if(EventActor != null)
			EventActor.ProcessEventImmediately();
	}
	public void	QuestInfoUpdated()
	{
		ProcessEventImmediately();
	}
	public void OnValueChanged(string Key)
	{

	}
}
