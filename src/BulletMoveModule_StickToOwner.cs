/*
 * Keeps the bullet on its owner's position every frame, in LateUpdate.
 */
using UnityEngine;

public class BulletMoveModule_StickToOwner : BulletMoveModule
{
	private void LateUpdate()
	{
		transform.position = Bullet.NetworkOwner.transform.position;
	}

	public override bool Weaved() => true;
}
