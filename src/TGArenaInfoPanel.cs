using UnityEngine;

public class TGArenaInfoPanel: MonoBehaviour
{
	public UILabel	CharID;
	public UILabel	Rating;

	private void Awake()
	{
		// A nickname, when set, is shown instead of the enemy's name.
		if(TGArenaManager.Instance.EnemyNick != string.Empty)
			CharID.text		= TGArenaManager.Instance.EnemyNick;
		else
			CharID.text		= TGArenaManager.Instance.EnemyName;

		Rating.text		= TGArenaManager.Instance.EnemyRating.ToString();
	}

}
