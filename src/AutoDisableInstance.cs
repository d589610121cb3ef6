/*
 * An empty component marked to run in edit mode.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class AutoDisableInstance : MonoBehaviour
{
}
