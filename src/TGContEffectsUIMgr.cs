/*
 * Keeps the list of continuous effects shown in a scrolling list view and builds each row from the
 * effect's table data. Awake registers this component as the weakly held Instance and binds the
 * list view's item-count and item-update callbacks to SlotList. AddContEffect appends an effect
 * and subscribes to its destroy callback, and OnBuffDestroyed removes it again. Both refresh the
 * list view, which then asks OnGetItemCount and OnUpdateItem for the rows. OnDestroy unbinds the
 * callbacks and drops the list view reference, after which refreshes and removals do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class TGContEffectsUIMgr : MonoBehaviour
{
    /// <summary>
    /// Held weakly, so Instance does not keep the component referenced; it returns whatever Awake
    /// last registered, or null before any Awake has run.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);
    public static TGContEffectsUIMgr Instance
    {
        get { return (TGContEffectsUIMgr)s_Instance.Target; }
    }

    /// <summary>
    /// ListView
    /// </summary>
    public TGListView m_ListView;

    private bool bInitialized = false;
    
    /// <summary>
    /// 보여줄 버프 슬롯
    /// </summary>
    public List<TGContinousEffect> SlotList = new List<TGContinousEffect>();

    /// <summary>
    /// 버프 슬롯 추가
    /// </summary>
    /// <param name="slot"></param>
    public void AddContEffect(TGContinousEffect slot)
    {
        if (slot == null)
            return;

        // Duplicates are ignored, so each effect appears at most once in the list.
        if (SlotList.Contains(slot))
            return;

        // Removing the handler before adding it keeps it from being subscribed twice to the same
        // effect.
        slot.OnDestroyCallback -= OnBuffDestroyed;
        slot.OnDestroyCallback += OnBuffDestroyed;

		// The first add clears SlotList before appending, so any entries already in the list are
		// dropped at that point.
		if (!this.bInitialized)
			Initialize();

		SlotList.Add(slot);

        RefreshListView();
    }

    private void RefreshListView()
    {
        if (m_ListView == null)
            return;

        // Rebinds the callbacks if they were cleared, so each refresh has a count provider and a
        // row provider.
        if (m_ListView.OnUpdateItem == null)
        {
            m_ListView.OnUpdateItem = OnUpdateItem;
            m_ListView.OnGetItemCount = OnGetItemCount;
        }

        m_ListView.Refresh();
    }

    /// <summary>
    /// 버프가 종료되면 리스트에서 제거해준다.
    /// </summary>
    /// <param name="slot"></param>
    public void OnBuffDestroyed(TGContinousEffect slot)
    {
        // Nothing is removed once OnDestroy has cleared m_ListView, and nothing is removed when
        // the implicit bool check on slot fails.
        if(slot && m_ListView != null)
        {
            slot.OnDestroyCallback -= OnBuffDestroyed;
            SlotList.Remove(slot);

            RefreshListView();
        }
    }

	void Awake()
	{
        s_Instance.Target = this;
        m_ListView.OnUpdateItem = OnUpdateItem;
        m_ListView.OnGetItemCount = OnGetItemCount;

        // Hides the row template so that only the clones the list view makes are visible.
        m_ListView.m_pfItem.SetActive(false);

	}

    void OnDestroy()
    {
        m_ListView.OnUpdateItem = null;
        m_ListView.OnGetItemCount = null;

        this.m_ListView = null;
    }
    
    /// <summary>
    /// 최초 실행
    /// </summary>
    void Initialize()
    {
        if (this.bInitialized)
            return;
        bInitialized = true;
        
        SlotList.Clear();
        m_ListView.m_scItemList.GetComponent<UIScrollView>().enabled = true;
    }

    public void OnUpdateItem(int index, GameObject go)
    {
        // The list view reuses row objects, so the helper is added once per row object and then
        // refilled on each update.
        HelpPrefab helpPrefab = go.GetComponent<HelpPrefab>();

        if(helpPrefab == null)
            helpPrefab = go.AddComponent<HelpPrefab>();
        
        helpPrefab.SetInfo(go, this.SlotList[index]);
    }

    public int OnGetItemCount()
    {
        return this.SlotList.Count;
    }

    public class HelpPrefab : MonoBehaviour
    {
        public UISprite Icon;
        public UILabel Name;
        public UILabel Desc;
        public UILabel CharName;
        public UILabel RemainTurn;
        public UISprite FoF;
        
        public void SetInfo(GameObject go, TGContinousEffect slot)
        {
            Icon = TGUtil.GetChild(go.transform, "spr_Icon").GetComponent<UISprite>();
            Name = TGUtil.GetChild(go.transform, "lbl_Name").GetComponent<UILabel>();
            Desc = TGUtil.GetChild(go.transform, "lbl_Desc").GetComponent<UILabel>();
            CharName = TGUtil.GetChild(go.transform, "lbl_CharName").GetComponent<UILabel>();
            RemainTurn = TGUtil.GetChild(go.transform, "lbl_RemainTurn").GetComponent<UILabel>();
            FoF = TGUtil.GetChild(go.transform, "sprBg").GetComponent<UISprite>();

            TGBattleiconsTable.BattleIcon battleIcon = TGBattleiconsTable.Instance.GetBattleIcon(slot.EffectTable.Icon);
            if (battleIcon != null)
            {
                Icon.spriteName = battleIcon.Name;
            }
            else
            {
                Icon.spriteName = string.Empty;
            }

            Name.text = slot.EffectTable.NameSID;
            // Calc values show as whole percentages: a Calc of 0.254 becomes 25 after it is
            // multiplied by 100 and rounded. Up to two such values fill the placeholders of the
            // localized description.
            if (slot.EffectTable.Buff.BuffItems.Count > 1)
            {
                Desc.text = string.Format(Localization.Get(slot.EffectTable.Desc.DescSID), Mathf.RoundToInt((slot.EffectTable.Buff.BuffItems[0].Calc * 100f)), Mathf.RoundToInt((slot.EffectTable.Buff.BuffItems[1].Calc * 100f)));
            }
            else if (slot.EffectTable.Buff.BuffItems.Count > 0)
            {
                Desc.text = string.Format(Localization.Get(slot.EffectTable.Desc.DescSID), Mathf.RoundToInt((slot.EffectTable.Buff.BuffItems[0].Calc * 100f)));
            }
            else
            {
                Desc.text = Localization.Get(slot.EffectTable.Desc.DescSID);
            }

            if (slot.Character != null)
            {
                // Cuts the localized name at its first '(', so a name like "Hero (Variant)" shows
                // as "Hero " with the trailing space kept.
                if (Localization.Get(slot.Character.CharacterTable.NameSID).Contains("("))
                {
                    CharName.text = Localization.Get(slot.Character.CharacterTable.NameSID).Substring(0, Localization.Get(slot.Character.CharacterTable.NameSID).IndexOf('('));
                }
                else
                {
                    CharName.text = string.Format(Localization.Get(slot.Character.CharacterTable.NameSID));
                }
            }
            // Reads as the caster name, " > ", the target name, and then the localized turns-left
            // text with RemainTurn filled in.
            RemainTurn.text = Localization.Get(slot.Caster.CharacterTable.NameSID) + " > " + CharName.text + " " + string.Format(Localization.Get("UILeaveTurn"), slot.RemainTurn.ToString());

            FoF.spriteName = (slot.Character != null && slot.Character.IsFriendly) ? "UI_HeroInfo_Frame_02" : "UI_HeroInfo_Frame_01";

            // Negative effects colour the turn label and the name label red; every other
            // applying-text type colours them green.
            RemainTurn.color = (slot.EffectTable.ApplyingText.Type == TGEnums.ContEffApplyingTextTypes.Negative) ? Color.red : Color.green;
            CharName.color = RemainTurn.color;
        }
    }
}
