/*
 * Interactable whose interaction adds nothing; it runs only the base behavior.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TestPortal : Interactable
{
    public override void Interactive(GameObject actor)
    {
        base.Interactive(actor);
    }
}
