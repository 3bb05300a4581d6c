/*
 * Once PlayGlow is called, fades a material's tint from transparent up to DefaultColor's alpha at
 * FadeInDelay per second. It then pulses the tint by adding GlowTiming, evaluated at the current
 * time, to every channel.
 */
using UnityEngine;

public class TGGachaGlow : MonoBehaviour {

    public Material Circle;
    public AnimationCurve GlowTiming;
    public Color DefaultColor;
    public float FadeInDelay;
    private Color TempCol;
    private bool Glow = false;
    // Use this for initialization
    void Start()
    {
        TempCol = DefaultColor;
        TempCol.a = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (Glow)
        {
            // With DefaultColor.a 0.5 and FadeInDelay 0.25, the fade-in takes about two seconds
            // before pulsing starts.
            if (TempCol.a >= DefaultColor.a)
            {
                Color Sin = new Color(GlowTiming.Evaluate(Time.time), GlowTiming.Evaluate(Time.time), GlowTiming.Evaluate(Time.time), GlowTiming.Evaluate(Time.time));
                Circle.SetColor("_TintColor", DefaultColor + Sin);
            }
            else
            {
                Circle.SetColor("_TintColor", TempCol);
                TempCol.a += FadeInDelay * Time.deltaTime;
            }
        }

    }

    void PlayGlow()
    {
        Glow = true;
    }
}
