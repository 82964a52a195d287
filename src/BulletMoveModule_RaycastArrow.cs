/*
 * Resolves an arrow at once on the server. SetMotionData casts a 15-unit ray from begin toward
 * end, attacks the non-tile colliders it crosses and measures the distance to the nearest tile.
 * After spawning, that distance is sent to clients to stretch the sprite. The synced rayAngle
 * orients the body on clients when setHeightOnClient is set, and on the server otherwise.
 */
using UnityEngine;
using Mirror;

public class BulletMoveModule_RaycastArrow : BulletMoveModule
{
	private RaycastHit2D[] cachedHits = new RaycastHit2D[30];
	private Transform[] hitBoxes = new Transform[10];
	public GameObject hitFxPrefab;
	public SpriteRenderer sprite;
	private float dist;
	[SyncVar]
	public float rayAngle;

	public override void OnStartClient()
	{
		base.OnStartClient();

		if (Bullet.setHeightOnClient)
		{
			Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, rayAngle);
		}
	}

	public override void SetMotionData(Vector3 begin, Vector3 end)
	{
		base.SetMotionData(begin, end);
		float rayLength = 15f;
		transform.position = begin;
		rayAngle = BratavexUtility.GetAngle(end, begin);

		if (!Bullet.setHeightOnClient)
		{
			Bullet.TopdownActor.body.eulerAngles = new Vector3(0, 0, rayAngle);
		}


		Vector3 beginToEnd = (end - begin).normalized;
		var count = Physics2D.RaycastNonAlloc(begin, beginToEnd, cachedHits, rayLength, (int)(CombatManager.Topdown1FLayerMask | CombatManager.TileLayerMask));
		var hitBoxCount = 0;
		RaycastHit2D hitWall = default;
		for (int i = 0; i < count; i++)
		{
			if (CombatManager.Instance.IsTile(cachedHits[i].transform.gameObject))
			{
				// The nearest tile is found by comparing distances, so the result does not depend
				// on hit order.
				if (!hitWall || hitWall.distance > cachedHits[i].distance)
				{
					hitWall = cachedHits[i];
				}
			}
			else
			{
				// At most ten targets are kept, and further hits are dropped.
				if (hitBoxCount < hitBoxes.Length)
				{
					hitBoxes[hitBoxCount++] = cachedHits[i].transform;
				}
			}
		}

		for (int i = 0; i < hitBoxCount; i++)
		{
			bool result = Bullet.AttackOnServer(hitBoxes[i].transform);
			if (result && hitFxPrefab)
			{
				SpriteFx.Pool.Spawn(hitFxPrefab, hitBoxes[i].transform.position);
			}
		}

		if (hitWall)
		{
			dist = hitWall.distance;
		}
		else
		{
			dist = rayLength;
		}
	}

	public override void OnSpawnFinalized()
	{
		RpcSetSprite(dist);
	}

	[ClientRpc]
	private void RpcSetSprite(float distance)
	{
		// Only the sprite's length changes and its width is kept; the same size is copied to the
		// actor.
		sprite.size = new Vector2(sprite.size.x, distance);
		Bullet.TopdownActor.size = sprite.size;
	}

	public override bool Weaved() => true;
}
