using UnityEngine;

public class BulletMoveModule_Revolution : BulletMoveModule
{
	public float speed;
	private float angle;

	public override int OnMove(RaycastHit2D[] hits)
	{
		angle += speed * Time.deltaTime;
		Vector3 dest = BratavexUtility.GetVector3FromAngle(angle);
		// Sits at unit distance from the owner, revolving as the angle advances.
		transform.position = Bullet.NetworkOwner.transform.position + dest;
		return 0;
	}

	public override void SetMotionData(Vector3 begin, Vector3 end)
	{
		base.SetMotionData(begin, end);
		angle = BratavexUtility.GetAngle(end, begin);
	}

	public override bool Weaved() => true;
}
