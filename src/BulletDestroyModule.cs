/*
 * Handles a bullet's destruction. OnDestroyRequestReceived marks the bullet destroyed, broadcasts
 * the destroy through DungeonManager unless forced, and despawns it to the pool.
 * CreateDestroyVisualOnClient plays the sound and spawns the effects and fragment copies at the
 * given position. Bullet is set by Initialize, MoveModule is set by SetMoveModule and cleared on
 * despawn, and OnSpawn resets IsDestroyed; subclasses override these virtual hooks.
 */
using FMODUnity;
using Mirror;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Bullet))]
public class BulletDestroyModule : NetworkBehaviour
{
	[Header("Destroy Fx")]
	public EventReference destroySound;
	/// <summary>
	/// When non-empty, each spawn picks a random prefab from this list in place of destroyFxPrefab,
	/// but destroyFxPrefab must still be set for any effect to spawn.
	/// </summary>
	public List<GameObject> destroyFxPrefabList = new List<GameObject>();
	public GameObject destroyFxPrefab;
	public int destroyFxCount = 1;
	public bool lookAtBulletDirection;
	public float randomFxAngleError;
	public bool randomFxScaleX;
	public float destroyFxErrorRadius;
	public bool useCurrentHeight;

	[Header("Destroy Fx Fragments")]
	public List<Unit_LibraryLivingStatue_Fragment> breakFxFragments = new List<Unit_LibraryLivingStatue_Fragment>();

	public Bullet Bullet { get; private set; }

	public BulletMoveModule MoveModule { get; private set; }

	public bool IsDestroyed { get; protected set; }

	/// <summary>
	/// 다른 모든 모듈 컴포넌트는 Bullet의 Initialize 메서드가 호출됐을 때 초기화 되어 있어야 한다
	/// </summary>
	/// <param name="bullet"></param>
	public virtual void Initialize(Bullet bullet)
	{
		Bullet = bullet;
	}

	public virtual void CreateDestroyVisualOnClient(uint ownerNetId, bool canBeTransparentOnMultiplayer, Vector3 position, float height, float angle)
	{
		if (!destroySound.IsNull)
		{
			RuntimeManager.PlayOneShot(destroySound, position);
		}

		if (destroyFxPrefab)
		{
			for (int i = 0; i < destroyFxCount; i++)
			{
				var spawnPrefab = destroyFxPrefab;

				if (destroyFxPrefabList.Count > 0)
				{
					spawnPrefab = destroyFxPrefabList[Random.Range(0, destroyFxPrefabList.Count)];
				}

				Vector2 positionError = Random.insideUnitCircle * destroyFxErrorRadius;

				var fx = SpriteFx.Pool.Spawn(spawnPrefab,
					position + (Vector3)positionError, null);


				fx.SetBodyYPos(height);

				// The error is centered on zero: randomFxAngleError 20 gives an offset between -10
				// and 10 degrees.
				float error = Random.Range(-randomFxAngleError * 0.5f, randomFxAngleError * 0.5f);

				if (lookAtBulletDirection)
				{
					fx.SetRotation(new Vector3(0.0f, 0.0f,
					angle + error));
				}
				else
				{
					fx.SetRotation(new Vector3(0.0f, 0.0f,
					error));
				}

				if (randomFxScaleX)
				{
					// Random.Range(-1, 1) on ints yields -1 or 0, and Mathf.Sign maps these to -1
					// or 1, which gives a random horizontal flip.
					fx.transform.localScale = new Vector3(Mathf.Sign(Random.Range(-1, 1)), 1.0f, 1.0f);
				}

				if (canBeTransparentOnMultiplayer && GameCamera.Instance &&
					GameCamera.Instance.Observer)
				{
					// Index 1 is used when the camera's observer owns the bullet, and 0 otherwise.
					int opacityIndex = GameCamera.Instance.Observer.netId == ownerNetId ? 1 : 0;

					fx.SetTransparentOnMultiplayer(true, opacityIndex);
				}
			}
		}

		if (breakFxFragments.Count > 0)
		{
			foreach (var item in breakFxFragments)
			{
				// Each copy is placed at the destroy position, offset by the template fragment's
				// local position.
				var newFragment = Instantiate(item.gameObject,
					position + item.transform.localPosition,
					Quaternion.identity);

				if (useCurrentHeight)
				{
					var fragment = newFragment.GetComponent<Unit_LibraryLivingStatue_Fragment>();

					if (fragment)
					{
						fragment.SetYPos(height);
					}
				}

				newFragment.SetActive(true);
			}
		}
	}

	/// <summary>
	/// 총알 파괴 호출, 
	/// </summary>
	/// <param name="forceDestroy">강제로 파괴하는 경우는 오프라인 모드일 때의 싱글플레이 상황같이 
	/// NetworkServer가 Active 되어있지 않거나 Local 연산으로 파괴할 때 true 준다</param>
	public virtual void OnDestroyRequestReceived(bool forceDestroy)
	{
		IsDestroyed = true;

		// Forced destroys skip the broadcast, so clients are sent no destroy visuals.
		if (!forceDestroy)
		{
			const uint noOwnerId = 0;

			uint ownerNetid = 0;

			// 불릿 오너가 설정되어 있지 않은 경우
			if (Bullet && Bullet.NetworkOwner)
			{
				if (Bullet.NetworkOwner.NetworkLeader)
				{
					ownerNetid = Bullet.NetworkOwner.NetworkLeader.netId;
				}
				else
				{
					ownerNetid = Bullet.NetworkOwner.netId;
				}
			}
			else
			{
				ownerNetid = noOwnerId;
			}

			// Without a TopdownActor, the height and angle are sent as 0.
			if(Bullet.TopdownActor)
			{
				// 삭제 된 것을 Broadcast 하여 모두에게 똑같은 효과를 보여준다
				DungeonManager.Instance.BroadcastDestroyBullet(ownerNetid,
					Bullet.canBeTransparentOnMultiplayer,
					Bullet.spawnedPrefabName,
					transform.position,
					Bullet.TopdownActor.YPos,
					Bullet.TopdownActor.body.eulerAngles.z);
			}
			else
			{
				// 삭제 된 것을 Broadcast 하여 모두에게 똑같은 효과를 보여준다
				DungeonManager.Instance.BroadcastDestroyBullet(ownerNetid,
					Bullet.canBeTransparentOnMultiplayer,
					Bullet.spawnedPrefabName,
					transform.position,
					0.0f,
					0.0f);
			}
		}

		Bullet.Pool.Despawn(Bullet);
	}

	public virtual void OnSpawnFinalized()
	{

	}

	public virtual void OnSpawn()
	{
		// Clears the flag left by the previous destroy, so a respawned instance starts
		// undestroyed.
		IsDestroyed = false;
	}

	public virtual void SetMoveModule(BulletMoveModule moveModule)
	{
		MoveModule = moveModule;
	}

	public virtual void OnDespawn()
	{
		MoveModule = null;
	}
}
