/*
 * A popup for spending a building's points across six stats, holding pending values in Stats and
 * the last loaded values in ServerStats. Show stores the building data, StatRefresh fills both
 * arrays from it, and Refresh redraws the labels, icon and button states. Each stat button calls
 * OnClickStat with its index, which reloads Stats from the building data and redraws. OnClickAdd
 * and OnClickSub move the selected stat within its limits. OnReqUpdateAltar and OnReset send
 * requests whose callback reloads both arrays from BuildingData and redraws.
 */
using System;
using UnityEngine;

public class TGUIWndHTAltar : TGWndBase
{
	// 싱글톤 접근용 프로퍼티
	private static WeakReference s_Instance = new WeakReference(null);

	private TGHolyTownManager.HolyTownBuildingData BuildingData = null;

	/// <summary>
	/// Position i here is the index used for Stats[i], ServerStats[i], ButtonsStatValue[i] and
	/// TGHolyTownManager.AltarStatTypes[i] in OnClickStat.
	/// </summary>
	private string[] ButtonNames = new string[] {
		"btnHP",
		"btnAttack",
		"btnDefence",
		"btnAct",
		"btnCritical",
		"btnDpen"
	};

	/// <summary>
	/// OnClickStat sets these two together: the type is used for table lookups and the icon, and
	/// the index is used for the arrays.
	/// </summary>
	private TGEnums.StatTypes CurSelectedStat = TGEnums.StatTypes.HP;
	private int CurSelectedIndex = 0;

	private GameObject RootObject;
	private GameObject GrpNext;

	private UIButton btnConfirm;
	private UIButton btnReset;

	/// <summary>
	/// Stats holds the pending points. ServerStats holds the values last read by StatRefresh.
	/// OnClickSub cannot go below ServerStats, and Confirm is enabled only while the two arrays
	/// differ.
	/// </summary>
	private int[] Stats = new int[6];
	private int[] ServerStats = new int[6];
	private UILabel[] ButtonsStatValue = new UILabel[6];

	// 총 포인트
	private int TotalStat
	{
		get {
			// This sum is compared with BuildingData.Level. For example, Level 10 with Stats
			// {3,2,0,0,0,0} shows 5 remaining, and OnClickAdd refuses once the sum reaches 10.
			int iTotalStat = 0;
			for(int i = 0; i < Stats.Length; i++)
			{
				iTotalStat += Stats[i];
			}
			return iTotalStat;
		}
	}

	// 인스턴스 참조 프로퍼티
	public static TGUIWndHTAltar Instance
	{
		get { return (TGUIWndHTAltar)s_Instance.Target; }
	}
	
	// 오브젝트 활성화 전 인스턴스 생성
	void Awake()
	{
		// Instance reads this weak reference, so it returns this window while the object is alive.
		s_Instance.Target = this;

		IsPopup = true;

		RootObject = TGUtil.GetChild(this.transform, "root");


		GrpNext = TGUtil.GetChild(this.transform, "grp_Next");

		btnReset = TGUtil.GetChild(this.transform, "btnReset").GetComponent<UIButton>();
		btnConfirm = TGUtil.GetChild(this.transform, "btnConfirm").GetComponent<UIButton>();

		for(int i = 0; i < ButtonNames.Length; i++)
		{
			UIButton btn = TGUtil.GetChild(this.transform, ButtonNames[i]).GetComponent<UIButton>();
			// Each button gets its own delegate whose single parameter is its index, so one
			// handler serves all six buttons.
			EventDelegate ed = new EventDelegate(this, "OnClickStat");
			ed.parameters[0] = new EventDelegate.Parameter(i);

			btn.onClick.Add(ed);

			ButtonsStatValue[i] = TGUtil.GetChild(btn.transform, "Value").GetComponent<UILabel>();
		}
	}

	void OnDestroy()
	{
		BuildingData = null;
	}

