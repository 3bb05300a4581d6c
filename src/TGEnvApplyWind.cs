/*
 * Animates a mesh's vertex-color red channel as a wind weight. Every vertex starts at (0.5, 0, 0,
 * 1). While the mesh is visible, on alternating frames, the red channel is set from a shared curve
 * sampled at a looping time.
 */
using UnityEngine;
using System;

[AddComponentMenu("TG/Common/ApplyWind")]
public class TGEnvApplyWind : MonoBehaviour 
{
	private MeshRenderer 	MeshRenderer;
	private MeshFilter		MeshFilter;
	private Color []		MeshColors;

	private float 			processTime;
	public static AnimationCurve	WeightCurve;
	private bool			needUpdate;


	void Awake()
	{
		if ( WeightCurve == null ) {
			WeightCurve       = new AnimationCurve();
			WeightCurve.AddKey(0f, 0.5f);
			WeightCurve.AddKey(0.2f, 1f);
			WeightCurve.AddKey(0.8f, 0f);
			WeightCurve.AddKey(1f, 0.5f);
		}
	}


	void Start () 
	{
		MeshRenderer		= GetComponent<MeshRenderer>();
		MeshFilter		 	= GetComponent<MeshFilter>();

		MeshColors			= MeshFilter.mesh.colors;
		if ( MeshColors == null || MeshColors.Length != MeshFilter.mesh.vertexCount ) {
			MeshColors		= new Color[MeshFilter.mesh.vertexCount];			
		}

		for ( int i = 0; i < MeshColors.Length; i++ ) {
			MeshColors[i] = new Color(0.5f, 0.0f, 0.0f, 1.0f);
		}

		MeshFilter.mesh.colors = MeshColors;

		// A random starting parity staggers the objects, so roughly half update on each frame.
		needUpdate = UnityEngine.Random.Range(0,2) == 1;
	}


	void Update ()
	{
		needUpdate	= !needUpdate; 
		if ( MeshRenderer.isVisible && MeshFilter && needUpdate ) {
			// Time advances at a fifth of the frame time plus small jitter, then wraps into 0..1,
			// where both ends of the curve give 0.5.
			processTime += (Time.deltaTime + UnityEngine.Random.Range(0.01f, 0.02f))* 0.2f;

			if ( processTime > 1.0f )
				processTime--;

			float weight                = WeightCurve.Evaluate(processTime);

			for ( int i = 0; i < MeshColors.Length; i++ ) {
				MeshColors[i].r			= weight;
			}

			MeshFilter.mesh.colors      = MeshColors;
		}
	}
}
