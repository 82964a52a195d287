/*
 * Enables the hole's GameObject when the drum stage creates a hole.
 */
using UnityEngine;

public class MoleDrumStageHole : MonoBehaviour
{
    public void Activate ()
    {
        gameObject.SetActive(true);
    }
}
