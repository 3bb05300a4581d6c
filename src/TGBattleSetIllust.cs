/*
 * Once at Start, and only when a related movie is set, gives every TGUICharIllust under this
 * object the Battle facial illustration of that movie's battle character.
 */
using UnityEngine;

public class TGBattleSetIllust : TGMovieDataHandler
{
	public UISprite CharIconSprite;

	public TGBattleSetIllust()
	{
	}

	private void Start()
	{
		if (this.RelMovie)
		{
			TGBattleCharacter relBattleCharacter = this.RelMovie.RelBattleCharacter;
			TGUICharIllust[] componentsInChildren = base.GetComponentsInChildren<TGUICharIllust>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				TGUtil.SetIllustImage(componentsInChildren[i], relBattleCharacter.CharacterPrefab, TGADV.Facial.Battle, TGLoader.AssetType.VOLITILE, false);
			}
		}
	}
}
