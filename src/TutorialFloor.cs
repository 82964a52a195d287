/*
 * Caches the FloorGenerator on its own object at Awake and holds a refill timer of 1.2.
 */
using UnityEngine;

public class TutorialFloor : MonoBehaviour
{
    FloorGenerator floor;

    public Timer refillTimer = new Timer(1.2f);

    private void Awake()
    {
        floor = GetComponent<FloorGenerator>();
    }
}
