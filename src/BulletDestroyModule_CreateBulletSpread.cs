/*
 * Runs the base destroy first, then on a non-forced destroy spawns bulletPrefab copies in a ring
 * around the bullet. One copy is made every spreadDeltaAngle degrees, each turned by a random
 * offset within half of angleError either way. Each copy is aimed at a point 5 units away, and
 * isDamageDivided splits the original damage among the copies.
 */
using UnityEngine;

/// <summary>
/// 격장 내고 불릿 반경으로 여러개 생성 펜리르 불 브레스
/// </summary>
public class BulletDestroyModule_CreateBulletSpread : BulletDestroyModule
{
	[Header("Bullet Spread")]
	public GameObject bulletPrefab;

	public float spreadDeltaAngle = 120.0f;

	public float angleError = 20.0f;

	public bool isDamageDivided;

	public override void OnDestroyRequestReceived(bool forceDestroy)
	{
		base.OnDestroyRequestReceived(forceDestroy);

		if (!forceDestroy)
		{
			// With the default 120 degrees this gives 3, which matches the loop's steps at 0, 120
			// and 240; isDamageDivided then divides Damage by 3.
			int spawnCount = (int)(360.0f / spreadDeltaAngle);
			for (float i = 0; i < 360.0f; i += spreadDeltaAngle)
			{
				Vector3 vec = BratavexUtility.
					GetVector3FromAngle(i +
					Random.Range(-angleError * 0.5f, angleError * 0.5f)) * 5.0f;

				float damage = Bullet.Damage;

				if (isDamageDivided)
				{
					damage = Bullet.Damage / spawnCount;
				}

				Bullet.Pool.Spawn(bulletPrefab,
					transform.position,
					Bullet.canBeTransparentOnMultiplayer,
					Bullet.FromType,
					Bullet.damageId,
					damage,
					0,
					0.0f,
					Bullet.NetworkOwner,
					Bullet.NetworkOwner.GetHostileFactionLayers(Bullet.FromType),
					0.0f,
					transform.position,
					transform.position + vec);
			}
		}
	}
}
