/*
 * Pairs an integer index with a scene object as plain data.
 */
using UnityEngine;

public class TGViewItem
{
    public int m_Index;
    public GameObject m_GameObject;

	public TGViewItem () {}
}
