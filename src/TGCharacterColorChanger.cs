/*
 * Pulses a character's color between StartColor and EndColor by sending a keyed color property to
 * a TGCharacterBase each frame from a coroutine. Once LifeTime passes, or when the component is
 * destroyed, the property is removed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TGCharacterColorChanger : MonoBehaviour
{
    public bool     ApplyToTargetCharacter = false;
    public GameObject TargetObject;
    public bool     AddColor;
    public Vector4  StartColor              = Color.white;
    public Vector4  EndColor                = Color.white;
    public float    Frequency               = 1.0f;
    public float    LifeTime                = 1.0f;
    private float   ProcessTime;
    private TGCharacterBase CharacterBase;

    [System.NonSerialized]
    [HideInInspector]
    public int ColorKey = -1;

    public void StartColorChange()
    {
        // -1 means unset, so the instance ID becomes the key, and a key set beforehand is kept.
        if (ColorKey == -1)
        {
            ColorKey = GetInstanceID();
        }

        CharacterBase = ApplyToTargetCharacter ? TargetObject.GetComponent<TGCharacterBase>() : GetComponent<TGCharacterBase>();
        if (CharacterBase == null)
            return;

        // Stopping first restarts from time zero rather than running two loops.
        StopCoroutine("ColorChangeCoroutine");
        StartCoroutine("ColorChangeCoroutine");
    }


    void OnDestroy()
    {
        if (CharacterBase)
        {
            CharacterBase.RemoveColorProp((TGColorPropKey.Keys)ColorKey);
        }
    }


    IEnumerator ColorChangeCoroutine()
    {
        ProcessTime = 0f;
        while(true)
        {
            // A LifeTime of -1 pulses forever.
            if (LifeTime != -1f && LifeTime < ProcessTime)
                break;

            // |sin(t·π/Frequency)| goes 0→1→0 every Frequency seconds; with Frequency 1, t = 0.5
            // gives weight 1, which is full EndColor.
            float weight = Mathf.Abs(Mathf.Sin(ProcessTime * Mathf.PI / Frequency));
            Vector4 CurColor = (EndColor - StartColor) * weight + StartColor;
            CharacterBase.AddColorProp((TGColorPropKey.Keys)ColorKey, CurColor, AddColor, 0f, 0f);

            ProcessTime += Time.deltaTime;
            yield return TGUtil.WaitForEndOfFrame;
        }
        CharacterBase.RemoveColorProp((TGColorPropKey.Keys)ColorKey);
        Destroy(this);

        yield return null;
    }
}
