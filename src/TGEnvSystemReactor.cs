/*
 * Shows the child root that matches the broadcast time of day. Every root is first deactivated,
 * and then only the matching one is activated, if it is assigned; unassigned roots are skipped.
 */
using UnityEngine;

public class TGEnvSystemReactor : MonoBehaviour 
{
	public GameObject DayRoot;
	public GameObject EveningRoot;
	public GameObject NightRoot;

	void Awake()
	{
		TGEnvSystem.OnTODChanged += new TGEnvSystem.TODChangedDelegate(OnTODChanged);
	}
	
	void OnDestroy()
	{
		TGEnvSystem.OnTODChanged -= new TGEnvSystem.TODChangedDelegate(OnTODChanged);
	}
	
	void OnTODChanged(TGEnvSystem.TimeOfDay curTime)
	{
		if(DayRoot)
		{
			DayRoot.SetActive(false);
		}
		if(EveningRoot)
		{
			EveningRoot.SetActive(false);
		}
		if(NightRoot)
		{
			NightRoot.SetActive(false);
		}
		
		if(curTime == TGEnvSystem.TimeOfDay.DAY)
		{
			if(DayRoot)
			{
				DayRoot.SetActive(true);
			}
		}
		else if(curTime == TGEnvSystem.TimeOfDay.EVENING)
		{
			if(EveningRoot)
			{
				EveningRoot.SetActive(true);
			}
		}
		else if(curTime == TGEnvSystem.TimeOfDay.NIGHT)
		{
			if(NightRoot)
			{
				NightRoot.SetActive(true);
			}
		}
	}
}
