/*
 * Town entry in a move-field window: Refresh re-enables its button, hides its sprite and fades it
 * in only when the town's opening quest is finished or past its condition, and a click warps to
 * the town at Index.
 */
using System;
using UnityEngine;

public class TGUIMoveFieldTownItem : MonoBehaviour
{
    public bool IsTown = false;
    public int Index = -1;
    public UISprite LabelBG;

    /// <summary>
    /// Looked up from Index on the first activity check and cached after that.
    /// </summary>
    TGTownsTable.Town TownTable;

    public void Refresh()
    {
        GetComponent<UIButton>().isEnabled = true;
        GetComponent<UISprite>().alpha = 0;

        if(IsCanAvtive())
        {
            TweenAlpha.Begin(gameObject, 0.8f, 1f);
        }
    }
    public bool IsCanAvtive()
    {
        if(TownTable == null)
        { 
            TownTable = TGTownsTable.Instance.GetTown(Index);
            if (TownTable == null)
                return false;
        }

        TGQuest pQuest = TGEventManager.Instance.GetQuest(TownTable.TownOpenQuest.QuestID);
           
        if (pQuest != null)
        {
            // With a QuestCondition of -1 the comparison is skipped, so only a finished quest
            // unlocks the town.
            if(pQuest.IsFinished() || ((TownTable.TownOpenQuest.QuestCondition != -1)
                && pQuest.CheckIsBiggerThan(TownTable.TownOpenQuest.QuestCondition)))
            {
                return true;
            }
            return false;
        }
        return false;
    }


    public void OnClicked()
    {
        TGUIWndMoveField.Instance.WarpToTown(Index);
    }
}
