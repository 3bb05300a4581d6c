/*
 * A scene component that owns the cinematic root object and the current cinematic, and runs the
 * cinematic coroutines. PlayCinematicRoutine checks for a start hook, loads the script, plays it
 * to the end, checks for an end hook and then resets the town camera bounds. Loading a new
 * cinematic first stops the current one.
 */
using System.Collections;
using UnityEngine;

public class TGCinematicManager : MonoBehaviour {

	#region Singleton
	/// <summary>
	/// A weak reference, so Instance does not keep the manager alive; it is null until Awake runs.
	/// </summary>
	static System.WeakReference s_Instance = new System.WeakReference( null );
	public static TGCinematicManager Instance {
		get {
			return (TGCinematicManager)s_Instance.Target;
		}
	}
    #endregion

	void Awake() {
		s_Instance.Target = this;

		// A root assigned in the inspector is kept; otherwise one is created here and survives
		// scene loads.
		if (CinematicRoot == null) {
			CinematicRoot = new GameObject("CinematicRoot");
			DontDestroyOnLoad(CinematicRoot);
		}
	}

	// 소속 오브젝트.
	public GameObject CinematicRoot;
	
	// 재생 중인 시네마틱.
	TGCinematic CurCinematic;

	public IEnumerator LoadCinematic(string filename) {
		if (CurCinematic != null) {
			CurCinematic.Stop();
		}

		CurCinematic = new TGCinematic();
		yield return StartCoroutine(CurCinematic.Load(filename));
	}
	
	public void PlayCinematic(string filename) {
		StartCoroutine(PlayCinematicRoutine(filename));
	}

	public IEnumerator PlayCinematicRoutine(string filename) {
		CinematicStartAdjustCheck(filename);
		yield return StartCoroutine(LoadCinematic(filename));
		yield return StartCoroutine(CurCinematic.Play());
		CinematicEndAdjustCheck(filename);
		if (TGTown.Instance) {
			TGTown.Instance.ResetCameraBounds();
		}
	}

	void CinematicStartAdjustCheck(string filename) {
		// Only these three script names trigger a TGUtil.Adjust call, with matching names checked
		// again in CinematicEndAdjustCheck.
		if (filename.Equals("Tog_Cinematics_Chap01_1001")) {
			TGUtil.Adjust("0106_play_blackpearl_island_cinema");
		}
		else if (filename.Equals("Tog_Cinematics_Chap01_1049")) {
			TGUtil.Adjust("0164_damd_appear_start");
		}
		else if (filename.Equals("Tog_Cinematics_Chap01_1061")) {
			TGUtil.Adjust("0167_raspia_burn_start");
		}
	}

	void CinematicEndAdjustCheck(string filename) {
		if (filename.Equals("Tog_Cinematics_Chap01_1001")) {
			TGUtil.Adjust("0107_play_blackpearl_island_end");
		}
		else if (filename.Equals("Tog_Cinematics_Chap01_1049")) {
			TGUtil.Adjust("0164_damd_appear_end");
		}
		else if (filename.Equals("Tog_Cinematics_Chap01_1061")) {
			TGUtil.Adjust("0168_raspia_burn_end");
		}
	}
}
