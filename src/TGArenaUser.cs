/*
 * Shows one arena opponent row and reports its selection to the arena info window. Awake finds the
 * child labels and the Conquered object by name and hooks the UIButton click to OnSelected, so
 * those children must exist before SetInfo fills them. SetInfo stores the row index, and
 * OnSelected later passes it to TGUIWndArenaInfo before it disables the button.
 */
using UnityEngine;
using System.Collections;

internal class TGArenaUser : MonoBehaviour
{
    public bool IsLocked = false;

    private UILabel LblIndex;
    private UILabel LblName;
    private UILabel LblRating;
    private UILabel LblWin;
    private UILabel LblLose;

    private GameObject ConquerObject;

    int Index = 0;

    void Awake()
    {
        ConquerObject = TGUtil.GetChild(gameObject.transform, "Conquered");
        LblIndex = TGUtil.GetChild(gameObject.transform, "lbl").GetComponent<UILabel>();
        LblName = TGUtil.GetChild(gameObject.transform, "Label").GetComponent<UILabel>();
        LblRating = TGUtil.GetChild(gameObject.transform, "LabelRating").GetComponent<UILabel>();
        LblWin = TGUtil.GetChild(gameObject.transform, "LabelWin").GetComponent<UILabel>();
        LblLose = TGUtil.GetChild(gameObject.transform, "LabelLose").GetComponent<UILabel>();

        var button = GetComponent<UIButton>();
        button.onClick.Add(new EventDelegate(this, "OnSelected"));
    }

    void OnSelected()
    {
        // Sends the stored zero-based index, not the rank shown on screen, which is one higher.
        TGUIWndArenaInfo.Instance.OnSelectedArenaUser(Index);

        var button = GetComponent<UIButton>();
        // Disabling the button keeps this row from being chosen again until something turns it
        // back on.
        button.isEnabled = false;
    }

    public void SetInfo(int InIndex, TGUIWndArenaInfo.ArenaUser InUser)
    {
        Index = InIndex;
        // The shown rank is one-based: index 0 displays as 1, followed by the localized rank
        // suffix.
        LblIndex.text = (InIndex + 1).ToString() + Localization.Get("ArenaRankingNormal");
        LblName.text = InUser.Nick;
        LblRating.text = InUser.Rating.ToString();
        LblWin.text = InUser.Win + Localization.Get("ArenaRankingWin");
        LblLose.text = InUser.Lose + Localization.Get("ArenaRankingLose");
        ConquerObject.SetActive(true);
    }

    public void Refresh()
    {
        if (IsLocked)
        {
            Locked();
        }
        else
        {
            UnSelected();
        }
    }

    public void UnSelected()
    {

    }

    public void Selected()
    {

    }

    public void Locked()
    {

    }

    public void ShowOpenEffect()
    {
        StartCoroutine(_ShowOpenEffect());
    }

    IEnumerator _ShowOpenEffect()
    {
        // Shows the locked state for half a second, then the unlocked and selected state, and then
        // waits one more second before it ends.
        IsLocked = true;
        Refresh();
        yield return TGUtil.GetWaitForSeconds(0.5f);
        IsLocked = false;
        Refresh();
        Selected();
        yield return TGUtil.GetWaitForSeconds(1f);
        yield return null;
    }

}
