/*
 * A MonoBehaviour whose Start and Update have empty bodies.
 */
using UnityEngine;

public class UI_ShopIcon : MonoBehaviour
{
    private void Start()
    {
        
    }

    private void Update()
    {
        
    }
}
