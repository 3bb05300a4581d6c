/*
 * Runs the shop menu window, which leads to the item shop or to the detail shop windows. Awake
 * registers the window as the weakly held Instance, finds the root and Grid children, and wires
 * the menu buttons. Each click goes through WndSceneTransitionStart, and the transition callback
 * hides this window and asks TGWndOpenHelper to open the next one. Show and Restore reactivate
 * root and set the top bar sub-bar through Refresh, while Hide clears it. Of the three buttons
 * handled here, only btn_BuyItem stays active.
 */
using UnityEngine;
using LitJson;
using static TGEnums;

public class TGWndShop : TGWndBase
{
    /// <summary>
    /// Instance reads this weak reference, which Awake sets, so Instance returns null before Awake
    /// has run.
    /// </summary>
    static System.WeakReference s_Instance = new System.WeakReference(null);
	public static TGWndShop Instance { get { return (TGWndShop)s_Instance.Target; } }

    private GameObject Root = null;
    private GameObject Grid = null;

    //------------------------------------------------------------------------------
    void Awake()
    {
        s_Instance.Target = this;

        Root = TGUtil.GetChild(transform, "root");
        Grid = TGUtil.GetChild(Root.transform, "Grid");

        // buy
        TGUtil.GetChild(Grid.transform, "btn_BuyStone").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnPurchaseBuyStone"));
        TGUtil.GetChild(Grid.transform, "btn_BuyItem").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnPurchaseBuyItem"));

        // isShopModuleUsing is a local false, so the event-shop button is hidden and never gets a
        // click handler, and the grid is moved up to y = 115.
        bool isShopModuleUsing = false;
        Grid.transform.localPosition = Vector3.up * 115;
        TGUtil.GetChild(Grid.transform, "btn_EventShop").SetActive(isShopModuleUsing);
        if (isShopModuleUsing) TGUtil.GetChild(Grid.transform, "btn_EventShop").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnPurchaseEventShop"));

        TGUtil.GetChild(Grid.transform, "btn_BuyStone").SetActive(false);
    }

    public void OnPurchaseBuyStone()
    {
        // The callback runs after the screen transition starts, and only then is this window
        // hidden and the Cash detail shop opened.
        WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(OnShowPurchaseCash));
    }

    public void OnPurchaseBuyItem()
    {
        WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(OnShowItemShop));
    }

    public void OnPurchaseEventShop()
    {
        WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(OnShowPurchaseEventItem));
    }

    public void OnShowItemShop()
    {
        Hide();

        // Hide runs first, so the sub-bar and root are cleared before the item shop opens with
        // this object passed as the previous window.
        TGWndOpenHelper.Instance.ShowItemShop(gameObject, TGWndItemShop.ItemShopEnum.Use);
    }

    void OnShowPurchaseCash()
    {
        Hide();

        TGWndOpenHelper.Instance.ShowShopDetail(gameObject, TGWndShopDetail.ShopType.Cash);
    }

    void OnShowPurchaseEventItem()
    {
        Hide();

        TGWndOpenHelper.Instance.ShowShopDetail(gameObject, TGWndShopDetail.ShopType.EventItem);
    }

    //------------------------------------------------------------------------------

    public override void OnBack()
    {
        base.OnBack();
    }

    public void Show(GameObject InPrevWindow)
    {
        base.Show();

        Root.SetActive(true);

        Refresh();
    }

    public override void Restore()
    {
        base.Restore();

        Root.SetActive(true);

        Refresh();
    }

    public override void Hide()
    {
        base.Hide();

        // Clearing the sub-bar here is undone by Refresh on the next Show or Restore.
        TGUITopBar.Instance.UpdateSubBarResources(false, "", "", "", TGUITopBar.SubType.Type1, false);

        Root.SetActive(false);
    }

    //------------------------------------------------------------------------------

    private void Refresh()
    {
        TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndShop", "UIWndShop", "", TGUITopBar.SubType.Type2, false);
    }
}
