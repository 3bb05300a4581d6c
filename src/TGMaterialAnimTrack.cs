/*
 * Animates one property of the actor's own Renderer material, or swaps its shader for the track's
 * duration. Start caches the material and the property ID; for TextureOffset the ID is
 * PropertyName + "_ST", the tiling xy and offset zw vector. For ShaderChange, Start instead
 * records the original shader and applies ShaderName, through SkeletonRenderer.ChangeShader when
 * that component exists. Update repeats PropCurve every Frequency seconds and blends the start and
 * end values by it. End restores only the shader.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class TGMaterialAnimTrack : TGTrackBase
{
	public TGMaterialAnimTrack.AnimType animType = TGMaterialAnimTrack.AnimType.TextureOffset;

	public string PropertyName = string.Empty;

	public AnimationCurve PropCurve;

	public Color StartColor = Color.white;

	public Color EndColor = Color.gray;

	public Vector4 StartTexMat = Vector4.zero;

	public Vector4 EndTexMat = Vector4.zero;

	public float StartFloat;

	public float EndFloat = 1f;

	/// <summary>
	/// Length in seconds of one pass of PropCurve; the curve restarts after each pass.
	/// </summary>
	public float Frequency = 1f;

	public string ShaderName;

	private Vector4 CurTexMat = Vector4.zero;

	private int PropertyID = -1;

	/// <summary>
	/// Stays null in ShaderChange mode and when the material lacks PropertyName; Update does
	/// nothing while it is null.
	/// </summary>
	private Material RendererMaterial;

	private Shader OriShader;

	private Renderer ActorsRenderer;

	public TGMaterialAnimTrack()
	{
	}

	public TGMaterialAnimTrack Clone()
	{
		TGMaterialAnimTrack tGMaterialAnimTrack = new TGMaterialAnimTrack();
		this.CloneProps(tGMaterialAnimTrack);
		tGMaterialAnimTrack.animType = this.animType;
		tGMaterialAnimTrack.PropertyName = this.PropertyName;
		tGMaterialAnimTrack.PropCurve = this.PropCurve;
		tGMaterialAnimTrack.StartColor = this.StartColor;
		tGMaterialAnimTrack.EndColor = this.EndColor;
		tGMaterialAnimTrack.StartTexMat = this.StartTexMat;
		tGMaterialAnimTrack.EndTexMat = this.EndTexMat;
		tGMaterialAnimTrack.CurTexMat = this.CurTexMat;
		tGMaterialAnimTrack.StartFloat = this.StartFloat;
		tGMaterialAnimTrack.EndFloat = this.EndFloat;
		tGMaterialAnimTrack.Frequency = this.Frequency;
		tGMaterialAnimTrack.ShaderName = this.ShaderName;
		return tGMaterialAnimTrack;
	}

	public override void End()
	{
		base.End();
		// Only a shader swap is undone; animated property values keep the last value Update set.
		if (this.ActorsRenderer && this.animType == TGMaterialAnimTrack.AnimType.ShaderChange)
		{
			SkeletonRenderer component = this.ActorsRenderer.GetComponent<SkeletonRenderer>();
			if (component)
			{
				component.ChangeShader(this.OriShader);
			}
			else
			{
				this.ActorsRenderer.material.shader = this.OriShader;
			}
		}
	}

	public override void Start()
	{
		base.Start();
		if (this.Actor == null)
		{
			return;
		}
		// GetComponent looks only on the actor itself, not on its children, so the Renderer must
		// sit on the same object.
		this.ActorsRenderer = this.Actor.GetComponent<Renderer>();
		if (this.ActorsRenderer == null || this.ActorsRenderer.material == null)
		{
			return;
		}
		if (this.animType == TGMaterialAnimTrack.AnimType.ShaderChange)
		{
			this.OriShader = this.ActorsRenderer.material.shader;
			SkeletonRenderer component = this.ActorsRenderer.GetComponent<SkeletonRenderer>();
			if (component)
			{
				component.ChangeShader(TGLoader.FindShader(this.ShaderName));
				return;
			}
			else
			{
				this.ActorsRenderer.material.shader = TGLoader.FindShader(this.ShaderName);
				return;
			}
		}
		// Renderer.material gives this renderer its own material instance, so the changes do not
		// reach other objects sharing the asset.
		this.RendererMaterial = this.ActorsRenderer.material;
		if (!this.RendererMaterial.HasProperty(this.PropertyName))
		{
			this.RendererMaterial = null;
			return;
		}
		if (this.animType == TGMaterialAnimTrack.AnimType.TextureOffset)
		{
			// The TextureOffset ID points at the _ST vector rather than the texture itself, so the
			// whole tiling/offset vector is blended as one value.
			this.PropertyID = Shader.PropertyToID(this.PropertyName + "_ST");
			return;
		}
		this.PropertyID = Shader.PropertyToID(this.PropertyName);
	}

	public override void Update(float movieTime)
	{
		if (this.RendererMaterial == null)
		{
			return;
		}
		if (movieTime > base.StartTime + base.Duration)
		{
			return;
		}
		float startTime = movieTime - base.StartTime;
		float frequency = startTime;
		// Subtracting Frequency wraps the elapsed time into one cycle. With Frequency 0.5 and 1.2
		// s elapsed, this leaves 0.2, so the curve is read at 0.4. At exactly 1.0 s it stops at
		// 0.5 and reads the curve at 1, not 0.
		while (frequency > this.Frequency)
		{
			frequency -= this.Frequency;
		}
		float single = this.PropCurve.Evaluate(frequency / this.Frequency);
		// Clamping keeps every blend between its start and end values even if the curve
		// overshoots.
		single = Mathf.Clamp(single, 0f, 1f);
		if (this.animType == TGMaterialAnimTrack.AnimType.TextureOffset)
		{
			this.CurTexMat = this.StartTexMat * (1f - single) + this.EndTexMat * single;
			this.RendererMaterial.SetVector(this.PropertyID, this.CurTexMat);
			return;
		}
		if (this.animType == TGMaterialAnimTrack.AnimType.Color)
		{
			Color color = this.StartColor * (1f - single) + this.EndColor * single;
			this.RendererMaterial.SetColor(this.PropertyID, color);
			return;
		}
		if (this.animType == TGMaterialAnimTrack.AnimType.FloatProp)
		{
			this.RendererMaterial.SetFloat(this.PropertyID, this.StartFloat * (1f - single) + this.EndFloat * single);
		}
	}

	public enum AnimType
	{
		FloatProp,
		TextureOffset,
		Color,
		ShaderChange
	}
}
