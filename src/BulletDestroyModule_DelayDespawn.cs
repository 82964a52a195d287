/*
 * Replaces the immediate despawn with a delay. A destroy request marks the bullet destroyed and
 * broadcasts its destroy visuals. The server's Update then runs delayTimer and despawns the bullet
 * when the timer finishes, and OnSpawn resets the timer for the next use.
 */
using Mirror;
using UnityEngine;

public class BulletDestroyModule_DelayDespawn : BulletDestroyModule
{
	public Timer delayTimer = new Timer(2.0f);

	void Update()
	{
		if (!Bullet.isServer)
		{
			return;
		}

		// 서버에서만 업데이트 하고 업데이트는 Time.Deltatime으로 한다
		if (!IsDestroyed || !Bullet.IsSpawned)
		{
			return;
		}

		if (delayTimer.Update(Time.deltaTime))
		{
			Bullet.Pool.Despawn(Bullet);
		}
	}

	public override void OnDestroyRequestReceived(bool forceDestroy)
	{
		IsDestroyed = true;

		uint ownerNetId = 0;

		// Unlike the base module, this owner id ignores the owner's NetworkLeader.
		if (Bullet && Bullet.NetworkOwner)
		{
			ownerNetId = Bullet.NetworkOwner.netId;
		}

		DungeonManager.Instance.BroadcastDestroyBullet(ownerNetId,
			Bullet.canBeTransparentOnMultiplayer,
			Bullet.spawnedPrefabName,
			transform.position,
			Bullet.TopdownActor.YPos,
			Bullet.TopdownActor.body.eulerAngles.z);
	}

	public override void OnSpawn()
	{
		base.OnSpawn();

		delayTimer.SetTimer(0.0f);
	}
}
