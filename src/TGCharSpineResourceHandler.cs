/*
 * Drives a character drawn by two Spine skeleton prefabs, a front one and a back one, which are
 * swapped by facing angle so that normally only one side is active. CreateResource loads and
 * scales the prefabs under the character, choosing which sides to load from battle mode, raid slot
 * and corps number, and stores a matrix from skeleton space to character space.
 * AddEventHandleDatas must run afterwards to attach the event helpers. Most later calls find the
 * active side by checking whether the front resource object is active, then route to that side's
 * SkeletonAnimation or TGMovie; in playback a movie clip of the same name wins over a skeleton
 * animation. RotateData carries the running animation across when the side changes, and
 * GetBonePosition caches bones per side and maps them through the stored matrix.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TGCharSpineResourceHandler : TGCharResourceHandler
{
    /// <summary>
    /// Cleared at the start of CreateResource and set only when it reaches its end, so an early
    /// return there leaves RotateData doing nothing.
    /// </summary>
    bool LoadingFinished = false;

    public GameObject m_charResourceB;

    public GameObject m_charResourceF;

    public SkeletonAnimation SAB = null;

    public SkeletonAnimation SAF = null;

    public TGBillboard BillboardB = null;

    public TGBillboard BillboardF = null;

    public TGAnimationEventHelperSpine AnimEventHelperB = null;

    public TGAnimationEventHelperSpine AnimEventHelperF = null;

    public TGMovie MovieB = null;

    public TGMovie MovieF = null;

    /// <summary>
    /// Bone caches keyed by bone name, one per skeleton, filled lazily by GetBonePosition and
    /// emptied on create and destroy.
    /// </summary>
    Dictionary<string, Spine.Bone> SABBones = new Dictionary<string, Spine.Bone>();

    Dictionary<string, Spine.Bone> SAFBones = new Dictionary<string, Spine.Bone>();


    /// <summary>
    /// Maps points from the active skeleton's local space into the character's local space; rebuilt
    /// in CreateResource and whenever RotateData picks a side.
    /// </summary>
    Matrix4x4 MatrixToParent = new Matrix4x4();

    /// <summary>
    /// Checks the skeleton GameObject's own active flag, not the resource root's, and returns the
    /// back skeleton whenever the front one is inactive.
    /// </summary>
    public SkeletonAnimation SA
    {
        get
        {
            if (SAF.gameObject.activeSelf)
            {
                return SAF;
            }
            else
            {
                return SAB;
            }
        }
    }

	public override void CreateResource()
	{
		// The front bone cache is always emptied here, but the back cache only when the back
		// prefab is about to be loaded.
		LoadingFinished = false;

		SAFBones.Clear();

		TGBattleCharacter tGBattleCharacter = CharBase as TGBattleCharacter;

		bool ChageSpine = false;
		bool isEnemy = false;
		// Decides which sides to load. Outside raids, an enemy loads only the front. In a raid, a
		// friendly character loads only the back when ChageSpine is true, otherwise only the
		// front. Any other case loads both. For example, in slot 1 CorpsNum 2 gives false (front
		// only) and CorpsNum 1 gives true (back only). A slot index outside 0 to 3 leaves
		// ChageSpine false.
		if (tGBattleCharacter && !tGBattleCharacter.NeedLoadAllCharResource() && TGBattle.Instance)
		{
			if (TGBattle.Instance.BattleMode != TGBattle.BattleModeEnum.BM_RAID)
			{
				if(!tGBattleCharacter.IsFriendly)
				{
					isEnemy = true;
					ChageSpine = false;
				}
			}
			else
			{
				if(tGBattleCharacter.IsFriendly)
				{
					if(TGRaidManager.Instance.RaidRoomSlotIdx == 0)
						ChageSpine = tGBattleCharacter.CorpsNum % 2 == 0;
					else if(TGRaidManager.Instance.RaidRoomSlotIdx == 1)
					{
						if(tGBattleCharacter.CorpsNum == 2 || tGBattleCharacter.CorpsNum == 3)
							ChageSpine = false;
                        else
						    ChageSpine = true;
                    }
					else if(TGRaidManager.Instance.RaidRoomSlotIdx == 2)
					{
                        if (tGBattleCharacter.CorpsNum == 2 || tGBattleCharacter.CorpsNum == 3)
                            ChageSpine = true;
                        else
                            ChageSpine = false;
                    }
					else if(TGRaidManager.Instance.RaidRoomSlotIdx == 3)
						ChageSpine = tGBattleCharacter.CorpsNum % 2 == 1;
                    isEnemy = true;
                }
			}
		}
		
		// The front is skipped only for the raid case where ChageSpine picked the back side.
		if(!isEnemy || !ChageSpine)
		{
			GameObject frontPrefab = TGLoader.Load("Character/" + CharPrefabTable.Race + "/" + CharPrefabTable.Prefab + "_F", "prf") as GameObject;
			if (frontPrefab != null)
			{
				m_charResourceF = GameObject.Instantiate(frontPrefab);
			}

			// No front instance means nothing further can be set up, and LoadingFinished stays
			// false.
			if (m_charResourceF == null)
			{
				return;
			}


            SAF = m_charResourceF.GetComponentInChildren<SkeletonAnimation>();
			SAF.OnAwake();
			GameObject f = TGUtil.GetChild(m_charResourceF.transform, "root");
            // Base root scale is 1/36 × 0.5 = 1/72 on each axis.
            f.transform.localScale = new Vector3(1f / 36f, 1f / 36f, 1f / 36f) * 0.5f;
            // x and y are then multiplied by the prefab's pivot scale and ScaleBonus, z by
            // ScaleBonus alone; with pivot (2, 2) and bonus (1, 1, 1) the result is (1/36, 1/36,
            // 1/72).
            f.transform.localScale = new Vector3(f.transform.localScale.x * CharPrefabTable.Pivots.Scale.x * ScaleBonus.x, f.transform.localScale.y * CharPrefabTable.Pivots.Scale.y* ScaleBonus.y, f.transform.localScale.z * ScaleBonus.z);

            // Assigning transform.parent keeps the world pose, so scale and position are reset
            // next so the resource sits at the character origin and only the root child carries
            // the scale.
            m_charResourceF.transform.parent = CharBase.transform;
            m_charResourceF.transform.localScale = Vector3.one;
            m_charResourceF.transform.localPosition = Vector3.zero;

            BillboardF = m_charResourceF.GetComponent<TGBillboard>();

            if (BillboardF == null)
            {
                BillboardF = m_charResourceF.AddComponent<TGBillboard>();
            }
            // Marks this billboard as the front side; the back one gets false.
            BillboardF.IsFront = true;

            MovieF = m_charResourceF.GetComponentInChildren<TGMovie>();
            if (MovieF)
            {
                // Movie events feed OnEvent and OnMovieComplete, which act on whichever side is
                // active when they fire.
                MovieF.OnEvent += OnEvent;
                MovieF.OnComplete += OnMovieComplete;
                MovieF.NeedUpdateAlways = true;
            }
        }

		if (CharPrefabTable.Type == TGEnums.CharPrefabTypes.Spine)
		{
			if(!isEnemy || ChageSpine)
			{
				SABBones.Clear();
				GameObject backPrefab = TGLoader.Load("Character/" + CharPrefabTable.Race + "/" + CharPrefabTable.Prefab + "_B", "prf") as GameObject;
				if (backPrefab != null)
				{
					m_charResourceB = GameObject.Instantiate(backPrefab);
				}

				// A missing back prefab makes the back slot share the front instance, which is
				// already scaled and hooked, so only its components are looked up again.
				if (m_charResourceB == null)
				{
					m_charResourceB = m_charResourceF;

					// Reached when the front was skipped and the back failed too; LoadingFinished
					// stays false.
					if (m_charResourceB == null)
					{
						return;
					}

					SAB = m_charResourceB.GetComponentInChildren<SkeletonAnimation>();
					BillboardB = m_charResourceB.GetComponent<TGBillboard>();
					MovieB = m_charResourceB.GetComponentInChildren<TGMovie>();
				}
				else
				{
					SAB = m_charResourceB.GetComponentInChildren<SkeletonAnimation>();
					SAB.OnAwake();
					GameObject b = TGUtil.GetChild(m_charResourceB.transform, "root");
                    b.transform.localScale = new Vector3(1f / 36f, 1f / 36f, 1f / 36f) * 0.5f;
                    b.transform.localScale = new Vector3(b.transform.localScale.x * CharPrefabTable.Pivots.Scale.x * ScaleBonus.x, b.transform.localScale.y * CharPrefabTable.Pivots.Scale.y * ScaleBonus.y, b.transform.localScale.z * ScaleBonus.z);

                    m_charResourceB.transform.parent = CharBase.transform;
                    m_charResourceB.transform.localScale = Vector3.one;
                    m_charResourceB.transform.localPosition = Vector3.zero;

                    BillboardB = m_charResourceB.GetComponent<TGBillboard>();

                    if (BillboardB == null)
                    {
                        BillboardB = m_charResourceB.AddComponent<TGBillboard>();
                    }
                    BillboardB.IsFront = false;

                    MovieB = m_charResourceB.GetComponentInChildren<TGMovie>();
                    if (MovieB)
                    {
                        MovieB.OnEvent += OnEvent;
                        MovieB.OnComplete += OnMovieComplete;
                        MovieB.NeedUpdateAlways = true;
                    }
                }

			}
		}
		else
		{
			// Non-Spine prefab types use the front instance for both slots, so both sides refer to
			// the same object.
			m_charResourceB = m_charResourceF;
			SAB = m_charResourceB.GetComponentInChildren<SkeletonAnimation>();
			BillboardB = m_charResourceB.GetComponent<TGBillboard>();
			MovieB = m_charResourceB.GetComponentInChildren<TGMovie>();
		}

		if (SAF)
		{
            // Uses the front skeleton when one exists, otherwise the back one, to seed the
            // skeleton-to-character matrix before any rotation.
            MatrixToParent = CharBase.transform.worldToLocalMatrix * SAF.gameObject.transform.localToWorldMatrix;
        }
		else
		{
            MatrixToParent = CharBase.transform.worldToLocalMatrix * SAB.gameObject.transform.localToWorldMatrix;
		}
        LoadingFinished = true;
	}
	
	/// <summary>
	/// Call after CreateResource: it applies the character's animation mix tweaks to each skeleton
	/// that exists and makes sure each resource root has a TGAnimationEventHelperSpine. When both
	/// slots share one object, the back lookup finds the helper just added for the front, so both
	/// fields hold the same component.
	/// </summary>
	public override void AddEventHandleDatas()
	{
		if (SAF)
		{
			CharBase.TweakAnimationMixData(SAF);
		}
		
		if( SAB )
		{
			CharBase.TweakAnimationMixData(SAB);
		}

		if (m_charResourceF)
		{
			AnimEventHelperF = m_charResourceF.GetComponent<TGAnimationEventHelperSpine>();
			if ( AnimEventHelperF == null )
			{
				AnimEventHelperF = m_charResourceF.AddComponent<TGAnimationEventHelperSpine>();
			}
		}

		if( m_charResourceB )
		{
			AnimEventHelperB = m_charResourceB.GetComponent<TGAnimationEventHelperSpine>();
			if( AnimEventHelperB == null )
			{
				AnimEventHelperB = m_charResourceB.AddComponent<TGAnimationEventHelperSpine>();
			}
		}
	}
	
	/// <summary>
	/// Toggles both resource roots together; RotateData later decides which one stays visible.
	/// </summary>
	public override void SetActive(bool isActive)
	{
		if (m_charResourceB)
		{
			m_charResourceB.SetActive(isActive);
		}

		if (m_charResourceF)
		{
			m_charResourceF.SetActive(isActive);
		}
	}
	
	/// <summary>
	/// Drops all component references and both bone caches, then destroys both resource roots.
	/// </summary>
	public override void DestroyResource()
	{
		CharBase = null;
		BillboardF = null;
		BillboardF = null;
		SAB = null;
		SAF = null;
		BillboardB = null;
		BillboardF = null;
		
		AnimEventHelperB = null;
		AnimEventHelperF = null;

		SABBones.Clear();
        SAFBones.Clear();

		if (m_charResourceB)
		{
			GameObject.Destroy(m_charResourceB);
			m_charResourceB = null;
		}

		if (m_charResourceF)
		{
			GameObject.Destroy(m_charResourceF);
			m_charResourceF = null;
		}
	}

	/// <summary>
	/// Picks the side and mirroring from Angle in degrees, then carries the running animation over
	/// to the newly shown skeleton. Examples: 300 shows the back unflipped, 200 the front
	/// unflipped, 100 the front flipped, and 45 or exactly 360 the back flipped. The boundary 271
	/// (360 − 89) falls to the front unflipped.
	/// </summary>
	public override void RotateData(Vector3 Forward, Vector3 WorldBaseDir, float Angle)
	{
		if (!LoadingFinished)
			return;

		if (m_charResourceF == null && m_charResourceB == null) 
		{
			return;
		}

		// The side visible before this call, used as the source of the animation to carry over.
		GameObject baseResource = m_charResourceF && m_charResourceF.activeSelf ? m_charResourceF : m_charResourceB;

		if (baseResource == null)
		{
			return;
		}

		SkeletonAnimation baseSkeletonAnimation = baseResource.GetComponentInChildren<SkeletonAnimation> ();

		if (baseSkeletonAnimation == null)
		{
			return;
		}

		// Without an entry on track 0 there is nothing to carry over, and the method returns
		// before any side is switched.
		if (baseSkeletonAnimation.state == null || baseSkeletonAnimation.state.GetCurrent (0) == null) 
		{
			return;
		}

		string animName = baseSkeletonAnimation.AnimationName;
		float  animTime = baseSkeletonAnimation.state.GetCurrent (0).Time;
		float  animTimeScale = baseSkeletonAnimation.timeScale;

		GameObject curResource = null;

		if(Angle > 360f-89.0f && Angle < 360f)	
		{
            // 3:00
            curResource = m_charResourceB;

            if(m_charResourceF)
            {
                m_charResourceF.SetActive(false);
            }

            if(m_charResourceB)
            {
                m_charResourceB.SetActive(true);
            }

            BillboardB.Flip = false;
		}
		else if (Angle >= 180f && Angle <= 360f-89f)	
		{
            // 6:00
            curResource = m_charResourceF;

            if(m_charResourceB)
            {
                m_charResourceB.SetActive(false);
            }

            if(m_charResourceF)
            {
                m_charResourceF.SetActive(true);
            }

            BillboardF.Flip = false;
		}
		else if (Angle >= 89f && Angle < 180f)	
		{
            // 9:00
            curResource = m_charResourceF;

            if(m_charResourceB)
            {
                m_charResourceB.SetActive(false);
            }

            if(m_charResourceF)
            {
                m_charResourceF.SetActive(true);
            }

            BillboardF.Flip = true;
		}
		else
		{
            // 12:00
            curResource = m_charResourceB;

            if(m_charResourceF)
            {
                m_charResourceF.SetActive(false);
            }

            if(m_charResourceB)
            {
                m_charResourceB.SetActive(true);
            }

            BillboardB.Flip = true;
        }

        if ( (SAF == null && SAB == null) || CharBase == null )
        {
            return;
        }

        // Recomputes the bone mapping for the side just chosen so GetBonePosition follows the
        // visible skeleton.
        if (curResource == m_charResourceF)
        {
            MatrixToParent = CharBase.transform.worldToLocalMatrix * SAF.transform.localToWorldMatrix;
        }
        else
        {
            MatrixToParent = CharBase.transform.worldToLocalMatrix * SAB.transform.localToWorldMatrix;
        }

        // Only a real side change copies loop flag, animation name and time scale onto the new
        // skeleton, and playback there restarts at time 0.
        if(curResource != baseResource && baseSkeletonAnimation)	
		{
			SkeletonAnimation curSA = null;

			if (curResource == m_charResourceF)
			{
				curSA = SAF;
			} 
			else 
			{
				curSA = SAB;
			}

			if (curSA != null)
			{
				curSA.loop = baseSkeletonAnimation.loop;
				curSA.AnimationName = animName;
				curSA.SetTime(0f);
				curSA.timeScale = animTimeScale;
			}
		}
	}

	/// <summary>
	/// Plays on the active side: a movie clip with that name is played if the side's TGMovie has
	/// one, otherwise the skeleton is driven directly.
	/// </summary>
	public override void PlayAnimation(string animName, bool IsLoop, float animSpeedScale )
	{
		if (m_charResourceF == null && m_charResourceB == null) 
		{
			return;
		}

        SkeletonAnimation playerCmpt = null;
        TGMovie movieCmpt = null;
		if(m_charResourceF && m_charResourceF.activeSelf)
		{
			playerCmpt = SAF;
			movieCmpt = MovieF;
		}
		else
		{
            playerCmpt = SAB;
			movieCmpt = MovieB;
		}

		if (playerCmpt == null || playerCmpt.state == null)
		{
			return;
		}

        if(movieCmpt && movieCmpt.HasMovie(animName))
        {
            movieCmpt.Play(animName);
        }
        else
        {
            playerCmpt.loop = IsLoop;
            // Rewinds whatever is on track 0 before the new name is applied.
            if (playerCmpt.state != null && playerCmpt.state.GetCurrent(0) != null)
            {
                playerCmpt.state.GetCurrent(0).Time = 0f;
            }

            // A name the skeleton lacks is replaced by "idle", and the checks below then see
            // "idle".
            if (playerCmpt.state.GetAnimation(animName) == null)
            {
                animName = "idle";
            }

            playerCmpt.AnimationName = animName;
            playerCmpt.timeScale = animSpeedScale;
            TGLogHandler.DebugLog(playerCmpt.AnimationName, TGLog.LogType.Anim);

            if (CharBase as TGBattleCharacter)
            {
                if (animName == "hit")
                {
                    // Flashes the character red for a hit, except for the raid boss during a raid
                    // battle.
                    if (TGBattle.Instance.BattleMode != TGBattle.BattleModeEnum.BM_RAID || TGRaid.raidInstance.RaidBoss != CharBase)
                    {
                        CharBase.AddColorAniComp(10, Color.red, Color.red, false, 0.18f, 0.18f);
                    }
                }
                else if (animName == "disabled")
                {
                    // The "disabled" animation deactivates every BoneFollower object under the
                    // character.
                    BoneFollower[] bonefollowers = CharBase.GetComponentsInChildren<BoneFollower>();
                    foreach (var bf in bonefollowers)
                        bf.gameObject.SetActive(false);
                }
            }
        }
	}

	/// <summary>
	/// With a TGMovie on the active side only the movie's time scale changes; the skeleton's
	/// timeScale is left as it is.
	/// </summary>
	public override void SetTimeScale( float InTimeScale )
	{
		if (m_charResourceF == null && m_charResourceB == null)
        {
            return;
        }

        SkeletonAnimation playerCmpt = null;
        TGMovie movieCmpt = null;
        if (m_charResourceF && m_charResourceF.activeSelf)
        {
            playerCmpt = SAF;
            movieCmpt = MovieF;
        }
        else
        {
            playerCmpt = SAB;
            movieCmpt = MovieB;
        }

        if (playerCmpt == null || playerCmpt.state == null)
        {
            return;
        }

        if (movieCmpt)
        {
            movieCmpt.SetTimeScale(InTimeScale);
        }
        else
        {
            playerCmpt.timeScale = InTimeScale;
        }
    }

	/// <summary>
	/// True only when the active skeleton's current name matches and track 0 holds an entry, so a
	/// name left over after the track has been emptied does not count.
	/// </summary>
	public override bool IsPlayingAnimation( string InAnimName )
	{
		if (m_charResourceF == null && m_charResourceB == null)
        {
            return false;
        }

        SkeletonAnimation playerCmpt = null;
        if (m_charResourceF && m_charResourceF.activeSelf)
        {
            playerCmpt = SAF;
        }
        else
        {
            playerCmpt = SAB;
        }

        if (playerCmpt != null)
        {
            if (playerCmpt.AnimationName == InAnimName && playerCmpt.state != null && playerCmpt.state.GetCurrent(0) != null)
            {
                return true;
            }
        }

        return false;
	}

	/// <summary>
	/// Returns an empty string when nothing is loaded or the active side has no skeleton.
	/// </summary>
	public override string GetAnimationName()
	{
        if (m_charResourceF == null && m_charResourceB == null)
        {
            return string.Empty;
        }

        if (m_charResourceF && m_charResourceF.activeSelf)
        {
            if (SAF != null)
            {
                return SAF.AnimationName;
            }
        }
        else
        {
            if (SAB != null)
            {
                return SAB.AnimationName;
            }
        }

        return string.Empty;
    }

	/// <summary>
	/// Returns a bone's position in the character's local space. The first call for a name finds
	/// the bone on the active skeleton and caches it for that side; later calls read the cache. A
	/// missing bone or skeleton returns Vector3.zero and caches nothing, so the search runs again
	/// on the next call.
	/// </summary>
	public override Vector3 GetBonePosition( string InBoneName )
	{
        Spine.Bone bone = null;
        SkeletonAnimation sa = null;
        if (m_charResourceF && m_charResourceF.activeSelf)
        {
            if (SAFBones.ContainsKey(InBoneName))
            {
                bone = SAFBones[InBoneName];
            }
            else
            {
                sa = SAF;
            }
        }
        else
        {
            if (SABBones.ContainsKey(InBoneName))
            {
                bone = SABBones[InBoneName];
            }
            else
            {
                sa = SAB;
            }
        }

        if (bone == null)
        {
            if (sa == null || sa.skeleton == null)
            {
				return Vector3.zero;
            }

            bone = sa.skeleton.FindBone(InBoneName);

            if (bone == null)
            {
                return Vector3.zero;
            }

            if (m_charResourceF && m_charResourceF.activeSelf)
            {
                SAFBones.Add(InBoneName, bone);
            }
            else
            {
                SABBones.Add(InBoneName, bone);
            }
        }

        // Spine bone world coordinates are relative to the skeleton object, so the stored matrix
        // maps them into character space with z fixed at 0.
        return MatrixToParent *new Vector3(bone.worldX, bone.worldY, 0f);
    }

    /// <summary>
    /// Fills the skill's timing lists from the named animation's event keys, read from the front
    /// skeleton when it exists, else the back one. If the skeleton lacks that animation, the events
    /// come from a movie clip of that name instead.
    /// </summary>
    public override void GatherAnimTimingInfosForSkill(TGSkillBase Skill, string AnimationName )
	{
        SkeletonAnimation a = SAF;
        if(a == null)
            a = SAB;

        Spine.Animation anim = a.state.GetAnimation(AnimationName);
        if (anim != null)
        {
            // The skill's total duration is taken from the Spine animation length.
            Skill.TimeDuration = anim.duration;

            for (int i = 0; i < anim.Timelines.Count; i++)
            {
                Spine.EventTimeline timeline = null;
                timeline = anim.Timelines[i] as Spine.EventTimeline;

                if (timeline != null)
                {
                    // tIndex advances once per event, so each event's time is read from the frames
                    // entry at its own position.
                    int tIndex = 0;
                    for (int j = 0; j < timeline.Events.Length; j++)
                    {
                        Spine.Event tEvent = timeline.Events[j];

                        if (tEvent.Data.name == "BeginMove")
                        {
                            Skill.TimeBeginMove.Add(timeline.frames[tIndex]);
                            TGLogHandler.DebugLog("BeginMove : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                        }

                        if (tEvent.Data.name == "BeginAttack")
                        {
                            Skill.TimeBeginAttack.Add(timeline.frames[tIndex]);
                            TGLogHandler.DebugLog("BeginAttack : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                        }

                        if (tEvent.Data.name == "BeginReturn")
                        {
                            Skill.TimeBeginReturn.Add(timeline.frames[tIndex]);
                            TGLogHandler.DebugLog("BeginReturn : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                        }

                        if (tEvent.Data.name == "EndReturn")
                        {
                            // EndReturn is a single value, so a later EndReturn event replaces an
                            // earlier one.
                            Skill.TimeEndReturn = timeline.frames[tIndex];
                            TGLogHandler.DebugLog("EndReturn : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                        }

                        if (tEvent.Data.name == "HitInvoke")
                        {
                            Skill.TimeHit.Add(timeline.frames[tIndex]);
                            TGLogHandler.DebugLog("HitInvoke : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                        }

                        ++tIndex;
                    }
                }
            }
        }
        else if(((MovieF && MovieF.HasMovie(AnimationName)) ||
            (MovieB && MovieB.HasMovie(AnimationName))))
        {
            List<TGMovie.MovieEvent> events = null;
            // Movie events are read from MovieF when it holds this movie, otherwise from MovieB.
            if (MovieF && MovieF.HasMovie(AnimationName))
            {
                MovieF.Init();
                events = MovieF.GetAnimEvents(AnimationName);
            }
            else
            {
                MovieB.Init();
                events = MovieB.GetAnimEvents(AnimationName);
            }

            for (int i = 0; i < events.Count; i++)
            {
                TGMovie.MovieEvent mEvent = events[i];
                
                if (mEvent.Event.Equals("BeginMove"))
                {
                    Skill.TimeBeginMove.Add(mEvent.Time);
                    TGLogHandler.DebugLog("BeginMove : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                }
                else if (mEvent.Event.Equals("BeginAttack"))
                {
                    Skill.TimeBeginAttack.Add(mEvent.Time);
                    TGLogHandler.DebugLog("BeginAttack : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                }
                else if (mEvent.Event.Equals("BeginReturn"))
                {
                    Skill.TimeBeginReturn.Add(mEvent.Time);
                    TGLogHandler.DebugLog("BeginReturn : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                }
                else if (mEvent.Event.Equals("EndReturn"))
                {
                    Skill.TimeEndReturn = mEvent.Time;
                    TGLogHandler.DebugLog("EndReturn : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                }
                else if (mEvent.Event.Equals("HitInvoke"))
                {
                    Skill.TimeHit.Add(mEvent.Time);
                    TGLogHandler.DebugLog("HitInvoke : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                }
            }
        }

        // Pads TimeHit up to the skill's hit count: hit times [0.4] with a count of 3 become [0.4,
        // 0.4, 0.4]; an empty list first gets 0.5 and logs an error, then that value is repeated.
        // A count at or below the list size changes nothing.
        while (Skill.SkillTable.Properties.MeleeAttack.HitCount > Skill.TimeHit.Count)
        {
            if (Skill.TimeHit.Count == 0)
            {
                Skill.TimeHit.Add(0.5f);
                TGLogHandler.DebugLog("not exist HitInvoke : " + AnimationName, TGLog.LogType.Error);
            }
            else
            {
                Skill.TimeHit.Add(Skill.TimeHit[Skill.TimeHit.Count - 1]);
            }
        }
    }

	/// <summary>
	/// Writes to the helper of the active side, so AddEventHandleDatas must have run first.
	/// </summary>
	public override void SetAnimEventReturn( bool isReturn )
	{
        if(m_charResourceF && m_charResourceF.activeSelf)
        {
		    AnimEventHelperF.Return = isReturn;	
        }
        else
        {
		    AnimEventHelperB.Return = isReturn;	
        }
	}

	/// <summary>
	/// Hiding deactivates every child of each skeleton's transform, moves the skeleton to the
	/// invisible layer and sets StopAni. Showing does the reverse, restoring the character layer.
	/// </summary>
	public override void SetInvisible( bool invisible )
	{
		if (invisible)
        {
            if (SAF)
            {
                for (int i = 0; i < SAF.transform.childCount; i++)
                {
                    SAF.transform.GetChild(i).gameObject.SetActive(false);
                }
            }
										
			if (SAB)
            {
                for (int i = 0; i < SAB.transform.childCount; i++)
                {
                    SAB.transform.GetChild(i).gameObject.SetActive(false);
                }
            }
			
			if (SAF)
			{
				SAF.gameObject.layer = TGGlobal.InvisibleLayer;
				SAF.StopAni = true;
			}
									
			if (SAB)
			{
				SAB.gameObject.layer = TGGlobal.InvisibleLayer;
				SAB.StopAni = true;
			}
		}
		else
        {
            if (SAF)
            {
                for (int i = 0; i < SAF.transform.childCount; i++)
                {
                    SAF.transform.GetChild(i).gameObject.SetActive(true);
                }
            }

            if (SAB)
            {
                for (int i = 0; i < SAB.transform.childCount; i++)
                {
                    SAB.transform.GetChild(i).gameObject.SetActive(true);
                }
            }
			
			if (SAF)
			{
				SAF.gameObject.layer = TGGlobal.CharacterLayer;
				SAF.StopAni = false;
			}
									
			if (SAB)
			{
				SAB.gameObject.layer = TGGlobal.CharacterLayer;
				SAB.StopAni = false;
			}
		}
	}
		
	/// <summary>
	/// Only HitInvoke is forwarded, and only to the helper of the side active when the movie fires.
	/// </summary>
	public void OnEvent( string EventName )
	{
        if (m_charResourceF && m_charResourceF.activeSelf)
        {
            if (AnimEventHelperF && EventName == "HitInvoke")
            {
                AnimEventHelperF.HitInvoke();
            }
        }
        else
        {
            if (AnimEventHelperB && EventName == "HitInvoke")
            {
                AnimEventHelperB.HitInvoke();
            }
        }
    }

    /// <summary>
    /// When a movie clip ends, the active skeleton goes back to the character's idle animation on
    /// loop.
    /// </summary>
    public void OnMovieComplete()
    {
        if(m_charResourceF && m_charResourceF.activeSelf)
        {
            SAF.loop = true;
            SAF.AnimationName = this.CharBase.GetIdleName();
        }
        else
        {
            SAB.loop = true;
            SAB.AnimationName = this.CharBase.GetIdleName();
        }
    }

    /// <summary>
    /// When a back movie exists it alone is asked; the front movie is consulted only when there is
    /// no back movie.
    /// </summary>
    public override bool HasMovie(string aniName)
    {
        if (MovieB != null)
        {
            return MovieB.HasMovie(aniName);
        }
        if (MovieF != null)
        {
            return MovieF.HasMovie(aniName);
        }
        return false;
    }

    /// <summary>
    /// Only the front movie's prefabs are preloaded under the given root.
    /// </summary>
    public override void PreLoadEffect(GameObject PreLoadRoot)
    {
        if (MovieF)
        {
            MovieF.PreLoadPrefabs(PreLoadRoot);
        }
    }

    /// <summary>
    /// This returns true while either skeleton is set.
    /// </summary>
    public override bool IsLoaded()
    {
        if (SAF == null && SAB == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Registers the same actor name on every movie present; a null character registers a null
    /// actor.
    /// </summary>
    public override void SetMovieActor(TGBattleCharacter character, string actorName)
    {
        if (MovieB != null)
        {
            if (character)
            {
                MovieB.AddDynamicActor(actorName, character.gameObject);
            }
            else
            {
                MovieB.AddDynamicActor(actorName, null);
            }
        }
        if (MovieF != null)
        {
            if (character)
            {
                MovieF.AddDynamicActor(actorName, character.gameObject);
            }
            else
            {
                MovieF.AddDynamicActor(actorName, null);
            }
        }
    }

    /// <summary>
    /// Checks the active side's skeleton and logs a null-reference entry when that side has none.
    /// </summary>
    public override bool HasAnimation(string InAnimName)
    {
        if (m_charResourceF && m_charResourceF.activeSelf)
        {
            if (SAF == null)
            {
                ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
                return false;
            }

            return SAF.state.GetAnimation(InAnimName) != null;
        }
        else
        {
            if (SAB == null)
            {
                ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
                return false;
            }

            return SAB.state.GetAnimation(InAnimName) != null;
        }
    }

    /// <summary>
    /// When both skeletons exist the back one's lookup is the one used, so a name only on the front
    /// skeleton gives 0.
    /// </summary>
    public override float GetAnimLength(string InAnimName)
    {
        Spine.Animation anim = null;
        if (SAF != null)
            anim = SAF.state.GetAnimation(InAnimName);
        if (SAB != null)
            anim = SAB.state.GetAnimation(InAnimName);

        if(anim != null)
            return anim.duration;

        return 0f;
    }

    /// <summary>
    /// Moves the parent of each skeleton's transform under the new character at zero local
    /// position, then lets both movies reset their battle character.
    /// </summary>
    public override void ChangeParent(TGCharacterBase newChar)
    {
        CharBase = newChar;
        SAB.transform.parent.parent = newChar.transform;
        SAB.transform.parent.localPosition = Vector3.zero;

        SAF.transform.parent.parent = newChar.transform;
        SAF.transform.parent.localPosition = Vector3.zero;

        if (MovieB)
        {
            MovieB.ResetBattleCharacter();
        }
        if (MovieF)
        {
            MovieF.ResetBattleCharacter();
        }
    }
}
