/*
 * Drives one town building's on-screen state: tap handling, collect bubbles, progress bars and the
 * hero characters placed at it. ResetState measures the building, gives its colliders tap and drag
 * components and, during construction or upgrade, starts UpdateProgress. ResetActionState instead
 * starts, for an idle building, the coroutines that match its type or function: resource
 * collection, holy tower, gacha, training, forge or temple. Most coroutines are stopped and
 * started by name so a restart replaces the running one, and each bar loops every frame while its
 * widget exists, moving it over the building and mirroring its values into
 * BuildingInfoProgressValue and BuildingInfoProgressText. Completion buttons send requests through
 * TGHolyTownManager, and the reply handlers store the returned data, play OnBuildingEffect and
 * call ResetState or ResetActionState again. In a friend's town neither reset method starts any
 * coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TGHolyTownBuilding : MonoBehaviour
{
	/// <summary>
	/// Record for this building. Most coroutines read its Table, Level, ActionTime and RelActions
	/// every frame, so replacing the object changes what the next frame shows. While it is null,
	/// ResetState starts no bar and ResetActionState returns at once.
	/// </summary>
	[NonSerialized]
	[HideInInspector]
	public TGHolyTownManager.HolyTownBuildingData HolyTownBuildingData = null;

	/// <summary>
	/// Construction/upgrade bar owned by UpdateProgress, whose loop runs only while this holds a
	/// live object; destroying it, as the completion callbacks do, ends that loop.
	/// </summary>
	[NonSerialized]
	[HideInInspector]
	public GameObject ProgressUI = null;
	
	/// <summary>
	/// Widget shared by every action-progress coroutine and by UpdateProgress: each of them
	/// destroys the current one before creating its own, so at most one action bar is shown per
	/// building.
	/// </summary>
	[NonSerialized]
	[HideInInspector]
	public GameObject ActionProgressUI = null;

	/// <summary>
	/// Collect bubble for resource buildings. ResourcesAction creates one only while this is null,
	/// so clearing it after destroying the bubble is what lets a new one appear.
	/// </summary>
	[NonSerialized]
	[HideInInspector]
	public GameObject PResourceUI = null;	

	/// <summary>
	/// Latest remaining-time text and gauge fill, copied from whichever bar updated last so other
	/// UI can read them without touching the widgets; both go back to empty and 0 when a bar
	/// switches to its complete state.
	/// </summary>
	public string BuildingInfoProgressText = string.Empty;
	
	public float BuildingInfoProgressValue = 0f;
	
	/// <summary>
	/// Union of the child mesh renderer bounds, computed by ResetState; only its height is used, to
	/// lift the resource bubble above the building.
	/// </summary>
	private Bounds BuildingBounds = new Bounds();
	
	/// <summary>
	/// Cached once in Start, so colliders added to children later are not toggled by StartTapAni.
	/// </summary>
	private Collider[] Colliders = null;
	
	/// <summary>
	/// Rest scale and position handed to TGUtil.ObjectTapAni; scale is captured once in Start,
	/// position again at every tap.
	/// </summary>
	private Vector3 oriScale = Vector3.one;
	private Vector3 oriPos = Vector3.one;

	private bool isForceContinue = false;
	/// <summary>
	/// Seconds counted up by ResourcesAction since the last collect animation ended. It starts at
	/// 30 so the first bubble can appear at once; OnRecvGatherResource resets it to 0, so the next
	/// bubble waits at least 30 seconds even when resources are ready.
	/// </summary>
	private float ResourcesActionProcess = 0f;

	public void Start()
	{
		Colliders = GetComponentsInChildren<Collider>();
		oriScale = transform.localScale;
		oriPos = transform.localPosition;
		
		Animation anim = GetComponent<Animation>();
		
		if(anim != null && anim.clip != null)
		{
			AnimationState aniState = anim[anim.clip.name];
			// Starting the idle clip at a random point within the first 90% of its length keeps
			// identical buildings from animating in step; with a 10 s clip the start lands between
			// 0 and 9 s.
			aniState.time = UnityEngine.Random.Range(0f, aniState.length * 0.9f);
		}
	}

	/// <summary>
	/// The widgets are made through TGHolyTownUI and placed in screen space each frame, so they are
	/// destroyed here to keep them from staying on screen after the building is gone.
	/// </summary>
	public void OnDestroy()
	{
		HolyTownBuildingData = null;
		Colliders = null;
		
		if(ProgressUI)
		{
			GameObject.Destroy(ProgressUI);
		}		
		
		if(PResourceUI)
		{
			GameObject.Destroy(PResourceUI);
		}

		if(ActionProgressUI)
		{
			GameObject.Destroy(ActionProgressUI);
		}
	}
	
	/// <summary>
	/// Rebuilds the tap setup and the construction bar. It can be called repeatedly because
	/// components are only added when missing and the progress coroutine is stopped before being
	/// restarted.
	/// </summary>
	public void ResetState()
	{
		Renderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		BuildingBounds = new Bounds();
		
		for(int i = 0; i < renderers.Length; ++i)
		{
			BuildingBounds.Encapsulate(renderers[i].bounds);
		}
		
		// Every child collider gets camera-drag and tap components if it lacks them, so repeated
		// calls never stack duplicates; the tap component is set to send OnClicked to this
		// building on tap.
		Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
		
		for(int i = 0; i < colliders.Length; ++i)
		{
			if(!colliders[i].GetComponent<TGDragCameraObject>())
			{
				colliders[i].gameObject.AddComponent<TGDragCameraObject>();
			}
			
			if(!colliders[i].GetComponent<TGTouchMessage>())
			{
				TGTouchMessage touchComp = colliders[i].gameObject.AddComponent<TGTouchMessage>();
				
				touchComp.target = gameObject;
				touchComp.trigger = TGTouchMessage.Trigger.OnTap;
				
				touchComp.TabNodeRadius = 1f;
				touchComp.functionName = "OnClicked";
			}
		}
		
		// In a friend's town the colliders are still prepared, so buildings can be tapped, but no
		// progress bar is started.
		if (TGHolyTownManager.Instance.IsFriendTown ())
			return;
		
		if(HolyTownBuildingData != null)
		{
			// Construction and upgrade both restart UpdateProgress; stopping it by name first
			// makes sure only one instance runs. An idle building instead loses its construction
			// bar.
			if(HolyTownBuildingData.NowConstructing)
			{
				StopCoroutine("UpdateProgress");
				StartCoroutine("UpdateProgress");
			}
			else if(HolyTownBuildingData.NowUpgrading)
			{
				StopCoroutine("UpdateProgress");
				StartCoroutine("UpdateProgress");
			}
			else
			{
				StopCoroutine("UpdateProgress");
				Destroy (ProgressUI);
			}
		}
	}

	/// <summary>
	/// Starts the idle-time coroutines, chosen by BuildingType first and FunctionSelect second.
	/// Each is stopped by name before being started, so calling this again restarts rather than
	/// duplicates them. Attribute and Raid buildings, and None buildings other than the holy tower,
	/// start nothing.
	/// </summary>
	public void ResetActionState()
	{
		if (TGHolyTownManager.Instance.IsFriendTown ())
			return;
		
		if (HolyTownBuildingData == null)
			return;		
		
		// While a build or upgrade runs, UpdateProgress owns the display, so no action coroutine
		// is started.
		if(HolyTownBuildingData.NowConstructing || HolyTownBuildingData.NowUpgrading)
		{
			return;
		}
		
		
		if(HolyTownBuildingData.Table.BuildingType == TGEnums.HolyTownBuildingType.Resources)
		{
			StopCoroutine("ResourcesAction");
			StartCoroutine("ResourcesAction");	
			
			// Index 203 also gets the timed SpecialMineProgress bar besides the bubble from
			// ResourcesAction.
			if(HolyTownBuildingData.Table.Index == 203)
			{
				StopCoroutine("SpecialMineProgress");
				StartCoroutine("SpecialMineProgress");
			}
			
		}	
		
		else
		{
			switch (HolyTownBuildingData.Table.FunctionSelect)
			{				
			case TGEnums.HolyTownFunctionSelect.None:
				if(HolyTownBuildingData.Table.Index == TGHolytownconstTable.Instance.MainConsts.HolyTowerIndex)
				{
					StopCoroutine("HolyTowerAction");
					StartCoroutine("HolyTowerAction");				

					StopCoroutine("HolyTowerActionProgress");
					StartCoroutine("HolyTowerActionProgress");
				}
					
				break;
				
			case TGEnums.HolyTownFunctionSelect.Gacha:			
					StopCoroutine("GachaActionProgress");
					StartCoroutine("GachaActionProgress");

				break;
				
			case TGEnums.HolyTownFunctionSelect.Attribute:				
				
				break;
				
			case TGEnums.HolyTownFunctionSelect.Training:				
					StopCoroutine("TrainingAction");
					StartCoroutine("TrainingAction");
					
					StopCoroutine("TrainingActionProgress");
	                StartCoroutine("TrainingActionProgress");
				break;
				
			case TGEnums.HolyTownFunctionSelect.Forge:
					StopCoroutine("ForgeActionProgress");
					StartCoroutine("ForgeActionProgress");
				
				break;
				
			case TGEnums.HolyTownFunctionSelect.Raid:		

				break;
				
			case TGEnums.HolyTownFunctionSelect.Reverence:
				StopCoroutine("ResetTemple");
				StartCoroutine("ResetTemple");
				break;
				
			}
		}
	}
	
	/// <summary>
	/// Loops every frame until stopped, deciding whether the collect bubble should exist and
	/// keeping it positioned. A bubble is removed when no whole unit has been produced, unless its
	/// completion sprite is showing, and is created when at least one unit is ready, 30 seconds
	/// have passed since the last collect, no build or upgrade runs and the table defines a
	/// production item (type not -1).
	/// </summary>
	private IEnumerator ResourcesAction()
	{
		ResourcesActionProcess = 30f;
		while (true)
		{
			// The float count is truncated, so 0.9 produced units counts as 0 and shows no bubble.
			int count = (int)GetResourcesProductionCount(HolyTownBuildingData);
			ResourcesActionProcess += Time.deltaTime;
			if (HolyTownBuildingData == null || count < 1)
			{
				if (PResourceUI)
				{
					GameObject CompleteRoot = TGUtil.GetChild(PResourceUI.transform, "CompleteSpr");
					// A visible completion sprite means OnRecvGatherResource is playing the
					// collect animation, which destroys the bubble itself when it ends.
					if (CompleteRoot.activeSelf == false)
					{
						Destroy(PResourceUI);
						PResourceUI = null;
					}
				}				
			}
			else if (PResourceUI == null && ResourcesActionProcess >= 30f && !HolyTownBuildingData.NowConstructing && !HolyTownBuildingData.NowUpgrading && HolyTownBuildingData.Table.Production.ProductionType != -1)
			{				
				PResourceUI = TGHolyTownUI.Instance.CreateProductionResourceUI();

				UITexture CompleteRoot = TGUtil.GetChild(PResourceUI.transform, "CompleteSpr").GetComponent<UITexture>();
				CompleteRoot.gameObject.SetActive(false);

				// Index 202 checks material storage first: when the stored count is at or above
				// MaterialStorageExceed, the gather request is parked as the manager's resource
				// callback and the storage-extension window opens instead; otherwise, and for
				// every other index, the request is sent at once.
				EventDelegate.Set(PResourceUI.GetComponentInChildren<UIButton>().onClick, () => 
				{		
					if(HolyTownBuildingData.Table.Index == 202)
					{
						if (TGMasterInfos.Instance.MaterialStorageExceed <= TGBagage.Instance.GetMaterialItemCount())
						{
							TGHolyTownManager.Instance.SetResourceCallback(()=>{
								TGHolyTownManager.Instance.ReqGatherResource(HolyTownBuildingData.BuildingID, OnRecvGatherResource);
							});
							TGWndOpenHelper.Instance.ShowExtendWnd(null, "UIExtendMaterialTown", 3);
						}
						else
						{
							TGHolyTownManager.Instance.ReqGatherResource(HolyTownBuildingData.BuildingID, OnRecvGatherResource);
						}		
					}
					else
					{
						TGHolyTownManager.Instance.ReqGatherResource(HolyTownBuildingData.BuildingID, OnRecvGatherResource);
					}
				});
				
				TGUtil.GetChild(PResourceUI.transform, "Img").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(HolyTownBuildingData.Table.Production.ProductionType).Icon);
				CompleteRoot.mainTexture = TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(HolyTownBuildingData.Table.Production.ProductionType).Icon);
			}
			
			if (PResourceUI)
			{
				// Placed at the screen position of the building's pivot raised by the full bounds
				// height, recomputed each frame so it follows camera moves.
				PResourceUI.transform.localPosition = TGUtil.GetPosInScreen(this.transform.position + Vector3.up * BuildingBounds.size.y);
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Handles the gather reply. On success with a bubble on screen, production types 1, 3, 4 and
	/// 9001 turn the bubble into a floating amount: the button hides, the count is shown, and fade,
	/// scale and rise tweens run. When the 1.1 s rise ends the bubble is destroyed and the
	/// 30-second bubble timer restarts. With no bubble or no items, the item window is shown
	/// instead when the table has a loot id. A failed reply changes nothing.
	/// </summary>
	private void OnRecvGatherResource(bool success, TGHolyTownManager.HolyTownBuildingData buildingData, Dictionary<int, int> InGetItems)
	{
		if(success)
		{
			Dictionary<int, int>.Enumerator items = InGetItems.GetEnumerator();
			if(items.MoveNext() && PResourceUI)
			{
				GameObject btn, completeRoot;
				
				switch(buildingData.Table.Production.ProductionType)
				{
				case 1:
				case 3:
				case 4:
				case 9001:
					btn = TGUtil.GetChild(PResourceUI.transform, "btn_ResourceGet");
					completeRoot = TGUtil.GetChild(PResourceUI.transform, "CompleteSpr");
					
					btn.SetActive(false);
					completeRoot.SetActive(true);

					// Only the first dictionary entry is displayed, even if several items were
					// gathered.
					completeRoot.GetComponentInChildren<UILabel>().text = items.Current.Value.ToString();
					TweenAlpha.Begin(completeRoot, 1f, 0f).method = UITweener.Method.EaseInOut;
					TweenScale.Begin(completeRoot, 1f, Vector3.one * 1.3f).method = UITweener.Method.BounceIn;
					EventDelegate.Set(TweenPosition.Begin(completeRoot, 1.1f, Vector3.up * 45f).onFinished, () =>
					{			
						Destroy(PResourceUI);
						PResourceUI = null;
						ResourcesActionProcess = 0f;
					});
					break;
				}									
			}
			else
			{
				if (buildingData.Table.Production.ProductionLoot != -1)
				{
					StartCoroutine(TGWndOpenHelper.Instance.ShowGetItems(InGetItems, "UITextGetItem"));
				}
			}
		}
	}
	
	/// <summary>
	/// Units produced since ActionTime. The hourly rate is ProductionPerHour plus LevelBonus for
	/// each level above 1, and elapsed time is capped at MaxTime minutes. Example: rate 60, bonus
	/// 10, level 3 gives 80 per hour; 45 minutes elapsed with MaxTime 30 caps at 1800 s, so 1800 ×
	/// 80 / 3600 = 40. A clock earlier than ActionTime would give a negative value, which Math.Max
	/// turns into 0.
	/// </summary>
	public static float GetResourcesProductionCount(TGHolyTownManager.HolyTownBuildingData BDdata)
	{
		TimeSpan BuildingTime = TGUtil.CurTime() - BDdata.ActionTime;
		float ProdcutionTime = BDdata.Table.Production.ProductionPerHour + (((float)BDdata.Level - 1) * BDdata.Table.Production.LevelBonus);
		float ProdcutionMaxTime = BDdata.Table.Production.MaxTime * 60f;
		float ProdcutionCurTime = (float)BuildingTime.TotalSeconds;

		if (ProdcutionCurTime > ProdcutionMaxTime)
		{
			ProdcutionCurTime = ProdcutionMaxTime;
		}
		float ProductionCnt = (ProdcutionCurTime * ProdcutionTime / 3600f);
		
		return Math.Max(0, ProductionCnt);
	}
	
	/// <summary>
	/// True only when elapsed time strictly exceeds MaxTime minutes; at exactly the cap it is still
	/// false. The production rate plays no part in the test.
	/// </summary>
	public static bool GetResourcesProductionCheckMAX(TGHolyTownManager.HolyTownBuildingData BDdata)
	{
		bool check = false;
		TimeSpan BuildingTime = TGUtil.CurTime() - BDdata.ActionTime;
		float ProdcutionTime = BDdata.Table.Production.ProductionPerHour + (((float)BDdata.Level - 1) * BDdata.Table.Production.LevelBonus);
		float ProdcutionMaxTime = BDdata.Table.Production.MaxTime * 60f;
		float ProdcutionCurTime = (float)BuildingTime.TotalSeconds;

		if (ProdcutionCurTime > ProdcutionMaxTime)
		{
			check = true;
		}
		return check;
	}

	/// <summary>
	/// One-shot: reads the remaining holy tower time once and shows the charge and glow effects
	/// only when none is left (zero or negative ticks). The effects are not updated again until
	/// ResetActionState restarts it.
	/// </summary>
	private IEnumerator HolyTowerAction()
	{
		GameObject charge = TGUtil.GetChild(this.transform, "EFF_Charge");
		GameObject effect1 = TGUtil.GetChild(this.transform, "Glow_Effect");
		GameObject effect2 = TGUtil.GetChild(this.transform, "Glow_Effect_01");

		if(TGHolyTownManager.Instance.GetRemainHolyTowerTime().Ticks > 0)
		{
			charge.SetActive(false);
			effect1.SetActive(false);
			effect2.SetActive(false);
		}
		else
		{
			charge.SetActive(true);
			effect1.SetActive(true);
			effect2.SetActive(true);
		}

		yield return null;
	}

	/// <summary>
	/// Bar for the holy tower's cycle. Total is one production period, 1 / ProductionPerHour hours,
	/// so ProductionPerHour must be positive for FromHours to accept it. The bar fills as remaining
	/// time shrinks: with 4 per hour the period is 15 minutes, and 5 minutes remaining gives (15 −
	/// 5) / 15 ≈ 0.67. Its complete button opens the holy tower window.
	/// </summary>
	private IEnumerator HolyTowerActionProgress()
	{
		if (ActionProgressUI)
		{
			GameObject.Destroy(ActionProgressUI);
			ActionProgressUI = null;
		}
		ActionProgressUI = TGHolyTownUI.Instance.CreateProgressUI();
		GameObject ProgressRoot = TGUtil.GetChild(ActionProgressUI.transform, "progress");
		GameObject CompleteRoot = TGUtil.GetChild(ActionProgressUI.transform, "Noti_Complete");			
		float processTime = 0.1f;			

		UISprite guage = TGUtil.GetChild(ActionProgressUI.transform, "sprGuage").GetComponent<UISprite>();
		UILabel RemainTime = TGUtil.GetChild(ActionProgressUI.transform, "lblRemainTime").GetComponent<UILabel>();

		EventDelegate.Set(CompleteRoot.GetComponent<UIButton>().onClick, () =>
		{
			TGWndOpenHelper.Instance.ShowHTHolyTower(HolyTownBuildingData);
		});
		
		
		while(ActionProgressUI)
		{
			ActionProgressUI.transform.localPosition = TGUtil.GetPosInScreen(this.transform.position);

			TimeSpan totaltime = TimeSpan.FromHours(1f / HolyTownBuildingData.Table.Production.ProductionPerHour);
			TimeSpan ProgressTime = TGHolyTownManager.Instance.GetRemainHolyTowerTime();
			float amount = (float)(totaltime.Ticks - ProgressTime.Ticks) / (float)totaltime.Ticks;
			string remaintext = TGGlobal.GetRemainTime(ProgressTime);
			CommonActionProgress(totaltime, ProgressTime, processTime, ProgressRoot, CompleteRoot, guage, RemainTime, amount, remaintext);
			
			yield return null;
		}
	}

	/// <summary>
	/// Gacha bar: elapsed time since ActionTime over one period at the level-adjusted rate. With 2
	/// per hour the period is 30 minutes; 12 minutes elapsed gives 0.4 and shows 18 minutes
	/// remaining. The complete button asks for confirmation and, on OK, sends the gacha request
	/// without a reply handler.
	/// </summary>
	private IEnumerator GachaActionProgress()
	{
		if (ActionProgressUI)
		{
			GameObject.Destroy(ActionProgressUI);
			ActionProgressUI = null;
		}
		ActionProgressUI = TGHolyTownUI.Instance.CreateProgressUI();
		
		GameObject ProgressRoot = TGUtil.GetChild(ActionProgressUI.transform, "progress");
		GameObject CompleteRoot = TGUtil.GetChild(ActionProgressUI.transform, "Noti_Complete");			
		float processTime = 0.1f;			
		
		UISprite guage = TGUtil.GetChild(ActionProgressUI.transform, "sprGuage").GetComponent<UISprite>();
		UILabel RemainTime = TGUtil.GetChild(ActionProgressUI.transform, "lblRemainTime").GetComponent<UILabel>();
		
		EventDelegate.Set(CompleteRoot.GetComponent<UIButton>().onClick, () =>
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIUseMecenaryCamp", TGUIMsg.MsgType.OK_CANCEL, () => 
			{
				TGHolyTownManager.Instance.ReqMercenaryCampGacha(HolyTownBuildingData.BuildingID, null);
			}, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
		});

		while(ActionProgressUI)
		{
			ActionProgressUI.transform.localPosition = TGUtil.GetPosInScreen(this.transform.position);
			
			TimeSpan totaltime = TimeSpan.FromHours(1f / (HolyTownBuildingData.Table.Production.ProductionPerHour + (HolyTownBuildingData.Table.Production.LevelBonus * (HolyTownBuildingData.Level - 1))));
			TimeSpan ProgressTime = TGUtil.CurTime() - HolyTownBuildingData.ActionTime;
			float amount = (float)ProgressTime.Ticks / (float)totaltime.Ticks;
			string remaintext = TGGlobal.GetRemainTime(totaltime - ProgressTime);
			CommonActionProgress(totaltime, ProgressTime, processTime, ProgressRoot, CompleteRoot, guage, RemainTime, amount, remaintext);
			
			yield return null;
		}
	}

	/// <summary>
	/// Same timing as GachaActionProgress, but its complete button gathers resources; the storage
	/// check mirrors the one on the resource bubble, and the index test leaves the button idle for
	/// any building other than 203.
	/// </summary>
	IEnumerator SpecialMineProgress()
	{
		if (ActionProgressUI)
		{
			GameObject.Destroy(ActionProgressUI);
			ActionProgressUI = null;
		}
		ActionProgressUI = TGHolyTownUI.Instance.CreateProgressUI();
		
		GameObject ProgressRoot = TGUtil.GetChild(ActionProgressUI.transform, "progress");
		GameObject CompleteRoot = TGUtil.GetChild(ActionProgressUI.transform, "Noti_Complete");			
		float processTime = 0.1f;			
		
		UISprite guage = TGUtil.GetChild(ActionProgressUI.transform, "sprGuage").GetComponent<UISprite>();
		UILabel RemainTime = TGUtil.GetChild(ActionProgressUI.transform, "lblRemainTime").GetComponent<UILabel>();
		
		EventDelegate.Set(CompleteRoot.GetComponent<UIButton>().onClick, () =>
		                  {
			if(HolyTownBuildingData.Table.Index == 203)
			{
				if (TGMasterInfos.Instance.MaterialStorageExceed <= TGBagage.Instance.GetMaterialItemCount())
				{
					TGHolyTownManager.Instance.SetResourceCallback(()=>{
						TGHolyTownManager.Instance.ReqGatherResource(HolyTownBuildingData.BuildingID, OnRecvGatherResource);
					});
					
					TGWndOpenHelper.Instance.ShowExtendWnd(null, "UIExtendMaterialTown", 3);
				}
				else
				{
					TGHolyTownManager.Instance.ReqGatherResource(HolyTownBuildingData.BuildingID, OnRecvGatherResource);
				}
			}
		});

		
		while(ActionProgressUI)
		{
			ActionProgressUI.transform.localPosition = TGUtil.GetPosInScreen(this.transform.position);
			
			TimeSpan totaltime = TimeSpan.FromHours(1f / (HolyTownBuildingData.Table.Production.ProductionPerHour + (HolyTownBuildingData.Table.Production.LevelBonus * (HolyTownBuildingData.Level - 1))));
			TimeSpan ProgressTime = TGUtil.CurTime() - HolyTownBuildingData.ActionTime;
			float amount = (float)ProgressTime.Ticks / (float)totaltime.Ticks;
			string remaintext = TGGlobal.GetRemainTime(totaltime - ProgressTime);
			CommonActionProgress(totaltime, ProgressTime, processTime, ProgressRoot, CompleteRoot, guage, RemainTime, amount, remaintext);
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Variant bar for resource buildings. For count-based production types (anything except -1, 4
	/// and 9001) it shows produced / capacity, where capacity is the hourly rate times MaxTime / 60
	/// hours: rate 80 with MaxTime 30 gives 40, so 25 produced reads 25 / 40 and fills 0.625. Other
	/// types show a timed bar for one production period, as the gacha bar does.
	/// </summary>
	private IEnumerator ResourcesActionProgress()
	{
		if (ActionProgressUI)
		{
			GameObject.Destroy(ActionProgressUI);
			ActionProgressUI = null;
		}
		ActionProgressUI = TGHolyTownUI.Instance.CreateProgressUI();
		GameObject ProgressRoot = TGUtil.GetChild(ActionProgressUI.transform, "progress");
		GameObject CompleteRoot = TGUtil.GetChild(ActionProgressUI.transform, "Noti_Complete");			
		
		UISprite guage = TGUtil.GetChild(ActionProgressUI.transform, "sprGuage").GetComponent<UISprite>();
		UILabel RemainTime = TGUtil.GetChild(ActionProgressUI.transform, "lblRemainTime").GetComponent<UILabel>();

		EventDelegate.Set(CompleteRoot.GetComponent<UIButton>().onClick, () =>
		{
			TGHolyTownManager.Instance.ReqGatherResource(HolyTownBuildingData.BuildingID, OnRecvGatherResource);
		});

		while(ActionProgressUI)
		{
			ActionProgressUI.transform.localPosition = TGUtil.GetPosInScreen(this.transform.position);
			int PType = HolyTownBuildingData.Table.Production.ProductionType;
			if(PType != -1 && PType != 4 && PType != 9001)
			{
				float prodcnt = GetResourcesProductionCount(HolyTownBuildingData);
				float prodMaxcnt = ((HolyTownBuildingData.Table.Production.ProductionPerHour + HolyTownBuildingData.Table.Production.LevelBonus * (HolyTownBuildingData.Level - 1)) * (HolyTownBuildingData.Table.Production.MaxTime / 60f));
				RemainTime.text = ((int)prodcnt).ToString() + " / " + prodMaxcnt;
				guage.fillAmount = prodcnt / prodMaxcnt;
			}
			else
			{
				TimeSpan totaltime = TimeSpan.FromHours(1f / (HolyTownBuildingData.Table.Production.ProductionPerHour + HolyTownBuildingData.Table.Production.LevelBonus * (HolyTownBuildingData.Level - 1)));
				TimeSpan ProgressTime = TGUtil.CurTime() - HolyTownBuildingData.ActionTime;
				float amount = (float)ProgressTime.Ticks / (float)totaltime.Ticks;
				string remaintext = TGGlobal.GetRemainTime(totaltime - ProgressTime);
				
				RemainTime.text = remaintext;
				guage.fillAmount = amount;
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Shared per-frame update for the holy tower, gacha and special mine bars. Zero ProgressTime
	/// ticks counts as complete: the bar hides, the mirrored info values clear and true is
	/// returned. Otherwise the bar is shown and, while amount is below 1, the gauge, label and
	/// mirrored info take the new values; at amount 1 or more the complete button replaces the bar.
	/// For the holy tower ProgressTime is the remaining time, so reaching zero shows its complete
	/// button.
	/// </summary>
	private bool CommonActionProgress(TimeSpan BuildingTime, TimeSpan ProgressTime, float processTime, GameObject ProgressRoot, GameObject CompleteRoot, UISprite guage, UILabel RemainTime, float amount, string remaintext)
	{
		if(ProgressTime.Ticks != 0)
		{
			if(!ProgressRoot.activeSelf || !ProgressRoot.activeSelf)
			{
				ProgressRoot.SetActive(true);
			}
			
			if(	CompleteRoot.activeSelf)
			{
				CompleteRoot.SetActive(false);
			}
			
			processTime += Time.deltaTime;
			
			if(processTime > 0.1f && amount < 1f)
			{
				guage.fillAmount = amount;
				RemainTime.text = remaintext;
				
				
				BuildingInfoProgressValue = guage.fillAmount;
				BuildingInfoProgressText = RemainTime.text;
				
				processTime = 0f;
			}
			else
			{
				CompleteRoot.SetActive(true);
				ProgressRoot.SetActive(false);
			}
		}
		else
		{
			if(ProgressRoot.activeSelf)
			{
				ProgressRoot.SetActive(false);
				
				BuildingInfoProgressValue = 0f;
				BuildingInfoProgressText = string.Empty;
			}
			
			if(!CompleteRoot.activeSelf)
			{
				CompleteRoot.SetActive(true);
			}		
			
			return true;		
		}
		
		return false;
	}
	

	
	/// <summary>
	/// Forge bar. Among related actions whose first value resolves to an equipment item, it follows
	/// the one started earliest, with ties keeping the earlier entry. Its duration is
	/// Reinforce.Times[rarity − 1] minutes, so rarity 1 reads Times[0]. processTime is a local here
	/// and starts at 0.1, so the first frame already refreshes the gauge and later refreshes come
	/// about every 0.1 s.
	/// </summary>
	private IEnumerator ForgeActionProgress()
	{
		if (ActionProgressUI)
		{
			GameObject.Destroy(ActionProgressUI);
			ActionProgressUI = null;
		}
		
		ActionProgressUI = TGHolyTownUI.Instance.CreateProgressUI();
		GameObject ProgressRoot = TGUtil.GetChild(ActionProgressUI.transform, "progress");
		GameObject CompleteRoot = TGUtil.GetChild(ActionProgressUI.transform, "btn_Complete");			
		GameObject ActionImgRoot = TGUtil.GetChild(ActionProgressUI.transform, "ActionImg");
		CompleteRoot.SetActive(false);

		float processTime = 0.1f;
		
		System.DateTime ActionTime = TGUtil.CurTime();
		System.DateTime ShortestEndTime = TGUtil.CurTime();
		
		TGEquipments.TGEquipmentData RelData = null;
		long ActionItem = 0;
		
		for(int i = 0; i < HolyTownBuildingData.RelActions.Count; ++i)
		{
			RelData = TGEquipments.Instance.GetItem(HolyTownBuildingData.RelActions[i].Values[0]);
			if(RelData != null)
			{
				System.DateTime EndTime = HolyTownBuildingData.RelActions[i].ActionTime + TimeSpan.FromMinutes(TGHolytownconstTable.Instance.MainConsts.Reinforce.Times[RelData.ItemTable.Rarity - 1]);
				if(ActionItem == 0)
				{
					ActionTime = HolyTownBuildingData.RelActions[i].ActionTime;
					ActionItem = HolyTownBuildingData.RelActions[i].Values[0];
					ShortestEndTime = EndTime;
				}
				else if(ActionTime > HolyTownBuildingData.RelActions[i].ActionTime)
				{
					ActionTime = HolyTownBuildingData.RelActions[i].ActionTime;
					ActionItem = HolyTownBuildingData.RelActions[i].Values[0];
					ShortestEndTime = EndTime;
				}
			}
		}
		
		// The bar and its complete button are wired only when the chosen id resolves to an item;
		// otherwise the progress part is hidden and the coroutine ends at once.
		if(TGEquipments.Instance.GetItem(ActionItem) != null)
		{
			RelData = TGEquipments.Instance.GetItem(ActionItem);
			TGUtil.GetChild(ActionImgRoot.transform, "ImgTexture").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(RelData.ItemTable.Icon);
			ActionImgRoot.SetActive(true);

			CompleteRoot.GetComponent<UIButton>().onClick.Clear();
			// The lambda captures the chosen item id, which OnForgeComplete sends as the item to
			// finish.
			EventDelegate.Set(CompleteRoot.GetComponent<UIButton>().onClick, () =>
			{		
				OnForgeComplete(ActionItem);
			});
			
			UISprite guage = TGUtil.GetChild(ActionProgressUI.transform, "sprGuage").GetComponent<UISprite>();
			UILabel RemainTime = TGUtil.GetChild(ActionProgressUI.transform, "lblRemainTime").GetComponent<UILabel>();
			
			while(ActionProgressUI)
			{
				ActionProgressUI.transform.localPosition = TGUtil.GetPosInScreen(this.transform.position);
				
				{
					TimeSpan ProgressTime = TGUtil.CurTime() - ActionTime;						
					TimeSpan BuildingTime = TimeSpan.FromMinutes(TGHolytownconstTable.Instance.MainConsts.Reinforce.Times[RelData.ItemTable.Rarity - 1]);

					
					// Until the reinforce time has elapsed the bar shows; afterwards the complete
					// button replaces it and the mirrored info is cleared once.
					if(BuildingTime > ProgressTime)
					{
						if(!ProgressRoot.activeSelf || !ProgressRoot.activeSelf)
						{
							ActionImgRoot.SetActive(true);
							ProgressRoot.SetActive(true);
						}
						
						if(	CompleteRoot.activeSelf)
						{
							CompleteRoot.SetActive(false);
						}							
						
						processTime += Time.deltaTime;
						
						if(processTime > 0.1f)
						{
							guage.fillAmount = (float)ProgressTime.Ticks / (float)BuildingTime.Ticks;
							RemainTime.text = TGGlobal.GetRemainTime(BuildingTime - ProgressTime);
							
							
							BuildingInfoProgressValue = guage.fillAmount;
							BuildingInfoProgressText = RemainTime.text;
							
							processTime = 0f;
						}						
					}
					else
					{
						if(ProgressRoot.activeSelf)
						{
							ProgressRoot.SetActive(false);
							BuildingInfoProgressValue = 0f;
							BuildingInfoProgressText = string.Empty;
						}
						
						if(!CompleteRoot.activeSelf)
						{
							CompleteRoot.SetActive(true);
						}
					}					
				}


				yield return null;
			}
		}
		else
		{
			ProgressRoot.SetActive(false);
		}
	}
	
	/// <summary>
	/// Moves training heroes in and out of the building, once per frame while it has related
	/// actions. For each action with a positive hero id it makes sure a town character exists.
	/// While training time remains, a Normal hero is bound to slot i and walks to the building in
	/// Training state with dust shown. As soon as any hero's time is up, that hero walks to a free
	/// grid cell in Normal state and the whole coroutine ends, leaving the other heroes as they
	/// are.
	/// </summary>
	private IEnumerator TrainingAction()
	{
		GameObject dust = TGUtil.GetChild(this.transform, "Dust");
		dust.SetActive(false);		
		
		while(HolyTownBuildingData.RelActions.Count > 0)
		{
			for(int i = 0; i < HolyTownBuildingData.RelActions.Count; ++i)
			{
				if (HolyTownBuildingData.RelActions[i].Values[0] > 0)
				{
					TimeSpan ProgressTime = TGUtil.CurTime() - HolyTownBuildingData.RelActions[i].ActionTime;					
					TGHeroes.TGHeroSlot heroSlot = TGHeroes.Instance.GetHero(HolyTownBuildingData.RelActions[i].Values[0]);
					if(heroSlot == null)
						continue;
					
					// Training duration is Training.Times[rarity − 1] minutes.
					TimeSpan BuildingTime = TimeSpan.FromMinutes(TGHolytownconstTable.Instance.MainConsts.Training.Times[heroSlot.CharacterInfo.Table.Rarity - 1]);
					
					TGHTCharacter hero = null;
					if (TGHTCharacterMGR.Instance.ListCharacters.ContainsKey(HolyTownBuildingData.RelActions[i].Values[0]))
					{
						hero = TGHTCharacterMGR.Instance.ListCharacters[HolyTownBuildingData.RelActions[i].Values[0]];
					}
					else
					{
						// Waiting here lets the manager finish creating the character; the lookup
						// below expects it to be in ListCharacters afterwards.
						yield return TGHTCharacterMGR.Instance.CreateNPCHeroes(heroSlot);
						
						hero = TGHTCharacterMGR.Instance.ListCharacters[HolyTownBuildingData.RelActions[i].Values[0]];
					}
					
				
					if(BuildingTime > ProgressTime)
					{
						if(hero.eHeroState == TGHTCharacter.HeroState.Normal)
						{	
							TGHolyTownManager.HolyTownBuildingData TrainingBuilding = HolyTownBuildingData;
							TGHolytownbuildingsTable.HolyTownBuilding HTBuildingInfo = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(TrainingBuilding.Index);
							Vector3 bdpos = TGHolyTownSystem.Instance.GetBuildingPos(TrainingBuilding.XPos, TrainingBuilding.YPos, HTBuildingInfo, TrainingBuilding.Rotation);

							
							hero.SetTrainingBuilding(this, i);

							// Stopping the hero's own coroutines first keeps its previous movement
							// from competing with the new walk.
							hero.StopAllCoroutines();							
							
							hero.StartCoroutine(hero.StartFollowNode(TGNavGridHelper.ComposePos(TrainingBuilding.XPos, TrainingBuilding.YPos), 5f, TGHTCharacter.HeroState.Training));

							dust.SetActive(true);
						}
						else if (hero.eHeroState == TGHTCharacter.HeroState.Training)
						{
							if(!dust.activeSelf) dust.SetActive(true);
						}
					}
					else
					{
						// getCanNewPos picks the destination starting from the hero's current grid
						// cell.
						int[] pos = TGHolyTownSystem.Instance.GetHeroesGridPos(hero.transform.position);
                        int[] NewGridPos = TGHolyTownManager.Instance.getCanNewPos(pos);

						hero.StartCoroutine(hero.StartFollowNode(TGNavGridHelper.ComposePos(NewGridPos[0], NewGridPos[1]), 5f, TGHTCharacter.HeroState.Normal));
						yield break;
					}
				}
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Training bar. It follows the related action that ends soonest: a hero started at minute 0
	/// with 60 minutes ends at 60, one started at minute 30 with 20 minutes ends at 50, so the
	/// second is shown. The complete button ends training for that hero through OnTrainingComplete,
	/// and the gauge refreshes about every 0.1 s as in the forge bar.
	/// </summary>
	private IEnumerator TrainingActionProgress()
	{
		if (ActionProgressUI)
		{
			GameObject.Destroy(ActionProgressUI);
			ProgressUI = null;
		}
		
		ActionProgressUI = TGHolyTownUI.Instance.CreateProgressUI();
		GameObject ProgressRoot = TGUtil.GetChild(ActionProgressUI.transform, "progress");
		GameObject CompleteRoot = TGUtil.GetChild(ActionProgressUI.transform, "btn_Complete");			
		GameObject ActionImgRoot = TGUtil.GetChild(ActionProgressUI.transform, "ActionImg");
		CompleteRoot.SetActive(false);
		
		float processTime = 0.1f;

		System.DateTime ActionTime = TGUtil.CurTime();
		System.DateTime ShortestEndTime = TGUtil.CurTime();
		
		TGHeroes.TGHeroSlot RelSlot = null;
		long ActionItem = 0;
		
		for(int i = 0; i < HolyTownBuildingData.RelActions.Count; ++i)
		{
			RelSlot = TGHeroes.Instance.GetHero(HolyTownBuildingData.RelActions[i].Values[0]);
			if(RelSlot == null)
				continue;
			
			System.DateTime EndTime = HolyTownBuildingData.RelActions[i].ActionTime + TimeSpan.FromMinutes(TGHolytownconstTable.Instance.MainConsts.Training.Times[RelSlot.CharacterInfo.Table.Rarity - 1]);
			if(ActionItem == 0)
			{
				ActionTime = HolyTownBuildingData.RelActions[i].ActionTime;
				ActionItem = HolyTownBuildingData.RelActions[i].Values[0];
				ShortestEndTime = EndTime;
			}
			else if(ShortestEndTime > EndTime)
			{
				ActionTime = HolyTownBuildingData.RelActions[i].ActionTime;
				ActionItem = HolyTownBuildingData.RelActions[i].Values[0];
				ShortestEndTime = EndTime;
			}
		}
		
		// An id of 0 means no related action resolved to a hero, so only the progress part is
		// hidden.
		if(ActionItem > 0)
		{
			RelSlot = TGHeroes.Instance.GetHero(ActionItem);
			TGUtil.GetChild(ActionImgRoot.transform, "ImgTexture").GetComponent<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(RelSlot.CharacterInfo.CharacterPrefab.IconSquare);
			ActionImgRoot.SetActive(true);
			
			CompleteRoot.GetComponent<UIButton>().onClick.Clear();
			EventDelegate.Set(CompleteRoot.GetComponent<UIButton>().onClick, () =>
			{		
				OnTrainingComplete(ActionItem);
			});
			
			UISprite guage = TGUtil.GetChild(ActionProgressUI.transform, "sprGuage").GetComponent<UISprite>();
			UILabel RemainTime = TGUtil.GetChild(ActionProgressUI.transform, "lblRemainTime").GetComponent<UILabel>();
			
			while(ActionProgressUI)
			{
				ActionProgressUI.transform.localPosition = TGUtil.GetPosInScreen(this.transform.position);
				
				{
					TimeSpan ProgressTime = TGUtil.CurTime() - ActionTime;						
					TimeSpan BuildingTime = TimeSpan.FromMinutes(TGHolytownconstTable.Instance.MainConsts.Training.Times[RelSlot.CharacterInfo.Table.Rarity - 1]);
					
					
					if(BuildingTime > ProgressTime)
					{
						if(!ProgressRoot.activeSelf || !ProgressRoot.activeSelf)
						{
							ProgressRoot.SetActive(true);
						}
						
						if(	CompleteRoot.activeSelf)
						{
							CompleteRoot.SetActive(false);
						}							
						
						processTime += Time.deltaTime;
						
						if(processTime > 0.1f)
						{
							guage.fillAmount = (float)ProgressTime.Ticks / (float)BuildingTime.Ticks;
							RemainTime.text = TGGlobal.GetRemainTime(BuildingTime - ProgressTime);
							
							
							BuildingInfoProgressValue = guage.fillAmount;
							BuildingInfoProgressText = RemainTime.text;
							
							processTime = 0f;
						}						
					}
					else
					{
						if(ProgressRoot.activeSelf)
						{
							ProgressRoot.SetActive(false);
							
							BuildingInfoProgressValue = 0f;
							BuildingInfoProgressText = string.Empty;
						}
						
						if(!CompleteRoot.activeSelf)
						{
							CompleteRoot.SetActive(true);
						}
					}					
				}
				
				
				yield return null;
			}
		}
		else
		{
			ProgressRoot.SetActive(false);
		}
	}

	/// <summary>
	/// Construction/upgrade bar. Both widgets are destroyed first, so no action bar stays beside
	/// it. Duration is BuildTime seconds times Level + 1: BuildTime 60 at level 2 gives 180 s, and
	/// 90 s elapsed fills half the gauge. Once elapsed time reaches the duration the complete
	/// button shows.
	/// </summary>
	private IEnumerator UpdateProgress()
	{
		if (ActionProgressUI)
		{
			GameObject.Destroy(ActionProgressUI);
			ActionProgressUI = null;
		}
		if (ProgressUI)
		{
			GameObject.Destroy(ProgressUI);
			ProgressUI = null;
		}
		ProgressUI = TGHolyTownUI.Instance.CreateProgressUI();
		
		GameObject ProgressRoot = TGUtil.GetChild(ProgressUI.transform, "progress");
		GameObject CompleteRoot = TGUtil.GetChild(ProgressUI.transform, "btn_Complete");			
		GameObject ActionImgRoot = TGUtil.GetChild(ProgressUI.transform, "ActionImg");
		CompleteRoot.GetComponent<UIButton>().onClick.Clear();
		// The handler is bound by method name, so renaming OnTryComplete disconnects the button.
		CompleteRoot.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnTryComplete"));
		
		float processTime = 0.1f;
		
		{
			UISprite guage = TGUtil.GetChild(ProgressUI.transform, "sprGuage").GetComponent<UISprite>();
			UILabel RemainTime = TGUtil.GetChild(ProgressUI.transform, "lblRemainTime").GetComponent<UILabel>();
			
			while(ProgressUI)
			{
				ProgressUI.transform.localPosition = TGUtil.GetPosInScreen(this.transform.position);

				{
					TimeSpan ProgressTime = TGUtil.CurTime() - HolyTownBuildingData.ActionTime;						
					TimeSpan BuildingTime = TimeSpan.FromSeconds(HolyTownBuildingData.Table.BuildInfo.BuildTime * (HolyTownBuildingData.Level + 1));
					
					if(BuildingTime > ProgressTime)
					{
						if(!ProgressRoot.activeSelf)
						{
							ProgressRoot.SetActive(true);
						}
						
						if(	CompleteRoot.activeSelf)
						{
							CompleteRoot.SetActive(false);
						}							
						
						processTime += Time.deltaTime;
						
						if(processTime > 0.1f)
						{
							guage.fillAmount = (float)ProgressTime.Ticks / (float)BuildingTime.Ticks;
							RemainTime.text = TGGlobal.GetRemainTime(BuildingTime - ProgressTime);
							
							
							BuildingInfoProgressValue = guage.fillAmount;
							BuildingInfoProgressText = RemainTime.text;
							
							processTime = 0f;
						}						
					}
					else
					{
						if(ProgressRoot.activeSelf)
						{
							ProgressRoot.SetActive(false);
							BuildingInfoProgressValue = 0f;
							BuildingInfoProgressText = string.Empty;
						}
						
						if(!CompleteRoot.activeSelf)
						{
							CompleteRoot.SetActive(true);
						}
					}					
				}
				
				yield return null;
			}
		}
	}

	/// <summary>
	/// Places the revered hero at the temple, using only the first related action's hero. If that
	/// hero cannot be found, or the character recorded in ReverenceChars is still in the town list,
	/// the recorded character is released first: it walks to a free cell in Normal state, or is
	/// removed and destroyed when more than 7 characters are listed; the temple tint and effect
	/// reset to Default and ReverenceChars returns to -1. A found hero is then created if needed,
	/// bound to the temple, walked onto it in GOD state, and its attribute tints the temple.
	/// </summary>
	private IEnumerator ResetTemple()
	{
		if(HolyTownBuildingData.RelActions.Count == 0)	
			yield break;
		 
		long RelHeroID = HolyTownBuildingData.RelActions[0].Values[0];			
	
		// 이전에 사용하던 캐릭
		TGHTCharacter hero = null;
		
		TGHeroes.TGHeroSlot heroSlot = TGHeroes.Instance.GetHero(RelHeroID);
		if(heroSlot == null || TGHTCharacterMGR.Instance.ListCharacters.ContainsKey(TGHolyTownManager.Instance.ReverenceChars))
		{

			if(TGHolyTownManager.Instance.ReverenceChars > -1)
			{
				hero = TGHTCharacterMGR.Instance.ListCharacters[TGHolyTownManager.Instance.ReverenceChars];
				
				// 내가 서있는 캐릭 자리
				TGHolyTownManager.Instance.InitCanCreatePos ();
				
				int[] curLocationGrid = TGHolyTownSystem.Instance.GetHeroesGridPos(hero.transform.position);
				int[] NewGridPos = TGHolyTownManager.Instance.getCanNewPos(curLocationGrid);
				
				hero.StopAllCoroutines();
				
				// This branch covers a character not listed under its own HeroID: it is re-added
				// while fewer than 7 are listed and walks back either way.
				if (!TGHTCharacterMGR.Instance.ListCharacters.ContainsKey(hero.HeroID))
				{
					if (TGHTCharacterMGR.Instance.ListCharacters.Count < 7)
					{
						TGHTCharacterMGR.Instance.ListCharacters.Add(hero.HeroID, hero);
					}
					
					hero.StartCoroutine(hero.StartFollowNode(TGNavGridHelper.ComposePos(NewGridPos[0], NewGridPos[1]), 5f, TGHTCharacter.HeroState.Normal));
				}
				else if (TGHTCharacterMGR.Instance.ListCharacters.Count <= 7)
				{
					hero.StartCoroutine(hero.StartFollowNode(TGNavGridHelper.ComposePos(NewGridPos[0], NewGridPos[1]), 5f, TGHTCharacter.HeroState.Normal));
				}
				else
				{
					TGHTCharacterMGR.Instance.ListCharacters.Remove(hero.HeroID);
					GameObject.Destroy(hero.gameObject);
				}
			}

			ResetTempleColor(TGEnums.AttrTypes.Default);
			SetTempleEffect(TGEnums.AttrTypes.Default);

			TGHolyTownManager.Instance.ReverenceChars = -1;
		}
		
		if(heroSlot != null)
		{
			if (TGHTCharacterMGR.Instance.ListCharacters.ContainsKey(RelHeroID))
			{
				hero = TGHTCharacterMGR.Instance.ListCharacters[RelHeroID];
			}
			else
			{
				yield return TGHTCharacterMGR.Instance.CreateNPCHeroes(heroSlot);
				
				hero = TGHTCharacterMGR.Instance.ListCharacters[RelHeroID];
			}
			
			hero.StopAllCoroutines();								

			
			TGHolyTownManager.HolyTownBuildingData TrainingBuilding = HolyTownBuildingData;
			TGHolytownbuildingsTable.HolyTownBuilding HTBuildingInfo = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(TrainingBuilding.Index);
			Vector3 bdpos = TGHolyTownSystem.Instance.GetBuildingPos(TrainingBuilding.XPos, TrainingBuilding.YPos, HTBuildingInfo, TrainingBuilding.Rotation);
			
			hero.SetTempleBuilding(this);			
			hero.StartCoroutine(hero.StartFollowNode(TGNavGridHelper.ComposePos(TrainingBuilding.XPos, TrainingBuilding.YPos), 5f, TGHTCharacter.HeroState.GOD));
			ResetTempleColor(heroSlot.CharacterInfo.Table.Stats.ATTR);
			SetTempleEffect(heroSlot.CharacterInfo.Table.Stats.ATTR);
			// SpawnID is stored so the next ResetTemple can find and release this character.
			TGHolyTownManager.Instance.ReverenceChars = heroSlot.SpawnID;			
		}
	}
	
	/// <summary>
	/// At most one attribute effect is left on: Neutral and any value without a case, such as
	/// Default, end with all five off.
	/// </summary>
	private void SetTempleEffect(TGEnums.AttrTypes InATTR)
	{		
		GameObject effect_a = TGUtil.GetChild(this.transform, "Effec_A");
		GameObject effect_d = TGUtil.GetChild(this.transform, "Effec_D");
		GameObject effect_f = TGUtil.GetChild(this.transform, "Effec_F");
		GameObject effect_l = TGUtil.GetChild(this.transform, "Effec_L");
		GameObject effect_e = TGUtil.GetChild(this.transform, "Effec_E");
		
		effect_a.SetActive(false);
		effect_d.SetActive(false);
		effect_f.SetActive(false);
		effect_l.SetActive(false);
		effect_e.SetActive(false);
		
		switch (InATTR)
		{
		case TGEnums.AttrTypes.Fire :
			effect_f.SetActive(true);
			break;
		case TGEnums.AttrTypes.Aqua :
			effect_a.SetActive(true);
			break;
		case TGEnums.AttrTypes.Earth :
			effect_e.SetActive(true);
			break;
		case TGEnums.AttrTypes.Dark :
			effect_d.SetActive(true);
			break;
		case TGEnums.AttrTypes.Light :
			effect_l.SetActive(true);
			break;
		case TGEnums.AttrTypes.Neutral :
			break;	
		}		
	}
	
	/// <summary>
	/// Tints each TGColorDatas child with the color at the attribute's enum value, or gray for
	/// values ordered after Light, so Colors needs an entry for every value up to Light. It writes
	/// sharedMaterial, so every renderer sharing that material changes too.
	/// </summary>
	private void ResetTempleColor(TGEnums.AttrTypes InATTR)
	{
		int setInATTR = (int)InATTR;
		TGColorDatas[] render = GetComponentsInChildren<TGColorDatas>();
		
		for(int i = 0; i < render.Length; ++i)
		{
			Color targetColor = Color.gray;
			
			if (InATTR <= TGEnums.AttrTypes.Light)
			{
				targetColor = render[i].Colors[setInATTR];
			}
			
			render[i].GetComponent<MeshRenderer>().sharedMaterial.SetColor(TGGlobal.TintColorID, targetColor);
			
		}
	}
	
	/// <summary>
	/// Ignored outside Normal construct mode. The construct and upgrade flags are tested
	/// separately, so a record with both set sends both requests.
	/// </summary>
	private void OnTryComplete()
	{
		if (TGHolyTownSystem.Instance.IsConstructMode != TGHolyTownSystem.ConstructMODE.Normal)
			return;
		
		
		TimeSpan ProgressTime = TGUtil.CurTime() - HolyTownBuildingData.ActionTime;
		TimeSpan BuildingTime = TimeSpan.FromSeconds(HolyTownBuildingData.Table.BuildInfo.BuildTime * (HolyTownBuildingData.Level + 1));
		
			if(HolyTownBuildingData.NowConstructing)
			{
				TGHolyTownManager.Instance.ReqCompleteConstructiongBuilding(HolyTownBuildingData, false, OnCompleteConstructing);
			}
			
			if(HolyTownBuildingData.NowUpgrading)
			{
				TGHolyTownManager.Instance.ReqCompleteUpgradingBuilding(HolyTownBuildingData.BuildingID, false, OnCompleteUpgrading);
			}
	}

	private void OnForgeComplete(long ItemID)
	{
		TGHolyTownManager.Instance.ReqEndReinforceItem(HolyTownBuildingData.BuildingID, ItemID, false, OnFinishReinforce);
	}

	/// <summary>
	/// Shows the equipment level-up when the item still exists, then restarts action coroutines on
	/// the building object registered under the reply's BuildingID, whatever the success flag.
	/// </summary>
	public void OnFinishReinforce(bool success, TGHolyTownManager.HolyTownBuildingData buildingData, long ItemID, int GainExp)
	{
		TGEquipments.TGEquipmentData eqdata = TGEquipments.Instance.GetItem(ItemID);
		if(eqdata != null)
		{
			TGWndOpenHelper.Instance.ShowEquipLevelUp(eqdata, true);
		}
		
		TGHolyTownSystem.Instance.BuildingDatas[buildingData.BuildingID].GetComponent<TGHolyTownBuilding>().ResetActionState();
	}

	private void OnTrainingComplete(long HeroID)
	{
		TGHolyTownManager.Instance.ReqEndTraining(HolyTownBuildingData.BuildingID, HeroID, false, OnFinishTraining);
	}
	
	/// <summary>
	/// After the level-up window, a listed hero is released from training as in ResetTemple: free
	/// cells are recalculated, its coroutines stopped, and it walks to a free cell in Normal state
	/// while 7 or fewer characters are listed, otherwise it is removed and destroyed. The building
	/// is then refreshed through the system's building map.
	/// </summary>
	public void OnFinishTraining(bool success, TGHolyTownManager.HolyTownBuildingData buildingData, long Heroid, int GainExp)
	{
		TGWndOpenHelper.Instance.ShowHeroLevelUp(TGHeroes.Instance.GetHero(Heroid), GainExp, true);
		if (TGHTCharacterMGR.Instance.ListCharacters.ContainsKey(Heroid))
		{
			// 영웅
			TGHTCharacter hero = null;
			hero = TGHTCharacterMGR.Instance.ListCharacters[Heroid];

			// 내가 서있는 캐릭 자리
			TGHolyTownManager.Instance.InitCanCreatePos ();
			int[] curLocationGrid = TGHolyTownSystem.Instance.GetHeroesGridPos(hero.transform.position);
			int[] NewGridPos = TGHolyTownManager.Instance.getCanNewPos(curLocationGrid);
			
			hero.StopAllCoroutines();
			
			if (TGHTCharacterMGR.Instance.ListCharacters.ContainsKey(hero.HeroID) == false)
			{
				if (TGHTCharacterMGR.Instance.ListCharacters.Count < 7)
				{
					TGHTCharacterMGR.Instance.ListCharacters.Add(hero.HeroID, hero);
				}
				hero.StartCoroutine(hero.StartFollowNode(TGNavGridHelper.ComposePos(NewGridPos[0], NewGridPos[1]), 5f, TGHTCharacter.HeroState.Normal));
			}
			else if (TGHTCharacterMGR.Instance.ListCharacters.Count <= 7)
			{
				hero.StartCoroutine(hero.StartFollowNode(TGNavGridHelper.ComposePos(NewGridPos[0], NewGridPos[1]), 5f, TGHTCharacter.HeroState.Normal));
			}
			else
			{
				TGHTCharacterMGR.Instance.ListCharacters.Remove(hero.HeroID);
				GameObject.Destroy(hero.gameObject);
			}
		}
		
		TGHolyTownSystem.Instance.BuildingDatas[buildingData.BuildingID].GetComponent<TGHolyTownBuilding>().ResetActionState();
	}
	
	/// <summary>
	/// On success the returned record replaces the manager's entry and the build bar is removed.
	/// State is reset right away, while the completion window, grid refresh and selection handling
	/// run in the OnBuildingEffect callback after the upgrade effect. If this building was already
	/// selected the mode UI is rebuilt and the info window closed; otherwise OnClicked selects it.
	/// A failed reply changes nothing.
	/// </summary>
	public void OnCompleteConstructing(bool success, TGHolyTownManager.HolyTownBuildingData buildingData)
	{
		if(success)
		{			
			TGHolyTownManager.Instance.BuildingDatas[buildingData.BuildingID] = buildingData;

			GameObject.Destroy(ProgressUI);
			ProgressUI = null;
			
			// Stopping by name ends the loop at once instead of at its next check of ProgressUI.
			StopCoroutine("UpdateProgress");
			StartCoroutine(OnBuildingEffect(()=>
			{
				TGHolyTownUI.Instance.WndBuildComplete.ShowWnd(buildingData);
				
				// 활성화 타운 면적 갱신
				TGHolyTownSystem.Instance.AreaGridRefresh();

                TGHolyTownManager.Instance.ValidateGrid();    			
				if (TGHolyTownUI.Instance.TempCurrentBuildingObject == this)
				{		
					TGHolyTownUI.Instance.OnConsModeChanged();
					if (TGUIWndHTBuildingInfo.Instance && TGUIWndHTBuildingInfo.Instance.RootObject.activeSelf)
					{
						TGUIWndHTBuildingInfo.Instance.Close();
					}
				}
				else
				{
					OnClicked();
				}
			}));

			if(buildingData.NowConstructing || buildingData.NowUpgrading)
			{
				ResetState();
			}
			else
			{
				ResetActionState();
			}
		}
	}
	
	/// <summary>
	/// Same flow as OnCompleteConstructing, but the callback closes the info window first, updates
	/// the selection, validates the grid, reports the upgrade to the town system and refreshes the
	/// active area. The town hall branch and the plain selected branch do the same thing.
	/// </summary>
	public void OnCompleteUpgrading(bool success, TGHolyTownManager.HolyTownBuildingData buildingData)
	{
		if(success)
		{
			TGHolyTownManager.Instance.BuildingDatas[buildingData.BuildingID] = buildingData;
						
			GameObject.Destroy(ProgressUI);
			ProgressUI = null;
			
			StopCoroutine("UpdateProgress");
			StartCoroutine(OnBuildingEffect(() =>
			{
				if (TGUIWndHTBuildingInfo.Instance && TGUIWndHTBuildingInfo.Instance.RootObject.activeSelf)
				{
					TGUIWndHTBuildingInfo.Instance.Close();
				}

				if (buildingData.Index == TGHolytownconstTable.Instance.MainConsts.TownHallIndex && TGHolyTownUI.Instance.TempCurrentBuildingObject == this)
				{
					TGHolyTownUI.Instance.OnConsModeChanged();
					if (TGUIWndHTBuildingInfo.Instance && TGUIWndHTBuildingInfo.Instance.RootObject.activeSelf)
					{
						TGUIWndHTBuildingInfo.Instance.Close();
					}
				}
				else if (TGHolyTownUI.Instance.TempCurrentBuildingObject == this)
				{								
					TGHolyTownUI.Instance.OnConsModeChanged();
					if (TGUIWndHTBuildingInfo.Instance && TGUIWndHTBuildingInfo.Instance.RootObject.activeSelf)
					{
						TGUIWndHTBuildingInfo.Instance.Close();
					}
				}
				else
				{
					OnClicked();				
				}
				
                TGHolyTownManager.Instance.ValidateGrid();    			
				
				TGHolyTownSystem.Instance.BuildingUpgraded(buildingData);
				// 활성화 타운 면적 갱신
				TGHolyTownSystem.Instance.AreaGridRefresh();
			}));

			if(buildingData.NowConstructing || buildingData.NowUpgrading)
			{
				ResetState();
			}
			else
			{
				ResetActionState();
			}
		}
	}

	/// <summary>
	/// Hides the three bottom menu groups, plays sound 1064 and replays the first upgrade effect
	/// found, trying big, then middle, then small. Switching it off and on restarts it even if it
	/// was still active. The action runs 0.7 s later, or in the same frame when none of the three
	/// effects is found.
	/// </summary>
	private IEnumerator OnBuildingEffect(System.Action action)
	{
		TGHolyTownUI.Instance.BottomMenuGrpType1.SetActive(false);
		TGHolyTownUI.Instance.BottomMenuGrpType2.SetActive(false);
		TGHolyTownUI.Instance.BottomMenuGrpType3.SetActive(false);

		GameObject effectb = TGUtil.GetChild(this.transform, "EFF_UpGrade_Big");
		GameObject effectm = TGUtil.GetChild(this.transform, "EFF_UpGrade_Middle");
		GameObject effects = TGUtil.GetChild(this.transform, "EFF_UpGrade_Small");

		TGSoundManager.Instance.PlaySound(1064, true);

		if(effectb != null)
		{
			effectb.SetActive(false);
			effectb.SetActive(true);
			yield return TGUtil.GetWaitForSeconds (0.7f);
		}
		else if(effectm != null)
		{
			effectm.SetActive(false);
			effectm.SetActive(true);
			yield return TGUtil.GetWaitForSeconds (0.7f);
		}
		else if(effects != null)
		{
			effects.SetActive(false);
			effects.SetActive(true);
			yield return TGUtil.GetWaitForSeconds (0.7f);
		}
		
		if(action != null)
		{			
			action();
		}
	}
	
	/// <summary>
	/// Selects this building on tap. In a non-Normal construct mode only the building being placed
	/// reacts. The previous selection gets the town shader back and any selected character loses
	/// its overlay. If a collect bubble is showing, the tap also gathers; for indexes 202 and 203
	/// with full material storage it opens the extension window and returns without changing the
	/// selection. Finally this building is highlighted, the UI refreshed and the tap animation
	/// restarted.
	/// </summary>
	public void OnClicked()
	{
		if (TGHolyTownSystem.Instance.IsConstructMode != TGHolyTownSystem.ConstructMODE.Normal && transform.root.gameObject != TGHolyTownSystem.Instance.CurrentBuildingObject)
			return;
		
		
		if (TGHolyTownUI.Instance.TempCurrentBuildingObject != null)
		{
			TGHolyTownSystem.Instance.SelectObjectRender(TGHolyTownUI.Instance.TempCurrentBuildingObject.gameObject, TGGlobal.TownGeometryShader);
		}
		
		if (TGHolyTownUI.Instance.TempCurrentCharactergObject != null)	
		{
			TGOverlayEffectManager.Instance.RemoveOverlayEffect(TGHolyTownUI.Instance.TempCurrentCharactergObject.gameObject);
		}

		if(PResourceUI)
		{	
			if(HolyTownBuildingData.Table.Index == 203 || HolyTownBuildingData.Table.Index == 202)
			{	
				if (TGMasterInfos.Instance.MaterialStorageExceed <= TGBagage.Instance.GetMaterialItemCount())
				{	
					TGWndOpenHelper.Instance.ShowExtendWnd(null, "UIExtendMaterialTown", 3);
					return;
				}						
			}

			TGHolyTownManager.Instance.ReqGatherResource(HolyTownBuildingData.BuildingID, OnRecvGatherResource);
		}		
		
		TGHolyTownUI.Instance.TempCurrentCharactergObject = null;
		TGHolyTownUI.Instance.TempCurrentBuildingObject = this;
		TGHolyTownSystem.Instance.SelectObjectRender(TGHolyTownUI.Instance.TempCurrentBuildingObject.gameObject, TGGlobal.BattleGeometryHQConstructingShader);
		TGHolyTownUI.Instance.OnConsModeChanged();

		StopCoroutine("StartTapAni");
		StartCoroutine("StartTapAni");
	}	
	
	/// <summary>
	/// Colliders stay disabled while TGUtil.ObjectTapAni runs, so further taps cannot restart the
	/// animation midway; they are turned back on after it returns.
	/// </summary>
	private IEnumerator StartTapAni()
	{			
		oriPos = transform.localPosition;
		
		foreach(Collider col in Colliders)
		{
			col.enabled = false;
		}
		
		yield return TGUtil.ObjectTapAni(this.transform, oriScale, oriPos);
		
		foreach(Collider col in Colliders)
		{
			col.enabled = true;
		}
	}
}
