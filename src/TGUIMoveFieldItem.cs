/*
 * Shows a field's name on a button and enables it only when some town item on that field's map
 * reports that it can be activated.
 */
using UnityEngine;

public class TGUIMoveFieldItem : MonoBehaviour
{
	public int FieldIndex = -1;
	
	public void Refresh()
	{
		UILabel Label = gameObject.GetComponentInChildren<UILabel>();
		Label.text = TGFieldsTable.Instance.GetField(FieldIndex).NameSID;
		
		bool IsCanAvtive = false;

		// Passing true includes inactive town items; the first positive answer ends the search,
		// and none at all leaves the button disabled and gray.
		TGUIMoveFieldTownItem[] ItmeParents = TGUIWndMoveField.Instance.GetFieldMap(FieldIndex).GetComponentsInChildren<TGUIMoveFieldTownItem>(true);
		foreach(TGUIMoveFieldTownItem Parent in ItmeParents)
		{
			if(Parent.IsCanAvtive())
			{
				IsCanAvtive = true;
				break;
			}
		}
		
		if(IsCanAvtive)
		{
			GetComponent<UIButton>().isEnabled = true;
			Label.color = Color.white;
		}
		else
		{
			GetComponent<UIButton>().isEnabled = false;
			Label.color = Color.gray;
		}
	}
}
