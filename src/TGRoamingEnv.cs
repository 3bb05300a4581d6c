using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Wanders an animated object inside a box, alternating between move and idle animations picked by
/// weight.
/// </summary>
public class TGRoamingEnv : MonoBehaviour 
{

	public Animation    AnimComp;
	
	[Serializable]
	public class AnimInfo
	{
		public bool ForceLoop;
		public string aniName = string.Empty;
		/// <summary>
		/// Relative weight of this clip among its group; the weights need not add up to 1.
		/// </summary>
		public float Props = 0.5f;
	}
	
	public AnimInfo[]   MovingComp;
	public AnimInfo[]   Idles; 
	
	public float        MovingProp = 0.5f;
	public float        IdleProp = 0.5f;
	public float        MoveSpeed = 5f;

	/// <summary>
	/// Offset from the start position, not world space.
	/// </summary>
	public Bounds       MovingArea;
	public bool         RandomSpawn;

    private Vector3     StartPos = Vector3.zero;
    private float       TotalMotionProp;
    private float       TotalMovingAniProp;
    private float       TotalIdleAniProp;
    
    private AnimInfo    CurAnimInfo;
	
	// Use this for initialization
	void Start () 
    {
        // Recorded before any random spawn, so the wander area stays tied to the placed position.
        StartPos = this.transform.localPosition;

		if (RandomSpawn)
		{
			this.transform.localPosition = GetRandomPos();
			this.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0); 
		}
		
		// Weights are summed once here, so changing them at runtime has no effect.
		TotalMotionProp = MovingProp + IdleProp;
		
		for (int i = 0; i < MovingComp.Length; ++i)
		{
			TotalMovingAniProp += MovingComp[i].Props;
		}
		
		for (int i = 0; i < Idles.Length; ++i)
		{
			TotalIdleAniProp += Idles[i].Props;
		}
		
		if (AnimComp != null)
		{
			// Clips loop while the coroutine decides how long each one plays.
			AnimComp.wrapMode = WrapMode.Loop;
		}
		
