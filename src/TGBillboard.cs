using UnityEngine;


// API to enable billboarding on sprites that have the "flip" functionality, which requires
// a switch from straight x,y,z rotation copy in update to a euler angle based update.
[AddComponentMenu( "TG/TGBillboard" )]
public class TGBillboard : MonoBehaviour {

	private bool _Flip = false;

	/// <summary>
	/// Setting Flip applies it at once instead of waiting for the next frame.
	/// </summary>
	public bool Flip {

		get {
			return _Flip;
		}

		set {
			_Flip = value;
			LateUpdate();
		}
	}

    public bool IsFront = false;

    private Transform RootTransform;



	void Awake() {

		if ( Camera.main == null ) {
			Destroy( this );
			return;
		}

	    // With a "root" child the whole object copies the camera and only the child is mirrored.
	    // Without one the object's own euler angles are mirrored.
	    RootTransform = this.transform.FindChild( "root" );
	}

    void OnDestroy() {
        RootTransform = null;
    }



	void LateUpdate() {

		if(Camera.main == null || transform == null ) {
			return;
		}

		// Skipped while the camera's transform is unchanged. Flip calls this directly, so a Flip
		// change made while the camera is still only shows once it moves.
		if(!Camera.main.transform.hasChanged ) {
			return;
		}

	    if ( RootTransform != null ) {

	        transform.rotation = Camera.main.transform.rotation;

	        if ( Flip ) {
	            RootTransform.localRotation = Quaternion.Euler(0, 180, 0);
	        } else  {
	            RootTransform.localRotation = Quaternion.Euler(0, 0, 0);
	        }

	    } else if ( Flip ) {
			// Turning 180 about y and negating the x tilt keeps the sprite facing the camera with
			// its front reversed.
			transform.rotation = Quaternion.Euler(
				-Camera.main.transform.rotation.eulerAngles.x,
				Camera.main.transform.rotation.eulerAngles.y + 180,
				Camera.main.transform.rotation.eulerAngles.z);
	    } else {
	        transform.rotation = Camera.main.transform.rotation;
	    }
	}
}
