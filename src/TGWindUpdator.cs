
/*
 * Publishes a circling wind source to all shaders, from a coroutine started in Awake. Each frame a
 * point moves around the center of WindApplyBound, offset by this object's position, in the XZ
 * plane with radius extents.x. Its horizontal direction of travel goes out as the global WindDir,
 * and its position goes out as WindPosAndWeight.
 */
using System;
using System.Collections;
using UnityEngine;

public class TGWindUpdator : MonoBehaviour
{
	private Vector3 CurWindPos;

	public Bounds WindApplyBound = new Bounds();

	/// <summary>
	/// Angular speed in radians per second fed to Cos and Sin; 100 is about 16 turns per second.
	/// </summary>
	public float speed = 100f;

	public float weight = 1f;

	public float AnimCalWeight = 0.017508844f;

	public TGWindUpdator()
	{
	}

	private void Awake()
	{
		this.StartCoroutine(this.UpdateWindRoutine());
	}

	private IEnumerator UpdateWindRoutine()
	{
		this.CurWindPos = this.WindApplyBound.center + this.transform.position;
		// Starts the point at angle 0 (cos 1, sin 0), so the first direction is measured from a
		// point on the circle rather than from its center.
		this.CurWindPos.x = this.CurWindPos.x + this.WindApplyBound.extents.x;
		float totalTime = 0f;
		while (true)
		{
			totalTime = totalTime + Time.deltaTime;
			Vector3 prvPos = this.CurWindPos;
			float xSpan = Mathf.Cos(this.speed * totalTime) * this.WindApplyBound.extents.x;
			float ySpan = -Mathf.Sin(this.speed * totalTime) * this.WindApplyBound.extents.x;
			this.CurWindPos = this.WindApplyBound.center + this.transform.position;
			this.CurWindPos.x = this.CurWindPos.x + xSpan;
			this.CurWindPos.z = this.CurWindPos.z + ySpan;
			Vector3 windDir = this.CurWindPos - prvPos;
			// Y is dropped so the direction stays horizontal. If the point did not move, for
			// example when deltaTime is 0, Normalize leaves a zero vector.
			windDir.y = 0f;
			windDir.Normalize();
			Shader.SetGlobalVector("WindDir", new Vector4(windDir.x, windDir.y, windDir.z, this.AnimCalWeight));
			Shader.SetGlobalVector("WindPosAndWeight", new Vector4(this.CurWindPos.x, this.CurWindPos.y, this.CurWindPos.z, this.weight));
			yield return TGUtil.WaitForEndOfFrame;
		}
	}
}
