/*
 * An empty Unity component whose constructor does nothing.
 */
using UnityEngine;

public class TGAccoutManager : MonoBehaviour 
{	
	public TGAccoutManager()
    {
	}
}
