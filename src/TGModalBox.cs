/*
 * Toggles one BoxCollider held in a static field; Awake captures this object's collider and starts
 * it disabled, then OnModalBox and OffModalBox switch it.
 */
using System;
using UnityEngine;

public class TGModalBox : MonoBehaviour
{
	private void Awake()
	{
		TGModalBox.ModalBox = base.GetComponent<BoxCollider>();
		TGModalBox.OffModalBox();
	}

	public static void OnModalBox()
	{
		if (TGModalBox.ModalBox != null)
		{
			TGModalBox.ModalBox.enabled = true;
		}
	}

	public static void OffModalBox()
	{
		if (TGModalBox.ModalBox != null)
		{
			TGModalBox.ModalBox.enabled = false;
		}
	}

	/// <summary>
	/// Holds the collider from the most recent Awake; while null, both toggles do nothing.
	/// </summary>
	private static BoxCollider ModalBox;
}
