using Mirror;
using UnityEngine;

/// <summary>
/// 여인 돌진 불릿
/// </summary>
public class BulletBreaker : NetworkBehaviour
{
	public Vector2 offset = Vector2.zero;
	public Vector2 size = new Vector2(1.0f, 4.0f);

	void OnDrawGizmos()
	{
		Gizmos.DrawWireCube((Vector2)transform.position + offset, size);
	}

	RaycastHit2D[] hits = new RaycastHit2D[10];

	[ServerCallback]
	void Update()
	{
		if (!NetworkServer.active)
		{
			return;
		}

		// Zero-distance cast, so this is an overlap test of the box at the current position.
		int count = Physics2D.BoxCastNonAlloc((Vector2)transform.position + offset,
			size, 0.0f, Vector2.zero, hits, 0.0f,
			CombatManager.Topdown1FLayerMask);

		for (int i = 0; i < count; i++)
		{
			// The breaker's own transform is skipped, and hits listed after it are still processed.
			if (hits[i].transform == transform)
			{
				continue;
			}

			var destroyableBullet = hits[i].transform.GetComponent<Bullet>();

			if (destroyableBullet)
			{
				// Destroys other bullets in the box with forceDestroy true, so no broadcast
				// effects are sent for them.
				destroyableBullet.DestroySelf(true);
			}
		}
	}
}
