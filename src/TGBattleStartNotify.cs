/*
 * Shows the raid battle-start banner for a given battle number and hides it again after five
 * seconds. Awake registers the instance and attaches NotifyRoot under it. ShowNotify starts the
 * timed Show coroutine, which also sets banner audio to the effect volume.
 */
using UnityEngine;
using System.Collections;

// Raid battle start ui
class TGBattleStartNotify : MonoBehaviour
{
    static System.WeakReference s_Instance = new System.WeakReference(null);
    public static TGBattleStartNotify Instance
    {
        get {return (TGBattleStartNotify)s_Instance.Target; }
    }

    public GameObject NotifyRoot;
    public UILabel BattleCountText;

    public void Awake()
    {
        s_Instance.Target = this;

        // NotifyRoot is reparented here with its local transform reset, so it appears at this
        // object's origin at unit scale.
        NotifyRoot.transform.parent = transform;
        NotifyRoot.transform.localPosition = new Vector3(0, 0, 0);
        NotifyRoot.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
    }

    public void ShowNotify(int InBattleIndex)
    {
        StartCoroutine(Show(InBattleIndex));    
    }
    
    IEnumerator Show(int InBattleIndex)
    {
        //볼륨변경 가사가 잘못들리지 않도록..
        foreach (AudioSource ASource in GetComponentsInChildren<AudioSource>(true))
        {
            ASource.volume = TGSoundManager.Instance.EffectVolume;
        }

        NotifyRoot.SetActive(true);

        string battleCount = "00";
        // The index is zero-padded to two digits: 3 gives "03" and 12 gives "12".
        battleCount = InBattleIndex.ToString("00");  
        BattleCountText.text = Localization.Get("Battle") + " " + battleCount;          

        yield return TGUtil.GetWaitForSeconds(5.0f);

        NotifyRoot.SetActive(false);
    }
}
