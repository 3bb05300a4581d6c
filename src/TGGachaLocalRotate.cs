using UnityEngine;

public class TGGachaLocalRotate : MonoBehaviour {
    

    public float val1;
    public float val2;
	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
        // Rotates by val1 and val2 degrees each frame, so the speed follows the frame rate.
        GetComponent<Transform>().Rotate(new Vector3(0, val1, val2));
	}
}
