/*
 * Holds references to an effect GameObject and an Animation component.
 */
using UnityEngine;


public class TGFieldObjPrison : MonoBehaviour
{
    #region Public Vars...

    public GameObject           AniEffect;
    public Animation            AnimComp;

    #endregion
}
