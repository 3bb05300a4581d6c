/*
 * Deactivates this object on Awake when the battle runs in raid mode.
 */
using UnityEngine;

public class TGDisableInRaid : MonoBehaviour
{
	void Awake() 
	{
		if( TGBattle.Instance && TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID )
		{
			gameObject.SetActive(false);
		}
	}
}