		StartCoroutine(ResetMotion());
	}

	private Vector3 GetRandomPos()
	{
		Vector3 SpawnPos = StartPos;

		SpawnPos += MovingArea.center;
		// Picks a uniform random point inside the box, including height.
		SpawnPos += new Vector3(UnityEngine.Random.Range(-MovingArea.extents.x, MovingArea.extents.x),
		                        UnityEngine.Random.Range(-MovingArea.extents.y, MovingArea.extents.y), 
		                        UnityEngine.Random.Range(-MovingArea.extents.z, MovingArea.extents.z));

		return SpawnPos;
	}
	
	/// <summary>
	/// 이동동작과 Idle 동작을 번갈아 가면서 실행한다.
	/// 1. 이동과 Idle 중 하나를 선택하여 동작을 시작한다. 이 때 MovingProp에 따라 선택된다
	/// 2. 이동 중이라면 MoveSpeed에 따라 위치를 이동 시키고 Idle에서는 딜레이만 기다린다.
	/// 즉 이동상태에서는 Animation Progress가 이속으로 이루어 지는 반면, Idle에서는 유휴시간을 가진다.
	/// </summary>
	private IEnumerator ResetMotion()
	{
		if (CurAnimInfo != null)
		{
			if (CurAnimInfo.ForceLoop == true)
				yield break; // 강제 반복동작일 경우 다음 상태결정으로 넘어가지 않는다.
		}
		
		if (AnimComp == null)
			yield break;

		// 이동 or Idle 선택
		bool isMove = false;
		
		// Move when the roll falls within MovingProp. With 0.5 and 0.5 the chance of moving is
		// half.
		float RandomVal = UnityEngine.Random.Range(0, TotalMotionProp);
		
		if (RandomVal <= MovingProp)
		{
			isMove = true;
		}
		else
		{
			isMove = false;
		}

		if (isMove == true)
		{
			// 이동 동작을 시작한다.
			// RandomVal에 따라 이동효과를 동일하게 랜덤을 만들어 번갈아 가며 발생 시킨다.
			float start = 0;

			RandomVal = UnityEngine.Random.Range(0, TotalMovingAniProp);

			// Entry 0 is the fallback, and the loop starts at 1, so entry 0's weight never takes
			// part in the roll. MovingComp must not be empty.
			string curAnim = MovingComp[0].aniName;
			AnimInfo newAnim = MovingComp[0];
			
			for (int i = 1; i < MovingComp.Length; ++i)
			{
				if (start + MovingComp[i].Props >= RandomVal)
				{
					curAnim = MovingComp[i].aniName;
					newAnim = MovingComp[i];
					break;
				}
				
				start += MovingComp[i].Props;
			}
			
			// 애니메이션을 시작함
			AnimComp.CrossFade(curAnim, 0.3f);   // Play Move

			Vector3 newPos = GetRandomPos();
            Vector3 way = newPos - this.transform.localPosition; // 록목대상 위치를 잡는다.
			
            // 방향 설정하기
			Vector3 dir = way.normalized;
			// Negated z turns the direction into a yaw angle; 0 and 360 are handled below so the
			// tween does not turn the long way round.
			float angle = Mathf.Atan2(-dir.z, dir.x);
			angle = angle * Mathf.Rad2Deg;

			float curangle = transform.rotation.eulerAngles.y;
			
			// Angle 관계 때문에 생기는 보간 문제 처리
			if (Mathf.Abs(angle) < Mathf.Epsilon || Mathf.Abs(angle - 360f) < Mathf.Epsilon)
			{
				// 이동할 곳이 Forward.z > 0 방향인가 아닌가에 따라 달라진다.
				if (transform.rotation.eulerAngles.y > 180)
				{
					angle = 359;
				}
			}
			else if (Mathf.Abs(curangle) < 2 || Mathf.Abs(curangle - 360) < 2)
			{
				if (angle > 180)
				{
					transform.rotation = Quaternion.Euler(0, 359, 0);
				}
				else
				{
					transform.rotation = Quaternion.Euler(0, 0, 0);
				}
			}
			
			CurAnimInfo = newAnim;
			
			TweenRotation.Begin(gameObject, 0.3f, Quaternion.Euler(0, angle, 0)).method = UITweener.Method.EaseInOut;

			yield return TGUtil.GetWaitForSeconds(0.1f);

			// Travel time is distance over speed. A distance of 10 at speed 5 takes 2 seconds; a
			// MoveSpeed of 0 gives an infinite wait.
			float duration = way.magnitude / MoveSpeed;

			TweenPosition.Begin(gameObject, way.magnitude / MoveSpeed, newPos);
			yield return TGUtil.GetWaitForSeconds(duration);
		}
		else
		{
			// Idle 동작을 시작한다.
			float start = 0;

			RandomVal = UnityEngine.Random.Range(0, TotalIdleAniProp);
			
			AnimInfo newAnim = Idles[0];
			string curAnim = Idles[0].aniName;
			
			// An idle clip that loops for good is taken only on the first pick, so a wander never
			// falls into one later.
			for (int i = 1; i < Idles.Length; ++i)
			{
				if (start + Idles[i].Props >= RandomVal)
				{
					if (CurAnimInfo == null || Idles[i].ForceLoop == false)
					{
						curAnim = Idles[i].aniName;
						newAnim = Idles[i];
						break;
					}
				}
				
				start += Idles[i].Props;
			}
			
			// 애니메이션을 시작함
			AnimComp.CrossFade(curAnim, 0.1f);

			float skipTime = 0.0f;

			// On the first idle, start at a random point within the first half of the clip so
			// creatures spawned together do not move in step.
			if(CurAnimInfo == null)
			{
				if (AnimComp[curAnim] != null)
				{
				    	skipTime = UnityEngine.Random.Range(0.0f, AnimComp[curAnim].length * 0.5f);
				    	AnimComp[curAnim].time = skipTime;
				}
			}

			CurAnimInfo = newAnim;

		    // Waits out the rest of the clip plus a small margin; the clip must exist or GetClip
		    // returns null.
		    yield return TGUtil.GetWaitForSeconds(AnimComp.GetClip(curAnim).length + 0.1f - skipTime);
		}

		// Restarts itself as a new coroutine instead of looping, one step per call.
		StartCoroutine(ResetMotion());
	}
}
