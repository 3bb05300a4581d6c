/*
 * Draws two bars at the top and bottom of the screen. Show and Hide are coroutines that animate
 * the bars' vertical scale over 0.3 s, and each finishes once that time has passed. Awake must
 * have cached Root and both textures before either is run.
 */
using UnityEngine;
using System.Collections;

internal class TGUIMovieBar : MonoBehaviour
{
	private static TGUIMovieBar s_Instance;
	
	private GameObject Root;
	private UITexture TexTop;
	private UITexture TexBottom;

	static public TGUIMovieBar Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof(TGUIMovieBar)) as TGUIMovieBar;
				
				if (s_Instance)
				{
					s_Instance.Init();
				}
			}
			
			return s_Instance;
		}
	}
	
	private void Init()
	{
	}

	private void Awake()
	{
		Root = TGUtil.GetChild(transform, "Root");
		TexTop = TGUtil.GetChild(transform, "Top").GetComponent<UITexture>(); 
		TexBottom = TGUtil.GetChild(transform, "Bottom").GetComponent<UITexture>(); 
	}
	
	public IEnumerator Show()
	{
		// Collapsing both bars before activating Root makes each Show grow them from zero height,
		// whatever state an earlier Hide left them in.
		TexTop.transform.localScale = new Vector3(1f, 0f, 1f);
		TexBottom.transform.localScale = new Vector3(1f, 0f, 1f);
		Root.SetActive(true);
		TweenScale.Begin(TexTop.gameObject, 0.3f, new Vector3(1f, 1f, 1f));
		TweenScale.Begin(TexBottom.gameObject, 0.3f, new Vector3(1f, 1f, 1f));
		
		yield return TGUtil.GetWaitForSeconds(0.3f);
	}
	
	public IEnumerator Hide()
	{
		TweenScale.Begin(TexTop.gameObject, 0.3f, new Vector3(1f, 0f, 1f));
		TweenScale.Begin(TexBottom.gameObject, 0.3f, new Vector3(1f, 0f, 1f));
		
		yield return TGUtil.GetWaitForSeconds(0.3f);
		
		// Root is deactivated only after the wait, so the shrinking bars stay visible until the
		// tween has had time to end.
		Root.SetActive(false);
	}
}
