/*
 * Shows floating damage numbers from a pool of 50 pre-made objects and loads effect prefabs by
 * path or by table index. CreateDameNums must fill the pool before CreateDamageNum runs. Each
 * number coroutine holds a unit to one new number per 0.3 s, takes the next pool slot in turn,
 * scatters numbers that stack on one unit, follows the hit point on screen for 3 s and then frees
 * the slot. The static slot index is shared by every helper, and Instance is set in OnEnable.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

[AddComponentMenu("TG/Battle/BattleEffectHelper")]
public class TGBattleEffectHelper : MonoBehaviour
{
    /// <summary>
    /// Next pool slot; it wraps to 0 after 49.
    /// </summary>
    static int HitNotifyCacheIndex = 0;
    const int HitNotifyCacheMaxCnt = 50;
    static System.WeakReference s_Instance = new System.WeakReference(null);
	/// <summary>
	/// Real time at which each unit, keyed by instance ID, last showed a number.
	/// </summary>
	private Dictionary<int, float> AddTime = new Dictionary<int, float>();

    GameObject[] HitNotifyPrefabs = new GameObject[HitNotifyCacheMaxCnt];
    /// <summary>
    /// Units with a number now on screen; a further number for one of these units is scattered.
    /// </summary>
    List<int> alreadyPos = new List<int>();

	void OnEnable()
	{
		// Singleton Rule
		s_Instance.Target = this;
	}

    public void CreateDameNums()
    {
        GameObject HitNotify_Prefab = TGLoader.Load("UI/Battle/UI_Battle_DamageFont", "prf") as GameObject;
        
        // All 50 start inactive under the hero UI manager.
        for (int i = 0; i < HitNotifyCacheMaxCnt; ++i)
        {
            HitNotifyPrefabs[i] = MonoBehaviour.Instantiate(HitNotify_Prefab);
            HitNotifyPrefabs[i].SetActive(false);
            HitNotifyPrefabs[i].transform.parent = TGBattleHeroUIManager.Instance.transform;
            HitNotifyPrefabs[i].transform.localScale = Vector3.one;
        }
    }

    public IEnumerator CreateDamageNum(TGDamageCalculator.DamageInfo damageInfo, Transform parentObject, Vector3 Position3D, TGEnums.AttrTypes Attr, int InAbsorb)
    {
        // Negative damage is shown as 0.
        if (damageInfo.damage < 0)
            damageInfo.damage = 0;

		int UnitInstanceID = parentObject.GetInstanceID ();
		// Seeded 0.3 s in the past, so a unit's first number is not held back by the full spacing.
		if (!AddTime.ContainsKey (UnitInstanceID))
			AddTime.Add (UnitInstanceID, Time.realtimeSinceStartup - 0.3f);

        // Holds this number until more than 0.3 s has passed since the unit's last one, and gives
        // up if the unit is destroyed meanwhile.
        while (Time.realtimeSinceStartup - AddTime[UnitInstanceID] <= 0.3f)
		{
            if (parentObject == null)
                yield break;

            yield return TGUtil.WaitForEndOfFrame;
		}

        if (parentObject == null)
            yield break;

        // Round robin: e.g. with the index at 49, this call uses slot 49 and the next call uses
        // slot 0.
        int curIndex = HitNotifyCacheIndex++;
        if (HitNotifyCacheIndex >= HitNotifyCacheMaxCnt)
            HitNotifyCacheIndex = 0;

        if (!alreadyPos.Contains(UnitInstanceID))
        {
            alreadyPos.Add(UnitInstanceID);
        }
        else
        {
            // Random offset inside a sphere of radius 2, with y forced between -1.5 and -0.2, so a
            // stacked number lands around and below the first.
            Vector3 vec = UnityEngine.Random.insideUnitSphere * 2.0f;
            vec.y = UnityEngine.Random.Range(-1.5f, -0.2f);

            Position3D += vec;
        }
            

        HitNotifyPrefabs[curIndex].transform.localPosition = TGUtil.GetPosInScreen(Position3D);
        yield return TGUtil.WaitForEndOfFrame;

        HitNotifyPrefabs[curIndex].SetActive(true);
		AddTime [UnitInstanceID] = Time.realtimeSinceStartup;

        HitNotifyPrefabs[curIndex].GetComponent<TGHitNotify>().PlayNormal(damageInfo, Attr, InAbsorb);

        float AccumTime = 0.0f;
        // Re-projects the world point every frame for 3 s, so the number stays on the hit point as
        // the camera moves.
        while (AccumTime < 3.0f)
        {
            HitNotifyPrefabs[curIndex].transform.localPosition = TGUtil.GetPosInScreen(Position3D);
            AccumTime += Time.deltaTime;
            yield return TGUtil.WaitForEndOfFrame;
        }

        if (HitNotifyPrefabs[curIndex])
        {
            HitNotifyPrefabs[curIndex].SetActive(false);

            if (alreadyPos.Contains(UnitInstanceID))
                alreadyPos.Remove(UnitInstanceID);
        }
        
    }

    /// <summary>
    /// With needPrefab, returns the loaded asset itself without instantiating it. Otherwise it
    /// returns a new instance with TGPinPoint added and the Effect layer set, or null if nothing
    /// loads at that path.
    /// </summary>
    public GameObject LoadEffect(string InEffectPath, bool needAddPinpoint = false, bool needPrefab = false)
    {
        // prefab
        GameObject effectPrefab = TGLoader.Load("Effect/" + InEffectPath, "prf") as GameObject;
        TGLogHandler.DebugLog("Load Effect FileName = " + InEffectPath);
        if (effectPrefab)
        {
            // need prefab
            if(needPrefab)
                return effectPrefab;

            GameObject effectObject = MonoBehaviour.Instantiate(effectPrefab);
            TGPinPoint.AddAndStart(effectObject, true);
            effectObject.layer = LayerMask.NameToLayer("Effect");
            return effectObject;
        }
        else return null;
    }

    /// <summary>
    /// An index of -1 means no effect and returns null; any other index is resolved to a path
    /// through TGEffectsTable.
    /// </summary>
    public GameObject LoadEffect(int EffectIndex, bool needAddPinpoint = false, bool needPrefab = false)
    {
        string EffectPath = string.Empty;
        if (EffectIndex != -1)
        {
            EffectPath = TGEffectsTable.Instance.GetEffectResource(EffectIndex);
            
            return LoadEffect(EffectPath, needAddPinpoint, needPrefab);
        }

        return null;
    }

    public static TGBattleEffectHelper Instance
    {
        get
        {
            return (TGBattleEffectHelper)s_Instance.Target;
        }
    }
}
