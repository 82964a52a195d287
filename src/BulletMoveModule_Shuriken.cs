/*
 * Flings a bullet sideways away from its owner with collision off, then curves it toward the
 * target point. The sideways speed decays while the forward speed toward the target ramps up. When
 * the sideways part runs out, collision turns on and the bullet flies straight on in its last
 * direction. Each frame it sweeps a circle against tiles and returns the hit count.
 */
using UnityEngine;

public class BulletMoveModule_Shuriken : BulletMoveModule
{
	public float gravityScale = 0.1f;
	public float limitedHeightPos;
	public float defaultMoveSpeed = 15f;
	public float accelerateSpeed = 5f;
	private float moveSpeed = 15f;
	private float curMoveSpeed = 0f;
	private float curMoveSpeed2 = 0f;
	private Vector3 moveVelocity;
	private Vector3 targetPos = Vector3.zero;
	private bool onMoveroutine = true;
	private TopdownActorRenderingMetadata topdownActor;
	private float startAngle;

	public override void Initialize(Bullet bullet)
	{
		base.Initialize(bullet);
		topdownActor = GetComponent<TopdownActorRenderingMetadata>();
	}

	public override int OnMove(RaycastHit2D[] hits)
	{
		float height = topdownActor.YPos;

		if (height >= limitedHeightPos)
		{
			// While at or above limitedHeightPos, the height moves toward that limit at 25 ×
			// gravityScale units per second.
			height = Mathf.MoveTowards(height, limitedHeightPos, -(-25f * gravityScale * Time.deltaTime));
			topdownActor.body.localPosition = new Vector3(0, height, 0);
		}
		
		if (curMoveSpeed2 > 0f)
		{
			curMoveSpeed2 = Mathf.MoveTowards(curMoveSpeed2, 0f, accelerateSpeed * Time.deltaTime);
		}
		curMoveSpeed = Mathf.MoveTowards(curMoveSpeed, moveSpeed, accelerateSpeed * Time.deltaTime);
		
		if (onMoveroutine)
		{
			// With defaultMoveSpeed 15, the sideways speed starts at 3.75 and reaches zero after
			// 0.75 s at accelerateSpeed 5.
			if (curMoveSpeed2 <= Mathf.Epsilon)
			{
				Bullet.ActivateCollision();
				onMoveroutine = false;
			}
			Vector3 targetDir = (targetPos - transform.position).normalized;
			moveVelocity = targetDir * curMoveSpeed + BratavexUtility.GetVector3FromAngle(startAngle) * curMoveSpeed2;
		}
		else
		{
			// After steering ends, the direction is fixed and only the speed keeps changing.
			moveVelocity = moveVelocity.normalized * curMoveSpeed;
		}
		

		Vector3 v = moveVelocity * Bullet.speedScale * Time.deltaTime;
		var dir = v.normalized;
		var dist = v.magnitude;
		var count = Physics2D.CircleCastNonAlloc(Bullet.transform.position, 0.33f, dir, hits, dist, CombatManager.TileLayerMask);
		transform.position += moveVelocity * Bullet.speedScale * Time.deltaTime;
		return count;
	}

	public override void SetMotionData(Vector3 begin, Vector3 end)
	{
		base.SetMotionData(begin, end);
		Bullet.DeactivateCollision();
		targetPos = end;
		Vector3 center = Bullet.NetworkOwner.transform.position;
		onMoveroutine = true;
		moveSpeed = defaultMoveSpeed * Random.Range(0.8f, 1.2f);
		curMoveSpeed = 0f;
		curMoveSpeed2 = defaultMoveSpeed * 0.25f;
		startAngle = BratavexUtility.GetAngleFromVector((begin - center).normalized);
	}

	public override bool Weaved() => true;
}
