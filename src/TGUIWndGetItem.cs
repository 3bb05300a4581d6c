/*
 * Shows a popup for a gained item or hero. Show stores the request in private fields, plays a
 * sound and, when this component is active and no tutorial narrator is up, turns Root on and
 * restarts the ShowGetItem coroutine. The coroutine fills the title, rank, name, icon and count
 * from the item or character tables, and can wire up a prompt to open another random box. It then
 * scale-tweens PopupRoot open, reveals EffectsRoot and, for a qualifying hero, swaps the display
 * to a replacement item. OnClose hides Root only after the coroutine has set IsAnimFinished at its
 * end.
 */
using UnityEngine;
using System.Collections;

public class TGUIWndGetItem : MonoBehaviour
{
	public GameObject Root;
	public GameObject PopupRoot;
	public GameObject EffectsRoot;

	/// <summary>
	/// Cleared when ShowGetItem starts and set when it ends, so OnClose does nothing while the
	/// animation is running.
	/// </summary>
	public bool IsAnimFinished;

	/// <summary>
	/// These fields are copied in by Show and read by ShowGetItem, with -1 meaning unset. A
	/// negative ItemCount together with IsHero selects the overlap branch, which displays
	/// -ItemCount as the count.
	/// </summary>
	private int ItemIndex = -1;
	private int ItemCount = -1;
	private long RandomBox = -1;
	private bool IsHero = false;
	private bool RandomBoxLast = false;
	private string Title = string.Empty;
	private bool IsFriendHelp = false;

	/// <summary>
	/// Because this is a weak reference, the static accessor does not keep the component alive.
	/// Instance returns null once the target has been collected.
	/// </summary>
	private static System.WeakReference	s_Instance = new System.WeakReference(null);

	void Awake()
	{
		s_Instance.Target = this;
		this.Root.SetActive(false);
	}

    public bool IsShow()
    {
        return Root.activeSelf;
    }

    /// <summary>
    /// InTitle must not be null because it is compared with Equals. When isFriendHelp is set, the
    /// title text moves into lbl_friend. The box prompt is only possible when InRandomBox is a bag
    /// item id above -1 and InRandomBoxLast is true.
    /// </summary>
    public void Show(int InItemIndex, int InItemCount, string InTitle, bool InIsHero, bool isFriendHelp = false, long InRandomBox = -1, bool InRandomBoxLast = true)
	{
        // 영웅, 퀘스트 아이템 획득, 시나리오 보상 요소 한곳에
        ItemIndex = InItemIndex;
		ItemCount = InItemCount;
		RandomBox = InRandomBox;
		RandomBoxLast = InRandomBoxLast;
		Title = InTitle;
		IsHero = InIsHero;
		IsFriendHelp = isFriendHelp;

		if(InTitle.Equals("QuestEnd") == true || InTitle.Equals("SenarioEnd") == true)
        {
            // 이펙트 소리
            TGSoundManager.Instance.PlaySound(1063, true);
        }
        else
        {
            // 이펙트 소리
            TGSoundManager.Instance.PlaySound(1063, true);
        }

        // Show 
        this.StopCoroutine("ShowGetItem");
		// The named coroutine is stopped first, so a repeated Show restarts the animation instead
		// of running two copies. When the checks fail, Root is hidden and IsAnimFinished keeps
		// whatever value the previous run left.
		if (this != null && this.isActiveAndEnabled == true && (TGUIWizTutorialNarrator.Instance == null || TGUIWizTutorialNarrator.Instance.gameObject.activeSelf == false) && TGUIWizTutorialNarrator.IsNullActive == false)
		{
			Root.SetActive(true);
			this.StartCoroutine("ShowGetItem");
        }
        else
        {
            Root.SetActive(false);
        }
	}

