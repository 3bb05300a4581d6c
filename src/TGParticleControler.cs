/*
 * Spawns and removes particle effects by index. ParticleBegin instantiates ParticlePrefabs[i] as a
 * child of LinkObjects[i] at local z of -10, and ParticleEnd destroys that instance. All three
 * arrays share indices, and ParticlePrefabs sets the slot count.
 */
using UnityEngine;

public class TGParticleControler : MonoBehaviour {
	
	private GameObject[] ParticleObjects;
	public GameObject[] ParticlePrefabs;
	public GameObject[] LinkObjects;  

	void Awake()
	{
		// The slots exist only after Awake, so ParticleBegin must not be called before it.
		ParticleObjects = new GameObject[ParticlePrefabs.Length];
	}
	
	public void ParticleBegin(int InParticleID)
	{	

		ParticleObjects[InParticleID] = Object.Instantiate(ParticlePrefabs[InParticleID]); 
		ParticleObjects[InParticleID].transform.parent = LinkObjects[InParticleID].transform;
		ParticleObjects[InParticleID].transform.localPosition = new Vector3 (0, 0, -10);

	}	
	
	public void ParticleEnd(int InParticleID)
	{ 
		Destroy (ParticleObjects[InParticleID]);
	}
}
