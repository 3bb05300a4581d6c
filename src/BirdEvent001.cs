/*
 * Sets the "Idle" animator bool on any collider object named "Bird" while it is inside this
 * trigger, and clears it when the object leaves.
 */
using UnityEngine;

public class BirdEvent001 : MonoBehaviour {

	void OnTriggerEnter(Collider col)
	{
		if(col.gameObject.name == "Bird"){
			col.GetComponent<Animator>().SetBool("Idle",true);
		}
	}
	
	void OnTriggerExit(Collider col){
		if(col.gameObject.name == "Bird"){
			col.GetComponent<Animator>().SetBool("Idle",false);
		}
	}
}
