/*
 * Displays one drawn hero: name, rank sprite, full illustration, a rarity badge, and a mark that
 * shows whether the hero is new or transcended. SetScout fills and shows it during a draw, and
 * OnClickHero reuses it to inspect a hero with the background panel on and the skip button hidden.
 * OnNext hides it and hands control back to TGGachaProcedure.
 */
using UnityEngine;

public class TGUIWndScoutResult : MonoBehaviour
{
	
	public TGUICharIllust CharIllust;
	
	public UISprite Rank;
	
	public UITexture Rarity;
	
	public UITexture NewMark;
	
	public UILabel InText;
	
	public GameObject BGPanel;

	void Awake()
	{
		Hide();
	}
	
	/// <summary>
	/// BGPanel is turned on after SetScout, because SetScout always turns it off.
	/// </summary>
	public void OnClickHero(int charIndex)
	{
		SetScout(charIndex);
		BGPanel.SetActive(true);
		
		TGUtil.GetChild(this.transform, "btnSkip").SetActive(false);
	}
	
	/// <summary>
	/// The window is shown only when both the character and its prefab are found; otherwise it
	/// keeps its current state.
	/// </summary>
	public void SetScout(int charIndex, bool isNew = true)
	{
		BGPanel.SetActive(false);
		
		TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter( charIndex );
        if ( null != character )
        {
        	TGCharprefabsTable.CharPrefab charPrefab = TGCharprefabsTable.Instance.GetCharPrefab( charIndex );
            if ( null != charPrefab )
            {
            	this.gameObject.SetActive(true);
            	InText.text = Localization.Get(character.NameSID);
        		Rank.spriteName = TGUtil.GetRankIcon(character.Rarity);
				// Without the loader, only the name and rank sprite are updated; the mark,
				// illustration and badge keep their earlier images.
				if ( null != TGLoader.Instance) 
				{
					if(isNew)
						NewMark.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_00New", "tex") as Texture;
					else
						NewMark.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_Transcend", "tex") as Texture;
					TGUtil.SetIllustImage(CharIllust, charPrefab, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE, false );
					
					// Only rarities 1 to 7 have a badge; any other value leaves the previous badge
					// texture in place.
					switch(character.Rarity)
					{
					case 1:
						Rarity.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_01N", "tex") as Texture2D;
						break;
					case 2:
						Rarity.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_02HN", "tex") as Texture2D;
						break;
					case 3:
						Rarity.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_03R", "tex") as Texture2D;
						break;
					case 4:
						Rarity.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_04HR", "tex") as Texture2D;
						break;
					case 5:
						Rarity.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_05SR", "tex") as Texture2D;
						break;
					case 6:
						Rarity.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_06SSR", "tex") as Texture2D;
						break;
					case 7:
						Rarity.mainTexture = TGLoader.Load("UI/GaChya/UI_Icon_GachaRank_07UR", "tex") as Texture2D;
						break;
					}
				}
            } // if
        }
	} // SetScout

    public void OnNext()
    {
        Hide();

        if ( null != TGGachaProcedure.Instance )
        {
            TGGachaProcedure.Instance.OnEndCard();
        } // if
    } // OnNext
	
	public void Hide()
	{
		this.gameObject.SetActive(false);
	}
}
