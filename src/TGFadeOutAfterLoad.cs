/*
 * Coroutine that fades out a mesh after a 0.4 second delay: it switches each material to its
 * "_AlphaBlend" shader variant, lowers the tint colour's alpha from 1 to 0 over Duration, then
 * deactivates the object. Objects without a MeshRenderer are left unchanged.
 */
using UnityEngine;
using System.Collections;

public class TGFadeOutAfterLoad : MonoBehaviour 
{
	static float Duration = 0.5f;
	
	public IEnumerator StartFadeOut()
	{
		yield return TGUtil.GetWaitForSeconds(0.4f);
		var meshRender = GetComponent<MeshRenderer>();
		if( meshRender != null )
		{
			Material[] materails = meshRender.materials;
			Color[] tintColors = new Color[materails.Length];
			for (int i = 0; i < materails.Length; i++)
			{
				materails[i].shader = TGLoader.FindShader(materails[i].shader.name + "_AlphaBlend");
				tintColors[i] = materails[i].GetColor(TGGlobal.TintColorID);
			}
			
			float time = 0;
			while( time < Duration )
			{
				for (int i = 0; i < materails.Length; i++)
				{
					// Linear ramp: at time 0.25 with Duration 0.5, alpha is 1 - 0.5 = 0.5.
					tintColors[i].a = 1-(time/Duration);
					materails[i].SetColor(TGGlobal.TintColorID, tintColors[i]);
				}
				
				yield return TGUtil.WaitForEndOfFrame;
				time += Time.deltaTime;
			}
			
			// The loop can stop short of alpha 0 on its last frame, so alpha is forced to 0 here.
			for (int i = 0; i < materails.Length; i++)
			{
				tintColors[i].a = 0;
				materails[i].SetColor(TGGlobal.TintColorID, tintColors[i]);
				materails[i] = null;
			}

			gameObject.SetActive(false);
		}
	}
}
