/*
 * Tracks the scene's time of day and weather and lets other code force either one. Awake publishes
 * the component through a weak-reference singleton, and Start loads the rain prefab that
 * ResetWeather later parents under the main camera. ResetTimeOfDay derives the period from the
 * clock unless a forced value is set, and PopulateTOD sends the current period to subscribers of
 * the static OnTODChanged delegate. Both reset methods first try to attach the environment event
 * actor.
 */
using UnityEngine;
using System.Collections;

public class TGEnvSystem : MonoBehaviour 
{
	public delegate void TODChangedDelegate(TimeOfDay day);

	public float TimeOfDayGap = 5.0f;

	[System.NonSerialized]
	[HideInInspector]
	public GameObject 	RainPrefab;

	[System.NonSerialized]
	[HideInInspector]
	public GameObject 	weatherObject;

	[System.NonSerialized]
	[HideInInspector]
	private bool		ForceSetTOD;
	
	[System.NonSerialized]
	[HideInInspector]
	private TimeOfDay	ForcedTOD;
	
	[System.NonSerialized]
	[HideInInspector]
	private TimeOfDay	LastTimeOfDay;

	[System.NonSerialized]
	[HideInInspector]
	private bool		ForceSetWeather;
	
	[System.NonSerialized]
	[HideInInspector]
	private Weather		ForcedWeather;
	
	[System.NonSerialized]
	[HideInInspector]
	private Weather		LastWeather;

	[System.NonSerialized]
	[HideInInspector]
	private TGEnvSystemEventActor	EnvSystemEventActor;
	
	
	public static TODChangedDelegate OnTODChanged = null;
	
	/// <summary>
	/// Held weakly, so this static field alone does not keep the component from being collected.
	/// </summary>
	static System.WeakReference s_Instance = new System.WeakReference(null);
	
	public enum TimeOfDay
	{
		DAY,
		EVENING,
		NIGHT,
	}
	
	public enum Weather
	{
		SUNNY,
		RAINNY,
		WINDY,
	}

	void Awake()
	{
		s_Instance.Target = this;
	}

	IEnumerator Start()
	{
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync(@"TogData/Common/Env_Rain", "prf", TGLoader.AssetType.PERMANENT));

		RainPrefab = TGLoader.Load(@"TogData/Common/Env_Rain", "prf") as GameObject;
	}

	public void			SetTOD(TimeOfDay tod)
	{
		ForceSetTOD = true;
		ForcedTOD = tod;
	}

	public void			SetWeather(Weather weather)
	{
		ForceSetWeather = true;
		ForcedWeather = weather;
	}

	public IEnumerator	SetTODRoutine(TimeOfDay tod)
	{
		ForceSetTOD = true;
		ForcedTOD = tod;

		// LastTimeOfDay only changes in ResetTimeOfDay, so this compares the request with the last
		// clock-derived period, not the last forced one.
		if(ForcedTOD != LastTimeOfDay)
		{
			yield return StartCoroutine(StartChangeTODROutine());
		}
	}

	/// <summary>
	/// Applies the period through the first scene manager found, checked in this order: TGField,
	/// TGTown, TGDungeonField, TGMDungeonField, TGBattleStageManager; with none present nothing
	/// happens.
	/// </summary>
	private IEnumerator StartChangeTODROutine()
	{
		if(TGField.Instance)
		{
			yield return StartCoroutine(TGField.Instance.ApplyTOD());
		}
		else if(TGTown.Instance)
		{
			yield return StartCoroutine(TGTown.Instance.ApplyTOD());
		}
		else if(TGDungeonField.Instance)
		{
			yield return StartCoroutine(TGDungeonField.Instance.ApplyTOD());
		}
		else if(TGMDungeonField.Instance)
		{
			yield return StartCoroutine(TGMDungeonField.Instance.ApplyTOD());
		}
		else if(TGBattleStageManager.Instance)
		{
			yield return StartCoroutine(TGBattleStageManager.Instance.ApplyTOD());
		}
	}

	public void ClearTOD()
	{
		ForceSetTOD = false;
	}

	public void ClearWeather()
	{
		ForceSetWeather = false;

		if(weatherObject)
		{
			Destroy(weatherObject);
			weatherObject = null;
		}
	}

	private void SetEventActor()
	{
		// The lookup repeats on each call until an EnvSystem actor with key ComposeKey(0, 0)
		// exists, and is skipped after that.
		if(EnvSystemEventActor == null)
		{
			TGEventActor eventActor = TGEventManager.Instance.GetEventActor(TGEventActor.EventActorType.EnvSystem, TGEventActor.ComposeKey(0, 0));
			if(eventActor != null)
			{
				EnvSystemEventActor = new TGEnvSystemEventActor();
				EnvSystemEventActor.EventActor = eventActor;
				eventActor.EventActorInterface = EnvSystemEventActor;
				eventActor.ProcessEventImmediately();
			}
		}
	}

	public TimeOfDay ResetTimeOfDay()
	{
		SetEventActor();

		if(ForceSetTOD)
		{
			return ForcedTOD;
		}

		// Minutes since midnight are divided by the gap (truncated to int), and modulo 3 cycles
		// DAY, EVENING, NIGHT; at 10:07 with a gap of 5, 607 / 5 = 121 and 121 % 3 = 1, which is
		// EVENING.
		LastTimeOfDay = (TimeOfDay)((int)(TGEnvSystem.TimeOfDay)(((int)TGUtil.CurTime().TimeOfDay.TotalMinutes) / (int)TimeOfDayGap) % 3);

		return LastTimeOfDay;
	}

	public TimeOfDay GetTimeOfDay()
	{
		if(ForceSetTOD)
		{
			return ForcedTOD;
		}

		return LastTimeOfDay;
	}

	public void PopulateTOD()
	{
		if(OnTODChanged != null)
		{
			if(ForceSetTOD)
			{
				OnTODChanged(ForcedTOD);
			}
			else
			{
				OnTODChanged(LastTimeOfDay);
			}
		}
	}

	public void ResetWeather()
	{
		SetEventActor();

		Weather newWeather = Weather.SUNNY;

		if(ForceSetWeather)
		{
			newWeather = ForcedWeather;
		}
		else
		{
			newWeather = (Weather)Random.Range(0, 3);
		}

		// LastWeather starts as SUNNY, the enum default, so a first SUNNY result returns here; a
		// repeat of the same weather keeps the current effect object.
		if(LastWeather == newWeather)
		{
			return;
		}

		if(weatherObject)
		{
			Destroy(weatherObject);
			weatherObject = null;
		}

		if(newWeather == Weather.RAINNY)
		{
			if(Camera.main)
			{
				weatherObject = Instantiate(RainPrefab);
				weatherObject.transform.parent = Camera.main.transform;
				weatherObject.transform.localPosition = Vector3.zero;
				weatherObject.transform.localScale = Vector3.one;
				weatherObject.transform.localRotation = Quaternion.identity;
			}
		}

		LastWeather = newWeather;
	}

	public void ToggleEffect(bool enable)
	{
		if(weatherObject)
		{
			weatherObject.SetActive(enable);
		}
	}

	public static TGEnvSystem Instance
	{
		get
		{
			return (TGEnvSystem)s_Instance.Target;
		}
	}
}
