/*
 * Draws a battle character's overhead HUD: an HP gauge, up to three buff indicators, a blinking
 * speech balloon and floating buff text. Awake caches the gauge and debug label and hides the
 * root. SetCharacterInfo must then link a TGBattleCharacter before Start and the first LateUpdate,
 * because both read it without a check. Each LateUpdate pins the HUD above the character's head
 * bone and refreshes the buff slots. SetHP, ShowBalloon and PlayBuffUIEffect start coroutines that
 * animate the gauge, the balloon and the popups, while ShowImmediately and HideImmediately switch
 * the root according to the HP-bar setting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("TG/Battle/BattleCharacter")]
public class TGBattleCharacterUI : MonoBehaviour
{
    /// <summary>
    /// Character this HUD follows. It is set by SetCharacterInfo and read every LateUpdate, so it
    /// must be assigned before the first frame runs.
    /// </summary>
    TGBattleCharacter LinkedCharacter;

    GameObject CurrentRoot;

    /// <summary>
    /// Its active state is the HUD's visibility, switched by Hide, ShowImmediately, HideImmediately
    /// and ShowLittleTime.
    /// </summary>
    public GameObject m_uiRoot;
    public GameObject NormalPanelRoot;			// 일반
    public GameObject LegendaryPanelRoot;		// 가디언
    public GameObject HeroicPanelRoot;			// 노블리스
    public UISprite m_ActFull;
    
    /// <summary>
    /// Found in Awake under the child path paneHP/sprGauge. Its fillAmount holds the HP ratio, from
    /// 0 to 1.
    /// </summary>
    UISprite m_HP;

    /// <summary>
    /// Although public, any Inspector value is replaced in Awake by the lblDebug child, and
    /// LateUpdate blanks its text every frame.
    /// </summary>
    public UILabel LabelDebug;

    public float GuageRange;

	public UIGrid ContEffectGrid;
	public TGBuffIndicator[] BuffIndicators;
	public GameObject BalloonRoot;
	public UILabel LabelBalloonMsg;
	[HideInInspector]
	public Vector3 oriMeteredPos;		// 미터 원 이미지
	[HideInInspector]
	public Vector3 oriGradPos;			// 미터 그라디언트 이미지

	GameObject GroupHP;
	Transform MyTransfrom;
	
	/// <summary>
	/// Friendly characters get the first gauge sprite and enemies the second (see
	/// SetCharacterInfo).
	/// </summary>
	private readonly string HPSpriteName1 = "Wiz_Gauge_BattleHp2";
	private readonly string HPSpriteName2 = "Wiz_Gauge_BattleHp3";
    /// <summary>
    /// Real time of the last floating text added; PlayUIEffect keeps at least 0.5 s between
    /// additions.
    /// </summary>
    float LastAddTime = Time.realtimeSinceStartup;
	/// <summary>
	/// Texts now on screen. PlayUIEffect skips a text already listed here and removes each text
	/// once its popup is destroyed.
	/// </summary>
	List<string> CurrentStrings = new List<string>();

    /// <summary>
    /// Blinks the balloon three times, each blink 0.42 s shown then 0.12 s hidden, about 1.62 s in
    /// all, and ends with the balloon hidden.
    /// </summary>
    IEnumerator AnimBalloon(string InMsg)
	{
		LabelBalloonMsg.text = InMsg;
		BalloonRoot.SetActive (true);
		yield return TGUtil.GetWaitForSeconds(0.42f);
		BalloonRoot.SetActive (false);
		yield return TGUtil.GetWaitForSeconds(0.12f);
		
		BalloonRoot.SetActive (true);
		yield return TGUtil.GetWaitForSeconds(0.42f);
		BalloonRoot.SetActive (false);
		yield return TGUtil.GetWaitForSeconds(0.12f);
		
		BalloonRoot.SetActive (true);
		yield return TGUtil.GetWaitForSeconds(0.42f);
		BalloonRoot.SetActive (false);
		yield return TGUtil.GetWaitForSeconds(0.12f);
		
		BalloonRoot.SetActive (false);
	}
	
	public void ShowBalloon (string InMsg)
	{
		StartCoroutine (AnimBalloon (InMsg));
	}

    /// <summary>
    /// Assigns m_HP, which SetCharacterInfo and SetHP write to. Expects children named paneHP,
    /// sprGauge and lblDebug.
    /// </summary>
    public void Awake()
    {
        CurrentRoot = NormalPanelRoot;

        GroupHP = TGUtil.GetChild(transform, "paneHP");
        m_HP = TGUtil.GetChild(GroupHP.transform, "sprGauge").GetComponent<UISprite>();

        LabelDebug = TGUtil.GetChild(GroupHP.transform, "lblDebug").GetComponent<UILabel>();
		
		MyTransfrom = transform;
		// The HUD starts hidden and appears only through ShowImmediately or ShowLittleTime.
		Hide ();
    }

    void OnDestroy()
    {   
        LinkedCharacter = null;
    }

    public void Hide()
    {
        if (m_uiRoot.activeSelf)
            m_uiRoot.SetActive(false);
    }

	/// <summary>
	/// Runs after Update, so the head bone position read here already reflects this frame's
	/// animation.
	/// </summary>
	void LateUpdate()
	{
		if (LinkedCharacter.CharacterTable != null)
		{
			Vector3 vecOffsetPos = Vector3.zero;
			// The pivot's UI offset is used as-is for friends and with x negated for enemies; e.g.
			// an offset of (1, 3) gives (1, 3, 0) or (-1, 3, 0).
			if (LinkedCharacter.IsFriendly)
				vecOffsetPos = new Vector3(LinkedCharacter.CharacterPrefab.Pivots.UIOffset.x, LinkedCharacter.CharacterPrefab.Pivots.UIOffset.y, 0.0f);
			else
				vecOffsetPos = new Vector3(-LinkedCharacter.CharacterPrefab.Pivots.UIOffset.x, LinkedCharacter.CharacterPrefab.Pivots.UIOffset.y, 0.0f);
			Vector3 LocalPos = TGUtil.GetPosInScreen(LinkedCharacter.transform.position + LinkedCharacter.GetBonePosition("Head") + vecOffsetPos);
			// Rounding x and y keeps the widgets on whole pixel positions; z is left as projected.
			MyTransfrom.localPosition = new Vector3(Mathf.Round(LocalPos.x), Mathf.Round(LocalPos.y), LocalPos.z);
		}

		List<TGContinousEffect> BuffList = LinkedCharacter.GetContEffectList();

		if (BuffList != null && BuffIndicators != null)
		{
			// Fills at most three slots, and never more than BuffIndicators holds. Slots past the
			// buff count get null to clear them; e.g. two buffs with three indicators fill slots 0
			// and 1 and clear slot 2.
			for (int i = 0; i < 3; i++)
			{
				if( i >= BuffIndicators.Length )
					break;

				if( i >= BuffList.Count )
					BuffIndicators[i].SetBuff (null);
				else
					BuffIndicators[i].SetBuff(BuffList[i]);
			}
		}
		
		LabelDebug.text = string.Empty;
	}

	/// <summary>
	/// NGUI draws higher depth on top, so rows with a larger slot y draw underneath. Depth is -100
	/// minus y, so y 0 gives -100 and y 2 gives -102.
	/// </summary>
	void Start()
	{
		GetComponent<UIPanel> ().depth = -100 - LinkedCharacter.SlotPosition.y;
	}

    /// <summary>
    /// Picks the gauge sprite by side. In raid mode a boss (BossAdj set) is hidden, while a
    /// non-boss NPC is shown at once if the HP-bar setting allows; outside raids visibility is
    /// unchanged.
    /// </summary>
    public void SetCharacterInfo(TGBattleCharacter character, bool isNPC = false)
    {
        LinkedCharacter = character;
        m_HP.spriteName = LinkedCharacter.IsFriendly ? HPSpriteName1 : HPSpriteName2;
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID && character.BossAdj != null)
        {
            Hide();
        }
        else if (isNPC && TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID && character.BossAdj == null)
        {
            this.ShowImmediately();
        }
    }

   /// <summary>
   /// Damage snaps the gauge straight to the new ratio, while healing slides it there through
   /// UpdateHPGauge. Both branches then wait HPAnimationDur; e.g. 30 of 120 HP sets or targets a
   /// fill of 0.25.
   /// </summary>
   IEnumerator ShowHP( int InDestHP, int InCurrentHP, int InMaxHP )
    {  
        if( InDestHP < InCurrentHP )
        {   // 데미지
            // Cancels a healing slide still running, so it cannot pull the gauge back up after the
            // drop.
            StopCoroutine("UpdateHPGauge");
            m_HP.fillAmount = (float)InDestHP / (float)InMaxHP;
            yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.HPAnimationDur);
        }
        else
        {   // 회복
             StopCoroutine("UpdateHPGauge");
             // Started by name so the StopCoroutine("UpdateHPGauge") calls can cancel it; stopping
             // by name in Unity works only on coroutines started by name.
             StartCoroutine("UpdateHPGauge", (float)InDestHP / (float)InMaxHP); 
    	     yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.HPAnimationDur);
        }

        yield return null;
    }

    /// <summary>
    /// Eases the fill toward the target for 0.2 s of frame time. The lerp factor rises from 0.3
    /// toward 0.5 as UpdateTime falls, and the exact target is set at the end.
    /// </summary>
    IEnumerator UpdateHPGauge(float InTargetPercent)
    {
        for(float UpdateTime = 0.2f; UpdateTime > 0.0f;UpdateTime -= Time.deltaTime)
        {
            yield return TGUtil.WaitForEndOfFrame;
            m_HP.fillAmount = Mathf.Lerp(m_HP.fillAmount, InTargetPercent, 0.5f - UpdateTime);
        }
        m_HP.fillAmount = InTargetPercent;
    }

    // HP에 뭔가 액션이 있었을때만 3초간 보여준다
    IEnumerator ShowLittleTime()
    {
        m_uiRoot.SetActive(true);
        yield return TGUtil.GetWaitForSeconds(3.0f);
        m_uiRoot.SetActive(false);
    }

    /// <summary>
    /// Skips the animation while the UI is fading out or either object is inactive, since Unity
    /// cannot start a coroutine on an inactive object.
    /// </summary>
    public void SetHP( int InDestHP, int InCurrentHP, int InMaxHP )
    {   // 타이틀에서는 일을 할 필요가 없다.
        if ( TGBattle.Instance.IsUIFadeOut || !this.gameObject.activeSelf  || !TGBattleUI.Instance.gameObject.activeSelf)
        {
            m_HP.fillAmount = (float)InDestHP / (float)InMaxHP;
            return;
        }

        StartCoroutine( ShowHP( InDestHP, InCurrentHP, InMaxHP ) );
    }

    /// <summary>
    /// Does nothing when the HP-bar setting is off.
    /// </summary>
    public void ShowImmediately()
    {
        if (TGSettings.Instance.IsShowHPBarUI)
        {
            StopCoroutine("ShowLittleTime");
            m_uiRoot.SetActive(true);
        }
    }

    public void HideImmediately()
    {
        if (!TGSettings.Instance.IsShowHPBarUI)
        {//HP 띄우긔가 아닌 상태에서만 끄기
            m_uiRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Floats one buff text from 50 units below this HUD to 50 above over 2 s while fading it out,
    /// then destroys it. E.g. three different texts requested together appear about 0.5 s apart.
    /// </summary>
    IEnumerator PlayUIEffect(string InString, TGEnums.ContEffApplyingTextTypes InEffectType)
    {
        // 같은 내용이면 띄우지 않는다.
        if( CurrentStrings.Contains(InString) )
            yield break;       
        
        // 0.5보다 빨리 추가하면 겹칠 수 있다.
        while(LastAddTime + 0.5f > Time.realtimeSinceStartup)
            yield return new WaitForEndOfFrame();

        CurrentStrings.Add(InString);

        LastAddTime = Time.realtimeSinceStartup;

        // Each text gets a fresh prefab instance. The type picks the label: None uses lblNormal,
        // Negative uses lblNegative, and any other value uses lblPositive.
        GameObject UIPrefab = TGLoader.Load("TogData/Battle/ContEffApplying", "prf") as GameObject;		
        GameObject UIObject = MonoBehaviour.Instantiate(UIPrefab);
        if (InEffectType == TGEnums.ContEffApplyingTextTypes.None)
        {
            TGUtil.GetChild(UIObject.transform, "lblNegative").SetActive(false);
            TGUtil.GetChild(UIObject.transform, "lblPositive").SetActive(false);
            TGUtil.GetChild(UIObject.transform, "lblNormal").SetActive(true);
            TGUtil.GetChild(UIObject.transform, "lblNormal").GetComponent<UILabel>().text = InString;
            // ignoreTimeScale false ties the 2 s fade to game time, matching the movement loop
            // that counts with Time.deltaTime.
            TweenAlpha.Begin(TGUtil.GetChild(UIObject.transform, "lblNormal"), 2.0f, 0.0f).ignoreTimeScale = false;
        }
        else if (InEffectType == TGEnums.ContEffApplyingTextTypes.Negative)
        {
            TGUtil.GetChild(UIObject.transform, "lblNegative").SetActive(true);
            TGUtil.GetChild(UIObject.transform, "lblPositive").SetActive(false);
            TGUtil.GetChild(UIObject.transform, "lblNormal").SetActive(false);
            TGUtil.GetChild(UIObject.transform, "lblNegative").GetComponent<UILabel>().text = InString;
            TweenAlpha.Begin(TGUtil.GetChild(UIObject.transform, "lblNegative"), 2.0f, 0.0f).ignoreTimeScale = false;
        }
        else
        {
            TGUtil.GetChild(UIObject.transform, "lblPositive").SetActive(true);
            TGUtil.GetChild(UIObject.transform, "lblNegative").SetActive(false);
            TGUtil.GetChild(UIObject.transform, "lblNormal").SetActive(false);
            TGUtil.GetChild(UIObject.transform, "lblPositive").GetComponent<UILabel>().text = InString;
            TweenAlpha.Begin(TGUtil.GetChild(UIObject.transform, "lblPositive"), 2.0f, 0.0f).ignoreTimeScale = false;
        }
        
        UIObject.transform.parent = transform.parent; //부모랑 같이 표시하면 갱신처리시 부모배경에 가려짐
        UIObject.transform.localPosition = transform.localPosition + new Vector3(0, -50, 0);
        UIObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        Vector3 StartPos = new Vector3(0, -50, 0);
        
        float AccumTime = 0.0f;
        while (AccumTime < 2.0f)
        {
            // The start and end points are recomputed from this HUD's localPosition every frame,
            // so the text keeps following the character while it rises.
            UIObject.transform.localPosition = Vector3.Lerp(transform.localPosition + StartPos, transform.localPosition + StartPos + new Vector3(0, 100, 0), AccumTime / 2.0f);
            AccumTime += Time.deltaTime;
            yield return TGUtil.WaitForEndOfFrame;
        }
		Destroy (UIObject);

		// Frees the text so the same message can be shown again.
		CurrentStrings.Remove(InString);
    }

    public enum TextEffectType   // 문구 표시 타입
    {
        Normal  = 0,    // 노멀
        Negative= 1,    // 부정
        Positive= 2,    // 긍정
    }
    /// <summary>
    /// Each call runs its own PlayUIEffect coroutine.
    /// </summary>
    public void PlayBuffUIEffect(string InString, TGEnums.ContEffApplyingTextTypes InEffectType)
    {
        StartCoroutine(PlayUIEffect(InString,InEffectType));    
    }

    IEnumerator HideCoroutine()
    {
        StopCoroutine("UpdateHPGauge");
        m_HP.fillAmount = (float)LinkedCharacter.HP / (float)LinkedCharacter.MAXHP;
        
        yield return null;
    }

    /// <summary>
    /// A 0.5 s alpha tween on the whole HUD object; FadeOut runs the same tween toward 0.
    /// </summary>
    public void FadeIn()
    {
        TweenAlpha.Begin(gameObject, 0.5f, 1.0f);
    }

    public void FadeOut()
    {
        TweenAlpha.Begin(gameObject, 0.5f, 0.0f);
    }
}
