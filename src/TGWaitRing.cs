/*
 * Shows a wait indicator kept open by a count: each Show increments ShowCount, each Hide
 * decrements it, and the panel hides only when the count reaches zero. On the first Show the panel
 * opens at once, but the ring and label appear only after ShowRingDelay seconds. Awake sets the
 * static Instance and OnDestroy clears it.
 */
using UnityEngine;
using System.Collections;

class TGWaitRing : MonoBehaviour
{	
	public GameObject RingPanel;
	public GameObject RingImgRoot;
	public UILabel RingInfo;
    public GameObject LabelRoot;

    public float ShowRingDelay = 0.5f;
    

	public int ShowCount = 0;
    string Text = string.Empty;

	static TGWaitRing s_Instance = null;

	void Awake()
	{
		s_Instance = this;
	}

	void OnDestroy()
	{
		s_Instance = null;
	}

    public bool IsShow()
    {
        return RingPanel.activeSelf;
    }

    public void SetText( string InText )
    {
        RingInfo.text = InText;
    }

    IEnumerator ShowRoutine( bool isRing = true )
    {
        RingPanel.SetActive( true);
        LabelRoot.SetActive( false );
        RingImgRoot.SetActive(false);
        // A wait shorter than ShowRingDelay closes the panel before any ring or text is drawn.
        yield return TGUtil.GetWaitForSeconds( ShowRingDelay );        
		RingImgRoot.SetActive(isRing );
        if (string.IsNullOrEmpty( Text ))
            LabelRoot.SetActive( false );
        else
        {
            LabelRoot.SetActive( true );
            RingInfo.text = Text;
        }
    }

    public void Show(string InText = "", bool isRing = true)
	{
        ++ShowCount;        
        Text = InText;
        if (!IsShow())
        {
            StopCoroutine( "ShowRoutine" );
            StartCoroutine( "ShowRoutine" , isRing);
        }
        else
        {            
            // Once the panel is up, a later Show only replaces the text; its isRing argument is
            // not applied.
            RingInfo.text = InText;
        }


      
	}

	public void Hide()
	{
        --ShowCount;
        // Clamped so that extra Hide calls cannot push the count below zero and require extra
        // Shows.
        ShowCount = Mathf.Max( ShowCount , 0 );
        if (ShowCount == 0)
        {
            StopCoroutine( "ShowRoutine" );
            RingPanel.SetActive( false );
            RingImgRoot.SetActive(false);
        }
        
	}

	static public TGWaitRing Instance { get { return s_Instance; } }
}
