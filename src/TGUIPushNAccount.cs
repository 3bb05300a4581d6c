/*
 * A settings window with on and off buttons for three kinds of push notification. Awake caches the
 * buttons and wires their clicks, and Show syncs their enabled state with TGSettings. Each handler
 * flips the pair of buttons and saves the new flag through SavePrefs. Turning a kind off also
 * cancels its scheduled local notifications by ID.
 */
using UnityEngine;

public class TGUIPushNAccount : TGWndBase
{
	private static System.WeakReference s_Instance = new System.WeakReference(null);
	
	GameObject root;
	UIButton BtnAPBPPushOn;
	UIButton BtnAPBPPushOff;
	UIButton BtnRaidPushOn;
	UIButton BtnRaidPushOff;
	UIButton BtnHolyTownPushOn;
	UIButton BtnHolyTownPushOff;
	
	private void Awake()
	{
		s_Instance.Target = this;

		// Children are looked up by name through TGUtil.GetChild, so each named child must exist
		// under this transform.
		root = TGUtil.GetChild (transform, "root");

		BtnAPBPPushOn = TGUtil.GetChild(transform, "btnAPBPOn").GetComponent<UIButton>();
		// EventDelegate.Set replaces any click handlers already on the list, so each button calls
		// exactly one handler here.
		EventDelegate.Set(BtnAPBPPushOn.onClick, delegate{
			OnAPBPPushOn();
		});
		BtnAPBPPushOff = TGUtil.GetChild(transform, "btnAPBPOff").GetComponent<UIButton>();
		EventDelegate.Set(BtnAPBPPushOff.onClick, delegate{
			OnAPBPPushOff();
		});
		BtnRaidPushOn = TGUtil.GetChild(transform, "btnRaidOn").GetComponent<UIButton>();
		EventDelegate.Set(BtnRaidPushOn.onClick, delegate{
			OnRaidPushOn();
		});
		BtnRaidPushOff = TGUtil.GetChild(transform, "btnRaidOff").GetComponent<UIButton>();
		EventDelegate.Set(BtnRaidPushOff.onClick, delegate{
			OnRaidPushOff();
		});
		BtnHolyTownPushOn = TGUtil.GetChild(transform, "btnHolyTownOn").GetComponent<UIButton>();
		EventDelegate.Set(BtnHolyTownPushOn.onClick, delegate{
			OnHolyTownPushOn();
		});
		BtnHolyTownPushOff = TGUtil.GetChild(transform, "btnHolyTownOff").GetComponent<UIButton>();
		EventDelegate.Set(BtnHolyTownPushOff.onClick, delegate{
			OnHolyTownPushOff();
		});
	}

	static public TGUIPushNAccount Instance
	{
		get
		{
			return (TGUIPushNAccount)s_Instance.Target;
		}
	}
	
	public void Show()
	{
		base.Show ();
		
		root.SetActive (true);
		
		TGUITopBar.Instance.UpdateSubBarResources(true, "UIPushNAccount", "UIPushNAccount", "", TGUITopBar.SubType.Type2, false, false);

		// The button for the current state is disabled; e.g. with IsAPBPPush true only the off
		// button can be pressed. The raid and town pairs follow the same rule.
		if(TGSettings.Instance.IsAPBPPush)
		{
			BtnAPBPPushOn.isEnabled = false;
			BtnAPBPPushOff.isEnabled = true;
		}
		else
		{
			BtnAPBPPushOn.isEnabled = true;
			BtnAPBPPushOff.isEnabled = false;
		}
		if(TGSettings.Instance.IsRaidPush)
		{
			BtnRaidPushOn.isEnabled = false;
			BtnRaidPushOff.isEnabled = true;
		}
		else
		{
			BtnRaidPushOn.isEnabled = true;
			BtnRaidPushOff.isEnabled = false;
		}
		if(TGSettings.Instance.IsHolyTownPush)
		{
			BtnHolyTownPushOn.isEnabled = false;
			BtnHolyTownPushOff.isEnabled = true;
		}
		else
		{
			BtnHolyTownPushOn.isEnabled = true;
			BtnHolyTownPushOff.isEnabled = false;
		}
	}
	
