/*
 * Places a freeze effect over an actor every frame. Once Destroy is called, it shakes the effect
 * and removes it after 0.15 s, releasing the attached fragments. Until SetDefaultOffset supplies
 * the actor, the effect sits far off-screen at x = -1000.
 */
using FMODUnity;
using UnityEngine;

public class FreezeFx : MonoBehaviour
{
	public Unit_LibraryLivingStatue_Fragment[] fragments = new Unit_LibraryLivingStatue_Fragment[0];

	public StudioEventEmitter freezeSound;

	private bool isDestroyed;

	private Timer timer = new Timer(0.016f);

	private Vector2 defaultOffset = Vector2.zero;

	private Vector2 shakeOffset = Vector2.zero;

	private TopdownActorRenderingMetadata actor;

	private void LateUpdate()
	{
		Vector2 vector = new Vector2(-1000f, 0f);
		if ((bool)actor)
		{
			vector = actor.transform.position;
			defaultOffset = new Vector2(0f, actor.CenterYPos);
		}
		if (isDestroyed && timer.Update(Time.deltaTime))
		{
			// The shake offset changes only when the timer reports a tick, so the jitter keeps its
			// own pace instead of updating every frame.
			shakeOffset = Random.insideUnitCircle.normalized * 0.125f;
		}
		base.transform.localPosition = vector + defaultOffset + shakeOffset;
	}

	private void OnDestroy()
	{
		if (fragments.Length == 0)
		{
			return;
		}
		Unit_LibraryLivingStatue_Fragment[] array = fragments;
		foreach (Unit_LibraryLivingStatue_Fragment unit_LibraryLivingStatue_Fragment in array)
		{
			// Each fragment is unparented before it is activated, so it outlives this object's
			// destruction.
			unit_LibraryLivingStatue_Fragment.transform.SetParent(null);
			unit_LibraryLivingStatue_Fragment.gameObject.SetActive(value: true);
		}
	}

	public void SetDefaultOffset(TopdownActorRenderingMetadata actor)
	{
		this.actor = actor;
	}

	public void Destroy()
	{
		// This guard keeps repeated calls from scheduling the destruction again or replaying the
		// sound.
		if (!isDestroyed)
		{
			isDestroyed = true;
			Object.Destroy(base.gameObject, 0.15f);
			if ((bool)freezeSound)
			{
				freezeSound.Play();
			}
		}
	}
}
