/*
 * Shows a speech balloon with a name plate. ShowMsg sizes the background to the localized message
 * and name using paddings measured once in Awake, then pops the balloon in with a tween. Update
 * keeps the balloon over the speaker's head bone every frame, clamped to the screen. The speaker
 * is held weakly and the balloon hides itself once it is collected; with no speaker the balloon
 * sits at its original offset without an arrow.
 */
using UnityEngine;
using System;

public class TGUIConv_Balloon : MonoBehaviour
{
    static WeakReference s_Instance = new WeakReference(null);
    public static TGUIConv_Balloon Instance
    {
        get
        {
            return s_Instance.Target as TGUIConv_Balloon;
        }
    }

    public GameObject ConvRoot;
    //배경이미지 포함하는 root
    public GameObject BalloonRoot;
    //배경이미지 제외한 root
    public GameObject BalloonTweenRoot;
    
    public UISprite BGImg;
    public UISprite BalloonArrow;
    public UISprite NameBGImg;

    public UILabel NameLabel;
    public UILabel MsgLabel;

    public GameObject BtnClose;

    public GameObject NextMark;

    private WeakReference NarratorChar = null;

    /// <summary>
    /// x and y hold the name plate's padding around NameLabel, and z and w the background's padding
    /// around MsgLabel, all measured from the prefab layout.
    /// </summary>
    private Vector4 BGBorderSize = Vector4.zero;

    private Vector2 MsgBGOriSize = Vector2.zero;

    private Vector2 NameLabelPos = Vector2.zero;

    private Vector2 OriMsgLabelSize = Vector2.zero;

    private Vector2 BalloonRootOffset;

    void Awake()
    {
        ConvRoot.SetActive(false);

        s_Instance.Target = this;

        BGBorderSize.x = (NameBGImg.width - NameLabel.width);
        BGBorderSize.y = (NameBGImg.height - NameLabel.height);
        BGBorderSize.z = (BGImg.width - MsgLabel.width);
        BGBorderSize.w = (BGImg.height - MsgLabel.height);
        MsgBGOriSize.x = BGImg.width;
        MsgBGOriSize.y = BGImg.height;
        // Stores the name plate's x relative to the background's left edge, so ShowMsg can keep it
        // there when the width changes. With the background at x 0 and 400 wide, a plate at x -150
        // stores 50; a later width of 600 places the plate at -250.
        NameLabelPos.x = NameBGImg.transform.localPosition.x - (BGImg.transform.localPosition.x - BGImg.width/2);
        // Folds the background's y and height into the stored value; ShowMsg subtracts the same
        // term computed with the new height.
        NameLabelPos.y = NameBGImg.transform.localPosition.y + (BGImg.transform.localPosition.y - BGImg.height);

        BalloonRootOffset = new Vector2(BalloonRoot.transform.localPosition.x, BalloonRoot.transform.localPosition.y);

        OriMsgLabelSize = new Vector2(MsgLabel.width, MsgLabel.height);
    }

    public bool IsShow()
    {
		return ConvRoot.activeSelf;
	}

