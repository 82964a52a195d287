/*
 * A key pickup whose sprite drops onto the ground on clients. AcquireKey forwards a player's
 * pickup to the server command. That command broadcasts an RPC, which hides the key, plays effects
 * and disables interaction on every client, and then starts a cutscene for the picking player.
 */
using FMOD.Studio;
using FMODUnity;
using Mirror;
using UnityEngine;

public class JailKey : NetworkBehaviour
{
	public GameObject acquireFxPrefab;

	public NetworkCutScenePlayer cutScenePlayer;

	public TopdownActorRenderingMetadata topdownActor;

	public StudioEventEmitter acquireSoundEvent;

	public Interactable interactable;

	/// <summary>
	/// Starts as an upward speed, so the body first rises: it climbs for about 0.48 s (12 / 25)
	/// before falling.
	/// </summary>
	private float gravityVelocity = 12f;

	private void Update()
	{
		// Only clients animate the drop, and only while the body renderer is enabled.
		if (!base.isClient || !topdownActor.bodyRenderer.enabled)
		{
			return;
		}
		float num = topdownActor.body.localPosition.y;
		gravityVelocity += -25f * Time.deltaTime;
		num += gravityVelocity * Time.deltaTime;
		// Landing clamps the height to 0 and zeroes the speed, so later frames stay on the ground.
		if (num <= 0f)
		{
			gravityVelocity = 0f;
			num = 0f;
		}
		topdownActor.body.localPosition = new Vector3(0f, num, 0f);
	}

	public void AcquireKey(GameObject actor)
	{
		if (actor.TryGetComponent<PlayerAvatar>(out var _))
		{
			CmdAcquireKey(actor);
		}
	}

	[Command(requiresAuthority = false)]
	private void CmdAcquireKey(GameObject actor)
	{
		RpcAcquireKey(actor.transform.position);
		cutScenePlayer.PlayCutSceneAnyClient(actor);
	}

	[ClientRpc]
	private void RpcAcquireKey(Vector3 position)
	{
		if (acquireFxPrefab)
		{
			SpriteFx.Pool.Spawn(acquireFxPrefab, position, null).SetBodyYPos(topdownActor.CenterYPos);
		}
		// Hides the body, shadow and interaction on each client, while this object itself stays in
		// place.
		topdownActor.bodyRenderer.gameObject.SetActive(false);
		if (topdownActor.Shadow)
		{
			topdownActor.Shadow.gameObject.SetActive(false);
		}
		if (interactable)
		{
			interactable.enabled = false;
		}
		if (acquireSoundEvent)
		{
			acquireSoundEvent.Play();
		}
	}
}
