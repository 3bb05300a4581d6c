/*
 * Shows a reward popup for one item or hero earned in a stage, with a panel for the stage's
 * progress. Show stores the index, count and hero flag and sets the Processing/Complete panels
 * from the top bar's stage-clear flag. If the object is active and no tutorial narrator is
 * visible, Show starts ShowGetItem, which fills the popup from the item or character tables and
 * scales it in. ShowStageProcessing then sets the panels again from its own argument; on
 * completion it plays a sound and closes the popup. OnClose clears the static weak reference
 * before destroying the object, so Instance reads null afterwards.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TGUIWndStageRewardItem : MonoBehaviour
{   
    public GameObject Root;
    public GameObject PopupRoot;
    public GameObject EffectsRoot;
    public GameObject Processing;
    public GameObject Complete;

    bool IsHero = false;
    /// <summary>
    /// Stays -1 until Show stores the real index; ShowGetItem uses it for both the item and the
    /// character lookup.
    /// </summary>
    int ItemIndex = -1;
    int ItemCount = -1;

    /// <summary>
    /// Set true 0.1 seconds after the scale tween starts, which is before the 0.2-second tween
    /// ends.
    /// </summary>
    public bool IsAnimFinished = false;

    /// <summary>
    /// A weak reference, so the static does not keep the component alive; Awake sets it and OnClose
    /// clears it.
    /// </summary>
    static System.WeakReference s_Instance = new System.WeakReference(null);    
    void Awake()
    {
        s_Instance.Target = this;
        // Starts with everything hidden, so nothing shows until Show runs.
        Root.SetActive(false);
        Processing.SetActive(false);
        Complete.SetActive(false);
    }

    public bool IsShow()
    {                
        return Root.activeSelf;
    }
  
    public void Show(int InItemIndex , int InItemCount , bool InIsHero ,bool isComplete)
    {        
        IsHero = InIsHero;
        ItemIndex = InItemIndex;
        ItemCount = InItemCount;

        // These panel states are provisional: ShowStageProcessing at the end of Show sets them
        // again from isComplete, so the argument decides the final state.
        if (TGUITopBar.Instance.IsClearStage)
        {
            Processing.SetActive(false);
            Complete.SetActive(true);
        }
        else
        {
            Processing.SetActive(true);
            Complete.SetActive(false);
        }

        // Stopping by name ends an earlier run started with the string overload, so a second Show
        // restarts the animation from a flat popup.
        StopCoroutine("ShowGetItem");
        if (this != null && this.isActiveAndEnabled)
        {
            // While a tutorial narrator object exists and is active, the root stays hidden and no
            // animation starts.
            if (TGUIWizTutorialNarrator.Instance == null || !TGUIWizTutorialNarrator.Instance.gameObject.activeSelf)
            {
                Root.SetActive(true);
                StartCoroutine("ShowGetItem");
            }
            else
            {
                Root.SetActive(false);
            }
        }
        else
        {
            Root.SetActive(false);
        }

        ShowStageProcessing(isComplete);
    }

    public void CompleteProcess()
    {
        ShowStageProcessing(true);
    }

    public IEnumerator ShowGetItem()
    {
        EffectsRoot.SetActive(false);
        IsAnimFinished = false;
        // A Y scale of zero makes the tween at the end grow the popup vertically to full size.
        PopupRoot.transform.localScale = new Vector3(1f, 0f, 1f);


        TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem(ItemIndex);
        // Both tables are read with the same index; the hero block runs after the item block and
        // overwrites its fields when IsHero is set.
        TGCharsTable.Character HeroTable = TGCharsTable.Instance.GetCharacter(ItemIndex);

        if (ItemTable != null)
        {
            TGUtil.GetChild(PopupRoot.transform, "ItemRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(ItemTable.Rarity);
            TGUtil.GetChild(PopupRoot.transform, "lbl_name").GetComponent<UILabel>().text = ItemTable.NameSID;
            TGUtil.GetChild(PopupRoot.transform, "sprIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemTable.Icon);
            TGUtil.GetChild(PopupRoot.transform, "sprIcon").GetComponent<UITexture>().width = 150;
            TGUtil.GetChild(PopupRoot.transform, "sprIcon").GetComponent<UITexture>().height = 150;
            // A count of 0 or 1 hides the count label; for 1500 the label gets "X" followed by the
            // comma-formatted count.
            if (ItemCount <= 1)
            {
                TGUtil.GetChild(PopupRoot.transform, "lbl_count").SetActive(false);
            }
            else
            {
                UILabel countLabel = TGUtil.GetChild(PopupRoot.transform, "lbl_count").GetComponent<UILabel>();
                countLabel.gameObject.SetActive(true);
                countLabel.text = "X" + TGUtil.GetThousandComma(ItemCount);
                // printedSize is read after the text is assigned, so the box is the label's width
                // plus 6; a 40-pixel label gives a 46-pixel box.
                TGUtil.GetChild(PopupRoot.transform, "ItemCountBox").GetComponent<UISprite>().width = (int)countLabel.printedSize.x + 6;
            }        
        }

        if (IsHero)
        {
            TGUtil.GetChild(PopupRoot.transform, "ItemRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(HeroTable.Rarity);
            TGUtil.GetChild(PopupRoot.transform, "lbl_name").GetComponent<UILabel>().text = HeroTable.NameSID;
            TGUtil.GetChild(PopupRoot.transform, "sprIcon").GetComponent<UITexture>().mainTexture =
                TGUtil.GetCharacterIconTexture(TGCharprefabsTable.Instance.GetCharPrefab(HeroTable.CharPrefab).IconSquare);
            TGUtil.GetChild(PopupRoot.transform, "lbl_count").GetComponent<UILabel>().text = string.Empty;
            // Heroes have no count, so the box is hidden and the icon is drawn at 180 pixels
            // instead of the item size of 150.
            TGUtil.GetChild(PopupRoot.transform, "ItemCountBox").SetActive(false);
            TGUtil.GetChild(PopupRoot.transform, "sprIcon").GetComponent<UITexture>().width = 180;
            TGUtil.GetChild(PopupRoot.transform, "sprIcon").GetComponent<UITexture>().height = 180;
        }

        UITweener tweener = TweenScale.Begin(PopupRoot, 0.2f, Vector3.one);
        // With ignoreTimeScale false the tween follows Time.timeScale, so a paused game also
        // pauses the scale-in.
        tweener.ignoreTimeScale = false;
        tweener.method = UITweener.Method.EaseOut;
        yield return TGUtil.GetWaitForSeconds(0.1f);
        IsAnimFinished = true;
    }

    void ShowStageProcessing(bool iscomplete)
    {        
        if (iscomplete)
        {
            TGSoundManager.Instance.PlaySound(1063, true);
            Processing.SetActive(false);
            Complete.SetActive(true);
            // A completed stage closes the popup by itself after one second, or at once when the
            // popup is inactive.
            if (isActiveAndEnabled)
                StartCoroutine("DelayClose");
            else
                OnClose();
        }
        else
        {            
            Processing.SetActive(true);
            Complete.SetActive(false);            
            // The reward button is enabled only once the top bar reports the stage cleared.
            TGUtil.GetChild(Processing.transform, "btn_reward").GetComponent<UIButton>().isEnabled = TGUITopBar.Instance.IsClearStage;
        }
    }

    /// <summary>
    /// Gives the completion state one second on screen before the popup destroys itself.
    /// </summary>
    IEnumerator DelayClose()
    {
        yield return TGUtil.GetWaitForSeconds(1f);
        OnClose();
    }

    /// <summary>
    /// Nothing here resets this flag, so after one reward request every later OnStageProcessing
    /// call on this object returns at once.
    /// </summary>
    public bool IsbtnNet = false;
    public void OnStageProcessing()
    {
        if (IsbtnNet)
        {
            return;
        }

        // Requests the reward only when a dungeon field exists and the stage is cleared; in any
        // other case the button just closes the popup.
        if (TGMDungeonField.Instance && TGUITopBar.Instance.IsClearStage)
        {
            IsbtnNet = true;
            TGMDungeonField.Instance.OnDungeonClearReward();
        }
        else
        {
            OnClose();
        }
            
    }

    public void OnEffect()
    {
        EffectsRoot.SetActive(true);
    }

    public void OnClose()
    {        
        s_Instance.Target = null;
        Destroy(gameObject);
    }

    public static TGUIWndStageRewardItem Instance {
        get { return ( TGUIWndStageRewardItem ) s_Instance.Target; } }
}
