/*
 * Moves this object in a figure-eight. The angle progress traces a circle of the given radius
 * centred at (-radius, 0) while it rises and at (+radius, 0) while it falls, and the offset is
 * turned by the world rotation and written to localPosition.
 */
using UnityEngine;

public class TGHomeFieldCameraAnimation : MonoBehaviour
{
	bool bMinusAngle;
	float progress;
	public float radius = 5.0f;
	public float speed = 10.0f;
	
	Transform _transform;
	Vector3 _startPosition = new Vector3(0.0f, 0.0f, 0.0f);
	
	void Start ()
	{
		_transform = transform;
		progress = 180.0f;
	}

	void Update ()
	{
		// Each switch happens where both circles give the origin, for example at 360 rising and
		// then 180 falling, so the path stays continuous.
		if (bMinusAngle)
		{
			progress -= Time.deltaTime * speed;
			if (progress < -180.0f)
			{
				progress = 0.0f;
				bMinusAngle = !bMinusAngle;	
			}
		}
		else
		{
			progress += Time.deltaTime * speed;
			if (progress > 360.0f)
			{
				progress = 180.0f;
				bMinusAngle = !bMinusAngle;	
			}
		}
		
		if (bMinusAngle)
			_transform.localPosition = _transform.rotation * new Vector3(radius+Mathf.Cos(Mathf.Deg2Rad * progress) * radius, Mathf.Sin(Mathf.Deg2Rad * progress) * radius, 0.0f);
		else
			_transform.localPosition = _transform.rotation * new Vector3(-radius+Mathf.Cos(Mathf.Deg2Rad * progress) * radius, Mathf.Sin(Mathf.Deg2Rad * progress) * radius, 0.0f);
	}
}
