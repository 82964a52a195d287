/*
 * On the server only, waits the configured delay after spawning, then turns on the bullet's
 * collision.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class ArrowRainBulletVisual : NetworkBehaviour
{
	public Bullet bullet;

	public float collisionActivateDelay = 0.4f;

	private IEnumerator Start()
	{
		if (base.isServer)
		{
			yield return new WaitForSeconds(collisionActivateDelay);
			bullet.ActivateCollision();
		}
	}
}
