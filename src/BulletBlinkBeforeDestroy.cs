/*
 * Makes a sprite blink more and more often as a timed bullet nears destruction. On the server,
 * each time the move module's destroy timer ratio passes nextBlinkRatio, a client RPC shows the
 * sprite, and every instance hides it again when blinkTimer runs out.
 */
using Mirror;
using UnityEngine;

[RequireComponent(typeof(BulletMoveModule))]
public class BulletBlinkBeforeDestroy : NetworkBehaviour
{
	public float blinkRatio = 0.5f;

	public Timer blinkTimer = new Timer(0.1f);

	public SpriteRenderer blinkSpriteRenderer;

	BulletMoveModule bulletMoveModule;

	private float nextBlinkRatio;

	void Start()
	{
		if (!isServer)
		{
			return;
		}

		bulletMoveModule = GetComponent<BulletMoveModule>();

		if (bulletMoveModule && bulletMoveModule.Bullet)
		{
			bulletMoveModule.Bullet.onSpawn += OnSpawn;
		}
	}

	void OnDestroy()
	{
		if (!isServer)
		{
			return;
		}

		if (bulletMoveModule && bulletMoveModule.Bullet)
		{
			bulletMoveModule.Bullet.onSpawn -= OnSpawn;
		}
	}

	void OnSpawn(Bullet bullet)
	{
		blinkTimer.Ratio = 0.0f;

		nextBlinkRatio = blinkRatio;
	}


	void Update()
	{
		if (blinkSpriteRenderer.enabled && blinkTimer.Update(Time.deltaTime))
		{
			blinkSpriteRenderer.enabled = false;
		}

		if (!isServer)
		{
			return;
		}

		// 제한 시간이 없거나 지속 시간이 없는 경우(Bullet Reset 시에 발생할 수 있음)는 스킵
		if (!bulletMoveModule.destroyOnTime)
		{
			return;
		}

		if (bulletMoveModule.destroyTimer.Ratio > nextBlinkRatio)
		{
			RpcSetBlink();

			// Each step adds a third of the remaining time. For example, a blink at ratio 0.51
			// moves the threshold from 0.5 to about 0.663.
			nextBlinkRatio += (1.0f - bulletMoveModule.destroyTimer.Ratio) / 3.0f;
		}
	}

	[ClientRpc]
	void RpcSetBlink()
	{
		blinkSpriteRenderer.enabled = true;
	}
}
