/*
 * Runs full-screen transitions on an NGUI UITexture. The blur and radial blur effects render
 * Camera.main once into a screen-sized RenderTexture and show it on EffectRenderUI with a blur
 * material. They then set the camera's culling mask to 0 and animate shader parameters. The
 * dissolve effect shows a black texture with a dissolve material instead. SceneEffectStarted keeps
 * a second effect from starting. Stop hides the texture and restores the camera mask and target
 * only while the mask is still 0.
 */
using UnityEngine;
using System.Collections;


public class TGSceneEffectManager : MonoBehaviour {
		
	public UITexture EffectRenderUI;
	public Material  SceneBlurEffectMaterial;
	public Material  SceneRadialBlurEffectMaterial;
	public Material  SceneDissolveMaterial;
	
	public float BlurEffectDuration=0.5f;
	public float BlurValue=10;
			
	RenderTexture ScreenTexture;
	Camera MainCamera;
	int CameraCullingMask;
	bool IsADV;
	bool SceneEffectStarted;
	
	static private System.WeakReference	s_Instance = new System.WeakReference(null);
	
	void Awake () 
    {
		s_Instance.Target = this;

		EffectRenderUI.enabled = false;
		// Created once in Awake at the screen size of that moment, with a 16-bit depth buffer.
		ScreenTexture = new RenderTexture(Screen.width/1, Screen.height/1, 16);
		ScreenTexture.filterMode = FilterMode.Bilinear;		
	}
	static public TGSceneEffectManager Instance
	{
		get { return (TGSceneEffectManager)s_Instance.Target; }
	}
	
	public bool InOn()
	{
		return SceneEffectStarted;
	}
	
	public void Stop() 
	{
		if(!SceneEffectStarted) return;
			
		SceneEffectStarted = false;
		
		// Stopping by name halts only the blur routine, which is the one started with the string
		// overload.
		StopCoroutine ("StartBlurEffectRoutine");
		EffectRenderUI.enabled = false;
		
		// A mask of 0 means a routine has taken over the camera, so the CameraCullingMask saved
		// before that is put back.
		if(MainCamera && MainCamera.cullingMask == 0)
		{
			MainCamera.cullingMask = CameraCullingMask;
			MainCamera.targetTexture = null;
			MainCamera = null;
		}
	}	
	
	public void StartBlurEffect(bool InIsADV) 
	{
		if(SceneEffectStarted) return;
		
		IsADV = InIsADV;
					
		// SceneEffectStarted is false at this point, so this Stop call returns at once.
		Stop();
		SceneEffectStarted = true;
		
		StartCoroutine ("StartBlurEffectRoutine");
	}			    		
	
	IEnumerator StartBlurEffectRoutine()
	{
		MainCamera = Camera.main;

		if(MainCamera==null) 
			yield break;
	
		if(IsADV) 
		{	
			// ADV 모드일때 NGUI depth 세팅 
			EffectRenderUI.parent.GetComponent<UIPanel>().depth = 2100;			
		}
		else
		{
			EffectRenderUI.parent.GetComponent<UIPanel>().depth = -150;
		}

		// One frame passes after the panel depth change before the screen is captured.
		yield return null;

		// The size of one screen pixel in UV units; multiplied by BlurValue it gives the blur
		// offset. Example: a width of 1920 and BlurValue 10 give an x offset of about 0.0052 at
		// full strength.
		Vector2 pixelGap = new Vector2(1.0f/Screen.width, 1.0f/Screen.height);
		EffectRenderUI.enabled = true;

		RenderTexture.active = ScreenTexture;
		MainCamera.targetTexture = ScreenTexture;
		MainCamera.Render();
		
		MainCamera.targetTexture = null;
		
		EffectRenderUI.mainTexture = ScreenTexture;
		EffectRenderUI.shader = TGLoader.FindShader("TG/Effect/TGSceneBlurEffectShader");			
		EffectRenderUI.material = SceneBlurEffectMaterial;				
		// Parameters are set on the assigned material and again on the draw call's dynamicMaterial
		// once NGUI has created it, since NGUI draws with that material.
		EffectRenderUI.material.SetVector(TGGlobal.Param1, Vector4.zero);									
		EffectRenderUI.material.SetColor(TGGlobal.BaseColor, new Color(1.0f, 1.0f, 1.0f, 1.0f));

        EffectRenderUI.width = (int)TGGlobal.UIActiveWidth;
        EffectRenderUI.height =(int) TGGlobal.UIActiveHeight;

		while(EffectRenderUI.drawCall==null)
			yield return null;
		
		EffectRenderUI.drawCall.dynamicMaterial.SetVector(TGGlobal.Param1, Vector4.zero);									
		EffectRenderUI.drawCall.dynamicMaterial.SetColor(TGGlobal.BaseColor, new Color(1.0f, 1.0f, 1.0f, 1.0f));
		
		CameraCullingMask = MainCamera.cullingMask;
		
		// The camera stops drawing, and the captured frame stands in for the scene until Stop
		// restores the mask.
		MainCamera.cullingMask = 0;		
						
		float ProcessedTime = 0.0f;
												
		while(ProcessedTime < 1.0f)
		{									
			// ProcessedTime goes from 0 to 1 over BlurEffectDuration seconds (0.5 by default)
			// while brightness falls from 1 to 0.5.
			ProcessedTime += Time.deltaTime / BlurEffectDuration;
			EffectRenderUI.drawCall.dynamicMaterial.SetVector(TGGlobal.Param1, new Vector4(ProcessedTime * pixelGap.x * BlurValue, ProcessedTime * pixelGap.y * BlurValue, -ProcessedTime * pixelGap.x * BlurValue, 1.0f));																	
			EffectRenderUI.drawCall.dynamicMaterial.SetColor(TGGlobal.BaseColor, new Color(1.0f - ProcessedTime * 0.5f, 1.0f - ProcessedTime * 0.5f, 1.0f - ProcessedTime * 0.5f, 1.0f));

			yield return null;
		}
		
		// Final values are written after the loop because ProcessedTime can pass 1 on the last
		// frame.
		EffectRenderUI.drawCall.dynamicMaterial.SetVector(TGGlobal.Param1, new Vector4(pixelGap.x * BlurValue, pixelGap.y * BlurValue, -pixelGap.x * BlurValue, 1.0f));
		EffectRenderUI.drawCall.dynamicMaterial.SetColor(TGGlobal.BaseColor, new Color(0.5f, 0.5f, 0.5f, 1.0f));
	}

