/*
 * Component whose Start and Update bodies are empty.
 */
using UnityEngine;

public class ChangeOptionSelectionPanel : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
