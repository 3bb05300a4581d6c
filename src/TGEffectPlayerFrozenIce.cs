/*
 * Animates a frozen-ice effect by changing tint and texture values on per-renderer materials,
 * using a clip only for the hit step. Play stops whatever is running, resets the shared
 * ProcessedTime clock, and maps the names in Animations to four coroutines. Enabling the object
 * plays start, which fades the ice renderers in with a stagger and then hands over to idle. Idle
 * loops forever, sweeping a texture value across each shine renderer on its own schedule. End
 * fades the ice out in reverse order, and hit plays a legacy clip with the shine hidden.
 */
using UnityEngine;
using System.Collections;

public class TGEffectPlayerFrozenIce : TGEffectPlayerBase
{
	public Renderer []Ices;
	public Renderer []IceShine;
	
	/// <summary>
	/// Filled from Renderer.material in Awake, so each renderer has its own material instance and
	/// tint changes don't reach the shared asset.
	/// </summary>
	Material[] IceMaterials;
	Material[] IceShineMaterials;
	
	Color IceColor = new Color(2.465f/100f,6.192f/100f, 8.823f/100f,0f);
	Color IceShineColor = Color.white;
	Vector4 MainTex_ST = new Vector4(1f, 1f, -1f, 0f);
	
	float ProcessedTime = 0f;
	
	private static float StartAnimLen = 0.6f;
	private static float IdleAnimLen = 3.8f;
	/// <summary>
	/// One entry per shine renderer: x is the start time within the 3.8 s idle cycle and y is the
	/// length. There are 11 entries, so idle supports at most 11 shine renderers.
	/// </summary>
	private Vector2[] idleShineAnimTime = { new Vector2(0.38333f,1f), new Vector2(0.86f, 1f)
									, new Vector2(1.61666f, 1f), new Vector2(2.30f, 1f), new Vector2(2.80f, 1f)										   
									, new Vector2(0.55f, 1f), new Vector2(1.31666666f, 1f), new Vector2(2.083333f, 1f)
									, new Vector2(0.28333f, 1f), new Vector2(2.61666f, 1f), new Vector2(0f, 1f) };
		
	float EndAnimLen = 1f;

	Animation AnimComp;
	
	void Awake()
	{
		AnimComp =  GetComponent<Animation>();
		Animations = new string[]{"start","idle","hit","end"};
		
		IceMaterials = new Material[Ices.Length];
		IceShineMaterials = new Material[IceShine.Length];
		
		for(int i= 0; i < Ices.Length; i++)
		{
			IceMaterials[i] = Ices[i].material;
		}
		
		for(int i= 0; i < IceShine.Length; i++)
		{
			IceShineMaterials[i] = IceShine[i].material;
		}
	}

	override public void Play( string aniname)
	{
		StopAllCoroutines();
		ProcessedTime = 0f;
		
		// A name not in Animations starts nothing, which leaves the effect stopped.
		if(aniname.Equals(Animations[0]))
		{
			StartCoroutine("StartAnimCoroutine");
		}
		else if(aniname.Equals(Animations[1]))
		{
			StartCoroutine("IdleAnimCoroutine");
		}
		else if(aniname.Equals(Animations[2]))
		{
			StartCoroutine("HitAnimCoroutine");
		}
		else if(aniname.Equals(Animations[3]))
		{
			StartCoroutine("EndAnimCoroutine");
		}
	}
	
	void OnEnable()
	{
		Play("start");
	}
	