    public void ShowMsg(TGCharResourceHandler narratorChar, string narrator, string message)
    {
        if (!ConvRoot.activeSelf)
        {
            ConvRoot.SetActive(true);
        }

        if (narratorChar == null)
        {
            NarratorChar = null;

            //출처 없으면 말풍선 중앙에
            BalloonRoot.transform.localPosition = new Vector3(BalloonRootOffset.x, BalloonRootOffset.y, 0.0f);
            BalloonArrow.enabled = false;
        }
        else
        {
            NarratorChar = new WeakReference(narratorChar);
            BalloonArrow.enabled = true;
        }

        NameLabel.text = narrator;
        message = Localization.Get(message);
        // TGUtil.sb1 is a reused builder, so it is emptied before the message goes in.
        TGUtil.sb1.Length = 0;
        TGUtil.sb1.Append(message);
        TGUtil.ParseTag(TGUtil.sb1);
        // Restored to the original width before the text is set, so wrapping and printedSize are
        // measured against the prefab width rather than the last message's.
        MsgLabel.width = (int)OriMsgLabelSize.x;
        MsgLabel.text = TGUtil.sb1.ToString();
        
        Vector2 msgSize = MsgLabel.printedSize;
        Vector2 nameSize = NameLabel.printedSize;
        
        NameBGImg.width = (int)(nameSize.x + BGBorderSize.x);
        // Then shrunk to the printed width plus one, so the label hugs the text.
        MsgLabel.width = Mathf.RoundToInt(msgSize.x) + 1;
        
        BGImg.width = Mathf.Max(NameBGImg.width, (int)(msgSize.x + BGBorderSize.z));
        // The background is at least 100 high and is never narrower than the name plate.
        BGImg.height = Mathf.Max(100, Mathf.Max(NameBGImg.height, (int)(msgSize.y + BGBorderSize.w)));
        
        Vector3 pos = Vector3.zero;
        pos.x = BGImg.transform.localPosition.x - BGImg.width/2 + NameLabelPos.x;
        pos.y = NameLabelPos.y - (BGImg.transform.localPosition.y - BGImg.height);
        NameBGImg.transform.localPosition = pos;

        NextMark.SetActive(false);

        UpdateBalloonPos();
        
        //말풍선 생성 트윈
        if (BalloonTweenRoot != null)
        {
            // Starts flat with x scale 0 and 70 units low, then scales and slides into place.
            BalloonTweenRoot.transform.localScale = Vector3.up * 0.5f;
            BalloonTweenRoot.transform.localPosition = Vector3.up * -70.0f;

            // Without TGCurves the pop takes 0.2 s with EaseOut and a built-in curve; with it, 0.3
            // s with BounceIn and RaidChatCurve. The slide takes 0.1 s either way.
            TweenScale tweenScale = TweenScale.Begin(BalloonTweenRoot.gameObject, (TGCurves.Instance == null) ? 0.2f : 0.3f, Vector3.one);

            TweenPosition.Begin(BalloonTweenRoot.gameObject, TGCurves.Instance == null ? 0.1f : 0.1f, Vector3.zero);

            
            if (TGCurves.Instance != null)
            {
                tweenScale.method = UITweener.Method.BounceIn;
                tweenScale.animationCurve = TGCurves.Instance.RaidChatCurve;
            }
            else
            {
                tweenScale.method = UITweener.Method.EaseOut;
                tweenScale.animationCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f, 0.0f, 1.0f), new Keyframe(1f, 1.0f, 1.0f, 0));
            }
        }
    }

    void Update()
    {
        UpdateBalloonPos();
    }

    void UpdateBalloonPos()
    {
        // With no speaker, the balloon stays where ShowMsg put it.
        if (NarratorChar == null || BalloonRoot == null)
            return;

        if (NarratorChar.IsAlive)
        {
            if (!(NarratorChar.Target is TGCharResourceHandler) || ((TGCharResourceHandler)NarratorChar.Target).CharBase == null)
            {
                return;
            }

            Vector3 vTarget = ((TGCharResourceHandler)NarratorChar.Target).CharBase.transform.position + ((TGCharResourceHandler)NarratorChar.Target).GetBonePosition("Head");
            Vector3 WorldPositionInScreen = TGUtil.GetPosInScreen(vTarget);

            //화면 밖으로 나가지 않도록 보정
            if (WorldPositionInScreen.x < -TGGlobal.DefaultScreenWidth/2f + BGImg.width/2 + BalloonRootOffset.x)
            {
                // Keeps the full background width on screen: with a screen width of 1280, a
                // 300-wide background and offset 0, x stays within -490 to 490.
                WorldPositionInScreen.x = -TGGlobal.DefaultScreenWidth/2f + BGImg.width/2 + BalloonRootOffset.x;
            }
            else if (WorldPositionInScreen.x > TGGlobal.DefaultScreenWidth/2f - BGImg.width/2 + BalloonRootOffset.x)
            {
                WorldPositionInScreen.x = TGGlobal.DefaultScreenWidth/2f - BGImg.width/2 + BalloonRootOffset.x;
            }
            if (WorldPositionInScreen.y < - TGGlobal.DefaultScreenHeight/2f )
            {
                WorldPositionInScreen.y = -TGGlobal.DefaultScreenHeight/2f;
            }
            else if (WorldPositionInScreen.y > TGGlobal.DefaultScreenHeight/2f - BGImg.height - 100.0f)
            {
                // Leaves room above for the background height plus 100; a 720-high screen and a
                // 100-high background allow y from -360 to 160.
                WorldPositionInScreen.y = TGGlobal.DefaultScreenHeight/2f - BGImg.height - 100.0f;
            }

            BalloonRoot.transform.localPosition = WorldPositionInScreen + new Vector3(BalloonRootOffset.x, BalloonRootOffset.y, 0.0f);
        }
        else
        {
            // The speaker has been collected, so the balloon closes.
            Hide();
        }
    }
    
    public void Hide()
    {
        if (ConvRoot.activeSelf)
        {
            ConvRoot.SetActive(false);
            NarratorChar = null;
        }
    }

#region ButtonMethods
	public void OnClose()
    {
		Hide();
	}
#endregion
}
