/*
 * Wraps a dungeon door that plays an opening animation when opened. It enables or disables its box
 * collider, refreshing A* pathfinding graphs over the collider's bounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonDoor : MonoBehaviour
{
	private BoxCollider2D Collider { get; set; }

	public Animator2D_SpriteRenderer animator;
	public SpriteRenderer spriteRenderer;

	private bool isOpened;

	private void Awake()
	{
		// Cached once here; both collider methods depend on it.
		Collider = GetComponent<BoxCollider2D>();
	}

	protected virtual void Start()
	{
		if (animator)
		{
			// The only transition is IDLE to OPEN, triggered when Open sets isOpened; it is
			// registered only when an animator is assigned.
			List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>()
			{
				new FSMTransitionMetadata("IDLE", "OPEN", new FSMTransitionCriteria(()=>isOpened)),
			};

			animator.SetTransition(transitions);
		}
	}

	public void Open()
	{
		isOpened = true;
	}

	public void Cloase()
	{
		isOpened = false;
	}

	public void TurnOffCollider()
	{
		// Graphs are refreshed before disabling here, but after enabling in TurnOnCollider.
		AstarPath.active.UpdateGraphs(Collider.bounds);
		Collider.enabled = false;
	}

	public void TurnOnCollider()
	{
		Collider.enabled = true;
		AstarPath.active.UpdateGraphs(Collider.bounds);
	}

	public void ChangeSortingLayer()
    {
		spriteRenderer.sortingLayerID = SortingLayer.NameToID("Ground");
		spriteRenderer.sortingOrder = 3;
	}

	public void Destroy()
    {
		Destroy(gameObject);
    }
}
