/*
 * Runs the formation picker window for one party: it builds one list slot and one top icon per
 * non-raid formation, keeps a 1-based CurrentFormation in step with list scrolling, the arrow
 * buttons and the top icons, and redraws a preview of where the party's heroes would stand.
 * Refresh fills tmpMember with a trial placement that OnFormationChange later copies into the
 * party. Buying goes through confirmation dialogs, an HTTP request and a response handler that
 * records the new formation. Show must run before any refresh, because TargetParty and
 * SelectedFormation are set there.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using static TGEnums;
using JobTypes = TGEnums.CharFormationTypes;

public class TGWndFormationSelect : TGWndBase
{
  public GameObject topButton;
  /// <summary>
  /// The list slot last centered by TGCenterOnChild; it is a different field from the int
  /// CurrentFormation below.
  /// </summary>
  GameObject currentFormation;
  TGCenterOnChild centerOnChild;
  /// <summary>
  /// 1-based position of the formation being previewed; formationObjs[CurrentFormation - 1] is its
  /// list slot.
  /// </summary>
  int CurrentFormation = -1;
  /// <summary>
  /// Formation the party had when Show ran, or the one just committed by OnFormationChange; while
  /// it equals CurrentFormation the real placement is drawn instead of a preview.
  /// </summary>
  int SelectedFormation = -1;
  /// <summary>
  /// Trial placement built by RefreshCurrentFormation, indexed by the slot number from
  /// GetSlotNumber; zeroed at the start of every refresh.
  /// </summary>
  long[] tmpMember = new long[TGGlobal.MaxMember];
  GameObject Root;
  GameObject SlotPrefab;
  UIGrid FormationGrid;
  UIPanel FormationPanel;
  UIPanel FormationTopPanel;
  Transform FormationTopTransform;
  int TargetParty;
  UILabel LblPrice;

  List<GameObject> formationObjs = new List<GameObject>();
  /// <summary>
  /// A weak reference, so Instance returns null once this window has been destroyed and collected.
  /// </summary>
  static WeakReference s_Instance = new WeakReference(null);
  public static TGWndFormationSelect Instance
  {
    get
    {
      return s_Instance.Target as TGWndFormationSelect;
    }
  }
  
  void Awake()
  {
    s_Instance.Target = this;

    SlotPrefab = TGLoader.Load("UI/UI_New/UIWiz_Formation_List_slot", "prf") as GameObject;

    Root = TGUtil.GetChild(transform, "root");
    FormationGrid = TGUtil.GetChild(transform, "Grid").GetComponent<UIGrid>();
    centerOnChild = FormationGrid.GetComponent<TGCenterOnChild>();
    // Kept off until the first ScrollPanel run finishes, so onCenter callbacks start only after
    // the list has been moved to the party's formation.
    centerOnChild.enabled = false;

    TGUtil.GetChild(transform, "btn_Formation_Change").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnFormationChange"));
    TGUtil.GetChild(transform, "btn_Formation_Buy").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnFormationBuy"));
    
    FormationPanel = TGUtil.GetChild(transform, "grp_List_Formation").GetComponent<UIPanel>();
    FormationTopPanel = TGUtil.GetChild(transform, "TopScroll").GetComponent<UIPanel>();
    FormationTopTransform = FormationTopPanel.transform;
    LblPrice = TGUtil.GetChild(transform, "lbl_Price").GetComponent<UILabel>();

    Root.SetActive(false);

    // The first centering only records the object; later ones turn the centered slot's list
    // position into a 1-based formation number and redraw, unless that number is already current.
    centerOnChild.onCenter += (GameObject obj) =>
    {
      if(currentFormation == null)
      {
        currentFormation = obj;
      }
      else if(currentFormation != obj)
      {
        currentFormation = obj;

        int iForm = formationObjs.FindIndex((GameObject i) => { return i == currentFormation; });
        if(iForm + 1 == CurrentFormation) return;

        CurrentFormation = iForm + 1;
        Refresh();

        SetArrowButton();
      }

    };

    // Change, buy and price stay hidden until RefreshCurrentFormation decides which apply.
    TGUtil.GetChild(transform, "btn_Formation_Change").SetActive(false);
    TGUtil.GetChild(transform, "btn_Formation_Buy").SetActive(false);
    TGUtil.GetChild(transform, "Price").SetActive(false);

    InitTopButton();
    InitSlots();
    InitZeroPrice();
  }


  /// <summary>
  /// Keeps the top icon strip in step with the list's scroll. Example: list clip x 0 gives rate 0,
  /// top clip x -105 and top position x 105; list clip x 430 gives rate 1, top clip x 0 and
  /// position x 0.
  /// </summary>
  void Update()
  {
    if(FormationTopPanel != null && FormationPanel != null)
    {
      float maxWidth = 430f;
      float xPos = FormationPanel.clipOffset.x;
      float rate = xPos / maxWidth;
      float topWidth = 105f;

      FormationTopPanel.clipOffset = new Vector2(topWidth * rate - topWidth, 0);
      FormationTopTransform.localPosition = new Vector3(-topWidth * rate + topWidth, 214, 0);
    }
  }

  /// <summary>
  /// Sends one buy request for each table formation that costs 0 and is not yet owned; replies are
  /// handled by OnResBuyZeroFormation.
  /// </summary>
  void InitZeroPrice()
  {

    List<int> zeroPriceIndex = new List<int>();

    for(int i = 0; i < TGFormationsTable.Instance.m_Formations.Count; ++i)
    {
      bool bFound = false;

      foreach(TGFormation.Formation formation in TGFormation.Instance.Formations.Values)
      {
        if(formation.Index == TGFormationsTable.Instance.m_Formations[i].Index) 
        {
          bFound = true; break;
        }
      }

      if(!bFound && TGFormationsTable.Instance.m_Formations[i].Price == 0)
        zeroPriceIndex.Add(TGFormationsTable.Instance.m_Formations[i].Index);

    }

    for(int i = 0; i < zeroPriceIndex.Count; ++i)
    {
      TGWWW.Instance.RequestHttp(new TGPacketBuyFormation(zeroPriceIndex[i]), OnResBuyZeroFormation, false);
    }


  }

  /// <summary>
  /// Creates one icon per non-raid formation, named "1" to N so OnLinkFormation can read the number
  /// back. Icons sit 105 apart from x -105, so the third is at 105.
  /// </summary>
  void InitTopButton()
  {
    var topButtonTransform = TGUtil.GetChild(transform, "TopScroll").transform;

    int slotCount = FilteredCount();

    for (int i = 0; i < slotCount; i++)
    {
      int tmpIndex = i + 1;
      var obj = Instantiate(topButton);
      obj.transform.parent = topButtonTransform;
      obj.transform.localScale = Vector3.one;
      obj.transform.localPosition = new Vector3(105 * i + (-105), 0, 0);
      obj.name = tmpIndex.ToString();

      var spr_i = obj.transform.GetChild(0).GetComponent<UISprite>();
      var spr_name = "UI_icon_" + tmpIndex;
      spr_i.spriteName = spr_name;
      spr_i.width = 90;
      spr_i.height = 90;

      obj.SetActive(true);
    }
  }

  /// <summary>
  /// Uses the same raid filter as FilteredCount and InitTopButton, so the slot count, icon count
  /// and arrow limits agree.
  /// </summary>
  void InitSlots()
  {
    foreach(TGFormationsTable.Formation formation in TGFormationsTable.Instance.Formations.Values)
    {
      if(IsFiltered(formation)) continue;

      GameObject go = Instantiate(SlotPrefab);
      go.transform.parent = FormationGrid.transform;
      go.transform.localScale = Vector3.one;
      go.transform.localPosition = Vector3.zero;

      SetFormation(go, formation.Index);

      formationObjs.Add(go);
    }

    FormationGrid.Reposition();
  }

  bool IsFiltered(TGFormationsTable.Formation InFormation)
  {
    if(InFormation.Type == TGEnums.FormationTypes.Raid) return true;
    return false;
  }
  /// <summary>
  /// Keeps the party's formation and simply goes back when nothing changed; otherwise OnOk runs
  /// after the player confirms.
  /// </summary>
  void OnChangeFormation()
  {
    if(CurrentFormation == TGMasterInfos.Instance.GetPartyInfo(TargetParty).PartyFormation)
    {
      OnBack();
      return;
    }

    string OkMsg = Localization.Get("UIMsgChangeFormation");
    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, OkMsg, TGUIMsg.MsgType.OK_CANCEL, OnOk);
    
  }

  void OnOk()
  {

    // Only the formation is changed and the party emptied here; tmpMember is not copied in this
    // path.
    TGMasterInfos.Instance.GetPartyInfo(TargetParty).PartyFormation = CurrentFormation;
    TGMasterInfos.Instance.GetPartyInfo(TargetParty).Clear();

    OnBack();
  }

  public override void OnHome()
  {
    // Saves and leaves only when TGUtil.PartyCheckOnPopup returns true; it is told whether the
    // make-team window is in a mode other than Normal.
    if(TGUtil.PartyCheckOnPopup(TGWndMakeTeam.Instance.CurrentMode != TGWndMakeTeam.MakeTemMode.Normal))
    {
      TGGlobal.SaveParty();
      base.OnHome();
    }
  }

  /// <summary>
  /// Shows the root and redraws without starting ScrollPanel.
  /// </summary>
  public override void Restore()
  {
    base.Restore();
    Root.SetActive(true);
    Refresh();
  }

  /// <summary>
  /// Current and selected start equal, so the first redraw shows the party as placed; ScrollPanel
  /// then moves the list to that formation.
  /// </summary>
  public void Show(GameObject InPrevWindow, int InTargetParty)
  {
    Show();

    TargetParty = InTargetParty;
    CurrentFormation = TGMasterInfos.Instance.GetPartyInfo(TargetParty).PartyFormation;
    SelectedFormation = CurrentFormation;

    SetArrowButton();
    Root.SetActive(true);
    Refresh();

    StartCoroutine("ScrollPanel");
  }
  public override void Hide()
  {
    base.Hide();
    Root.SetActive(false);

  }

  void OnFormation(int InFormationIndex)
  {
    CurrentFormation = InFormationIndex;

    Refresh();
  }

  /// <summary>
  /// Counts table formations that IsFiltered lets through; it is the highest valid
  /// CurrentFormation.
  /// </summary>
  int FilteredCount()
  {

    int count = 0;
    foreach(TGFormationsTable.Formation formation in TGFormationsTable.Instance.Formations.Values)
    {
      if(IsFiltered(formation)) continue;
      count++;
    }
    return count;
  }

  void Refresh()
  {
    RefreshCurrentFormation();
  }

  void RefreshCurrentFormation()
  {
    // Stops every coroutine on this window, including earlier LoadCharacter runs and ScrollPanel;
    // callers that need scrolling start it again after Refresh.
    StopAllCoroutines();

		TGUtil.ResetGlobalShaderProp(Color.white);

    var slots = TGUtil.GetChild(transform, "PartySlots");

  
    TGFormationsTable.Formation formation = TGFormationsTable.Instance.GetFormation(CurrentFormation);
    TGFormation.Formation OwnFormation = TGFormation.Instance.GetFormation(CurrentFormation);

    // tmpMember is rebuilt from scratch, and only the preview branch below writes to it.
    ClearMember();

    if(OwnFormation != null)
      TGUtil.GetChild(transform, "lbl_Lv").GetComponent<UILabel>().text = OwnFormation.Level.ToString();
    else
      TGUtil.GetChild(transform, "lbl_Lv").GetComponent<UILabel>().text = "1";
      
    TGUtil.GetChild(transform, "lbl_Title").GetComponent<UILabel>().text = formation.NameSID;


    if(OwnFormation != null)
    {
      // The lerp factor is Level/(MaxLevel-1), which Mathf.Lerp clamps to 0..1. Example: Level 1,
      // MaxLevel 5, effect 0.10 to 0.30 gives t 0.25, 0.15, shown as 15.
      int value0 = (int)(Mathf.Lerp(formation.Effects[0].MinValue, formation.Effects[0].MaxValue, (float)OwnFormation.Level / (float)(OwnFormation.MaxLevel - 1 ))*100);
      int value1 = formation.Effects.Count <= 1 ? 0 :(int)(Mathf.Lerp(formation.Effects[1].MinValue, formation.Effects[1].MaxValue, (float)OwnFormation.Level / (float)(OwnFormation.MaxLevel - 1))*100);
      TGUtil.GetChild(transform, "lbl_Text_Effect").GetComponent<UILabel>().text = string.Format(Localization.Get(formation.StatDesc), value0, value1);
    }
    else
    {
      // Unowned formations show their minimum effect as a truncated percent, so 0.05 shows as 5; a
      // missing second effect shows 0.
      int value0 = (int)(formation.Effects[0].MinValue*100);
      int value1 = formation.Effects.Count <= 1 ? 0 : (int)(formation.Effects[1].MinValue*100);
      TGUtil.GetChild(transform, "lbl_Text_Effect").GetComponent<UILabel>().text = string.Format(Localization.Get(formation.StatDesc), value0, value1);
    }

    TGMasterInfos.PartyInfo targetParty = TGMasterInfos.Instance.GetPartyInfo(TargetParty);

    // Party members in party order, without empty (0) entries; preview placement takes heroes from
    // this list and removes them as they are placed.
    var heroList = new List<long>();
    for (int x = 0; x < targetParty.PartyMembers.Length; x++)
    {
      if (targetParty.PartyMembers[x] != 0)
        heroList.Add(targetParty.PartyMembers[x]);
    }

    // Starts with every grid slot of the formation; slots filled in the first pass are removed, so
    // the second pass sees only unfilled ones.
    var workSloteListIndex = new List<int>();
    for (int y = 0; y < formation.Rows.Count; y++)
    {
      for (int x = 0; x < formation.Rows[y].Cols.Count; x++)
      {
        // Grid slots are numbered row*3+col, so row 1, column 2 is slot 5.
        workSloteListIndex.Add(y * 3 + x);
      }
    }

    for (int y = 0; y < formation.Rows.Count; y++)
    {
      for (int x = 0; x < formation.Rows[y].Cols.Count; x++)
      {
        var index = y * 3 + x;
        var mark = TGUtil.GetChild(slots.transform, string.Format("Slot_{0}", index), "sprFriend_Leder_Mark");

        var markChild = mark.transform;
          // Removes the model left by an earlier refresh; Destroy takes effect at the end of the
          // frame.
          if (markChild.childCount > 0)
          {
              GameObject.Destroy(markChild.GetChild(0).gameObject);
          }
        if (formation.Rows[y].Cols[x].Job == JobTypes.None)
        {
          mark.SetActive(false);
          continue;
        }
        else
        {
          mark.SetActive(true);
        }

        // Friend slots only get the friend marker; no party hero is placed in them.
        if (formation.Rows[y].Cols[x].IsFriend == true)
        {
          mark.GetComponent<UISprite>().spriteName = "UI_Icon_Unit_Block_Friend";
          continue;
        }
        else
        {
          mark.GetComponent<UISprite>().spriteName = "UI_Icon_Unit_Block_Off";
        }

        // Committed formation: each member is drawn at the slot its party entry maps to, marked On
        // if the hero can take that slot's job and X if not.
        if (CurrentFormation == SelectedFormation)
        {
          for (int i = 0; i < targetParty.PartyMembers.Length; ++i)
          {
            if (targetParty.PartyMembers[i] == 0) continue;
            var findIndex = targetParty.GetSlotIndex(i);
            if (findIndex == index)
            {

              StartCoroutine(LoadCharacter(mark, i, y * 3 + x));

              var hero = TGHeroes.Instance.GetHero(targetParty.PartyMembers[i]);
              if (hero.CharacterInfo.IsAvailableBattle(formation.Rows[y].Cols[x].Job))
              {  
                mark.GetComponent<UISprite>().spriteName = "UI_Icon_Unit_Block_On";
              }
              else
              {
                mark.GetComponent<UISprite>().spriteName = "UI_Icon_Unit_Block_X";
              }
              break;
            }
          }
        }
        else
        {
          // Preview: each job slot, in row order, takes the first remaining hero who can take its
          // job; a slot with no such hero keeps the Off marker.
          int canSetHeroIndex = -1;
          for (int i = 0; i < heroList.Count; i++)
          {
            var hero = TGHeroes.Instance.GetHero(heroList[i]);
            if (hero.CharacterInfo.IsAvailableBattle(formation.Rows[y].Cols[x].Job))
            {
              canSetHeroIndex = i;
              mark.GetComponent<UISprite>().spriteName = "UI_Icon_Unit_Block_On";
              break;
            }
          }

          if (canSetHeroIndex != -1)
          {
            for (int i = 0; i < targetParty.PartyMembers.Length; i++)
            {
              // Finds the hero's index in PartyMembers, which LoadCharacter needs to look the hero
              // up again.
              if (heroList[canSetHeroIndex] == targetParty.PartyMembers[i])
              {
                // tmpMember is indexed by the slot's position among non-friend job slots, not by
                // the grid number.
                SetMember(heroList[canSetHeroIndex], GetSlotNumber(y, x));
                workSloteListIndex.Remove(index);

                StartCoroutine(LoadCharacter(mark, i, index));
                break;
              }
            }
            heroList.RemoveAt(canSetHeroIndex);
          }
        }

      }
    }

    // Second pass: heroes who could not fill any slot are put, in party order, into the job slots
    // still free; none of them passed the job check for those slots in the first pass, so the
    // slots get the X marker.
    if (CurrentFormation != SelectedFormation)
    {
      for (int y = 0; y < formation.Rows.Count; y++)
      {
        for (int x = 0; x < formation.Rows[y].Cols.Count; x++)
        {
          var index = y * 3 + x;

          if (heroList.Count == 0) continue;

          if (workSloteListIndex.Exists((int z) => { return z == index; }) == false) continue;

          var mark = TGUtil.GetChild(slots.transform, string.Format("Slot_{0}", index), "sprFriend_Leder_Mark");


          if (formation.Rows[y].Cols[x].Job == JobTypes.None) continue;
          if (formation.Rows[y].Cols[x].IsFriend == true) continue;


          bool setted = false;
          for (int i = 0; i < targetParty.PartyMembers.Length; i++)
          {

            if (heroList[0] == targetParty.PartyMembers[i])
            {
              SetMember(heroList[0], GetSlotNumber(y, x));
              setted = true;

              StartCoroutine(LoadCharacter(mark, i, index));

              break;
            }
          }

          if (setted == true)
          {
            mark.GetComponent<UISprite>().spriteName = "UI_Icon_Unit_Block_X";
            heroList.RemoveAt(0);
          }
        }
      }
    }

    // Committed formation: no action buttons. Preview: buy if unowned, with the price shown only
    // above 0; change if owned.
    if (CurrentFormation == SelectedFormation)
    {
      TGUtil.GetChild(transform, "btn_Formation_Change").SetActive(false);
      TGUtil.GetChild(transform, "btn_Formation_Buy").SetActive(false);
      TGUtil.GetChild(transform, "Price").SetActive(false);
    }
    else
    {
      if(OwnFormation == null)
      {
        TGUtil.GetChild(transform, "btn_Formation_Change").SetActive(false);
        TGUtil.GetChild(transform, "btn_Formation_Buy").SetActive(true);

        if(formation.Price > 0)
        {
          LblPrice.text = string.Format(Localization.Get("UIFormationPrice"), formation.Price);
          TGUtil.GetChild(transform, "Price").SetActive(true);
        }
        else TGUtil.GetChild(transform, "Price").SetActive(false);
      }
      else
      {
        TGUtil.GetChild(transform, "btn_Formation_Change").SetActive(true);
        TGUtil.GetChild(transform, "btn_Formation_Buy").SetActive(false);
        TGUtil.GetChild(transform, "Price").SetActive(false);
      }
    }
  }

  /// <summary>
  /// Loads one hero's model under a slot marker; memberindex indexes PartyMembers and line is added
  /// to the marker's sprite depth so later grid slots draw above earlier ones.
  /// </summary>
  IEnumerator LoadCharacter(GameObject mark, int memberindex, int line)
  {
    TGMasterInfos.PartyInfo currentPartyInfo = TGMasterInfos.Instance.GetPartyInfo(TargetParty);
    TGHeroes.TGHeroSlot copyHeroSlot = TGHeroes.Instance.GetHero(currentPartyInfo.PartyMembers[memberindex]);

    TGCharprefabsTable.CharPrefab PrefabTable = copyHeroSlot.CharacterInfo.CharacterPrefab;
    // Waits for the character data through a coroutine run on the loader before the prefab is
    // loaded.
    yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadCharacterData(PrefabTable));    

    GameObject HeroObject = Instantiate(TGLoader.Load("Character/" + PrefabTable.Race + "/" + PrefabTable.Prefab + "_F", ("prf"))) as GameObject;
    // The billboard component is removed at once, before the model is parented into the UI.
    DestroyImmediate(HeroObject.GetComponent<TGBillboard>());
    HeroObject.transform.parent = mark.transform;
    HeroObject.transform.localScale = Vector3.one * 40f;
    HeroObject.transform.localRotation = Quaternion.identity;
    HeroObject.transform.localPosition = Vector3.zero; 

    SkeletonAnimation CHero = HeroObject.GetComponentInChildren<SkeletonAnimation>();
    CHero.gameObject.layer = TGGlobal.TDUILayer; 
    CHero.gameObject.AddComponent<UISpineAnimation>().depth = mark.GetComponent<UISprite>().depth + line;
    CHero.AnimationName = "battle_idle";
    CHero.transform.localScale = new Vector3(0.027777778f, 0.027777778f, 0.027777778f) * 0.5f;
    // Scales x and y by the prefab's pivot scale, leaving z as set on the line above.
    CHero.transform.localScale = new Vector3(CHero.transform.localScale.x * PrefabTable.Pivots.Scale.x, CHero.transform.localScale.y * PrefabTable.Pivots.Scale.y, CHero.transform.localScale.z);
    CHero.ForceUpdate = true;
  }

  /// <summary>
  /// Counts non-friend job slots in row order up to (row, col) and returns that count, so it is
  /// 0-based. Example: row 0 = None, Job, Friend and row 1 starts with Job gives 1 for (1, 0). A
  /// cell that is never reached returns the total count.
  /// </summary>
  int GetSlotNumber(int row, int col)
  {
    TGFormationsTable.Formation currentFormation = TGFormationsTable.Instance.GetFormation(CurrentFormation);

    int result = 0;
    for (int y = 0; y < currentFormation.Rows.Count; y++)
    {
      for (int x = 0; x < currentFormation.Rows[y].Cols.Count; x++)
      {
        if (currentFormation.Rows[y].Cols[x].Job == JobTypes.None) continue;
        if (currentFormation.Rows[y].Cols[x].IsFriend == true) continue;

        if (row == y && col == x)
        {
          return result;
        }

        result++;
      }
    }

    return result;
  }

  void SetMember(long member, int index)
  {
    tmpMember[index] = member;
  }

  void ClearMember()
  {
    for (int i = 0; i < tmpMember.Length; ++i)
      tmpMember[i] = 0;
  }

  /// <summary>
  /// Fills one list slot: job icons named spr_1 onward (row*3+col+1), friend markers, title, level
  /// text, and effect text at minimum values.
  /// </summary>
  void SetFormation(GameObject formation, int InFormationIndex)
  {
    TGFormationsTable.Formation formation0 = TGFormationsTable.Instance.GetFormation(InFormationIndex);
    TGFormation.Formation formation1 = TGFormation.Instance.GetFormation(InFormationIndex);

    for (int y = 0; y < formation0.Rows.Count; y++)
    {
      for (int x = 0; x < formation0.Rows[y].Cols.Count; x++)
      {
        GameObject icon = TGUtil.GetChild(formation.transform, "spr_" + (y * 3 + x + 1));
        icon.GetComponent<UISprite>().spriteName = TGUtil.GetJobSlotName(formation0.Rows[y].Cols[x].Job, false);
        TGUtil.GetChild(icon.transform, "spr_Friend").SetActive(false);
        if (formation0.Rows[y].Cols[x].IsFriend)
        {
          TGUtil.GetChild(icon.transform, "spr_Friend").SetActive(true);
        }
      }
    }

    TGUtil.GetChild(formation.transform, "lbl_Title1").GetComponent<UILabel>().text = Localization.Get(formation0.NameSID);
    
    // An unowned formation passes level 1 and a maximum of -1 to the level text helper.
    if(formation1 != null)
    TGUtil.GetChild(formation.transform, "Label_lv").GetComponent<UILabel>().text = TGUtil.GetFormationLevelString(formation1.Level, formation1.FormationTable.MaxLv);
    else
    TGUtil.GetChild(formation.transform, "Label_lv").GetComponent<UILabel>().text = TGUtil.GetFormationLevelString(1, -1);

    int value0 = (int)(formation0.Effects[0].MinValue* 100);
    int value1 = formation0.Effects.Count <= 1 ? 0 : (int)(formation0.Effects[1].MinValue* 100);
    TGUtil.GetChild(formation.transform, "lbl_Text_Effect1").GetComponent<UILabel>().text = string.Format(Localization.Get(formation0.Desc), value0, value1);
  }

  public void OnNextFormation()
  {
    StopCoroutine("ScrollPanel");

    // Moves forward only below FilteredCount; at the end the same formation is re-centered.
    if(CurrentFormation < FilteredCount())
    {
      CurrentFormation++;
      Refresh();
    }

    // Storing the slot here means the onCenter callback finds it unchanged when the list centers
    // on it and does not redraw again.
    currentFormation = formationObjs[CurrentFormation - 1];
    SetArrowButton();

    StartCoroutine("ScrollPanel");
  }
  public void OnBeforeFormation()
  {
    StopCoroutine("ScrollPanel");

    // Stops at formation 1.
    if(CurrentFormation > 1) 
    {
      CurrentFormation--;
      Refresh();
    }
    currentFormation = formationObjs[CurrentFormation - 1];
    SetArrowButton();

    StartCoroutine("ScrollPanel");
  }

  /// <summary>
  /// Both arrows show in the middle; at the first formation only Image Button1 shows, at the last
  /// only Image Button2. With one formation the first check wins.
  /// </summary>
  void SetArrowButton()
  {
    if(CurrentFormation == 1)
    {
      TGUtil.GetChild(transform, "Image Button1").SetActive(true);
      TGUtil.GetChild(transform, "Image Button2").SetActive(false);
    }    
    else if(CurrentFormation == FilteredCount())
    {
      TGUtil.GetChild(transform, "Image Button1").SetActive(false);
      TGUtil.GetChild(transform, "Image Button2").SetActive(true);
    }
    else
    {
      
      TGUtil.GetChild(transform, "Image Button1").SetActive(true);
      TGUtil.GetChild(transform, "Image Button2").SetActive(true);
    }

  }
  /// <summary>
  /// Lerps the list from its current place to the current formation's cell over about 1/6 second (t
  /// grows by 6 per second of frame time). Example: formation 3 with cell width 100 ends at clip x
  /// 200 and position x 20.
  /// </summary>
  IEnumerator ScrollPanel()
  {
    StopPanelSpring();

    UIPanel panel = FormationGrid.transform.parent.GetComponent<UIPanel>();
    Transform tr = panel.transform;
    float perwidth = tr.GetComponentInChildren<UIGrid>().cellWidth;

    float nowPanelX = panel.clipOffset.x;
    float nowTrX = tr.localPosition.x;
    float deltaTime = 0;

    while(true)
    {
      deltaTime += Time.deltaTime * 6;
      panel.clipOffset = new Vector2(Mathf.Lerp(nowPanelX, (CurrentFormation-1) * perwidth, deltaTime), 0);
      tr.localPosition = new Vector3(Mathf.Lerp(nowTrX, (-(CurrentFormation-1) * perwidth + 220), deltaTime), -380, 0);

      yield return null;

      if(deltaTime >= 1.0f)
      {
        break;
      }
    }

    centerOnChild.enabled = true;
  }

  void StopPanelSpring()
  {
    // Turns off any SpringPanel so it does not fight the lerp in ScrollPanel.
    SpringPanel panel = FormationGrid.transform.parent.GetComponent<SpringPanel>();

    if(panel != null)
      panel.enabled = false;
    
  }

  public void OnLinkFormation(GameObject formation)
  {
    // Only the last character of the icon name is parsed, so icon "4" selects formation 4.
    string number = formation.name.Substring(formation.name.Length-1);
    CurrentFormation = int.Parse(number);

    Refresh();
  }

  void OnFormationChange()
  {
    // Checks come first: the formation must be owned and must differ from the party's; each
    // failure shows a message and changes nothing.
    if(!TGFormation.Instance.HasFormation(CurrentFormation))
    {
      string OkMsg = "UIMsgNeedFormationFirst";
      TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, OkMsg, TGUIMsg.MsgType.OK, null);
      return;
    } 
    if(TGMasterInfos.Instance.GetPartyInfo(TargetParty).PartyFormation == CurrentFormation)
    {
      string OkMsg = "UIMsgAlreadyUsingFormation";
      TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, OkMsg, TGUIMsg.MsgType.OK, null);
      return;
    }

    TGMasterInfos.Instance.GetPartyInfo(TargetParty).PartyFormation = CurrentFormation;
    TGMasterInfos.Instance.GetPartyInfo(TargetParty).Clear();

    // Copies the trial placement from the last preview Refresh into the party; slots the preview
    // left empty become 0.
    for(int i = 0; i < TGMasterInfos.Instance.GetPartyInfo(TargetParty).PartyMembers.Length; i++)
    {
      TGMasterInfos.Instance.GetPartyInfo(TargetParty).PartyMembers[i] = tmpMember[i];
    }

    // The next refresh draws this formation as committed.
    SelectedFormation = CurrentFormation;

    string FormationChange = "UIMsgFormationChanged";

    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, FormationChange, TGUIMsg.MsgType.OK, null);

    TGUtil.GetChild(transform, "btn_Formation_Change").SetActive(false);
  }


  void OnFormationBuy()
  {
    TGFormationsTable.Formation formation = TGFormationsTable.Instance.GetFormation(CurrentFormation);
    var msg = string.Format(Localization.Get("UIMsgBuyFormation"), formation.Price, Localization.Get(formation.NameSID));
    TGUIMsg.Instance.ShowMsg(string.Empty, msg ,TGUIMsg.MsgType.YES_NO,FormationBuy);
  }

  void FormationBuy()
  {
    TGFormationsTable.Formation formation = TGFormationsTable.Instance.GetFormation(CurrentFormation);
    if(formation != null)
    {
      // The price is checked against MasterGodStone here only; the owned check follows before the
      // request is sent.
      if(TGMasterInfos.Instance.MasterGodStone < formation.Price)
      {
        TGUIMsg.Instance.ShowMsg(string.Empty, "UIMsgChargeSeal", TGUIMsg.MsgType.OK, null);
        return;
      } 

      if(TGFormation.Instance.HasFormation(CurrentFormation))
      {
        string OkMsg = "UIMsgAlreadyGetFormation";
        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, OkMsg, TGUIMsg.MsgType.OK, null);
        return;
      }

      TGWWW.Instance.RequestHttp(new TGPacketBuyFormation(CurrentFormation), OnResBuyFormation, false);
    }
    else{
      TGUIMsg.Instance.ShowMsg(string.Empty, string.Format("Not have formation table"), TGUIMsg.MsgType.OK, null);
    }
  }


  /// <summary>
  /// Adds the formation when "ret" is true and a "formation" JSON string is present; goods are
  /// updated from "userinfo" on any successful request. No UI changes here.
  /// </summary>
  void OnResBuyZeroFormation(bool success, JsonData Recv)
  {
    if(success)
    {
      if((bool)Recv["ret"])
      {
        if(Recv.HasValue("formation"))
        {
          JsonData formCell = JsonMapper.ToObject((string)Recv["formation"]);
          TGFormation.Instance.AddFormation((long)formCell["formation_id"], (int)formCell["formation_index"]);
        }
      }

      if(Recv.HasValue("userinfo"))
      {
        JsonData userCell = JsonMapper.ToObject((string)Recv["userinfo"]);
        TGMasterInfos.Instance.UpdateUserGoods(userCell);
      }
    }
  }

  /// <summary>
  /// Same recording steps as the zero-price handler; on any successful request it also switches to
  /// the change button and shows the purchase message, whatever "ret" says.
  /// </summary>
  void OnResBuyFormation(bool success, JsonData Recv)
  {
    if(success)
    {
      if((bool)Recv["ret"])
      {
        if(Recv.HasValue("formation"))
        {
          JsonData formCell = JsonMapper.ToObject((string)Recv["formation"]);
          TGFormation.Instance.AddFormation((long)formCell["formation_id"], (int)formCell["formation_index"]);
        }
      }

      if(Recv.HasValue("userinfo"))
      {
        JsonData userCell = JsonMapper.ToObject((string)Recv["userinfo"]);
        TGMasterInfos.Instance.UpdateUserGoods(userCell);
      }

      TGUtil.GetChild(transform, "btn_Formation_Change").SetActive(true);
      TGUtil.GetChild(transform, "btn_Formation_Buy").SetActive(false);
      TGUtil.GetChild(transform, "Price").SetActive(false);

      TGUIMsg.Instance.ShowMsg(string.Empty, "UICompleteBuy", TGUIMsg.MsgType.OK, null);
    }
    
  }
}
