/*
 * Lets callers choose which listed collider the Bullet on the same object uses as its attacking
 * collider; out-of-range indices are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletColliderChanger : MonoBehaviour
{
	public List<Collider2D> colliders = new List<Collider2D>();

	Bullet targetBullet;

	void Awake()
	{
		targetBullet = GetComponent<Bullet>();
	}

	public void ChangeCollider(int index)
	{
		if(index < 0 || index >= colliders.Count)
		{
			return;
		}

		targetBullet.attackingCollider = colliders[index];
	}
}
