/*
 * Defines the steps of a scripted scene with backgrounds, characters, dialog, narration, choices
 * and text input. Each element holds the data for one step and runs as a coroutine against
 * ParentSystem, which owns the background, character, dialog and input widgets. Elements whose
 * NeedLoadAsset returns true fetch their textures through TGLoader in LoadAsset. Execute either
 * waits out an animation or polls each frame until ParentSystem state changes, and several loops
 * end early once NeedSkip is set. The public click and select handlers change that state, which is
 * what ends the waiting Execute loops.
 */
using UnityEngine;
using System.Collections;
using System;

public class TGADVChangeBGElement : TGADVElement
{
	public int BGindex = -1;
	public TGADV.ChangeBGDir BGDir;
	public float Duration;

	public override bool NeedLoadAsset()
	{
		return true;
	}

	public override IEnumerator LoadAsset()
	{
		// If the table has no entry for BGindex (such as the default -1), nothing is loaded and
		// the coroutine ends quietly.
		TGAdvbgsTable.BG advbg = TGAdvbgsTable.Instance.GetBG(BGindex);
		if (advbg != null)
		{
			yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("ADV/ADVbgs/" + advbg.NameSID, "tex", TGLoader.AssetType.VOLITILE, null, false));
		}
	}

	public override IEnumerator Execute()
	{
		// When skipping, the background is left unchanged rather than jumping to its end state.
		if (ParentSystem.NeedSkip)
		{
			yield break;
		}

		// Wait decides whether the step blocks: with it the step ends only after SetBG's
		// transition completes; without it the transition runs alongside the following steps.
		if (Wait)
		{
			// 새로운 배경의 이미지가 페이드인 되야한다.
			yield return ParentSystem.StartCoroutine(ParentSystem.SetBG(BGindex, BGDir, Duration));
		}
		else
		{
			ParentSystem.StartCoroutine(ParentSystem.SetBG(BGindex, BGDir, Duration));
		}
	}
}

public class TGADVChangeBGColorElement : TGADVElement
{
	public int BGindex = -1;
	public Color Color = Color.white;
	public float Duration;

	public override IEnumerator Execute()
	{
		if (ParentSystem.NeedSkip)
		{
			yield break;
		}

		// 기존의 배경스프라이트와 배경 컬러 오브젝트가 TweenColor 애니메이션을 타고 컬러 변경
		for (int i = 0; i < ParentSystem.BGSprite.Length; i++) {
			// Empty background slots are skipped, so a partly filled BGSprite array is allowed.
			if (ParentSystem.BGSprite [i] != null) {
				UITweener tweenerBgLayer = TweenColor.Begin (ParentSystem.BGSprite [i].gameObject, Duration, Color, false);
				tweenerBgLayer.method = UITweener.Method.EaseInOut;
				// The tween follows scaled time, matching the Time.deltaTime wait loop below.
				tweenerBgLayer.ignoreTimeScale = false;
			}
		}

		// This waits Duration seconds of scaled time and checks for a skip each frame. If Duration
		// is 0 or less, the step finishes in the same frame.
		for (float processedTime = 0f; processedTime < Duration; processedTime += Time.deltaTime)
		{
			if (ParentSystem.NeedSkip)
			{
				yield break;
			}

			yield return TGUtil.WaitForEndOfFrame;
		}
	}
}

public class TGADVSetLayoutElement : TGADVElement
{
	public TGADV.Layout Layout = TGADV.Layout.Split2;

	public override IEnumerator Execute()
	{
		// The layout is applied synchronously, so this step completes without yielding a frame.
		ParentSystem.SetLayOut(Layout);
		yield break;
	}
}

public class TGADVAppearCharElement : TGADVElement
{
	public int Character = -1;
	/// <summary>
	/// Pos is 1-based because arrays are indexed with Pos - 1, so it must be set; the default -1
	/// would give index -2.
	/// </summary>
	public int Pos = -1;		// 1, 2, 3 중 하나
	public string Name = string.Empty;
	public TGADV.Facial Facial;
	public TGADV.CharFrameInDir FrameInDir;
	public float Duration;