	/// <summary>
	/// Returns an IEnumerator, so the caller runs it with StartCoroutine. Stop's by-name
	/// StopCoroutine does not halt it.
	/// </summary>
	public IEnumerator StartRadialBlurEffectRoutine(float RadialBlurDuration) 
	{
		if(SceneEffectStarted) yield break;
		
		SceneEffectStarted = true;
	
		MainCamera = Camera.main;

		if(MainCamera==null) 
			yield break;

		EffectRenderUI.parent.GetComponent<UIPanel>().depth = -150;

		RenderTexture.active = ScreenTexture;
		MainCamera.targetTexture = ScreenTexture;
		MainCamera.Render();
		
		MainCamera.targetTexture = null;
		
		EffectRenderUI.enabled = true;
		EffectRenderUI.mainTexture = ScreenTexture;
		EffectRenderUI.shader = TGLoader.FindShader("TG/Effect/TGSceneRadialBlurEffectShader");			
		EffectRenderUI.material = SceneRadialBlurEffectMaterial;
		EffectRenderUI.material.SetFloat("Process", 0.0f);

        EffectRenderUI.width = (int)TGGlobal.UIActiveWidth;
        EffectRenderUI.height = (int)TGGlobal.UIActiveHeight;

		while(EffectRenderUI.drawCall==null)
			yield return null;
		
		EffectRenderUI.drawCall.dynamicMaterial.SetFloat("Process", 0.0f);
		
		CameraCullingMask = MainCamera.cullingMask;
		
		MainCamera.cullingMask = 0;		
						
		float ProcessedTime = 0.0f;
												
		while(ProcessedTime < 1.0f)
		{									
			ProcessedTime += Time.deltaTime / RadialBlurDuration;

			if( EffectRenderUI.drawCall == null || EffectRenderUI.drawCall.dynamicMaterial ==null)
				yield break;

			// Progress is squared, so halfway through the duration Process is only 0.25 and the
			// effect speeds up toward the end.
			EffectRenderUI.drawCall.dynamicMaterial.SetFloat("Process", ProcessedTime*ProcessedTime);
	
			yield return null;
		}		
	}
	
	public IEnumerator StartDissolveEffectRoutine(float dissolveDuration = 0.5f) 
	{
		if(SceneEffectStarted) 
			yield break;
	
		if(EffectRenderUI == null) 
			yield break;

		SceneEffectStarted = true;
		// Dissolve neither captures nor hides the camera, and with MainCamera null, Stop leaves
		// the camera alone.
		MainCamera = null;
		
		EffectRenderUI.parent.GetComponent<UIPanel>().depth = -150;
	
		EffectRenderUI.mainTexture = Texture2D.blackTexture;		
		EffectRenderUI.material = SceneDissolveMaterial;
		EffectRenderUI.material.SetFloat("Process", 0.0f);

		EffectRenderUI.enabled = true;

        EffectRenderUI.width = (int)TGGlobal.UIActiveWidth;
        EffectRenderUI.height = (int)TGGlobal.UIActiveHeight;
		
		// The loop also checks EffectRenderUI itself, because it can be destroyed while waiting.
		while(EffectRenderUI && EffectRenderUI.drawCall==null)
			yield return null;
		
		if(EffectRenderUI == null)
			yield break;

		EffectRenderUI.drawCall.dynamicMaterial.SetFloat("Process", 0.0f);
		
		float ProcessedTime = 0.0f;
												
		while(ProcessedTime < 1.0f)
		{		
			if(EffectRenderUI == null)
				yield break;

			ProcessedTime += Time.deltaTime / dissolveDuration;
						
			EffectRenderUI.drawCall.dynamicMaterial.SetFloat("Process", ProcessedTime);									

			yield return null;
		}		

		// Holds for one more second after reaching 1, so a caller that yields on this routine
		// resumes only then.
		yield return TGUtil.GetWaitForSeconds(1.0f);
	}
}
