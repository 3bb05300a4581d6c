/*
 * Holds two object references, a normal one and an animated one.
 */
using UnityEngine;

public class TGDropItemAnimDataHandler : MonoBehaviour
{
	public GameObject 	NormalObject;
	public GameObject 	AnimObject;
}
