/*
 * A networked flag that boosts attack speed around itself. Initialize must run before the server's
 * first Update, because it sets the owner that the faction check reads. On the server, every 0.1 s
 * it clears the ATTACK_SPEED statuses it granted and re-grants one of size `speed` to each
 * UnitAvatar within radius that is not hostile to the owner. When its lifetime expires, it clears
 * all statuses and sets lifeEnd, which moves the animator from LOOP to END. On every peer, the
 * ground sprite and shadow fade in to alpha 0.25.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class FlagOfCheer : NetworkBehaviour
{
	public void Initialize(UnitAvatar owner, float lifeTime, float radius, int speed)
	{
		this.owner = owner;
		this.radius = radius;
		this.speed = speed;
		// Replaces the 99-second default lifetime.
		this.lifeTimer.time = lifeTime;
	}

	private void Start()
	{
		// IDLE moves to LOOP at once; LOOP moves to END only once lifeEnd is set.
		this.animator.SetTransition(new List<FSMTransitionMetadata>
		{
			new FSMTransitionMetadata("IDLE", "LOOP", new FSMTransitionCriteria(() => true), true),
			new FSMTransitionMetadata("LOOP", "END", new FSMTransitionCriteria(() => this.lifeEnd), false)
		});
	}

	private void Update()
	{
		if (base.isServer && !this.lifeEnd)
		{
			if (this.lifeTimer.Update(Time.deltaTime))
			{
				this.ResetAllEffects();
				this.lifeEnd = true;
			}
			else if (this.raycastInterval.Update(Time.deltaTime))
			{
				// Rebuilding the statuses on each tick means a unit that leaves the radius loses
				// the boost within about 0.1 s.
				this.ResetAllEffects();
				// A cast with zero direction and zero distance acts as an overlap test; only the
				// first 10 hits fit in the buffer.
				int num = Physics2D.CircleCastNonAlloc(base.transform.position, this.radius, Vector2.zero, this.cachedHits, 0f, CombatManager.Topdown1FLayerMask);
				for (int i = 0; i < num; i++)
				{
					if (!(this.cachedHits[i].transform == null))
					{
						Hitbox component = this.cachedHits[i].transform.GetComponent<Hitbox>();
						CombatBehaviour combatBehaviour = (component != null) ? component.GetCombatBehaviour(0) : null;
						if (combatBehaviour)
						{
							UnitAvatar unitAvatar = combatBehaviour as UnitAvatar;
							// A zero AND between the owner's hostile mask and the unit's faction
							// layer means non-hostile; this can include the owner itself.
							if (unitAvatar != null && (this.owner.GetHostileFactionLayers(EDamageFromType.None) & RuntimeFactionManager.Instance.FindFactionLayer(unitAvatar.faction)) == 0L)
							{
								StatusInstance statusInstance = StatusDatabase.CreateStatusEntity("ATTACK_SPEED", this.speed);
								statusInstance.SetTarget(unitAvatar);
								statusInstance.ApplyStatus(true);
								this.instances.Add(statusInstance);
							}
						}
					}
				}
			}
		}
		// The fade goes from 0 to 0.25 over a quarter second, then holds.
		this.groundAlpha += Time.deltaTime;
		if (this.groundAlpha > 0.25f)
		{
			this.groundAlpha = 0.25f;
		}
		Color white = Color.white;
		white.a = this.groundAlpha;
		this.groundSprite.color = white;
		this.shadow.color = white;
	}

	private void ResetAllEffects()
	{
		foreach (StatusInstance statusInstance in this.instances)
		{
			statusInstance.RemoveStatus();
			statusInstance.ClearTarget();
		}
		this.instances.Clear();
	}

	public void End()
	{
		if (base.isServer)
		{
			// NetworkServer.Destroy also removes the spawned object on clients.
			NetworkServer.Destroy(base.gameObject);
		}
	}

	public Animator2D_Basic animator;

	public Timer raycastInterval = new Timer(0.1f);

	public SpriteRenderer groundSprite;

	public SpriteRenderer shadow;

	private UnitAvatar owner;

	private float radius = 3f;

	private int speed = 30;

	private Timer lifeTimer = new Timer(99f, true, false);

	private RaycastHit2D[] cachedHits = new RaycastHit2D[10];

	private List<StatusInstance> instances = new List<StatusInstance>();

	private bool lifeEnd;

	private float groundAlpha;
}
