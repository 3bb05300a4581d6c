/*
 * Opens the game's UI windows on demand. Each public Show method calls the window's own entry
 * point when that window's singleton Instance already exists. Otherwise it starts a coroutine that
 * raises the wait ring, loads the window's prefab through TGLoader, instantiates it under
 * UIRootCamera, waits until the window's Instance is usable, calls the same entry point and hides
 * the ring. The helper is reached through a static Instance backed by a WeakReference that Awake
 * fills. A few flags are shared between calls: DungeonInfoisLock drops event dungeon requests
 * while that window loads, and NeedHideMsg and NeedHideNarration let a hide request made during a
 * load take effect once the dialog exists. The gacha result methods instead fill TGMasterInfos and
 * start TGGachaProcedure, and ShowGetItems is a caller-started coroutine that shows acquired items
 * one popup at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;
using UnityEngine.UI;


//TGUIWindow를 생성하고 싶을때 여기 꼭 추가하시면됩니다.
public class TGWndOpenHelper : MonoBehaviour
{
	/// <summary>
	/// Parent for every window this helper instantiates. Each load routine reads
	/// UIRootCamera.transform, so the field must be assigned before the first request for a window
	/// that does not exist yet. Requests for windows that already exist never touch it.
	/// </summary>
	public Camera UIRootCamera;


	/// <summary>
	/// Holds the helper registered by Awake without keeping it alive for the garbage collector. The
	/// static Instance getter at the bottom casts its Target, so Instance is null until some
	/// helper's Awake has run. A later Awake on another helper replaces the earlier registration.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);


	/// <summary>
	/// True for the whole time ShowEventDungeonInfoRoutine runs, from its first line until after
	/// the window is shown. While it is set, ShowEventDungeonInfo and the event branch of
	/// ShowStageInfo return without effect. A second request made during the load is therefore
	/// dropped rather than starting a second load of the same window.
	/// </summary>
	private bool DungeonInfoisLock;
	/// <summary>
	/// Deferred hide request for the conversation dialog. HideMsg sets it when TGUIConv does not
	/// exist yet, and the message load routines check it after instantiating, so the new dialog is
	/// hidden instead of shown. ShowMsg and ShowInstantMsg clear it at the start of each request.
	/// The attributes keep this runtime-only state out of serialization and the inspector.
	/// </summary>
	[System.NonSerialized] [HideInInspector] public bool NeedHideMsg;
	/// <summary>
	/// Copied onto TGUIConv.Instance.NoCloseButton right before every ShowMsg and ShowInstantMsg,
	/// in both the direct path and the loading path. A caller that wants a different setting must
	/// assign it before making the request, and the value stays in force for later messages until
	/// it is changed again.
	/// </summary>
	[System.NonSerialized] [HideInInspector] public bool NoCloseButton;
	/// <summary>
	/// Same deferred-hide handshake as NeedHideMsg, but for TGUIConv_Narration. HideNarration sets
	/// it when no narration window exists, and a narration load routine that finds it set hides the
	/// freshly created window and clears the flag again.
	/// </summary>
	[System.NonSerialized] [HideInInspector] public bool NeedHideNarration;

	#region UNITY
	/// <summary>
	/// Registers this component as the one the static Instance returns. Awake runs before any Start
	/// in the same scene load, so other scripts can reach the helper from their Start onward. Code
	/// running in another object's Awake may still see null.
	/// </summary>
	void Awake()
	{
		s_Instance.Target = this;
	}
	#endregion
	#region GACHA
	/// <summary>
	/// Prepares a one-hero gacha result and hands control to TGGachaProcedure. The shared
	/// LastGachaInfos list is cleared first so entries from an earlier pull never mix into this
	/// one. IsHeroGacha marks the entry as a hero index. The screen is then handed over by ending
	/// the transition and hiding the top bar and gacha window before PlayGacha starts.
	/// </summary>
	public void ShowScoutResult(GameObject InPrevWindow, int InCharacterIndex)
	{
		TGMasterInfos.Instance.LastGachaInfos.Clear();
		TGMasterInfos.Instance.IsHeroGacha = true;
		TGMasterInfos.Instance.LastGachaInfos.Add(InCharacterIndex);

		// Ends any running screen transition before the gacha procedure takes the screen. The same
		// three-step teardown precedes PlayGacha in all four result methods.
		TGScreenTransition.Instance.EndTransition(null, false, false);
		TGUITopBar.Instance.Hide();
		TGWndGacha.Instance.Hide();
		TGGachaProcedure.Instance.PlayGacha();
	}

	/// <summary>
	/// Multi-pull hero variant. The whole result list is copied into LastGachaInfos in its given
	/// order, so ten indexes yield ten entries for PlayGacha. An empty list still runs PlayGacha
	/// with no entries. A null list throws from AddRange after the clear but before anything is
	/// hidden.
	/// </summary>
	public void ShowScoutResult10(GameObject InPrevWindow, List<int> InResultList)
	{
		TGMasterInfos.Instance.LastGachaInfos.Clear();
		TGMasterInfos.Instance.LastGachaInfos.AddRange(InResultList);
		TGMasterInfos.Instance.IsHeroGacha = true;

		TGScreenTransition.Instance.EndTransition(null, false, false);
		TGUITopBar.Instance.Hide();
		TGWndGacha.Instance.Hide();
		TGGachaProcedure.Instance.PlayGacha();
	}

	/// <summary>
	/// Single item pull. Works like ShowScoutResult except that IsHeroGacha is false, so the one
	/// value in LastGachaInfos is treated as an item index by whatever reads it.
	/// </summary>
	public void ShowItemResult(GameObject InPrevWindow, int NewInven)
	{
		TGMasterInfos.Instance.LastGachaInfos.Clear();
		TGMasterInfos.Instance.IsHeroGacha = false;
		TGMasterInfos.Instance.LastGachaInfos.Add(NewInven);

		TGScreenTransition.Instance.EndTransition(null, false, false);
		TGUITopBar.Instance.Hide();
		TGWndGacha.Instance.Hide();
		TGGachaProcedure.Instance.PlayGacha();
	}

	/// <summary>
	/// Builds the item result list from a reply in which both arrays arrive as JSON text inside
	/// string fields, so each is parsed a second time with JsonMapper.ToObject. Entries from items
	/// come first, each taken from its itemindex field, then the bare integers of
	/// equipitem_results. For example, items holding two objects with itemindex 5 and 7 plus
	/// equipitem_results of [12] give LastGachaInfos of 5, 7, 12.
	/// </summary>
	public void ShowItemResult10(GameObject InPrevWindow, JsonData NewInvens)
	{
		TGMasterInfos.Instance.LastGachaInfos.Clear();
		TGMasterInfos.Instance.IsHeroGacha = false;

		// Each block runs only when HasValue reports its key. With neither key present, the list
		// stays empty after the clear and PlayGacha still runs.
		if(NewInvens.HasValue("items"))
		{
			// The explicit string cast requires the field to hold text. A reply that carries a
			// real JSON array here makes the cast throw, and the method stops before any window is
			// hidden.
			JsonData NewItems = JsonMapper.ToObject((string)NewInvens["items"]);
			for(int i = 0; i < NewItems.Count; i++)
			{
				// Each element here is an object, and its itemindex must be a JSON integer for the
				// int cast to succeed.
				TGMasterInfos.Instance.LastGachaInfos.Add((int)NewItems[i]["itemindex"]);
			}
		}

		if(NewInvens.HasValue("equipitem_results"))
		{
			JsonData Newequip_results = JsonMapper.ToObject((string)NewInvens["equipitem_results"]);
			for(int i = 0; i < Newequip_results.Count; i++)
			{
				// In this array each element is itself the integer, with no wrapping object, so
				// the cast applies to the element directly.
				TGMasterInfos.Instance.LastGachaInfos.Add((int)Newequip_results[i]);
			}
		}

		TGScreenTransition.Instance.EndTransition(null, false, false);
		TGUITopBar.Instance.Hide();
		TGWndGacha.Instance.Hide();
		TGGachaProcedure.Instance.PlayGacha();
	}
	#endregion
	#region MAKETEAM
	/// <summary>
	/// Entry pattern used throughout the file: a Unity object tests false both when it was never
	/// created and when it has been destroyed. In either case the prefab is loaded and instantiated
	/// before the same Show call is made, with the same arguments.
	/// </summary>
	public void ShowMakeTeam(GameObject InPrevWindow, TGWndMakeTeam.MakeTemMode newMode)
	{
		if (TGWndMakeTeam.Instance)
		{
			TGWndMakeTeam.Instance.Show(InPrevWindow, newMode);
		}
		else
		{
			StartCoroutine(ShowMakeTeamRoutine(InPrevWindow, newMode));
		}
	}

	/// <summary>
	/// Load routine shape shared by the windows below. The wait ring is shown, and the prefab is
	/// loaded asynchronously on TGLoader's coroutine runner. The loaded prefab is then fetched
	/// synchronously with Load, instantiated and placed under UIRootCamera. After one end-of-frame
	/// wait the window's Instance is used and the ring is hidden.
	/// </summary>
	IEnumerator ShowMakeTeamRoutine(GameObject InPrevWindow, TGWndMakeTeam.MakeTemMode newMode)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		// Starting LoadAsync on TGLoader.Instance runs the load as that component's coroutine.
		// Yielding the returned Coroutine suspends this routine until the load has finished, so
		// the Load call below only runs after it.
		yield return TGLoader.Instance.StartCoroutine(
			TGLoader.LoadAsync("UI/UIWnd_MakeTeam","prf",TGLoader.AssetType.PERMANENT, null, false));
		// Load with the same path and type right after LoadAsync is relied on to return the
		// prepared asset. The as-cast gives null for anything that is not a GameObject, and
		// Instantiate then throws.
		var ItemObjectPrf = TGLoader.Load("UI/UIWnd_MakeTeam","prf") as GameObject;
		var ItemObject = Instantiate(ItemObjectPrf);
		// Assigning transform.parent keeps the world position, rotation and scale, which is why
		// localPosition and localScale are reset right after. The window ends up at the camera's
		// origin with unit scale relative to it.
		ItemObject.transform.parent = UIRootCamera.transform;
		ItemObject.transform.localPosition = Vector3.zero;
		ItemObject.transform.localScale = Vector3.one;

		// One end-of-frame wait gives the new window time to register its Instance before it is
		// used. This variant assumes a single frame is enough, whereas many routines further down
		// poll until Instance is non-null.
		yield return TGUtil.WaitForEndOfFrame;
		TGWndMakeTeam.Instance.Show(InPrevWindow, newMode);
		TGWaitRing.Instance.Hide();

	}
	#endregion
	#region SHOP
	/// <summary>
	/// InPrevWindow is forwarded unchanged to the shop's Show in both paths. Only a request made
	/// while no shop window exists triggers a load.
	/// </summary>
	public void ShowShop(GameObject InPrevWindow)
	{
		if (TGWndShop.Instance)
		{
			TGWndShop.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowShopRoutine(InPrevWindow));
		}
	}

	/// <summary>
	/// Same load, parent and one-frame sequence as ShowMakeTeamRoutine, using the UI_new shop
	/// prefab. InPrevWindow is captured by the coroutine and only reaches Show after the load, so
	/// it should still exist by then.
	/// </summary>
	IEnumerator ShowShopRoutine(GameObject InPrevWindow)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Shop", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var ShopObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Shop", "prf") as GameObject;
		var ShopObject = Instantiate(ShopObjectPrf);
		ShopObject.transform.parent = UIRootCamera.transform;
		ShopObject.transform.localPosition = Vector3.zero;
		ShopObject.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		TGWndShop.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// InShopType is forwarded to Show in both paths, so one detail window instance handles every
	/// ShopType value once it has been created.
	/// </summary>
	public void ShowShopDetail(GameObject InPrevWindow, TGWndShopDetail.ShopType InShopType)
	{
		if (TGWndShopDetail.Instance)
		{
			TGWndShopDetail.Instance.Show(InPrevWindow, InShopType);
		}
		else
		{
			StartCoroutine(ShowShopDetailRoutine(InPrevWindow, InShopType));
		}
	}

	/// <summary>
	/// Loads UIWnd_Shop_Detail and shows it with the requested type after one frame. The ring
	/// raised first stays up through the load and the wait, and is hidden after Show returns.
	/// </summary>
	IEnumerator ShowShopDetailRoutine(GameObject InPrevWindow, TGWndShopDetail.ShopType InShopType)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Shop_Detail", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var ShopObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Shop_Detail", "prf") as GameObject;
		var ShopObject = Instantiate(ShopObjectPrf);
		ShopObject.transform.parent = UIRootCamera.transform;
		ShopObject.transform.localPosition = Vector3.zero;
		ShopObject.transform.localScale = Vector3.one;

		yield return
			TGUtil.WaitForEndOfFrame;
		TGWndShopDetail.Instance.Show(InPrevWindow, InShopType);
		TGWaitRing.Instance.Hide();
	}
	#endregion
	#region BIOGRAPHY
	/// <summary>
	/// Opens the biography list with no previous window: null is passed to Show in both paths.
	/// </summary>
	public void ShowBiography()
	{
		if (TGWndBiography.Instance)
		{
			TGWndBiography.Instance.Show(null);
		}
		else
		{
			StartCoroutine(ShowBiographyRoutine());
		}
	}

	/// <summary>
	/// Loads UIWnd_Biography from the UI root folder rather than UI_new, then shows it after one
	/// end-of-frame wait.
	/// </summary>
	IEnumerator ShowBiographyRoutine()
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_Biography", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var FormationShopObjectPrf = TGLoader.Load("UI/UIWnd_Biography", "prf") as GameObject;
		var FormationShopObject = Instantiate(FormationShopObjectPrf);
		FormationShopObject.transform.parent = UIRootCamera.transform;
		FormationShopObject.transform.localPosition = Vector3.zero;
		FormationShopObject.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		TGWndBiography.Instance.Show(null);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// InHeroID selects which hero's biography detail opens. Like ShowBiography, it passes null as
	/// the previous window.
	/// </summary>
	public void ShowBiographyDetail(long InHeroID)
	{
		if (TGWndBiographyDetail.Instance)
		{
			TGWndBiographyDetail.Instance.Show(null, InHeroID);
		}
		else
		{
			StartCoroutine(ShowBiographyDetailRoutine(InHeroID));
		}
	}

	/// <summary>
	/// Loads the detail prefab and shows it for InHeroID after one frame. The id is captured when
	/// the request starts, so the window opens for the hero asked for even though the load takes
	/// several frames.
	/// </summary>
	IEnumerator ShowBiographyDetailRoutine(long InHeroID)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_Biography_Detail", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var FormationShopObjectPrf = TGLoader.Load("UI/UIWnd_Biography_Detail", "prf") as GameObject;
		var FormationShopObject = Instantiate(FormationShopObjectPrf);
		FormationShopObject.transform.parent = UIRootCamera.transform;
		FormationShopObject.transform.localPosition = Vector3.zero;
		FormationShopObject.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		TGWndBiographyDetail.Instance.Show(null, InHeroID);
		TGWaitRing.Instance.Hide();
	}
	#endregion
	#region HERO INFO
	/// <summary>
	/// InFriendInfo defaults to null and travels to Show unchanged. With no TGUserData supplied,
	/// Show receives null for it in both paths.
	/// </summary>
	public void ShowHeroInfo(GameObject InPrevWindow, long InHeroID, TGUserData InFriendInfo = null)
	{
		if (TGWndHeroInfo.Instance)
		{
			TGWndHeroInfo.Instance.Show(InPrevWindow, InHeroID, InFriendInfo);
		}
		else
		{
			StartCoroutine(ShowHeroInfoRoutine(InPrevWindow, InHeroID, InFriendInfo));
		}
	}

	/// <summary>
	/// Loads UIWnd_Hero_DetailInfo and shows it after one frame with the three arguments captured
	/// at request time.
	/// </summary>
	IEnumerator ShowHeroInfoRoutine(GameObject InPrevWindow, long InHeroID, TGUserData InFriendInfo = null)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Hero_DetailInfo", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var HeroInfoObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Hero_DetailInfo","prf") as GameObject;
		var HeroInfoObject = Instantiate(HeroInfoObjectPrf);
		HeroInfoObject.transform.parent = UIRootCamera.transform;
		HeroInfoObject.transform.localPosition = Vector3.zero;
		HeroInfoObject.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		TGWndHeroInfo.Instance.Show(InPrevWindow, InHeroID, InFriendInfo);
		TGWaitRing.Instance.Hide();
	}
	#endregion
	#region BATTLE SUPPORT
	/// <summary>
	/// The battle supporter window is entered through ShowFriendInfo rather than Show. InMode and
	/// index are forwarded in both paths.
	/// </summary>
	public void ShowFriendSelect(GameObject InPrevWindow, TGWndBattleSupportSelect.FriendInfoMode InMode, int index)
	{
		if (TGWndBattleSupportSelect.Instance)
		{
			TGWndBattleSupportSelect.Instance.ShowFriendInfo(InPrevWindow, InMode, index);
		}
		else
		{
			StartCoroutine(ShowFriendSelectRoutine(InPrevWindow, InMode, index));
		}
	}

	/// <summary>
	/// Loads UIWnd_Battle_Supporter, then calls ShowFriendInfo after one end-of-frame wait.
	/// </summary>
	IEnumerator ShowFriendSelectRoutine(GameObject InPrevWindow, TGWndBattleSupportSelect.FriendInfoMode InMode, int index)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Battle_Supporter", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var FriendSelectObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Battle_Supporter","prf") as GameObject;
		var FriendSelectObject = Instantiate(FriendSelectObjectPrf);
		FriendSelectObject.transform.parent = UIRootCamera.transform;
		FriendSelectObject.transform.localPosition = Vector3.zero;
		FriendSelectObject.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		TGWndBattleSupportSelect.Instance.ShowFriendInfo(InPrevWindow, InMode, index);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Entered through ShowBattleReady on its window. The friend TGUserData is forwarded unchanged
	/// in both paths.
	/// </summary>
	public void ShowBattleReady(GameObject InPrevWindow, TGUserData friend)
	{
		if (TGWndBattleReady.Instance)
		{
			TGWndBattleReady.Instance.ShowBattleReady(InPrevWindow, friend);
		}
		else
		{
			StartCoroutine(ShowBattleReadyRoutine(InPrevWindow, friend));
		}
	}

	/// <summary>
	/// Loads UIWnd_Battle_SupporterReady and shares the one-frame wait, so the window must register
	/// its Instance within that frame.
	/// </summary>
	IEnumerator ShowBattleReadyRoutine(GameObject InPrevWindow, TGUserData friend)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Battle_SupporterReady", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var FriendSelectObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Battle_SupporterReady", "prf") as GameObject;
		var FriendSelectObject = Instantiate(FriendSelectObjectPrf);
		FriendSelectObject.transform.parent = UIRootCamera.transform;
		FriendSelectObject.transform.localPosition = Vector3.zero;
		FriendSelectObject.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		TGWndBattleReady.Instance.ShowBattleReady(InPrevWindow, friend);
		TGWaitRing.Instance.Hide();
	}
	#endregion
	#region INFO
	/// <summary>
	/// Chooses between the regular stage window and the event dungeon window, but only after a
	/// screen transition starts. The wait ring is raised first, and the whole decision runs inside
	/// the StartTransition callback, which hides the ring. The dungeon and tile state are read when
	/// that callback runs, not when ShowStageInfo is called.
	/// </summary>
	public void ShowStageInfo(GameObject InPrevWindow, int InDungeonID, int InStageID)
	{
		TGWaitRing.Instance.Show(string.Empty, false);
		TGScreenTransition.Instance.StartTransition(() =>
		{
			TGWaitRing.Instance.Hide();
			// GetDungeon must return a dungeon for InDungeonID, since its Type is read on the next
			// line without a null check.
			TGDungeonsTable.Dungeon TempDungeonTable = TGDungeonsTable.Instance.GetDungeon(InDungeonID);
			// The regular stage window is chosen only when all three conditions hold: the dungeon
			// type is not Roaming, the stage is not a daily dungeon, and there is no current
			// dungeon instance. No current instance means no TGMDungeonField, no current tile, or
			// a tile whose InstanceIndex is -1. For example, a daily stage of a non-Roaming
			// dungeon goes to the event dungeon window. The short-circuit order means
			// InstanceIndex is read only after the tile was found non-null.
			if (TempDungeonTable.Type != TGEnums.DungeonTypes.Roaming && !TGStagesTable.Instance.IsDailyDungeon(InStageID)
			&& (TGMDungeonField.Instance == null
			|| TGMasterLocationInfo.Instance.GetCurDungeonTile() == null
			|| TGMasterLocationInfo.Instance.GetCurDungeonTile().InstanceIndex == -1))
			{
				if (TGUIWndStageInfo.Instance)
				{
					TGUIWndStageInfo.Instance.ShowStage(InPrevWindow, InDungeonID, InStageID);
				}
				else
				{
					StartCoroutine(ShowStageInfoRoutine(InPrevWindow, InDungeonID, InStageID));
				}
			}
			else
			{
				// Event dungeon requests are dropped while that window is still loading, the same
				// guard ShowEventDungeonInfo applies.
				if (!DungeonInfoisLock)
				{
					if (TGUIWndEventDungeonInfo.Instance)
					{
						TGUIWndEventDungeonInfo.Instance.ShowStage(InPrevWindow, InDungeonID, InStageID);
					}
					else
					{
						StartCoroutine(ShowEventDungeonInfoRoutine(InPrevWindow, InDungeonID, InStageID));
					}
				}
			}


		}, false, false);
	}


	// UIWnd_DungeonInfo
	public IEnumerator ShowStageInfoRoutine(GameObject InPrevWindow, int InDungeonID, int InStageID)
	{
		// Public, so other code can start it directly. Unlike the event dungeon routine it sets no
		// lock, and it waits one end-of-frame before using TGUIWndStageInfo.Instance.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_DungeonInfo", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var StageInfoObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_DungeonInfo","prf") as GameObject;
		var StageInfoObject = Instantiate(StageInfoObjectPrf);
		StageInfoObject.transform.parent = UIRootCamera.transform;
		StageInfoObject.transform.localPosition = Vector3.zero;
		StageInfoObject.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		TGUIWndStageInfo.Instance.ShowStage(InPrevWindow, InDungeonID, InStageID);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Direct entry to the event dungeon window, skipping ShowStageInfo's transition and its stage
	/// checks. Does nothing while DungeonInfoisLock is set, even if the window already exists.
	/// </summary>
	public void ShowEventDungeonInfo(GameObject InPrevWindow, int InDungeonID, int InStageID)
	{
		if (!DungeonInfoisLock)
		{
			if (TGUIWndEventDungeonInfo.Instance)
			{
				TGUIWndEventDungeonInfo.Instance.ShowStage(InPrevWindow, InDungeonID, InStageID);
			}
			else
			{
				StartCoroutine(ShowEventDungeonInfoRoutine(InPrevWindow, InDungeonID, InStageID));
			}
		}
	}

	IEnumerator ShowEventDungeonInfoRoutine(GameObject InPrevWindow, int InDungeonID, int InStageID)
	{
		// Set before anything else, so a request arriving while the load below is suspended finds
		// the lock already held.
		DungeonInfoisLock = true;
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_EventDungeonInfo", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var StageInfoObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_EventDungeonInfo","prf") as GameObject;
		var StageInfoObject = Instantiate(StageInfoObjectPrf);
		StageInfoObject.transform.parent = UIRootCamera.transform;
		StageInfoObject.transform.localPosition = Vector3.zero;
		StageInfoObject.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		TGUIWndEventDungeonInfo.Instance.ShowStage(InPrevWindow, InDungeonID, InStageID);
		TGWaitRing.Instance.Hide();
		// The lock is released only here, after Show. It therefore spans the load and the
		// one-frame wait, and a routine that never reaches this line leaves it set.
		DungeonInfoisLock = false;
	}
	#endregion
	#region Chat
	/// <summary>
	/// The chat window takes no arguments. Show is called directly when the window exists.
	/// </summary>
	public void ShowChat()
	{
		if (TGUIWndChat.Instance)
		{
			TGUIWndChat.Instance.Show();
		}
		else
		{
			StartCoroutine(ShowChatRoutine());
		}
	}

	/// <summary>
	/// Loads UIWnd_Chatting and shows it after one end-of-frame wait.
	/// </summary>
	IEnumerator ShowChatRoutine()
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Chatting", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var ChatObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Chatting", "prf") as GameObject;
		var ChatObject = Instantiate(ChatObjectPrf);
		ChatObject.transform.parent = UIRootCamera.transform;
		ChatObject.transform.localPosition = Vector3.zero;
		ChatObject.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		TGUIWndChat.Instance.Show();
		TGWaitRing.Instance.Hide();
	}
	#endregion

	#region SORT
	/// <summary>
	/// _ParentObject and both sort types are forwarded to OnShowPopup, the popup's entry point, in
	/// both paths. InSortType and InitType share one enum type, so a call that swaps them still
	/// compiles.
	/// </summary>
	public void ShowSortPopup(GameObject _ParentObject, TGSortPopup.PopupType _ePopupType, TGSortPopup.SortBtnTotalType InSortType, TGSortPopup.SortBtnTotalType InitType)
	{
		if (TGSortPopup.Instance)
		{
			TGSortPopup.Instance.OnShowPopup(_ParentObject, _ePopupType, InSortType, InitType);
		}
		else
		{
			StartCoroutine(ShowSortPopupRoutine(_ParentObject, _ePopupType, InSortType, InitType));
		}
	}

	IEnumerator ShowSortPopupRoutine(GameObject _ParentObject, TGSortPopup.PopupType _ePopupType, TGSortPopup.SortBtnTotalType InSortType, TGSortPopup.SortBtnTotalType InitType)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_sort", "prf", TGLoader.AssetType.PERMANENT, null, false));
		// Instantiate receives the loaded object directly and its result is cast with as, so no
		// separate prefab variable is kept.
		var popup = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_sort", "prf")) as GameObject;
		popup.transform.parent = UIRootCamera.transform;
		popup.transform.localPosition = Vector3.zero;
		popup.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		TGSortPopup.Instance.OnShowPopup(_ParentObject, _ePopupType, InSortType, InitType);
		TGWaitRing.Instance.Hide();
	}
	#endregion

	#region SKILL_TOOLTIP

	/// <summary>
	/// IsUlti defaults to false and travels with the position, skill, caster and exp values to
	/// ShowSkillInfo. This tooltip window is also used for leader skills.
	/// </summary>
	public void ShowSkillTooltip(Vector3 InPosition, int InSkillIndex, int InCasterIndex, int InExp, bool IsUlti = false)
	{
		if (TGSkillTooltip.Instance)
		{
			TGSkillTooltip.Instance.ShowSkillInfo(InPosition, InSkillIndex, InCasterIndex, InExp, IsUlti);
		}
		else
		{
			StartCoroutine(ShowSkillTooltipRoutine(InPosition, InSkillIndex, InCasterIndex, InExp, IsUlti));
		}
	}

	// UIWiz_SkillTooltip
	IEnumerator ShowSkillTooltipRoutine(Vector3 InPosition, int InSkillIndex, int InCasterIndex, int InExp, bool IsUlti)
	{
		// Loads UIWiz_SkillTooltip, the same prefab the leader skill routine uses. Whichever
		// tooltip is requested first creates the shared TGSkillTooltip instance.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWiz_SkillTooltip", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var SkillTooltipObjectPrf = TGLoader.Load("UI/UIWiz_SkillTooltip", "prf") as GameObject;
		var SkillTooltipObject = Instantiate(SkillTooltipObjectPrf);
		SkillTooltipObject.transform.parent = UIRootCamera.transform;
		SkillTooltipObject.transform.localPosition = Vector3.zero;
		SkillTooltipObject.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		TGSkillTooltip.Instance.ShowSkillInfo(InPosition, InSkillIndex, InCasterIndex, InExp, IsUlti);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Uses the same TGSkillTooltip window as ShowSkillTooltip but enters it through
	/// ShowLeaderSkillInfo, which takes only the position and skill index.
	/// </summary>
	public void ShowLeaderSkillTooltip(Vector3 InPosition, int InSkillIndex)
	{
		if (TGSkillTooltip.Instance)
		{
			TGSkillTooltip.Instance.ShowLeaderSkillInfo(InPosition, InSkillIndex);
		}
		else
		{
			StartCoroutine(ShowLeaderSkillTooltipRoutine(InPosition, InSkillIndex));
		}
	}

	// UIWiz_SkillTooltip
	IEnumerator ShowLeaderSkillTooltipRoutine(Vector3 InPosition, int InSkillIndex)
	{
		// Identical load to the skill tooltip routine apart from the final ShowLeaderSkillInfo
		// call.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWiz_SkillTooltip", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var SkillTooltipObjectPrf = TGLoader.Load("UI/UIWiz_SkillTooltip", "prf") as GameObject;
		var SkillTooltipObject = Instantiate(SkillTooltipObjectPrf);
		SkillTooltipObject.transform.parent = UIRootCamera.transform;
		SkillTooltipObject.transform.localPosition = Vector3.zero;
		SkillTooltipObject.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		TGSkillTooltip.Instance.ShowLeaderSkillInfo(InPosition, InSkillIndex);
		TGWaitRing.Instance.Hide();
	}


	/// <summary>
	/// Has no loading path. When no tooltip window exists there is nothing to hide, and the call
	/// does nothing.
	/// </summary>
	public void HideSkillTooltip()
	{
		if (TGSkillTooltip.Instance)
		{
			TGSkillTooltip.Instance.Hide();
		}

	}

	#endregion

	#region HERO MANAGE
	/// <summary>
	/// Opens the hero management main window and forwards the previous window in both paths.
	/// </summary>
	public void ShowHeroManage(GameObject InPrevWindow)
	{
		if (TGWndHeroManage.Instance)
		{
			TGWndHeroManage.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowHeroManageRoutine(InPrevWindow));
		}
	}

	IEnumerator ShowHeroManageRoutine(GameObject InPrevWindow)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Hero_Main", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var HeroManageObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Hero_Main","prf") as GameObject;
		var HeroManageObject = Instantiate(HeroManageObjectPrf);
		HeroManageObject.transform.parent = UIRootCamera.transform;
		HeroManageObject.transform.localPosition = Vector3.zero;
		HeroManageObject.transform.localScale = Vector3.one;

		// From here on most routines poll instead of waiting a fixed single frame. The loop yields
		// end-of-frame until the window's Instance is set, however many frames that takes, and the
		// ring stays up for as long as it waits.
		while(TGWndHeroManage.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndHeroManage.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}
	#endregion
	#region ITEM MANAGE
	/// <summary>
	/// WndType is forwarded to the equipment main window in both paths, so one instance serves
	/// every WndType value.
	/// </summary>
	public void ShowItemManage(GameObject InPrevWindow, TGWndItemManage.WndType WndType)
	{
		if (TGWndItemManage.Instance)
		{
			TGWndItemManage.Instance.Show(InPrevWindow, WndType);
		}
		else
		{
			StartCoroutine(ShowItemManageRoutine(InPrevWindow, WndType));
		}
	}

	IEnumerator ShowItemManageRoutine(GameObject InPrevWindow, TGWndItemManage.WndType WndType)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Equip_Main", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var ItemManageObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Equip_Main","prf") as GameObject;
		var ItemManageObject = Instantiate(ItemManageObjectPrf) as GameObject;
		ItemManageObject.transform.parent = UIRootCamera.transform;
		ItemManageObject.transform.localPosition = Vector3.zero;
		ItemManageObject.transform.localScale = Vector3.one;

		// Polls until TGWndItemManage registers, then shows it with the captured WndType.
		while(TGWndItemManage.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndItemManage.Instance.Show(InPrevWindow, WndType);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Both Equip and InItemIndex are handed to the stat detail popup. How they are used is decided
	/// by the popup's Show.
	/// </summary>
	public void ShowItemStatDetail(GameObject InPrevWindow, TGEquipments.TGEquipmentData Equip, int InItemIndex)
	{
		if (TGPopupEquipStatDetail.Instance)
		{
			TGPopupEquipStatDetail.Instance.Show(InPrevWindow, Equip, InItemIndex);
		}
		else
		{
			StartCoroutine(ShowItemStatDetailRoutine(InPrevWindow, Equip, InItemIndex));
		}
	}

	/// <summary>
	/// Loads UIWnd_Equip_Detail and polls for TGPopupEquipStatDetail.Instance before showing it.
	/// </summary>
	IEnumerator ShowItemStatDetailRoutine(GameObject InPrevWindow, TGEquipments.TGEquipmentData Equip, int InItemIndex)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Equip_Detail", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var ItemItemStatDetailObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Equip_Detail","prf") as GameObject;
		var ItemItemStatDetailObject = Instantiate(ItemItemStatDetailObjectPrf);
		ItemItemStatDetailObject.transform.parent = UIRootCamera.transform;
		ItemItemStatDetailObject.transform.localPosition = Vector3.zero;
		ItemItemStatDetailObject.transform.localScale = Vector3.one;

		while(TGPopupEquipStatDetail.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGPopupEquipStatDetail.Instance.Show(InPrevWindow, Equip, InItemIndex);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// ItemData is optional and defaults to null, which is forwarded as-is to the popup in both
	/// paths.
	/// </summary>
	public void ShowBagageItemDetail(GameObject InPrevWindow, TGItemsTable.Item ItemData = null)
	{
		if (TGPopupBagageItemDetail.Instance)
		{
			TGPopupBagageItemDetail.Instance.Show(InPrevWindow, ItemData);
		}
		else
		{
			StartCoroutine(ShowBagageItemDetailRoutine(InPrevWindow, ItemData));
		}
	}

	/// <summary>
	/// The routine's ItemData has no default. The public method always passes it explicitly, and
	/// null is passed along like any other value.
	/// </summary>
	IEnumerator ShowBagageItemDetailRoutine(GameObject InPrevWindow, TGItemsTable.Item ItemData)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_BagageItem_Detail", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var ItemItemStatDetailObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_BagageItem_Detail","prf") as GameObject;
		var ItemItemStatDetailObject = Instantiate(ItemItemStatDetailObjectPrf);
		ItemItemStatDetailObject.transform.parent = UIRootCamera.transform;
		ItemItemStatDetailObject.transform.localPosition = Vector3.zero;
		ItemItemStatDetailObject.transform.localScale = Vector3.one;

		while(TGPopupBagageItemDetail.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGPopupBagageItemDetail.Instance.Show(InPrevWindow, ItemData);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Forwards ItemData to the item search window. Here ItemData has no default, unlike the bagage
	/// detail method above.
	/// </summary>
	public void ShowBagageItemSearchl(GameObject InPrevWindow, TGItemsTable.Item ItemData)
	{
		if (TGWndBagageItemSearch.Instance)
		{
			TGWndBagageItemSearch.Instance.Show(InPrevWindow, ItemData);
		}
		else
		{
			StartCoroutine(ShowBagageItemSearchlRoutine(InPrevWindow, ItemData));
		}
	}

	/// <summary>
	/// Loads UIWnd_ItemSearch and polls for TGWndBagageItemSearch.Instance before showing it.
	/// </summary>
	IEnumerator ShowBagageItemSearchlRoutine(GameObject InPrevWindow, TGItemsTable.Item ItemData)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_ItemSearch", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var ItemItemSearchObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_ItemSearch","prf") as GameObject;
		var ItemItemSearchObject = Instantiate(ItemItemSearchObjectPrf);
		ItemItemSearchObject.transform.parent = UIRootCamera.transform;
		ItemItemSearchObject.transform.localPosition = Vector3.zero;
		ItemItemSearchObject.transform.localScale = Vector3.one;

		while(TGWndBagageItemSearch.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndBagageItemSearch.Instance.Show(InPrevWindow, ItemData);
		TGWaitRing.Instance.Hide();
	}
	#endregion
	#region HERO_MODIFY
	/// <summary>
	/// Opens the hero upgrade selection window, forwarding only the previous window.
	/// </summary>
	public void ShowHeroPromoteSelect(GameObject InPrevWindow)
	{
		if (TGWndHeroPromoteSelect.Instance)
		{
			TGWndHeroPromoteSelect.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowHeroPromoteSelectRoutine(InPrevWindow));
		}
	}

	IEnumerator ShowHeroPromoteSelectRoutine(GameObject InPrevWindow)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		// Two prefabs are loaded in sequence. UIWiz_HeroSlots_Advancement is only loaded, never
		// instantiated here, so its load is complete before the window built from
		// UIWnd_Hero_Upgrades is created. The second load starts only after the first has
		// finished.
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWiz_HeroSlots_Advancement", "prf", TGLoader.AssetType.PERMANENT, null, false));
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_Hero_Upgrades", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var HeroPromoteSelectObjectPrf = TGLoader.Load("UI/UIWnd_Hero_Upgrades","prf") as GameObject;
		var HeroPromoteSelectObject = Instantiate(HeroPromoteSelectObjectPrf);
		HeroPromoteSelectObject.transform.parent = UIRootCamera.transform;
		HeroPromoteSelectObject.transform.localPosition = Vector3.zero;
		HeroPromoteSelectObject.transform.localScale = Vector3.one;

		while(TGWndHeroPromoteSelect.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndHeroPromoteSelect.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Opens the hero limit-exceeded selection window, forwarding only the previous window.
	/// </summary>
	public void ShowHeroLimitExceedSelect(GameObject InPrevWindow)
	{
		if (TGWndHeroLimitExceedSelect.Instance)
		{
			TGWndHeroLimitExceedSelect.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowHeroLimitExceedSelectRoutine(InPrevWindow));
		}
	}

	IEnumerator ShowHeroLimitExceedSelectRoutine(GameObject InPrevWindow)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		// Same two-step load as the promote select routine. UIWiz_HeroSlots_Limit is loaded first
		// and not instantiated, then the window prefab is loaded, instantiated and polled for.
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWiz_HeroSlots_Limit", "prf", TGLoader.AssetType.PERMANENT, null, false));
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Hero_LimitExceeded_Select", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var HeroLimitExceedSelectObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Hero_LimitExceeded_Select","prf") as GameObject;
		var HeroLimitExceedSelectObject = Instantiate(HeroLimitExceedSelectObjectPrf);
		HeroLimitExceedSelectObject.transform.parent = UIRootCamera.transform;
		HeroLimitExceedSelectObject.transform.localPosition = Vector3.zero;
		HeroLimitExceedSelectObject.transform.localScale = Vector3.one;

		while(TGWndHeroLimitExceedSelect.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndHeroLimitExceedSelect.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Both lists are passed as references, not copies, so the window and the caller share the same
	/// list objects. isRaidParty defaults to false.
	/// </summary>
	public void ShowHeroSelect(GameObject InPrevWindow, List<long> InDisableList, List<long> InPositiveList ,bool isRaidParty = false)
	{
		if (TGWndHeroSelect.Instance)
		{
			TGWndHeroSelect.Instance.Show(InPrevWindow, InDisableList, InPositiveList, isRaidParty);
		}
		else
		{
			StartCoroutine(ShowHeroSelectRoutine(InPrevWindow, InDisableList, InPositiveList, isRaidParty));
		}
	}

	IEnumerator ShowHeroSelectRoutine(GameObject InPrevWindow, List<long> InDisableList, List<long> InPositiveList, bool isRaidParty)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		// UIWiz_HeroSlots finishes loading before UIWnd_Hero_List is requested, so the slot prefab
		// is ready when the list window is created.
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWiz_HeroSlots", "prf", TGLoader.AssetType.PERMANENT, null, false));
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Hero_List", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var HeroSelectNewObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Hero_List","prf") as GameObject;
		var HeroSelectNewObject = Instantiate(HeroSelectNewObjectPrf);
		HeroSelectNewObject.transform.parent = UIRootCamera.transform;
		HeroSelectNewObject.transform.localPosition = Vector3.zero;
		HeroSelectNewObject.transform.localScale = Vector3.one;

		while(TGWndHeroSelect.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndHeroSelect.Instance.Show(InPrevWindow, InDisableList, InPositiveList, isRaidParty);
		TGWaitRing.Instance.Hide();
	}


	/// <summary>
	/// InOnSelectCallback defaults to null and TmpFilter to EquipItemPartTypes.NA. Both are
	/// forwarded with DisableList in either path.
	/// </summary>
	public void ShowEquipmentSelect(GameObject InPrevWindow, List<long> DisableList, TGWndEquipmentSelect.OnSelectDelegate InOnSelectCallback = null, TGEnums.EquipItemPartTypes TmpFilter = TGEnums.EquipItemPartTypes.NA)
	{
		if (TGWndEquipmentSelect.Instance)
		{
			TGWndEquipmentSelect.Instance.Show(InPrevWindow, DisableList, InOnSelectCallback, TmpFilter);
		}
		else
		{
			StartCoroutine(ShowEquipmentSelectRoutine(InPrevWindow, DisableList, InOnSelectCallback, TmpFilter));
		}
	}

	IEnumerator ShowEquipmentSelectRoutine(GameObject InPrevWindow, List<long> DisableList, TGWndEquipmentSelect.OnSelectDelegate InOnSelectCallback = null, TGEnums.EquipItemPartTypes TmpFilter = TGEnums.EquipItemPartTypes.NA)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		// Loads UIWiz_ItemEquip before the UIWnd_Equip_List window, in that order, and only
		// instantiates the second.
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWiz_ItemEquip", "prf", TGLoader.AssetType.PERMANENT, null, false));
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Equip_List", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var EquipmentSelectObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Equip_List","prf") as GameObject;
		var EquipmentSelectObject = Instantiate(EquipmentSelectObjectPrf);
		EquipmentSelectObject.transform.parent = UIRootCamera.transform;
		EquipmentSelectObject.transform.localPosition = Vector3.zero;
		EquipmentSelectObject.transform.localScale = Vector3.one;

		while(TGWndEquipmentSelect.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndEquipmentSelect.Instance.Show(InPrevWindow, DisableList, InOnSelectCallback, TmpFilter);
		TGWaitRing.Instance.Hide();
	}


	/// <summary>
	/// Its routine is named ShowBagageSelectRoutine. ItemType is forwarded to TGWndItemBagage in
	/// both paths.
	/// </summary>
	public void ShowInventorySelect(GameObject InPrevWindow, TGEnums.ItemTypes ItemType)
	{
		if (TGWndItemBagage.Instance)
		{
			TGWndItemBagage.Instance.Show(InPrevWindow, ItemType);
		}
		else
		{
			StartCoroutine(ShowBagageSelectRoutine(InPrevWindow, ItemType));
		}
	}

	/// <summary>
	/// Loads UIWnd_Bagage_List and polls for TGWndItemBagage.Instance before showing it with
	/// ItemType.
	/// </summary>
	IEnumerator ShowBagageSelectRoutine(GameObject InPrevWindow, TGEnums.ItemTypes ItemType)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Bagage_List", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var BagageSelectObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Bagage_List","prf") as GameObject;
		var BagageSelectObject = Instantiate(BagageSelectObjectPrf);
		BagageSelectObject.transform.parent = UIRootCamera.transform;
		BagageSelectObject.transform.localPosition = Vector3.zero;
		BagageSelectObject.transform.localScale = Vector3.one;

		while(TGWndItemBagage.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndItemBagage.Instance.Show(InPrevWindow, ItemType);
		TGWaitRing.Instance.Hide();
	}


	/// <summary>
	/// InProperCategory is passed as a list reference, along with the hero id and an optional part
	/// filter that defaults to NA.
	/// </summary>
	public void ShowEquipItemNew(GameObject InPrevWindow, long InHeroID, List<TGEnums.EquipItemCategory> InProperCategory, TGEnums.EquipItemPartTypes TmpFilter = TGEnums.EquipItemPartTypes.NA)
	{
		if (TGWndEquipItem.Instance)
		{
			TGWndEquipItem.Instance.Show(InPrevWindow, InHeroID, InProperCategory, TmpFilter);
		}
		else
		{
			StartCoroutine(ShowEquipItemNewRoutine(InPrevWindow, InHeroID, InProperCategory, TmpFilter));
		}
	}

	/// <summary>
	/// Loads UIWnd_Equip_StatsComparison from the UI root folder rather than UI_new, and polls for
	/// TGWndEquipItem.
	/// </summary>
	IEnumerator ShowEquipItemNewRoutine(GameObject InPrevWindow, long InHeroID, List<TGEnums.EquipItemCategory> InProperCategory, TGEnums.EquipItemPartTypes TmpFilter = TGEnums.EquipItemPartTypes.NA)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_Equip_StatsComparison", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var EquipItemObjectPrf = TGLoader.Load("UI/UIWnd_Equip_StatsComparison","prf") as GameObject;
		var EquipItemObject = Instantiate(EquipItemObjectPrf);
		EquipItemObject.transform.parent = UIRootCamera.transform;
		EquipItemObject.transform.localPosition = Vector3.zero;
		EquipItemObject.transform.localScale = Vector3.one;

		while(TGWndEquipItem.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndEquipItem.Instance.Show(InPrevWindow, InHeroID, InProperCategory, TmpFilter);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Opens the upgrade progress window for one hero id.
	/// </summary>
	public void ShowHeroPromoteNew(GameObject InPrevWindow, long InHeroID)
	{
		if (TGWndHeroPromote.Instance)
		{
			TGWndHeroPromote.Instance.Show(InPrevWindow, InHeroID);
		}
		else
		{
			StartCoroutine(ShowHeroPromoteNewRoutine(InPrevWindow, InHeroID));
		}
	}

	/// <summary>
	/// Loads UIWnd_Hero_Upgrades_Progress. No slot prefab is loaded beforehand here, unlike the
	/// selection routine.
	/// </summary>
	IEnumerator ShowHeroPromoteNewRoutine(GameObject InPrevWindow, long InHeroID)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Hero_Upgrades_Progress", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var HeroPromoteNewObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Hero_Upgrades_Progress","prf") as GameObject;
		var HeroPromoteNewObject = Instantiate(HeroPromoteNewObjectPrf);
		HeroPromoteNewObject.transform.parent = UIRootCamera.transform;
		HeroPromoteNewObject.transform.localPosition = Vector3.zero;
		HeroPromoteNewObject.transform.localScale = Vector3.one;

		while(TGWndHeroPromote.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndHeroPromote.Instance.Show(InPrevWindow, InHeroID);
		TGWaitRing.Instance.Hide();
	}


	/// <summary>
	/// Opens the hero limit-exceeded progress window for InHeroID.
	/// </summary>
	public void ShowHeroLimitExceed(GameObject InPrevWindow, long InHeroID)
	{
		if (TGWndHeroLimitExceed.Instance)
		{
			TGWndHeroLimitExceed.Instance.Show(InPrevWindow, InHeroID);
		}
		else
		{
			StartCoroutine(ShowHeroLimitExceedRoutine(InPrevWindow, InHeroID));
		}
	}

	/// <summary>
	/// Loads UIWnd_Hero_LimitExceeded_Progress and polls until the window exists.
	/// </summary>
	IEnumerator ShowHeroLimitExceedRoutine(GameObject InPrevWindow, long InHeroID)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Hero_LimitExceeded_Progress", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var HeroLimitExceedObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Hero_LimitExceeded_Progress","prf") as GameObject;
		var HeroLimitExceedObject = Instantiate(HeroLimitExceedObjectPrf);
		HeroLimitExceedObject.transform.parent = UIRootCamera.transform;
		HeroLimitExceedObject.transform.localPosition = Vector3.zero;
		HeroLimitExceedObject.transform.localScale = Vector3.one;

		while(TGWndHeroLimitExceed.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndHeroLimitExceed.Instance.Show(InPrevWindow, InHeroID);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Equipment counterpart of ShowHeroLimitExceedSelect. Its routine loads only the window
	/// prefab, with no slot prefab first.
	/// </summary>
	public void ShowEquipLimitExceedSelect(GameObject InPrevWindow)
	{
		if (TGWndEquipLimitExceedSelect.Instance)
		{
			TGWndEquipLimitExceedSelect.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowEquipLimitExceedSelectRoutine(InPrevWindow));
		}
	}

	IEnumerator ShowEquipLimitExceedSelectRoutine(GameObject InPrevWindow)
	{
		// Loads UIWnd_Equip_LimitExceeded_Select and polls for TGWndEquipLimitExceedSelect.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Equip_LimitExceeded_Select", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var EquipLimitExceedSelectObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Equip_LimitExceeded_Select","prf") as GameObject;
		var EquipLimitExceedSelectObject = Instantiate(EquipLimitExceedSelectObjectPrf);
		EquipLimitExceedSelectObject.transform.parent = UIRootCamera.transform;
		EquipLimitExceedSelectObject.transform.localPosition = Vector3.zero;
		EquipLimitExceedSelectObject.transform.localScale = Vector3.one;

		while(TGWndEquipLimitExceedSelect.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndEquipLimitExceedSelect.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}


	/// <summary>
	/// Takes a hero id and forwards it to the equipment limit-exceeded progress window.
	/// </summary>
	public void ShowEquipLimitExceed(GameObject InPrevWindow, long InHeroID)
	{
		if (TGWndEquipLimitExceed.Instance)
		{
			TGWndEquipLimitExceed.Instance.Show(InPrevWindow, InHeroID);
		}
		else
		{
			StartCoroutine(ShowEquipLimitExceedRoutine(InPrevWindow, InHeroID));
		}
	}

	IEnumerator ShowEquipLimitExceedRoutine(GameObject InPrevWindow, long InHeroID)
	{
		// The local variable names mention heroes, but the prefab loaded is
		// UIWnd_Equip_LimitExceeded_Progress and the instance polled is TGWndEquipLimitExceed.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Equip_LimitExceeded_Progress", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var HeroLimitExceedObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Equip_LimitExceeded_Progress","prf") as GameObject;
		var HeroLimitExceedObject = Instantiate(HeroLimitExceedObjectPrf);
		HeroLimitExceedObject.transform.parent = UIRootCamera.transform;
		HeroLimitExceedObject.transform.localPosition = Vector3.zero;
		HeroLimitExceedObject.transform.localScale = Vector3.one;

		while(TGWndEquipLimitExceed.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndEquipLimitExceed.Instance.Show(InPrevWindow, InHeroID);
		TGWaitRing.Instance.Hide();
	}
	#endregion
	#region PORTAL_PROMOTE_RESULT
	/// <summary>
	/// Takes a hero index as an int, not the long hero id the other promote windows receive.
	/// </summary>
	public void ShowHeroPromoteResult(GameObject InPrevWindow, int InHeroIndex)
	{
		if (TGWndHeroPromoteResult.Instance)
		{
			TGWndHeroPromoteResult.Instance.Show(InPrevWindow, InHeroIndex);
		}
		else
		{
			StartCoroutine(ShowHeroPromoteResultRoutine(InPrevWindow, InHeroIndex));
		}
	}

	IEnumerator ShowHeroPromoteResultRoutine(GameObject InPrevWindow, int InHeroIndex)
	{
		// Loads from the UI/GaChya folder, then polls for TGWndHeroPromoteResult before showing it
		// with the index.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/GaChya/UIWnd_HeroPromoteResult", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var HeroPromoteResultObjectPrf = TGLoader.Load("UI/GaChya/UIWnd_HeroPromoteResult","prf") as GameObject;
		var HeroPromoteResultObject = Instantiate(HeroPromoteResultObjectPrf);
		HeroPromoteResultObject.transform.parent = UIRootCamera.transform;
		HeroPromoteResultObject.transform.localPosition = Vector3.zero;
		HeroPromoteResultObject.transform.localScale = Vector3.one;

		while(TGWndHeroPromoteResult.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndHeroPromoteResult.Instance.Show(InPrevWindow, InHeroIndex);
		TGWaitRing.Instance.Hide();
	}
	#endregion
	#region Battle - Formation
	/// <summary>
	/// InTargetParty is forwarded to the formation window in both paths.
	/// </summary>
	public void ShowFormationSelect(GameObject InPrevWindow, int InTargetParty)
	{
		if (TGWndFormationSelect.Instance)
		{
			TGWndFormationSelect.Instance.Show(InPrevWindow, InTargetParty);
		}
		else
		{
			StartCoroutine(ShowFormationSelectRoutine(InPrevWindow, InTargetParty));
		}
	}

	// UIWnd_Formation
	IEnumerator ShowFormationSelectRoutine(GameObject InPrevWindow, int InTargetParty)
	{
		// Loads UIWiz_Formation_List_slot before the formation window prefab, instantiates only
		// the window, then polls for its Instance.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWiz_Formation_List_slot", "prf", TGLoader.AssetType.PERMANENT, null, false));
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Formation", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var FormationSelectObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_Formation","prf") as GameObject;
		var FormationSelectObject = Instantiate(FormationSelectObjectPrf);
		FormationSelectObject.transform.parent = UIRootCamera.transform;
		FormationSelectObject.transform.localPosition = Vector3.zero;
		FormationSelectObject.transform.localScale = Vector3.one;

		while(TGWndFormationSelect.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndFormationSelect.Instance.Show(InPrevWindow, InTargetParty);
		TGWaitRing.Instance.Hide();
	}
	#endregion

	/// <summary>
	/// Opens the hero and item gacha window. The gacha result methods at the top hide this same
	/// window before playing a result.
	/// </summary>
	public void ShowGacha(GameObject InPrevWindow)
	{
		if (TGWndGacha.Instance)
		{
			TGWndGacha.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowGachaRoutine(InPrevWindow));
		}
	}

	IEnumerator ShowGachaRoutine(GameObject InPrevWindow)
	{
		// Loads UIWnd_HeroItem_Gacha and polls until TGWndGacha registers.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_HeroItem_Gacha", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var GachaObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_HeroItem_Gacha","prf") as GameObject;
		var GachaObject = Instantiate(GachaObjectPrf);
		GachaObject.transform.parent = UIRootCamera.transform;
		GachaObject.transform.localPosition = Vector3.zero;
		GachaObject.transform.localScale = Vector3.one;

		while(TGWndGacha.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndGacha.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Both paths go through the static TGUIWndGachaInfo.DelayPacketGachaWeight, so the window is
	/// shown or loaded only when its callback runs. The existence check is made before that delay,
	/// so the branch taken reflects the window state at request time.
	/// </summary>
	public void ShowGachaInfo(int InScoutIndex, bool IsHero)
	{
		if (TGUIWndGachaInfo.Instance)
		{
			TGUIWndGachaInfo.DelayPacketGachaWeight(() =>
			{
				TGUIWndGachaInfo.Instance.Show(InScoutIndex, IsHero);
			});
		}
		else
		{
			TGUIWndGachaInfo.DelayPacketGachaWeight(() =>
			{
				StartCoroutine(ShowGachaInfoRoutine(InScoutIndex, IsHero));
			});
		}
	}
	 
	IEnumerator ShowGachaInfoRoutine(int InScoutIndex, bool IsHero)
	{
		// Loads UIWnd_GachaInfo and polls for the window, then shows it with the scout index and
		// hero flag captured by the callback.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_GachaInfo", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var GachaObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_GachaInfo","prf") as GameObject;
		var GachaObject = Instantiate(GachaObjectPrf);
		GachaObject.transform.parent = UIRootCamera.transform;
		GachaObject.transform.localPosition = Vector3.zero;
		GachaObject.transform.localScale = Vector3.one;

		while(TGUIWndGachaInfo.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGUIWndGachaInfo.Instance.Show(InScoutIndex, IsHero);
		TGWaitRing.Instance.Hide();
	}

	#region ITEM_SHOP
	/// <summary>
	/// reservedType defaults to ItemShopEnum.Use and is forwarded in both paths.
	/// </summary>
	public void ShowItemShop(GameObject InPrevWindow, TGWndItemShop.ItemShopEnum reservedType = TGWndItemShop.ItemShopEnum.Use)
	{
		if (TGWndItemShop.Instance)
		{
			TGWndItemShop.Instance.Show(InPrevWindow, reservedType);
		}
		else
		{
			StartCoroutine(ShowItemShopRoutine(InPrevWindow, reservedType));
		}
	}

	IEnumerator ShowItemShopRoutine(GameObject InPrevWindow, TGWndItemShop.ItemShopEnum reservedType)
	{
		// Loads UIWnd_ItemShop and polls until TGWndItemShop registers.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_ItemShop", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var ItemShopObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_ItemShop", "prf") as GameObject;
		var ItemShopObject = Instantiate(ItemShopObjectPrf);
		ItemShopObject.transform.parent = UIRootCamera.transform;
		ItemShopObject.transform.localPosition = Vector3.zero;
		ItemShopObject.transform.localScale = Vector3.one;

		while(TGWndItemShop.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndItemShop.Instance.Show(InPrevWindow, reservedType);
		TGWaitRing.Instance.Hide();
	}
	#endregion

	/// <summary>
	/// Raid selection takes no arguments. Show is given null as the previous window in both paths.
	/// </summary>
	public void ShowRaidSelect()
	{
		if (TGWndRaidSelect.Instance)
		{
			TGWndRaidSelect.Instance.Show(null);
		}
		else
		{
			StartCoroutine(ShowRaidSelectRoutine());
		}
	}

	IEnumerator ShowRaidSelectRoutine()
	{
		// Loads UIWnd_RaidSelect and polls for TGWndRaidSelect before showing it.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_RaidSelect", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var RaidSelectObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_RaidSelect", "prf") as GameObject;
		var RaidSelectObject = Instantiate(RaidSelectObjectPrf);
		RaidSelectObject.transform.parent = UIRootCamera.transform;
		RaidSelectObject.transform.localPosition = Vector3.zero;
		RaidSelectObject.transform.localScale = Vector3.one;

		while(TGWndRaidSelect.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndRaidSelect.Instance.Show(null);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Forwards InPrevWindow to the event selection detail window.
	/// </summary>
	public void ShowEventSelectDetail(GameObject InPrevWindow)
	{
		if (TGWndEventSelectDetail.Instance)
		{
			TGWndEventSelectDetail.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowEventSelectDetailRoutine(InPrevWindow));
		}
	}

	/// <summary>
	/// Public, so other code can start it directly. Called that way it skips the existence check in
	/// ShowEventSelectDetail and instantiates a new copy every time.
	/// </summary>
	public IEnumerator ShowEventSelectDetailRoutine(GameObject InPrevWindow)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
		TGLoader.Instance.StartCoroutine(
			TGLoader.LoadAsync("UI/UI_new/UIWnd_EventSelectDetail", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var EventSelectDetailObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_EventSelectDetail", "prf") as GameObject;
		var EventSelectDetailObject = Instantiate(EventSelectDetailObjectPrf);
		EventSelectDetailObject.transform.parent = UIRootCamera.transform;
		EventSelectDetailObject.transform.localPosition = Vector3.zero;
		EventSelectDetailObject.transform.localScale = Vector3.one;

		while(TGWndEventSelectDetail.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndEventSelectDetail.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Forwards InPrevWindow to the raid selection detail window.
	/// </summary>
	public void ShowRaidSelectDetail(GameObject InPrevWindow)
	{
		if (TGWndRaidSelectDetail.Instance)
		{
			TGWndRaidSelectDetail.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowRaidSelectDetailRoutine(InPrevWindow));
		}
	}

	IEnumerator ShowRaidSelectDetailRoutine(GameObject InPrevWindow)
	{
		// Loads UIWnd_RaidSelectDetail and polls for its window.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_RaidSelectDetail", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var RaidSelectDetailObjectPrf = TGLoader.Load("UI/UI_new/UIWnd_RaidSelectDetail", "prf") as GameObject;
		var RaidSelectDetailObject = Instantiate(RaidSelectDetailObjectPrf);
		RaidSelectDetailObject.transform.parent = UIRootCamera.transform;
		RaidSelectDetailObject.transform.localPosition = Vector3.zero;
		RaidSelectDetailObject.transform.localScale = Vector3.one;

		while(TGWndRaidSelectDetail.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndRaidSelectDetail.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Passes null as the previous window, like ShowRaidSelect.
	/// </summary>
	public void ShowEventSelect()
	{
		if (TGWndEventSelect.Instance)
		{
			TGWndEventSelect.Instance.Show(null);
		}
		else
		{
			StartCoroutine(ShowEventSelectRoutine());
		}
	}

	IEnumerator ShowEventSelectRoutine()
	{
		// Loads UIWnd_EventSelect and polls until TGWndEventSelect registers.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
		TGLoader.Instance.StartCoroutine(
			TGLoader.LoadAsync("UI/UI_new/UIWnd_EventSelect", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var EventSelectPrf = TGLoader.Load("UI/UI_new/UIWnd_EventSelect", "prf") as GameObject;
		var EventSelectObject = Instantiate(EventSelectPrf);
		EventSelectObject.transform.parent = UIRootCamera.transform;
		EventSelectObject.transform.localPosition = Vector3.zero;
		EventSelectObject.transform.localScale = Vector3.one;

		while(TGWndEventSelect.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndEventSelect.Instance.Show(null);
		TGWaitRing.Instance.Hide();
	}


	#region QUEST
	//퀘스트창이 보이도록 한다.
	public void ShowSubQuest(GameObject InPrevWindow, bool InIsTown, int owner = -1, int townIndex = -1)
	{
		// owner and townIndex default to -1 and, together with InIsTown, are forwarded unchanged.
		// This method does not interpret the values.
		if (TGWndSubQuest.Instance)
		{
			TGWndSubQuest.Instance.Show(InPrevWindow, InIsTown, owner, townIndex);
		}
		else
		{
			StartCoroutine(ShowSubQuestRoutine(InPrevWindow, InIsTown, owner, townIndex));
		}
	}

	IEnumerator ShowSubQuestRoutine(GameObject InPrevWindow, bool InIsTown, int owner = -1, int townIndex = -1)
	{
		// Quest prefabs are loaded from UI/UI_new/Quest. ShowSubQuest always supplies all four
		// arguments, so the routine receives the caller's values.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/Quest/UIWnd_SubQuest", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var SubQuestPrf = TGLoader.Load("UI/UI_new/Quest/UIWnd_SubQuest", "prf") as GameObject;
		var SubQuestObject = Instantiate(SubQuestPrf);
		SubQuestObject.transform.parent = UIRootCamera.transform;
		SubQuestObject.transform.localPosition = Vector3.zero;
		SubQuestObject.transform.localScale = Vector3.one;

		while(TGWndSubQuest.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndSubQuest.Instance.Show(InPrevWindow, InIsTown, owner, townIndex);
		TGWaitRing.Instance.Hide();
	}

	//지역선택창이 보이도록 한다.
	public void ShowSubQuestSelRegion(GameObject InPrevWindow)
	{
		// Region selection for sub quests forwards only the previous window.
		if (TGWndSubQuestSelRegion.Instance)
		{
			TGWndSubQuestSelRegion.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowSubQuestSelRegionRoutine(InPrevWindow));
		}
	}

	IEnumerator ShowSubQuestSelRegionRoutine(GameObject InPrevWindow)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/Quest/UIWnd_SubQuestSelRegion", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var SubQuestPrf = TGLoader.Load("UI/UI_new/Quest/UIWnd_SubQuestSelRegion", "prf") as GameObject;
		var SubQuestObject = Instantiate(SubQuestPrf);
		SubQuestObject.transform.parent = UIRootCamera.transform;
		SubQuestObject.transform.localPosition = Vector3.zero;
		SubQuestObject.transform.localScale = Vector3.one;

		while(TGWndSubQuestSelRegion.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndSubQuestSelRegion.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}

	//상세보기
	public void ShowSubQuestDetail(int InRelQuestIndex, bool InIsTown, int InRelTownIndex)
	{
		// The detail window is keyed by quest index, town flag and town index, and takes no
		// previous window.
		if (TGWndSubQuestDetail.Instance)
		{
			TGWndSubQuestDetail.Instance.Show(InRelQuestIndex, InIsTown, InRelTownIndex);
		}
		else
		{
			StartCoroutine(ShowSubQuestDetailRoutine(InRelQuestIndex, InIsTown, InRelTownIndex));
		}
	}

	IEnumerator ShowSubQuestDetailRoutine(int InRelQuestIndex, bool InIsTown, int InRelTownIndex)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/Quest/UIWnd_SubQuestDetail", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var SubQuestPrf = TGLoader.Load("UI/UI_new/Quest/UIWnd_SubQuestDetail", "prf") as GameObject;
		var SubQuestObject = Instantiate(SubQuestPrf);
		SubQuestObject.transform.parent = UIRootCamera.transform;
		SubQuestObject.transform.localPosition = Vector3.zero;
		SubQuestObject.transform.localScale = Vector3.one;

		while(TGWndSubQuestDetail.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndSubQuestDetail.Instance.Show(InRelQuestIndex, InIsTown, InRelTownIndex);
		TGWaitRing.Instance.Hide();
	}

	//서브퀘스트 완료 창
	public void ShowSubQuestComplete(int InRelQuestIndex, bool isSenario)
	{
		// isSenario picks one of two separate windows, TGWndSubQuestCompleteSenario or
		// TGWndSubQuestComplete, and each is checked for its own Instance. Both missing-window
		// cases start the same routine, which reads the flag again to choose the prefab. The
		// Senario window's Show takes only the quest index.
		if (isSenario)
		{
			if (TGWndSubQuestCompleteSenario.Instance)
				TGWndSubQuestCompleteSenario.Instance.Show(InRelQuestIndex);
			else
				StartCoroutine(ShowSubQuestCompleteRoutine(InRelQuestIndex, isSenario));
		}
		else if (TGWndSubQuestComplete.Instance)
		{
			TGWndSubQuestComplete.Instance.Show(InRelQuestIndex, isSenario);
		}
		else
		{
			StartCoroutine(ShowSubQuestCompleteRoutine(InRelQuestIndex, isSenario));
		}
	}

	IEnumerator ShowSubQuestCompleteRoutine(int InRelQuestIndex, bool isSenario)
	{
		// Each branch shows its window immediately after Instantiate, with no frame wait or
		// polling. Each complete window's Instance must therefore already be set when Instantiate
		// returns.
		TGWaitRing.Instance.Show("UILoading", true);
		if (isSenario)
		{
			yield return
				TGLoader.Instance.StartCoroutine(
					TGLoader.LoadAsync("UI/UI_new/Quest/UIWnd_SubQuestCompleteSenario", "prf", TGLoader.AssetType.PERMANENT, null, false));
			var SubQuestPrf = TGLoader.Load("UI/UI_new/Quest/UIWnd_SubQuestCompleteSenario", "prf") as GameObject;
			var SubQuestObject = Instantiate(SubQuestPrf);
			SubQuestObject.transform.parent = UIRootCamera.transform;
			SubQuestObject.transform.localPosition = Vector3.zero;
			SubQuestObject.transform.localScale = Vector3.one;

			TGWndSubQuestCompleteSenario.Instance.Show(InRelQuestIndex);
		}
		else
		{
			yield return
				TGLoader.Instance.StartCoroutine(
					TGLoader.LoadAsync("UI/UI_new/Quest/UIWnd_SubQuestComplete", "prf", TGLoader.AssetType.PERMANENT, null, false));
			var SubQuestPrf = TGLoader.Load("UI/UI_new/Quest/UIWnd_SubQuestComplete", "prf") as GameObject;
			var SubQuestObject = Instantiate(SubQuestPrf);
			SubQuestObject.transform.parent = UIRootCamera.transform;
			SubQuestObject.transform.localPosition = Vector3.zero;
			SubQuestObject.transform.localScale = Vector3.one;

			TGWndSubQuestComplete.Instance.Show(InRelQuestIndex, isSenario);
		}
		TGWaitRing.Instance.Hide();
	}
	#endregion


	/// <summary>
	/// Forwards the previous window to the raid room list.
	/// </summary>
	public void ShowRaidRoomList(GameObject InPrevWindow)
	{
		if (TGWndRaidRoomList.Instance)
		{
			TGWndRaidRoomList.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowRaidRoomListRoutine(InPrevWindow));
		}
	}

	IEnumerator ShowRaidRoomListRoutine(GameObject InPrevWindow)
	{
		// Loads UIWnd_RaidRoomList and polls for TGWndRaidRoomList.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
		TGLoader.Instance.StartCoroutine(
			TGLoader.LoadAsync("UI/UI_new/UIWnd_RaidRoomList", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var RaidRoomListPrf = TGLoader.Load("UI/UI_new/UIWnd_RaidRoomList", "prf") as GameObject;
		var RaidRoomListObject = Instantiate(RaidRoomListPrf);
		RaidRoomListObject.transform.parent = UIRootCamera.transform;
		RaidRoomListObject.transform.localPosition = Vector3.zero;
		RaidRoomListObject.transform.localScale = Vector3.one;

		while(TGWndRaidRoomList.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndRaidRoomList.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Forwards the previous window to the raid room window.
	/// </summary>
	public void ShowRaidRoom(GameObject InPrevWindow)
	{
		if (TGWndRaidRoom.Instance)
		{
			TGWndRaidRoom.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowRaidRoomRoutine(InPrevWindow));
		}
	}

	IEnumerator ShowRaidRoomRoutine(GameObject InPrevWindow)
	{
		// Loads UIWnd_RaidRoom and polls until TGWndRaidRoom registers.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
		TGLoader.Instance.StartCoroutine(
			TGLoader.LoadAsync("UI/UI_new/UIWnd_RaidRoom", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var RaidRoomPrf = TGLoader.Load("UI/UI_new/UIWnd_RaidRoom", "prf") as GameObject;
		var RaidRoomObject = Instantiate(RaidRoomPrf);
		RaidRoomObject.transform.parent = UIRootCamera.transform;
		RaidRoomObject.transform.localPosition = Vector3.zero;
		RaidRoomObject.transform.localScale = Vector3.one;

		while(TGWndRaidRoom.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWndRaidRoom.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}

	#region Gift
	/// <summary>
	/// Opens the gift list. Its routine is named ShowGifRoutine.
	/// </summary>
	public void ShowGift(GameObject InPrevWindow)
	{
		if (TGWndGiftList.Instance)
		{
			TGWndGiftList.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowGifRoutine(InPrevWindow));
		}
	}

	IEnumerator ShowGifRoutine(GameObject InPrevWindow)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Gift_List","prf", TGLoader.AssetType.PERMANENT, null, false));
		var UIGift = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_Gift_List","prf")) as GameObject;
		UIGift.transform.parent = UIRootCamera.transform;
		UIGift.transform.localPosition = Vector3.zero;
		UIGift.transform.localScale = Vector3.one;
		// The gift routine uses the single end-of-frame wait rather than polling.
		yield return TGUtil.WaitForEndOfFrame;
		TGWndGiftList.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}
	#endregion


	#region TGUIWindow
	/// <summary>
	/// The achievements window takes no arguments.
	/// </summary>
	public void ShowAchievements()
	{
		if (TGWndAchievements.Instance)
		{
			TGWndAchievements.Instance.Show();
		}
		else
		{
			StartCoroutine(ShowAchievementsRoutine());
		}
	}

	IEnumerator ShowAchievementsRoutine()
	{
		// Loads UIWnd_Achievements and shows it after one end-of-frame wait.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Achievements", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var UIAchievement = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_Achievements", "prf")) as GameObject;
		UIAchievement.transform.parent = UIRootCamera.transform;
		UIAchievement.transform.localPosition = Vector3.zero;
		UIAchievement.transform.localScale = Vector3.one;
		yield return TGUtil.WaitForEndOfFrame;
		TGWndAchievements.Instance.Show();
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Opens the friend main menu. This is separate from ShowFriend, which opens TGUIWndFriendMgr
	/// from a different prefab.
	/// </summary>
	public void ShowFriendMenu()
	{
		if (TGWndFriendMain.Instance)
		{
			TGWndFriendMain.Instance.Show();
		}
		else
		{
			StartCoroutine(ShowFriendMenuRoutine());
		}
	}

	IEnumerator ShowFriendMenuRoutine()
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Friend_Main", "prf", TGLoader.AssetType.PERMANENT, null, false));


		var UIFriend = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_Friend_Main", "prf")) as GameObject;
		UIFriend.transform.parent = UIRootCamera.transform;
		UIFriend.transform.localPosition = Vector3.zero;
		UIFriend.transform.localScale = Vector3.one;
		yield return TGUtil.WaitForEndOfFrame;
		TGWndFriendMain.Instance.Show();
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// WndType is forwarded to TGUIWndFriendMgr in both paths, so one manager instance serves every
	/// FriendWndType value.
	/// </summary>
	public void ShowFriend(TGUIWndFriendMgr.FriendWndType WndType)
	{
		if (TGUIWndFriendMgr.Instance)
		{
			TGUIWndFriendMgr.Instance.Show(WndType);
		}
		else
		{
			StartCoroutine(ShowFriendRoutine(WndType));
		}
	}

	IEnumerator ShowFriendRoutine(TGUIWndFriendMgr.FriendWndType WndType)
	{
		// Loads UIWnd_Friend, not UIWnd_Friend_Main, and shows the manager after one frame.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Friend", "prf", TGLoader.AssetType.PERMANENT, null, false));


		var UIFriend = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_Friend", "prf")) as GameObject;
		UIFriend.transform.parent = UIRootCamera.transform;
		UIFriend.transform.localPosition = Vector3.zero;
		UIFriend.transform.localScale = Vector3.one;
		yield return TGUtil.WaitForEndOfFrame;

		TGUIWndFriendMgr.Instance.Show(WndType);
		TGWaitRing.Instance.Hide();
	}

	//시나리오.
	public void ShowScenario(GameObject InPrevWindow)
	{
		// Forwards the previous window to the scenario window.
		if (TGWndScenario.Instance)
		{
			TGWndScenario.Instance.Show(InPrevWindow);
		}
		else
		{
			StartCoroutine(ShowScenarioRoutine(InPrevWindow));
		}
	}

	IEnumerator ShowScenarioRoutine(GameObject InPrevWindow)
	{
		// Loads UIWnd_Scenario and shows it after one end-of-frame wait.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Scenario", "prf", TGLoader.AssetType.PERMANENT, null, false));

		var UIMail = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_Scenario", "prf")) as GameObject;
		UIMail.transform.parent = UIRootCamera.transform;
		UIMail.transform.localPosition = Vector3.zero;
		UIMail.transform.localScale = Vector3.one;
		yield return TGUtil.WaitForEndOfFrame;
		TGWndScenario.Instance.Show(InPrevWindow);
		TGWaitRing.Instance.Hide();
	}

	//메뉴.
	public void ShowMenu()
	{
		// The menu window takes no arguments.
		if (TGUIWndMenu.Instance)
		{
			TGUIWndMenu.Instance.Show();
		}
		else
		{
			StartCoroutine(ShowMenuRoutine());
		}
	}

	IEnumerator ShowMenuRoutine()
	{
		// Loads UIWnd_Menu and shows it after one frame.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Menu", "prf", TGLoader.AssetType.PERMANENT, null, false));

		var UIMenu = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_Menu", "prf")) as GameObject;
		UIMenu.transform.parent = UIRootCamera.transform;
		UIMenu.transform.localPosition = Vector3.zero;
		UIMenu.transform.localScale = Vector3.one;
		yield return TGUtil.WaitForEndOfFrame;
		TGUIWndMenu.Instance.Show();
		TGWaitRing.Instance.Hide();
	}

    public void ShowLinkAccount()
    {
        // Opens the account link window. It takes no arguments and follows the same exists-or-load
        // pattern.
        if (TGUIWndLinkAccount.Instance)
        {
            TGUIWndLinkAccount.Instance.Show();
        }
        else
        {
            StartCoroutine(ShowLinkAccountRoutine());
        }
    }

    IEnumerator ShowLinkAccountRoutine()
    {
        // Loads UIWnd_LinkAccount and shows it after one end-of-frame wait.
        TGWaitRing.Instance.Show("UILoading", true);
        yield return
            TGLoader.Instance.StartCoroutine(
                TGLoader.LoadAsync("UI/UI_new/UIWnd_LinkAccount", "prf", TGLoader.AssetType.PERMANENT, null, false));

        var UIMenu = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_LinkAccount", "prf")) as GameObject;
        UIMenu.transform.parent = UIRootCamera.transform;
        UIMenu.transform.localPosition = Vector3.zero;
        UIMenu.transform.localScale = Vector3.one;
        yield return TGUtil.WaitForEndOfFrame;
        TGUIWndLinkAccount.Instance.Show();
        TGWaitRing.Instance.Hide();
    }

    public void ShowNotice()
	{
		// Opens TGUINotice, loading UIWnd_Notice only when no notice window exists.
		if (TGUINotice.Instance)
		{
			TGUINotice.Instance.Show();
		}
		else
		{
			StartCoroutine(ShowNoticeRoutine());
		}
	}

	IEnumerator ShowNoticeRoutine()
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Notice", "prf", TGLoader.AssetType.PERMANENT, null, false));

		var UINotice = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_Notice", "prf")) as GameObject;
		UINotice.transform.parent = UIRootCamera.transform;
		UINotice.transform.localPosition = Vector3.zero;
		UINotice.transform.localScale = Vector3.one;
		yield return TGUtil.WaitForEndOfFrame;
		TGUINotice.Instance.Show();
		TGWaitRing.Instance.Hide();
	}

	public void ShowGameSet()
	{
		// Opens TGUISetting, which is built from the UIWnd_Setting prefab.
		if (TGUISetting.Instance)
		{
			TGUISetting.Instance.Show();
		}
		else
		{
			StartCoroutine(ShowGameSetRoutine());
		}
	}

	IEnumerator ShowGameSetRoutine()
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Setting", "prf", TGLoader.AssetType.PERMANENT, null, false));

		var UINotice = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_Setting", "prf")) as GameObject;
		UINotice.transform.parent = UIRootCamera.transform;
		UINotice.transform.localPosition = Vector3.zero;
		UINotice.transform.localScale = Vector3.one;
		yield return TGUtil.WaitForEndOfFrame;
		TGUISetting.Instance.Show();
		TGWaitRing.Instance.Hide();
	}

	public void ShowPushNAccount()
	{
		// Its routine, ShowPushRoutine, loads UIWnd_Push for TGUIPushNAccount.
		if (TGUIPushNAccount.Instance)
		{
			TGUIPushNAccount.Instance.Show();
		}
		else
		{
			StartCoroutine(ShowPushRoutine());
		}
	}

	IEnumerator ShowPushRoutine()
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_Push", "prf", TGLoader.AssetType.PERMANENT, null, false));

		var UINotice = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_Push", "prf")) as GameObject;
		UINotice.transform.parent = UIRootCamera.transform;
		UINotice.transform.localPosition = Vector3.zero;
		UINotice.transform.localScale = Vector3.one;
		yield return TGUtil.WaitForEndOfFrame;
		TGUIPushNAccount.Instance.Show();
		TGWaitRing.Instance.Hide();
	}

	//메시지.
	public void ShowMsg(TGEventElementEvent eventElement, List<TGUIConv.ConvDlgCallback> InActions = null, bool hasNextDialog = false)
	{
		// Clearing NeedHideMsg first means a HideMsg issued before this request no longer applies.
		// Only a HideMsg made after this call, while the dialog is still loading, will hide it.
		NeedHideMsg = false;
		if (TGUIConv.Instance)
		{
			// NoCloseButton is pushed to the dialog before ShowMsg, so the new message uses the
			// current setting.
			TGUIConv.Instance.NoCloseButton = NoCloseButton;
			TGUIConv.Instance.ShowMsg(eventElement, InActions, hasNextDialog);	
		}
		else
		{
			StartCoroutine(ShowMsgRoutine(eventElement, InActions, hasNextDialog));
		}
	}

	IEnumerator ShowMsgRoutine(TGEventElementEvent eventElement, List<TGUIConv.ConvDlgCallback> InActions = null, bool hasNextDialog = false)
	{
		// Uses TGUIConv.Instance right after Instantiate with no frame wait, so the conversation
		// window must register during instantiation.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_Conv", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var UIMail = Instantiate(TGLoader.Load("UI/UIWnd_Conv", "prf")) as GameObject;
		UIMail.transform.parent = UIRootCamera.transform;
		UIMail.transform.localPosition = Vector3.zero;
		UIMail.transform.localScale = Vector3.one;

		TGUIConv.Instance.NoCloseButton = NoCloseButton;

		// A HideMsg that arrived during the load wins over the show. The window is created but
		// hidden, and the message and its callbacks are not shown. The flag stays set here until
		// the next ShowMsg or ShowInstantMsg resets it.
		if (NeedHideMsg)
		{
			NeedHideMsg = true;
			TGUIConv.Instance.Hide();
		}
		else
		{
			TGUIConv.Instance.ShowMsg(eventElement, InActions, hasNextDialog);
		}
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Hides the dialog at once when it exists. Otherwise the request is remembered in NeedHideMsg
	/// for a message routine that is still loading. With no load pending, the flag is simply
	/// cleared by the next ShowMsg or ShowInstantMsg and has no effect.
	/// </summary>
	public void HideMsg()
	{
		if (TGUIConv.Instance == null)
		{
			NeedHideMsg = true;
		}
		else
		{
			TGUIConv.Instance.Hide();
		}
	}

	public void ShowInstantMsg(int charTableID, string Msg, string OkStr = "", string NoStr = "", TGUIConv.OkDelegate InOk = null, TGUIConv.CancelDelegate InCancel = null)
	{
		// Same hide handshake and NoCloseButton handling as ShowMsg, for a message given as text
		// with a character table id plus optional button labels and callbacks.
		NeedHideMsg = false;
		if (TGUIConv.Instance)
		{
			TGUIConv.Instance.NoCloseButton = NoCloseButton;
			TGUIConv.Instance.ShowInstantMsg(charTableID, Msg, OkStr, NoStr, InOk, InCancel);
		}
		else
		{
			StartCoroutine(ShowInstantMsgRoutine(charTableID, Msg, OkStr, NoStr, InOk, InCancel));
		}
	}

	IEnumerator ShowInstantMsgRoutine(int charTableID, string Msg, string OkStr = "", string NoStr = "", TGUIConv.OkDelegate InOk = null, TGUIConv.CancelDelegate InCancel = null)
	{
		// Same prefab and the same NeedHideMsg check as the ShowMsg routine, ending in
		// ShowInstantMsg instead.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_Conv", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var UIMail = Instantiate(TGLoader.Load("UI/UIWnd_Conv", "prf")) as GameObject;
		UIMail.transform.parent = UIRootCamera.transform;
		UIMail.transform.localPosition = Vector3.zero;
		UIMail.transform.localScale = Vector3.one;

		TGUIConv.Instance.NoCloseButton = NoCloseButton;

		if (NeedHideMsg)
		{
			NeedHideMsg = true;
			TGUIConv.Instance.Hide();
		}
		else
		{
			TGUIConv.Instance.ShowInstantMsg(charTableID, Msg, OkStr, NoStr, InOk, InCancel);
		}
		TGWaitRing.Instance.Hide();
	}

	#region Get Attendance Reward
	public void ShowAttendanceReward(TGEnums.LoginEventType type)
	{
		// type is forwarded to the event reward popup. The explicit null comparison on a Unity
		// object also treats a destroyed popup as missing.
		if (TGWndEventReward.Instance != null)
		{
			TGWndEventReward.Instance.Show(type);
		}
		else
		{
			StartCoroutine(ShowAttendanceRewardRoutine(type));
		}
	}

	IEnumerator ShowAttendanceRewardRoutine(TGEnums.LoginEventType type)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/EventReward/UIWnd_EventRewardPopup",
							   "prf",
							   TGLoader.AssetType.PERMANENT, null, false));
		var UIReward = Instantiate(TGLoader.Load("UI/UI_new/EventReward/UIWnd_EventRewardPopup", "prf")) as GameObject;
		UIReward.transform.parent = UIRootCamera.transform;
		UIReward.transform.localPosition = Vector3.zero;
		UIReward.transform.localScale = Vector3.one;

		yield return TGUtil.WaitForEndOfFrame;
		// After one frame the Instance is checked again. If the popup has still not registered,
		// Show is skipped, but the wait ring is hidden either way.
		if (TGWndEventReward.Instance != null)
		{
			TGWndEventReward.Instance.Show(type);
		}
		TGWaitRing.Instance.Hide();
	}
	#endregion

	//나레이션 대화창.
	public void ShowNarrationMsg(TGEventElementEvent eventElement, TGUIConv_Narration.ButtonDelegate InCloseDelegate = null, bool hasNextNarration = false)
	{
		// Resets the narration hide flag so that only a HideNarration issued after this request
		// can hide it.
		NeedHideNarration = false;

		if (TGUIConv_Narration.Instance)
		{
			TGUIConv_Narration.Instance.ShowMsg(eventElement, InCloseDelegate, hasNextNarration);
		}
		else
		{
			StartCoroutine(ShowNarrationMsgRoutine(eventElement, InCloseDelegate, hasNextNarration));
		}
	}


	IEnumerator ShowNarrationMsgRoutine(TGEventElementEvent eventElement, TGUIConv_Narration.ButtonDelegate InCloseDelegate = null, bool hasNextNarration = false)
	{
		// The narration window is used straight after Instantiate. A pending HideNarration hides
		// it and is consumed by setting the flag back to false.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_ConvNarration", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var UIMail = Instantiate(TGLoader.Load("UI/UIWnd_ConvNarration", "prf")) as GameObject;
		UIMail.transform.parent = UIRootCamera.transform;
		UIMail.transform.localPosition = Vector3.zero;
		UIMail.transform.localScale = Vector3.one;

		if (NeedHideNarration)
		{
			NeedHideNarration = false;
			TGUIConv_Narration.Instance.Hide();
		}
		else
		{
			TGUIConv_Narration.Instance.ShowMsg(eventElement, InCloseDelegate, hasNextNarration);
		}
		TGWaitRing.Instance.Hide();
	}

	// 서브퀘스트나 이벤트 퀘스트에서 사용할 나레이션
	public void ShowNarrationMsg(string ReplacedString, TGUIConv_Narration.ButtonDelegate InCloseDelegate = null, bool isEvent = true, bool isRaid = false)
	{
		// String overload: the text is passed as given, with isEvent defaulting to true and isRaid
		// to false. It shares NeedHideNarration and the narration window with the event element
		// overload.
		NeedHideNarration = false;

		if (TGUIConv_Narration.Instance)
		{
			TGUIConv_Narration.Instance.ShowMsg(ReplacedString, InCloseDelegate, isEvent, isRaid);
		}
		else
		{
			StartCoroutine(ShowNarrationMsgRoutine(ReplacedString, InCloseDelegate, isEvent, isRaid));
		}
	}
	IEnumerator ShowNarrationMsgRoutine(string ReplacedString, TGUIConv_Narration.ButtonDelegate InCloseDelegate = null, bool isEvent = true, bool isRaid = false)
	{
		// Same prefab and flag handling as the event element routine, ending in the string ShowMsg
		// overload.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_ConvNarration", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var UINarrationMsg = Instantiate(TGLoader.Load("UI/UIWnd_ConvNarration", "prf")) as GameObject;
		UINarrationMsg.transform.parent = UIRootCamera.transform;
		UINarrationMsg.transform.localPosition = Vector3.zero;
		UINarrationMsg.transform.localScale = Vector3.one;

		if (NeedHideNarration)
		{
			NeedHideNarration = false;
			TGUIConv_Narration.Instance.Hide();
		}
		else
		{
			TGUIConv_Narration.Instance.ShowMsg(ReplacedString, InCloseDelegate, isEvent, isRaid);
		}
		TGWaitRing.Instance.Hide();
	}

	public void HideNarration()
	{
		// Hides the narration window at once when it exists, or leaves the request in
		// NeedHideNarration for a narration load that is still in progress.
		if (TGUIConv_Narration.Instance == null)
		{
			NeedHideNarration = true;
		}
		else
		{
			TGUIConv_Narration.Instance.Hide();
		}
	}







	//말 풍선.
	public void ShowConvBalloon(TGCharResourceHandler narratorChar, string narrator, string message)
	{
		// Shows a speech balloon for narratorChar with a speaker name and message. The balloon has
		// no deferred-hide flag.
		if (TGUIConv_Balloon.Instance)
		{
			TGUIConv_Balloon.Instance.ShowMsg(narratorChar, narrator, message);
		}
		else
		{
			StartCoroutine(ShowConvBalloonRoutine(narratorChar, narrator, message));
		}
	}


	IEnumerator ShowConvBalloonRoutine(TGCharResourceHandler narratorChar, string narrator, string message)
	{
		// Uses TGUIConv_Balloon.Instance immediately after Instantiate, with no wait.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_ConvBalloon", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var UIConvBalloon = Instantiate(TGLoader.Load("UI/UIWnd_ConvBalloon", "prf")) as GameObject;
		UIConvBalloon.transform.parent = UIRootCamera.transform;
		UIConvBalloon.transform.localPosition = Vector3.zero;
		UIConvBalloon.transform.localScale = Vector3.one;

		TGUIConv_Balloon.Instance.ShowMsg(narratorChar, narrator, message);
		TGWaitRing.Instance.Hide();
	}







	//메시지 + 확인창
	public void ShowConfirmWnd(string InTitle, string InText, TGUIMsg.MsgType InMsgType = TGUIMsg.MsgType.OK, TGUIMsg.OkDelegate InOk = null, TGUIMsg.CancelDelegate InCancel = null, string InOKMsg = "", string InCancelMsg = "", int Important = 0, TGUIMsg.MoneyViewTpye type = TGUIMsg.MoneyViewTpye.None, TGUIMsg.CancelDelegate InCloseDelegate = null)
	{
		// All ten parameters are forwarded unchanged to TGUIMsg.ShowMsg. Only the title and text
		// are required; the defaults include MsgType.OK, null callbacks and Important 0.
		if (TGUIMsg.Instance)
		{
			TGUIMsg.Instance.ShowMsg(InTitle, InText, InMsgType, InOk, InCancel, InOKMsg, InCancelMsg, Important, type, InCloseDelegate);
		}
		else
		{
			StartCoroutine(ShowConfirmWndRoutine(InTitle, InText, InMsgType, InOk, InCancel, InOKMsg, InCancelMsg, Important, type, InCloseDelegate));	
		}
	}

	IEnumerator ShowConfirmWndRoutine(string InTitle, string InText, TGUIMsg.MsgType InMsgType = TGUIMsg.MsgType.OK, TGUIMsg.OkDelegate InOk = null, TGUIMsg.CancelDelegate InCancel = null, string InOKMsg = "", string InCancelMsg = "", int Important = 0, TGUIMsg.MoneyViewTpye type = TGUIMsg.MoneyViewTpye.None, TGUIMsg.CancelDelegate InCloseDelegate = null)
	{
		// Loads UIWnd_Msg and calls ShowMsg straight after Instantiate, so TGUIMsg must register
		// during instantiation.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_Msg", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var ConfirmWndMsg = Instantiate(TGLoader.Load("UI/UIWnd_Msg", "prf")) as GameObject;
		ConfirmWndMsg.transform.parent = UIRootCamera.transform;
		ConfirmWndMsg.transform.localPosition = Vector3.zero;
		ConfirmWndMsg.transform.localScale = Vector3.one;

		TGUIMsg.Instance.ShowMsg(InTitle, InText, InMsgType, InOk, InCancel, InOKMsg, InCancelMsg, Important, type, InCloseDelegate);
		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// The three lists are forwarded by reference to the popup. Their lengths are not compared
	/// here.
	/// </summary>
	public void ShowGuerrillaEvent(string InTitle, string InText, List<string> types, List<int> values, List<int> counts)
    {
        if (TGUIGuerrillaEvent.Instance)
        {
			TGUIGuerrillaEvent.Instance.Show(InTitle, InText, types, values, counts);
        }
        else
        {
			StartCoroutine(ShowGuerrillaEventRoutine(InTitle, InText, types, values, counts));
        }
	}

	IEnumerator ShowGuerrillaEventRoutine(string InTitle, string InText, List<string> types, List<int> values, List<int> counts)
	{
		// Loads the guerrilla event popup from UI_new/EventReward and shows it right after
		// Instantiate.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/EventReward/UIWiz_Guerrilla_Event_popup", "prf", TGLoader.AssetType.PERMANENT, null, false));

		var ConfirmWndMsg = Instantiate(TGLoader.Load("UI/UI_new/EventReward/UIWiz_Guerrilla_Event_popup", "prf")) as GameObject;
		ConfirmWndMsg.transform.parent = UIRootCamera.transform;
		ConfirmWndMsg.transform.localPosition = Vector3.zero;
		ConfirmWndMsg.transform.localScale = Vector3.one;

		TGUIGuerrillaEvent.Instance.Show(InTitle, InText, types, values, counts);
		TGWaitRing.Instance.Hide();
	}

	#region ExceedWnd
	/// <summary>
	/// Casts the int to ExceedType and otherwise matches the enum overload below. An enum cast
	/// accepts any int, so out-of-range values reach ShowExtentionMsg unchanged. Neither overload
	/// loads anything: when TGUIFullGuidance does not exist, the request is ignored.
	/// </summary>
	public void ShowExtendWnd(TGWndBase target, string InText, int type)
	{
		if (TGUIFullGuidance.Instance != null)
		{
			TGUIFullGuidance.Instance.ShowExtentionMsg(target, InText, (TGUIFullGuidance.ExceedType)type);
		}
	}
	/// <summary>
	/// Enum overload, with the same existence-only behaviour as the int overload above.
	/// </summary>
	public void ShowExtendWnd(TGWndBase target, string InText, TGUIFullGuidance.ExceedType type)
	{
		if (TGUIFullGuidance.Instance != null)
		{
			TGUIFullGuidance.Instance.ShowExtentionMsg(target, InText, type);
		}
	}

	/// <summary>
	/// Like ShowExtendWnd, this only acts when the charge popup already exists. Otherwise nothing
	/// happens and nothing is loaded.
	/// </summary>
	public void ShowAPBPShop(TGUIAPChargePopup.ChargeType chargeType)
	{ 
		if (TGUIAPChargePopup.Instance != null)
		{
			TGUIAPChargePopup.Instance.Show(chargeType);
		}
	}
	#endregion

	#region TGUIWndStageRewardItem
	//스테이지 보상 아이템.
	public void ShowStageRewardWnd(int InItemIndex, int InItemCount, bool InIsHero, bool isComplete)
	{
		// Item index, count, hero flag and completion flag are forwarded in both paths.
		if (TGUIWndStageRewardItem.Instance != null)
		{
			TGUIWndStageRewardItem.Instance.Show(InItemIndex, InItemCount, InIsHero, isComplete);
		}
		else
		{
			StartCoroutine(ShowStageRewardWndRoutine(InItemIndex, InItemCount, InIsHero, isComplete));
		}
	}

	IEnumerator ShowStageRewardWndRoutine(int InItemIndex, int InItemCount, bool InIsHero, bool isComplete)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_StageRewardItem", "prf", TGLoader.AssetType.PERMANENT, null, false));
		var StageReward = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_StageRewardItem", "prf")) as GameObject;
		StageReward.transform.parent = UIRootCamera.transform;
		StageReward.transform.localPosition = Vector3.zero;
		StageReward.transform.localScale = Vector3.one;

		// Waits one plain frame, then keeps yielding frames until the reward window registers.
		// This routine yields null rather than end-of-frame waits.
		yield return null;
		while (TGUIWndStageRewardItem.Instance == null)
		{
			yield return null;
		}

		TGUIWndStageRewardItem.Instance.Show(InItemIndex, InItemCount, InIsHero, isComplete);
		TGWaitRing.Instance.Hide();
	}
	#endregion


	#region WorldMap UIWorldMap
	/// <summary>
	/// Opens TGUIWndMoveField from the world map prefab, with no previous window.
	/// </summary>
	public void ShowWorldMapUI()
	{
		if (TGUIWndMoveField.Instance)
		{
			TGUIWndMoveField.Instance.Show(null);
		}
		else
		{
			StartCoroutine(ShowWorldMapUIRoutine());
		}
	}

	IEnumerator ShowWorldMapUIRoutine()
	{
		TGWaitRing.Instance.Show("UILoading", true);
		// The prefabs from here to the end of the file are loaded with TGLoader.AssetType.VOLITILE
		// instead of PERMANENT.
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/World/UIWnd_WorldMap", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/World/UIWnd_WorldMap", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		// No wait precedes this call, so TGUIWndMoveField.Instance must be set during Instantiate.
		TGUIWndMoveField.Instance.Show(null);

		TGWaitRing.Instance.Hide();
	}
	#endregion

	#region GetBoostItem UIGetBoostItem

	/// <summary>
	/// Forwards the item index and title to the boost item window.
	/// </summary>
	public void ShowGetBoostItem(int InItemIndex, string InTitle)
	{
		if (TGUIWndGetBoostItem.Instance)
		{
			TGUIWndGetBoostItem.Instance.Show(InItemIndex, InTitle);
		}
		else
		{
			StartCoroutine(ShowGetBoostItemRoutine(InItemIndex, InTitle));
		}
	}

	IEnumerator ShowGetBoostItemRoutine(int InItemIndex, string InTitle)
	{
		TGWaitRing.Instance.Show("UILoading", true);
		// Loads UIWnd_GetBoostItem from the UI root and shows it right after Instantiate.
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_GetBoostItem", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/UIWnd_GetBoostItem", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndGetBoostItem.Instance.Show(InItemIndex, InTitle);

		TGWaitRing.Instance.Hide();
	}
	#endregion

	#region GetItem UIGetItem
	/// <summary>
	/// Carries the random box id (default -1) and whether this is the last popup of a batch
	/// (default true) through to the window. ShowGetItems sets both for each entry.
	/// </summary>
	public void ShowGetItem(int InItemIndex, int InItemCount, string InTitle, bool InIsHero = false, bool isFriendHelp = false, long RandomBox = -1, bool RandomBoxLast = true)
	{
		if (TGUIWndGetItem.Instance)
		{
			TGUIWndGetItem.Instance.Show(InItemIndex, InItemCount, InTitle, InIsHero, isFriendHelp, RandomBox, RandomBoxLast);
		}
		else
		{
			StartCoroutine(ShowGetItemRoutine(InItemIndex, InItemCount, InTitle, InIsHero, isFriendHelp, RandomBox, RandomBoxLast));
		}
	}

	IEnumerator ShowGetItemRoutine(int InItemIndex, int InItemCount, string InTitle, bool InIsHero, bool isFriendHelp = false, long RandomBox = -1, bool RandomBoxLast = true)
	{
		// Calls Show right after Instantiate. ShowGetItems polls TGUIWndGetItem.Instance, so it
		// keeps waiting through this load.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_GetItem", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_GetItem", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndGetItem.Instance.Show(InItemIndex, InItemCount, InTitle, InIsHero, isFriendHelp, RandomBox, RandomBoxLast);

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Forwards the item index and title to the exceed item window.
	/// </summary>
	public void ShowExceedItem(int itemindex, string title)
	{
		if (TGUIWndGetExceedItem.Instance)
		{
			TGUIWndGetExceedItem.Instance.Show(itemindex, title);
		}
		else
		{
			StartCoroutine(ShowGetExceedItemRoutine(itemindex, title));
		}
	}

	IEnumerator ShowGetExceedItemRoutine(int InItemIndex, string InTitle)
	{
		// Loads UIWnd_GetExceedItem and shows it immediately after Instantiate.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_GetExceedItem", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/UIWnd_GetExceedItem", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndGetExceedItem.Instance.Show(InItemIndex, InTitle);

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Coroutine that the caller must start with StartCoroutine. It shows one popup per dictionary
	/// entry, in the dictionary's enumeration order, and waits for each to close before showing the
	/// next. lastitemCnt counts down so that only the final entry gets RandomBoxLast true: with
	/// three entries it becomes 2, 1, 0 and the flags are false, false, true. An empty dictionary
	/// shows nothing.
	/// </summary>
	public IEnumerator ShowGetItems(Dictionary<int, int> InGetItems, string InTitle = "UITextGetItem", long RandomBox = -1)
	{
		int lastitemCnt = InGetItems.Count;

		foreach (KeyValuePair<int, int> aa in InGetItems)
		{
			lastitemCnt -= 1;
			// A count of zero or less marks the entry as a hero. It is shown with the
			// UITextGetHero title and IsHero true, and the count itself is forwarded unchanged.
			if (aa.Value <= 0)
			{
				// Calls go through the static Instance rather than this component, so the helper
				// registered by Awake receives them.
				Instance.ShowGetItem(aa.Key, aa.Value, "UITextGetHero", true, false, RandomBox, (0 >= lastitemCnt));
			}
			else
			{
				// A null or empty InTitle is replaced with the default title once, and that
				// replacement stays for the remaining entries.
				if (string.IsNullOrEmpty(InTitle)) InTitle = "UITextGetItem";
				Instance.ShowGetItem(aa.Key, aa.Value, InTitle, false, false, RandomBox, (0 >= lastitemCnt));
			}
			// Continues only once the get-item window exists and is no longer shown. The null
			// check also covers the first entry, whose window may still be loading.
			while (TGUIWndGetItem.Instance == null || TGUIWndGetItem.Instance.IsShow())
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
		}
	}
	#endregion

	#region LevelUpNAccumWnd
	//레벨업.
	public void ShowEquipLevelUp(TGEquipments.TGEquipmentData EquipItemData, bool showLevelUpAni)
	{
		// Forwards the equipment data and the animation flag to the level-up window.
		if (TGUIWndEquipLevelUp.Instance)
		{
			TGUIWndEquipLevelUp.Instance.Show(EquipItemData, showLevelUpAni);
		}
		else
		{
			StartCoroutine(ShowEquipLevelUpRoutine(EquipItemData, showLevelUpAni));
		}
	}

	IEnumerator ShowEquipLevelUpRoutine(TGEquipments.TGEquipmentData EquipItemData, bool showLevelUpAni)
	{
		// Loads UIWnd_EquipLevelUp and shows it right after Instantiate.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_EquipLevelUp", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_EquipLevelUp", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndEquipLevelUp.Instance.Show(EquipItemData, showLevelUpAni);

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Forwards the hero slot, gained experience and animation flag to the hero level-up window.
	/// </summary>
	public void ShowHeroLevelUp(TGHeroes.TGHeroSlot HeroData, int GainExp, bool showLevelUpAni)
	{
		if (TGUIWndHeroLevelUp.Instance)
		{
			TGUIWndHeroLevelUp.Instance.Show(HeroData, GainExp, showLevelUpAni);
		}
		else
		{
			StartCoroutine(ShowHeroLevelUpRoutine(HeroData, GainExp, showLevelUpAni));
		}
	}

	IEnumerator ShowHeroLevelUpRoutine(TGHeroes.TGHeroSlot HeroData, int GainExp, bool showLevelUpAni)
	{
		// Loads UIWnd_HeroLevelUp and shows it with no frame wait.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_HeroLevelUp", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_HeroLevelUp", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndHeroLevelUp.Instance.Show(HeroData, GainExp, showLevelUpAni);

		TGWaitRing.Instance.Hide();
	}
	#endregion

	#region BiographyUnlock UINewBiographyOpen

	/// <summary>
	/// Opens the new biography notice for a character id.
	/// </summary>
	public void ShowNewBiographyOpen(long InCharID)
	{
		if (TGUIWndNewBiographyOpen.Instance)
		{
			TGUIWndNewBiographyOpen.Instance.Show(InCharID);
		}
		else
		{
			StartCoroutine(ShowNewBiographyOpenRoutine(InCharID));
		}
	}

	IEnumerator ShowNewBiographyOpenRoutine(long InCharID)
	{
		// Loads UIWnd_NewBiography and shows it immediately after Instantiate.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_NewBiography", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_NewBiography", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndNewBiographyOpen.Instance.Show(InCharID);

		TGWaitRing.Instance.Hide();
	}
	#endregion

	#region TranscendNewUnlock UINewTranscendOpen

	/// <summary>
	/// Opens the new transcend notice for a character id.
	/// </summary>
	public void ShowNewTranscendOpen(long InCharID)
	{
		if (TGUIWndNewTranscendOpen.Instance)
		{
			TGUIWndNewTranscendOpen.Instance.Show(InCharID);
		}
		else
		{
			StartCoroutine(ShowNewTranscendOpenRoutine(InCharID));
		}
	}

	IEnumerator ShowNewTranscendOpenRoutine(long InCharID)
	{
		// Loads UIWnd_NewTranscend and shows it with no wait.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_NewTranscend", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_NewTranscend", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndNewTranscendOpen.Instance.Show(InCharID);

		TGWaitRing.Instance.Hide();
	}
	#endregion

	#region LevelExceed UINewMaxLevel

	/// <summary>
	/// Opens the new max level notice for a character id.
	/// </summary>
	public void ShowNewMaxLevel(long InCharID)
	{
		if (TGUIWndNewMaxLevel.Instance)
		{
			TGUIWndNewMaxLevel.Instance.Show(InCharID);
		}
		else
		{
			StartCoroutine(ShowNewMaxLevelRoutine(InCharID));
		}
	}

	IEnumerator ShowNewMaxLevelRoutine(long InCharID)
	{
		// Loads UIWnd_NewMaxLevel from the UI root folder and shows it right after Instantiate.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_NewMaxLevel", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/UIWnd_NewMaxLevel", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndNewMaxLevel.Instance.Show(InCharID);

		TGWaitRing.Instance.Hide();
	}
	#endregion

	#region HeroNoticePopup UIHeroNotificationPopup

	/// <summary>
	/// Two overloads share TGUIHeroNotificationPopup and its prefab. This one passes a title and
	/// message; the other passes a fixed flag. Each routine calls the matching Show overload.
	/// </summary>
	public void ShowHeroNotificationPopup(long InCharID, string InTitle, string InMessage)
	{
		if (TGUIHeroNotificationPopup.Instance)
		{
			TGUIHeroNotificationPopup.Instance.Show(InCharID, InTitle, InMessage);
		}
		else
		{
			StartCoroutine(ShowHeroNotificationPopupRoutine(InCharID, InTitle, InMessage));
		}
	}

	IEnumerator ShowHeroNotificationPopupRoutine(long InCharID, string InTitle, string InMessage)
	{
		// Loads UIWnd_HeroNotificationPopup and calls the title and message Show overload.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_HeroNotificationPopup", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/UIWnd_HeroNotificationPopup", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIHeroNotificationPopup.Instance.Show(InCharID, InTitle, InMessage);

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Flag overload: forwards IsFixed instead of a title and message.
	/// </summary>
	public void ShowHeroNotificationPopup(long InCharID, bool IsFixed)
	{
		if (TGUIHeroNotificationPopup.Instance)
		{
			TGUIHeroNotificationPopup.Instance.Show(InCharID, IsFixed);
		}
		else
		{
			StartCoroutine(ShowHeroNotificationPopupRoutine(InCharID, IsFixed));
		}
	}

	IEnumerator ShowHeroNotificationPopupRoutine(long InCharID, bool IsFixed)
	{
		// Same prefab as the title overload's routine, ending in the IsFixed Show overload.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UIWnd_HeroNotificationPopup", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/UIWnd_HeroNotificationPopup", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIHeroNotificationPopup.Instance.Show(InCharID, IsFixed);

		TGWaitRing.Instance.Hide();
	}
	#endregion

	#region HOLY TOWN
	/// <summary>
	/// Holy town windows load from UI/HolyTown, pass null as the previous window and are shown
	/// right after Instantiate.
	/// </summary>
	public void ShowHTConstruction()
	{
		if (TGUIWndHTConstruction.Instance)
		{
			TGUIWndHTConstruction.Instance.Show(null);
		}
		else
		{
			StartCoroutine(ShowHTConstructionRoutine());
		}
	}

	IEnumerator ShowHTConstructionRoutine()
	{
		// Loads UIWnd_HTConstruction and shows it with no wait.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/HolyTown/UIWnd_HTConstruction", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/HolyTown/UIWnd_HTConstruction", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndHTConstruction.Instance.Show(null);

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Forwards the building id with a null previous window in both paths.
	/// </summary>
	public void ShowHTBuildingUpgrade(long InBuildingID)
	{
		if (TGUIWndHTBuildingUpgrade.Instance)
		{
			TGUIWndHTBuildingUpgrade.Instance.Show(null, InBuildingID);
		}
		else
		{

			StartCoroutine(ShowHTBuildingUpgradeRoutine(InBuildingID));
		}
	}

	IEnumerator ShowHTBuildingUpgradeRoutine(long InBuildingID)
	{
		// Loads UIWnd_HTUpgrade and shows it for the building id immediately.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/HolyTown/UIWnd_HTUpgrade", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/HolyTown/UIWnd_HTUpgrade", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndHTBuildingUpgrade.Instance.Show(null, InBuildingID);

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Forwards the building data object to the altar window in both paths.
	/// </summary>
	public void ShowHTAltar(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		if (TGUIWndHTAltar.Instance)
		{
			TGUIWndHTAltar.Instance.Show(null, InHolyTownBuildingData);
		}
		else
		{

			StartCoroutine(ShowHTAltarRoutine(InHolyTownBuildingData));
		}
	}

	IEnumerator ShowHTAltarRoutine(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		// Loads UIWnd_HTAltar and shows it right after Instantiate.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/HolyTown/UIWnd_HTAltar", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/HolyTown/UIWnd_HTAltar", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndHTAltar.Instance.Show(null, InHolyTownBuildingData);

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Temple window, taking the same building data type as the altar.
	/// </summary>
	public void ShowHTTemple(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		if (TGUIWndHTTemple.Instance)
		{
			TGUIWndHTTemple.Instance.Show(null, InHolyTownBuildingData);
		}
		else
		{

			StartCoroutine(ShowHTTempleRoutine(InHolyTownBuildingData));
		}
	}

	IEnumerator ShowHTTempleRoutine(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		// Loads UIWnd_HTTemple and shows it with no wait.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/HolyTown/UIWnd_HTTemple", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/HolyTown/UIWnd_HTTemple", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndHTTemple.Instance.Show(null, InHolyTownBuildingData);

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Training window, fed the building data object.
	/// </summary>
	public void ShowHTTraining(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		if (TGUIWndHTTraining.Instance)
		{
			TGUIWndHTTraining.Instance.Show(null, InHolyTownBuildingData);
		}
		else
		{

			StartCoroutine(ShowHTTrainingRoutine(InHolyTownBuildingData));
		}
	}

	IEnumerator ShowHTTrainingRoutine(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		// Loads UIWnd_HTTraining and shows it immediately after Instantiate.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/HolyTown/UIWnd_HTTraining", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/HolyTown/UIWnd_HTTraining", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndHTTraining.Instance.Show(null, InHolyTownBuildingData);

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Forge window, fed the building data object.
	/// </summary>
	public void ShowHTForge(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		if (TGUIWndHTForge.Instance)
		{
			TGUIWndHTForge.Instance.Show(null, InHolyTownBuildingData);
		}
		else
		{

			StartCoroutine(ShowHTForgeRoutine(InHolyTownBuildingData));
		}
	}

	IEnumerator ShowHTForgeRoutine(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		// Loads UIWnd_HTForge and shows it right away.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/HolyTown/UIWnd_HTForge", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/HolyTown/UIWnd_HTForge", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndHTForge.Instance.Show(null, InHolyTownBuildingData);

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Holy tower window. Its class is TGUIWndHolyTower, without the HT prefix the other building
	/// windows use.
	/// </summary>
	public void ShowHTHolyTower(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		if (TGUIWndHolyTower.Instance)
		{
			TGUIWndHolyTower.Instance.Show(null, InHolyTownBuildingData);
		}
		else
		{

			StartCoroutine(ShowHTHolyTowerRoutine(InHolyTownBuildingData));
		}
	}

	IEnumerator ShowHTHolyTowerRoutine(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		// Loads UIWnd_HTHolyTower and shows it immediately.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/HolyTown/UIWnd_HTHolyTower", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/HolyTown/UIWnd_HTHolyTower", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndHolyTower.Instance.Show(null, InHolyTownBuildingData);

		TGWaitRing.Instance.Hide();
	}
	#endregion




	#region UseStoneWnd UIWndUseStone
	/// <summary>
	/// Four ShowUseStone overloads share one window and one prefab, UI/Common/UIWnd_UseStone, and
	/// differ only in the data passed to Show. This one takes a message, a stone count and a
	/// callback.
	/// </summary>
	public void ShowUseStone(string InShowMessage, int InStoneCount, TGUIWndUseStone.UseStoneCallback InOnUseStoneCallback)
	{
		if (TGUIWndUseStone.Instance)
		{
			// Casting null to GameObject gives it a type, so overload resolution picks the Show
			// whose first parameter is a GameObject.
			TGUIWndUseStone.Instance.Show((GameObject)null, InShowMessage, InStoneCount, InOnUseStoneCallback);
		}
		else
		{

			StartCoroutine(ShowUseStoneRoutine(InShowMessage, InStoneCount, InOnUseStoneCallback));
		}
	}

	IEnumerator ShowUseStoneRoutine(string InShowMessage, int InStoneCount, TGUIWndUseStone.UseStoneCallback InOnUseStoneCallback)
	{
		// Loads the shared use stone prefab and shows it with the message, count and callback
		// straight after Instantiate.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/Common/UIWnd_UseStone", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/Common/UIWnd_UseStone", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndUseStone.Instance.Show((GameObject)null, InShowMessage, InStoneCount, InOnUseStoneCallback);

		TGWaitRing.Instance.Hide();
	}
	/// <summary>
	/// Building data overload of ShowUseStone, using the same window and prefab.
	/// </summary>
	public void ShowUseStone(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		if (TGUIWndUseStone.Instance)
		{
			TGUIWndUseStone.Instance.Show((GameObject)null, InHolyTownBuildingData);
		}
		else
		{

			StartCoroutine(ShowUseStoneRoutine(InHolyTownBuildingData));
		}
	}

	IEnumerator ShowUseStoneRoutine(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		// Same load as the message overload's routine, ending in the building data Show.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/Common/UIWnd_UseStone", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/Common/UIWnd_UseStone", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndUseStone.Instance.Show((GameObject)null, InHolyTownBuildingData);

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// Training hero slot overload, using the same window and prefab.
	/// </summary>
	public void ShowUseStone(TGUIWndHTTraining.TrainingHeroSlot InHolyTownCharacterData)
	{
		if (TGUIWndUseStone.Instance)
		{
			TGUIWndUseStone.Instance.Show((GameObject)null, InHolyTownCharacterData);
		}
		else
		{

			StartCoroutine(ShowUseStoneRoutine(InHolyTownCharacterData));
		}
	}

	IEnumerator ShowUseStoneRoutine(TGUIWndHTTraining.TrainingHeroSlot InHolyTownCharacterData)
	{
		// Same load sequence, ending in the training slot Show.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/Common/UIWnd_UseStone", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/Common/UIWnd_UseStone", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndUseStone.Instance.Show((GameObject)null, InHolyTownCharacterData);

		TGWaitRing.Instance.Hide();
	}
	#endregion

	

	/// <summary>
	/// Forge reinforce slot overload, using the same use stone window.
	/// </summary>
	public void ShowUseStone(TGUIWndHTForge.ReinforceItemSlot InHolyTownCharacterData)
	{
		if (TGUIWndUseStone.Instance)
		{
			TGUIWndUseStone.Instance.Show((GameObject)null, InHolyTownCharacterData);
		}
		else
		{

			StartCoroutine(ShowUseStoneRoutine(InHolyTownCharacterData));
		}
	}

	IEnumerator ShowUseStoneRoutine(TGUIWndHTForge.ReinforceItemSlot InHolyTownCharacterData)
	{
		// Same load sequence, ending in the reinforce slot Show.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/Common/UIWnd_UseStone", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/Common/UIWnd_UseStone", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndUseStone.Instance.Show((GameObject)null, InHolyTownCharacterData);

		TGWaitRing.Instance.Hide();
	}



	#region HOLY TOWN BUILDING INFO
	/// <summary>
	/// Forwards the building data to the building info window, with a null previous window in both
	/// paths.
	/// </summary>
	public void ShowHTBuildingInfo(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		if (TGUIWndHTBuildingInfo.Instance)
		{
			TGUIWndHTBuildingInfo.Instance.Show(null, InHolyTownBuildingData);
		}
		else
		{

			StartCoroutine(ShowHTBuildingInfoRoutine(InHolyTownBuildingData));
		}
	}

	IEnumerator ShowHTBuildingInfoRoutine(TGHolyTownManager.HolyTownBuildingData InHolyTownBuildingData)
	{
		// Loads UIWnd_HTBuildingInfo from UI/HolyTown and shows it with no wait.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/HolyTown/UIWnd_HTBuildingInfo", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var WorldMapWnd = Instantiate(TGLoader.Load("UI/HolyTown/UIWnd_HTBuildingInfo", "prf")) as GameObject;
		WorldMapWnd.transform.parent = UIRootCamera.transform;
		WorldMapWnd.transform.localPosition = Vector3.zero;
		WorldMapWnd.transform.localScale = Vector3.one;

		TGUIWndHTBuildingInfo.Instance.Show(null, InHolyTownBuildingData);

		TGWaitRing.Instance.Hide();
	}
	#endregion

	/// <summary>
	/// The raid invite window takes no arguments.
	/// </summary>
	public void ShowRaidInvite()
	{
		if (TGUIWndRaidInvite.Instance)
		{
			TGUIWndRaidInvite.Instance.Show();
		}
		else
		{
			StartCoroutine(ShowRaidInviteRoutine());
		}
	}

	IEnumerator ShowRaidInviteRoutine()
	{
		// Loads UIWnd_RaidInvite with the VOLITILE type and shows it right after Instantiate.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_RaidInvite", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var RaidInvite = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_RaidInvite", "prf")) as GameObject;
		RaidInvite.transform.parent = UIRootCamera.transform;
		RaidInvite.transform.localPosition = Vector3.zero;
		RaidInvite.transform.localScale = Vector3.one;

		TGUIWndRaidInvite.Instance.Show();

		TGWaitRing.Instance.Hide();
	}

	/// <summary>
	/// The raid info window takes no arguments.
	/// </summary>
	public void ShowRaidInfo()
	{
		if (TGUIWndRaidInfo.Instance)
		{
			TGUIWndRaidInfo.Instance.Show();
		}
		else
		{
			StartCoroutine(ShowRaidInfoRoutine());
		}
	}

	IEnumerator ShowRaidInfoRoutine()
	{
		// Loads UIWnd_RaidInfo and shows it immediately after Instantiate.
		TGWaitRing.Instance.Show("UILoading", true);
		yield return
			TGLoader.Instance.StartCoroutine(
				TGLoader.LoadAsync("UI/UI_new/UIWnd_RaidInfo", "prf", TGLoader.AssetType.VOLITILE, null, false));
		var RaidInfo = Instantiate(TGLoader.Load("UI/UI_new/UIWnd_RaidInfo", "prf")) as GameObject;
		RaidInfo.transform.parent = UIRootCamera.transform;
		RaidInfo.transform.localPosition = Vector3.zero;
		RaidInfo.transform.localScale = Vector3.one;

		TGUIWndRaidInfo.Instance.Show();

		TGWaitRing.Instance.Hide();
	}

	#endregion

	/// <summary>
	/// Returns whichever helper Awake registered most recently, or null before any has.
	/// ShowGetItems routes its popup calls through this getter.
	/// </summary>
	public static TGWndOpenHelper Instance
	{
		get { return (TGWndOpenHelper)s_Instance.Target; }
	}
}
