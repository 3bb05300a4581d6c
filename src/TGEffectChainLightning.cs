/*
 * Drives a chain-lightning effect whose child renderers read _Start and _End shader floats.
 * Setting Start or End writes that value to every child renderer's material. TweenStart and
 * TweenEnd are coroutines that move those values linearly to a target over a duration. On Awake
 * the prefab is hidden, and one frame later an active copy is parented under this object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class TGEffectChainLightning : MonoBehaviour
{
	public GameObject 		LightningPrefab;

    private float           _Start = 0.0f;
    public float Start
    {
        get { return _Start; }
        set {
            _Start      = value;

            Renderer[] rends = GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in rends) {
                // Renderer.material gives each renderer its own material instance, so only this
                // effect's renderers change.
                rend.material.SetFloat("_Start", _Start);
            }
        }
    }

    private float           _End = 1.0f;
    public float End
    {
        get { return _End; }
        set
        {
            _End        = value;

            Renderer[] rends = GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in rends) {
                rend.material.SetFloat("_End", _End);
            }
        }
    }

	private List<GameObject>   Lightnings	= new List<GameObject>();

    public IEnumerator TweenStart(float InDest, float InDuration)
    {
        float Original = _Start;
        float Remaining = InDuration;

        while (Remaining > 0)
        {
            // Each step adds this frame's share of the total change; from 0 to 1 over 0.5 s with
            // 0.1 s frames, that is 0.2 per frame. The final assignment removes any overshoot.
            Start       += (InDest - Original) * Time.deltaTime / InDuration;
            Remaining   -= Time.deltaTime;
            yield return TGUtil.WaitForEndOfFrame;
        }

        Start           = InDest;
        yield return null;
    }

    public IEnumerator TweenEnd(float InDest, float InDuration)
    {
        float Original  = _End;
        float Remaining = InDuration;

        while (Remaining > 0)
        {
            End         += (InDest - Original) * Time.deltaTime / InDuration;
            Remaining   -= Time.deltaTime;
            yield return TGUtil.WaitForEndOfFrame;
        }

        End             = InDest;
        yield return null;
    }


	void Awake()
	{
		LightningPrefab.SetActive(false);
		StartCoroutine(InstantiatingLight());
	}

	void OnDestroy()
	{
		foreach ( GameObject go in Lightnings )
			Destroy(go);

		Lightnings.Clear();

		TGLogHandler.DebugLog("destroy chain lightning");
	}


	IEnumerator InstantiatingLight()
	{
		yield return TGUtil.WaitForEndOfFrame;

		GameObject NewLight = Instantiate(LightningPrefab);
		NewLight.SetActive(true);
		NewLight.transform.parent       = this.gameObject.transform;
		NewLight.transform.localPosition= Vector3.zero;
		NewLight.transform.localRotation= Quaternion.identity;
		NewLight.transform.localScale   = Vector3.one;
		yield return null;
	}


}
