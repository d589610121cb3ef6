// Stands in for the Puppet2D plug-in's rig control: a plain component that keeps whether the rig is flipped.
using UnityEngine;

public class Puppet2D_GlobalControl : MonoBehaviour
{
    public bool flip;
}
