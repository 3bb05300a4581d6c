/*
 * Loads a Spine character prefab, instantiates it under the owning character, and plays animations
 * either through an optional TGMovie component or through the SkeletonAnimation. CreateResource
 * must run first, because it sets m_charResource, SA, Billboard, Movie and the cached matrix that
 * the other methods read. Bones are looked up by name, cached, and transformed by that matrix.
 * Skill timing comes from Spine event timelines or, failing that, from movie events. The hit list
 * is then padded up to the skill's hit count. When a movie completes, SA goes back to the
 * character's looping idle animation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Spine;

public class TGCharSpineSingleResourceHandler : TGCharResourceHandler
{
	public GameObject m_charResource;
	public SkeletonAnimation SA;
	public TGBillboard Billboard;
	public TGAnimationEventHelperSpine AnimEventHelper;
	public TGMovie Movie;
	/// <summary>
	/// Filled lazily by GetBonePosition and cleared in CreateResource, so bones of an earlier
	/// skeleton are not reused.
	/// </summary>
	private Dictionary<string, Bone> SABones = new Dictionary<string, Bone>();
	/// <summary>
	/// Set only at the end of CreateResource; GetBonePosition multiplies every bone position by it.
	/// </summary>
	private Matrix4x4 MatrixToParent = default(Matrix4x4);
	
	public override void CreateResource()
	{
		SABones.Clear();
        // The path is "Character/" + race + "/" + prefab; for example, race "A" and prefab "B"
        // load "Character/A/B" with type "prf".
        GameObject charPrefabResource = TGLoader.Load("Character/" + this.CharPrefabTable.Race + "/" + this.CharPrefabTable.Prefab, "prf") as GameObject;
        if (charPrefabResource == null)
        {
            // Falls back to the back-facing default character so the code below still has a
            // prefab, and logs the missing path.
            charPrefabResource = TGCharacterBase.LoadDefaultCharacter(true);
            TGLogHandler.DebugWarning("not found resource " + this.CharPrefabTable.Race + "/" + this.CharPrefabTable.Prefab);
        }
		
		m_charResource = GameObject.Instantiate(charPrefabResource);
		SA = m_charResource.GetComponentInChildren<SkeletonAnimation>();
		
		// Called right after instantiation, before any other SA member is read here.
		SA.OnAwake();
		
		//character tranfrom
		GameObject main = TGUtil.GetChild(m_charResource.transform, "root");
		// The base scale is 1/36 × 0.5 = 1/72 (about 0.0139) per axis. The next statement
		// multiplies x and y by the pivot scale and ScaleBonus, and z by ScaleBonus only. For
		// example, Pivots.Scale.x 2 and ScaleBonus.x 1.5 give 1/72 × 3 = 1/24.
		main.transform.localScale = new Vector3(1f / 36f, 1f / 36f, 1f / 36f) * .5f;
		main.transform.localScale = new Vector3(
			main.transform.localScale.x * this.CharPrefabTable.Pivots.Scale.x * this.ScaleBonus.x,
			main.transform.localScale.y * this.CharPrefabTable.Pivots.Scale.y * this.ScaleBonus.y ,
			main.transform.localScale.z * this.ScaleBonus.z 
			);
		
		// The instance is placed at the character's origin with unit scale; all size scaling lives
		// on the "root" child set above.
		m_charResource.transform.parent = CharBase.transform;
		m_charResource.transform.localScale = Vector3.one;
		m_charResource.transform.localPosition = Vector3.zero;
            
        // Read without a null check, so the prefab root must carry a TGBillboard.
        Billboard = m_charResource.GetComponent<TGBillboard>();
        Billboard.IsFront = false;
				
		Movie = m_charResource.GetComponentInChildren<TGMovie>();
		// Movie is optional; when present, its events and completion are forwarded to OnEvent and
		// OnMovieComplete.
		if(Movie)
		{
			Movie.OnEvent += OnEvent;
			Movie.OnComplete += OnMovieComplete;
			Movie.NeedUpdateAlways = true;
		}
			
		// Composes SA's local-to-world with CharBase's world-to-local, mapping SA's local space
		// into CharBase's local space. It must come after the reparenting above, or it would
		// capture the transforms from before parenting.
		MatrixToParent = CharBase.transform.worldToLocalMatrix*SA.gameObject.transform.localToWorldMatrix;
	}
	
    /// <summary>
    /// Clears SA's animation name through TweakAnimationMixData, then adds the helper. Until this
    /// runs, AnimEventHelper is null, so OnEvent ignores hits and SetAnimEventReturn cannot be
    /// used.
    /// </summary>
    public override void AddEventHandleDatas()
    {
        CharBase.TweakAnimationMixData(SA);
		AnimEventHelper = m_charResource.AddComponent<TGAnimationEventHelperSpine>();
    }
	
    public override void SetActive(bool isActive)
    {
        m_charResource.SetActive(isActive);
    }
	
    public override void DestroyResource()
    {
        GameObject.Destroy(m_charResource);
    }
	
	/// <summary>
	/// Does nothing; this handler ignores the rotation data.
	/// </summary>
	public override void RotateData(	Vector3 Forward, Vector3 WorldBaseDir, float Angle){ }

    public override void PlayAnimation(string animName, bool IsLoop, float animSpeedScale)
    {
		if( SA == null)
			return;
		
		// A movie with this name takes precedence, and IsLoop and animSpeedScale are not used in
		// that branch.
		if(Movie&&Movie.HasMovie(animName))
		{
			Movie.Play(animName);
		}
		else
		{
			SA.loop = IsLoop;
			
			// Rewinds the current entry on track 0, if there is one, before the animation name
			// changes.
			if (SA.state != null && SA.state.GetCurrent(0) != null)
				SA.state.GetCurrent(0).Time = 0;
			
			SA.AnimationName = animName;
			SA.timeScale = animSpeedScale;
			
			TGLogHandler.DebugLog(SA.AnimationName , TGLog.LogType.Anim);
			
			// Besides playing it, "hit" adds a red color animation under key 10 with frequency and
			// lifetime 0.18. Because the lifetime is not -1, AddColorAniComp does not store it in
			// ColorAniComps.
			if (animName == "hit")
			{
				CharBase.AddColorAniComp(10, Color.red, Color.red, false, 0.18f, 0.18f);
			}
		}
    }
	
	public override bool IsPlayingAnimation(string InAnimName)
	{
		// Compares only SA's animation name, so a clip that is playing through Movie is not
		// reported here.
		if( m_charResource == null)
			return false;
		
		if(SA.AnimationName==InAnimName)
			return true;
		
		return false;
	}

    public override string GetAnimationName()
    {
        return SA.AnimationName;
    }
	
	/// <summary>
	/// Checks the cache, then falls back to SA.skeleton.FindBone. Only found bones are cached, so a
	/// missing name returns Vector3.zero and is searched again on each call. The bone's world x/y,
	/// with z set to 0, is multiplied by MatrixToParent.
	/// </summary>
	public override Vector3 GetBonePosition(string InBoneName)
	{
		Bone b = null;
		if(SABones.ContainsKey(InBoneName))
		{
			b = SABones[InBoneName];
		}
		
		if(b==null)
		{
			if(SA.skeleton==null)
				return Vector3.zero;
			
			b = SA.skeleton.FindBone(InBoneName);
			
			if(b==null)
				return Vector3.zero;
			
			SABones.Add(InBoneName,b);
		}
		
		return MatrixToParent*(new Vector3(b.worldX,b.worldY,0f));
	}
	
    /// <summary>
    /// Spine animations take priority; the movie path is used only when SA's state has no animation
    /// with this name. Either way, the hit list is padded to the skill's hit count at the end.
    /// </summary>
    public override void GatherAnimTimingInfosForSkill(TGSkillBase Skill, string AnimationName)
    {
		Spine.Animation currentAnimation = SA.state.GetAnimation(AnimationName);
		if( currentAnimation != null )
		{
			// TimeDuration is set only on the Spine path.
			Skill.TimeDuration = currentAnimation.duration;
			
			foreach(Timeline timeline in currentAnimation.Timelines)
            {
                EventTimeline eventTimeline = timeline as EventTimeline;
                if (eventTimeline != null)
                {
					 // Events and frames are parallel arrays, so index keeps frames[index] matched
					 // to the event being read.
					 int index = 0;
					  foreach (Spine.Event anEvent in eventTimeline.Events)
	                    {
	                        if (anEvent.Data.name == "BeginMove")
	                        {
	                            Skill.TimeBeginMove.Add(eventTimeline.frames[index]);
								TGLogHandler.DebugLog("BeginMove : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
	                        }
	
	                        if (anEvent.Data.name == "BeginAttack")
	                        {
	                            Skill.TimeBeginAttack.Add(eventTimeline.frames[index]);
								TGLogHandler.DebugLog("BeginAttack : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
	                        }
	                        if (anEvent.Data.name == "BeginReturn")
	                        {
	                            Skill.TimeBeginReturn.Add(eventTimeline.frames[index]);
								TGLogHandler.DebugLog("BeginReturn : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
	                        }
	                        if (anEvent.Data.name == "EndReturn")
	                        {
	                            // EndReturn holds one value, so a later EndReturn event overwrites
	                            // an earlier one.
	                            Skill.TimeEndReturn = eventTimeline.frames[index];
								TGLogHandler.DebugLog("EndReturn : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
	                        }

	                        if (anEvent.Data.name == "HitInvoke")
	                        {
	                            Skill.TimeHit.Add(eventTimeline.frames[index]);
								TGLogHandler.DebugLog("HitInvoke : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
	                        }
	
	                        index++;
	                    }
				}
			}
		}
		else if(Movie != null && Movie.HasMovie(AnimationName))
		{
			// Init is called before GetAnimEvents reads the movie's events.
			Movie.Init();
			
			List<TGMovie.MovieEvent> Events = Movie.GetAnimEvents(AnimationName);
			for(int i=0;i<Events.Count;++i)
			{
				TGMovie.MovieEvent MovieEve = Events[i];
				
				if (MovieEve.Event.Equals("BeginMove"))
                {
                    Skill.TimeBeginMove.Add(MovieEve.Time);
					TGLogHandler.DebugLog("BeginMove : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                }

                else if (MovieEve.Event.Equals("BeginAttack"))
                {
                    Skill.TimeBeginAttack.Add(MovieEve.Time);
					TGLogHandler.DebugLog("BeginAttack : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                }
                else if (MovieEve.Event.Equals("BeginReturn"))
                {
                    Skill.TimeBeginReturn.Add(MovieEve.Time);
					TGLogHandler.DebugLog("BeginReturn : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                }
                else if (MovieEve.Event.Equals("EndReturn"))
                {
                    Skill.TimeEndReturn = MovieEve.Time;
					TGLogHandler.DebugLog("EndReturn : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                }

                else if (MovieEve.Event.Equals("HitInvoke"))
                {
                    Skill.TimeHit.Add(MovieEve.Time);
					TGLogHandler.DebugLog("HitInvoke : " + Skill.TimeBeginMove, TGLog.LogType.Anim);
                }
			}
		}
			
        // Pads TimeHit until it reaches HitCount and never removes entries. With HitCount 3 and no
        // hits, it adds 0.5 and logs an error, then repeats the last value, giving [0.5, 0.5,
        // 0.5]. With hits [0.2], it gives [0.2, 0.2, 0.2]. This also runs when neither source had
        // the animation.
        while (Skill.SkillTable.Properties.MeleeAttack.HitCount > Skill.TimeHit.Count)
        {
            if (Skill.TimeHit.Count == 0)
            {
                Skill.TimeHit.Add(.5f);
                TGLogHandler.DebugLog("not exist HitInvoke : " + AnimationName, TGLog.LogType.Error);
            }
            else
            {
                Skill.TimeHit.Add(Skill.TimeHit[Skill.TimeHit.Count - 1]);
            }
        }
    }

    public override void SetAnimEventReturn(bool isReturn)
    {
        AnimEventHelper.Return = isReturn;
    }

    public override void SetInvisible(bool invisible)
    {
        if (invisible)
        {
            SA.gameObject.layer = TGGlobal.InvisibleLayer;
        }
        else
        {
            SA.gameObject.layer = TGGlobal.CharacterLayer;
        }
    }

    /// <summary>
    /// Only "HitInvoke" is forwarded, and only once AddEventHandleDatas has created the helper.
    /// </summary>
    public void OnEvent(string EventName)
    {
		if(AnimEventHelper&&EventName == "HitInvoke")
		{
			AnimEventHelper.HitInvoke();
		}
    }
	
	/// <summary>
	/// After a movie ends, SA loops the name from CharBase.GetIdleName, which is "idle" unless a
	/// subclass overrides it.
	/// </summary>
	public void OnMovieComplete()
	{
		SA.loop = true;
		SA.AnimationName = (CharBase.GetIdleName());
	}
	
	public override bool HasMovie(string aniName)
	{
		return Movie!=null&&Movie.HasMovie(aniName);
	}
	
	public override void PreLoadEffect(GameObject PreLoadRoot)
	{
		if(Movie)
		{
			Movie.PreLoadPrefabs(PreLoadRoot);
		}
	}
	
	/// <summary>
	/// Loading is synchronous in CreateResource, so this reports true.
	/// </summary>
	public override bool IsLoaded()
	{
		
		return true;
	}
	
	/// <summary>
	/// Moves SA's parent transform under the new character at zero local position. MatrixToParent
	/// is not recomputed here.
	/// </summary>
	public override void ChangeParent(TGCharacterBase newChar)
	{
		CharBase = newChar;
		SA.transform.parent.parent = newChar.transform;
		SA.transform.parent.localPosition = Vector3.zero;
		if(Movie)
		{
			Movie.ResetBattleCharacter();
		}
	}
}
