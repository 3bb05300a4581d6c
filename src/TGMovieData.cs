/*
 * Asset that stores one sequence: a list for each track kind plus event strings in "time:name"
 * form, which TGMovie clones and parses in Init. Clear and RemoveTrack change the track lists in
 * place. Clone produces a separate asset whose lists are refilled with each track's Clone result
 * instead of holding the original track objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGMovieData : ScriptableObject {
	
	public List<TGAnimPlayTrack> AnimPlayTracks = new List<TGAnimPlayTrack>();
    public List<TGPrefabSpawnTrack> PrefabSpawnTracks = new List<TGPrefabSpawnTrack>();
	public List<TGObjectActiveTrack> ObjectActiveTracks = new List<TGObjectActiveTrack>();
	public List<TGMaterialAnimTrack> MaterialAnimTracks = new List<TGMaterialAnimTrack>();
	public List<TGScaleAnimTrack> ScaleAnimTracks = new List<TGScaleAnimTrack>();
	public List<TGPosAnimTrack> PosAnimTracks = new List<TGPosAnimTrack>();
	public List<TGNGUIColorAnimTrack> NGUIColorAnimTracks = new List<TGNGUIColorAnimTrack>();
	public List<TGCameraTrack> CameraTracks = new List<TGCameraTrack>();
	public List<TGMessageTrack> MessageTracks = new List<TGMessageTrack>();
	public List<TGSceneEffectTrack> SceneEffectTracks = new List<TGSceneEffectTrack>();
	
	/// <summary>
	/// Each entry is "time:name", for example "0.5:Hit"; TGMovie parses these with the invariant
	/// culture.
	/// </summary>
	public List<string> Events = new List<string>();

	/// <summary>
	/// Empties every track list; Events is left as it is.
	/// </summary>
	public void Clear()
	{
		AnimPlayTracks.Clear();
		PrefabSpawnTracks.Clear();
		MaterialAnimTracks.Clear();
		NGUIColorAnimTracks.Clear();
		ScaleAnimTracks.Clear();
		PosAnimTracks.Clear();
		ObjectActiveTracks.Clear();
		CameraTracks.Clear();
		MessageTracks.Clear();
		SceneEffectTracks.Clear();
	}

	/// <summary>
	/// Removes the first entry, checking the lists in this order, that is the same object as
	/// InTrack, and does nothing if none matches. Returning right after Remove stops the foreach
	/// from going on over a list it has just changed.
	/// </summary>
	public void RemoveTrack(TGTrackBase InTrack)
	{
		foreach (TGAnimPlayTrack track in AnimPlayTracks) {
			if (InTrack == track) {
				AnimPlayTracks.Remove(track);
				return;
			}
		}
		
		foreach (TGPrefabSpawnTrack track in PrefabSpawnTracks) {
			if (InTrack == track) {
				PrefabSpawnTracks.Remove(track);
				return;
			}
		}
		
		foreach (TGObjectActiveTrack track in ObjectActiveTracks) {
			if (InTrack == track) {
				ObjectActiveTracks.Remove(track);
				return;
			}
		}
		
		foreach (TGMaterialAnimTrack track in MaterialAnimTracks) {
			if (InTrack == track) {
				MaterialAnimTracks.Remove(track);
				return;
			}
		}
		
		foreach (TGScaleAnimTrack track in ScaleAnimTracks) {
			if (InTrack == track) {
				ScaleAnimTracks.Remove(track);
				return;
			}
		}
		
		foreach (TGPosAnimTrack track in PosAnimTracks) {
			if (InTrack == track) {
				PosAnimTracks.Remove(track);
				return;
			}
		}
		
		foreach (TGNGUIColorAnimTrack track in NGUIColorAnimTracks) {
			if (InTrack == track) {
				NGUIColorAnimTracks.Remove(track);
				return;
			}
		}
		
		foreach (TGCameraTrack track in CameraTracks) {
			if (InTrack == track) {
				CameraTracks.Remove(track);
				return;
			}
		}
		
		foreach (TGMessageTrack track in MessageTracks) {
			if (InTrack == track) {
				MessageTracks.Remove(track);
				return;
			}
		}
		
		foreach (TGSceneEffectTrack track in SceneEffectTracks) {
			if (InTrack == track) {
				SceneEffectTracks.Remove(track);
				return;
			}
		}
	}
	
	/// <summary>
	/// Instantiate copies the asset. Each track list is then cleared and refilled with each track's
	/// Clone result, so the copy's lists hold the cloned tracks and not the original ones. Events
	/// is not rebuilt here.
	/// </summary>
	public TGMovieData Clone()
	{
		TGMovieData mdata = Instantiate(this);
		
		mdata.AnimPlayTracks.Clear();
		foreach (TGAnimPlayTrack track in AnimPlayTracks) {
		    mdata.AnimPlayTracks.Add(track.Clone());
		}
		
		mdata.PrefabSpawnTracks.Clear();
        foreach (TGPrefabSpawnTrack track in PrefabSpawnTracks)
        {
            mdata.PrefabSpawnTracks.Add(track.Clone());
        }

		mdata.ObjectActiveTracks.Clear();
		foreach (TGObjectActiveTrack track in ObjectActiveTracks) {
		    mdata.ObjectActiveTracks.Add(track.Clone());
		}
		
		mdata.MaterialAnimTracks.Clear();
		foreach (TGMaterialAnimTrack track in MaterialAnimTracks) {
		    mdata.MaterialAnimTracks.Add(track.Clone());
		}
		
		mdata.ScaleAnimTracks.Clear();
		foreach (TGScaleAnimTrack track in ScaleAnimTracks) {
		    mdata.ScaleAnimTracks.Add(track.Clone());
		}
		
		mdata.PosAnimTracks.Clear();
		foreach (TGPosAnimTrack track in PosAnimTracks) {
		    mdata.PosAnimTracks.Add(track.Clone());
		}
		
		mdata.NGUIColorAnimTracks.Clear();
		foreach (TGNGUIColorAnimTrack track in NGUIColorAnimTracks) {
		    mdata.NGUIColorAnimTracks.Add(track.Clone());
		}
		
		mdata.CameraTracks.Clear();
		foreach (TGCameraTrack track in CameraTracks) {
		    mdata.CameraTracks.Add(track.Clone());
		}
		
		mdata.MessageTracks.Clear();
		foreach (TGMessageTrack track in MessageTracks) {
		    mdata.MessageTracks.Add(track.Clone());
		}
		
		mdata.SceneEffectTracks.Clear();
		foreach (TGSceneEffectTrack track in SceneEffectTracks) {
		    mdata.SceneEffectTracks.Add(track.Clone());
		}

		return mdata;
	}
}
