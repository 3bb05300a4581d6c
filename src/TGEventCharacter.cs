/*
 * Places an event-driven character in the scene. It works out which character prefab to use, loads
 * that prefab's data and builds its resource handler, then keeps the sprite's facing in step with
 * the main camera. Start resolves the prefab from the event values, waits for the load, then
 * creates the sprite, refreshes it and drops it onto the ground; Update refreshes the facing every
 * frame. Forward is the shared facing state: setting it directly, through Rotation, or during
 * movement re-runs UpdateSprite. Move tweens straight to one point, while FollowNode walks a path
 * of field nodes or town grid cells, choosing the mode by which node manager exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGEventCharacter : TGCharacterBase
{
    /// <summary>
    /// Key/value source read in Start and CreateSprite; the keys used here are CharPrefab,
    /// CharTable, NPCTable and Dir.
    /// </summary>
    public TGEventValues EventValues;
    [NonSerialized]
    private TGCharprefabsTable.CharPrefab _CharacterPrefab;
    /// <summary>
    /// Backing facing vector; assigning this field directly skips the UpdateSprite call that the
    /// Forward setter makes.
    /// </summary>
    public Vector3 _Forward = new Vector3(-1, -1, 0);
    #region PUBLIC_MEMBE

    public override TGCharprefabsTable.CharPrefab CharacterPrefab
    {
        get
        {
            return _CharacterPrefab;
        }
    }
    public Vector3 Forward
    {
        get
        {
            return _Forward;
        }
        set
        {
            _Forward = value;
            // Refreshes the sprite at once, so a facing change shows in the same frame rather than
            // only at the next Update.
            UpdateSprite();
        }
    }
    public int Rotation
    {
        get
        {
            // Quarter-turn index around Y measured from +X: the unsigned angle is flipped to 360
            // minus itself when the cross product points up, then angle / 90 is truncated. (0, 0,
            // 1) gives 270 and index 3, (0, 0, -1) gives 90 and index 1, and the default (-1, -1,
            // 0) gives 135 and truncates to 1.
            float fAngle = Vector3.Angle(Forward, new Vector3(1, 0, 0));
            if (Vector3.Cross(Forward, new Vector3(1, 0, 0)).y > 0)
            {
                fAngle = 360 - fAngle;
            }
            return (int)(fAngle / 90);
        }
        set
        {
            Vector3 pivotPosition = new Vector3(1, 0, 0);
            // Rotates +X by value × 90 degrees about Y, so setting 1 yields (0, 0, -1), which the
            // getter reads back as 1.
            Forward = Quaternion.Euler(0, value * 90, 0) * pivotPosition;
        }
    }
    #endregion
    #region PUBLIC_FUNCTION
    // Use this for initialization
    IEnumerator Start()
    {
        // Lookup order: an explicit CharPrefab id wins, and only when it is absent (-1) are
        // CharTable and then NPCTable tried. An explicit id that finds no prefab does not fall
        // back to the tables, only to the first-entry fallback below.
        int prefabid = EventValues.GetInt("CharPrefab", -1);
        if (prefabid != -1)
        {
            _CharacterPrefab = TGCharprefabsTable.Instance.GetCharPrefab(prefabid);
        }
        else
        {
            int charid = EventValues.GetInt("CharTable", -1);
            if (charid != -1)
            {
                // CharacterTable and NPCTable are inherited members, so a successful lookup also
                // leaves that table record on the character.
                CharacterTable = TGCharsTable.Instance.GetCharacter(charid);
                if (CharacterTable != null)
                {
                    _CharacterPrefab = TGCharprefabsTable.Instance.GetCharPrefab(CharacterTable.CharPrefab);
                }
            }
            // NPCTable is tried when the CharTable id is absent or when its record or prefab was
            // not found.
            if (_CharacterPrefab == null)
            {
                int npcid = EventValues.GetInt("NPCTable", -1);
                if (npcid != -1)
                {
                    NPCTable = TGNpcsTable.Instance.GetNPC(npcid);
                    if (NPCTable != null)
                    {
                        _CharacterPrefab = TGCharprefabsTable.Instance.GetCharPrefab(NPCTable.CharPrefab);
                    }
                }
            }
        }

        // Last resort: whatever entry the prefab dictionary enumerates first.
        if (_CharacterPrefab == null)
        {
            var enumerator = TGCharprefabsTable.Instance.CharPrefabs.Values.GetEnumerator();
            enumerator.MoveNext();
            _CharacterPrefab = enumerator.Current;
        }

        // Waits for the prefab's data to finish loading before the resource handler is built from
        // it.
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadCharacterData(_CharacterPrefab, false, false));
        // CreateSprite may apply Dir through Rotation; UpdateSprite still runs afterwards, and
        // StickToGround then snaps the character onto the geometry below.
        CreateSprite();
        UpdateSprite();
        StickToGround();
    }
    public void Update()
    {
        // Runs every frame so the facing follows the camera; it also runs while Start is still
        // waiting on the load, before CreateSprite.
        UpdateSprite();
    }
    #endregion
    #region PRIVATE
    void CreateSprite()
    {
        // The existing handler is destroyed before being replaced, so calling this again rebuilds
        // the sprite rather than keeping two.
        if (CharResource != null)
        {
            CharResource.DestroyResource();
        }
        // Scale comes from the first scene-constant singleton present, checked as town, field,
        // then dungeon field; with none present it stays at one.
        var scale = Vector3.one;
        if (TGTownConst.Instance)
        {
            scale = TGTownConst.Instance.CharacterScale;
        }
        else if (TGFieldConst.Instance)
        {
            scale = TGFieldConst.Instance.CharacterScale;
        }
        else if (TGDungeonFieldConst.Instance)
        {
            scale = TGDungeonFieldConst.Instance.CharacterScale;
        }

        CharResource = TGCharResourceHandler.CreateCharResourceHandler(this, _CharacterPrefab, scale);

        // Dir is applied only after the handler exists; through Rotation and Forward it also
        // triggers UpdateSprite.
        if (EventValues.HasValue("Dir"))
        {
            Rotation = EventValues.GetInt("Dir", -1);
        }
    }
    public void UpdateSprite()
    {
        // With no main camera the sprite is left as it is.
        if (Camera.main == null) return;

        Vector3 forward = Forward;
        forward.Normalize();

        // The camera direction is flattened to the XZ plane so camera pitch does not change the
        // relative angle.
        var CameraForward = Camera.main.transform.forward;
        CameraForward.y = 0;
        CameraForward.Normalize();

        // Angle from the camera's flat direction to the facing, in the range 0 up to 360: the
        // unsigned angle becomes 360 minus itself when the cross product points down. Facing the
        // same way as the camera gives 0.
        float fAngle = Vector3.Angle(Forward, CameraForward);
        if (Vector3.Cross(Forward, CameraForward).y < 0)
        {
            fAngle = 360 - fAngle;
        }

        ResetSprite(Forward, CameraForward, fAngle);
    }
    public void StickToGround()
    {
        // Casts straight down from 5 units above the character, for up to 100 units, against the
        // geometry layer mask, using the shared TGGlobal ray and hit fields. When nothing is hit
        // the position is unchanged.
        TGGlobal.RayStart = transform.position;
        TGGlobal.RayDir = Vector3.down;
        TGGlobal.RayStart.y += 5;
        if (Physics.Raycast(TGGlobal.RayStart, TGGlobal.RayDir, out TGGlobal.HitInfo, 100, TGGlobal.GeometryColliderLayerMask))
        {
            if (TGFieldConst.Instance)
            {
                // Field and town scenes put the character at the hit point plus their character
                // offset.
                transform.position = TGGlobal.HitInfo.point + TGFieldConst.Instance.CharacterOffset;
            }
            else if (TGTownConst.Instance)
            {
                transform.position = TGGlobal.HitInfo.point + TGTownConst.Instance.CharacterOffset;
            }
            // This should be at the bottom.
            else if (TGBattleConst.Instance)
            {
                // In battle the hit point is not used: y is shifted by the first slot's height
                // above the slot root, and x and z are kept. This branch still runs only when the
                // ray hit something.
                var slot = TGBattleSlotManager.Instance.GetFirstSlot();
                var pos = slot.transform.position;
                transform.position = new Vector3(transform.position.x,
                    transform.position.y + (pos.y - TGBattle.Instance.SlotRoot.transform.position.y),
                    transform.position.z);
            }
        }
    }
    public IEnumerator Move(Vector3 destPos, float Duration, bool showMoveAni)
    {
        // Waits frame by frame until Start has created the resource handler, so Move can be
        // started right after spawning.
        while (CharResource == null)
        {
            yield return TGUtil.WaitForEndOfFrame;
        }

        // The move animation starts only if it is not already looping, so chained moves do not
        // restart it.
        if (showMoveAni == true && IsPlayingAnimation("move") == false)
        {
            PlayAnimation("move", true);
        }
        // Faces the target before tweening; the direction keeps any height difference.
        Forward = (destPos - transform.position).normalized;
        var tweener = TweenPosition.Begin(gameObject, Duration, destPos);
        // The tween follows Time.timeScale because ignoreTimeScale is false; the coroutine then
        // waits Duration before changing the animation.
        tweener.ignoreTimeScale = false;
        yield return TGUtil.GetWaitForSeconds(Duration);
        // Idle is restored only when showMoveAni was set. In battle a missing CharBase ends the
        // coroutine with no animation change, and battle_idle is preferred when the resource has
        // it.
        if (showMoveAni == true)
        {
            if (TGBattle.Instance)
            {
                if (CharResource.CharBase == null)
                {
                    yield break;
                }
                if (CharResource.HasAnimation("battle_idle"))
                {
                    PlayAnimation("battle_idle", true);
                }
                else
                {
                    PlayAnimation("idle", true);
                }
            }
            else
            {
                PlayAnimation("idle", true);
            }
        }
    }
    public IEnumerator FollowNode(int startLocation, int location, float speed, bool DestroyAfterMove)
    {
        if (TGFieldNodeManager.Instance)
        {
            // Field mode: startLocation and location are node indices, and the path comes back as
            // node objects.
            List<TGBaseNode> listNodes = new List<TGBaseNode>();
            listNodes.Clear();
            // The goal node is passed before the start node; the returned list is then walked
            // front to back.
            TGFieldNodeManager.Instance.CalcNodesOnWay(TGFieldNodeManager.Instance.GetNode(location), TGFieldNodeManager.Instance.GetNode(startLocation), ref listNodes, false);
            while (listNodes.Count > 0)
            {
                Vector3 startPos = transform.position;
                Vector3 destPos = TGFieldNodeManager.Instance.GetNode(listNodes[0].nodeIndex).transform.position;

                Vector3 dir = destPos - startPos;
                Vector3 dirNormalized = dir;
                dirNormalized.Normalize();

                // Calculate the distance.
                float distance = dir.magnitude;
                // Segment time is distance / speed, so a 6-unit hop at speed 3 becomes a 2-second
                // tween.
                var gettingTime = distance / speed;

                // Rotate
                Forward = dirNormalized;

                if (IsPlayingAnimation("move") == false)
                {
                    PlayAnimation("move", true);
                }
                var tweener = TweenPosition.Begin(gameObject, gettingTime, destPos);
                tweener.ignoreTimeScale = false;

                yield return TGUtil.GetWaitForSeconds(gettingTime);
                // The node is removed only after the wait, so each tween finishes before the next
                // one starts from the reached position.
                listNodes.RemoveAt(0);
            }
            // After the last node the character is either destroyed or returned to looping idle.
            if (DestroyAfterMove)
            {
                Destroy(gameObject);
            }
            else
            {
                PlayAnimation("idle", true);
            }
            yield return null;
        }
        else if (TGTownNodeManager.Instance)
        {
            // Town mode: the two parameters are combined into one goal grid cell, and the start is
            // the cell under the current position.
            _GoalLocation = TGNavGridHelper.ComposePos(startLocation, location);

            var gridPos = TGTownNodeManager.Instance.GetGridPosFromWorld(transform.position);
            _Location = TGNavGridHelper.ComposePos(gridPos[0], gridPos[1]);

            // Check with Goal Position
            var locationWorldPos = transform.position;
            locationWorldPos.y = 0.0f;
            int[] goalLocs = TGNavGridHelper.DecomposePos(_GoalLocation);
            Vector3 goalWorldPos = TGTownNodeManager.Instance.GetGridPos(goalLocs[0], goalLocs[1]);
            goalWorldPos.y = 0.0f;

            // Compares flat XZ positions; if the character already stands on the goal's world
            // position, nothing happens, not even destruction or idle.
            float diff = (locationWorldPos - goalWorldPos).sqrMagnitude;

            if (diff >= float.Epsilon)
            {
                int startNavIndex = _Location;
                List<int> findValue = new List<int>();
                // When start equals goal, the path is that single cell and the grid manager is not
                // asked.
                if (_GoalLocation != startNavIndex)
                {
                    TGTownNodeManager.Instance.CalcGridsOnWay(_GoalLocation, startNavIndex, ref findValue);
                }
                else
                {
                    findValue.Add(_GoalLocation);
                }

                // With more than one cell the first entry is dropped, so walking starts at the
                // second.
                if (findValue.Count > 1)
                    findValue.RemoveAt(0);

                Vector3 preDirection = Vector3.zero;

                // Calcualte Direction + Turn Direction in advance.
                Vector3[] navForward = new Vector3[findValue.Count];
                Vector3[] advanceSlerp = new Vector3[findValue.Count];
                // Walks the path backwards: navForward[i] is the direction from cell i-1 to cell
                // i. advanceSlerp[i] holds 0.3 times the direction after the nearest turn further
                // along, and that direction is updated wherever consecutive directions differ by
                // more than about 26 degrees (dot below 0.9). The last index and index 0 stay
                // zero.
                for (int i = findValue.Count - 1; i > 0; --i)
                {
                    int[] locs = TGNavGridHelper.DecomposePos(findValue[i]);
                    Vector3 preGrid = TGTownNodeManager.Instance.GetGridPos(locs[0], locs[1]);
                    int[] locs2 = TGNavGridHelper.DecomposePos(findValue[i - 1]);
                    Vector3 curGrid = TGTownNodeManager.Instance.GetGridPos(locs2[0], locs2[1]);
                    {
                        var dis = preGrid - curGrid;
                        navForward[i] = dis.normalized;
                    }

                    if (i != findValue.Count - 1)
                    {
                        if (Vector3.Dot(navForward[i], navForward[i + 1]) < 0.9f)
                        {
                            preDirection = navForward[i + 1];
                        }

                        advanceSlerp[i] = preDirection * (0.3f);
                    }
                    else
                    {
                        advanceSlerp[i] = Vector3.zero;
                    }
                }

                // remainDistance carries overshoot from one cell into the next. nextIndex reads
                // advanceSlerp in the original path order while cells are removed from the front.
                var remainDistance = 0.0f;
                int nextIndex = 0;
                while (findValue.Count > 0)
                {
                    Vector3 startPos = transform.position;

                    int[] nextLocs = TGNavGridHelper.DecomposePos(findValue[0]);
                    Vector3 nextPos = new Vector3();
                    // When the next cell is the one already occupied, the target is the current
                    // position, so that step has zero length and completes at once.
                    if (_Location == findValue[0])
                    {
                        nextPos = startPos;
                    }
                    else
                    {
                        nextPos = TGTownNodeManager.Instance.GetGridPos(nextLocs[0], nextLocs[1]);
                    }

                    Vector3 dir = nextPos - startPos;
                    Vector3 dirNormalized = dir;
                    dirNormalized.y = 0.0f;
                    // The direction is flattened before normalizing; the new facing mixes it with
                    // the precomputed turn lead and a small share of the previous facing.
                    dirNormalized.Normalize();

                    // Rotate
                    Forward = dirNormalized + advanceSlerp[nextIndex] + Forward * 0.01f;
                    nextIndex++;

                    if (IsPlayingAnimation("move") == false)
                    {
                        PlayAnimation("move", true);
                    }
                    float moveSpeed = speed;
                    // The first step uses the carried overshoot and later steps use speed ×
                    // deltaTime. Example: speed 4 and deltaTime 0.5 give 2-unit steps. On a 3-unit
                    // cell the second step passes the cell by 1, the character snaps onto it, and
                    // that 1 unit is moved along the next cell in the same frame without yielding.
                    while (true)
                    {
                        if (remainDistance != 0)
                        {
                            transform.position = transform.position + remainDistance * dirNormalized;
                        }
                        else
                        {
                            transform.position = transform.position + dirNormalized * moveSpeed * Time.deltaTime;
                        }

                        remainDistance = 0;
                        Vector3 toDestation = nextPos - startPos;
                        toDestation.y = 0.0f;
                        Vector3 toCurrent = transform.position - startPos;
                        toCurrent.y = 0.0f;

                        // Arrival is judged on flat distance travelled from the segment start, or
                        // when Location already equals the target cell.
                        if (toDestation.magnitude <= toCurrent.magnitude || Location == findValue[0])
                        {
                            Vector3 reminDis = nextPos - transform.position;
                            reminDis.y = 0.0f;
                            remainDistance = reminDis.magnitude;
                            transform.position = nextPos;
                            break;
                        }
                        else
                        {
                            // Height is re-snapped to the ground every frame, which is why the
                            // arrival checks ignore y.
                            StickToGround();
                            yield return null;
                        }
                    }

                    // The reached cell becomes the current location before the next segment
                    // begins.
                    _Location = findValue[0];

                    findValue.RemoveAt(0);
                }
                if (DestroyAfterMove)
                {
                    Destroy(gameObject);
                }
                else
                {
                    PlayAnimation("idle", true);
                }
            }
        }
    }
    #endregion
}