    public IEnumerator ShowGetItem()
    {
        this.EffectsRoot.SetActive(false);
        this.IsAnimFinished = false;

        // PopupRoot starts flattened on Y, and the tween further down grows it to full size.
        this.PopupRoot.transform.localScale = new Vector3(1, 0, 1);

        TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem(this.ItemIndex);

        // The same index is also looked up as a character. If that character's Base entry exists
        // in the table, the base character is what gets displayed.
        TGCharsTable.Character HeroTable = TGCharsTable.Instance.GetCharacter(ItemIndex);

        if (HeroTable != null)
        {
            if(TGCharsTable.Instance.GetCharacter(HeroTable.Base) != null)
            {
                HeroTable = TGCharsTable.Instance.GetCharacter(HeroTable.Base);
            }
        }

        // The item and hero branches can both run. When both match, the hero branch runs second
        // and overwrites the title, rank, name and icon.
        if (ItemTable != null)
        {
            // title
            TGUtil.GetChild(this.PopupRoot.transform, "lbl_title").GetComponent<UILabel>().text = this.Title;

            TGUtil.GetChild(this.PopupRoot.transform, "ItemRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(ItemTable.Rarity);

            TGUtil.GetChild(this.PopupRoot.transform, "lbl_name").GetComponent<UILabel>().text = ItemTable.NameSID;

            TGUtil.GetChild(this.PopupRoot.transform, "sprIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemTable.Icon);
            TGUtil.GetChild(this.PopupRoot.transform, "sprIcon").GetComponent<UITexture>().width = 150;
            TGUtil.GetChild(this.PopupRoot.transform, "sprIcon").GetComponent<UITexture>().height = 150;

            // A count of 1 or less hides the label. Larger counts show "X" plus the
            // comma-formatted count, and ItemCountBox is resized to the label's printed width plus
            // 6; for example, 40 pixels of text gives a width of 46.
            if (this.ItemCount > 1)
            {
                UILabel CountLabel = TGUtil.GetChild(this.PopupRoot.transform, "lbl_count").GetComponent<UILabel>();
                CountLabel.gameObject.SetActive(true);
                CountLabel.text = "X" + TGUtil.GetThousandComma(this.ItemCount);

                TGUtil.GetChild(this.PopupRoot.transform, "ItemCountBox").GetComponent<UISprite>().width = (int)CountLabel.printedSize.x + 6;
            }
            else
                TGUtil.GetChild(this.PopupRoot.transform, "lbl_count").SetActive(false);
        }

        if (this.IsHero == true)
        {
            // title
            TGUtil.GetChild(this.PopupRoot.transform, "lbl_title").GetComponent<UILabel>().text = this.Title;

            TGUtil.GetChild(this.PopupRoot.transform, "ItemRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(HeroTable.Rarity);

            TGUtil.GetChild(this.PopupRoot.transform, "lbl_name").GetComponent<UILabel>().text = HeroTable.NameSID;

            TGUtil.GetChild(this.PopupRoot.transform, "sprIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(TGCharprefabsTable.Instance.GetCharPrefab(HeroTable.CharPrefab).IconSquare);
            TGUtil.GetChild(this.PopupRoot.transform, "lbl_count").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(this.PopupRoot.transform, "ItemCountBox").SetActive(false);

            TGUtil.GetChild(this.PopupRoot.transform, "sprIcon").GetComponent<UITexture>().width = 180;
            TGUtil.GetChild(this.PopupRoot.transform, "sprIcon").GetComponent<UITexture>().height = 180;
        }
        // For friend help, the title label shows a localized warning and the passed title moves to
        // lbl_friend. Otherwise lbl_friend is hidden.
        if (this.IsFriendHelp == true)
        {
            // title
            TGUtil.GetChild(this.PopupRoot.transform, "lbl_title").GetComponent<UILabel>().text = Localization.Get("UIWarrning");
            TGUtil.GetChild(this.PopupRoot.transform, "lbl_friend").GetComponent<UILabel>().text = this.Title;
            TGUtil.GetChild(this.PopupRoot.transform, "lbl_friend").SetActive(true);
        }
        else TGUtil.GetChild(this.PopupRoot.transform, "lbl_friend").SetActive(false);

        if (TGUtil.GetChild(this.transform, "sprBack") != null)
        {
            // The prompt requires all of the following: the bag window is open, this is the last
            // result of a box opening, the box id is valid, and at least one of that box is still
            // in the bag.
            bool isRandomBoxCheck = TGWndItemBagage.Instance && TGWndItemBagage.Instance.IsShow() && this.RandomBoxLast && this.RandomBox > -1 && TGBagage.Instance.GetItem(this.RandomBox) != null && TGBagage.Instance.GetItem(this.RandomBox).ItemCount > 0;
            TGUtil.GetChild(this.transform, "BoxOpenEX").SetActive(isRandomBoxCheck);
            if (isRandomBoxCheck == true)
            {
                // EventDelegate.Set replaces any earlier handler, so repeated shows do not stack
                // clicks. Next requests use of one more of the same box and lets the bag window
                // handle the response. Close goes through OnClose and still waits for
                // IsAnimFinished.
                EventDelegate.Set(TGUtil.GetChild(TGUtil.GetChild(this.PopupRoot.transform, "BoxOpenEX").transform, "BOXOpenBtn_Next").GetComponent<UIButton>().onClick, () =>
                {
                    TGWWW.Instance.RequestHttp(new TGPacketUseItem(RandomBox, TGBagage.Instance.GetItem(RandomBox).ItemIndex, 1), TGWndItemBagage.Instance.OnResponseUseItem, false);
                });
                EventDelegate.Set(TGUtil.GetChild(TGUtil.GetChild(this.PopupRoot.transform, "BoxOpenEX").transform, "BOXOpenBtn_Close").GetComponent<UIButton>().onClick, () =>
                {
                    this.OnClose();
                });
            }
            // While the box prompt is up, the background can't be clicked.
            TGUtil.GetChild(this.transform, "sprBack").GetComponent<UIButton>().enabled = !isRandomBoxCheck;
        }

        // The tween runs for 0.2 s with ease-out and follows the game time scale.
        UITweener Tweener = TweenScale.Begin (this.PopupRoot, 0.2f, Vector3.one);
        Tweener.ignoreTimeScale = false;
        Tweener.method = UITweener.Method.EaseOut;

        // The effects appear halfway through the 0.2 s scale-in. The second 0.1 s wait lets the
        // tween complete before the overlap check.
        yield return TGUtil.GetWaitForSeconds (0.1f);

        this.EffectsRoot.SetActive (true);

        yield return TGUtil.GetWaitForSeconds(0.1f);

        // This applies to a hero shown with a negative count whose base character has OverlapItem
        // set. After 0.7 s, ItemBox squashes horizontally over 0.1 s, its contents are replaced
        // with a reduction item, and it is stretched back.
        if (IsHero == true && ItemCount < 0)
        {
            TGCharsTable.Character basecharTable = TGCharsTable.Instance.GetCharacter(HeroTable.Base);
            
            if (basecharTable.OverlapItem == true)
            {
                yield return TGUtil.GetWaitForSeconds(0.7f);

                GameObject ItemBoxRoot = TGUtil.GetChild(PopupRoot.transform, "ItemBox");
                ItemBoxRoot.transform.localScale = new Vector3(1, 1, 1);
                UITweener subTweener = TweenScale.Begin(ItemBoxRoot, 0.1f, new Vector3(0, 1, 1));
                subTweener.ignoreTimeScale = false;
                yield return TGUtil.GetWaitForSeconds(0.1f);
                
                // Raritys is indexed by Rarity - 1, so rarity 1 reads element 0.
                int getOverItem = TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[basecharTable.Rarity - 1];
                ItemTable = TGItemsTable.Instance.GetItem(getOverItem);
                
                TGUtil.GetChild(this.PopupRoot.transform, "ItemRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(ItemTable.Rarity);
                TGUtil.GetChild(this.PopupRoot.transform, "lbl_name").GetComponent<UILabel>().text = ItemTable.NameSID;
                TGUtil.GetChild(this.PopupRoot.transform, "sprIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemTable.Icon);
                TGUtil.GetChild(this.PopupRoot.transform, "sprIcon").GetComponent<UITexture>().width = 150;
                TGUtil.GetChild(this.PopupRoot.transform, "sprIcon").GetComponent<UITexture>().height = 150;

                // -1 hides the count. For example, -5 shows X5, sized the same way as the normal
                // count.
                if (this.ItemCount < -1)
                {
                    UILabel CountLabel = TGUtil.GetChild(this.PopupRoot.transform, "lbl_count").GetComponent<UILabel>();
                    CountLabel.gameObject.SetActive(true);
                    CountLabel.text = "X" + TGUtil.GetThousandComma(-ItemCount);

                    TGUtil.GetChild(this.PopupRoot.transform, "ItemCountBox").GetComponent<UISprite>().width = (int)CountLabel.printedSize.x + 6;
                }
                else
                    TGUtil.GetChild(this.PopupRoot.transform, "lbl_count").SetActive(false);

                TweenScale.Begin(ItemBoxRoot, 0.1f, Vector3.one).ignoreTimeScale = false;
            }
        }
        this.IsAnimFinished = true;
	}

	public void OnClose()
	{
		if (this.IsAnimFinished == true)
		{
			this.Root.SetActive(false);
		}
	}

	public static TGUIWndGetItem Instance
	{
		get
		{
			return (TGUIWndGetItem)s_Instance.Target;
		}
	}
}
