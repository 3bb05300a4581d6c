/*
 * A window that shows a title, body text and a grid of reward icons. Awake registers the instance
 * in a static weak reference, looks up child objects by name and hides the root. Show clears the
 * grid and clones the ItemBox template once per reward. SetItem fills each clone from the hero or
 * item tables according to its type string, and destroys clones whose type is empty. The grid is
 * repositioned after a short delay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TGUIGuerrillaEvent : TGWndBase
{
	private GameObject Root;
	private GameObject Grid;
	private GameObject ItemBox;
	private GameObject HideObject;

	private UILabel Title;
	private UILabel Contents;

	/// <summary>
	/// A weak reference does not keep the window alive, so Instance can return null once the object
	/// is collected.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	void Awake ()
	{
		s_Instance.Target = this;

		Root = TGUtil.GetChild (transform, "root");
		Grid = TGUtil.GetChild (Root.transform, "Grid");
		ItemBox = TGUtil.GetChild (Root.transform, "ItemBox");
		HideObject = TGUtil.GetChild (Root.transform, "HideObject");

		Title = TGUtil.GetChild (Root.transform, "lbl_title").GetComponent<UILabel>();
		Contents = TGUtil.GetChild (Root.transform, "lbl_text").GetComponent<UILabel>();

		Hide ();
	}

	public void Show(string InTitle, string InText, List<string> types, List<int> values, List<int> counts)
	{
		Root.SetActive (true);
		ItemBox.SetActive (true);

		Title.text = InTitle;
		Contents.text = InText;

		// Removes clones from an earlier Show so that rewards do not pile up.
		NGUITools.DestroyChildren (Grid.transform);

		for (int i = 0; i < types.Count; i++) 
		{
			// Entries beyond the length of counts are skipped.
			if(i < types.Count && i < counts.Count)
			{
				GameObject obj = GameObject.Instantiate( ItemBox );
				// Resetting scale and position after parenting puts each clone in grid space. The
				// grid assigns the final positions.
				obj.transform.parent = Grid.transform;
				obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
				
				SetItem (obj, types [i], values [i], counts [i]);
			}
		}

		ItemBox.SetActive (false);
		// The delay lets clones created or destroyed this frame settle before the grid lays them
		// out, because Destroy only takes effect at the end of the frame.
		Invoke ("Reposition", 0.1f);
	}

	void Reposition()
	{
		UIGrid grid = Grid.GetComponent<UIGrid>();

		grid.Reposition ();
	}

	void SetItem(GameObject obj, string type, int value, int count)
	{
		// The clone is removed, so no gap is left once the grid repositions.
		if( string.IsNullOrEmpty( type ) )
        {
			GameObject.Destroy (obj);
			return;
        }

		obj.SetActive (true);

		UITexture texIcon = TGUtil.GetChild (obj.transform, "texIcon").GetComponent<UITexture> ();
		UISprite sprRank = TGUtil.GetChild (obj.transform, "sprRank").GetComponent<UISprite> ();
		UISprite sprFrame = TGUtil.GetChild (obj.transform, "sprFrame_BG").GetComponent<UISprite> ();
		UILabel lblCount = TGUtil.GetChild (obj.transform, "lblCount").GetComponent<UILabel> ();

        // The match ignores case, so "hero" and "Hero" are both matched.
        if (type.ToUpper () == "HERO")
        {
            // Here value is the character id, and the label shows the localized name instead of a
            // count.
            TGCharprefabsTable.CharPrefab charRes = TGCharprefabsTable.Instance.GetCharPrefab(value);
            TGCharsTable.Character temaData = TGCharsTable.Instance.GetCharacter(value);

            if (charRes != null && temaData != null)
            {
                texIcon.mainTexture = TGUtil.GetCharacterIconTexture(charRes.IconSquare);
                sprRank.spriteName = TGUtil.GetRankIcon(temaData.Rarity);
                lblCount.text = Localization.Get(temaData.NameSID);
                sprFrame.color = Color.white;
            }
        }
        else
        {
			// Stays -1 for types that match no case. Only ITEM uses value; every other type uses a
			// fixed or global index.
			int selectedItemID = -1;

			switch (type.ToUpper ()) 
            {
        		case "GOLD":
				    selectedItemID = 1;
				    break;

			    case "GODSTONE":
				    selectedItemID = 4;
				    break;

			    case "SUPERGODSTONE":
				    selectedItemID = 3;
				    break;

			    case "DARKTOKEN":
				    selectedItemID = TGGlobal.DarkTokenIndex;
				    break;

			    case "LIGHTTOKEN":
				    selectedItemID = TGGlobal.LightTokenIndex;
				    break;

			    case "FIRETOKEN":
				    selectedItemID = TGGlobal.FireTokenIndex;
				    break;

			    case "AQUATOKEN":
				    selectedItemID = TGGlobal.AquaTokenIndex;
				    break;

			    case "EARTHTOKEN":
				    selectedItemID = TGGlobal.EarthTokenIndex;
				    break;

			    case "ITEM":
				    selectedItemID = value;
				    break;

			    default:
				    break;
            }

            TGItemsTable.Item itemData = TGItemsTable.Instance.GetItem(selectedItemID);
        	if (itemData != null)
            {
                texIcon.mainTexture = TGUtil.GetCommonItemIconTexture(itemData.Icon);
            	sprRank.spriteName = TGUtil.GetRankIcon (itemData.Rarity);
        	    // A count of 5 displays as "X5".
        	    lblCount.text = "X" + count.ToString (); 
                
				if (itemData.Type == TGEnums.ItemTypes.Equipment)
				{
					sprFrame.color = new Color32(255,216,146,255);
                }
                else
                {
					sprFrame.color = new Color32(207,163,226,255);
                }
        	}
        }
	}

	public void Hide()
	{
		Root.SetActive (false);
	}

	public bool IsActive()
	{
		return Root.activeSelf;
	}

    /// <summary>
    /// Null before any Awake has run.
    /// </summary>
    public static TGUIGuerrillaEvent Instance
    {
        get { return (TGUIGuerrillaEvent)s_Instance.Target; }    
    }
}
