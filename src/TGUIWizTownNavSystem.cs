/*
 * Shows a vertical, drag-scrolled list of strings using a fixed pool of row objects, and reports
 * the centred entry to a callback when the background is clicked. AddElements stores the strings
 * and the callback, builds the row pool and shows the panels. ResetPos lays the rows out around
 * CurSelectedIndex, using the drag offset that has not yet been applied. Background drags add to
 * stackDrag and redo the layout; on release, ResetStack eases the leftover offset to zero frame by
 * frame. Awake must run first, because it hides the panels and wires up the touch events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGUIWizTownNavSystem : MonoBehaviour
{
    public delegate void SelectDelegate(int selIndex, string buildingName);
    
    public List<GameObject> NavElements = new List<GameObject>();
    public GameObject BGPanel;
    public GameObject EleRootPanel;
    public GameObject NavWizPrefab;
    /// <summary>
    /// Not serialized, so the inspector never overrides it. It is both the pool size AddElements
    /// creates and the number of rows ResetPos shows.
    /// </summary>
    [NonSerialized][HideInInspector]
    public int  ViewElementCount = 7;

    private static TGUIWizTownNavSystem s_Instance;

    private SelectDelegate OnSelected;
    public int CurSelectedIndex =0;
    
    [NonSerialized][HideInInspector]
    public Vector2 BGSize = Vector2.one;
    [NonSerialized][HideInInspector]
    public float ElementGap = 30;
    private string[] Elements;

    /// <summary>
    /// Drag distance in pixels not yet turned into whole index steps. ResetPos keeps it below one
    /// ElementGap in size.
    /// </summary>
    public float stackDrag = 0;

    public static TGUIWizTownNavSystem Instance
    {
        get { return s_Instance; }
    }

    private void Awake()
    {
        // The last Awake to run owns the singleton. The handlers below are bound by method name,
        // so renaming OnDrag, OnDragEnd, OnDragStart or OnClick silently unbinds them.
        s_Instance = this;

        BGPanel.SetActive(false);
        EleRootPanel.SetActive(false);
        UIEventTrigger BG = BGPanel.GetComponent<UIEventTrigger>();

        BGSize.x = BGPanel.transform.GetComponent<UIWidget>().width;
        BGSize.y = BGPanel.transform.GetComponent<UIWidget>().height;
            
        BG.onDrag.Add(new EventDelegate(this, "OnDrag"));
        BG.onDragEnd.Add(new EventDelegate(this, "OnDragEnd"));
        BG.onDragStart.Add(new EventDelegate(this, "OnDragStart"));
        BG.onClick.Add(new EventDelegate(this, "OnClick"));
    }

    public void AddElements(string[] InElements, SelectDelegate OnSelectedCallback)
    {
        OnSelected = OnSelectedCallback;
        CurSelectedIndex = 0;
        Elements = InElements;
        
        // Each call appends another ViewElementCount rows. ResetPos places only the first
        // ViewElementCount and deactivates any rows beyond them.
        for (int a = 0; a < ViewElementCount; a++)
        {
            GameObject newObject = GameObject.Instantiate(NavWizPrefab);
            newObject.transform.parent = EleRootPanel.transform;
            NavElements.Add(newObject);
        }

        BGPanel.SetActive(true);
        EleRootPanel.SetActive(true);
        ResetPos();
    }


    public void ResetPos()
    {        
        // With 7 rows the centre is 3. Whole gaps of drag become index steps, truncated toward
        // zero: with a gap of 30, a stackDrag of 65 moves two steps and leaves 5, and -45 moves
        // one step back and leaves -15. The remainder is subtracted even when the clamp stops the
        // index.
        int center = (ViewElementCount - 1)/2;
        int scrollMove =  (int)(stackDrag/ElementGap);
        CurSelectedIndex += scrollMove;
        stackDrag -= scrollMove*ElementGap;

        CurSelectedIndex = Mathf.Clamp(CurSelectedIndex, 0, Elements.Length - 1);

        int startIndex = CurSelectedIndex - center;

        Vector3 Pos = new Vector2(0, center * ElementGap + stackDrag);
        
        int a;
        for (a = 0; a < ViewElementCount && Elements.Length > startIndex+a; a++)
        {
            // Row a sits at y = (center - a) * gap + stackDrag, so its distance from 0 sets both
            // its fade and its scale. With BGSize.y at 200, row 0 at 90 gives 1 - (90/220)² ≈
            // 0.83.
            float AlphaRatio = Mathf.Abs(Pos.y - a*ElementGap) / (BGSize.y*1.1f);
            AlphaRatio = 1 - AlphaRatio * AlphaRatio;

            // Slots before the first entry are hidden. The loop also stops once the entries run
            // out, and the tail loop hides the remaining slots.
            if (startIndex + a < 0)
            {
                if (NavElements[a].activeSelf)
                {
                    NavElements[a].SetActive(false);
                }
                continue;
            }
            else if (!NavElements[a].activeSelf)
            {
                NavElements[a].SetActive(true);
            }

            NavElements[a].GetComponentInChildren<UILabel>().text = Elements[startIndex + a];

            NavElements[a].transform.localPosition = new Vector3(Pos.x, Pos.y - a * ElementGap);
            NavElements[a].GetComponent<UISprite>().alpha = AlphaRatio;
            // Depth peaks at the centre row (9 for 7 rows) and falls by 3 per step outward, so
            // each row's +1 and +2 layers stay below the next tier.
            NavElements[a].GetComponent<UISprite>().depth = (center - Mathf.Abs(a - center)) * 3;
            TGUtil.GetChild(NavElements[a].transform, "sprBg1").GetComponent<UISprite>().depth = (center - Mathf.Abs(a - center)) * 3 + 1;
            TGUtil.GetChild(NavElements[a].transform, "sprBg2").GetComponent<UISprite>().depth = (center - Mathf.Abs(a - center)) * 3 + 1;
            NavElements[a].GetComponentInChildren<UILabel>().depth = (center - Mathf.Abs(a - center)) * 3 + 2;
            NavElements[a].transform.localScale = Vector3.one * AlphaRatio;
        }

        for(;a<NavElements.Count;a++)
        {
            if (NavElements[a].activeSelf)
            {
                NavElements[a].SetActive(false);
            }
        }
    }

    #region Touch Events

    /// <summary>
    /// Stops any easing in progress so it does not fight the finger.
    /// </summary>
    public void OnDragStart(Vector2 delta)
    {
        StopCoroutine("ResetStack");
    }
    public void OnDrag(Vector2 delta)
    {
        // Reads the current touch's vertical delta rather than the parameter, then redoes the
        // layout on every move.
        stackDrag += UICamera.currentTouch.delta.y;
        ResetPos();
    }
    public void OnDragEnd(Vector2 delta)
    {
        StopCoroutine("ResetStack");
        StartCoroutine("ResetStack");
    }
    public void OnClick()
    {
        if (OnSelected != null)
        {
            // Reports the entry that ResetPos last settled on as centred.
            OnSelected(CurSelectedIndex, Elements[CurSelectedIndex]);
        }
    }
    #endregion

    /// <summary>
    /// Each frame moves stackDrag toward zero by stackDrag² × deltaTime × 0.5. At 20 with a
    /// deltaTime of 0.016 the step is 3.2, leaving 16.8. The steps shrink as it nears zero, and
    /// once it is within 1 it is set to 0 for a final layout.
    /// </summary>
    IEnumerator ResetStack()
    {
        while (Mathf.Abs(stackDrag) > 1.0f)
        {
            float addValue = 0;
            if (stackDrag < 0)
            {
                addValue = stackDrag * stackDrag * Time.deltaTime * 0.5f;
            }
            else
            {
                addValue = -stackDrag * stackDrag * Time.deltaTime * 0.5f;
            }

            if (Mathf.Abs(addValue) < 0.0f)
            {
                addValue /= Mathf.Abs(addValue * 1.5f);
            }

            stackDrag += addValue;

            ResetPos();
            yield return TGUtil.WaitForEndOfFrame;
        }

        stackDrag = 0;
        ResetPos();
    }

    public IEnumerator FadeIn()
    {
        // Tweens both panels over 0.3 s on scaled time and waits just as long, so a caller that
        // yields on this resumes after the move.
        TweenPosition.Begin(BGPanel, 0.3f, new Vector3(-516, -274, 0)).ignoreTimeScale = false;
        TweenPosition.Begin(EleRootPanel, 0.3f, new Vector3(-516, -264, 0)).ignoreTimeScale = false;
        yield return TGUtil.GetWaitForSeconds(0.3f);
    }

    public IEnumerator FadeOut()
    {
        // Same as FadeIn, with both panels sent to a shared lower y.
        TweenPosition.Begin(BGPanel, 0.3f, new Vector3(-516, -500, 0)).ignoreTimeScale = false;
        TweenPosition.Begin(EleRootPanel, 0.3f, new Vector3(-516, -500, 0)).ignoreTimeScale = false;
        yield return TGUtil.GetWaitForSeconds(0.3f);
    }
    
}
