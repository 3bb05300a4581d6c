/*
 * Keeps a list of timed boost entries parsed from JSON, each with an item index and an expiry
 * time. A bulk load appends every array element, while a single add overwrites the entry with the
 * same index and shows a confirm window, or else appends a new one. Each frame, entries whose
 * expiry is before local now are removed. The component that last ran Awake is reachable through a
 * static weak reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class TGBoostItem : MonoBehaviour {
    /// <summary>
    /// Weak, so the static holds no strong reference to the component; Instance returns null before
    /// any Awake.
    /// </summary>
    private static WeakReference s_Instance = new WeakReference(null);
    public List<TGBoostItem.BoostItem> BoostItems = new List<TGBoostItem.BoostItem>();

    public class BoostItem
    {
        public long ID;
        public int Index;
        public DateTime DeadTime;
    }

    /// <summary>
    /// Appends without checking for duplicates, so two entries can share an Index; GetBoostItem
    /// then returns the first.
    /// </summary>
    public void SetBoostItems(string InBoostItems)
    {
        JsonData jdBoostItems = JsonMapper.ToObject(InBoostItems);
        for (int i = 0; i < jdBoostItems.Count; i++)
        {
            TGBoostItem.BoostItem boostItem = new TGBoostItem.BoostItem();
            // The id is read through ToString and then parsed, so the JSON number can arrive as an
            // int or a long.
            boostItem.ID = long.Parse(jdBoostItems[i]["id"].ToString());
            boostItem.Index = (int)jdBoostItems[i]["itemindex"];
            boostItem.DeadTime = DateTime.Parse((string)jdBoostItems[i]["time"]);
            BoostItems.Add(boostItem);
        }
    }

    public TGBoostItem.BoostItem GetBoostItem(int InIndex)
    {
        for (int i = 0; i < BoostItems.Count; i++)
        {
            if (BoostItems[i].Index == InIndex)
            {
                return BoostItems[i];
            }
        }
        // Null means no entry has this index, which sends AddBoostItem down its append branch.
        return null;
    }

    public void AddBoostItem(string InBoostItem)
    {
        JsonData jdBoostItem = JsonMapper.ToObject(InBoostItem);
        TGBoostItem.BoostItem boostItem = GetBoostItem((int)jdBoostItem["itemindex"]);
        if (boostItem != null)
        {
            boostItem.ID = long.Parse(jdBoostItem["id"].ToString());
            boostItem.Index = (int)jdBoostItem["itemindex"];
            boostItem.DeadTime = DateTime.Parse((string)jdBoostItem["time"]);
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, 
            "UITextOverlapBuff", 
            TGUIMsg.MsgType.OK, 
            null, 
            null, 
            string.Empty, 
            string.Empty, 
            0,
            TGUIMsg.MoneyViewTpye.None,
            null);
        }
        else
        {
            TGBoostItem.BoostItem boostItemNew = new TGBoostItem.BoostItem();
            boostItemNew.ID = long.Parse(jdBoostItem["id"].ToString());
            boostItemNew.Index = (int)jdBoostItem["itemindex"];
            boostItemNew.DeadTime = DateTime.Parse((string)jdBoostItem["time"]);
            BoostItems.Add(boostItemNew);
        }
    }

    void Awake()
    {
        s_Instance.Target = this;
    }

    public void Reset()
    {
        BoostItems.Clear();
    }

    void Update()
    {
        // Walks backward so that RemoveAt shifts only the entries that have already been checked.
        for (int i = BoostItems.Count - 1; i >= 0; i--)
        {
            if(Instance.BoostItems[i].DeadTime < System.DateTime.Now)
            {
                Instance.BoostItems.RemoveAt(i);
            }
        }
    }

    public static TGBoostItem Instance
    {
        get
        {
            return (TGBoostItem)s_Instance.Target;
        }
    }
}
