/*
 * Runs a tutorial overlay: a narrator character with a speech balloon, and a dimming texture whose
 * shader receives a highlight area. Taps or holds on a highlight collider or on the background are
 * forwarded to EventDelegate targets. Each SetTutoData overload sets the text, pointer, colliders,
 * touch mode and callbacks, and calls ResetWigetPos to tween the narrator into place. It then
 * restarts ShowCharAnim, which fades the dimmer and shrinks the highlight into place, while
 * OnBlockTexSphereRender pushes highlightArea into the material on each render. While text is
 * still typing, the first touch only completes it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class TGUIWizTutorialNarrator : MonoBehaviour
{
    public GameObject Erin;
    public UITexture CharImg;
    public UILabel label;
    public TGLabelTextDirector texDirector;
    
    public UISprite TutoLabelBG;
    public GameObject TutoNarRoot;
    public UITexture BlockTex;
    public SphereCollider ColliderSphere;
    public BoxCollider ColliderBox;

    public GameObject HandObject;
    public GameObject AppearEffect;
    public GameObject ArrowObj;
    /// <summary>
    /// Bits 1, 2 and 4 give the horizontal side and bits 16, 32 and 64 the vertical one; for
    /// example, RightBottom is 64|4. ResetWigetPos tests only bits 1, 2, 16 and 32, so any other
    /// value falls through to right and bottom.
    /// </summary>
    public enum Align
    { 
        LeftTop = 17,  
        MiddleTop = 18,
        RightTop = 20,
        LeftCener = 33, 
        MiddleCenter = 34, 
        RightCenter = 36,
        LeftBottom = 65, 
        MiddleBottom = 66,
        RightBottom = 68
    }

    public enum PointType
    {
        None = 0,
        Hand,
        Arrow,
    }

    /// <summary>
    /// Dimmer alpha when a highlight is shown; without one, ShowCharAnim fades to 0.3.
    /// </summary>
    private const float BlockTexMaxAlpha = 0.7f;
    /// <summary>
    /// Length of the highlight shrink animation in ShowCharAnim.
    /// </summary>
    private const float FadeTime = 0.5f;

    static public bool IsNullActive = false;

    private static TGUIWizTutorialNarrator s_Instance;
    /// <summary>
    /// Highlight left by the last finished ShowCharAnim, used to skip re-animating an unchanged
    /// highlight.
    /// </summary>
    UnityEngine.Vector4 PrevHighlightArea = Vector4.zero;
    /// <summary>
    /// x is HighlightPos.x scaled by height/width and y is HighlightPos.y. The sphere overloads
    /// store the squared normalized radius in z and 0 in w; the box overloads store normalized
    /// width and height.
    /// </summary>
    UnityEngine.Vector4 highlightArea = Vector4.zero;
    /// <summary>
    /// Captured in Awake so left and middle alignments can restore the character after the right
    /// alignment has moved it.
    /// </summary>
    private Vector3 CharOriRootPos =  Vector3.zero;

    /// <summary>
    /// Never invoked directly. Its target gets SendMessage with the method name and this
    /// GameObject, so the delegate's own parameters are ignored.
    /// </summary>
    public EventDelegate highlightCallback = null;
    public EventDelegate bgCallback = null;
    /// <summary>
    /// Decides whether tap handlers, hold handlers or both will forward a touch.
    /// </summary>
    TGQuestProcedure.TouchType TouchType;

    private void Awake()
    {
        s_Instance = this;
        // Reads the character's position before anything moves it; ResetWigetPos relies on this
        // value.
        CharOriRootPos = Erin.transform.localPosition;
        BlockTex.onRender += OnBlockTexSphereRender;
        // Replaces whatever the inspector assigned with the DragArrow child.
        ArrowObj = TGUtil.GetChild(transform, "DragArrow").gameObject;

        #region TGUIWizTutorialNarrator - UIEventTrigger
        {   //BG Touch functions
            // Triggers are added at runtime and bound by method name, so renaming the On…Tap or
            // On…Hold handlers unbinds them.
            BlockTex.gameObject.AddComponent<UIEventTrigger>();
            ColliderBox.gameObject.AddComponent<UIEventTrigger>();
            ColliderSphere.gameObject.AddComponent<UIEventTrigger>();

            EventDelegate tapCommand = new EventDelegate(this, "OnBlockTap");
            BlockTex.gameObject.GetComponent<UIEventTrigger>().onClick.Add(tapCommand);
            
            EventDelegate command = new EventDelegate(this, "OnBoxTap");
            ColliderBox.gameObject.GetComponent<UIEventTrigger>().onClick.Add(command);

            EventDelegate command2 = new EventDelegate(this, "OnBoxHold");
            ColliderBox.gameObject.GetComponent<UIEventTrigger>().onHold.Add(command2);

            EventDelegate commandSPTap = new EventDelegate(this, "OnSphereTap");
            ColliderSphere.gameObject.GetComponent<UIEventTrigger>().onClick.Add(commandSPTap);

            EventDelegate commandSPHold = new EventDelegate(this, "OnSphereHold");
            ColliderSphere.gameObject.GetComponent<UIEventTrigger>().onHold.Add(commandSPHold);
        }
        #endregion

        // Starts fully transparent; ShowCharAnim tweens it up.
        BlockTex.alpha = 0.0f;
        AppearEffect.SetActive(false);
    }

    private void OnBlockTap()
    {
        // Background tap. If text is still typing it is completed instead, so the callback needs a
        // second tap.
        if (this.TouchType == TGQuestProcedure.TouchType.Click || this.TouchType == TGQuestProcedure.TouchType.All)
        {
            if (null != bgCallback)
            {
                if (texDirector.IsInProgress)
                {
                    texDirector.SetTextForce();
                    return;
                }

                if (bgCallback != null && bgCallback.methodName != string.Empty && bgCallback.target != null)
                {
                    bgCallback.target.SendMessage(bgCallback.methodName, gameObject, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
    private void OnBoxTap()
    {
        // Tap on the rectangular highlight, forwarded to highlightCallback under the same typing
        // rule.
        if (this.TouchType == TGQuestProcedure.TouchType.Click || this.TouchType == TGQuestProcedure.TouchType.All)
        {
            if (null != highlightCallback)
            {
                if (texDirector.IsInProgress)
                {
                    texDirector.SetTextForce();
                    return;
                }

                if (null != highlightCallback && highlightCallback.methodName != string.Empty && highlightCallback.target != null)
                {
                    highlightCallback.target.SendMessage(highlightCallback.methodName, gameObject, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
    private void OnBoxHold()
    {
        // Hold on the rectangular highlight, accepted only in Hold or All mode.
        if (this.TouchType == TGQuestProcedure.TouchType.Hold || this.TouchType == TGQuestProcedure.TouchType.All)
        {
            if (null != highlightCallback)
            {
                if (texDirector.IsInProgress)
                {
                    texDirector.SetTextForce();
                    return;
                }

                if (null != highlightCallback && highlightCallback.methodName != string.Empty && highlightCallback.target != null)
                {
                    highlightCallback.target.SendMessage(highlightCallback.methodName, gameObject, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }


    private void OnSphereTap()
    {
        // Tap on the round highlight; this is the only path in the four-argument overload, which
        // sets mode All.
        if (this.TouchType == TGQuestProcedure.TouchType.Click || this.TouchType == TGQuestProcedure.TouchType.All)
        {
            if (null != highlightCallback)
            {
                if (texDirector.IsInProgress)
                {
                    texDirector.SetTextForce();
                    return;
                }

                if (null != highlightCallback && highlightCallback.methodName != string.Empty && highlightCallback.target != null)
                {
                    highlightCallback.target.SendMessage(highlightCallback.methodName, gameObject, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    private void OnSphereHold()
    {
        if (this.TouchType == TGQuestProcedure.TouchType.Hold || this.TouchType == TGQuestProcedure.TouchType.All)
        {
            if (null != highlightCallback)
            {
                if (texDirector.IsInProgress)
                {
                    texDirector.SetTextForce();
                    return;
                }

                if (null != highlightCallback && highlightCallback.methodName != string.Empty && highlightCallback.target != null)
                {
                    highlightCallback.target.SendMessage(highlightCallback.methodName, gameObject, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }


    void OnDisable()
    {
        // Keeps a re-enabled overlay from flashing at its last alpha before ShowCharAnim runs.
        BlockTex.alpha = 0.0f;
    }

    public void SetTutoData(string text, UnityEngine.Vector3 HighlightPos, UnityEngine.Vector3 NarratorOffset, float radius, EventDelegate InHighlightCallback, EventDelegate InBgCallback, PointType InPointType = PointType.None, Align align = Align.LeftTop, TGQuestProcedure.TouchType touchtype = TGQuestProcedure.TouchType.Click, bool isSpecial = false)
    {
        TutoNarRoot.SetActive(true);
        BlockTex.gameObject.SetActive(true);
        BlockTex.GetComponent<BoxCollider>().enabled = true;

        if (InPointType != PointType.None)
        {
            HandObject.SetActive(true);
            HandObject.transform.position = HighlightPos;
            TGUtil.GetChild(HandObject.transform, "Hand").SetActive(InPointType == PointType.Hand);
            TGUtil.GetChild(HandObject.transform, "Arrow").SetActive(InPointType == PointType.Arrow);
        }
        else
        {
            HandObject.SetActive(false);
        }

        // Flips the pointer when it sits below its parent's origin, so it faces the target from
        // underneath.
        if (HandObject.transform.localPosition.y < 0)
        {
            HandObject.transform.localRotation = new Quaternion(0, 0, 180, 0);
        }
        else
        {
            HandObject.transform.localRotation = Quaternion.identity;
        }

        label.text = string.Empty;
        // The text must be set before ResetWigetPos, which sizes the balloon from
        // label.printedSize.
        label.SetText(TGUtil.ParseString(Localization.Get(text)));
        label.fontSize = 24;

        // Tests the key's length, not the localized text, so an empty key hides the balloon.
        TutoLabelBG.transform.gameObject.SetActive(text.Length > 0);

        int CharImgSize = 512;

        ResetWigetPos(HighlightPos, NarratorOffset, radius, align, CharImgSize);

        label.text = string.Empty;
        label.text = TGUtil.ParseString(Localization.Get(text));

        TouchType = touchtype;
        highlightCallback = InHighlightCallback;
        bgCallback = InBgCallback;

        ColliderBox.enabled = false;
        // With isSpecial set, the sphere collider is also off, leaving only background taps.
        ColliderSphere.enabled = isSpecial == true ? false : true;

        ColliderSphere.transform.position = HighlightPos;

        //Update ColliderSphere Radius
        if (radius > 0.0f)
        {
            // A radius above 0 is raised to at least 100; zero or less gives a 1000 radius.
            ColliderSphere.radius = Mathf.Max(radius, 100.0f);
        }
        else
        {
            ColliderSphere.radius =1000;
        }

        //Update Shader Data
        float ratio = (float)Screen.height / (float)Screen.width;
        radius = radius * 2.0f / Screen.height * TGGlobal.ScreenPerDefaultScreen;
        highlightArea = new Vector4(HighlightPos.x * ratio, HighlightPos.y, radius * radius, 0.0f);

        // Restarts the animation so an older run cannot keep writing highlightArea. It fades to
        // full dimming only when the radius is positive.
        StopCoroutine("ShowCharAnim");
        if(this != null && this.isActiveAndEnabled)
        StartCoroutine("ShowCharAnim", radius>0);
    }
    /// <summary>
    /// Rectangular highlight; bHold selects hold instead of tap as the touch type for the box.
    /// </summary>
    public void SetTutoData(string text, UnityEngine.Vector3 HighlightPos, UnityEngine.Vector3 NarratorOffset, float Width, float Height, EventDelegate InHighlightCallback, EventDelegate InBgCallback, PointType InPointType = PointType.None, Align align = Align.LeftTop, bool bHold = false, bool isSpecial = false)
    {
        TutoNarRoot.SetActive(true);
        BlockTex.gameObject.SetActive(true);
        BlockTex.GetComponent<BoxCollider>().enabled = true;

        if (InPointType != PointType.None)
        {
            HandObject.SetActive(true);
            HandObject.transform.position = HighlightPos;
            TGUtil.GetChild(HandObject.transform, "Hand").SetActive(InPointType == PointType.Hand);
            TGUtil.GetChild(HandObject.transform, "Arrow").SetActive(InPointType == PointType.Arrow);
        }
        else
        {
            HandObject.SetActive(false);
        }

        if (HandObject.transform.localPosition.y < 0)
        {
            HandObject.transform.localRotation = new Quaternion(0, 0, 180, 0);
        }
        else
        {
            HandObject.transform.localRotation = Quaternion.identity;
        }

        label.text = string.Empty;
        label.SetText(TGUtil.ParseString(Localization.Get(text)));
        label.fontSize = 24;

        TutoLabelBG.transform.gameObject.SetActive(text.Length > 0);

        int CharImgSize = 512;
        // Width stands in for the radius when ResetWigetPos offsets the narrator vertically.
        ResetWigetPos(HighlightPos, NarratorOffset, Width, align, CharImgSize);

        label.text = string.Empty;
        label.text = TGUtil.ParseString(Localization.Get(text));
        // The mode is only Hold or Click, never All, so a box target answers to just one gesture.
        TouchType = bHold ? TGQuestProcedure.TouchType.Hold : TGQuestProcedure.TouchType.Click;
        highlightCallback = InHighlightCallback;
        bgCallback = InBgCallback;

        ColliderSphere.enabled = false;
        ColliderBox.enabled = isSpecial == true ? false : true;

        ColliderBox.transform.position = HighlightPos;
        //Update ColliderBox Size
        if (Width > 0.0f && Height > 0.0f)
        {
            // Each side is raised to at least 100; if either side is zero or less, the box becomes
            // 1000×1000.
            ColliderBox.size = new Vector3(Mathf.Max(Width, 100.0f), Mathf.Max(Height, 100.0f), 0.0f);
        }
        else
        {
            ColliderBox.size = new Vector3(1000, 1000, 0);
        }

        //Update Shader Data
        float ratio = (float)Screen.height / (float)Screen.width;
        // Unlike the sphere overload, the sizes are neither doubled nor squared, and a non-zero w
        // is what ShowCharAnim treats as a box.
        highlightArea = new Vector4(HighlightPos.x * ratio, HighlightPos.y, Width / Screen.height * TGGlobal.ScreenPerDefaultScreen, Height / Screen.height * TGGlobal.ScreenPerDefaultScreen);
        StopCoroutine("ShowCharAnim");
        StartCoroutine("ShowCharAnim", Width>0 && Height>0);
    }

    public void SetTutoData(string text, Vector3 NarratorOffset, Align align = Align.LeftTop)
    {
        TutoNarRoot.SetActive(true);
        HandObject.SetActive(false);

        // The dimmer is hidden and both highlight colliders are off, so this overload shows text
        // only and forwards no touches.
        BlockTex.gameObject.SetActive(false);
        BlockTex.GetComponent<BoxCollider>().enabled = true;
        Vector3 HighlightPos = Vector3.zero;

        if (HandObject.transform.localPosition.y < 0)
        {
            HandObject.transform.localRotation = new Quaternion(0, 0, 180, 0);
        }
        else
        {
            HandObject.transform.localRotation = Quaternion.identity;
        }

        label.text = string.Empty;
        label.SetText(TGUtil.ParseString(Localization.Get(text)));
        label.fontSize = 24;

        TutoLabelBG.transform.gameObject.SetActive(text.Length > 0);

        int CharImgSize = 512;
        // A zero position and radius place the narrator relative to the origin plus
        // NarratorOffset.
        ResetWigetPos(HighlightPos, NarratorOffset, 0.0f, align, CharImgSize);

        label.text = string.Empty;
        label.text = TGUtil.ParseString(Localization.Get(text));

        bgCallback = null;
        highlightCallback = null;
        ColliderBox.enabled = false;
        ColliderSphere.enabled = false;

        StopCoroutine("ShowCharAnim");
        StartCoroutine("ShowCharAnim", false);
    }


    public void SetTutoDataComboDragTuto(string text, UnityEngine.Vector3 HighlightPos, UnityEngine.Vector3 NarratorOffset, float Width, float Height, Align align = Align.LeftTop)
    {
        TutoNarRoot.SetActive(true);
        HandObject.SetActive(false);
        BlockTex.gameObject.SetActive(true);
        // The dimmer stays visible, but with its collider off it no longer catches touches, so the
        // drag reaches whatever lies underneath.
        BlockTex.GetComponent<BoxCollider>().enabled = false;

        if (HandObject.transform.localPosition.y < 0)
        {
            HandObject.transform.localRotation = new Quaternion(0, 0, 180, 0);
        }
        else
        {
            HandObject.transform.localRotation = Quaternion.identity;
        }

        label.text = string.Empty;
        label.SetText(TGUtil.ParseString(Localization.Get(text)));
        label.fontSize = 24;

        TutoLabelBG.transform.gameObject.SetActive(text.Length > 0);

        int CharImgSize = 512;
        ResetWigetPos(HighlightPos, NarratorOffset, 0.0f, align, CharImgSize);

        label.text = string.Empty;
        label.text = TGUtil.ParseString(Localization.Get(text));

        bgCallback = null;
        highlightCallback = null;
        ColliderBox.enabled = false;
        ColliderSphere.enabled = false;

        //Update Shader Data
        float ratio = (float)Screen.height / (float)Screen.width;
        highlightArea = new Vector4(HighlightPos.x * ratio, HighlightPos.y, Width / Screen.height * TGGlobal.ScreenPerDefaultScreen, Height / Screen.height * TGGlobal.ScreenPerDefaultScreen);
        StopCoroutine("ShowCharAnim");
        StartCoroutine("ShowCharAnim", Width>0 && Height>0);
    }


    private void ResetWigetPos(UnityEngine.Vector3 HighlightPos, UnityEngine.Vector3 NarratorOffset, float radius, Align align, int CharImgSize)
    {
        // The notify sound plays on every call, so each SetTutoData overload plays it once.
        TGSoundManager.Instance.PlaySound("TutorialNotify", TGGlobal.TutorialNotify);

        Vector3 UsePos = Vector3.zero;
        Vector2 TextSize = label.printedSize;

        //Need To Resize The BG
        TutoLabelBG.width = (int)TextSize.x + 28;
        TutoLabelBG.height = (int)TextSize.y + 48;

        float LabelWidth = 0.0f;
        float ResolutionX = UIRoot.list[0].transform.localScale.x;
        float ResolutionY = UIRoot.list[0].transform.localScale.y;

        // For example, MiddleBottom (66 = 64|2) fails bit 1, takes the middle branch, then fails
        // bits 16 and 32 and lands in the bottom branch.
        if (((int)align & 1) > 0) // x == -1
        {
            // Left: the narrator shifts left by the scaled balloon width plus 50, so the balloon
            // ends beside the highlight.
            LabelWidth = TutoLabelBG.transform.localPosition.x + TutoLabelBG.width + 50.0f;
            UsePos.x = HighlightPos.x - ResolutionX * LabelWidth + (NarratorOffset.x) / Screen.height;
            Erin.transform.localPosition = CharOriRootPos;
            TutoLabelBG.spriteName = "Wnd_Baloon_Main02";

        }
        else if (((int)align & 2) > 0) // x == 0
        {   
            LabelWidth = TutoLabelBG.transform.localPosition.x + TutoLabelBG.width + 20.0f -130;
            UsePos.x = HighlightPos.x - ResolutionX * LabelWidth * 0.5f + (NarratorOffset.x)/ Screen.height;
            Erin.transform.localPosition = CharOriRootPos;
            TutoLabelBG.spriteName = "Wnd_Baloon_Main02";
        }
        else
        {
            // Right: the narrator starts 130 pixels plus the offset past the highlight, the
            // character moves to the balloon's right edge, and the balloon sprite changes to
            // match.
            UsePos.x = HighlightPos.x + ((NarratorOffset.x + 130.0f) / Screen.height);
            Erin.transform.localPosition = new Vector3(TutoLabelBG.width + CharImgSize * 0.5f, CharOriRootPos.y, CharOriRootPos.z);
            TutoLabelBG.spriteName = "Wnd_Baloon_Main03";
        }

        LabelWidth = 0.0f;
        if (((int)align & 16) > 0)        // y == 1
        {
            // Top sits half a radius above; bottom sits radius + 120 below. The pixel offsets are
            // divided by the screen height.
            LabelWidth = radius/ 2.0f;
            UsePos.y = HighlightPos.y + ResolutionY * LabelWidth + NarratorOffset.y / Screen.height;
        }
        else if (((int)align & 32) > 0)    // y == 0
        {
            UsePos.y = HighlightPos.y +NarratorOffset.y / Screen.height;
        }
        else
        {
            LabelWidth = -radius - 120.0f;
            UsePos.y += HighlightPos.y + ResolutionY * LabelWidth + NarratorOffset.y / Screen.height;
        }

        // Keeps the narrator inside fixed bounds before it tweens over one second with ease-out.
        UsePos.x = Mathf.Clamp(UsePos.x, -1.3f, 1.06f);
        UsePos.y = Mathf.Clamp(UsePos.y, -0.56f, 0.32f);

        TweenPosition FocusNaratorTween = TweenPosition.Begin(TutoNarRoot, 1.0f, UsePos, true);
        FocusNaratorTween.method = UITweener.Method.EaseOut;
    }

    public void InitTutoData()
    {
        // Resets the character to zero rather than to CharOriRootPos and leaves highlightArea
        // empty; it does not hide the root or the dimmer.
        Erin.transform.localPosition = Vector3.zero;
        HandObject.SetActive(false);

        label.text = string.Empty;

        highlightCallback = null;
        bgCallback = null;
        ColliderSphere.enabled = false;
        ColliderBox.enabled = false;

        highlightArea = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
    }


    public void  SetTutoData(string text, EventDelegate InHighlightCallback, [Optional] Vector3 InPos, Align Inalign = Align.MiddleCenter)
    {
        // Passes empty text and a zero radius, so the sphere collider gets radius 1000 and no
        // highlight fade runs. The narrator is positioned for an empty label and is not
        // repositioned after the real text is set below.
        SetTutoData(string.Empty, InPos, Vector3.zero, 0.0f, InHighlightCallback, null, PointType.None, Inalign, TGQuestProcedure.TouchType.Click, false);
        label.text = string.Empty;
        label.SetText(TGUtil.ParseString(Localization.Get(text)));
        label.fontSize = 24;

        TutoLabelBG.transform.gameObject.SetActive(text.Length > 0);

        Vector2 TextSize = label.printedSize;

        //Need To Resize The BG
        TutoLabelBG.width = (int)TextSize.x + 28;
        TutoLabelBG.height = (int)TextSize.y + 48;

        // All lets both taps and holds on the sphere fire the callback. bgCallback is null, so
        // background taps do nothing.
        TouchType = TGQuestProcedure.TouchType.All;
    }

    /// <summary>
    /// Started by name so StopCoroutine("ShowCharAnim") can cancel it. When the area changed, the
    /// size shrinks from 4 (box) or 16 (sphere) over FadeTime. For a sphere z of 0.04, halfway
    /// gives Lerp(16, 0.04, 0.5) = 8.02.
    /// </summary>
    IEnumerator ShowCharAnim(bool InFadeAni = true)
    {    
        if (!InFadeAni)
        {
            TweenAlpha.Begin(BlockTex.gameObject, 0.5f,  0.3f);
        }
        else
        {
            TweenAlpha.Begin(BlockTex.gameObject, 0.5f, BlockTexMaxAlpha);

            // The whole vector is compared, so moving a highlight of the same size still
            // re-animates it.
            if (PrevHighlightArea != highlightArea)
            {
                Vector4 OriArea = highlightArea;

                float AccumTime = 0.0f;
                while (AccumTime < FadeTime)
                {
                    if (OriArea.w != 0)
                    {
                        highlightArea.z = Mathf.Lerp(4, OriArea.z, AccumTime / FadeTime);
                        highlightArea.w = Mathf.Lerp(4, OriArea.w, AccumTime / FadeTime);
                    }
                    else
                    {
                        highlightArea.z = Mathf.Lerp(16, OriArea.z, AccumTime / FadeTime);
                    }
                    AccumTime += Time.deltaTime;
                    yield return TGUtil.WaitForEndOfFrame;
                }

                // Snaps to the exact target, since the last loop step stops just short of
                // FadeTime.
                highlightArea.z = OriArea.z;
                highlightArea.w = OriArea.w;
            }
        }

        PrevHighlightArea = highlightArea;
    }

    public static TGUIWizTutorialNarrator Instance
    {
        get { return s_Instance; }
    }



    #region Block Tex Shader
    
    private void OnBlockTexSphereRender(Material mat)
    {
        // Width/height here, the inverse of the factor applied to x in SetTutoData. At 1920×1080
        // this is 1.778, with a square of 3.16.
        float ratio = (float)Screen.width  / (float)Screen.height;
        mat.SetVector("highlightArea", highlightArea);
        mat.SetFloat("sq_ratio", ratio * ratio);
        mat.SetFloat("ratio", ratio);
    }


    #endregion


    public void SetNarratorPosition(Vector3 pos)
    {
        // A running ResetWigetPos tween keeps writing this position until it finishes.
        TutoNarRoot.transform.localPosition = pos;
    }
}
