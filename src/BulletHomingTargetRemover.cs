/*
 * Drops the bullet's homing target each late frame once the target is within removeDistance, so
 * the bullet stops steering close in.
 */
using UnityEngine;

public class BulletHomingTargetRemover : MonoBehaviour
{
    Bullet bullet;

    public float removeDistance = 1f;
    private void Awake() {
        bullet = GetComponent<Bullet>();
    }
    private void LateUpdate() {
        if (bullet.HomingTarget) {
            Vector3 vec = bullet.HomingTarget.transform.position - transform.position;
            float dist = vec.magnitude;

            // The check is inclusive, so a target exactly at removeDistance is dropped.
            if(removeDistance >= dist) {
                bullet.RemoveHomingTarget();
            }
        }     
    }
}
