/*
 * Draws a character illustration as a UI texture widget, with the body as the main texture and a
 * face texture bound as the second texture. SetIllustImg loads both textures for a prefab and
 * expression. It then places the image by per-character table coordinates: either it moves the
 * widget from a base position, or, when ClipImgUsingSize is set, it keeps the widget in place and
 * crops through uvRect. It also starts an idle animation chosen from the image path. OnFill emits
 * the quad plus a second UV set that lays the face texture over the body, and OnUpdate requests
 * rebuilds and offsets the widget against the animated parent while a clip plays.
 */
using System.Collections;
using UnityEngine;

public class TGUICharIllust : UITexture
{
    [SerializeField]
	[HideInInspector]
	private Texture mFaceTexture;

    /// <summary>
    /// Selects which coordinate set of the character table places the illustration; None keeps the
    /// current transform position instead.
    /// </summary>
    public enum eCoordType
    {
        Normal,
        Dialog,
        FaceFocus,
        INFOPreview,
        INFOMain,
        None
    }

    public eCoordType CoordType;

    /// <summary>
    /// Reference pixel that table X and Y coordinates are subtracted from or compared against; the
    /// difference, scaled to view size, becomes the offset applied to OriPos or to the crop window.
    /// </summary>
    private const int GoldenRatioPixel = 916;

    private const int GoldenRatioPelvisPixel = 916;

    /// <summary>
    /// When true, SetIllustImg keeps the widget where it is and shifts the visible window through
    /// uvRect, and OnFill computes face UVs relative to that window.
    /// </summary>
    public bool ClipImgUsingSize;

    /// <summary>
    /// Set once by the first SetIllustImg; until then OnUpdate skips the animation correction and
    /// ClearAni does not restore a position.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public bool OriPosSet = false;

    [System.NonSerialized]
    [HideInInspector]
    public Vector3 OriPos = Vector3.zero;

    /// <summary>
    /// Placed position before animation correction; OnUpdate derives the live position from it each
    /// frame and ClearAni restores it.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public Vector3 CurLocalPos = Vector3.zero;

    [System.NonSerialized]
    [HideInInspector]
    public bool IsPlayingAnim = false;

    /// <summary>
    /// Table index of the character whose idle animation was last started; Reset sets -1 so the
    /// next SetIllustImg restarts the animation.
    /// </summary>
    public int IDindex;

    public AnimationClip IlluAnimation = null;

    public Animation parentAnimComp;

    public GameObject Emoticonparent;

    /// <summary>
    /// Forces MarkAsChanged on every OnUpdate, whereas NeedSetChanged triggers it only once after a
    /// new image is set.
    /// </summary>
    public bool NeedAlwaysUpdate = false;
    
    private TGCharprefabsTable.CharPrefab.sADV ADVTable = null;

    public TGCharprefabsTable.CharPrefab SaveCharPrefab = null;
    
    private TGAdvcharsTable.ADVCharacter ADVCharacterTable = null;

    private bool NeedSetChanged = false;

    /// <summary>
    /// The setter only stores a differing value and requests no rebuild itself; SetIllustImg raises
    /// NeedSetChanged for that.
    /// </summary>
    public override Texture secondTexture
    {
        get
        {
            return mFaceTexture;
        }
        set
        {
            if (mFaceTexture != value)
            {
                if (drawCall != null && drawCall.widgetCount == 1 && mMat == null)
                {
                    mFaceTexture = value;
                }
                else
                {
                    mFaceTexture = value;
                }
            }
        }
    }



    protected override void Awake()
    {
        base.Awake();

        EmoticonparentSet();
    }
    /// <summary>
    /// Finds the Animation in this object or its children first, then on this object, the parent
    /// and the grandparent, taking the first found; the emoticon holder is looked up under that
    /// component's transform only if one was found.
    /// </summary>
    private void EmoticonparentSet()
    {
        parentAnimComp = transform.GetComponentInChildren<Animation>();

        if(parentAnimComp == null)
            parentAnimComp = transform.GetComponent<Animation>();

        if (parentAnimComp == null && transform.parent)
            parentAnimComp = transform.parent.GetComponent<Animation>();

        if (parentAnimComp == null && transform.parent && transform.parent.parent)
            parentAnimComp = transform.parent.parent.GetComponent<Animation>();

        if (parentAnimComp != null)
        {
            Emoticonparent = TGUtil.GetChild(parentAnimComp.transform, "NewEmoticonParent");
        }
    }

