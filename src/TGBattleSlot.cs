/*
 * Represents one cell of the battle grid. Setting SlotPosition moves the object within its parent,
 * and setting LinkedCharacter marks the cell occupied, enables the touch collider and resizes it
 * to the character's rendered bounds. AttachTouchMessage routes touches to OnSlotTouched, which
 * reserves the touched enemy as the attack target and, in raid mode, relays that choice to the
 * other clients. LateUpdate shows the shared Plane only while skill info mode lists this occupied
 * cell as available. Neighbour lookups go through the TGBattleSlotManager singleton, which creates
 * the slots and assigns their positions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("TG/Battle/BattleSlot")]
public class TGBattleSlot : MonoBehaviour
{
    /// <summary>
    /// Scale for the four diagonal raid cells; the centre and the axis-aligned raid cells use 1.6
    /// instead.
    /// </summary>
    private const float RaidBossRadius = 1.2f;
    public Collider RelCollider;
    /// <summary>
    /// World-unit gap added on each axis whose coordinate lies outside -1..1, which separates outer
    /// blocks from the middle block.
    /// </summary>
    public static float SlotDistance = 8.0f;
    public bool IsDeath = false;
    private TGBattleCharacter _LinkedCharacter = null;
    [System.NonSerialized, HideInInspector]
    public TGSkillBase m_LinkedSkillTarget = null;
    [System.NonSerialized, HideInInspector]
    public TGSlotPosition m_LinkedSkillTargetIndex = null;
    public GameObject Plane;

    //슬롯의 위치 프로퍼티.
    private TGSlotPosition _SlotIdx = new TGSlotPosition(0,0);

    /// <summary>
    /// True only during a raid, and only for the nine cells with both coordinates in -1..1.
    /// </summary>
    private bool IsRaidSlot()
    {
        if (TGRaid.raidInstance == null) return false;
        if (_SlotIdx.x < -1) return false;
        if (1 < _SlotIdx.x) return false;
        if (1 < _SlotIdx.y) return false;
        if (_SlotIdx.y < -1) return false;
        return true;
    }
    public TGSlotPosition SlotPosition
    {
        get { return _SlotIdx; }
        // Assigning a position also moves the object, so the slot must already be parented.
        // Example outside a raid: (2,0) gives (2*SlotScale, 0.05*SlotScale, 0) plus (SlotDistance,
        // 0, 0).
        set { 
            _SlotIdx = value;
            {
                float x_interval = 0.0f;
                float y_interval = 0.0f;
                if (_SlotIdx.x < -1) x_interval = -TGBattleSlot.SlotDistance;
                if (1 < _SlotIdx.x) x_interval = TGBattleSlot.SlotDistance;
                if (1 < _SlotIdx.y) y_interval = TGBattleSlot.SlotDistance;
                if (_SlotIdx.y < -1) y_interval = -TGBattleSlot.SlotDistance;

                // Both intervals are zero in raid cells because both coordinates lie in -1..1, so
                // those cells are only scaled.
                if (IsRaidSlot())
                {
                    // (1,0) lands at 1.6*SlotScale on x, while a corner such as (1,1) uses
                    // RaidBossRadius.
                    if (_SlotIdx.x == 0 || _SlotIdx.y == 0)
                    {
                        this.transform.localPosition = new Vector3((float)_SlotIdx.x, 0.05f, (float)_SlotIdx.y) * TGBattleConst.SlotScale * 1.6f;
                    }
                    else
                    {
                        this.transform.localPosition = new Vector3((float)_SlotIdx.x, 0.05f, (float)_SlotIdx.y) * TGBattleConst.SlotScale * RaidBossRadius;
                    }
                }
                else
                {
                    this.transform.localPosition = new Vector3((float)_SlotIdx.x, 0.05f, (float)_SlotIdx.y) * TGBattleConst.SlotScale
                                                       + new Vector3(x_interval, 0, y_interval);
                }
            }
        }
    }

    //슬롯에 연결된 캐릭터.
    public TGBattleCharacter LinkedCharacter
    {
        get { return _LinkedCharacter; }
        set
        {
            // Only a change from a character to null counts as a death; assigning null to an empty
            // slot leaves IsDeath unchanged.
            if (_LinkedCharacter != null && value == null)
                IsDeath = true;
            _LinkedCharacter = value;
            if(_LinkedCharacter)
            {
                if (RelCollider)
                {
                    // The coroutine sizes the box some frames later, so the collider is enabled at
                    // once with its previous size.
                    StartCoroutine(ResetCollider());
                    RelCollider.enabled = true;
                }
                // A friendly occupant hides the foe plane and an enemy hides the ally plane;
                // neither plane is reactivated in this class.
                if (_LinkedCharacter.IsFriendly)
                {
                    TGUtil.GetChild(this.transform, "PlaneFoe").SetActive(false);
                }
                else
                {
                    TGUtil.GetChild(this.transform, "PlaneAlly").SetActive(false);
                }
            }
            else
            {
                if (RelCollider)
                    RelCollider.enabled = false;
            }
        }
    }

    /// <summary>
    /// Fits RelCollider, cast to BoxCollider, to an enemy's rendered bounds once those bounds are
    /// valid.
    /// </summary>
    IEnumerator ResetCollider()
    {
        yield return TGUtil.WaitForEndOfFrame;
        yield return TGUtil.WaitForEndOfFrame;
        // The check is repeated after the two-frame wait because the slot may have been emptied in
        // the meantime; friendly characters keep the collider's existing size.
        if (LinkedCharacter == null) yield break;
        if (LinkedCharacter.IsFriendly) yield break;

        Renderer[] renderers = LinkedCharacter.GetComponentsInChildren<Renderer>();
        Renderer charRenderer = null;
        // The body renderer is taken to be the first renderer that is not a SpriteRenderer.
        for (int i = 0; i < renderers.Length; ++i)
        {
            if (renderers[i] as SpriteRenderer != null) continue;
            charRenderer = renderers[i];
            break;
        }
        if (charRenderer)
        {
            SkeletonRenderer SR = charRenderer.GetComponent<SkeletonRenderer>();
            if (SR)
            {
                // For a skeleton renderer, this polls each frame until its bounds are flagged as
                // recalculated, then recalculates them once more before they are read.
                while (!SR.boundRecalculated)
                {
                    yield return TGUtil.WaitForEndOfFrame;
                }
                SR.RecalculateBounds();
            }
            
            // Example outside a raid: bounds of 2x3x0.5 give a box of 1.6x4.2x0.05 centred at (0,
            // 1.05, 0.25), where 1.05 is 0.7 of the 1.5 half-height and 0.25 is half the depth.
            Bounds bound = charRenderer.bounds;
            // The raid boss gets a narrower box (40% width, full height) pulled 8 units toward the
            // camera; other raid enemies are pulled 4 units. Each run adds its pull to the current
            // local position.
            if (TGRaid.raidInstance && TGRaid.raidInstance.RaidBoss == LinkedCharacter)
            {
                (RelCollider as BoxCollider).size = new Vector3(bound.size.x * 0.4f, bound.size.y * 1.0f, bound.size.z * 0.1f);
                (RelCollider as BoxCollider).center = new Vector3(0, bound.extents.y * 0.7f, 0);

                Vector3 dir = (Camera.main.transform.position - RelCollider.transform.position).normalized;
                RelCollider.transform.localPosition += dir * 8;
            }
            else if(TGRaid.raidInstance != null)
            {
                (RelCollider as BoxCollider).size = new Vector3(bound.size.x * 0.8f, bound.size.y * 1.4f, bound.size.z * 0.1f);
                (RelCollider as BoxCollider).center = new Vector3(0, bound.extents.y * 0.7f, 0);

                Vector3 dir = (Camera.main.transform.position - RelCollider.transform.position).normalized;
                RelCollider.transform.localPosition += dir * 4;
            }
            else
            {
                (RelCollider as BoxCollider).size = new Vector3(bound.size.x * 0.8f, bound.size.y * 1.4f, bound.size.z * 0.1f);
                (RelCollider as BoxCollider).center = new Vector3(0, bound.extents.y * 0.7f, bound.size.z * 0.5f);
            }
            // Copies the renderer's rotation so the thin box faces the same way as the character.
            RelCollider.transform.rotation = charRenderer.transform.rotation;
        }
    }

    public TGBattleSlot Up
    {
        get
        {
            return TGBattleSlotManager.Instance.GetSlot(this.SlotPosition.Up);
        }
    }

    public TGBattleSlot Right
    {
        get
        {
            return TGBattleSlotManager.Instance.GetSlot(this.SlotPosition.Right);
        }
    }

    public TGBattleSlot Down
    {
        get
        {
            return TGBattleSlotManager.Instance.GetSlot(this.SlotPosition.Down);
        }
    }

    public TGBattleSlot Left
    {
        get
        {
            return TGBattleSlotManager.Instance.GetSlot(this.SlotPosition.Left);
        }
    }

    /// <summary>
    /// The collider stays off until a character is linked. Awake also expects a child named Plane.
    /// </summary>
    void Awake()
    {
        if (RelCollider)
            RelCollider.enabled = false;

        //Plane은 아군, 적군 모두 붙어있는 공통 오브젝트이다.
        Plane = TGUtil.GetChild(this.transform, "Plane");

        //Plane초기화.
        Plane.SetActive(false);
    }

    void OnDestroy()
    {
        this._LinkedCharacter = null;
    }

    void LateUpdate()
    {
        if (TGBattle.Instance.IsSkillInfoMode)
        {
            if(TGBattle.Instance.InfoSkill.AvailableSlots.Contains(this.SlotPosition) && this.LinkedCharacter != null)
            {
                if(!Plane.activeSelf)
                    Plane.SetActive(true);
            }
            else
            {
                if(Plane.activeSelf)
                    Plane.SetActive(false);
            }
        }
        else
        {
            if(Plane.activeSelf)
                Plane.SetActive(false);
        }
    }

    /// <summary>
    /// Touch routing uses the method name, so renaming OnSlotTouched breaks it. Each call adds
    /// another pair of components; AddSlotColliders calls this once per slot.
    /// </summary>
    public void AttachTouchMessage()
    {
        if (RelCollider)
        {
            TGTouchMessage touchMsgRelCollider = RelCollider.gameObject.AddComponent<TGTouchMessage>();
            touchMsgRelCollider.target = this.gameObject;
            touchMsgRelCollider.trigger = TGTouchMessage.Trigger.OnTouched;
            touchMsgRelCollider.functionName = "OnSlotTouched";
            this.AttachDragObject();
        }
    }

    private void AttachDragObject()
    {
        RelCollider.gameObject.AddComponent<TGDragCameraObject>();
    }

    public void OnSlotTouched()
    {
        if (TGBattleHeroUIManager.Instance != null && !TGBattleHeroUIManager.Instance.IsShowFriend())
            return;

        bool IsEnemy = TGSlotPosition.GetBattlePosition(this.SlotPosition) == TGSlotPosition.BattleLocation.Enemy;
        // A target is reserved only for a living enemy that is not already scheduled to die, and
        // only while the battle is playing or no skill is in progress.
        if ((TGBattle.Instance.IsPlay == true ||
            TGBattle.Instance.CurrentSkill == null) && IsEnemy &&
            this.LinkedCharacter != null && this.LinkedCharacter.IsDeath() == false && this.LinkedCharacter.IsReservationDeath() == false)
        {
            // In a raid, the reservation is keyed by this client's raid room slot index and the
            // target's position is sent to the others; outside a raid the key is 0. Removing the
            // reservation first clears any earlier choice.
            if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
            {
                TGBattle.Instance.RemoveReservedTarget(TGRaidManager.Instance.RaidRoomSlotIdx);
                TGBattle.Instance.SetReservedTarget(TGRaidManager.Instance.RaidRoomSlotIdx, this.LinkedCharacter);
                
                TGRaidManager.Instance.ReqC2CSendRelaySetTarget( TGRaidManager.Instance.RaidRoomSlotIdx , this.LinkedCharacter.SlotPosition );
            }
            else
            {
                TGBattle.Instance.RemoveReservedTarget(0);
                TGBattle.Instance.SetReservedTarget(0, this.LinkedCharacter);
            }
            
            LinkedCharacter.SetReservedTarget();

            //연출에 의한 공격 변경이므로 타겟을 리셋해줘야 첫번째 블럭으로 타겟이 변경되지 않음.
            TGBattleTurnOrder.Instance.ResetTarget();
        }
    }

    /// <summary>
    /// True when the enemy-centre character has a boss adjustment whose tile is Entireness.
    /// </summary>
    bool IsEntirenessSlot()
    {
        if (TGBattleSlotManager.Instance.GetSlot(TGSlotPosition.EnemyCenter).LinkedCharacter != null
            && TGBattleSlotManager.Instance.GetSlot(TGSlotPosition.EnemyCenter).LinkedCharacter.BossAdj != null
            && TGBattleSlotManager.Instance.GetSlot(TGSlotPosition.EnemyCenter).LinkedCharacter.BossAdj.Tile == TGEnums.BossTileTypes.Entireness)
        {
            return true;
        }
        return false;
    }
}
