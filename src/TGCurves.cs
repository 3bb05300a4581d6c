using UnityEngine;

/// <summary>
/// Animation curves shared by tweens (ADV character frames, raid chat balloons, the ultimate point
/// flight), set on the scene object that holds this component. Instance is null until that object
/// wakes; callers that can run before check it.
/// </summary>
public class TGCurves : MonoBehaviour
{
	static TGCurves s_Instance;

	public static TGCurves Instance
	{
		get { return s_Instance; }
	}

	public AnimationCurve ADVCharFrameInCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public AnimationCurve ADVCharFrameOutCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public AnimationCurve RaidChatCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public AnimationCurve GetUltiPointX = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public AnimationCurve GetUltiPointY = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	void Awake()
	{
		s_Instance = this;
	}

	void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}
}
