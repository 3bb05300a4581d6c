/*
 * Keeps the current quality tier, persists it to PlayerPrefs under "Quality", and applies a
 * frame-rate cap and maximum LOD per tier. Other code reaches the live instance through a weak
 * reference and can subscribe to tier changes. It also lowers the resolution on screens taller
 * than 720 pixels, applying the change a few frames later.
 */
using System;
using System.Collections;
using UnityEngine;

public class TGQualitySelector : MonoBehaviour
{
	public static TGQualitySelector Instance
	{
		get
		{
			// Returns null if no instance has run Awake or it has been collected.
			return (TGQualitySelector)TGQualitySelector.s_Instance.Target;
		}
	}

	public TGQualitySelector.QualityType Quality
	{
		get
		{
			return this.curQuality;
		}
		set
		{
			this.ChangeQuality(value);
		}
	}

	public bool HasEnoughMem
	{
		get
		{
			// SystemMemory is set only at the end of Awake, so this is false before then.
			return this.SystemMemory > 1500;
		}
	}

	/// <summary>
	/// Halves both dimensions when the half is at least 720 tall, e.g. 3840×2160 becomes 1920×1080;
	/// otherwise it keeps the aspect at 720 tall, e.g. 1920×1080 becomes ceil(720 × 1.778) =
	/// 1280×720.
	/// </summary>
	public void SetProperResolution()
	{
		bool flag = false;
		if (Screen.height > 720)
		{
			flag = true;
		}
		if (!flag)
		{
			return;
		}
		Screen.fullScreen = true;
		if (Screen.height / 2 >= 720)
		{
			base.StartCoroutine(this.SetResolution(Screen.width / 2, Screen.height / 2, Screen.fullScreen));
		}
		else
		{
			float num = (float)Screen.width / (float)Screen.height;
			base.StartCoroutine(this.SetResolution(Mathf.CeilToInt(720f * num), 720, Screen.fullScreen));
		}
	}

	public IEnumerator SetResolution(int width, int height, bool isfull)
	{
		// Waits three end-of-frame points before applying the resolution.
		yield return TGUtil.WaitForEndOfFrame;
		yield return TGUtil.WaitForEndOfFrame;
		yield return TGUtil.WaitForEndOfFrame;
		Screen.SetResolution(width, height, isfull);
		yield break;
	}

	private void Awake()
	{
		TGQualitySelector.s_Instance.Target = this;
		if (!PlayerPrefs.HasKey("Quality"))
		{
			// First run defaults to Fantastic, and the setter saves that choice.
			this.Quality = TGQualitySelector.QualityType.Fantastic;
		}
		else
		{
			this.Quality = (TGQualitySelector.QualityType)PlayerPrefs.GetInt("Quality");
		}
		this.SystemMemory = SystemInfo.systemMemorySize;
	}

	private void ChangeQuality(TGQualitySelector.QualityType newQuality)
	{
		this.curQuality = newQuality;
		PlayerPrefs.SetInt("Quality", (int)this.curQuality);
		PlayerPrefs.Save();
		// Listeners run before the tier's settings are applied, so they see the new Quality but
		// the old QualitySettings values.
		if (TGQualitySelector.OnChangeQualityDelegate != null)
		{
			TGQualitySelector.OnChangeQualityDelegate();
		}
		switch (newQuality)
		{
		case TGQualitySelector.QualityType.Fantastic:
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = 60;
			QualitySettings.maximumLODLevel = 0;
			break;
		case TGQualitySelector.QualityType.Normal:
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = 30;
			QualitySettings.maximumLODLevel = 1;
			break;
		// Fastest and VeryLow share the 15 fps, LOD 2 settings.
		default:
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = 15;
			QualitySettings.maximumLODLevel = 2;
			break;
		}
		// Stores the tier's base LOD so SetMaxTexLOD offsets from it rather than stacking; for
		// example, Normal (1) plus 1 gives 2 each time.
		this.OriLODValue = QualitySettings.maximumLODLevel;
	}

	public void SetMaxTexLOD(int lod)
	{
		QualitySettings.maximumLODLevel = this.OriLODValue + lod;
	}

	private static WeakReference s_Instance = new WeakReference(null);

	public const int Min2GBMemory = 1500;

	private TGQualitySelector.QualityType curQuality;

	private const string QualityKey = "Quality";

	public static TGQualitySelector.OnChangeQuality OnChangeQualityDelegate;

	[NonSerialized]
	[HideInInspector]
	public int OriLODValue;

	[NonSerialized]
	[HideInInspector]
	public int SystemMemory;

	public enum QualityType
	{
		Fantastic,
		Normal,
		Fastest,
		VeryLow
	}

	public delegate void OnChangeQuality();
}
