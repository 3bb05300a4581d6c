/*
 * Starts the UI camera shake, taking the amount from the event's int parameter and the duration
 * from its float parameter.
 */
using UnityEngine;

public class TGAnimationEventHelperUI : MonoBehaviour
{
	public void OnShakeUICamera(AnimationEvent myEvent)
	{
		TGUICameraShake.Instance.shakeAmount = myEvent.intParameter;
		TGUICameraShake.Instance.shakeDuration = myEvent.floatParameter;
		TGUICameraShake.Instance.StartCameraShake();
	}
}
