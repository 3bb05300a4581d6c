/*
 * Holds one public SpriteRenderer reference and has no behaviour of its own.
 */
using UnityEngine;

public class TGShadow : MonoBehaviour 
{
	public SpriteRenderer m_spriteRenderer;
}
