/*
 * Hosts two sub-menus, equipment and inventory, under one window; Show activates only the one
 * matching the requested type. Each button bound in Awake starts a screen transition, and the
 * callback it passes hides this window and opens a selection window through TGWndOpenHelper,
 * handing over this GameObject. Hide, Restore and Refresh keep Root's active state and the top
 * bar's sub-bar title in step with the current menu type. A static weak reference exposes the most
 * recently awakened instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TGWndItemManage : TGWndBase
{
    [NonSerialized]
    [HideInInspector]
    public GameObject Root;

    //weakreference
    private static WeakReference s_Instance = new WeakReference(null);

    public enum WndType
    { 
        EquipMenu,
        BagageMenu,
    }

    /// <summary>
    /// Written only by Show and read by Refresh; until Show runs it holds the default EquipMenu, so
    /// a Restore before any Show gets the equip title.
    /// </summary>
    WndType CurWndType;

    //The root of each menu
    public GameObject EquipMenuRoot;
    public GameObject InventoryMenuRoot;

    //Top Bar buttons
    UIButton BtnBack;
    UIButton BtnHome;

    void Awake()
    {
        // Set first so Instance is valid for anything reached from the rest of Awake.
        s_Instance.Target = this;

        Root = TGUtil.GetChild(transform, "root");

        EquipMenuRoot = TGUtil.GetChild(transform, "EquipMenu");
        InventoryMenuRoot = TGUtil.GetChild(transform, "ItemMenu");

        //Callbacks for equip menu
        TGUtil.GetChild(EquipMenuRoot.transform, "btn_EquipPeruse").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnEquipList"));
        TGUtil.GetChild(EquipMenuRoot.transform, "btn_Equipment").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnEquip"));
        TGUtil.GetChild(EquipMenuRoot.transform, "btn_EquipLimitExc").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnEquipLimitExc"));


        //Callbacks for inventory menu
        TGUtil.GetChild(InventoryMenuRoot.transform, "btn_MaterialItem").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnMaterialItem"));
        TGUtil.GetChild(InventoryMenuRoot.transform, "btn_QuestItem").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnQuestItem"));
        TGUtil.GetChild(InventoryMenuRoot.transform, "btn_UsingItem").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnUsingItem"));
        TGUtil.GetChild(InventoryMenuRoot.transform, "btn_BattleUsingItem").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnBattleUsingItem"));
    }

    //
    // Equip Section
    //

    private void ShowEquipList()
    {
        // Hiding first clears the sub-bar and deactivates Root before the next window is opened.
        Hide();
        TGWndOpenHelper.Instance.ShowEquipmentSelect(gameObject, null, null, TGEnums.EquipItemPartTypes.NA);
    }

    private void OnEquipList()
    {
        // ShowEquipList does not run here; it is handed to the transition, which calls it later.
        TGScreenTransition.Instance.StartTransition(ShowEquipList, false, false);
    }

    private void ShowHeroSelect()
    {
        Hide();
        // Opens hero selection with two empty id lists and a false flag.
        TGWndOpenHelper.Instance.ShowHeroSelect(gameObject, new List<long>(), new List<long>(), false);
    }

    public void OnEquip()
    {
        TGScreenTransition.Instance.StartTransition(ShowHeroSelect, false, false);
    }

    private void ShowEquipLimitExc()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowEquipLimitExceedSelect(gameObject);
    }

    private void OnEquipLimitExc()
    {
        TGScreenTransition.Instance.StartTransition(ShowEquipLimitExc, false, false);
    }


    //
    // Inventory Section
    //
    private void OnMaterialItem()
    {
        TGScreenTransition.Instance.StartTransition(ShowMaterialItem, false, false);
    }

    private void ShowMaterialItem()
    {
        Hide();
        // The material button opens the inventory filtered by ItemTypes.All.
        TGWndOpenHelper.Instance.ShowInventorySelect(gameObject, TGEnums.ItemTypes.All);
    }

    private void OnJewelItem()
    {
        TGScreenTransition.Instance.StartTransition(ShowJewelItem, false, false);
    }

    private void ShowJewelItem()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowInventorySelect(gameObject, TGEnums.ItemTypes.Jewel);
    }

    private void OnTokenItem()
    {
        TGScreenTransition.Instance.StartTransition(ShowTokenItem, false, false);
    }

    private void ShowTokenItem()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowInventorySelect(gameObject, TGEnums.ItemTypes.Token);
    }

    private void OnGetOverItem()
    {
        TGScreenTransition.Instance.StartTransition(ShowGetOverItem, false, false);
    }

    private void ShowGetOverItem()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowInventorySelect(gameObject, TGEnums.ItemTypes.GetOver);
    }

    private void OnQuestItem()
    {
        TGScreenTransition.Instance.StartTransition(ShowQuestItem, false, false);
    }

    private void ShowQuestItem()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowInventorySelect(gameObject, TGEnums.ItemTypes.Quest);
    }

    /// <summary>
    /// Same steps as the fixed-type Show methods, with the item type taken as a parameter.
    /// </summary>
    private void ShowInvenList(TGEnums.ItemTypes Itemtype)
    {
        Hide();
        TGWndOpenHelper.Instance.ShowInventorySelect(gameObject, Itemtype);
    }


    private void OnUsingItem()
    {
        TGScreenTransition.Instance.StartTransition(ShowUsingItem, false, false);
    }

    private void ShowUsingItem()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowInventorySelect(gameObject, TGEnums.ItemTypes.Using);
    }

    public void OnBattleUsingItem()
    {
        TGScreenTransition.Instance.StartTransition(ShowBattleUsingItem, false, false);
    }

    private void ShowBattleUsingItem()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowInventorySelect(gameObject, TGEnums.ItemTypes.BattleUsing);
    }

    /// <summary>
    /// Exactly one sub-menu root ends up active: BagageMenu, for example, hides EquipMenuRoot and
    /// shows InventoryMenuRoot.
    /// </summary>
    public void Show(GameObject InPrevWindow, WndType WndType)
    {
        base.Show();

        Root.SetActive(true);

        CurWndType = WndType;

        EquipMenuRoot.SetActive(WndType == WndType.EquipMenu);
        InventoryMenuRoot.SetActive(WndType == WndType.BagageMenu);

        // Runs after CurWndType is set so the title matches the new menu.
        Refresh();
    }

    public override void Hide()
    {
        base.Hide();

        // Turns the sub-bar off with empty texts, which Refresh later turns back on.
        TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);

        Root.SetActive(false);
    }

    /// <summary>
    /// Keeps CurWndType unchanged, so the window comes back on the same sub-menu with its title
    /// restored.
    /// </summary>
    public override void Restore()
    {
        base.Restore();

        Root.SetActive(true);

        Refresh();
    }
    
    void Refresh()
    {
        // Any type other than EquipMenu gets the inventory title.
        if (CurWndType == WndType.EquipMenu)
        {
            TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIEquip"), Localization.Get("UIEquip"), string.Empty, TGUITopBar.SubType.Type2, false, false);
        }
        else
        {
            TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIInventory"), Localization.Get("UIInventory"), string.Empty, TGUITopBar.SubType.Type2, false, false);
        }
    }

    public static TGWndItemManage Instance
    {
        // Returns null if no instance has awakened or the last one has been collected.
        get { return (TGWndItemManage)s_Instance.Target; }
    }
}
