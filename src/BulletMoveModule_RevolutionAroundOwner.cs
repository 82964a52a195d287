/*
 * Circles a bullet around its owner on an ellipse, advancing the angle at speed per second.
 */
using UnityEngine;

public class BulletMoveModule_RevolutionAroundOwner : BulletMoveModule
{
	[Header("Movement")]
	public float radius = 2f;
	public float speed = 200f;
	private float angle;

	public override int OnMove(RaycastHit2D[] hits)
	{
		Vector3 dest = BratavexUtility.GetVector3FromAngle(angle);
		// Scaling y by 0.66 flattens the orbit; a radius of 2 spans ±2 across and ±1.32
		// vertically.
		dest.y *= 0.66f;
		transform.position = Bullet.NetworkOwner.transform.position + dest * radius;
		angle += Time.deltaTime * speed;
		return 0;
	}

	public override void SetMotionData(Vector3 begin, Vector3 end)
	{
		base.SetMotionData(begin, end);
		transform.position = begin;
		angle = BratavexUtility.GetAngle(end, begin);
	}

	public override bool Weaved() => true;
}
