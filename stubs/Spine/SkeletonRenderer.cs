// Stands in for the Spine runtime's SkeletonRenderer: the component holding one skeleton instance
// (without data: there are no skeleton data files here) and the draw settings src/ changes on
// it: the materials' shader, colour property and render queue, the tint. Nothing is drawn: LateUpdate,
// where the runtime builds its mesh, only marks the bounds as recalculated.
using Spine;
using UnityEngine;

public class SkeletonRenderer : MonoBehaviour
{
	public SkeletonDataAsset skeletonDataAsset;
	public Skeleton skeleton;
	/// <summary>
	/// The materials the skeleton draws with, from its atlas; none without one.
	/// </summary>
	public Material[] sharedMaterials = new Material[0];
	public bool boundRecalculated;
	public Color ObjectColor = Color.white;
	/// <summary>
	/// Keeps the skeleton updating while it is off screen; it always updates here.
	/// </summary>
	public bool ForceUpdate;

	Shader oriShader;

	/// <summary>
	/// The materials' shader before the first ChangeShader.
	/// </summary>
	public Shader OriShader
	{
		get
		{
			RememberOriShader();
			return oriShader;
		}
	}

	protected virtual void Awake()
	{
		Initialize();
	}

	/// <summary>
	/// A new skeleton instance (a new one for a copy made by Instantiate).
	/// </summary>
	protected virtual void Initialize()
	{
		skeleton = new Skeleton();
	}

	public virtual void LateUpdate()
	{
		boundRecalculated = true;
	}

	public void RecalculateBounds()
	{
	}

	public void ChangeShader(Shader shader)
	{
		RememberOriShader();
		foreach (Material material in sharedMaterials)
		{
			if (material != null)
			{
				material.shader = shader;
			}
		}
	}

	public void RestoreShader()
	{
		ChangeShader(OriShader);
	}

	void RememberOriShader()
	{
		if (oriShader == null && sharedMaterials.Length > 0 && sharedMaterials[0] != null)
		{
			oriShader = sharedMaterials[0].shader;
		}
	}

	public void ChangeMatColor(string propertyName, Color color)
	{
		foreach (Material material in sharedMaterials)
		{
			if (material != null)
			{
				material.SetColor(propertyName, color);
			}
		}
	}

	public void ChangeRenderQueue(int renderQueue)
	{
		foreach (Material material in sharedMaterials)
		{
			if (material != null)
			{
				material.renderQueue = renderQueue;
			}
		}
	}
}
