/*
 * Component that only holds a reference to a TGMovie for other code to reach.
 */
using UnityEngine;

public class TGMovieDataHandler : MonoBehaviour {
    public TGMovie RelMovie;
}
