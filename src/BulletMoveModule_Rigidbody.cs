/*
 * Launches a bullet through TopdownRigidbody with a vertical gravity velocity and a ground
 * velocity, then lets the rigidbody carry it, slowing it once it lands.
 */
using UnityEngine;

public class BulletMoveModule_Rigidbody : BulletMoveModule
{
	public float maxSpeed = 10f;
	public float heightError;
	public float speedError;
	public float speedBonus;
	private Vector2 velocity = Vector2.zero;

	public override int OnMove(RaycastHit2D[] hits)
	{
		if (CanMove)
		{
			TopdownRigidbody.RequestMove(velocity * Time.deltaTime);

			if (TopdownRigidbody.IsGrounded)
			{
				// While grounded, friction removes 30 units per second of ground speed until it
				// stops.
				velocity = Vector3.MoveTowards(velocity, Vector3.zero, Time.deltaTime * 30);
			}
		}
		
		return 0;
	}

	public override void OnDamageApplied(Vector2 direction)
	{
		base.OnDamageApplied(direction);
	}

	public override void SetMotionData(Vector3 begin, Vector3 end)
	{
		base.SetMotionData(begin, end);
		CanMove = true;
		float currentHeightError = Random.Range(0, heightError);
		float currentSpeedError = 1f + Random.Range(0, speedError) + speedBonus;
		Vector3 distance = end - begin;
		// Past maxSpeed units the ground speed is capped and the lift grows instead; with maxSpeed
		// 10 and a 14-unit throw, the lift is 5+2 minus the height error.
		if (distance.magnitude > maxSpeed)
		{
			TopdownRigidbody.SetGravityVelocity(5 + (distance.magnitude - maxSpeed) / 2f - currentHeightError);
			velocity = maxSpeed * currentSpeedError * TopdownRigidbody.gravityScale * distance.normalized * 1.5f;
		}
		else
		{
			TopdownRigidbody.SetGravityVelocity(5f - currentHeightError);
			velocity = currentSpeedError * TopdownRigidbody.gravityScale * (end - begin) * 1.5f;
		}
	}

	public override bool Weaved() => true;
}