	private void StatRefresh()
	{
		// Values are taken only when there is exactly one related action, reading its first six
		// Values as ints. In every other case all stats reset to zero.
		if(BuildingData.RelActions.Count == 1)
		{
			for(int i = 0; i < Stats.Length; i++)
			{
				Stats[i] = (int)BuildingData.RelActions[0].Values[i];
				ServerStats[i] = (int)BuildingData.RelActions[0].Values[i];
			}
		}
		else
		{
			for(int i = 0; i < Stats.Length; i++)
			{
				Stats[i] = 0;
				ServerStats[i] = 0;
			}
		}
	}

	// 윈도우 표시
	public void Show(GameObject InPrevWindow, TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		// Null data hides the window and clears the stored reference instead of showing.
		if(InHolyTownBuildingData == null)
		{
			Hide();
			BuildingData = null;

			return;
		}

		BuildingData = InHolyTownBuildingData;
		// StatRefresh must run before Refresh, because Refresh reads BuildingData, Stats and
		// ServerStats. The closing OnClickStat(0) selects the first button's stat.
		StatRefresh();

		Refresh();

		base.Show();
	    RootObject.SetActive(true);
		OnClickStat(0);
	}

	// 윈도우 숨기기
	public override void Hide()
	{
		base.Hide();

		RootObject.SetActive(false);
	}

	public override void OnBack()
	{
		Close();
	}
	
	// 윈도우 복원
	public override void Restore()
	{
		base.Restore();
		
		// 오브젝트 표시
		RootObject.SetActive(true);
		
		// 정보 갱신
		Refresh();
	}



	
	// 창 닫기
	public void Close()
	{
		// 상단바 이벤트를 발생시킴 ⇒ 뒤로가기 버튼 클릭
		TGUITopBar.Instance.OnBackCallback();
	}

	/// <summary>
	/// This is a linear search of the stats table. When no row matches, it falls back to row 0.
	/// </summary>
	private int GetStatIndex(TGEnums.StatTypes InStat)
	{
		for(int i = 0; i < TGHolyTownStatsTable.Instance.m_HolyTownStats.Count; i++)
		{
			if(TGHolyTownStatsTable.Instance.m_HolyTownStats[i].Stat == InStat)
				return i;
		}
		
		return 0;
	}

