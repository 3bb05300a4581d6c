/*
 * Component that only holds an Inspector-editable array of colors.
 */
using UnityEngine;

public class TGColorDatas : MonoBehaviour 
{
	public Color[] Colors;
}
