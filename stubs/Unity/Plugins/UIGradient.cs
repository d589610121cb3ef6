// Stand-in for the vertical-gradient UI mesh effect the damage texts carry (outside code, not in src/):
// it only keeps its two colours, since nothing is drawn here.
using UnityEngine;
using UnityEngine.EventSystems;

public class Gradient : UIBehaviour
{
    public Color topColor = Color.white;
    public Color bottomColor = Color.black;
}
