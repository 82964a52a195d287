/*
 * Holds a pass direction for a one-way tile and draws it as a cyan editor arrow.
 */
using UnityEngine;

public class OnewayTile : MonoBehaviour
{
	public Vector2 passDir;

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		GizmosExtensions.DrawArrowRay(transform.position, passDir);
	}
}