    public TGCharprefabsTable.CharPrefab GetPrefab()
    {
        return SaveCharPrefab;
    }

    /// <summary>
    /// Hides the widget and drops its body texture; IDindex -1 forces the idle animation to restart
    /// on the next SetIllustImg.
    /// </summary>
    public void Reset()
    {
        this.enabled = false;
        mainTexture = null;
        IDindex = -1;
    }

    public void ResetPosition()
    {
        transform.localPosition = OriPos;
    }

    public void SetIllustImg(TGADV.Facial Facial, TGCharprefabsTable.CharPrefab charPrefab)
    {
        // A different prefab clears the body texture and removes any emoticons so the new body is
        // loaded below; a null prefab returns right after this cleanup, leaving SaveCharPrefab as
        // it was.
        if (charPrefab != SaveCharPrefab)
        {
            mainTexture = null;

            if (Emoticonparent)
            {
                NGUITools.DestroyChildren(Emoticonparent.transform);
            }
        }

        if (charPrefab == null)
            return;
        // Because SaveCharPrefab is updated here, the reload at the body-texture check is driven
        // by mainTexture being null, which the prefab-change branch above guarantees.
        SaveCharPrefab = charPrefab;
        ADVCharacterTable = TGAdvcharsTable.Instance.GetADVCharacter(charPrefab.ADVCharacter);

        if (ADVCharacterTable == null)
        {
            this.enabled = false;
            return;
        }
        ADVTable = charPrefab.ADV;

        if (ADVCharacterTable == null)
        {
            this.enabled = false;
            return;
        }
        else
        {
            this.enabled = true;
        }

        Texture IconTex;

        if (mainTexture == null || charPrefab != SaveCharPrefab)
        {
            IconTex = (Texture2D)TGLoader.Load("ADV/Characters/" + ADVTable.Path);
            mainTexture = IconTex;
        }

        // The face image is looked up by expression name and falls back to the Normal image;
        // without a facial path the second texture is black.
        if (string.IsNullOrEmpty(charPrefab.ADV.FacialPath) == false)
        {
            Texture2D FaceImg = (Texture2D)TGLoader.Load("ADV/Characters/" + ADVTable.FacialPath + "/" + Facial);

            if (FaceImg == null)
                FaceImg = (Texture2D)TGLoader.Load("ADV/Characters/" + ADVTable.FacialPath + "/Normal");

            secondTexture = FaceImg;
        }
        else
        {
            secondTexture = Texture2D.blackTexture;
        }

        // Makes the next OnUpdate rebuild geometry once, since the new textures and UVs are not
        // pushed by the setters.
        NeedSetChanged = true;

        // The base position is captured only on the first call, so later calls offset from the
        // same origin instead of accumulating.
        if (!OriPosSet)
        {
            OriPos = transform.localPosition;
            OriPosSet = true;
        }

        float Value = TGGlobal.ADVCharViewSize / TGGlobal.ADVCharImageSize;

        if (ClipImgUsingSize == false)
        {
            

            if (CoordType == eCoordType.Dialog)
            {
                // Example, assuming Value is 0.5: a table X of 816 gives PosX (916 - 816) * 0.5 =
                // 50, moving right of OriPos; a Y of 1016 gives PosY (1016 - 916) * 0.5 = 50,
                // moving up.
                float PosX = (GoldenRatioPixel - ADVCharacterTable.Coods.DialogUI.X) * Value;
                float PosY = (ADVCharacterTable.Coods.DialogUI.Y - GoldenRatioPelvisPixel) * Value;
                Vector3 pos = new Vector3(OriPos.x + PosX, OriPos.y + PosY, OriPos.z);
                transform.localPosition = pos;
                CurLocalPos = pos;
            }
            else if (CoordType == eCoordType.FaceFocus)
            {
                float PosX = (GoldenRatioPixel - ADVCharacterTable.Coods.FaceFocusUI.X) * Value;
                float PosY = (ADVCharacterTable.Coods.FaceFocusUI.Y - GoldenRatioPelvisPixel) * Value;
                Vector3 pos = new Vector3(OriPos.x + PosX, OriPos.y + PosY, OriPos.z);
                transform.localPosition = pos;
                CurLocalPos = pos;
            }
            else if (CoordType == eCoordType.INFOMain)
            {
                float PosX = (GoldenRatioPixel - ADVCharacterTable.Coods.INFOMain.X) * Value;
                float PosY = (ADVCharacterTable.Coods.INFOMain.Y - GoldenRatioPelvisPixel) * Value;
                Vector3 pos = new Vector3(OriPos.x + PosX, OriPos.y + PosY, OriPos.z);
                transform.localPosition = pos;
                CurLocalPos = pos;
            }
            else if (CoordType == eCoordType.INFOPreview)
            {
                float PosX = (GoldenRatioPixel - ADVCharacterTable.Coods.INFOPreview.X) * Value;
                float PosY = (ADVCharacterTable.Coods.INFOPreview.Y - GoldenRatioPelvisPixel) * Value;
                Vector3 pos = new Vector3(OriPos.x + PosX, OriPos.y + PosY, OriPos.z);
                transform.localPosition = pos;
                CurLocalPos = pos;
                // SIZE is read as a percentage, so 80 gives a uniform scale of 0.8.
                transform.localScale = Vector3.one * (ADVCharacterTable.Coods.INFOPreview.SIZE * 0.01f);
            }
            else if (CoordType == eCoordType.None)
            {
                CurLocalPos = transform.localPosition;
            }
            else  // Normal
            {
                float PosX = (GoldenRatioPixel - ADVCharacterTable.Coods.NormalUI.X) * Value;
                float PosY = (ADVCharacterTable.Coods.NormalUI.Y - GoldenRatioPelvisPixel) * Value;
                Vector3 pos = new Vector3(OriPos.x + PosX, OriPos.y + PosY, OriPos.z);
                transform.localPosition = pos;
                CurLocalPos = pos;
            }

            // Restarts the idle animation only when the character changes or no body texture is
            // present, removing any UITweener from the animation object first.
            if (IDindex != ADVCharacterTable.Index || mainTexture == null)
            {
                IDindex = ADVCharacterTable.Index;

                if (parentAnimComp != null && parentAnimComp.gameObject.GetComponent<UITweener>() != null)
                {
                    Object.Destroy(parentAnimComp.gameObject.GetComponent<UITweener>());
                }

                SetStandardAnim();
            }

            // Positioning mode shows the whole texture.
            uvRect = new Rect(0, 0, 1, 1);
        }
        else
        {
            // Crop window size as a fraction of the view; a 512-wide widget in a 1024 view gives
            // width 0.5. With PosX 100, x = 0.5 - 0.25 - 100/1024 ≈ 0.152, centring the window and
            // shifting it by the table offset; y is measured from the top edge. Only Dialog and
            // FaceFocus have their own coordinates here; every other type uses NormalUI.
            Rect rt = new Rect();
            rt.width = width / TGGlobal.ADVCharViewSize;
            rt.height = height / TGGlobal.ADVCharViewSize;

            if (CoordType == eCoordType.Dialog)
            {
                float PosX = (GoldenRatioPixel - ADVCharacterTable.Coods.DialogUI.X) * Value;
                float PosY = (ADVCharacterTable.Coods.DialogUI.Y - GoldenRatioPelvisPixel) * Value;
                rt.x = 0.5f - (rt.width * 0.5f) - (PosX / TGGlobal.ADVCharViewSize);
                rt.y = 1 - rt.height - (PosY / TGGlobal.ADVCharViewSize);
            }
            else if (CoordType == eCoordType.FaceFocus)
            {
                float PosX = (GoldenRatioPixel - ADVCharacterTable.Coods.FaceFocusUI.X) * Value;
                float PosY = (ADVCharacterTable.Coods.FaceFocusUI.Y - GoldenRatioPelvisPixel) * Value;
                rt.x = 0.5f - (rt.width * 0.5f) - (PosX / TGGlobal.ADVCharViewSize);
                rt.y = 1 - rt.height - (PosY / TGGlobal.ADVCharViewSize);
            }
            else // Normal
            {
                float PosX = (GoldenRatioPixel - ADVCharacterTable.Coods.NormalUI.X) * Value;
                float PosY = (ADVCharacterTable.Coods.NormalUI.Y - GoldenRatioPelvisPixel) * Value;
                rt.x = 0.5f - (rt.width * 0.5f) - (PosX / TGGlobal.ADVCharViewSize);
                rt.y = 1 - rt.height - (PosY / TGGlobal.ADVCharViewSize);
            }

            uvRect = rt;
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // One-shot rebuild after SetIllustImg, or every frame when NeedAlwaysUpdate is set.
        if (NeedAlwaysUpdate || NeedSetChanged)
        {
            MarkAsChanged();
            NeedSetChanged = false;
        }

        if (!OriPosSet)
            return;

        if (IsPlayingAnim)
        {
            MakePixelPerfect();

            Vector3 ap = parentAnimComp.transform.localPosition;

            // Subtracts the parent's fractional position plus 0.5; with parent x at 10.3 the
            // widget moves 0.8 left, so when the two positions add directly the sum is 9.5 plus
            // CurLocalPos, cancelling the parent's sub-pixel motion.
            transform.localPosition = CurLocalPos - new Vector3((ap.x - Mathf.Floor(ap.x) + 0.5f), (ap.y - Mathf.Floor(ap.y) + 0.5f));
        }
    }

    /// <summary>
    /// Fill the widget's geometry.
    /// </summary>

    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Vector2> uvs2, BetterList<Color32> cols)
    {
        Texture tex = mainTexture;
        // Without a body texture no vertices are produced and uvs2 gets no entries either.
        if (tex == null)
            return;

        // Convert the rectangular region to pixel coordinates
        Rect r = new Rect(mRect.x * tex.width, mRect.y * tex.height,
            tex.width * mRect.width, tex.height * mRect.height);

        // Inner texture coordinates need to be clamped
        Rect r2 = r;
        // Borders are inset in pixels before the rects are normalised to 0–1 texture space.
        r2.xMin = r2.xMin + border.x;
        r2.yMin = r2.yMin + border.y;
        r2.xMax = r2.xMax - border.z;
        r2.yMax = r2.yMax - border.w;

        float txw = 1f / tex.width;
        float txh = 1f / tex.height;

        r.xMin = r.xMin * txw;
        r.xMax = r.xMax * txw;
        r.yMin = r.yMin * txh;
        r.yMax = r.yMax * txh;

        r2.xMin = r2.xMin * txw;
        r2.xMax = r2.xMax * txw;
        r2.yMin = r2.yMin * txh;
        r2.yMax = r2.yMax * txh;

        Fill(verts, uvs, cols, r, r2);

        // Fill adds four vertices, so four uvs2 entries follow to keep the lists aligned; zeros
        // are used when no face data exists.
        if (uvs2 != null)
        {
            if(SaveCharPrefab == null || string.IsNullOrEmpty(SaveCharPrefab.ADV.FacialPath) || ADVCharacterTable == null)
            {
                uvs2.Add(Vector2.zero);
                uvs2.Add(Vector2.zero);
                uvs2.Add(Vector2.zero);
                uvs2.Add(Vector2.zero);
            }
            else
            {
                float Value = TGGlobal.ADVCharViewSize / TGGlobal.ADVCharImageSize;

                if (ClipImgUsingSize == false)
                {
                    // Face UVs express the widget quad in face-texture units: the origin is
                    // shifted by the scaled Facial offset and divided by FaceSize, and the span is
                    // the view size over FaceSize. Corners go (x, y-h), (x, y), (x+w, y), (x+w,
                    // y-h), all scaled by 0.1.
                    float xUV = (-(ADVCharacterTable.Coods.Facial.X * Value)) / ADVCharacterTable.Coods.FaceSize.X;
                    float yUV = ((ADVCharacterTable.Coods.Facial.Y * Value) + ADVCharacterTable.Coods.FaceSize.Y) / ADVCharacterTable.Coods.FaceSize.Y;
                    float wUV = TGGlobal.ADVCharViewSize / ADVCharacterTable.Coods.FaceSize.X;
                    float hUV = TGGlobal.ADVCharViewSize / ADVCharacterTable.Coods.FaceSize.Y;

                    uvs2.Add(new Vector2(xUV, yUV - hUV) * 0.1f);
                    uvs2.Add(new Vector2(xUV, yUV) * 0.1f);
                    uvs2.Add(new Vector2(xUV + wUV, yUV) * 0.1f);
                    uvs2.Add(new Vector2(xUV + wUV, yUV - hUV) * 0.1f);
                }
                else
                {
                    // In crop mode the origin is also shifted by the uvRect window converted back
                    // to view pixels, and the span uses the widget's own size instead of the full
                    // view.
                    float xUV = ((-(ADVCharacterTable.Coods.Facial.X * Value)) + uvRect.x * TGGlobal.ADVCharViewSize) / ADVCharacterTable.Coods.FaceSize.X;
                    float yUV = ((ADVCharacterTable.Coods.Facial.Y * Value) + ADVCharacterTable.Coods.FaceSize.Y - ((1.0f - uvRect.y - uvRect.height) * TGGlobal.ADVCharViewSize)) / ADVCharacterTable.Coods.FaceSize.Y;
                    float wUV = (float)width / (float)ADVCharacterTable.Coods.FaceSize.X;
                    float hUV = (float)height / (float)ADVCharacterTable.Coods.FaceSize.Y;

                    uvs2.Add(new Vector2(xUV, yUV - hUV) * 0.1f);
                    uvs2.Add(new Vector2(xUV, yUV) * 0.1f);
                    uvs2.Add(new Vector2(xUV + wUV, yUV) * 0.1f);
                    uvs2.Add(new Vector2(xUV + wUV, yUV - hUV) * 0.1f);
                }
            }
        }
    }

