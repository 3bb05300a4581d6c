/*
 * Adapts a TGEventActor to TGEventActorInterface. The animation, dialog, movement and activation
 * calls do nothing, while quest updates and a "ShowFieldEvent" value change are passed on to the
 * actor and the field event manager.
 */
using UnityEngine;

public class TGFieldEventManagerEventActor : TGEventActorInterface
{
    public TGEventActor EventActor;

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

    public void SetActive(bool isActive)
    {
    }

    public void QuestInfoUpdated()
    {
        ProcessEventImmediately();
    }

    public void ProcessEventImmediately()
    {
        // Does nothing when no EventActor is assigned.
        if (EventActor != null) EventActor.ProcessEventImmediately();
    }


    public void OnValueChanged(string Key)
    {
        if (Key.Equals("ShowFieldEvent"))
            TGFieldEventManager.Instance.ShowShowFieldEvents(EventActor.GetBool(Key, false));
    }

}
