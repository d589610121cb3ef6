/*
 * Holds only a prefab reference and has no behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PrefabInstance : MonoBehaviour
{
    public GameObject prefab;
}
