// Stand-in for Kino's AnalogGlitch image effect (the effect can't be had here). The game's callers reach it
// without `using Kino`, so it sits in the global namespace. A data holder: the glitch amounts are kept, nothing
// is drawn.
using UnityEngine;

public class AnalogGlitch : MonoBehaviour
{
    [SerializeField, Range(0, 1)] private float _scanLineJitter;
    [SerializeField, Range(0, 1)] private float _colorDrift;

    public float scanLineJitter
    {
        get => _scanLineJitter;
        set => _scanLineJitter = value;
    }

    public float colorDrift
    {
        get => _colorDrift;
        set => _colorDrift = value;
    }
}