	public override void Hide()
	{
		// Unity's null check turns Hide into a no-op when root was never found or has been
		// destroyed, such as a call made before Awake.
		if(root)
		{
			root.SetActive(false);
		}
	}

	public void OnClose()
	{
	}

	void OnUpdateStringPackProgress(float progress)
	{
		// Progress is a 0 to 1 fraction truncated to a whole percent, so 0.456 gives 45 and the
		// label ends in "45%".
		TGWaitRing.Instance.SetText(Localization.Get("UIMsgUpdateLocalizationData") + " " +  ((int)(progress * 100f)).ToString() + "%");
	}

	public void OnAPBPPushOn()
	{
		BtnAPBPPushOn.isEnabled = false;
		BtnAPBPPushOff.isEnabled = true;

		TGSettings.Instance.IsAPBPPush = true;
		TGSettings.Instance.SavePrefs();
	}
	public void OnAPBPPushOff()
	{
		BtnAPBPPushOn.isEnabled = true;
		BtnAPBPPushOff.isEnabled = false;
		
		TGSettings.Instance.IsAPBPPush = false;
		TGSettings.Instance.SavePrefs();
		
		// Cancels the two fixed notification IDs for this kind.
		LocalPushManager.CleanNotification(10000000);
		LocalPushManager.CleanNotification(10000001);
	}
	public void OnRaidPushOn()
	{
		BtnRaidPushOn.isEnabled = false;
		BtnRaidPushOff.isEnabled = true;
		
		TGSettings.Instance.IsRaidPush = true;
		TGSettings.Instance.SavePrefs();
	}
	public void OnRaidPushOff()
	{
		BtnRaidPushOn.isEnabled = true;
		BtnRaidPushOff.isEnabled = false;
		
		TGSettings.Instance.IsRaidPush = false;
		TGSettings.Instance.SavePrefs();
		
		// Only schedules whose dungeon exists and is a Raid count. Schedule Index 5 gives ID
		// 30000005, plus 31000005 when both Sat and Sun are set.
		foreach(TGDungeonscheduleTable.Schedule scheduleData in TGDungeonscheduleTable.Instance.m_Schedules)
		{
			TGDungeonsTable.Dungeon dungeonData = TGDungeonsTable.Instance.GetDungeon(scheduleData.DungeonIndex);
			if(dungeonData == null || dungeonData.Type != TGEnums.DungeonTypes.Raid)
				continue;
			
			LocalPushManager.CleanNotification(30000000 + scheduleData.Index);
			if(scheduleData.Sat && scheduleData.Sun)
			{
				LocalPushManager.CleanNotification(31000000 + scheduleData.Index);
			}
		}
	}
	public void OnHolyTownPushOn()
	{
		BtnHolyTownPushOn.isEnabled = false;
		BtnHolyTownPushOff.isEnabled = true;
		
		TGSettings.Instance.IsHolyTownPush = true;
		TGSettings.Instance.SavePrefs();
	}
	public void OnHolyTownPushOff()
	{
		BtnHolyTownPushOn.isEnabled = true;
		BtnHolyTownPushOff.isEnabled = false;
		
		TGSettings.Instance.IsHolyTownPush = false;
		TGSettings.Instance.SavePrefs();
		
		// Cancels the seven consecutive IDs 20000000 through 20000006.
		LocalPushManager.CleanNotification(20000000);
		LocalPushManager.CleanNotification(20000001);
		LocalPushManager.CleanNotification(20000002);
		LocalPushManager.CleanNotification(20000003);
		LocalPushManager.CleanNotification(20000004);
		LocalPushManager.CleanNotification(20000005);
		LocalPushManager.CleanNotification(20000006);
	}
}
