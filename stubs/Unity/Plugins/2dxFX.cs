// Stands in for the 2DxFX sprite-effect plug-in's components: plain components that keep the settings the game sets.
using UnityEngine;

public class _2dxFX_ColorChange : MonoBehaviour
{
    public float _HueShift;
    public float _Saturation;
}

public class _2dxFX_Outline : MonoBehaviour
{
}
