/*
 * Runs a fishing scene. Start loads and wires the fishing UI, then builds a chain of hinge-jointed
 * rigidbodies from JointStart to JointEnd that forms the line. The start button toggles between a
 * cast request and a reel-in request, and each successful server reply starts a coroutine that
 * tweens the rod and camera and throws the lure and joints with impulses. While a cast is out,
 * UpdateRopeRoutine tracks the lure's height against the water plane at y = 0, and OnPostRender,
 * hooked to the camera callback, draws the chain as GL lines while ShowRope is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class TGFishingRod : MonoBehaviour
{
    /// <summary>
    /// Instance reads this reference, and Awake points it at the current rod.
    /// </summary>
    static System.WeakReference s_Instance = new System.WeakReference(null);

    public TGCameraCallbackHandler  CameraEvent;

    public Material                 RopeMaterial;                   //< 낚시줄 라인 Material
    public Camera                   FishingCamera;                  //< Rod Local의 Camera
    public AnimationCurve           RodAniCurve;
    public GameObject               FishingLure;                    //< 낚시 줄 끝
    public HingeJoint               JointStart;
    public HingeJoint               JointEnd;                       //< 줄 끝 Lure와 연결

    /// <summary>
    /// Matches the chain built in Start, where JointStart, 38 created joints and JointEnd give 40
    /// entries in Joints.
    /// </summary>
    const int                       JointCount = 40;
    private Quaternion              OriRot;
    private Vector3                 CameraOriPos = Vector3.zero;
    /// <summary>
    /// Ordered from JointStart to JointEnd. Loops that stop at Count - 1 therefore leave out
    /// JointEnd itself.
    /// </summary>
    private List<HingeJoint>        Joints = new List<HingeJoint>();

    private GameObject FishingUI;
    private UIButton BtnFishingStart;
    private UIButton BtnBack;
    private GameObject ItemObject;
    private GameObject BubbleEffect;

    /// <summary>
    /// Gates the drawing in OnPostRender; it is set true only inside UpdateRopeRoutine and cleared
    /// whenever the chain is collapsed.
    /// </summary>
    private bool ShowRope;
    /// <summary>
    /// Chooses which request FishingStart sends; it is set only after a successful start reply and
    /// cleared only after a successful end reply.
    /// </summary>
    private bool IsNowFishing;
    public float PowerToLure = 5.0f;

    //@ Debug
    public Vector3 tmpViewPortPosition = Vector3.zero;
    public Vector3 tmpScreenPoint = Vector3.zero;
    

    static public TGFishingRod Instance
    {
        get { return (TGFishingRod)s_Instance.Target; }
    }

	void Awake ()
    {
        s_Instance.Target = this;

        TGUtil.ResetGlobalShaderProp(Color.white);

        ShowRope = false;
	}
	
    void OnDestroy()
    {
        Destroy(FishingUI);
    }

	IEnumerator Start ()
    {
        // Waits for the asynchronous load to finish before the prefab is instantiated and parented
        // under the widget centre.
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/UIWnd_Fishing", "prf", TGLoader.AssetType.VOLITILE, null, false));
        FishingUI = Instantiate( TGLoader.Load("UI/UIWnd_Fishing", "prf") ) as GameObject;
        if( FishingUI )
        {
            FishingUI.transform.parent = TGGlobal.WidgetCenter.transform;
            FishingUI.transform.localScale = Vector3.one;
        }

        BtnFishingStart = FishingUI.transform.FindChild("btn_Start").GetComponent<UIButton>();
        BtnFishingStart.onClick.Add(new EventDelegate(this, "FishingStart"));
        // The start button stays hidden until the joint chain exists and the one-second wait at
        // the end of Start has passed.
        BtnFishingStart.gameObject.SetActive(false);

        ItemObject = FishingUI.transform.FindChild("grp_ItemGet").gameObject;
        ItemObject.SetActive(false);

        ItemObject.transform.FindChild("spr_Bg").GetComponent<UIEventTrigger>().onClick.Add(new EventDelegate(this, "OnCloseGetItemWnd"));

        BtnBack = FishingUI.transform.FindChild("btn_Back").GetComponent<UIButton>();
        BtnBack.onClick.Add(new EventDelegate(this, "OnBack"));

        TGUIWndScrLoading.Instance.Hide();

        //Setting
        OriRot = transform.localRotation;

        CameraOriPos = FishingCamera.transform.localPosition;

        //Joint Setting
        Joints.Add(JointStart);
        HingeJoint ParentJoint = JointStart;
        // Each new link is placed at JointStart's position and copies its limits, axis and anchor
        // setting. It hangs from the previous link's rigidbody, with gravity on and a mass of
        // 0.01.
        for (int i = 0; i < 38; ++i)
        {
            GameObject newJointObject = new GameObject("joint" + (i + 1).ToString(), typeof(Rigidbody), typeof(HingeJoint));
            newJointObject.transform.parent = JointStart.transform.parent;
            newJointObject.transform.position = JointStart.transform.position;
            HingeJoint newJoint = newJointObject.GetComponent<HingeJoint>();
            newJoint.connectedBody = ParentJoint.GetComponent<Rigidbody>();

            newJoint.GetComponent<Rigidbody>().useGravity = true;
            newJoint.GetComponent<Rigidbody>().mass = 0.01f;
            newJoint.useLimits = JointStart.useLimits;
            newJoint.autoConfigureConnectedAnchor = JointStart.autoConfigureConnectedAnchor;
            newJoint.limits = JointStart.limits;
            newJoint.axis = JointStart.axis;

            Joints.Add(newJoint);
            ParentJoint = newJoint;
        }

        Joints.Add(JointEnd);
        // JointEnd closes the chain by hanging from the last created link.
        JointEnd.connectedBody = ParentJoint.GetComponent<Rigidbody>();

        yield return TGUtil.GetWaitForSeconds(1.0f);
        BtnFishingStart.gameObject.SetActive(true);
        TGUIWndScrLoading.Instance.Hide();
	}

    public void FishingStart()
    {
        // With no cast out, both buttons are disabled and a start request is sent. During a cast,
        // only the start button is disabled while the end request is pending. The reply handlers
        // turn the buttons back on.
        if (IsNowFishing == false)
        {
            if (TGUtil.BPCheckOnPopup(1) == false)
                return;

            BtnBack.isEnabled = false;
            BtnFishingStart.isEnabled = false;
            TGWWW.Instance.RequestHttp(new TGPacketFishingStart(), OnResponseFishingStart, true);
        }
        else
        {
            BtnFishingStart.isEnabled = false;
            TGWWW.Instance.RequestHttp(new TGPacketFishingEnd(), OnResponseFishingEnd, true);
        }   
    }

    public void OnBack()
    {
        TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.Instance.PrevScene));
    }

    public void OnCloseGetItemWnd()
    {
        ItemObject.SetActive(false);
    }

    void OnResponseFishingStart( bool Success, JsonData Recv )
    {
        // On a transport failure or a false ret field, both buttons come back and IsNowFishing
        // stays false. Otherwise the point values and their update times are copied from the reply
        // before the cast animation starts.
        if (Success == false || (bool)Recv["ret"] == false)
        {
            BtnBack.isEnabled = true;
            BtnFishingStart.isEnabled = true;
            return;
        }

        IsNowFishing = true;

        //정보들 갱신
        TGMasterInfos.Instance.APoint = (int)Recv["apoint"];
        TGMasterInfos.Instance.BPoint = (int)Recv["bpoint"];
        TGMasterInfos.Instance.APointUpdateTime = System.DateTime.Parse((string)Recv["apoint_update_time"]);
        TGMasterInfos.Instance.BPointUpdateTime = System.DateTime.Parse((string)Recv["bpoint_update_time"]); 
        
        StartCoroutine( FishingStartRoutine() );
    }

    public void OnResponseFishingEnd(bool Success, JsonData Recv)
    {
        // A failed end reply re-enables only the start button, and the back button stays disabled
        // because the cast is still out.
        if (Success == false || (bool)Recv["ret"] == false)
        {
            BtnFishingStart.isEnabled = true;
            return;
        }

        BtnBack.isEnabled = true;
        IsNowFishing = false;

        StartCoroutine( FishingEndRoutine() );
    }

    IEnumerator FishingStartRoutine()
    {
        ShowRope = false;
        // The string form of StopCoroutine matches the named StartCoroutine call below, which is
        // the only way this routine is started.
        StopCoroutine("UpdateRopeRoutine");
        // Every joint except JointEnd is made non-kinematic and moved onto JointEnd's position, so
        // the chain starts collapsed onto one point.
        for (int i = 0; i < Joints.Count - 1; ++i)
        {
            Joints[i].GetComponent<Rigidbody>().isKinematic = false;
            Joints[i].transform.position = JointEnd.transform.position;
        }
        // Removing the handler before adding it again keeps a single subscription, instead of
        // adding one more handler with each cast.
        CameraEvent.PostRenderCallback -= OnPostRender;

        transform.localRotation = OriRot;
        FishingLure.GetComponent<Rigidbody>().isKinematic = true;
        FishingLure.transform.position = JointEnd.transform.position;


        // Wind-up: over 0.4 s the camera rises by (0, 6, 3) from its rest position while the rod
        // tilts back. Both then return forward in 0.15 s.
        TweenPosition.Begin(FishingCamera.gameObject, 0.4f, CameraOriPos + new Vector3(0.0f, 6.0f, 3.0f)).animationCurve = RodAniCurve;
        TweenRotation.Begin(gameObject, 0.4f, Quaternion.Euler(-25.0f, -178.0f, 0)).animationCurve = RodAniCurve;
        yield return TGUtil.GetWaitForSeconds(0.4f);
        TweenPosition.Begin(FishingCamera.gameObject, 0.15f, CameraOriPos).animationCurve = RodAniCurve;
        TweenRotation.Begin(gameObject, 0.15f, Quaternion.Euler(-20.0f, -170.0f, 0));
        yield return TGUtil.GetWaitForSeconds(0.15f);

        FishingLure.GetComponent<Rigidbody>().isKinematic = false;
        // The lure gets an impulse of PowerToLure times a random vector with x in -1..0.2, y in
        // 0.5..1 and z in -1.2..-0.8, so with PowerToLure 5 the y part is 2.5 to 5. Each joint
        // gets the same kind of vector at 0.001 of that strength.
        FishingLure.GetComponent<Rigidbody>().AddForce(new Vector3(UnityEngine.Random.Range(-1.0f, 0.2f), UnityEngine.Random.Range(0.5f, 1.0f), UnityEngine.Random.Range(-0.8f, -1.2f)) * PowerToLure, ForceMode.Impulse);
        for (int i = 0; i < Joints.Count - 1; ++i)
        {
            Joints[i].GetComponent<Rigidbody>().AddForce(new Vector3(UnityEngine.Random.Range(-1.0f, 0.2f), UnityEngine.Random.Range(0.5f, 1.0f), UnityEngine.Random.Range(-0.8f, -1.2f)) * PowerToLure * 0.001f, ForceMode.Impulse);
        }
        StartCoroutine("UpdateRopeRoutine");
        CameraEvent.PostRenderCallback += OnPostRender;


        // Settle: two 0.05 s tweens, then back to OriRot, followed by a wait of just over a second
        // before the routine ends.
        TweenRotation.Begin(gameObject, 0.05f, Quaternion.Euler(-12.0f, -170.0f, 0));
        yield return TGUtil.GetWaitForSeconds(0.05f);
        TweenRotation.Begin(gameObject, 0.05f, Quaternion.Euler(-9.0f, -170.0f, 0));
        yield return TGUtil.GetWaitForSeconds(0.05f);
        TweenRotation.Begin(gameObject, 0.05f, OriRot);
        yield return TGUtil.GetWaitForSeconds(1.05f);
    }

    IEnumerator FishingEndRoutine()
    {
        // Reel-in: the lure is flung again while the rod lifts and the camera rises. After one
        // second the chain and lure are made kinematic and collapsed back onto JointEnd.
        FishingLure.GetComponent<Rigidbody>().isKinematic = false;
        FishingLure.GetComponent<Rigidbody>().AddForce(new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(0.5f, 1.0f), UnityEngine.Random.Range(-0.8f, -1.2f)) * PowerToLure, ForceMode.Impulse);

        TweenRotation.Begin(gameObject, 0.4f, Quaternion.Euler(-30.0f, -173.0f, 0)).animationCurve = RodAniCurve;
        TweenPosition.Begin(FishingCamera.gameObject, 0.4f, CameraOriPos + new Vector3(0.0f, 6.0f, 3.0f)).animationCurve = RodAniCurve;
        yield return TGUtil.GetWaitForSeconds(1.0f);

        ShowRope = false;
        StopCoroutine("UpdateRopeRoutine");
        for (int i = 0; i < Joints.Count - 1; ++i)
        {
            Joints[i].GetComponent<Rigidbody>().isKinematic = true;
            Joints[i].transform.position = JointEnd.transform.position;
        }

        FishingLure.GetComponent<Rigidbody>().isKinematic = true;
        FishingLure.transform.position = JointEnd.transform.position;

        TweenPosition.Begin(FishingCamera.gameObject, 0.15f, CameraOriPos).animationCurve = RodAniCurve;
        TweenRotation.Begin(gameObject, 0.15f, OriRot);
        yield return TGUtil.GetWaitForSeconds(1.0f);

        // Holds here until the item window is closed through OnCloseGetItemWnd. Only then is the
        // start button enabled again and relabelled for casting.
        while(ItemObject.activeSelf == true)
            yield return TGUtil.WaitForEndOfFrame;

        //캐스팅 버튼 상태 복구
        BtnFishingStart.isEnabled = true;
        BtnFishingStart.GetComponentInChildren<UILabel>().text = "UIFishingCasting";
    }

    /// <summary>
    /// Runs once per physics step until it is stopped by name. Lure height picks the case: below
    /// -2.5 the lure is landed, between -2.5 and 0 a bubble marks the waterline, and at 0 or above
    /// any bubble is removed.
    /// </summary>
    IEnumerator UpdateRopeRoutine()
    {
        ShowRope = true;
        Vector3 ArrivePos = Vector3.zero;

        while(true)
        {
            if (FishingLure.transform.position.y < -2.5f)
            {
                // On the first step below -2.5, the lure is frozen at the point it reached, and
                // the start button is re-enabled with its landing label for reeling in.
                if (FishingLure.GetComponent<Rigidbody>().isKinematic == false)
                {
                    if (BtnFishingStart.isEnabled == false)
                    {
                        BtnFishingStart.isEnabled = true;
                        BtnFishingStart.GetComponentInChildren<UILabel>().text = "UIFishingLanding";
                    }
                    ArrivePos = FishingLure.transform.position;
                    FishingLure.GetComponent<Rigidbody>().isKinematic = true;
                }
                // ArrivePos is kept from that first step, so each later step shakes the lure
                // within a unit sphere around the same point.
                FishingLure.transform.position = ArrivePos + Random.insideUnitSphere;
            }
            else if (FishingLure.transform.position.y < 0.0f)
            {
                // One bubble effect is created on the first step under water and is reused until
                // the lure rises to y >= 0.
                if (BubbleEffect == null)
                {
                    BubbleEffect = Instantiate(TGLoader.Load("Effect/Fish/FishingBubble", "prf")) as GameObject;
                }
                // The search runs from the lure end backwards, so the bubble sits where the line
                // leaves the water, flattened to y = 0.
                for (int i = Joints.Count - 1; i >= 0; --i )
                {
                    Vector3 JointPos = Joints[i].transform.position;
                    if (JointPos.y < 0.0f)
                    {
                        //물'수면방죽' 사이 찾았을 경우
                        if (i == Joints.Count - 1)
                        {
                            BubbleEffect.transform.position = new Vector3(JointPos.x, 0.0f, JointPos.z);
                        }
                        else
                        {
                            // The search runs backwards, so joint i + 1 was already checked and
                            // lies at or above the water. For example, with 40 joints, JointEnd at
                            // y 0.3 and joint 38 at y -0.1, the bubble goes to JointEnd's x and z.
                            // If no joint is under water, the bubble keeps its last position.
                            JointPos = Joints[i + 1].transform.position;
                            BubbleEffect.transform.position = new Vector3(JointPos.x, 0.0f, JointPos.z);
                        }

                        break;
                    }
                }
            }
            else if (BubbleEffect)
            {
                //물속이 아니라면 기포 제거.
                Destroy(BubbleEffect);
                BubbleEffect = null;
            }
            yield return TGUtil.WaitForFixedUpdate;
        }
    }

    /// <summary>
    /// Called through CameraEvent.PostRenderCallback. It draws one segment per neighbouring pair of
    /// joints, 39 segments for 40 joints, using the first pass of RopeMaterial.
    /// </summary>
    void OnPostRender()
    {
        if (ShowRope == false)
            return;

        RopeMaterial.SetPass(0);
        GL.Begin(GL.LINES);
        GL.Color(Color.white);
        
        for (int i = 0; i < Joints.Count - 1; ++i)
        {
            GL.Vertex(Joints[i].transform.position);
            GL.Vertex(Joints[i + 1].transform.position);
        }
        GL.End();
    }
}
