/*
 * Keeps a pool of five ulti-point effect objects under the center widget and plays one per call,
 * flying along curves to the gauge's next slot. Awake either clones the UltiPointEffect child five
 * times and adds an Effect component to each, or reuses objects named UltiPointEffect_0 to
 * UltiPointEffect_4 that already exist there. CreateUltiPoint picks the first inactive object; if
 * all five are active, the call does nothing.
 */
using UnityEngine;
using System.Collections;

public class TGGetUltiPoint : MonoBehaviour
{
	private const int CachePrefabCnt = 5;
	
	private GameObject Prefab = null;
	
	public GameObject[] EffectObj = new GameObject[CachePrefabCnt];

	public class Effect : MonoBehaviour
	{
		public GameObject Root;
		
		public Vector3 StartPos = Vector3.zero;
		
		public Vector3 UIPos = Vector3.zero;


		public void OnPlayeffect(Vector3 pos)
		{
			this.gameObject.transform.localPosition = pos;

			StartPos = this.gameObject.transform.position;
			
			UIPos = TGUltiGauge.Instance.GetNextUltiPos();
			
			this.gameObject.SetActive(true);
			
			StopCoroutine("Play");
			
			StartCoroutine("Play");
		}
		
		public IEnumerator Play()
		{
			float ProcessTime = 0.0f;
			
			// One random weight per flight bends the y path through curweight = Lerp(weight, 1,
			// (2|y−0.5|)²). At y of 0 or 1 curweight is 1, and at y of 0.5 it equals weight, so a
			// weight of 0.5 halves the mid-flight height.
			float weight = Random.Range(0.1f, 1.5f);
			
			while (ProcessTime < (TGBattleConst.Instance.UltiGuageAnimDur))
			{
				float t = (ProcessTime / TGBattleConst.Instance.UltiGuageAnimDur);
				
				Vector3 path = (UIPos - StartPos);
				
				float yvalue = TGCurves.Instance.GetUltiPointY.Evaluate(t);
				
				float weight2 =  Mathf.Abs(yvalue - 0.5f)*2;
				
				float curweight = Mathf.Lerp(weight, 1.0f, weight2*weight2);
				
				Vector3 curPos = new Vector3(0.0f,0.0f,0.0f);
				curPos.x = StartPos.x + (path.x * TGCurves.Instance.GetUltiPointX.Evaluate(t) );
				curPos.y = StartPos.y + (path.y * yvalue * curweight );
				curPos.z = 0.0f;
				this.gameObject.transform.position = curPos;
				
				ProcessTime += Time.deltaTime;
				
				yield return TGUtil.WaitForEndOfFrame;

				// The flight ends and the object deactivates if the battle constants disappear
				// mid-flight.
				if(TGBattleConst.Instance == null)
				{
					this.gameObject.SetActive(false);
					yield break;
				}
			}
			
			TGUltiGauge.Instance.SetGauge(TGBattle.Instance.UltiGauge);
			
			// ProcessTime carries on from the flight's end, so the object stays active until two
			// seconds have passed in total, with no extra wait if the flight already took longer.
			while(ProcessTime < 2.0f)
			{	
				ProcessTime += Time.deltaTime;
				
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			this.gameObject.SetActive(false);
		}
	}
	
	void Awake() 
	{
		int i = 0;

		if(TGUtil.GetChild(TGGlobal.WidgetCenter.transform, "UltiPointEffect_0") == null)
		{
			
			for(; i < CachePrefabCnt; i++)
			{
				GameObject NewObj = GameObject.Instantiate(TGUtil.GetChild(transform, "UltiPointEffect").gameObject);
				
				NewObj.name = "UltiPointEffect_" + i;
				
				this.EffectObj[i] = NewObj;
				
				this.EffectObj[i].AddComponent<Effect>();
				
				this.EffectObj[i].transform.parent = TGGlobal.WidgetCenter.transform;
				this.EffectObj[i].transform.localScale = Vector3.one;
				this.EffectObj[i].transform.localPosition = Vector3.zero;
				
				this.EffectObj[i].SetActive(false);
			}
		}
		else
		{
			for(; i < CachePrefabCnt; i++)
			{
				GameObject obj = TGUtil.GetChild(TGGlobal.WidgetCenter.transform, "UltiPointEffect_" + i).gameObject;
				
				obj.name = "UltiPointEffect_" + i;
				
				this.EffectObj[i] = obj;
				
				this.EffectObj[i].SetActive(false);
			}
		}
	}
	
	public void CreateUltiPoint(Vector3 position) 
	{
		for(int i = 0 ; i < EffectObj.Length ; i++)
		{
	
			if(EffectObj[i].activeSelf == false)
			{
				EffectObj[i].GetComponent<Effect>().OnPlayeffect(position);
				break;
			}
		}
	}
}