	public override bool NeedLoadAsset()
	{
		return true;
	}

	public override IEnumerator LoadAsset()
	{
		// Index 0 is the fallback when Character is in neither table. The player character table
		// is checked before the NPC table.
		int prefabIndex = 0;

		if (TGCharsTable.Instance.GetCharacter(Character) != null) {
			prefabIndex = TGCharsTable.Instance.GetCharacter(Character).CharPrefab;
		} else if (TGNpcsTable.Instance.GetNPC(Character) != null) {
			prefabIndex = TGNpcsTable.Instance.GetNPC(Character).CharPrefab;
		}

		TGCharprefabsTable.CharPrefab CharPrefab = TGCharprefabsTable.Instance.GetCharPrefab(prefabIndex);

		if (CharPrefab == null)
		{
			yield break;
		}

		TGCharprefabsTable.CharPrefab.sADV ADVTable = CharPrefab.ADV;

		// The body texture is loaded for every prefab row. Facial textures load only when
		// FacialPath is set, as both "Normal" and the requested Facial, whose enum name becomes
		// the last path segment.
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("ADV/Characters/" + ADVTable.Path, "tex", TGLoader.AssetType.VOLITILE, null, false));
		if (ADVTable.FacialPath != string.Empty)
		{
			yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("ADV/Characters/" + ADVTable.FacialPath + "/Normal", "tex", TGLoader.AssetType.VOLITILE, null, false));
			yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("ADV/Characters/" + ADVTable.FacialPath + "/" + Facial, "tex", TGLoader.AssetType.VOLITILE, null, false));
		}
	}

	public override void ClearResource()
	{      
		// Every character slot is reset, not only the one at Pos.
		for (int a = 0; a < ParentSystem.CharSprites.Length; a++) {
			ParentSystem.CharSprites [a].Reset ();
		}
	}

	public override IEnumerator Execute()
	{
		// TWeenPosition 스크립트 삭제
		TweenPosition TweenPoComp = ParentSystem.CharTweenAnimObject [Pos - 1].GetComponent<TweenPosition> ();
		if (TweenPoComp != null) {
			TweenPoComp.onFinished.Clear ();
			TweenPoComp.enabled = false;
		}

		if (ParentSystem.NeedSkip)
		{
			yield break;
		}

		ParentSystem.SetCharacter(Character, Pos, Facial, Name);
		// The slot is first placed at the start position for FrameInDir, then tweened to its
		// resting spot in CharPosList.
		ParentSystem.SetFrameInStartPos(Pos - 1, FrameInDir);

		if (FrameInDir != TGADV.CharFrameInDir.None)
		{
			// 1. 캐릭터 오브젝트가 프레임인 애니메이션과 같이 등장한다.
			ParentSystem.CharSprites[Pos - 1].color = new Color(0.25f, 0.25f, 0.25f, 0f);
			// Only alpha changes, from 0 to 1. The RGB stays at the 0.25 grey used for the sprite
			// in both branches.
			UITweener tweenerBgLayer = TweenColor.Begin(ParentSystem.CharSprites[Pos - 1].gameObject, Duration, new Color(0.25f, 0.25f, 0.25f, 1f), false);
			tweenerBgLayer.animationCurve = TGCurves.Instance.ADVCharFrameInCurve;
			tweenerBgLayer.method = UITweener.Method.EaseInOut;
			tweenerBgLayer.ignoreTimeScale = false;
			
			tweenerBgLayer = TweenPosition.Begin (ParentSystem.CharTweenAnimObject [Pos - 1].gameObject, Duration, ParentSystem.CharPosList [Pos - 1]);
			tweenerBgLayer.method = UITweener.Method.EaseInOut;
			tweenerBgLayer.ignoreTimeScale = false;

			// 캐릭터 인에 걸리는 시간만큼 필터를 통과했다가 종료
				if (Duration > 0f)
				{
					// The step lasts as long as the slide, ending early if a skip is requested.
					for (float processedTime = 0f; processedTime < Duration; processedTime += Time.deltaTime)
					{
						if (ParentSystem.NeedSkip)
						{
							yield break;
						}

						yield return TGUtil.WaitForEndOfFrame;
					}
				}
		}
		else
		{
			// With no frame-in direction, the character appears at once, fully opaque with the
			// same tint.
			ParentSystem.CharSprites[Pos - 1].color = new Color(0.25f, 0.25f, 0.25f, 1f);
			ParentSystem.CharSprites[Pos - 1].color = new Color(0.25f, 0.25f, 0.25f, 1f);
		}
	}
}

