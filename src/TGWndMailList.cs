/*
 * Empty MonoBehaviour for the mail list, with no fields or logic.
 */
using UnityEngine;

public class TGWndMailList : MonoBehaviour
{
}
