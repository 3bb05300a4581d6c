/*
 * Draws the battle turn order as a row of icons and lets the player drag the head unit to a later
 * slot. ResetOrder rebuilds the icons from a new order, reusing matching icons in place. It keeps
 * two lists aligned by index: LastChars holds the units and Characters holds their icons, and a
 * combo state is worked out as it goes. OnDragStart, OnDrag and OnDragEnd run in that order during
 * a drag. OnDragEnd moves the head unit's RemainActionTime to fall between the drop target and the
 * unit after it, then raises TGBattle.TurnReset so the battle recomputes the order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class TGBattleTurnOrder : MonoBehaviour
{
    public GameObject InfoRoot;
	public GameObject CharacterPrefab;
	
    /// <summary>
    /// Units currently shown, in slot order. They line up with Characters, so index i of one
    /// matches index i of the other.
    /// </summary>
    private List<TGBattleCharacter> LastChars = new List<TGBattleCharacter>();
    private List<TGCharacterOrderIcon> Characters = new List<TGCharacterOrderIcon>();
	/// <summary>
	/// Most slots ResetOrder fills; later units in the order get no icon.
	/// </summary>
	public static int MaxShowOrderCount = 6;

    /// <summary>
    /// Held weakly, so the static field does not keep the component alive. Awake sets it.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);

    /// <summary>
    /// CurrentIndex is the slot last hovered in OnDrag. SelectedIndex is the last hovered slot that
    /// passed IsCanBridge. Both are -1 outside a drag.
    /// </summary>
    public int CurrentIndex = -1;
    public int SelectedIndex = -1;
	private const float CharOrderAnimDur = 0.2f;
	private const float IconGap = 62.0f;
	
	/// <summary>
	/// Normal slot i (i &gt;= 1) sits at x = StartX + (i - 1) * IconGap, which matches ResetOrder's
	/// 62 * i + 50. For example, slot 1 is at 112 and slot 2 is at 174.
	/// </summary>
	const float StartX = 112;
    const float GapX = 62;

	UISprite TurnFocusImg;
	void Awake() {
		s_Instance.Target = this;
		InfoRoot.SetActive(false);

		TurnFocusImg = TGUtil.GetChild(transform, "TurnInfo_Focus").GetComponent<UISprite>();
	}

	/// <summary>
	/// Only a friendly head can be dragged, and only when it is not a re-attack, no listed unit is
	/// already bridged, and neither party is reserved-disabled. An empty LastChars returns false.
	/// </summary>
	bool IsDraggable() {
        if(Characters.Count == 0) return false;
        if(TGSettings.Instance.IsSettingPlay) return false;
        if(Characters[0] == null) return false;
        if(TGBattle.Instance.IsAllyPartyReservedDisabled(-1)) return false;
        if(TGBattle.Instance.IsEnemyPartyReservedDisabled()) return false;
        if(LastChars.Count>0)
        {
            if(!LastChars[0].IsFriendly) return false;
            for(int i = 0; i < LastChars.Count; i++)
            {
                if(LastChars[i].IsBridge) return false;
            }
            if(LastChars[0].IsReAttack) return false;
        }
        else
        {
            return false;
        }
        return true;
    }

	public TGCharacterOrderIcon GetCurrentOrder() {
		// Indexes the list directly, so it throws when no icons exist.
		return Characters[0].GetComponent<TGCharacterOrderIcon>();
	}

    private IEnumerator ResetOrder(List<TGBattleCharacter> InCharacters)
    {
		// Started by name so StopCoroutine with the same string can cut a running pulse short
		// before it restarts.
		this.StopCoroutine("FocusImgAni");
		this.StartCoroutine("FocusImgAni");

        bool IsCombo = true;
        int ComboCount = TGBattle.Instance.ComboCount;
        for(int i = 0; i < Characters.Count; i++)
        {
            if(Characters[i] != null) Destroy(Characters[i].gameObject.GetComponent<UIDragDropItem>());
        }
        for(int i = 0; i < InCharacters.Count; i++)
        {
            InCharacters[i].IsFirstTurn = false;
        }
        // Holds each distinct unit's IsBridge flag once. After its first icon uses the flag it is
        // set false, so a unit listed several times shows the bridge mark only on its earliest
        // slot.
        Dictionary<TGBattleCharacter, bool> IsBridge = new Dictionary<TGBattleCharacter, bool>();
        foreach(TGBattleCharacter ACharacter in InCharacters)
        {
            if(!IsBridge.ContainsKey(ACharacter))
            {
                IsBridge.Add(ACharacter, ACharacter.IsBridge);
            }
        }
        // Empty LastChars means nothing is shown, so every icon is built fresh with a staggered
        // pop-in. Otherwise the existing icons are matched against the new order.
        if(LastChars.Count == 0)
        {
            for(int i = 0; i < InCharacters.Count && i < MaxShowOrderCount; i++)
            {
                // A non-friendly unit breaks the combo. The next friendly unit restarts it at
                // count 0, and a unit that cannot act also breaks it. For example, with a start
                // count of 0 and friendly F1, F2, then enemy E, then F3, the counts are F1=0
                // (start of combo), F2=1 (in combo) and E breaks it, and F3 restarts at 0.
                if(!InCharacters[i].IsFriendly) IsCombo = false;
                if(!IsCombo)
                {
                    if(InCharacters[i].IsFriendly)
                    {
                        IsCombo = true;
                        ComboCount = 0;
                    }
                }

                if(!InCharacters[i].IsCanAct()) IsCombo = false;

                TGBattleCharacter ACharacter = InCharacters[i];
                GameObject CharacterObj = null;
                CharacterObj = Instantiate<GameObject>(CharacterPrefab);
                CharacterObj.transform.parent = InfoRoot.transform;
                CharacterObj.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                // The head gets no offset; later slots are shifted 50 to the right and drawn
                // lower.
                CharacterObj.transform.localPosition = new Vector3(IconGap * i + (i <= 0 ? 0 : 50), i <= 0 ? -5 : -11, 0);

                bool IsStartCombo = false;
                // A combo starts at the slot whose count is 0 when the next shown slot holds a
                // friendly unit that can act.
                if(IsCombo && ComboCount == 0 && i + 1 < InCharacters.Count && i + 1 < MaxShowOrderCount && InCharacters[i + 1].IsFriendly && InCharacters[i + 1].IsCanAct())
                {
                    IsStartCombo = true;
                }

                CharacterObj.GetComponent<TGCharacterOrderIcon>().SetCharacter(ACharacter, i, !ACharacter.IsReAttack && IsCombo && ComboCount>0, ComboCount, IsStartCombo, IsBridge[ACharacter]);
                IsBridge[ACharacter] = false;
                TGSoundManager.Instance.PlayBattleSound(1061);
                if(i == 0)
                    TweenScale.Begin(CharacterObj, 0.3f, Vector3.one).ignoreTimeScale = false;
                else
                    TweenScale.Begin(CharacterObj, 0.3f, Vector3.one * 0.8f).ignoreTimeScale = false;
                Characters.Add(CharacterObj.GetComponent<TGCharacterOrderIcon>());

                // The unit is added to LastChars only after this wait, so for one interval
                // Characters holds one more entry than LastChars.
                yield return TGUtil.GetWaitForSeconds(CharOrderAnimDur);
                LastChars.Add(InCharacters[i]);
                // A re-attack at the head does not advance the combo count.
                if(!(i == 0 && InCharacters[i].IsReAttack)) ComboCount++;
            }
        }
        else
        {
            UITweener tweener = null;
            for(int CharIndex = 0; CharIndex < InCharacters.Count && CharIndex < MaxShowOrderCount; )
            {
                if(CharIndex < InCharacters.Count)
                {
                    if(!InCharacters[CharIndex].IsFriendly) IsCombo = false;
                    if(!IsCombo)
                    {
                        if(InCharacters[CharIndex].IsFriendly)
                        {
                            IsCombo = true;
                            ComboCount = 0;
                        }
                    }

                    if(!InCharacters[CharIndex].IsCanAct()) IsCombo = false;
                }

                bool isExist = false;
                // Any old entry at this index that differs from the new unit is slid out and
                // removed. The next old entry then shifts into this index and is tested, until one
                // matches or the old list runs out.
                while(LastChars.Count > CharIndex)
                {
                    if(LastChars[CharIndex] != InCharacters[CharIndex])
                    {
                        Vector3 oriPos = Characters[CharIndex].transform.localPosition;
                        tweener = TweenPosition.Begin(Characters[CharIndex].gameObject, 0.1f, new Vector3(oriPos.x, CharIndex <= 0 ? 0 : -11, 0));
                        tweener.ignoreTimeScale = false;
                        yield return TGUtil.GetWaitForSeconds(0.1f);
                        // LastChars may shrink during the wait, for example when Clear runs; the
                        // reorder is then abandoned.
                        if(LastChars.Count <= CharIndex)
                        	yield break;
                        LastChars.RemoveAt(CharIndex);
                        Destroy(Characters[CharIndex].gameObject);
                        Characters.RemoveAt(CharIndex);
                    }
                    else
                    {
                        bool IsStartCombo = false;
                        if(IsCombo && ComboCount == 0 && CharIndex + 1 < InCharacters.Count && CharIndex + 1 < MaxShowOrderCount && InCharacters[CharIndex + 1].IsFriendly && InCharacters[CharIndex + 1].IsCanAct())
                        {
                            IsStartCombo = true;
                        }
                        tweener = TweenPosition.Begin(Characters[CharIndex].gameObject, CharOrderAnimDur, new Vector3(IconGap * CharIndex + (CharIndex <= 0 ? 0 : 50), CharIndex <= 0 ? 0 : -11, 0));
                        Characters[CharIndex].SetCharacter(InCharacters[CharIndex], CharIndex, !InCharacters[CharIndex].IsReAttack && IsCombo && ComboCount>0, ComboCount, IsStartCombo, IsBridge[InCharacters[CharIndex]]);
                        IsBridge[InCharacters[CharIndex]] = false;
                        tweener.method = UITweener.Method.EaseInOut;
                        tweener.ignoreTimeScale = false;
                        isExist = true;
                        if(CharIndex == 0)
                            TweenScale.Begin(Characters[CharIndex].gameObject, 0.3f, Vector3.one).ignoreTimeScale = false;
                        else
                            TweenScale.Begin(Characters[CharIndex].gameObject, 0.3f, Vector3.one * 0.8f).ignoreTimeScale = false;
                        break;
                    }
                }
                // No old icon matched, so a new icon is built small and inserted at this index in
                // both lists. This keeps them aligned.
                if(!isExist)
                {
                    TGBattleCharacter ACharacter = InCharacters[CharIndex];
                    GameObject CharacterObj = null;
                    CharacterObj = Instantiate<GameObject>(CharacterPrefab);
                    CharacterObj.transform.parent = InfoRoot.transform;
                    CharacterObj.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                    CharacterObj.transform.localPosition = new Vector3(IconGap * CharIndex + (CharIndex <= 0 ? 0 : 50), CharIndex <= 0 ? 0 : -11, 0);

                    bool IsStartCombo = false;
                    if(IsCombo && ComboCount == 0 && CharIndex + 1 < InCharacters.Count && CharIndex + 1 < MaxShowOrderCount && InCharacters[CharIndex + 1].IsFriendly && InCharacters[CharIndex + 1].IsCanAct())
                    {
                        IsStartCombo = true;
                    }
                    CharacterObj.GetComponent<TGCharacterOrderIcon>().SetCharacter(ACharacter, CharIndex, !ACharacter.IsReAttack && IsCombo && ComboCount>0, ComboCount, IsStartCombo, IsBridge[ACharacter]);
                    IsBridge[ACharacter] = false;
                    if(CharIndex == 0)
                        TweenScale.Begin(CharacterObj, 0.3f, Vector3.one).ignoreTimeScale = false;
                    else
                        TweenScale.Begin(CharacterObj, 0.3f, Vector3.one * 0.8f).ignoreTimeScale = false;
                    Characters.Insert(CharIndex, CharacterObj.GetComponent<TGCharacterOrderIcon>());
                    LastChars.Insert(CharIndex, InCharacters[CharIndex]);


                }
                if(!(CharIndex == 0 && InCharacters[CharIndex].IsReAttack)) ComboCount++;
                CharIndex++;
            }
        }
        // Waits two frames so the tweens and icon setup begin before the drag state is decided.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // A draggable head gets a drag component and a white focus frame. Otherwise the frame
        // turns red.
        if(IsDraggable())
        {
            if(Characters[0].gameObject.GetComponent<UIDragDropItem>() == null)
            {
                Characters[0].gameObject.AddComponent<UIDragDropItem>();
            }
            TurnFocusImg.color = Color.white;
        }
        else
        {
            TurnFocusImg.color = Color.red;
        }
    }

    public void DeadCharacter(TGBattleCharacter InCharacter)
    {
        if(LastChars.Contains(InCharacter))
        {
            // Rebuilds only when the dead unit is on display, using the battle's current order.
            this.StartCoroutine(this.ResetOrder(TGBattle.Instance.BattleCharacterOrder));
        }
    }
	IEnumerator FocusImgAni() {
		// Pulses the focus frame from 0.95 up to 1.2, back to 0.95, then to 1 over 0.25 seconds.
		TurnFocusImg.transform.localScale = Vector3.one * 0.95f;
		TweenScale.Begin(TurnFocusImg.gameObject, 0.1f, Vector3.one * 1.2f);
		yield return TGUtil.GetWaitForSeconds(0.1f);
		TweenScale.Begin(TurnFocusImg.gameObject, 0.1f, Vector3.one * 0.95f);
		yield return TGUtil.GetWaitForSeconds(0.1f);
		TweenScale.Begin(TurnFocusImg.gameObject, 0.05f, Vector3.one);
		yield return TGUtil.GetWaitForSeconds(0.05f);
	}

    public IEnumerator SetCharacterOrder(List<TGBattleCharacter> InCharacters)
	{
        InfoRoot.SetActive(true);

        // Runs the reorder as a coroutine of TGBattle.Instance, so its lifetime follows that
        // object. The caller still waits for it to finish.
        yield return TGBattle.Instance.StartCoroutine(ResetOrder(InCharacters));
	}

    public void ClearCharactersOrder()
    {
        // StartCoroutine cannot run on an inactive object, so a hidden bar is cleared at once
        // without the shrink animation.
        if(gameObject.activeInHierarchy)
        {
            StartCoroutine(Clear());
        }
        else
        {
            for(int i = 0; i < Characters.Count; i++)
            {
                Destroy(Characters[i].gameObject);
            }
            Characters.Clear();
            LastChars.Clear();
            InfoRoot.SetActive(false);
        }
    }
    IEnumerator Clear()
    {
        for(int i = 0; i < Characters.Count; i++)
        {
            // Every icon shrinks to nothing together; after 0.3 seconds both lists are emptied and
            // the root is hidden.
            TweenScale.Begin(Characters[i].gameObject, 0.3f, Vector3.zero);
        }
        yield return TGUtil.GetWaitForSeconds(0.3f);
        for(int i = 0; i < Characters.Count; i++)
        {
            Destroy(Characters[i].gameObject);
        }
        Characters.Clear();
        LastChars.Clear();
        InfoRoot.SetActive(false);
    }
    /// <summary>
    /// Slot 0 and slots past the list are invalid targets. A non-friendly target needs a friendly
    /// unit right after it. The head unit must not appear again in slots 1 through InIndex, so it
    /// cannot be dropped past its own later turn.
    /// </summary>
    public bool IsCanBridge(int InIndex)
    {
        if(InIndex <= 0) return false;
        if(InIndex >= LastChars.Count) return false;
        if(!LastChars[InIndex].IsFriendly)
        {
            if(InIndex + 1 < LastChars.Count)
            {
                if(!LastChars[InIndex+1].IsFriendly) return false;
            }
            else
            {
                return false;
            }
        }
        for(int i = 1; i <= InIndex; i++)
        {
            if(LastChars[i] == LastChars[0])
            {
                return false;
            }
        }
        return true;
    }
    public void OnDrag(Vector3 InPos)
    {
        // Maps the drag x to a slot. The cast truncates toward zero, so x = 205 gives 62 / 62 = 1
        // and slot 2, while any x between about 81 and 205 gives slot 1.
        int Index = (int)((InPos.x - StartX - GapX / 2)/IconGap) + 1;
        if(CurrentIndex == Index) return;

        // CurrentIndex is updated even for slots that are not allowed, so OnDragEnd can tell a
        // drop outside the row.
        CurrentIndex = Index;
        if(!IsCanBridge(Index)) return;

        SelectedIndex = Index;
        // Icons up to the hovered slot keep their normal place, and those after it move one gap
        // right. This opens a space just after the target.
        for(int i = 1; i < Characters.Count; i++)
        {
            if(i > Index)
            {
                TweenPosition.Begin(Characters[i].gameObject, 0.3f, new Vector3(StartX + i * IconGap, -11, 0));
            }
            else
            {
                TweenPosition.Begin(Characters[i].gameObject, 0.3f, new Vector3(StartX + (i - 1) * IconGap, -11, 0));
            }
        }
    }

    public void OnDragEnd(Vector3 InPos)
    {
        int index = SelectedIndex;

        // A drop outside slots 1 to Count-1 changes nothing except asking the battle to reset the
        // turn.
        if(CurrentIndex <= 0 || CurrentIndex >= LastChars.Count)
        {
            TGBattle.Instance.TurnReset = true;
            return;
        }

        // Uses SelectedIndex, the last allowed slot hovered, which may differ from where the drop
        // happened. At -1 the check fails and nothing moves.
        if(IsCanBridge(index))
        {
            LastChars[0].IsBridge = true;
            float PercentTime = 0;
            if(index+1 < LastChars.Count)
            {
                int BeforeCount = 0;
                int AfterCount = 0;
                for(int i = 0; i < index; i++)
                {
                    if(LastChars[i] == LastChars[index]) BeforeCount++;
                }
                for(int i = 0; i < index+1; i++)
                {
                    if(LastChars[i] == LastChars[index+1]) AfterCount++;
                }
                // Each unit's progress fraction is (RemainActionTime + GlobalActTime * earlier
                // appearances) / ACT, and the head is placed at the mean of the target's and the
                // next unit's fractions. For example, with the target at 20/100 = 0.2 and the next
                // unit at 30/50 = 0.6, the mean is 0.4. A head with ACT 80 then gets
                // RemainActionTime 32.
                float BeforeP = (LastChars[index].RemainActionTime + TGGlobal.GlobalActTime * BeforeCount) / LastChars[index].ACT;
                float AfterP = (LastChars[index+1].RemainActionTime + TGGlobal.GlobalActTime * AfterCount) / LastChars[index+1].ACT;
                PercentTime = (BeforeP+AfterP)/2;
            }
            else
            {
                int BeforeCount = 0;
                for(int i = 0; i < index; i++)
                {
                    if(LastChars[i] == LastChars[index]) BeforeCount++;
                }
                float P = (LastChars[index].RemainActionTime + TGGlobal.GlobalActTime * BeforeCount) / LastChars[index].ACT;

                // With no unit after the target, one full ACT (a fraction of 1) is added to the
                // target's fraction so the dragged unit falls behind it.
                PercentTime = P + 1;
            }
            // SavedActionTime keeps how much time was added to the head unit.
            LastChars[0].SavedActionTime = LastChars[0].ACT * PercentTime - LastChars[0].RemainActionTime;
            LastChars[0].RemainActionTime = LastChars[0].ACT * PercentTime;

			// Refills LastChars from the battle's order. The icons are left as they are until the
			// next ResetOrder.
			LastChars.Clear();
			List<TGBattleCharacter> AddList = new List<TGBattleCharacter>(TGBattle.Instance.BattleCharacterOrder);
			for(int i = 0; i < AddList.Count; i++)
				LastChars.Add(AddList[i]);
        }

        TGBattle.Instance.TurnReset = true;
        if (TGQuestProcedure.isRunning)
        {
            // The tutorial step advances on every drop that is inside the row, whether or not a
            // bridge was made.
            TGQuestProcedure.TutoStep++;
        }
    }

    public void OnDragStart()
    {
        // Resetting through Instance means the first OnDrag of a new drag always runs, even over
        // the slot hovered in the last drag.
        Instance.CurrentIndex = -1;
        Instance.SelectedIndex = -1;
    }

    public void ResetTarget()
    {
        for(int i = 0; i < Characters.Count; i++)
        {
            Characters[i].ResetTarget();
        }
    }

    public static TGBattleTurnOrder Instance {
		get {
			// Null before any Awake or once the referenced component has been collected.
			return (TGBattleTurnOrder)s_Instance.Target;
		}
	}
}
