/*
 * Shows the ultimate gauge as a row of slot textures and, each frame, fires ultimates for ally
 * characters. Awake publishes the instance and resets the gauge to zero. SetGauge stores the count
 * that GetNextUltiPos reads to pick a child of UltiRoot, and Update calls UseUlti on raid parties
 * or on the player's party when auto is on.
 */
using System;
using UnityEngine;

public class TGUltiGauge : MonoBehaviour {

    /// <summary>
    /// Holds the component without keeping it alive, so Instance is null before any Awake or after
    /// it is destroyed.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);
    public static TGUltiGauge Instance
    {
        get
        {
            return (TGUltiGauge)s_Instance.Target;
        }
    }

    public GameObject UltiRoot;
    public UITexture[] m_Gages;
    public Texture m_blueGage;
    public Texture m_redGage;

    public UILabel LabelGauge;
    public int CurGage = 0;

    /// <summary>
    /// Past the slot count the gauge wraps by one slot count, then clamps to 1..childCount-1, so
    /// child 0 is never picked: with 5 slots, gauge 7 gives child 2 and gauge 0 gives child 1.
    /// </summary>
    public Vector3 GetNextUltiPos()
    {
        int runIndex = CurGage;
        if (CurGage > m_Gages.Length)
        {
            runIndex = CurGage - m_Gages.Length;
        }

        int slotIndex = Mathf.Clamp(runIndex, 1, UltiRoot.transform.childCount-1);

        Vector3 pos = UltiRoot.transform.GetChild(slotIndex).position;
        return pos;
    }

    public void SetGauge(int InGauge)
    {
        if (LabelGauge != null)
        {
            LabelGauge.text = InGauge.ToString();
        }

        CurGage = InGauge;

        // The first CurGage slots are shown, and any overflow beyond the slot count turns that
        // many leading slots red: with 5 slots and gauge 7, slots 0 and 1 are red, 2 to 4 blue.
        for (int i = 0; i < m_Gages.Length; ++i)
        {
            if (i < CurGage)
            {
                m_Gages[i].gameObject.SetActive(true);

                if (CurGage > m_Gages.Length)
                {
                    int runIndex = CurGage - m_Gages.Length;

                    if (runIndex > i)
                    {
                        m_Gages[i].mainTexture = m_redGage;
                    }
                    else
                    {
                        m_Gages[i].mainTexture = m_blueGage;
                    }
                }
                else
                {
                    m_Gages[i].mainTexture = m_blueGage;
                }
            }
            else
            {
                m_Gages[i].gameObject.SetActive(false);
            }
        }
    }

    void Awake() {
        s_Instance.Target = this;
        SetGauge(0);
    }

    void Update()
    {
        if (TGBattle.Instance && TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
        {
            if (TGBattle.Instance.NeedControlBattle)
            {
                // Each raid user's position also indexes m_allies; users with mercenaryIndex 0 or
                // without a matching party are skipped.
                for (int i = 0; i < TGRaidManager.Instance.RaidRoomUsers.Count; i++)
                {
                    if (TGRaidManager.Instance.RaidRoomUsers[i].mercenaryIndex == 0)
                        continue;

                    if (TGBattle.Instance.m_allies.Count <= i)
                        continue;

                    foreach (TGBattleCharacter chara in TGBattle.Instance.m_allies[i].Values)
                    {
                        // This leaves Update entirely, so one dead or pending-death character
                        // stops every later ultimate this frame.
                        if (chara == null || chara.IsDeath() || chara.IsReservationDeath())
                           return;

                        if (TGBattle.Instance.IsAllyPartyReservedDisabled(-1) || TGBattle.Instance.IsEnemyPartyReservedDisabled())
                            return;

                        chara.UseUlti();
                    }
                }
            }
        }
        else
        {
            if (TGSettings.Instance.IsSettingAuto && TGBattle.Instance && TGBattle.Instance.m_allies.Count > 0)
            {
                // Outside raids, only the party at RaidRoomSlotIdx is driven.
                foreach (TGBattleCharacter chara in TGBattle.Instance.m_allies[TGRaidManager.Instance.RaidRoomSlotIdx].Values)
                {
                    if (chara == null || chara.IsDeath() || chara.IsReservationDeath())
                        return;

                    if (TGBattle.Instance.IsAllyPartyReservedDisabled(-1) || TGBattle.Instance.IsEnemyPartyReservedDisabled())
                        return;

                    chara.UseUlti();
                }
            }
        }

    }
}