[Serializable]
public class TGADVDialogElement : TGADVElement
{
	public TGADV.Facial Facial;
	public string Message = string.Empty;
	public int[] Narrator = new int[1];
	public int SoundIndex = -1;
	public string VoiceFile = string.Empty;
	public TGADV.LayoutDir Dir;
	public TGADV.NarratorNameOnOff NarratorNameOnOFF;
	public string NarratorName = string.Empty;

	public bool isLastDialog {
		get;
		set;
	}

	public override IEnumerator Execute()
	{
		// The pointing hand stays hidden until OnDialogTextAnimFinished shows it once the text has
		// finished animating.
		ParentSystem.PointingHand.SetActive (false);
		// 다이얼로그 메시지 설정
		ParentSystem.StartCoroutine(ParentSystem.SetDialog(Narrator, NarratorName, Message, Facial, SoundIndex, VoiceFile, Dir, NarratorNameOnOFF, isLastDialog));
		// SetDialog is started without waiting on it. The step ends when DialogRootActive turns
		// false, which happens on the second click or on a skip.
		while (ParentSystem.DialogRootActive)
		{
			if (ParentSystem.NeedSkip)
			{
				ParentSystem.DialogRootActive = false;
				yield break;
			}

			// A zero-second wait yields roughly one frame per check.
			yield return TGUtil.GetWaitForSeconds (0);
		}
	}

	public virtual void OnMessageBoxClicked()
	{
		// 대화창 클릭시 호출
		if (ParentSystem.MessageLabelTextDirector.IsInProgress)
		{
			// 진행중이면 한번에 출력
			ParentSystem.MessageLabelTextDirector.SetTextForce();
		}
		else
		{
			// Reached only after the text is fully shown, so the first click completes the text
			// and the second one closes the dialog.
			ParentSystem.DialogRootActive = false;
			ParentSystem.PointingHand.SetActive (false);
		}
	}

	public void OnDialogTextAnimFinished()
	{
		ParentSystem.PointingHand.SetActive(true);
	}
}

public class TGADVNarrationElement : TGADVElement
{
	public string Message = string.Empty;

	public bool isLastDialog {
		get;
		set;
	}

	public override IEnumerator Execute()
	{
		ParentSystem.SetNarration(Message, isLastDialog);
		
		// This waits until the narration box is deactivated, either by a click after the text is
		// complete or by a skip.
		while (ParentSystem.NarrationRoot.activeSelf)
		{
			if (ParentSystem.NeedSkip)
			{
				ParentSystem.NarrationRoot.SetActive(false);
				yield break;
			}

			yield return TGUtil.GetWaitForSeconds (0);
		}
	}

	public void OnClickNarrationBox()
	{
		// 대화창 클릭시 호출
		if (ParentSystem.NarrationLabelTextDirector.IsInProgress)
		{
			// 진행중이면 한번에 출력
			ParentSystem.NarrationLabelTextDirector.SetTextForce();
		}
		else
		{
			ParentSystem.NarrationRoot.SetActive(false);
		}
	}
}

