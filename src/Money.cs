/*
 * Runs a money pickup simulated on the server. The pickup falls under gravity on the body's local
 * height, slides with a slowing horizontal velocity, and once grounded scans player connections to
 * choose a target. It then moves toward that target and, within reach, pays every party member an
 * amount scaled by party size. It also hides itself on clients and plays the pickup sound for the
 * target. Hiding disables the renderer, and the server despawns the object after waitDestroyTimer.
 * Server-started instances are kept in a static list so ClearMoneyInstances can destroy any that
 * remain.
 */
using FMODUnity;
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class Money : NetworkBehaviour
{
	//----____ Static ____----

	public static List<GameObject> managedMoneyInstances = new();
	/// <summary>
	/// Null entries are skipped because Unity objects that have already been destroyed compare
	/// equal to null.
	/// </summary>
	public static void ClearMoneyInstances()
	{
		foreach (var item in managedMoneyInstances)
		{
			if (item != null)
				Destroy(item);
		}
		managedMoneyInstances.Clear();
	}

	[Header("Physics")]
	public float yVelocity;
	public Vector2 moveVelocity;
	/// <summary>
	/// Keeps the payout to one run, since AddToInventory can be reached on several frames.
	/// </summary>
	private bool acquired;

	/// <summary>
	/// Advanced only while grounded, and its result gates the player scan.
	/// </summary>
	Timer collisionTimer = new Timer(0.2f);

	[Header("FX")]
	public GameObject acquireFxPrefab;
	public StudioEventEmitter acquireSoundEvent;

	[Header("Destroy")]
	Timer waitDestroyTimer = new Timer(1);

	[Header("Money")]
	public int containedMoney = 1;

	[Header("Move To Inventory")]
	PlayerAvatar target;

	TopdownActorRenderingMetadata topdownActor;
	private void Awake()
	{
		topdownActor = GetComponent<TopdownActorRenderingMetadata>();
	}

	private void Update()
	{
		if (!isServer)
			return;

		// A disabled renderer means RpcHide has already run, so the server only counts down to
		// despawn.
		if (!topdownActor.bodyRenderer.enabled)
		{
			if (waitDestroyTimer.Update(Time.deltaTime))
				NetworkServer.Destroy(gameObject);
			return;
		}

		Vector3 bodyPos = topdownActor.body.localPosition;

		if (target)
		{
			Vector3 move = target.transform.position - transform.position;
			// Within 0.8 units the pickup is collected; otherwise it moves 10 units per second
			// toward the target.
			if (move.magnitude < .8f)
			{
				AddToInventory(target);
			}
			else
				transform.Translate(move.normalized * 10f * Time.deltaTime);
		}
		else
		{
			// Gravity of 25 units/s² changes the body's local y, not the transform.
			yVelocity += -25 * Time.deltaTime;

			bodyPos.y += yVelocity * Time.deltaTime;
			if (yVelocity < 0 && bodyPos.y <= 0.0625f)
			{
				if (collisionTimer.Update(Time.deltaTime))
				{
					foreach (var conn in NetworkServer.connections.Values)
					{
						if (conn.identity && conn.identity.TryGetComponent(out PlayerAvatar player))
						{
							float dist = ((Vector2)(transform.position - conn.identity.transform.position)).magnitude;
							// The reach is 8.5 units on the XY plane; when several players
							// qualify, the last one in connection order becomes the target.
							if (dist < 0.85f * 10f)
								target = player;
						}
					}
				}

				// This clamps the height to the floor while yVelocity stays negative, so later
				// frames keep taking the grounded branch.
				bodyPos.y = 0.0625f;
			}


			//Movement lerps towards zero if in the sky, but very slow. When hitting the ground, lerp more
			if (yVelocity < 0 && bodyPos.y <= 0.0625f)
				moveVelocity = Vector2.MoveTowards(moveVelocity, Vector2.zero, (3f * Time.deltaTime) * 10f);
			else
				moveVelocity = Vector2.MoveTowards(moveVelocity, Vector2.zero, 3f * Time.deltaTime);

			//raycast check, yes, i am lazy
			if (!Physics2D.Raycast(transform.position, moveVelocity.normalized, moveVelocity.magnitude, CombatManager.TileLayerMask))
				transform.Translate(moveVelocity * Time.deltaTime);
		}

		topdownActor.body.localPosition = bodyPos;
	}

	public override void OnStartServer()
	{
		base.OnStartServer();
		managedMoneyInstances.Add(gameObject);
	}

	/// <summary>
	/// Replaces both velocities rather than adding to them.
	/// </summary>
	public void AddPhysicalForce(Vector2 move, float jump)
	{
		moveVelocity = move;
		yVelocity = jump;
	}

	void AddToInventory(PlayerAvatar target)
	{
		RpcHide();

		if (!acquired)
		{
			acquired = true;

			int partySize = 0;
			foreach (var it in PlayerSpawner.MultiplayerList)
			{
				if (it) partySize++;
			}

			int multiplier;

			// Per-player payout shrinks as the party grows: with containedMoney 1, two players
			// each get 8, and five or more each get 4.
			switch (partySize)
			{
				case 1: multiplier = 10; break;
				case 2: multiplier = 8; break;
				case 3: multiplier = 7; break;
				case 4: multiplier = 5; break;
				default: multiplier = 4; break;
			}


			// Every present avatar gets the full scaled amount, not only the collector.
			foreach (var it in PlayerSpawner.MultiplayerList)
			{
				if (it && it.PlayerAvatar)
					it.PlayerAvatar.AddMoney(containedMoney * multiplier);
			}


		}


		if (target)
		{
			// A null connectionToClient is treated as the host's own player, so the sound plays
			// directly.
			if (target.connectionToClient == null)
			{
				LocalAcquire();
				return;
			}
			TargetAcquire(target.connectionToClient);
		}
	}

	/// <summary>
	/// Runs on clients to spawn the effect at the body's centre height and disable the renderer.
	/// </summary>
	[ClientRpc]
	void RpcHide()
	{
		if (acquireFxPrefab)
		{
			var fx = SpriteFx.Pool.Spawn(acquireFxPrefab, transform.position, null);
			fx.SetBodyYPos(topdownActor.CenterYPos);
		}
		topdownActor.bodyRenderer.enabled = false;
	}

	[TargetRpc]
	private void TargetAcquire(NetworkConnectionToClient conn)
	{
		LocalAcquire();
	}

	private void LocalAcquire()
	{
		if (acquireSoundEvent)
			acquireSoundEvent.Play();
	}
}
