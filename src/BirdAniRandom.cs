using UnityEngine;

public class BirdAniRandom : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// A random start time in Idle keeps birds sharing the clip out of step.
		float rdm = Random.Range (1f,300f);
		Animation anm = GetComponent<Animation> ();
		anm ["Idle"].time = rdm;
	}

	// Update is called once per frame
	void Update () {
	
	}
}
