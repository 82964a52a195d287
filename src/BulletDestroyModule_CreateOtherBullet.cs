/*
 * On a non-forced destroy with bulletPrefab set, spawns that prefab at the bullet's position with
 * the same faction, damage id, damage and owner, then runs the base destroy. A referenced AOE
 * warning is kept on the bullet's position each LateUpdate and despawned along with the bullet.
 */
using UnityEngine;

[RequireComponent(typeof(Bullet))]
public class BulletDestroyModule_CreateOtherBullet : BulletDestroyModule
{
	[Header("Bullet")]
	public GameObject bulletPrefab;

	private UI_AOEWarning aoeWarningObject;

	RaycastHit2D[] allocatedHits = new RaycastHit2D[20];

	public float damageMultiplier = 1.0f;

	void LateUpdate()
	{
		if (aoeWarningObject)
		{
			aoeWarningObject.SetFromPosition(transform.position);
			aoeWarningObject.SetToPosition(transform.position);

			// Drops the reference once the warning is no longer spawned, so later frames stop
			// moving it.
			if (!aoeWarningObject.IsSpawned)
			{
				aoeWarningObject = null;
			}
		}
	}

	public override void OnDestroyRequestReceived(bool forceDestroy)
	{
		if (!forceDestroy && bulletPrefab)
		{
			Bullet.Pool.Spawn(bulletPrefab,
				transform.position,
				Bullet.canBeTransparentOnMultiplayer,
				Bullet.FromType, Bullet.damageId,
				Bullet.Damage,
				0,
				0.0f,
				Bullet.NetworkOwner,
				Bullet.NetworkOwner.GetHostileFactionLayers(Bullet.FromType),
				0.0f,
				transform.position, transform.position);
		}

		base.OnDestroyRequestReceived(forceDestroy);
	}

	public override void OnDespawn()
	{
		base.OnDespawn();

		if (aoeWarningObject)
		{
			aoeWarningObject.Despawn();
			aoeWarningObject = null;
		}
	}

	public enum EExplosionShape
	{
		Circle,
		Ellipse
	}
}
