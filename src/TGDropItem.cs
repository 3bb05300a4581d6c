/*
 * Runs a dropped item's pickup sequence. Play runs once: it may float a rising, fading label over
 * the battle UI, then runs a blink or handler-driven animation and destroys the item. Start
 * records the local position and switches any child particle system to world space, so its
 * particles stay in the world as the item moves. The floating label is destroyed after two
 * seconds, or in OnDestroy if the item goes first.
 */
using UnityEngine;
using System.Collections;

public class TGDropItem : MonoBehaviour {
	
	public GameObject Root = null;

	public GameObject ObjectRoot = null;			// 랜덤 효과를 생성시키는 위치의 부모

	public int RootIndex = 0;						// 자신을 부모로 하는 아바타의 인덱스. instance의 순서대로 index가 부여됨

	public float GetItemDuration = 2.0f;			// 아이템 표현 시간
	
	public int HeroIndex = -1;

	public int ItemIndex = -1;

	public bool NeedShowUIDirect = false;

	[HideInInspector]
	public Vector3 DestPos = new Vector3(0, 0, 0);
	
	public Vector3 StartPos = new Vector3(0, 0, 0);
	
	public AnimationCurve yPosWeightCurve;
	
	public AnimationCurve xPosWeightCurve;
	
	public int ItemCount;

	private GameObject UIObject;

	void Awake() 
	{
		

	}

	void Start()
	{
		StartPos = transform.localPosition;

		ParticleSystem p = GetComponentInChildren<ParticleSystem>();

		if (p != null)
		{
			p.simulationSpace = ParticleSystemSimulationSpace.World;

		}

	}

	private bool mIsPlay = false;

	public bool IsPlay
	{
		get
		{
			return mIsPlay;
		}
	}

	public void Play() 
	{	
		// This guard makes Play one-shot, so repeated calls start no extra coroutines.
		if (mIsPlay == true)
		{
			return;
		}

		mIsPlay = true;

		// When NeedShowUIDirect is true, Play only sets the playing flag and starts neither
		// coroutine, so nothing here destroys the item.
		if (NeedShowUIDirect == false)
		{
			if (ItemCount > 0)
			{
				StartCoroutine( PlayGettingEffect(ItemCount));
			}

			StartCoroutine( Anim() );
		}
	}

	IEnumerator PlayGettingEffect(int InCount)
	{
		// The prefab is loaded asynchronously first, then fetched synchronously from the loader
		// once it is ready.
		yield return TGLoader.Instance.StartCoroutine(
			TGLoader.LoadAsync("UI/UIWiz_BattleGetting", "prf", TGLoader.AssetType.VOLITILE));

		GameObject UIPrefab = TGLoader.Load("UI/UIWiz_BattleGetting", "prf") as GameObject;
		this.UIObject = GameObject.Instantiate(UIPrefab);
	
		// With HeroIndex -1 the label shows the count, for example "+3" for InCount 3, and
		// ItemIndex 1 also recolors its gradient. Any other HeroIndex shows that character's
		// NameSID.
		if (HeroIndex == -1)
		{
			if (ItemIndex == 1)
			{
				TGUtil.GetChild(UIObject.transform, "lblType").GetComponent<UILabel>().gradientTop = new Color(1.0f, 0.8745098f, 0.1764706f);
				TGUtil.GetChild(UIObject.transform, "lblType").GetComponent<UILabel>().gradientBottom = new Color(0.8627451f, 0.80784315f, 0.023529412f);
			}
			TGUtil.GetChild(UIObject.transform, "lblType").GetComponent<UILabel>().text = "+" + InCount.ToString();
		}
		else
		{
			TGUtil.GetChild(UIObject.transform, "lblType").GetComponent<UILabel>().text = TGCharsTable.Instance.GetCharacter(HeroIndex).NameSID;
		}

		TweenAlpha.Begin(TGUtil.GetChild(UIObject.transform, "lblType"), 2.0f, 0.0f).ignoreTimeScale = false;
		UIObject.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;

		// The Root child's local offset is rotated by this object's rotation and added to its
		// local position, projected to screen UI coordinates, then lowered by 20 units.
		UIObject.transform.localPosition = TGUtil.GetPosInScreen(this.transform.localPosition + this.transform.rotation * Root.transform.localPosition) + new Vector3(0.0f, -20.0f, 0.0f);
		UIObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		TweenPosition.Begin(UIObject, 2.0f, UIObject.transform.localPosition + new Vector3(0.0f, 100.0f, 0.0f)).ignoreTimeScale = false;

		// This wait matches the two-second alpha and position tweens before the label is
		// destroyed.
		yield return TGUtil.GetWaitForSeconds(2.0f);

		GameObject.Destroy(UIObject);
	}

	void OnDestroy()
	{
		if (UIObject)
		{
			GameObject.Destroy(UIObject);
		}
	}

	IEnumerator Anim()
	{
		float processedTime = 0.0f;

		TGDropItemAnimDataHandler dropItemHandler = gameObject.GetComponentInChildren( typeof(TGDropItemAnimDataHandler)) as TGDropItemAnimDataHandler;
		
		
		if(dropItemHandler)
		{
			dropItemHandler.NormalObject.SetActive(false);
			dropItemHandler.AnimObject.SetActive(true);
			// With a handler, it swaps to the animated object and waits for the clip length plus
			// 1.5 seconds before destruction.
			yield return TGUtil.GetWaitForSeconds(dropItemHandler.AnimObject.GetComponent<Animation>().clip.length + 1.5f);
		}
		else
		{
			// Without a handler, it blinks the first child and counts 0.3 s per cycle. With
			// GetItemDuration 2.0 that is 7 cycles (0.3 × 7 = 2.1) before destruction.
			while( processedTime < GetItemDuration)
			{
				yield return TGUtil.GetWaitForSeconds(0.1f);
				
				gameObject.transform.GetChild(0).gameObject.SetActive(false);
				
				yield return TGUtil.GetWaitForSeconds(0.2f);
				
				gameObject.transform.GetChild(0).gameObject.SetActive(true);
				
				processedTime += 0.3f;
			}
		}

		GameObject.Destroy(gameObject);
	}
}
