/*
 * Spawns a combo-point effect under the center widget that flies from a start to a destination,
 * then refreshes the ulti gauge. CreateComboPoint builds the host and sets UIPos; Awake adds the
 * effect prefab as a child, and Start launches Play, which moves the host over UltiGuageAnimDur
 * seconds.
 */
using UnityEngine;
using System.Collections;

public class TGGetComboPoiint : MonoBehaviour {
	
	static public void CreateComboPoint(Vector3 InStart, Vector3 InDest) 
	{
		GameObject g = new GameObject();
		g.transform.parent = TGGlobal.WidgetCenter.transform;
		g.transform.localScale = Vector3.one;
		g.transform.localPosition = InStart;
		TGGetComboPoiint pont = g.AddComponent<TGGetComboPoiint>();
		// UIPos is set after AddComponent has already run Awake, but before Start launches Play.
		pont.UIPos = InDest;
	}

	private GameObject Root = null;

	private Vector3 StartPos;

	private Vector3 UIPos;

	void Awake() 
	{
		// 생성시 Effect 생성
		GameObject UIPrefab = TGLoader.Load("Effect/UI_Effect/UI_Combo_Point_Get", "prf") as GameObject;
		
		this.Root = Object.Instantiate(UIPrefab);
		this.Root.transform.parent = this.transform;
		this.Root.transform.localPosition = new Vector3(0.0f,0.0f,0.0f);
		this.Root.transform.localScale = Vector3.one;
	}


	void Start()
	{
		StartPos = transform.position;

		StopCoroutine("Play");

		if(this != null)
		{
			StartCoroutine("Play");
		}
	}

	IEnumerator Play()
	{
		if(TGBattleConst.Instance == null)
		{
			if(this.gameObject != null)
			{
				Destroy(this.gameObject);
			}

			yield break;
		}

		if(this != null && TGBattleConst.Instance && TGUltiGauge.Instance && TGBattle.Instance)
		{
			float ProcessTime = 0.0f;
			while (TGBattleConst.Instance && ProcessTime < TGBattleConst.Instance.UltiGuageAnimDur)
			{
				float t = (ProcessTime / TGBattleConst.Instance.UltiGuageAnimDur);
				
				Vector3 path = (UIPos - StartPos);
				
				// OffX is a parabola: at t = 0.5 the squared term is 0, giving 0.5, and at t = 0
				// or 1 it gives 0.
				float OffX = (1.0f - 4.0f * (t - 0.5f) * (t - 0.5f))* 0.5f;
				
				Vector3 curPos = new Vector3(0.0f,0.0f,0.0f);
				curPos.x = StartPos.x + (path.x * t) + OffX;
				curPos.y = StartPos.y + (path.y * t);
				curPos.z = 0.0f;
				transform.position = curPos;
				
				ProcessTime += Time.deltaTime;
				
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			if(TGUltiGauge.Instance)
			{
				TGUltiGauge.Instance.SetGauge(TGBattle.Instance.UltiGauge);
			}
			
			// Waits each frame until Root is destroyed before the host destroys itself.
			while(Root != null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
		}
		
		if(this.gameObject != null)
		{
			Destroy(this.gameObject);
		}
	}
}
