/*
 * Finds the first material using the TG/Environment/TGSimpleWater shader at Start and drives its
 * ProcessedTime float each frame; without such a material, Update does nothing.
 */
using UnityEngine;

public class TGWater : MonoBehaviour
{
	Material material;
	int ProcessedTimeID;
	float ProcessedTime;
	public bool IsOneWay;
	public float TimeWeight = 0.02f;

	// Use this for initialization
	void Start()
	{
		Material[] materials = GetComponent<MeshRenderer>().materials;
		foreach( Material m in materials )
		{
			if( m.shader.name.Equals( "TG/Environment/TGSimpleWater" ) )
			{
				material = m;
				break;
			}
		}
		ProcessedTimeID = Shader.PropertyToID( "ProcessedTime" );
	}

	// Update is called once per frame
	void Update()
	{
		if( material == null )
			return;

		ProcessedTime += Time.deltaTime;
		float newTime = 0.0f;
		if( IsOneWay == true )
		{
			// One-way mode produces a sawtooth from 0 to 1 that wraps every 1 / TimeWeight
			// seconds, which is 50 seconds at 0.02.
			if( ProcessedTime * TimeWeight > 1.0f )
			{
				ProcessedTime -= ( 1.0f / TimeWeight );
			}
			newTime = ProcessedTime * TimeWeight;
		}
		else
		{
			// Otherwise ProcessedTime wraps at 2π and the sine output ranges from 0 to 2 *
			// TimeWeight, which is 0 to 0.04 by default.
			if( ProcessedTime > Mathf.PI * 2 )
			{
				ProcessedTime -= Mathf.PI * 2;
			}
			newTime = ( Mathf.Sin( ProcessedTime ) + 1 ) * TimeWeight;
		}
		material.SetFloat( ProcessedTimeID, newTime );
	}
}
