/*
 * Shrinks its object's scale by 10 per second from 1 and destroys the object once the scale drops
 * below zero, roughly 0.1 s after it is enabled.
 */
using UnityEngine;

public class Unit_BirdDemon_CircleBullet_Child : MonoBehaviour
{
    private float scale = 1f;

    private void Update()
    {
        this.scale -= Time.deltaTime * 10f;
        if ((double) this.scale < 0.0)
        {
            Object.Destroy((Object) ((Component) this).gameObject);
        }
        else
        {
            ((Component) this).transform.localScale = Vector3.one * this.scale;
        }
    }
}