	private void Refresh()
	{
		TGUtil.GetChild (this.transform, "lblDesc").GetComponent<UILabel> ().text = BuildingData.Table.NameSID;
		TGUtil.GetChild (this.transform, "lblRemainPoint").GetComponent<UILabel> ().text = string.Format(Localization.Get("UIRemainPoint"),BuildingData.Level - TotalStat);
		TGUtil.GetChild (this.transform, "lblCurrentStat").GetComponent<UILabel> ().text = TGUtil.GetStatText (CurSelectedStat);

		// The table's Values list is indexed by the point count, so the current value is only
		// written while the count is inside the list.
		if(this.Stats[CurSelectedIndex] < TGHolyTownStatsTable.Instance.GetHolyTownStat(this.GetStatIndex(CurSelectedStat)).Values.Count)
			TGUtil.GetChild(this.transform,"lbl_NowLvNum").GetComponent<UILabel>().text = TGHolyTownStatsTable.Instance.GetHolyTownStat(this.GetStatIndex(CurSelectedStat)).Values[Stats[CurSelectedIndex]].ToString();

		// This checks whether a next level exists. For example, with 11 Values and 9 points,
		// Values[10] is shown. With 10 points, the next group hides and the label reads "MAX".
		if (Stats[CurSelectedIndex] + 1 < TGHolyTownStatsTable.Instance.GetHolyTownStat(GetStatIndex(CurSelectedStat)).Values.Count) {
			GrpNext.SetActive(true);
			TGUtil.GetChild(this.transform,"lbl_NextLvNum").GetComponent<UILabel>().text = TGHolyTownStatsTable.Instance.GetHolyTownStat(GetStatIndex(CurSelectedStat)).Values[Stats[CurSelectedIndex] + 1].ToString();
		} else {
			GrpNext.SetActive(false);
			TGUtil.GetChild(this.transform,"lbl_NextLvNum").GetComponent<UILabel>().text = "MAX";
		}

		string IconName = string.Empty;

		// Any stat type not listed here leaves the icon name empty.
		if(CurSelectedStat == TGEnums.StatTypes.HP)
			IconName = "UI_HT_icon_1";
		else if(CurSelectedStat == TGEnums.StatTypes.ATK)
			IconName = "UI_HT_icon_2";
		else if(CurSelectedStat == TGEnums.StatTypes.DEF)
			IconName = "UI_HT_icon_3";
		else if(CurSelectedStat == TGEnums.StatTypes.ACT)
			IconName = "UI_HT_icon_4";
		else if(CurSelectedStat == TGEnums.StatTypes.CRIT)
			IconName = "UI_HT_icon_5";
		else if(CurSelectedStat == TGEnums.StatTypes.DPEN)
			IconName = "UI_HT_icon_6";

		TGUtil.GetChild(this.transform, "sprCurStatIcon").GetComponent<UISprite>().spriteName = IconName;

		ButtonStatValueRefresh();

		// Reset is allowed only if some loaded stat is above zero.
		bool canReset = false;
		for(int i = 0; i < ServerStats.Length; i++)
		{
			if(ServerStats[i] > 0)
			{
				canReset = true;
				break;
			}
		}

		btnReset.isEnabled = canReset;

		// Confirm is allowed only when at least one pending stat differs from its loaded value.
		bool canAccept = false;

		for(int i = 0; i < ServerStats.Length; i++)
		{
			if(ServerStats[i] != Stats[i])
			{
				canAccept = true;
				break;
			}
		}

		btnConfirm.isEnabled = canAccept;
	}

	private void ButtonStatValueRefresh()
	{

		string strHP, strAtk, strDef, strAct, strCrit, strDPen;

		// The maximum is Values.Count - 1, because entry 0 corresponds to zero points.
		int nMaxIdxHp = TGHolyTownStatsTable.Instance.GetHolyTownStat(GetStatIndex(TGEnums.StatTypes.HP)).Values.Count - 1;
		strHP = nMaxIdxHp.ToString();
		int nMaxIdxAtk = TGHolyTownStatsTable.Instance.GetHolyTownStat(GetStatIndex(TGEnums.StatTypes.ATK)).Values.Count - 1;
		strAtk = nMaxIdxAtk.ToString();
		int nMaxIdxDef = TGHolyTownStatsTable.Instance.GetHolyTownStat(GetStatIndex(TGEnums.StatTypes.DEF)).Values.Count - 1;
		strDef = nMaxIdxDef.ToString();
		int nMaxIdxAct = TGHolyTownStatsTable.Instance.GetHolyTownStat(GetStatIndex(TGEnums.StatTypes.ACT)).Values.Count - 1;
		strAct = nMaxIdxAct.ToString();
		int nMaxIdxCrit = TGHolyTownStatsTable.Instance.GetHolyTownStat(GetStatIndex(TGEnums.StatTypes.CRIT)).Values.Count - 1;
		strCrit = nMaxIdxCrit.ToString();
		strDPen = (TGHolyTownStatsTable.Instance.GetHolyTownStat(GetStatIndex(TGEnums.StatTypes.DPEN)).Values.Count - 1).ToString();

		// Each label shows "current/max". The current value is prefixed with TGColors.StrPositive
		// when the pending value exceeds the loaded one.
		ButtonsStatValue[0].text = ((Stats[0] <= ServerStats[0]) ? Stats[0].ToString() : (TGColors.StrPositive + Stats[0].ToString())) + "/" + strHP;
		ButtonsStatValue[1].text = ((Stats[1] <= ServerStats[1]) ? Stats[1].ToString() : (TGColors.StrPositive + Stats[1].ToString())) + "/" + strAtk;
		ButtonsStatValue[2].text = ((Stats[2] <= ServerStats[2]) ? Stats[2].ToString() : (TGColors.StrPositive + Stats[2].ToString())) + "/" + strDef;
		ButtonsStatValue[3].text = ((Stats[3] <= ServerStats[3]) ? Stats[3].ToString() : (TGColors.StrPositive + Stats[3].ToString())) + "/" + strAct;
		ButtonsStatValue[4].text = ((Stats[4] <= ServerStats[4]) ? Stats[4].ToString() : (TGColors.StrPositive + Stats[4].ToString())) + "/" + strCrit;
		ButtonsStatValue[5].text = ((Stats[5] <= ServerStats[5]) ? Stats[5].ToString() : (TGColors.StrPositive + Stats[5].ToString())) + "/" + strDPen;


	}

