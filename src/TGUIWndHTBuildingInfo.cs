/*
 * A popup that shows a building's icon, name, level and description, plus a progress bar updated
 * each frame. Show stores the data, finds the scene building by BuildingID, shows the root, calls
 * Refresh and plays a scale-in animation. Refresh sets the icon, texts and break-up button, and
 * outside a friend's town it restarts UpdateProgress. UpdateProgress shows either construction or
 * upgrade progress from the building component, or production timing chosen by building type.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class TGUIWndHTBuildingInfo : TGWndBase
{
	// 싱글톤 접근용 프로퍼티
	private static WeakReference s_Instance = new WeakReference(null);

	private TGHolyTownManager.HolyTownBuildingData BuildingData = null;

	public GameObject RootObject = null;

	public GameObject TweenObject = null;

	private UILabel lblPogress;
	private UISprite spProgress;
	private GameObject ActionInfo = null;
	private TGHolyTownBuilding building = null;

	private UIButton btnBreakup = null;

	/// <summary>
	/// 사원 건설/개수 시 표시되는 안내 메시지 라벨.
	/// </summary>
	private UILabel LblTempleMsg = null;

	// 인스턴스 참조 프로퍼티
	public static TGUIWndHTBuildingInfo Instance
	{
		get { return (TGUIWndHTBuildingInfo)s_Instance.Target; }
	}
	
	// 오브젝트 활성화 전 인스턴스 생성
	void Awake()
	{
		s_Instance.Target = this;

		IsPopup = true;
		RootObject = TGUtil.GetChild(this.transform, "root");
		TweenObject = TGUtil.GetChild(this.transform, "TweenRoot");
		lblPogress = TGUtil.GetChild(this.transform, "lbl_Content").GetComponent<UILabel>();
		spProgress = TGUtil.GetChild(this.transform, "sprProgress").GetComponent<UISprite>();

		ActionInfo = TGUtil.GetChild(this.transform, "ActionInfo").gameObject;
		ActionInfo.SetActive(false);

		LblTempleMsg = TGUtil.GetChild(this.transform, "lblDesc_god").GetComponent<UILabel>();

		btnBreakup = TGUtil.GetChild(this.transform, "btn_Breakup").GetComponent<UIButton>();
		// The break-up action runs only when the shown town is not a friend's town.
		EventDelegate.Set(btnBreakup.onClick, () =>
		{
			if(!TGHolyTownManager.Instance.IsFriendTown())
			{
				TGHolyTownUI.Instance.OnBreakUp();
			}
		});
	}
	
	// 윈도우 표시
	public void Show(GameObject InPrevWindow, TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		if(InHolyTownBuildingData == null)
		{
			Hide();
			BuildingData = null;
			
			return;
		}

		// 사원 건설/개수 시에 메세지 보이게 하기 위한 부분.
		if(InHolyTownBuildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Reverence)
		{
			LblTempleMsg.gameObject.SetActive(true);
		}
		else
		{
			LblTempleMsg.gameObject.SetActive(false);
		}

		BuildingData = InHolyTownBuildingData;
		// The scene object for this building provides the progress text and fill value used while
		// it is constructing or upgrading.
		building = TGHolyTownSystem.Instance.BuildingDatas[BuildingData.BuildingID].GetComponent<TGHolyTownBuilding>();

		base.Show();

		RootObject.SetActive(true);

		Refresh();

		// 팝업 애니메이션
		base.StopCoroutine("PopupAni");
		base.StartCoroutine("PopupAni");
	}

	public IEnumerator PopupAni()
	{
		// The window starts flattened vertically and scales to full size over 0.2 seconds. With
		// ignoreTimeScale set to false, it follows Time.timeScale.
		TweenObject.transform.localScale = new Vector3(1f, 0f, 1f);
		
		UITweener Tween = TweenScale.Begin(TweenObject, 0.2f, Vector3.one);
		Tween.ignoreTimeScale = false;
		Tween.method = UITweener.Method.EaseInOut;

		yield return TGUtil.GetWaitForSeconds (0.2f);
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

	private void Refresh()
	{
		// The town hall icon depends on level: num = Level/5, capped at 5, and a suffix "_{num+1}"
		// is added when num > 0. For example, level 12 gives "_3", level 4 gives no suffix, and
		// level 30 gives "_6".
		if(BuildingData.Table.Index == TGHolytownconstTable.Instance.MainConsts.TownHallIndex)
		{
			const int gap = 5;
			int num = BuildingData.Level / gap;
			if(num > 5)
				num = 5;
			
			string pm = (num == 0) ? string.Empty : string.Format("_{0}", num + 1);
			string image = string.Format("{0}{1}", BuildingData.Table.Icon, pm);
			
			TGUtil.GetChild(this.transform, "sprIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetHTIconTexture(image);
		}
		else
		{
			TGUtil.GetChild(this.transform, "sprIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetHTIconTexture(BuildingData.Table.Icon);
		}

		// The level reads "MAX" once it reaches the table's BuildingMaxLv.
		TGUtil.GetChild(this.transform, "lblName").GetComponent<UILabel>().text = Localization.Get(BuildingData.Table.NameSID) +" Lv." + (BuildingData.Level >= BuildingData.Table.BuildingMaxLv ? "MAX" : BuildingData.Level.ToString());
		TGUtil.GetChild(this.transform, "lblDesc").GetComponent<UILabel>().text = BuildingData.Table.BuildingDesc;

		// && binds tighter than ||. The button hides for a town hall that is neither constructing
		// nor upgrading, or for any building in a friend's town.
		if ( (BuildingData.Table.Index == TGHolytownconstTable.Instance.MainConsts.TownHallIndex)
		    && ((BuildingData.NowConstructing || BuildingData.NowUpgrading) == false)
		    || TGHolyTownManager.Instance.IsFriendTown())
		{
			btnBreakup.gameObject.SetActive(false);
		}
		else
		{
			btnBreakup.gameObject.SetActive(true);
		}


		if(!TGHolyTownManager.Instance.IsFriendTown())
		{
			// The coroutine is stopped before starting, so only one progress loop runs for this
			// window.
			StopCoroutine("UpdateProgress");
			StartCoroutine("UpdateProgress");
		}
	}


	private IEnumerator UpdateProgress()
	{
		// This runs once per frame until a branch breaks out.
		while(true)
		{
			if (BuildingData.NowConstructing || BuildingData.NowUpgrading) {
				lblPogress.text = building.BuildingInfoProgressText;
				spProgress.fillAmount = building.BuildingInfoProgressValue;

				// The info block is toggled only when its visibility must change, shown while the
				// building gives non-empty progress text.
				if(ActionInfo.activeSelf != (string.IsNullOrEmpty (building.BuildingInfoProgressText) == false))
				{
					ActionInfo.SetActive(string.IsNullOrEmpty (building.BuildingInfoProgressText) == false);
				}

				// 공사 완료 시 팝업 UI를 갱신하도록 적용
				if( spProgress.fillAmount >= 1.0f )
				{
					yield return null;
					Refresh();
					break;
				}
			} else {
				// The cycle length in hours is 1/(ProductionPerHour + LevelBonus*(Level-1)). For
				// example, a rate of 2, a bonus of 1 and level 3 give 4 per hour, a 15-minute
				// cycle. The fill is the time elapsed since ActionTime divided by that cycle.
				if(BuildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Gacha || BuildingData.Table.Index == 203)
				{
					TimeSpan totaltime = TimeSpan.FromHours(1f / (BuildingData.Table.Production.ProductionPerHour + BuildingData.Table.Production.LevelBonus * (BuildingData.Level - 1)));
					TimeSpan processedTime = TGUtil.CurTime() - BuildingData.ActionTime;
					
					if((totaltime - processedTime).Ticks > 0L)
					{
						lblPogress.text = TGGlobal.GetRemainTime(totaltime - processedTime);
					}
					else
					{
						lblPogress.text = "UIUsable";
					}
					
					spProgress.fillAmount = (float)processedTime.Ticks / (float)totaltime.Ticks;
				}
				else if(BuildingData.Table.Index == TGHolytownconstTable.Instance.MainConsts.HolyTowerIndex)
				{
					// The tower uses the base rate without the level bonus, and takes its
					// remaining time from the manager. The fill is (total - remaining)/total.
					TimeSpan totaltime = TimeSpan.FromHours(1f / BuildingData.Table.Production.ProductionPerHour);
					TimeSpan remainTime = TGHolyTownManager.Instance.GetRemainHolyTowerTime();
					
					if(remainTime.Ticks > 0L)
					{
						lblPogress.text = TGGlobal.GetRemainTime(remainTime);
					}
					else
					{
						lblPogress.text = "UIUsable";
					}
					
					spProgress.fillAmount = (float)(totaltime.Ticks - remainTime.Ticks) / (float)totaltime.Ticks;
				}
				else if(BuildingData.Table.BuildingType == TGEnums.HolyTownBuildingType.Resources)
				{
					
					int PType = BuildingData.Table.Production.ProductionType;
					
					if(PType != (int)TGEnums.ResourceType.Invalid
					   && PType !=(int)TGEnums.ResourceType.Concert
					   && PType !=9001) //돈에 대한 상수가 없습니다.
					{
						float prodcnt = TGHolyTownBuilding.GetResourcesProductionCount(BuildingData);
						// The cap is the hourly rate times MaxTime/60. For example, a rate of 10,
						// a bonus of 2 and level 3 give 14 per hour, and a MaxTime of 120 gives a
						// cap of 28. The produced count is clamped to it.
						float prodMaxcnt = (BuildingData.Table.Production.ProductionPerHour + BuildingData.Table.Production.LevelBonus * (BuildingData.Level - 1)) * (BuildingData.Table.Production.MaxTime / 60f);
						
						if(prodcnt > prodMaxcnt)
							prodcnt = prodMaxcnt;
						
						lblPogress.text = ((int)prodcnt).ToString() + " / " + prodMaxcnt;
						
						spProgress.fillAmount = prodcnt / prodMaxcnt;
					}
					else
					{
						// For the excluded production types, the timed cycle formula is used
						// instead of a count.
						TimeSpan totaltime = TimeSpan.FromHours(1f / (BuildingData.Table.Production.ProductionPerHour + BuildingData.Table.Production.LevelBonus * (BuildingData.Level - 1)));

						TimeSpan ProgressTime = TGUtil.CurTime() - BuildingData.ActionTime;						
						float amount = (float)ProgressTime.Ticks / (float)totaltime.Ticks;
						string remaintext = TGGlobal.GetRemainTime(totaltime - ProgressTime);
						
						lblPogress.text = remaintext;
						spProgress.fillAmount = amount;
					}
					
					ActionInfo.SetActive( true );
				}
				else
				{
					// Other buildings have no progress to show, so the info is hidden and the loop
					// ends.
					ActionInfo.SetActive( false );
					break;
				}
			}
				
			yield return null;
		}
	}
}
