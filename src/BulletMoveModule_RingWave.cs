/*
 * Grows a ring collider outward each frame and reports what it overlaps; on clients the synced
 * scale also sets the particle ring's radius.
 */
using UnityEngine;

public class BulletMoveModule_RingWave : BulletMoveModule
{
	public ParticleSystem ringParticle = new ParticleSystem();
	public float ringMoveSpeed = 2f;
	private ParticleSystem.ShapeModule shape;
	private ParticleSystem.EmissionModule emission;
	private ContactFilter2D filter;
	public EdgeCollider2D ringCollider;
	[Mirror.SyncVar]
	public float moveScale = 1f;

	private void Awake()
	{
		filter = new ContactFilter2D { 
			useLayerMask = true, 
			layerMask = CombatManager.Topdown1FLayerMask, 
			useTriggers = false };

		shape = ringParticle.shape;
		emission = ringParticle.emission;
	}

	public override int OnMove(RaycastHit2D[] hits)
	{
		moveScale = moveScale + Time.deltaTime * ringMoveSpeed;
		ringCollider.transform.localScale = new Vector3(moveScale, moveScale, 1f);
		// A zero-distance cast reports current overlaps with non-trigger colliders on the topdown
		// 1F layer.
		return ringCollider.Cast(Vector2.zero, filter, hits, 0f, true);
	}

	public override void ClientMove()
	{
		base.ClientMove();

		shape.radius = moveScale;
		// The rate never falls below 1000: radius 2 gives max(750, 1000)=1000, and radius 4 gives
		// 1250.
		emission.rateOverTime = Mathf.Max(250 + shape.radius * 250, 1000);
	}

	public override bool Weaved() => true;
}
