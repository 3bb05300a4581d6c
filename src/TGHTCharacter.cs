/*
 * Drives one hero figure in the holy town. It builds the character sprite, picks the sprite frame
 * from the angle between the hero's facing and the camera heading, and either wanders the hero
 * across free grid cells or parks it on a temple or training building node. FollowNode is the
 * movement loop: in the Normal state it walks straight to the goal cell, idles, then starts a new
 * StartFollowNode toward a free neighbouring cell found by GetDirs, so wandering continues by
 * chaining coroutines. A tap plays a voice and a bounce animation. In the player's own town
 * outside construct mode, the tap then either sends a friendship interaction request or selects
 * the hero with an overlay tint. A successful reply spawns a floating heart, and when its tween
 * ends the code checks whether the friendship gain crossed a biography start threshold.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TGHTCharacter : TGCharacterBase
{
    /// <summary>
    /// Selects the branch FollowNode takes: Normal wanders the grid, while Training and GOD attach
    /// the hero to a building node and loop an animation.
    /// </summary>
    public enum HeroState
    {
        Normal,
        Training,
        GOD,
    }

    #region Member && Properties
    [System.NonSerialized, HideInInspector]
    public long HeroID;

    private bool isHeartOK;

    private GameObject Heart;

    /// <summary>
    /// Holds the FollowNode enumerator last created by StartFollowNode, so the next call can stop
    /// it before storing a new one.
    /// </summary>
    private IEnumerator FollowNodeCoroutine;

    [System.NonSerialized, HideInInspector]
    public HeroState eHeroState;

    #region Forward Member
    /// <summary>
    /// Captured in Start and passed to the tap animation as the scale to return to.
    /// </summary>
    private Vector3 oriScale = Vector3.one;

    /// <summary>
    /// Refreshed at each tap from the current local position, because the hero moves between taps.
    /// </summary>
    private Vector3 oriPos = Vector3.one;

    /// <summary>
    /// Facing on the ground plane; the default points diagonally toward negative x and z. Writing
    /// through Forward refreshes the sprite, while writing this field directly does not.
    /// </summary>
    public Vector3 _Forward = new Vector3(-1, 0, -1);

    private TGHolyTownBuilding TrainingBuilding;

    private TGHolyTownBuilding TempleBuilding;

    /// <summary>
    /// Which node of TrainingBuilding the hero occupies; it is passed to GetTrainingNodePos when a
    /// Training leg runs.
    /// </summary>
    private int TrainingBuildingNodeIndex;

    /// <summary>
    /// Every collider under the hero, switched off for the duration of the tap animation.
    /// </summary>
    private Collider[] Colliders;

    private float HeartActionProcess;

    public Vector3 Forward
    {
        get
        {
            return _Forward;
        }
        set
        {
            _Forward = value;
            UpdateSprite();
        }
    }
    #endregion
    #endregion
    #region Functions

    /// <summary>
    /// Caches the colliders and the rest scale and position that StartTapAni relies on, so Start
    /// has to run before the first tap.
    /// </summary>
    private void Start()
    {
        Colliders = GetComponentsInChildren<Collider>();
        oriScale = transform.localScale;
        oriPos = transform.localPosition;
    }

    private void OnDestroy()
    {
        OnDestroyCharacterBase();
    }

    public void OnCharResourceLoaded()
    {
        UpdateSprite();
    }

    #region Sprite && Animation
    /// <summary>
    /// Builds the character resource at unit scale, then multiplies the local scale by the prefab
    /// pivot scale. The z axis reuses the pivot x factor, so a pivot scale of (2, 3) turns (1, 1,
    /// 1) into (2, 3, 2). Nothing happens when no prefab is set.
    /// </summary>
    public void CreateSprite()
    {
        if (CharacterPrefab == null)
        {
            return;
        }

        float scale = 1;
        Vector3 InScale = Vector3.one * scale;
        CharResource = TGCharResourceHandler.CreateCharResourceHandler(this, CharacterPrefab, InScale);
        transform.localScale = new Vector3(transform.localScale.x * CharacterPrefab.Pivots.Scale.x, transform.localScale.y * CharacterPrefab.Pivots.Scale.y, transform.localScale.z * CharacterPrefab.Pivots.Scale.x);
        ResetShadow(InScale);
    }


    /// <summary>
    /// Turns the facing into a 0–360 degree angle relative to the flattened forward of the main
    /// camera's parent, which must exist, and hands it to ResetSprite. Vector3.Angle alone only
    /// gives 0–180, so the sign of the cross product's y picks the side: a quarter turn one way
    /// gives 90 and the other way gives 270.
    /// </summary>
    public void UpdateSprite()
    {
        _Forward.Normalize();
        Vector3 CameraForward = Camera.main.transform.parent.forward;
        // Dropping y compares headings on the ground only, so camera pitch does not change the
        // angle.
        CameraForward.y = 0;
        CameraForward.Normalize();
        float Angle = Vector3.Angle(Forward, CameraForward);
        if (Vector3.Cross(Forward, CameraForward).y < 0)
        {
            Angle = 360f - Angle;
        }

        ResetSprite(Forward, CameraForward, Angle);
    }

    public void SetTrainingBuilding(TGHolyTownBuilding InTrainingBuildding, int InTrainingBuildingNodeIndex)
    {
        this.TrainingBuilding = InTrainingBuildding;
        this.TrainingBuildingNodeIndex = InTrainingBuildingNodeIndex;
    }

    public void SetTempleBuilding(TGHolyTownBuilding InTempleBuildding)
    {
        this.TempleBuilding = InTempleBuildding;
    }

    /// <summary>
    /// Centres the town camera on this hero, shifted by the field camera offset.
    /// </summary>
    public void NeedResetCamera()
    {
        TGTown.Instance.SetCameraPos(transform.position + TGGlobal.FieldCameraOffset);
    }

    public override void LateUpdate()
    {
        base.LateUpdate();
    }

    public void StopFollowNodeCoroutine()
    {
        StopCoroutine(FollowNodeCoroutine);
    }

    /// <summary>
    /// Stops the previously stored walk before storing and running the new one; the caller waits on
    /// the returned enumerator until this leg finishes.
    /// </summary>
    public IEnumerator StartFollowNode(int endLocation, float speed, HeroState IneHeroState)
    {
        if (FollowNodeCoroutine != null)
        {
            StopFollowNodeCoroutine();
        }

        FollowNodeCoroutine = FollowNode(endLocation, speed, IneHeroState);

        yield return FollowNodeCoroutine;
    }
    #endregion


    #region Bahavior Functions

    /// <summary>
    /// Runs one leg of movement. The speed argument is overwritten with 8, so every caller moves at
    /// 8 units per second. Training and GOD snap the hero onto a building node and end there.
    /// Normal walks to the goal cell and then launches the next leg itself, so a Normal hero keeps
    /// wandering.
    /// </summary>
    protected IEnumerator FollowNode(int endLocation, float speed, HeroState IneHeroState)
    {
        speed = 8f;
        // _Location
        int[] curLocationGrid = TGHolyTownSystem.Instance.GetHeroesGridPos(transform.position);
        int _Location = TGNavGridHelper.ComposePos(curLocationGrid[0], curLocationGrid[1]);

        // transform
        Vector3 CurPos = transform.position;
        // Flattening the start point lets the arrival test below compare ground distances only.
        CurPos.y = 0;
        
        // _GoalLocation
        _GoalLocation = endLocation;
        // eHeroState
        eHeroState = IneHeroState;

        // Free neighbours are sampled at the starting cell, before moving; an empty list sends the
        // hero to a fresh position after this leg.
        List<Vector2> Dirs = GetDirs();

        switch (eHeroState)
        {
            case HeroState.GOD:
            {
                TGHolytownbuildingsTable.HolyTownBuilding HTBuildingInfo = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(TempleBuilding.HolyTownBuildingData.Index);

                int[] DestGridPos = TGNavGridHelper.DecomposePos(_GoalLocation);
                Vector3 DestPos = TGHolyTownSystem.Instance.GetTempleNodePos(TempleBuilding);

                // Parenting to the building makes the hero follow that building's transform.
                transform.parent = TempleBuilding.transform;
                transform.position = DestPos;

                PlayAnimation("battle_idle", true);
            }
            break;

            case HeroState.Training:
            {
                int[] DestGridPos = TGNavGridHelper.DecomposePos(_GoalLocation);
                Vector3 DestPos = TGHolyTownSystem.Instance.GetTrainingNodePos(TrainingBuilding, TrainingBuildingNodeIndex);

                transform.parent = TrainingBuilding.transform;
                transform.position = DestPos;

                PlayAnimation("skill1", true);
            }
            break;

            case HeroState.Normal:
            {
                // Reparents to the object named 3DRoot, which undoes any building parent left by a
                // Training or GOD leg.
                transform.parent = GameObject.Find("3DRoot").transform;

                int[] DestGridPos = TGNavGridHelper.DecomposePos(_GoalLocation);
                Vector3 DestPos = TGHolyTownSystem.Instance.GetHeroesPos(DestGridPos[0], DestGridPos[1]);

                // When the hero already stands on the goal within float epsilon, the walk is
                // skipped and the hero goes straight to idle.
                if ((CurPos - DestPos).sqrMagnitude > Mathf.Epsilon)
                {
                    int nodeIdx = 0;

                    Vector3 path = DestPos - CurPos;
                    Vector3 dir = path;
                    dir.y = 0;
                    dir.Normalize();
                    // If the offset is purely vertical, dir is zero; the small share of the old
                    // facing then keeps Forward non-zero, so the hero keeps its heading.
                    Forward = dir + Forward * 0.01f;

                    nodeIdx = nodeIdx + 1;

                    // One time in five, when a free neighbour exists, the hero pauses 0–5 seconds
                    // before setting off, which staggers the heroes' departures.
                    if (Dirs.Count > 0 && UnityEngine.Random.Range(0, 5) == 0)
                    {
                        yield return TGUtil.GetWaitForSeconds(UnityEngine.Random.Range(0, 5.0f));
                    }

                    if (!IsPlayingAnimation("move"))
                    {
                        PlayAnimation("move", true);
                    }

                    float CharMoveSpeed = speed;
                    while (true)
                    {
                        // Advances along the fixed direction by speed times frame time. At 8 units
                        // per second and a 0.02 s frame, the step is 0.16 units.
                        transform.position += dir * CharMoveSpeed * Time.deltaTime;

                        Vector3 endToStart = DestPos - CurPos;
                        endToStart.y = 0;
                        Vector3 currentToStart = transform.position - CurPos;
                        currentToStart.y = 0;

                        // Arrival compares the ground distance travelled from the start with the
                        // full leg length. An overshoot on the last frame therefore still counts
                        // and is snapped back to DestPos.
                        if (endToStart.magnitude <= currentToStart.magnitude)
                        {
                            transform.position = DestPos;
                            break;
                        }

                        yield return null;
                    }

                    // Records the reached cell as the hero's current location.
                    _Location = _GoalLocation;
                }

                PlayAnimation("idle", true);

                // Same one-in-five random pause, this time while idling on arrival.
                if (Dirs.Count > 0 && UnityEngine.Random.Range(0, 5) == 0)
                {
                    yield return TGUtil.GetWaitForSeconds(UnityEngine.Random.Range(0, 5.0f));
                }

                // With free neighbours, the next random destination is picked around the goal cell
                // and started as a separate coroutine on this hero, and this leg ends. The 5
                // passed as speed is replaced by 8 inside FollowNode.
                if (Dirs.Count > 0)
                {
                    DestGridPos = TGNavGridHelper.DecomposePos(_GoalLocation);
                    int[] NewGridPos = TGHolyTownSystem.Instance.GetRandomDestPos(DestGridPos[0], DestGridPos[1], Dirs);
                    StartCoroutine(StartFollowNode(TGNavGridHelper.ComposePos(NewGridPos[0], NewGridPos[1]), 5, HeroState.Normal));
                }
                else
                {
                    // The hero has no free neighbour: the manager's free-position list is rebuilt
                    // and a new position is requested relative to the cell where this leg began.
                    // The next leg starts one frame later.
                    TGHolyTownManager.Instance.InitCanCreatePos();

                    int[] NewGridPos = TGHolyTownManager.Instance.getCanNewPos(curLocationGrid);

                    yield return null;

                    StartCoroutine(StartFollowNode(TGNavGridHelper.ComposePos(NewGridPos[0], NewGridPos[1]), 5, HeroState.Normal));
                }
            }
            break;
        }
    }

    #endregion
    #region Triggers

    /// <summary>
    /// Returns unit grid steps toward those of the four orthogonal neighbours of the current cell
    /// that pass the bounds checks and are not marked true in the occupancy grid. A friend's town
    /// reads FriendGrids; the player's own town reads CurGrids. Right means +1 on the first index
    /// and up means +1 on the second. Example: at (0, 3) with (1, 3) blocked, left fails the bounds
    /// check, so only up and down can be returned.
    /// </summary>
    public List<Vector2> GetDirs()
    {
        int[] HeroPos = TGHolyTownSystem.Instance.GetHeroesGridPos(transform.position);
        List<Vector2> Dirs = new List<Vector2>();

        if (TGHolyTownManager.Instance.IsFriendTown())
        {
            if (HeroPos[0] + 1 < TGHolyTownManager.Instance.FriendGrids.Length)
            {
                if (!TGHolyTownManager.Instance.FriendGrids[HeroPos[0] + 1][HeroPos[1]])
                {
                    Dirs.Add(Vector2.right);
                }
            }
            if (HeroPos[1] + 1 < TGHolyTownManager.Instance.FriendGrids.Length)
            {
                if (!TGHolyTownManager.Instance.FriendGrids[HeroPos[0]][HeroPos[1] + 1])
                {
                    Dirs.Add(Vector2.up);
                }
            }
            if (HeroPos[0] - 1 >= 0)
            {
                if (!TGHolyTownManager.Instance.FriendGrids[HeroPos[0] - 1][HeroPos[1]])
                {
                    Dirs.Add(Vector2.left);
                }
            }
            if (HeroPos[1] - 1 >= 0)
            {
                if (!TGHolyTownManager.Instance.FriendGrids[HeroPos[0]][HeroPos[1] - 1])
                {
                    Dirs.Add(Vector2.down);
                }
            }
        }
        else
        {
            if (HeroPos[0] + 1 < TGHolyTownManager.Instance.CurGrids.Length)
            {
                if (!TGHolyTownManager.Instance.CurGrids[HeroPos[0] + 1][HeroPos[1]])
                {
                    Dirs.Add(Vector2.right);
                }
            }
            if (HeroPos[1] + 1 < TGHolyTownManager.Instance.CurGrids.Length)
            {
                if (!TGHolyTownManager.Instance.CurGrids[HeroPos[0]][HeroPos[1] + 1])
                {
                    Dirs.Add(Vector2.up);
                }
            }
            if (HeroPos[0] - 1 >= 0)
            {
                if (!TGHolyTownManager.Instance.CurGrids[HeroPos[0] - 1][HeroPos[1]])
                {
                    Dirs.Add(Vector2.left);
                }
            }
            if (HeroPos[1] - 1 >= 0)
            {
                if (!TGHolyTownManager.Instance.CurGrids[HeroPos[0]][HeroPos[1] - 1])
                {
                    Dirs.Add(Vector2.down);
                }
            }
        }

        return Dirs;
    }

    /// <summary>
    /// Handles a tap. The voice and the bounce always play; the rest runs only in the player's own
    /// town in normal construct mode. It clears the highlight on any previously selected building
    /// or character. Then it either sends an interaction request, when friendship is below the
    /// maximum and at least ResetTime minutes have passed since the last interaction, or selects
    /// this hero with a green overlay.
    /// </summary>
    private void OnClicked()
    {
        TGSoundManager.Instance.PlayVoice(CharacterTable.Base, TGSoundManager.Instance.GetRandomVoiceID((int)TGSoundDefine.TGVoiceCategory.HTEvent1, (int)TGSoundDefine.TGVoiceCategory.HTEvent3));

        // Stopping by name first restarts the bounce if a tap lands while one is still running.
        StopCoroutine("StartTapAni");
        StartCoroutine("StartTapAni");

        if (TGHolyTownManager.Instance.IsFriendTown())
        {
            return;
        }
        else
        {
            if (TGHolyTownSystem.Instance.IsConstructMode != TGHolyTownSystem.ConstructMODE.Normal)
            {
                return;
            }

            if (TGHolyTownUI.Instance.TempCurrentBuildingObject != null)
            {
                // Renders the previously selected building with the town geometry shader again.
                TGHolyTownSystem.Instance.SelectObjectRender(TGHolyTownUI.Instance.TempCurrentBuildingObject.gameObject, TGGlobal.TownGeometryShader);
            }

            if (TGHolyTownUI.Instance.TempCurrentCharactergObject != null)
            {
                TGOverlayEffectManager.Instance.RemoveOverlayEffect(TGHolyTownUI.Instance.TempCurrentCharactergObject.gameObject);
            }

            TGHeroes.TGHeroSlot NowHeroSlot = TGHeroes.Instance.GetHero(HeroID);
            if (NowHeroSlot.CharacterInfo.FriendShip < TGEconomyconstsTable.Instance.MainConsts.Friendship.Max && (TGUtil.CurTime() - NowHeroSlot.InteractionTime).TotalMinutes >= TGEconomyconstsTable.Instance.MainConsts.CharInteraction.ResetTime)
            {
                HeartAction();
                TGHolyTownUI.Instance.OnConsModeChanged();
            }
            else
            {
                TGHolyTownUI.Instance.TempCurrentBuildingObject = null;

                TGHolyTownUI.Instance.TempCurrentCharactergObject = this;
                TGOverlayEffectManager.Instance.AddOverlayEffect(TGHolyTownUI.Instance.TempCurrentCharactergObject.gameObject, new Color(0.5f, 0.7f, 0.5f, 0.5f));

                TGHolyTownUI.Instance.OnConsModeChanged();
            }
        }
    }

    /// <summary>
    /// Snapshots the current local position as the rest position, disables every cached collider
    /// while ObjectTapAni runs, and re-enables them afterwards.
    /// </summary>
    private IEnumerator StartTapAni()
    {
        oriPos = transform.localPosition;
        foreach (Collider col in Colliders)
        {
            col.enabled = false;
        }
        yield return TGUtil.ObjectTapAni(transform, oriScale, oriPos);
        foreach (Collider col in Colliders)
        {
            col.enabled = true;
        }
    }




    /// <summary>
    /// Sends the interaction request for this hero; the reply is handled by OnRecvGatherHeart.
    /// </summary>
    private void HeartAction()
    {
        TGWWW.Instance.RequestHttp(new TGPacketInteractionHero(HeroID), OnRecvGatherHeart, false);
    }

    /// <summary>
    /// Acts only when the request succeeded and the reply's ret flag is true. It then refreshes the
    /// hero data from the reply's hero string and animates a heart above the hero.
    /// </summary>
    private void OnRecvGatherHeart(bool Success, LitJson.JsonData Recv)
    {
            
        if (Success && (bool)Recv["ret"])
        {
            TGHeroes.Instance.UpdateHero((string)Recv["hero"]);

            GameObject Heart = TGHolyTownUI.Instance.CreateHeartUI();
            Heart.transform.parent = transform;
            // Matches the heart's yaw to the camera parent's local yaw.
            Heart.transform.eulerAngles = Vector3.up * Camera.main.transform.parent.localRotation.eulerAngles.y;
            // Starts 4 units above the hero at zero scale. The fade waits 1.2 s and lasts 1 s, so
            // it ends together with the 2.2 s grow to 0.1 scale and the rise to 6 units.
            Heart.transform.localPosition = Vector3.up * 4;
            Heart.transform.localScale = Vector3.zero;

            TweenAlpha tweenAlpha = TweenAlpha.Begin(Heart, 1, 0);
            tweenAlpha.delay = 1.2f;
            tweenAlpha.method = UITweener.Method.EaseInOut;

            TweenScale.Begin(Heart, 2.2f, Vector3.one * 0.1f).method = UITweener.Method.BounceIn;
            // When the rise finishes, the heart is destroyed and friendship is checked against the
            // biography start conditions.
            EventDelegate.Set(TweenPosition.Begin(Heart, 2.2f, Vector3.up * 6).onFinished,
                () =>
                {
                    Destroy(Heart);
                    Heart = null;
                    HeartActionProcess = 0;

                    TGHeroes.TGHeroSlot NowHeroSlot = TGHeroes.Instance.GetHero(HeroID);
                    if ( NowHeroSlot != null && NowHeroSlot.CharacterInfo.FriendShip > 0 )
                    {
                        TGQuest BiographyQuest = NowHeroSlot.BiographyQuest;
                        if (BiographyQuest != null)
                        {
                            TGEventElementCondition ClosestCondition = NowHeroSlot.ClosestCondition;
                            if (ClosestCondition != null)
                            {
                                // Both values become whole percentages of the maximum friendship,
                                // using integer division.
                                int curFriendship = NowHeroSlot.CharacterInfo.FriendShip * 100 / TGEconomyconstsTable.Instance.MainConsts.Friendship.Max;
                                int getFriendship = TGEconomyconstsTable.Instance.MainConsts.CharInteraction.GetFriendShip * 100 / TGEconomyconstsTable.Instance.MainConsts.Friendship.Max;

                                for (int i = 0; i < BiographyQuest.BiographyStartConditions.Count; i++)
                                {
                                    int requireFriendship = BiographyQuest.BiographyStartConditions[i].GetInt("FriendShip", -1);

                                    // A threshold matches if the latest gain just crossed it. With
                                    // a maximum of 1000, friendship 450 and a gain of 50, cur is
                                    // 45 and get is 5, so requirements from 41 to 45 match. Only
                                    // the first match in list order opens the notice.
                                    if ( requireFriendship <= curFriendship && requireFriendship > curFriendship - getFriendship )
                                    {
                                        TGWndOpenHelper.Instance.ShowNewBiographyOpen(HeroID);

                                        break;
                                    }
                                }
                            }
                        }
                    }
                });
        }
    }
    #endregion
    #endregion
}
