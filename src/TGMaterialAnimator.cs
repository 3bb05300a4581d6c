/*
 * Animates material properties over time with AnimationCurves: floats, colours blended between two
 * key colours, and texture tiling/offset vectors blended between two key vectors. Awake turns each
 * name into a shader property ID, storing them in lists that stay index-aligned with the curve,
 * frequency and key lists, and then applies the starting values. Update reapplies the values every
 * frame. The colour name "NGUIColor" is stored as a sentinel ID and is written to the object's
 * UIWidget instead of the materials.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGMaterialAnimator : MonoBehaviour
{
    private Material[] materials = null;
    private const int NGUIColorID = -100;
    private UIWidget NGUIWidget;
    /// <summary>
    /// Shared materials change the asset for every renderer that uses it, while Renderer.materials
    /// gives this renderer its own copies.
    /// </summary>
    public bool UserSharedMat = false;//default not use shared material
    public enum MatAnimType : int
    {
        ONCE = 0,
        LOOP = 1,
    }

    public MatAnimType AnimType = MatAnimType.LOOP;
    public bool UseTimeSinceLoad = true; // if true then we will use timeSinceLevelLoad, if false then Time.deltaTime;
    public List<string> FloatProperties = new List<string>();
    public List<AnimationCurve> FloatCurves = new List<AnimationCurve>();
    /// <summary>
    /// Each entry is the period in seconds of one pass through its curve, because the curve input
    /// is elapsed/period.
    /// </summary>
    public List<float> FloatFrequencies = new List<float>();

    public List<string> ColorProperties = new List<string>();
    public List<AnimationCurve> ColorCurves = new List<AnimationCurve>();
    public List<float> ColorFrequencies = new List<float>();
    /// <summary>
    /// Holds two entries per colour property, the start at index 2i and the end at 2i+1, and the
    /// curve value blends between them.
    /// </summary>
    public List<Color> ColorKeys = new List<Color>();

    public List<string> TexMatProperties = new List<string>();
    public List<AnimationCurve> TexMatCurves = new List<AnimationCurve>();
    public List<float> TexMatFrequencies = new List<float>();
    /// <summary>
    /// Uses the same two-entries-per-property layout as ColorKeys.
    /// </summary>
    public List<Vector4> TexMatKeys = new List<Vector4>();

    List<int> FloatPropertyID = new List<int>();
    List<int> ColorPropertyID = new List<int>();
    List<int> TexMatPropertyID = new List<int>();

    private float startTime;

    Renderer RelRenderer;

    float timeSinceLevelLoad = 0f;

    void Awake()
    {
        RelRenderer = GetComponent<Renderer>();
        if (RelRenderer)
        {
            if (UserSharedMat)
            {
                materials = RelRenderer.sharedMaterials;
            }
            else
            {
                materials = RelRenderer.materials;
            }
        }

        for (int i = 0; i < FloatProperties.Count; i++)
        {
            FloatPropertyID.Add(Shader.PropertyToID(FloatProperties[i]));
        }

        for (int i = 0; i < ColorProperties.Count; i++)
        {
            if (ColorProperties[i].Equals("NGUIColor"))
            {
                ColorPropertyID.Add(NGUIColorID);
                NGUIWidget = GetComponent<UIWidget>();
            }
            else
            {
                ColorPropertyID.Add(Shader.PropertyToID(ColorProperties[i]));
            }
        }

        for (int i = 0; i < TexMatProperties.Count; i++)
        {
            // Texture properties animate Unity's name_ST vector, whose x,y hold the tiling and z,w
            // the offset.
            TexMatPropertyID.Add(Shader.PropertyToID(TexMatProperties[i] + "_ST"));
        }

        startTime = Time.timeSinceLevelLoad;
        // Passing false applies the starting values even before the renderer is visible.
        UpdateMaterial(false);
    }

    void OnDestroy()
    {
        if (materials == null)
            return;
        materials = null;
    }

    void OnEnable()
    {
        // When deltaTime is used, the animation restarts from zero on every enable. With
        // timeSinceLevelLoad, the start time taken in Awake is kept.
        timeSinceLevelLoad = 0;
        if( !UseTimeSinceLoad )
            startTime = 0f;
    }

    void Update()
    {
        UpdateMaterial(true);
    }

    void UpdateMaterial(bool checkIsVisible)
    {
        if (UseTimeSinceLoad)
            timeSinceLevelLoad = Time.timeSinceLevelLoad;
        else
            timeSinceLevelLoad += Time.deltaTime;

        // When a UIWidget was found, the material and visibility checks are skipped, so the widget
        // colour keeps updating.
        if (NGUIWidget == null)
        {
            if (materials == null || materials.Length == 0)
                return;

            if (checkIsVisible && !RelRenderer.isVisible)
                return;
        }

        int tempCount = 0;

        for (int i = 0; i < FloatPropertyID.Count; i++)
        {
            int tempFloatID = FloatPropertyID[i];
            // With a period of 2 and 5 s elapsed, k = 2.5; LOOP keeps the fraction 0.5, while ONCE
            // past 1 holds the curve's value at 1.
            float k = (timeSinceLevelLoad - startTime) / FloatFrequencies[tempCount];
            if (AnimType == MatAnimType.ONCE && k > 1f)
            {
                for (int j = 0; j < materials.Length; j++)
                {
                    k = FloatCurves[tempCount].Evaluate(1);
                    materials[j].SetFloat(tempFloatID, k);
                }
            }
            else
            {
                // Drops whole cycles, and the clamp turns a negative elapsed time into 0, so −0.3
                // stays −0.3 here and becomes 0.
                k -= (int)k;
                k = Mathf.Clamp(k, 0, 1);
                k = FloatCurves[tempCount].Evaluate(k);
                for (int j = 0; j < materials.Length; j++)
                {
                    materials[j].SetFloat(tempFloatID, k);
                }
            }
            tempCount++;
        }

        tempCount = 0;
        for (int i = 0; i < ColorPropertyID.Count; i++)
        {
            int tempColorID = ColorPropertyID[i];
            float k = (timeSinceLevelLoad - startTime) / ColorFrequencies[tempCount];
            if (AnimType == MatAnimType.ONCE && k > 1f)
            {
                k = ColorCurves[tempCount].Evaluate(1f);
                // Linear blend in which a curve value of 0 gives the first key and 1 gives the
                // second; values outside 0..1 extrapolate.
                Color tempColor = ColorKeys[tempCount * 2] * (1 - k) + ColorKeys[tempCount * 2 + 1] * k;
                if (tempColorID == NGUIColorID)
                {
                    if (NGUIWidget)
                    {
                        NGUIWidget.color = tempColor;
                    }
                }
                else
                {
                    for (int j = 0; j < materials.Length; j++)
                    {
                        materials[j].SetColor(tempColorID, tempColor);
                    }
                }
            }
            else
            {
                k -= (int)k;
                k = Mathf.Clamp(k, 0, 1);
                k = ColorCurves[tempCount].Evaluate(k);
                Color tempColor = ColorKeys[tempCount * 2] * (1 - k) + ColorKeys[tempCount * 2 + 1] * k;
                if (tempColorID == NGUIColorID)
                {
                    if (NGUIWidget)
                    {
                        NGUIWidget.color = tempColor;
                    }
                }
                else
                {
                    for (int j = 0; j < materials.Length; j++)
                    {
                        materials[j].SetColor(tempColorID, tempColor);
                    }
                }
            }
            tempCount++;
        }

        tempCount = 0;
        for (int i = 0; i < TexMatPropertyID.Count; i++)
        {
            int tempMatID = TexMatPropertyID[i];
            float k = (timeSinceLevelLoad - startTime) / TexMatFrequencies[tempCount];
            if (AnimType == MatAnimType.ONCE && k > 1f)
            {
                k = TexMatCurves[tempCount].Evaluate(1);
                Vector4 tempMat = TexMatKeys[tempCount * 2] * (1 - k) + TexMatKeys[tempCount * 2 + 1] * k;
                for (int j = 0; j < materials.Length; j++)
                {
                    materials[j].SetVector(tempMatID, tempMat);
                }
            }
            else
            {
                k -= (int)k;
                k = Mathf.Clamp(k, 0, 1);
                k = TexMatCurves[tempCount].Evaluate(k);
                Vector4 tempMat = TexMatKeys[tempCount * 2] * (1 - k) + TexMatKeys[tempCount * 2 + 1] * k;
                for (int j = 0; j < materials.Length; j++)
                {
                    materials[j].SetVector(tempMatID, tempMat);
                }
            }
            tempCount++;
        }
    }
}
