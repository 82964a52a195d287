/*
 * Each late update stretches the sprite along the object's up axis to the first tile hit within
 * maxLength, or to full length if nothing is hit. The tail object is moved to that end point.
 */
using UnityEngine;

public class LaserSprite : MonoBehaviour
{
    public float maxLength = 20;
    public SpriteRenderer spriteRenderer;
    public Transform tailObject;

    private void LateUpdate()
    {
        RaycastHit2D ray = Physics2D.Raycast(transform.position, transform.up, maxLength, CombatManager.TileLayerMask);

        if (ray)
        {
            var size = spriteRenderer.size;
            size.y = ray.distance;
            spriteRenderer.size = size;
            tailObject.position = ray.point;
        }
        else
        {
            var size = spriteRenderer.size;
            size.y = maxLength;
            spriteRenderer.size = size;
            tailObject.position = transform.position + transform.up * maxLength;
        }
    }
}