public class TGADVSelectDialogElement : TGADVDialogElement
{
	public string Answer1 = string.Empty;
	public string Answer2 = string.Empty;
	public string Answer3 = string.Empty;
	public int Target1 = -1;
	public int Target2 = -1;
	public int Target3 = -1;
							
	public override IEnumerator Execute()
	{
		// Empty answers are left out and the remaining ones keep their order.
		System.Collections.Generic.List<string> answers = new System.Collections.Generic.List<string>();
		if (!string.IsNullOrEmpty(Answer1))
		{
			answers.Add(Answer1);
		}
		if (!string.IsNullOrEmpty(Answer2))
		{
			answers.Add(Answer2);
		}
		if (!string.IsNullOrEmpty(Answer3))
		{
			answers.Add(Answer3);
		}

		ParentSystem.SetSelectDialog(Narrator, NarratorName, Message, Facial, answers.ToArray(), SoundIndex, VoiceFile);
		// The loop ends when the selection buttons are hidden. OnSelect sets TargetLine and then
		// calls CloseDialogs.
		while (ParentSystem.SelButtonssRoot.activeSelf)
		{
			if (ParentSystem.NeedSkip)
			{
				ParentSystem.DialogRootActive = false;
				yield break;
			}

			yield return TGUtil.WaitForEndOfFrame;
		}
	}

	public void OnSelect(int selIdx)
	{
		// selIdx 0, 1 and 2 map to Target1, Target2 and Target3. Any other value leaves TargetLine
		// unchanged but still closes the dialogs.
		if (selIdx == 0)
		{
			ParentSystem.TargetLine = Target1;
		}
		else if (selIdx == 1)
		{
			ParentSystem.TargetLine = Target2;
		}
		else if (selIdx == 2)
		{
			ParentSystem.TargetLine = Target3;
		}

		ParentSystem.CloseDialogs();
	}

	/// <summary>
	/// The close branch is dropped here, so a click can only complete the text and the step
	/// advances only through a choice.
	/// </summary>
	public override void OnMessageBoxClicked()
	{
		// 대화창 클릭시 호출
		if (ParentSystem.MessageLabelTextDirector.IsInProgress)
		{
			// 진행중이면 한번에 출력
			ParentSystem.MessageLabelTextDirector.SetTextForce();
		}
	}
}

public class TGADVInputElement : TGADVElement
{
    public string Message = string.Empty;
    public string Default = string.Empty;
    public string Title = string.Empty;
    public string Value = string.Empty;
	public int MaxCharLimit; 
	public int MinCharLimit;
	string InputValue = string.Empty;
    /// <summary>
    /// Set by the OnOk callback, this flag ends the wait in Execute.
    /// </summary>
    bool getOK = false;
		
	public override IEnumerator Execute()
	{
		// Resetting the flag makes a reused element wait again for new input.
		getOK = false;

		// This loop has no skip check, so only a call to OnOk ends the step.
		ParentSystem.SetInputDialog (Title, Message , Default, MinCharLimit , MaxCharLimit , new TGADVSystem.InputDelegate(OnOk));
		
		while (!getOK)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
	}

	public void OnOk(string InInputValue)
	{
		InputValue = InInputValue;
		getOK = true;
	}

	void OnNickChanged(bool Success, LitJson.JsonData Recv)
	{
		// Both branches end the wait: success stores the nickname and sets the flag, and failure
		// goes through OnOk, which sets it too.
		if (Success)
		{
			TGMasterInfos.Instance.NickName = InputValue;
			getOK = true;
		}
		else
		{
			OnOk(InputValue);
		}
	}
}

public class TGADVCommentElement : TGADVElement
{
    public string CommentMessage = string.Empty;
	bool getOK = false;

    public override IEnumerator Execute()
    {
		// A comment opens no window that could answer it, so the step is done at once.
		getOK = true;
		
		// Every "//" is stripped from the message before it is shown.
		ParentSystem.SetInputDialog(CommentMessage.Replace("//", string.Empty));
		
		while (!getOK)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
    }
}

public class TGContEff
{
}
