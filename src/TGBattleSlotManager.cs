/*
 * Owns the battle grid. Awake registers the singleton and builds the logical cell lists: nine
 * positions per friendly party and nine enemy positions around EnemyCenter, with parties B to D
 * filled only when TGBattle already reports raid mode. AddSlotColliders must run afterwards,
 * because it creates slot objects only for positions in those lists and stores each one under its
 * position key. The other methods translate between list indices, positions, slot components and
 * world positions, and report which cells hold living characters.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("TG/Battle/BattleSlot")]
public class TGBattleSlotManager : MonoBehaviour
{
    //존재하는 슬롯들 정보들.
    [System.NonSerialized, HideInInspector]
    public Vector3 SlotStartPosition = new Vector3(0, 0, 0);


    [System.NonSerialized, HideInInspector]
    public List<TGSlotPosition>[] FriendlySlots = new List<TGSlotPosition>[4];
    [System.NonSerialized, HideInInspector]
    public List<TGSlotPosition> HostileSlots = new List<TGSlotPosition>();

    // Slot
    private Dictionary<int, TGBattleSlot> Slots = new Dictionary<int, TGBattleSlot>();

    /// <summary>
    /// Held as a weak reference, so Instance yields null once the manager has been collected; a
    /// later Awake replaces the target.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);

    void Awake()
    {
        s_Instance.Target = this;

        //폴리곤들 초기화.
        for (int i = 0; i < 4; ++i)
        {
            FriendlySlots[i] = new System.Collections.Generic.List<TGSlotPosition>();
        }

        //슬롯 초기화.
        for (int z = -1; z <= 1; ++z)
        {
            for (int x = -1; x <= 1; ++x)
            {
                // The loop order makes the list index (z+1)*3+(x+1). Index 4 (x=0, z=0) is
                // PartyPositions[0] itself, and index 0 is
                // PartyPositions[0]+PartyRights[0]+PartyDirections[0].
                FriendlySlots[(int)TGSlotPosition.BattleLocation.PartyA].Add(TGSlotPosition.PartyPositions[0] - TGSlotPosition.PartyRights[0] * x - TGSlotPosition.PartyDirections[0] * z);

                
                if(TGBattle.Instance && TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                {
                    FriendlySlots[(int)TGSlotPosition.BattleLocation.PartyB].Add(TGSlotPosition.PartyPositions[1] - TGSlotPosition.PartyRights[1] * x - TGSlotPosition.PartyDirections[1] * z);
                    FriendlySlots[(int)TGSlotPosition.BattleLocation.PartyC].Add(TGSlotPosition.PartyPositions[2] - TGSlotPosition.PartyRights[2] * x - TGSlotPosition.PartyDirections[2] * z);
                    FriendlySlots[(int)TGSlotPosition.BattleLocation.PartyD].Add(TGSlotPosition.PartyPositions[3] - TGSlotPosition.PartyRights[3] * x - TGSlotPosition.PartyDirections[3] * z);
                }

                // For enemy cells the roles swap: z steps along EnemyRight and x along
                // EnemyDirection. Index 4 is still EnemyCenter.
                HostileSlots.Add(TGSlotPosition.EnemyCenter - TGSlotPosition.EnemyRight * z - TGSlotPosition.EnemyDirection * x);
            }
        }
    }


    /// <summary>
    /// 첫 번째 슬롯을 반환.
    /// </summary>
    public TGBattleSlot GetFirstSlot()
    {
        // Returns the first entry the dictionary enumerates, or null before any slot has been
        // added.
        Dictionary<int, TGBattleSlot>.Enumerator e = Slots.GetEnumerator();
        while (e.MoveNext())
        {
            return e.Current.Value;
        }
        return null;
    }

    public Vector3 GetForward(bool IsFriendly)
    {
        // A root rotation θ about Y gives (cos θ, 0, -sin θ), the root's local +X axis. θ=0 yields
        // (1,0,0) and θ=90 yields (0,0,-1); enemies get the negation.
        float fRad = TGBattle.Instance.SlotRoot.transform.rotation.eulerAngles.y; //y축 로테이션 각도 확인.
        fRad *= Mathf.Deg2Rad; //y축 회전값을 라디안으로 변환.
        Vector3 kFront = new Vector3((float)System.Math.Cos(fRad), 0f, -(float)System.Math.Sin(fRad)); //정면 벡터 구함.

        if (IsFriendly == false) { kFront *= -1; } //적군이면 방향벡터를 뒤집어줍니다.
        kFront.Normalize();
        return kFront;
    }


    /// <summary>
    /// 인덱스에 해당하는 슬롯 위치를 반환.
    /// </summary>
    /// <seealso cref="TGSlotPosition"/>
    public TGSlotPosition GetSlotByIndex(TGSlotPosition.BattleLocation InLoc, int InIndex)
    {
        // -1 maps to the invalid position. Any other index must be in range for the chosen list,
        // and the lists for parties B to D are empty outside raids.
        if (InIndex == -1)
            return TGSlotPosition.INVALID_SLOT_IDX;
        if (InLoc != TGSlotPosition.BattleLocation.Enemy)
            return this.FriendlySlots[(int)InLoc][InIndex];
        return this.HostileSlots[InIndex];
    }

    /// <summary>
    /// 해당 슬롯에 해당당하는 위치값을 반환.
    /// </summary>
    /// <seealso cref="TGSlotPosition"/>
    public int GetIndexBySlot(TGSlotPosition.BattleLocation InLoc, TGSlotPosition InSlot)
    {
        // Enemy positions always report -1. Party positions are found by linear search, which
        // inverts GetSlotByIndex, or -1 when the position is absent.
        switch (InLoc)
        {
            case TGSlotPosition.BattleLocation.Enemy:
                return -1;
            default:
                {
                    for (int i = 0; i < this.FriendlySlots[(int)InLoc].Count; ++i)
                    {
                        if (InSlot.Equals(this.FriendlySlots[(int)InLoc][i]))
                            return i;
                    }
                }
                return -1;
        }
    }

    /// <summary>
    /// 아군 월드 좌표의 존재 유무 확인.
    /// </summary>
    public bool IsFriendlySlot(TGSlotPosition slotIdx)
    {
        for (int loc = 0; loc < 4; ++loc)
        {
            for (int index = 0; index < this.FriendlySlots[loc].Count; ++index)
            {
                if (this.FriendlySlots[loc][index].Equals(slotIdx))
                    return true;
            }
        }
        return false;
    }

    public void PlayEffect(TGSlotPosition InSlotIdx, string InEffectSource, Vector3 InOffset, int effectID)
    {
        // The prefab is loaded with type "prf". A found prefab is copied under SlotRoot at the
        // slot's local position plus InOffset, so InSlotIdx must have a slot object.
        object prefabRes = TGLoader.Load(InEffectSource, "prf");
        GameObject OriginalObject = prefabRes as GameObject;

        if (OriginalObject != null)
        {
            GameObject NewObject = GameObject.Instantiate(OriginalObject);
            // 슬롯위치로 옮긴다
            NewObject.transform.parent = TGBattle.Instance.SlotRoot.transform;
            NewObject.layer = LayerMask.NameToLayer("Effect");
            NewObject.transform.localRotation = Quaternion.identity;
            NewObject.transform.localPosition = GetSlotObject(InSlotIdx).transform.localPosition + InOffset;

            // Effects on cells with positive x are turned 180 degrees about Y.
            if (InSlotIdx.x > 0)
            {
                NewObject.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            }
        }
        else
        {
            Debug.LogError("not found effect : " + InEffectSource + " , effectID = " + effectID);
        }
    }

    /// <summary>
    /// 적군 월드 좌표의 존재 유무 확인.
    /// </summary>
    public bool IsHostileSlot(TGSlotPosition slotIdx)
    {
        foreach (TGSlotPosition hostileSlot in HostileSlots)
        {
            if (hostileSlot.Equals(slotIdx))
                return true;
        }
        return false;
    }

    /// <summary>
    /// 해당하는 위치에 캐릭터 설정.
    /// </summary>
    public void SetLinkedCharacter(TGSlotPosition InSlotIndex, TGBattleCharacter InCharacter)
    {
        // Uses the dictionary indexer, so a position without a slot throws KeyNotFoundException,
        // unlike GetSlot.
        Slots[InSlotIndex.GetKey()].LinkedCharacter = InCharacter;
    }

    public bool IsBlock(TGSlotPosition InPosition)
    {
        // A cell blocks when it holds a character that is neither dead nor reserved to die; the
        // position must have a slot.
        if (this.GetSlot(InPosition).LinkedCharacter != null && this.GetSlot(InPosition).LinkedCharacter.IsDeath() == false && this.GetSlot(InPosition).LinkedCharacter.IsReservationDeath() == false)
            return true;
        return false;
    }

    /// <summary>
    /// 공격 대상 List 반환.
    /// </summary>
    /// <remarks>
    /// 아군에서는 적 슬롯의 정보를 가진 HostileSlots를,
    /// 적군에서는 아군의 각 위치에 해당하는 FriendlySlots를.
    /// </remarks>
    public List<TGSlotPosition> GetTargetSlotList(bool IsFriendly, TGSlotPosition.BattleLocation InLoc)
    {
        // Returns the manager's own list rather than a copy, so changes made by a caller alter the
        // grid data.
        if (IsFriendly == true)
            return this.HostileSlots;
        return this.FriendlySlots[(int)InLoc];
    }

    /// <summary>
    /// 위치에 해당하는 슬롯을 반환.
    /// </summary>
    /// <seealso cref="TGSlotPosition"/>
    public TGBattleSlot GetSlot(TGSlotPosition InPosition)
    {
        TGBattleSlot Slot;
        // Returns null for a position without a slot. GetSlotObject and GetSlotPos use the same
        // lookup, with GetSlotPos falling back to Vector3.zero.
        if (this.Slots.TryGetValue(InPosition.GetKey(), out Slot) == true)
            return Slot;
        return null;
    }

    /// <summary>
    /// 해당 위치에 존재하는 슬롯 오브젝트를 반환.
    /// </summary>
    public GameObject GetSlotObject(TGSlotPosition InPoint)
    {
        TGBattleSlot Slot;
        if (this.Slots.TryGetValue(InPoint.GetKey(), out Slot))
            return Slot.gameObject;
        return null;
    }

    /// <summary>
    /// 슬롯 좌표 번호를 슬롯의 월드 좌표로 변환합니다.
    /// </summary>
    public Vector3 GetSlotPos(TGSlotPosition slotIdx)
    {
        TGBattleSlot InValue;
        if (this.Slots.TryGetValue(slotIdx.GetKey(), out InValue))
            return InValue.transform.position;
        return Vector3.zero;
    }

    public void AddSlotColliders(GameObject SlotPrefab, GameObject SlotRoot)
    {
        // Scans x and z from -10 to 9 and creates a slot only where a friendly or hostile position
        // lies, so positions outside that square never get objects.
        for (int z = -10; z < 10; ++z)
        {
            for (int x = -10; x < 10; ++x)
            {
                if(IsFriendlySlot(new TGSlotPosition(x, z)) == false && IsHostileSlot(new TGSlotPosition(x, z)) == false)
                {
                    continue;
                }

                // The object is parented before SlotPosition is set because the setter writes
                // localPosition relative to SlotRoot.
                GameObject obj = GameObject.Instantiate(SlotPrefab);
                TGBattleSlot slot = obj.GetComponent<TGBattleSlot>();

                obj.name = "slot_" + x.ToString() + "_" + z.ToString();
                obj.transform.parent = SlotRoot.transform;
                obj.transform.localScale = Vector3.one;

                slot.SlotPosition = new TGSlotPosition(x, z);
                slot.AttachTouchMessage();

                // Dictionary.Add throws if two created slots share a key.
                this.Slots.Add(slot.SlotPosition.GetKey(), slot);
            }
        }
    }

    /// <summary>
    /// 해당 위치와 상하좌우로 이웃한 슬롯 목록을 반환.
    /// </summary>
    /// <remarks>
    /// IsExceptMe가 true일 시, 해당 위치를 반환하지 않는다.
    /// </remarks>
    public List<TGSlotPosition> GetNearSlots(TGSlotPosition InSlotPosition, int InRange, bool IsExceptMe = false)
    {
        List<TGSlotPosition> TempNum = new List<TGSlotPosition>();
        // The result holds the position itself unless IsExceptMe, then Up, Right, Down and Left,
        // each only when a slot exists there. The position itself is added without that check.
        if (IsExceptMe == false)
        {
            TempNum.Add(InSlotPosition);
        }
        if (this.GetSlot(InSlotPosition.Up) != null)
        {
            TempNum.Add(InSlotPosition.Up);
        }
        if (this.GetSlot(InSlotPosition.Right) != null)
        {
            TempNum.Add(InSlotPosition.Right);
        }
        if (this.GetSlot(InSlotPosition.Down) != null)
        {
            TempNum.Add(InSlotPosition.Down);
        }
        if (this.GetSlot(InSlotPosition.Left) != null)
        {
            TempNum.Add(InSlotPosition.Left);
        }
        return TempNum;
    }



    /// <summary>
    /// Yields null before any Awake has run or after the manager has been collected.
    /// </summary>
    public static TGBattleSlotManager Instance
    {
        get
        {
            return (TGBattleSlotManager)s_Instance.Target;
        }
    }
}
