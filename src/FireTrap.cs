/*
 * Fires a trap bullet on a repeating timer. The server's Update advances fireTimer while the trap
 * is not attacking and peace mode is off, then sends RpcAttack to all clients. With an animator,
 * the RPC sets a trigger that moves the animation from IDLE to ATTACK and marks the trap busy
 * until EndAttackAnimation sends RpcEndAttack; without one, it fires at once. Every client plays
 * the sounds and effects, but only the server spawns the bullet. firePoint and fireDirection are
 * saved to and loaded from XML.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using FMODUnity;
using Mirror;
using UnityEngine;

public class FireTrap : NetworkBehaviour, IXml {
	public Timer fireTimer = new Timer(1.5f);
	private Trigger attackAnimationTrigger = new Trigger();

	[Header("Fx")]
	public GameObject fireBeginFxPrefab;
	public GameObject fireFxPrefab;
	public StudioEventEmitter startAttackSoundEvent;
	public StudioEventEmitter fireSoundEvent;
	public Transform fxPoint;

	[Header("Bullet")]
	public GameObject bulletPrefab;
	public float damage = 20f;
	public int staggeringLevel = 1;
	/// <summary>
	/// Both are offsets from the trap's position: the bullet goes from position + firePoint toward
	/// position + firePoint + fireDirection, as the gizmo arrow shows.
	/// </summary>
	public Vector3 firePoint = new Vector3(-0.6f, 0);
	public Vector3 fireDirection = new Vector3(-1.2f, 0);
	public bool teleportForTutorial;
	public bool enableRandomInterval;

	private bool isAttacking;
	private TopdownActorRenderingMetadata topdownActor;

	private void OnDrawGizmos() {
		Gizmos.color = Color.magenta;
		GizmosExtensions.DrawArrowLine(transform.position + firePoint, transform.position + firePoint + fireDirection);
	}

	private void Awake() {
		topdownActor = GetComponent<TopdownActorRenderingMetadata>();
	}

	private void Start() {
		if (topdownActor.animator) {
			topdownActor.animator.SetTransition(new List<FSMTransitionMetadata> {
				new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered), false),
				new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => true), true)
			});
		}
	}

	[ServerCallback]
	private void Update() {
		if (!NetworkServer.active) return;

		if (!isAttacking && !CombatManager.Instance.PeaceMode && fireTimer.Update(Time.deltaTime)) {
			RpcAttack();

			if (enableRandomInterval) {
				// Sets the timer's ratio to a random value between 0 and 0.2 instead of leaving it
				// where Update put it.
				fireTimer.Ratio = Random.Range(0, 0.2f);
			}
		}
	}

	[ClientRpc]
	public void RpcAttack() {
		// Without an animator isAttacking stays false, so only the timer paces the shots.
		if (isAttacking) {
			return;
		}

		if (topdownActor.animator) {
			isAttacking = true;
			attackAnimationTrigger.SetValue(true);
		} else {
			FireBulletAnimation();
		}

		if (fireBeginFxPrefab) SpriteFx.Pool.Spawn(fireBeginFxPrefab, fxPoint.position, null);
		if (startAttackSoundEvent) {
			startAttackSoundEvent.Play();
		}
	}

	public XElement Export() {
		XElement result = new XElement("fireTrap");
		// Only x and y are written, because the Vector3 converts to a Vector2; Import then
		// restores z as 0.
		result.Add(new XElement("firePoint", BratavexUtility.Vector2ToString(firePoint) ?? ""));
		result.Add(new XElement("fireDirection", BratavexUtility.Vector2ToString(fireDirection) ?? ""));
		return result;
	}

	public void Import(XElement element) {
		// Any missing element leaves the current value unchanged.
		XElement fireTrap = element.Element("fireTrap");
		if (fireTrap != null) {
			XElement xElement = fireTrap.Element("firePoint");
			if (xElement != null) firePoint = BratavexUtility.ParseToVector2(xElement.Value);
			XElement element2 = fireTrap.Element("fireDirection");
			if (element2 != null) fireDirection = BratavexUtility.ParseToVector2(element2.Value);
		}
	}

	public void FireBulletAnimation() {
		if (fireSoundEvent) {
			fireSoundEvent.Play();
		}

		if (fireFxPrefab) SpriteFx.Pool.Spawn(fireFxPrefab, fxPoint.position, null);

		if (base.isServer) {
			Vector3 bornPosition = transform.position + firePoint;
			Bullet bullet = Bullet.Pool.Spawn(bulletPrefab, bornPosition, false, EDamageFromType.Trap, null, damage, staggeringLevel,
				4, null, 0xffffffff, 0.1f, bornPosition, bornPosition + fireDirection);
			// The bullet is spawned with a null owner, which is why this flag is set.
			bullet.canAttackEvenIfOwnerIsNull = true;
		}
	}

	public void EndAttackAnimation() {
		// Only the server sends the end, so all clients clear isAttacking through the same RPC.
		if (base.isServer) {
			RpcEndAttack();
		}
	}

	[ClientRpc]
	private void RpcEndAttack() {
		isAttacking = false;
	}
}
