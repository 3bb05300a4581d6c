/*
 * A button that warps to the dungeon of FieldIndex when clicked; Refresh enables it, sets its
 * sprite to transparent and fades it in only when IsCanAvtive holds.
 */
using UnityEngine;

public class TGUIMoveDungeonItem : MonoBehaviour
{
	public int FieldIndex = -1;

	public void Refresh()
	{
		bool IsCanAvtive = false;

	    IsCanAvtive = this.IsCanAvtive();

		GetComponent<UIButton>().isEnabled = true;
		GetComponent<UISprite>().alpha = 0f;

		if(IsCanAvtive)
		{
			TweenAlpha.Begin(this.gameObject, 0.8f, 1f);
		}
	}
	
	public bool IsCanAvtive()
	{
        return false;
	}

	public void OnClicked()
	{
		TGUIWndMoveField.Instance.WarpToDungeon(FieldIndex);
	}
}