	private void OnClickStat(int InIndex)
	{
		// OnInit reloads Stats from the building data, so switching stats discards points added
		// but not yet sent.
		CurSelectedStat = TGHolyTownManager.AltarStatTypes[InIndex];
		CurSelectedIndex = InIndex;

		OnInit ();
		Refresh ();
	}

	public void OnClickAdd()
	{
		if(TotalStat >= BuildingData.Level)
			return;

		// Adding is capped at Values.Count - 1, the same maximum the button labels show.
		if(Stats[CurSelectedIndex] + 1 >= TGHolyTownStatsTable.Instance.GetHolyTownStat(this.GetStatIndex(CurSelectedStat)).Values.Count)
			return;

		Stats[CurSelectedIndex]++;

		Refresh();
	}

	public void OnClickSub()
	{
		// Points can only be removed down to the loaded value, never below it.
		if(Stats[CurSelectedIndex] <= ServerStats[CurSelectedIndex])
			return;

		Stats[CurSelectedIndex]--;

		Refresh();
	}

	// 선택지 초기화시 - 조각상 수치 불러온 값으로 초기화
	public void OnInit()
	{
		// This uses the same rule as StatRefresh but leaves ServerStats untouched.
		if(BuildingData.RelActions.Count == 1)
		{
			for(int i = 0; i < Stats.Length; i++)
			{
				Stats[i] = (int)BuildingData.RelActions[0].Values[i];
			}
		}
		else
		{
			for(int i = 0; i < Stats.Length; i++)
			{
				Stats[i] = 0;
			}
		}
		
		Refresh ();
	}
	
	public void OnReset()
	{
		// It asks for confirmation with the reset price. After OK it checks the master's gold,
		// shows a message and stops if the gold is short, and otherwise requests the reset.
		TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, TGEconomyconstsTable.Instance.MainConsts.ResetSkillPoint.ResetPrice + " " + Localization.Get("UIMsgHolyTownAltarReset"), TGUIMsg.MsgType.OK_CANCEL, delegate {
			
			if( TGMasterInfos.Instance._MasterGold < TGEconomyconstsTable.Instance.MainConsts.ResetSkillPoint.ResetPrice)
			{
				TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIGoodsNotGold"), TGUIMsg.MsgType.OK);
				return ;
			}			

			TGHolyTownManager.Instance.ReqResetAltar(BuildingData.BuildingID, OnRecvUpdateAltar);			
		});
	}

	public void OnReqUpdateAltar()
	{
		// All six pending values are sent in button order.
		TGHolyTownManager.Instance.ReqUpdateAltar(BuildingData.BuildingID, Stats[0], Stats[1], Stats[2], Stats[3], Stats[4], Stats[5], OnRecvUpdateAltar);
	}

	void OnRecvUpdateAltar(bool success, TGHolyTownManager.HolyTownBuildingData buildingData)
	{
		// Both arrays are reloaded from the stored BuildingData, so the loaded values and the
		// limits follow it after every request.
		StatRefresh();
		Refresh();
	}
}
