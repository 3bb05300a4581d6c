/*
 * Plays timed sequences built from TGMovieData assets. Init clones each asset's tracks and parses
 * its "time:name" event strings into lists kept at the same index as MovieDatas, and Play(name)
 * swaps those lists in. Play works out the sequence length and starts the tracks due at time zero.
 * Each LateUpdate then advances ProcessedTime by scaled frame time, starts tracks as their
 * StartTime passes, updates or ends the started ones, and raises due events through OnEvent. Past
 * Length the sequence either wraps to the start or stops and raises OnComplete.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class TGMovie : MonoBehaviour {
	public delegate void OnEventTriggered(string eventName);
	/// <summary>
	/// Receives the name part of each event string once its time is reached; when null, due events
	/// are still consumed but nothing is called.
	/// </summary>
	public OnEventTriggered OnEvent;
	public delegate void OnMovieComplete();
	/// <summary>
	/// Raised after a non-looping sequence passes its Length and has been stopped.
	/// </summary>
	public OnMovieComplete OnComplete;
	
	/// <summary>
	/// The active asset. Init appends it to MovieDatas when no entry has the same name, and
	/// Play(string) replaces it with the matching entry.
	/// </summary>
	public TGMovieData MovieData;
    /// <summary>
    /// Assets this movie can play. Init fills ClonedTracks and StoredEvents in the same order, so
    /// an index here selects the matching lists there.
    /// </summary>
    public List<TGMovieData> MovieDatas = new List<TGMovieData>();
	
	public bool IsLoop = false;
    public bool PlayOnAwake = false;
    /// <summary>
    /// When set, Stop moves the main camera back to the position captured in Play.
    /// </summary>
    public bool NeedResetCameraValue = false;
	
	[NonSerialized]
	[HideInInspector]
	public float Length = 0.0f;
	[NonSerialized]
	[HideInInspector]
	public float ProcessedTime = 0.0f;
	public bool isPlaying
	{
		get { return _isPlaying; }
	}
	
	[NonSerialized]
	[HideInInspector]
	public TGBattleCharacter RelBattleCharacter;
	
	private Vector3 OriCameraPos = Vector3.zero;

	/// <summary>
	/// The active track list, sorted by StartTime. It is assigned one of the ClonedTracks entries
	/// by reference, so track state stays on that entry between plays.
	/// </summary>
	private List<TGTrackBase> Tracks = new List<TGTrackBase>();
	private List<List<TGTrackBase>> ClonedTracks = new List<List<TGTrackBase>>();
	
	public struct MovieEvent
	{
		public float Time;
		public string Event;
		public bool isTriggered;
	}
	
	public List<MovieEvent> Events = new List<MovieEvent>();
	
	private List<List<MovieEvent>> StoredEvents = new List<List<MovieEvent>>();

	/// <summary>
	/// Number of leading Tracks already started; UpdateTrack starts tracks from here and updates or
	/// ends those before it.
	/// </summary>
	private int CurAnimIdx = 0;
	/// <summary>
	/// Index of the first entry in Events not yet raised.
	/// </summary>
	private int curEventIdx = 0;
    private bool _isPlaying = false;
    
    private Renderer BaseRenderer;
    
    /// <summary>
    /// Named objects supplied at run time, keyed by the name's hash code; Stop clears all of them.
    /// </summary>
    private Dictionary<int, GameObject> DynamicActors = new Dictionary<int, GameObject>();

    [NonSerialized]
	[HideInInspector]
	public bool NeedUpdateAlways = false;
	
	/// <summary>
	/// Multiplier on frame time: 0 holds the sequence still and 2 runs it at double speed.
	/// </summary>
	private float TimeScale = 1.0f;
	
	/// <summary>
	/// Shared by every TGMovie. PreLoadPrefabs fills it, keyed by prefab name.
	/// </summary>
	public static Dictionary<string, GameObject> PreloadPrefabs = new Dictionary<string, GameObject>();
	
	private bool isInitialized = false;

	/// <summary>
	/// Set once Start has run, so OnEnable restarts playback only on later enables.
	/// </summary>
	private bool isStart = false;

	/// <summary>
	/// Points every skill of the parent battle character at this movie, then restarts playback when
	/// PlayOnAwake is set.
	/// </summary>
	void Start () {
		ResetBattleCharacter();
		isStart = true;
        if (RelBattleCharacter) {
            for (int i = 0; i < RelBattleCharacter.Skills.Count; i++) {
                RelBattleCharacter.Skills[i].CurrentMovie = this;
            }
        }
        if (PlayOnAwake && !isPlaying) 
        {
            Stop();
            Play();
        }
	}
	
	public void ResetBattleCharacter()
	{
		RelBattleCharacter = GetComponentInParent<TGBattleCharacter>();
	}
	
	void OnEnable()
    {
        // Unity calls OnEnable before the first Start, so isStart keeps that first enable from
        // playing; Start handles it instead.
        if (isStart && PlayOnAwake && !isPlaying)
        {
            Stop();
            Play();
        }
    }

	void OnDisable()
	{
        // Ending the tracks here runs their End logic before the object goes inactive; re-enabling
        // restarts playback only when PlayOnAwake is set.
        if (isPlaying) {
            Stop();
        }
	}
	
	void OnDestroy()
	{
		RelBattleCharacter = null;
	}
	
	/// <summary>
	/// Makes the lists at TracksIndex the active Tracks and Events, and does nothing when MovieData
	/// is null. Init must have run so that the index exists.
	/// </summary>
	private void ReloadMovieData(int TracksIndex)
	{
		if (MovieData == null)
		{
			return;
		}
		Tracks = ClonedTracks[TracksIndex];
		Events = StoredEvents[TracksIndex];
		for (int i=0;i<Events.Count;i++)
		{
			MovieEvent tmp = Events[i];
			tmp.isTriggered = false;
		}
	}
	
	/// <summary>
	/// Clones every track of MovieData into DestTracks, so playback state lives on the copies and
	/// not on the asset, then sorts them by StartTime. UpdateTrack depends on that order because it
	/// stops starting tracks at the first one not yet due.
	/// </summary>
	public void GatherTracks(ref List<TGTrackBase> DestTracks)
	{
		for (int i=0;i<MovieData.PrefabSpawnTracks.Count;i++)
		{
			TGPrefabSpawnTrack tmp = MovieData.PrefabSpawnTracks[i];
			DestTracks.Add(tmp.Clone());
		}
		for (int i=0;i<MovieData.AnimPlayTracks.Count;i++)
		{
			TGAnimPlayTrack tmp = MovieData.AnimPlayTracks[i];
			DestTracks.Add(tmp.Clone());
		}
		
		for (int i=0;i<MovieData.MaterialAnimTracks.Count;i++)
		{
			TGMaterialAnimTrack tmp = MovieData.MaterialAnimTracks[i];
			DestTracks.Add(tmp.Clone());
		}
		for (int i=0;i<MovieData.ScaleAnimTracks.Count;i++)
		{
			TGScaleAnimTrack tmp = MovieData.ScaleAnimTracks[i];
			DestTracks.Add(tmp.Clone());
		}
		for (int i=0;i<MovieData.PosAnimTracks.Count;i++)
		{
			TGPosAnimTrack tmp = MovieData.PosAnimTracks[i];
			DestTracks.Add(tmp.Clone());
		}
		for (int i=0;i<MovieData.ObjectActiveTracks.Count;i++)
		{
			TGObjectActiveTrack tmp = MovieData.ObjectActiveTracks[i];
			DestTracks.Add(tmp.Clone());
		}
		for (int i=0;i<MovieData.NGUIColorAnimTracks.Count;i++)
		{
			TGNGUIColorAnimTrack tmp = MovieData.NGUIColorAnimTracks[i];
			DestTracks.Add(tmp.Clone());
		}
		
		for (int i=0;i<MovieData.CameraTracks.Count;i++)
		{
			TGCameraTrack tmp = MovieData.CameraTracks[i];
			DestTracks.Add(tmp.Clone());
		}
		for (int i=0;i<MovieData.MessageTracks.Count;i++)
		{
			TGMessageTrack tmp = MovieData.MessageTracks[i];
			DestTracks.Add(tmp.Clone());
		}
		for (int i = 0; i < MovieData.SceneEffectTracks.Count; i++) {
		    TGSceneEffectTrack tmp = MovieData.SceneEffectTracks[i];
		    DestTracks.Add(tmp.Clone());
		}
		
		DestTracks.Sort((TGTrackBase s1, TGTrackBase s2) => s1.StartTime.CompareTo(s2.StartTime));
	}
	
	/// <summary>
	/// Parses entries of the form "time:name": for example, "1.25:Hit" gives Time 1.25 and Event
	/// "Hit". The invariant culture makes '.' the decimal point in every locale. An entry without
	/// ':' throws IndexOutOfRangeException at arr[1], and any text after a second ':' is dropped.
	/// </summary>
	public void GatherEvents(ref List<MovieEvent> DestEvents)
	{
		for (int i=0;i<MovieData.Events.Count;i++)
		{
			MovieEvent tmp = new MovieEvent();
			char [] delimiter = new char[1]{':'};
			string [] arr = MovieData.Events[i].Split(delimiter);
			tmp.Time = (float)Convert.ToDouble(arr[0], CultureInfo.InvariantCulture);
			tmp.Event = arr[1];
			tmp.isTriggered = false;
			DestEvents.Add(tmp);
		}
		// Sorting by time lets FireDueEvents treat the due events as a run starting at
		// curEventIdx.
		DestEvents.Sort((MovieEvent l, MovieEvent r) => l.Time.CompareTo(r.Time));
	}
	
	/// <summary>
	/// Returns the parsed events of the asset with that name, or null if none matches. StoredEvents
	/// is filled by Init, so this needs Init to have run.
	/// </summary>
	public List<MovieEvent> GetAnimEvents(string animName)
	{
		for (int i = 0; i < MovieDatas.Count; i++) {
			TGMovieData d = MovieDatas[i];
			if (d.name.Equals(animName)) {
				return StoredEvents[i];
			}
		}
		return null;
	}
	
	public bool HasMovie(string dataName) {
        for (int i = 0; i < MovieDatas.Count; i++) {
            TGMovieData d = MovieDatas[i];
            if (d.name.Equals(dataName)) {
                return true;
            }
        }
        return false;
    }
	
	/// <summary>
	/// True only while playing and only when the active asset has exactly this name.
	/// </summary>
	public bool IsPlayingAnimation(string dataName)
	{
		if (!isPlaying || MovieData == null) {
			return false;
		}
		return MovieData.name.Equals(dataName);
	}
	
	/// <summary>
	/// Initializes if needed, picks the first asset whose name matches, stops the current run, and
	/// loads that asset's cloned lists before playing.
	/// </summary>
	public void Play(string dataName) {
        if (!isInitialized) {
            Init();
        }
        MovieData = null;
        int MovieDataIdx = 0;
        for (int i = 0; i < MovieDatas.Count; i++) {
            TGMovieData d = MovieDatas[i];
            if (d.name.Equals(dataName)) {
                MovieDataIdx = i;
                MovieData = d;
                break;
            }
        }
        Stop();
        ReloadMovieData(MovieDataIdx);
        Play();
    }
	
	/// <summary>
	/// Returns without playing when the active list has no tracks. Example of how Length is found:
	/// tracks starting at 0 for 2s and at 1 for 3s give Length 4.
	/// </summary>
	public void Play() {
		if (!isInitialized) {
            Init();
        }

        if (Tracks.Count == 0) {
            return;
        }

        Stop();

        // The camera position is captured after Stop, so a replay keeps the position restored
        // by Stop rather than one taken mid-animation.
        if (Camera.main) {
            OriCameraPos = Camera.main.transform.position;
        }
        
        Length = 0;

        for (int i = 0; i < Tracks.Count; i++) {
            TGTrackBase tmp = Tracks[i];
            if (tmp.StartTime + tmp.Duration > Length) {
                Length = tmp.StartTime + tmp.Duration;
            }
            // Each track gets a reference back to this movie before any Start call.
            tmp.Movie = this;
        }

        CurAnimIdx = 0;
        // Stop leaves curEventIdx alone, so it is reset here on play.
        curEventIdx = 0;
        _isPlaying = true;

        // Running one step right away starts tracks with StartTime 0 in the same frame as Play.
        UpdateTrack();
    }
	
	/// <summary>
	/// Ends only the tracks still playing, clears dynamic actors, and rewinds time and the track
	/// index. Actors registered during a run must be added again after a stop; when nothing is
	/// playing, the early return keeps them.
	/// </summary>
	public void Stop()
	{
		if (!isPlaying) {
			return;
		}
        if (Camera.main && NeedResetCameraValue) {
            Camera.main.transform.position = OriCameraPos;
        }
		for (int i = 0; i < Tracks.Count; i++) {
			TGTrackBase tmp = Tracks[i];
			if (tmp.isPlaying) {
			    tmp.End();
			}
		}
		
		for (int i=0;i<Events.Count;i++)
		{
			MovieEvent tmp = Events[i];
			tmp.isTriggered = false;
		}
		
		DynamicActors.Clear();
		
		CurAnimIdx = 0;
		ProcessedTime = 0.0f;
		Length = 0.0f;
		_isPlaying = false;
	}
	
	public void SetTimeScale(float InTimeScale)
	{
		TimeScale = InTimeScale;
	}
	
	/// <summary>
	/// A null object removes the name's entry; otherwise the entry is added or replaced, so the
	/// latest object for a name wins.
	/// </summary>
	public void AddDynamicActor(string actorName, GameObject actorObject)
	{
        if (actorObject == null)
        {
            if (DynamicActors.ContainsKey(actorName.GetHashCode()))
            {
                DynamicActors.Remove(actorName.GetHashCode());
            }
        } else {
            if (DynamicActors.ContainsKey(actorName.GetHashCode())) {
			    DynamicActors[actorName.GetHashCode()] = actorObject;
		    } else {
			    DynamicActors.Add(actorName.GetHashCode(), actorObject);
		    }
        }
	}
	
	public void RemoveDynamicActor(string actorName)
	{
		if (DynamicActors.ContainsKey(actorName.GetHashCode()))
		{
			DynamicActors.Remove(actorName.GetHashCode());
		}
	}
	
	/// <summary>
	/// A null or empty name means this GameObject. Otherwise a dynamic actor under that name wins
	/// over a child found by TGUtil.GetChild. When neither exists, this GameObject is returned, so
	/// an unknown name does not yield null.
	/// </summary>
	public GameObject GetActor(string actorName)
	{
		if (string.IsNullOrEmpty(actorName)) {
			return this.gameObject;
		}
		GameObject dynamicActor = null;
		if (DynamicActors.TryGetValue(actorName.GetHashCode(), out dynamicActor)) {
		    return dynamicActor;
		}
		
		GameObject child = TGUtil.GetChild(transform, actorName);
        if (child) {
            return child;
        }
        
        return this.gameObject;
	}
	
	/// <summary>
	/// Builds cloned tracks and parsed events for every entry in MovieDatas. It points MovieData at
	/// each entry in turn because GatherTracks and GatherEvents read that field, then restores it
	/// and activates the lists of the entry that is the same object.
	/// </summary>
	public void Init() 
	{
		isInitialized = true;
		
        if (MovieData != null && !HasMovie(MovieData.name))
        {
            MovieDatas.Add(MovieData);
        }

        TGMovieData _MovieData = MovieData;
        int MovieDataIdx = 0;
        for (int movieIdx = 0; movieIdx < MovieDatas.Count; movieIdx++) {
            if (MovieDatas[movieIdx] == _MovieData) {
                MovieDataIdx = movieIdx;
            }
            MovieData = MovieDatas[movieIdx];
            List<TGTrackBase> ClonedMovieTracks = new List<TGTrackBase>();
            GatherTracks(ref ClonedMovieTracks);
            ClonedTracks.Add(ClonedMovieTracks);
            List<MovieEvent> ClonedMovieEvents = new List<MovieEvent>();
            GatherEvents(ref ClonedMovieEvents);
            StoredEvents.Add(ClonedMovieEvents);
        }
        MovieData = _MovieData;
        
        ReloadMovieData(MovieDataIdx);
        
        // The renderer for the visibility check in LateUpdate is this object's own or, failing
        // that, one found through GetComponentInParent.
        if (GetComponent<Renderer>())
        {
            BaseRenderer = GetComponent<Renderer>();
        }
        else
        {
            BaseRenderer = GetComponentInParent<Renderer>();
        }
	}
	
	void LateUpdate () {
		if (!isPlaying) {
			return;
		}
		
		ProcessedTime += Time.deltaTime * TimeScale;
		// Time keeps advancing while hidden, so once the object is visible again UpdateTrack
		// catches up in one step. Overdue tracks start together, and looping or completion also
		// waits for that visible frame.
		if (BaseRenderer && !BaseRenderer.isVisible && !NeedUpdateAlways)
		{
			return;
		}
		
		UpdateTrack();
		
		FireDueEvents();
		
	}
	
	/// <summary>
	/// Raises each due event from curEventIdx on; because Events is sorted by time, due events come
	/// before those not yet due. Example: events at 0.5 and 2.0 with ProcessedTime 1.0 raise only
	/// the first and leave curEventIdx at 1.
	/// </summary>
	private void FireDueEvents()
	{
		for (int i=curEventIdx;i<Events.Count;i++)
		{
			MovieEvent tmp = Events[i];
			if (tmp.Time <= ProcessedTime) {
				if (OnEvent != null) {
					OnEvent(tmp.Event);
				}
				curEventIdx++;
			}
		}
	}

	private void UpdateTrack()
	{
		// Starts tracks in StartTime order and stops at the first one not yet due.
		for (int i = CurAnimIdx; i < Tracks.Count; i++) {
			TGTrackBase tmp = Tracks[i];
			if (tmp.StartTime <= ProcessedTime) {
				tmp.Start();
				CurAnimIdx++;
			} else
			{
				break;
			}
		}
		
		// Among started tracks, those past StartTime + Duration get End once, guarded by
		// isPlaying, and the rest get Update. Example: StartTime 1 with Duration 2 ends once
		// ProcessedTime reaches 3. A track whose whole span passes within one frame is started and
		// ended in the same call without an Update.
		for (int i = 0; i < CurAnimIdx; i++) {
			TGTrackBase tmp = Tracks[i];
			if (tmp.StartTime + tmp.Duration <= ProcessedTime) {
				if (tmp.isPlaying) {
				    tmp.End();
				}
			} else {
				tmp.Update(ProcessedTime);
			}
		}

        // Looping subtracts Length to carry over the excess, for example 5.02 with Length 5
        // becomes 0.02. Events due before the wrap or stop fire first, and looping rewinds them.
        if (ProcessedTime > Length) {
            FireDueEvents();
            if (IsLoop) {
                ProcessedTime -= Length;
                // Resetting the index makes every track Start again on the next call.
                CurAnimIdx = 0;
                curEventIdx = 0;
            } else {
                Stop();
                if (OnComplete != null) {
                    OnComplete();
				}
            }
        }
	}
	
	/// <summary>
	/// Instantiates one inactive copy of each spawn track's prefab under PreLoadRoot, across all
	/// assets. A prefab name already in the shared dictionary is skipped, so the first copy for
	/// each name is the one kept for every movie.
	/// </summary>
	public void PreLoadPrefabs(GameObject PreLoadRoot)
	{
		for (int i=0;i<MovieDatas.Count;i++)
		{
			TGMovieData tmpMovieData = MovieDatas[i];
			for (int j=0;j<tmpMovieData.PrefabSpawnTracks.Count;j++)
			{
				TGPrefabSpawnTrack tmpTrack = tmpMovieData.PrefabSpawnTracks[j];
				if (tmpTrack.PrefabObject)
				{
					if (PreloadPrefabs.ContainsKey(tmpTrack.PrefabObject.name))
					{
						continue;
					}
					GameObject go = GameObject.Instantiate(tmpTrack.PrefabObject);
					go.transform.parent = PreLoadRoot.transform;
					go.SetActive(false);
					PreloadPrefabs.Add(tmpTrack.PrefabObject.name, go);
				}
			}
		}
	}
}