	IEnumerator StartAnimCoroutine()
	{
		IceShineColor.a = 0f;
		for(int i=0; i < IceShineMaterials.Length; i++)
		{
			IceShineMaterials[i].SetColor(TGGlobal.TintColorID,IceShineColor);
		}
		
		for(;;)
		{
			ProcessedTime += Time.deltaTime;
			
			if(ProcessedTime > StartAnimLen){
				ProcessedTime = StartAnimLen;
				break;
			}
			
			for(int i=0; i < IceMaterials.Length; i++)
			{
				// Each renderer starts 0.05 s after the previous one; the first and last fade in
				// at a rate of 4 per second, the others at 3. For i = 2 at 0.3 s, alpha is (0.3 -
				// 0.1) * 3 = 0.6.
				if(i == 0 || i == IceMaterials.Length - 1)
				{
					IceColor.a = (ProcessedTime - i * 0.05f) * 4f;
				}
				else
				{
					IceColor.a = (ProcessedTime - i * 0.05f) * 3f;
				}
				
				IceMaterials[i].SetColor(TGGlobal.TintColorID, IceColor);
			}
			yield return null;
		}
		
		IceColor.a = 1f;
		for(int i=0; i < IceMaterials.Length; i++)
		{
			IceMaterials[i].SetColor(TGGlobal.TintColorID, IceColor);
		}
		
		// Switching to idle also stops this coroutine, which does no harm because this is its last
		// step.
		Play("idle");
	}
	
	IEnumerator IdleAnimCoroutine()
	{
		IceShineColor.a = 0.051f;
		MainTex_ST.z = -1f;
		for(int i=0; i < IceShineMaterials.Length; i++)
		{
			IceShineMaterials[i].SetColor(TGGlobal.TintColorID,IceShineColor);
			IceShineMaterials[i].SetVector(TGGlobal.MainTex_ST_ID, MainTex_ST);
		}
		
		for(;;)
		{
			ProcessedTime += Time.deltaTime;
			
			if(ProcessedTime > IdleAnimLen){
				// Wraps the clock so that the shine schedule repeats every 3.8 s.
				ProcessedTime -= IdleAnimLen;
			}
			
			for(int i = 0; i < IceShineMaterials.Length; i++)
			{
				Vector2 timeProp = idleShineAnimTime[i];
				// Before its start time, z stays at -1; after start plus length it is 1; in
				// between it moves 2 units per second. For example, the first entry at 0.88333 s
				// gives z = 0.
				if(timeProp.x > ProcessedTime)
				{
					MainTex_ST.z = -1f;
				}
				else if(timeProp.x + timeProp.y < ProcessedTime)
				{
					MainTex_ST.z = 1f;
				}
				else
				{
					MainTex_ST.z = -1f + 2f * (ProcessedTime - timeProp.x);
				}
				
				IceShineMaterials[i].SetVector(TGGlobal.MainTex_ST_ID, MainTex_ST); 
			}
			yield return null;
		}
	}
	
	IEnumerator HitAnimCoroutine()
	{
		IceShineColor.a = 0f;
		for(int i=0; i < IceShineMaterials.Length; i++)
		{
			IceShineMaterials[i].SetColor(TGGlobal.TintColorID,IceShineColor);
		}
		
		AnimComp.Play("hit_legacy");
		// Does not move to another animation after the clip, so the caller decides what plays
		// next.
		yield return TGUtil.GetWaitForSeconds( AnimComp.GetClip("hit_legacy").length);
	}
	
	IEnumerator EndAnimCoroutine()
	{
		IceShineColor.a = 0f;
		for(int i=0; i < IceShineMaterials.Length; i++)
		{
			IceShineMaterials[i].SetColor(TGGlobal.TintColorID,IceShineColor);
		}
		
		int IceMatlen = IceMaterials.Length;
		
		for(;;)
		{
			ProcessedTime += Time.deltaTime;
			
			if(ProcessedTime > EndAnimLen){
				ProcessedTime = EndAnimLen;
				break;
			}
			
			for(int i=0; i < IceMatlen; i++)
			{
				// Higher indices start fading earlier, since the delay is (count + 1 - i) * 0.083
				// s. With 3 materials, index 0 waits 0.332 s, and at 0.5 s its alpha is 1 - 0.168
				// * 2 = 0.664.
				IceColor.a = 1f - ( ProcessedTime - (IceMatlen  + 1 - i) * 0.083f)  * 2f;
				IceMaterials[i].SetColor(TGGlobal.TintColorID, IceColor);
			}
			yield return null;
		}
		
		IceColor.a = 0f;
		for(int i=0; i < IceMaterials.Length; i++)
		{
			IceMaterials[i].SetColor(TGGlobal.TintColorID, IceColor);
		}
	}
}
