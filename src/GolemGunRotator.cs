using UnityEngine;

/// <summary>
/// Turns the golem charm's gun toward the aim and gives its muzzle. The gun sprite is flipped
/// vertically while it points to the left, so it never hangs upside down.
/// </summary>
public class GolemGunRotator : MonoBehaviour
{
    public Transform gun;
    public Transform firePoint;
    public SpriteRenderer gunRenderer;

    public void SetRotation(Vector3 eulerAngles)
    {
        var target = gun ? gun : transform;
        target.localEulerAngles = eulerAngles;

        if (gunRenderer)
        {
            float angle = Mathf.Repeat(eulerAngles.z, 360f);
            gunRenderer.flipY = angle > 90f && angle < 270f;
        }
    }

    public Transform GetFirePosition()
    {
        return firePoint ? firePoint : transform;
    }
}