    public void SetSpotlightIn(float duration)
    {
        // Brings the illustration to depth 7 and eases its tint to gray.
        depth = 7;

        UITweener tw = TweenColor.Begin(gameObject, duration, Color.gray);
        tw.method = UITweener.Method.EaseInOut;
        tw.ignoreTimeScale = false;
    }

    public void SetSpotlightOut(float duration, int narratornum)
    {
        bool isNarrator = false;
        // CurNarratorNum holds one-based numbers, so narratornum is compared after subtracting
        // one.
        for (int p = 0; p < TGADVSystem.Instance.CurNarratorNum.Length; p++)
        {
            if (narratornum == TGADVSystem.Instance.CurNarratorNum[p] - 1)
            {
                isNarrator = true;
                break;
            }
                
        }

        // Dims to a 0.25 gray at depth 5 only when the character is not a current narrator and
        // shows no emoticons.
        if ((!Emoticonparent || Emoticonparent.transform.childCount == 0) && !isNarrator)
        {
            depth = 5;

            UITweener tw = TweenColor.Begin(gameObject, duration, new Color(0.25f, 0.25f, 0.25f, 1.0f));
            tw.method = UITweener.Method.EaseInOut;
            tw.ignoreTimeScale = false;
        }
    }

    public void SetStandardAnim()
    {
        bool AnimNameMatch = false;
        // Matches the second underscore-separated segment of the image path against each enum
        // name; both need at least one underscore or Split(...)[1] throws.
        foreach (TGADV.ADVAnimFileName Item in System.Enum.GetValues(typeof(TGADV.ADVAnimFileName)))
        {
            if (ADVTable != null && ADVTable.Path != null && ADVTable.Path != string.Empty && ADVTable.Path != string.Empty)
            {
                if (ADVTable.Path.Split('_')[1] == Item.ToString().Split('_')[1])
                {
                    if (isActiveAndEnabled)
                    {
                        // Stopping by name first keeps a single load-and-play coroutine running;
                        // the string overload of StartCoroutine is what makes the stop by name
                        // possible.
                        StopCoroutine("SetAnim");
                        StartCoroutine("SetAnim", "ADV_" + ADVTable.Path.Split('_')[1] + "_Idle");
                    }
                    // The match is recorded even when inactive, so an inactive widget neither
                    // starts nor clears an animation.
                    AnimNameMatch = true;
                    break;
                }
            }
        }

        // With no matching animation name, any pending load is stopped and the widget returns to
        // its placed position.
        if (!AnimNameMatch)
        {
            StopCoroutine("SetAnim");
            ClearAni();
        }
    }

