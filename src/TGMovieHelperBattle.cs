/*
 * A TGBattle subclass that also runs in edit mode. It registers itself as the shared battle
 * instance's target, finds its scene children by name and sets up a fixed perspective camera; in
 * play mode it also adds the battle manager components and slot colliders. IsPlay always reports
 * true, and the ultimate gauge ignores values above the configured maximum.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


[ExecuteInEditMode]
class TGMovieHelperBattle : TGBattle
{
    public bool TurnOnSkillDirection = true;
        
    public override int UltiGauge
    {
        get
        {
            return mUltiGauge;
        }
        set
        {
            // Values above GaugeMax are dropped and the previous gauge is kept; values at or below
            // it, negatives included, are stored.
            if (value <= TGBattleconstsTable.Instance.MainConsts.UltimateSkill.GaugeMax)
            {

                mUltiGauge = value;
            }
        }
    }

    public override void OnAwake()
    {
        // Global data and shader properties are reset before this object is registered as the
        // shared battle instance's target.
        TGGlobal.InitData();
        TGUtil.ResetGlobalShaderProp(Color.white);
        TGBattle.s_Instance.Target = this;
    }
    public override IEnumerator OnStart()
    {
        // Managers are added only in play mode; the play-mode block in LoadAndSetValues uses
        // TGBattleSlotManager.Instance from them and is skipped in the editor too.
        if (Application.isPlaying)
        {
            this.gameObject.AddComponent<TGBattleSlotManager>();
            this.gameObject.AddComponent<TGContinousEffectManager>();
            this.gameObject.AddComponent<TGHitNotifyManager>();
            this.gameObject.AddComponent<TGBattleDropManager>();
        }

        if (Application.isPlaying)
        {
            GameObject temp = Instantiate(TGLoader.Load("TogData/Battle/BattleConst", "prf")) as GameObject;
        }

        // Child lookups by name run in both modes, and SetCamera below needs BattleCamera to be
        // found first.
        Root3D = TGUtil.GetChild(transform, ("3DRoot"));
        BattleCamera = TGUtil.GetChild(transform, "3DCamera").GetComponent<Camera>();

        CharacterRoot = TGUtil.GetChild(this.transform, "Characters");

        SlotRoot = TGUtil.GetChild(transform, ("Slots"));

        StartTime = Time.realtimeSinceStartup;
        SetCamera();

        // LoadAndSetValues is started but not awaited, so OnStart finishes before the slots and
        // camera rig are placed.
        StartCoroutine(LoadAndSetValues());

        yield break;
    }
    public override IEnumerator LoadAndSetValues()
    {
        if (Application.isPlaying)
        {
            UnityEngine.GameObject SlotPrefab = TGLoader.Load("TogData/Battle/BattleSlot", "prf") as UnityEngine.GameObject;
            TGBattleSlotManager.Instance.AddSlotColliders(SlotPrefab, SlotRoot);

            // 슬롯 중앙을 화면상에서 가운데로 올수있도록 카메라의 위치를 조정한다
            BattleCamera.transform.parent.position = SlotRoot.transform.position + TGBattleConst.Instance.CameraOffset + TGBattleConst.SlotCenterPosition;

            // 45도 회전한 위치를 바라보도록 카메라를 회전시킨다
            Quaternion curRotation = TGBattle.Instance.BattleCamera.transform.parent.localRotation;
            // Only Y is forced; X and Z are kept from the parent's current local rotation.
            BattleCamera.transform.parent.localRotation = Quaternion.Euler(curRotation.eulerAngles.x, 45, curRotation.eulerAngles.z);

            PreLoadRoot = new GameObject("PreLoadObjects");
        }

        yield return TGUtil.WaitForEndOfFrame;
    }
    public override void SetCamera()
    {
        // Narrow 10-degree field of view with near plane 10 and far plane 300; the zoom comes from
        // CameraZoomInZ on the local Z axis.
        BattleCamera.orthographic = false;
        BattleCamera.fieldOfView = 10;
        BattleCamera.farClipPlane = 300f;
        BattleCamera.nearClipPlane = 10f;
        BattleCamera.transform.localPosition = new Vector3(0, 0, TGBattleConst.Instance.CameraZoomInZ);
    }

    public override bool IsPlay
    {
        get
        {
            return true;
        }
    }
}
