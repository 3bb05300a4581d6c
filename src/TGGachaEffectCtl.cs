/*
 * Drives gacha effect visuals: each frame it may tint a fade material, scroll two circle
 * materials' texture offsets up to EndOffset, and spin the circle and arrow transforms. UvAniPlay,
 * RotPlay, RotPlay2 and FadeOff only flip the flags that Update reads, and the remaining
 * parameterless methods forward to TGGachaProcedure.Instance or activate named effect children;
 * none of them is called from inside this class. OnEnable resets every flag and the circle pose,
 * so each enable starts the effect over.
 */
using UnityEngine;

public class TGGachaEffectCtl : MonoBehaviour
{
    public Material CircleMat;
    public Material CircleMat2;
    public Material FadeMat;
    public Color StartFadeColor;
    public float scrollSpeed;
    public float EndOffset;
    public Transform CircleTrans;
    public Transform ArrowTrans;
    public float YRotSpeed;
    public float ZRotSpeed2;
    private float offsetY = 0;
    private bool UvPlay = false;
    private bool Rotate = false;
    private bool Rotate2 = false;
    private bool Fade = true;

    void OnEnable()
    {
        Init();
    }

    void OnDisable()
    {
        // When the gacha is not a hero gacha, each "Eff_ItemOpen" child found under the
        // "Cacha"/"Item" layer is deactivated, so it is inactive on the next enable; items without
        // that child are skipped.
        if(!TGMasterInfos.Instance.IsHeroGacha)
        {
            GameObject goEffLayer = TGUtil.GetChild(transform,"Cacha","Item");
            
            if(goEffLayer != null)
            {
                for(int i=0;i<goEffLayer.transform.childCount;i++)
                {
                    GameObject goEffTarget = TGUtil.GetChild(goEffLayer.transform.GetChild( i),"Eff_ItemOpen");
                    
                    if(goEffTarget == null)
                        continue;
                    
                    goEffTarget.SetActive(false);
                }
            }
        }
    }


    void Init()
    {
        offsetY = 0;
        UvPlay = false;
        Rotate = false;
        Rotate2 = false;
        Fade = true;
        // Restores the circle's start pose; only CircleMat's offset is reset here, and
        // CircleMat2's offset is not touched.
        CircleTrans.localRotation = Quaternion.Euler(new Vector3(0, 90, -66));
        CircleMat.SetTextureOffset("_MainTex" ,new Vector2(0,0));
    }


    // Update is called once per frame
    void Update()
    {
        if(Fade)
            FadeMat.SetColor("_TintColor", StartFadeColor);

        if (UvPlay)
        {
            // offsetY grows by scrollSpeed per second; with scrollSpeed 0.5 and EndOffset 1 it
            // reaches the end in about two seconds. From the next frame on, both materials are
            // pinned exactly at EndOffset, which corrects any overshoot from the last step.
            if (offsetY < EndOffset)
            {
                offsetY += scrollSpeed * Time.deltaTime;
                CircleMat.SetTextureOffset("_MainTex", new Vector2(0, offsetY));
                CircleMat2.SetTextureOffset("_MainTex", new Vector2(0, offsetY));
            }
            else
            {
                CircleMat.SetTextureOffset("_MainTex", new Vector2(0, EndOffset));
                CircleMat2.SetTextureOffset("_MainTex", new Vector2(0, EndOffset));
            }
        }

        // Rotation steps are applied per frame and are not scaled by deltaTime, so spin speed
        // follows the frame rate.
        if(Rotate)
            CircleTrans.Rotate(new Vector3(0,YRotSpeed,0));


        if (Rotate2)
            ArrowTrans.Rotate(new Vector3(0, 0, ZRotSpeed2));
    }

    void UvAniPlay()
    {
         UvPlay = true;
    }

    void RotPlay()
    {
            Rotate = true;
    }

    void RotPlay2()
    {
        Rotate2 = true;
    }

    void FadeOff()
    {
        Fade = false;

    }

    void CircleOffsetReset()
    {
        CircleMat.SetTextureOffset("_MainTex", new Vector2(0, 0));
    }

    /// <summary>
    /// Activates the named child of the procedure's GachaEffectRoot if it is found; names that
    /// match no child are ignored.
    /// </summary>
    void StartEffect(string effectName)
    {
        GameObject goEffeect = TGUtil.GetChild(TGGachaProcedure.Instance.GachaEffectRoot.transform,effectName);
        if (goEffeect)
        {
            goEffeect.SetActive(true);
        }
    }

    void ShowCardStart()
    {
        TGGachaProcedure.Instance.OnShowCards();
    }

    void ShowSymbolStart()
    {
        TGGachaProcedure.Instance.ShowSymbolAni();
    }

    void HideCenterLights()
    {
        TGGachaProcedure.Instance.HideCenterLights();
    }

    void StartCompasFadeOut()
    {
        TGGachaProcedure.Instance.StartFadeOut();
    }
}