    /// <summary>
    /// Waits for the asynchronous load, then loads and instantiates a copy of the clip, adds it to
    /// the animation component once by name and plays it; IsPlayingAnim then enables the per-frame
    /// offset in OnUpdate.
    /// </summary>
    IEnumerator SetAnim(string filename)
    {
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("ADV/Anim/" + filename, "ani", TGLoader.AssetType.PERMANENT));
        IlluAnimation = (AnimationClip)Instantiate(TGLoader.Load("ADV/Anim/" + filename, "ani"));

        if (parentAnimComp == null)
        {
            EmoticonparentSet();
        }

        if (parentAnimComp != null && IlluAnimation != null)
        {
            if (parentAnimComp.GetClip(IlluAnimation.name) == null)
                parentAnimComp.AddClip(IlluAnimation, IlluAnimation.name);

            parentAnimComp.Play(IlluAnimation.name);

            IsPlayingAnim = true;
        }

    }

    /// <summary>
    /// Turns off the per-frame correction, restores the placed position if one exists and stops the
    /// parent animation.
    /// </summary>
    private void ClearAni()
    {
        IsPlayingAnim = false;
        if (OriPosSet)
        {
            transform.localPosition = CurLocalPos;
        }

        if (parentAnimComp != null && parentAnimComp.isPlaying)
        {
            parentAnimComp.Stop();
        }
    }

}
