/*
 * Base for movie tracks. Start looks up Actor by the ActorInTrack name from the owning Movie and
 * marks the track as playing, Update receives the movie time, and End clears the playing flag. The
 * subclasses shown call base.Start and base.End before their own work.
 */
using UnityEngine;
[System.Serializable]
public class TGTrackBase
{
    [System.NonSerialized]
    [HideInInspector]
    public bool isPlaying;
    public TGMovie Movie;
    public string ActorInTrack = string.Empty;
    public float StartTime = 0f;
    public float Duration = 1f;
    protected float ProcessedTime;
    private GameObject _Actor;
    
    public GameObject Actor
    {
        get {return _Actor;}
        set 
        { 
            _Actor = value;
        }
    }

    void ResetActor()
    {
        // Movie must be set before Start. The lookup runs on every Start, so a restarted track
        // picks up the current actor.
        Actor = Movie.GetActor(ActorInTrack);
    }
    
    public virtual void Start()
    {
        ResetActor();
        isPlaying = true;
    }
    
    public virtual void Update(float movieTime)
    {
    }
    
    public virtual void End()
    {
        isPlaying = false;
    }
    
    /// <summary>
    /// Copies only the actor name and timing. Movie is not copied and Actor is cleared, so the copy
    /// looks up its actor on its own Start.
    /// </summary>
    public void CloneProps( TGTrackBase newTrack)
    {
        newTrack.Actor = null;
        newTrack.ActorInTrack = ActorInTrack;
        newTrack.StartTime = StartTime;
        newTrack.Duration = Duration;
        
    }
}
