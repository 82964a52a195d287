/*
 * An empty component whose Start and Update contain no code.
 */
using TMPro;
using UnityEngine;

public class UI_EventPanel : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
