/*
 * On awake, finds the child named ExitBtn and keeps its object; the exit click handler only logs a
 * message.
 */
using UnityEngine;
using TsiU;


public class TransparentNodeUI : TsiUiComponentBase {
	#region GameObject
	GameObject _goButtonExit;
	#endregion


	#region Vector3s
	Vector3 _v3Temp;
	#endregion


	protected override void AfterAwake(){
		_goButtonExit = transform.Find("ExitBtn").gameObject;
	}


	void ClickExitButton(){
		Debug.Log("OnClickExitBtn");
	}
}
