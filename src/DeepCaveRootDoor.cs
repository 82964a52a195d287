/*
 * Runs a networked cave door that, when a player interacts, either opens for the whole group or
 * sends only that player to the target stage. Opening sets the synced isStartMoving flag, directly
 * on the server or through a command from a client. That flag drives the animator's IDLE to OPEN
 * transition and turns off further interaction. Animator events on the door play flashes, camera
 * shakes and sounds. Only the server advances the timers and asks avatars to change stage.
 */
using FMODUnity;
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class DeepCaveRootDoor : NetworkBehaviour
{
	[Header("Animation")]
	public Animator2D_Basic rootDoorAnimator;
	[SyncVar]
	public bool isStartMoving;
	public StudioEventEmitter sealDispelSoundEvent;
	public StudioEventEmitter rootTransformSoundEvent;
	public StudioEventEmitter rootDestroySoundEvent;
	public StudioEventEmitter doorBeginOpenSoundEvent;
	public StudioEventEmitter doorEndOpenSoundEvent;

	[Header("Interactable")]
	public Interactable interactable;

	[Header("Move")]
	public string targetStageName = "DeepCave_Dark";
	/// <summary>
	/// Wait between the start of opening and the stage move; it is advanced only on the server
	/// while isStartMoving is set.
	/// </summary>
	public Timer delayMoveTimer = new Timer(4, false, false);
	public Timer retryTimer = new Timer(1);
	/// <summary>
	/// Radius in world units that every player avatar must be within for a group opening;
	/// OnDrawGizmos draws it as a red sphere.
	/// </summary>
	public float moveTogetherDistance = 10;

	public LocalizedString interactionText_DoorOpened = new LocalizedString("Interaction_Enter");

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, moveTogetherDistance);
	}

	private void Awake()
	{
		// Subscribed here and removed in OnDestroy, so the interactable stops calling into this
		// door once it is destroyed.
		interactable.OnInteraction += HandleInteraction;
		interactable.CheckInteractable += CheckInteractable;
	}

	private void Start()
	{
		// Because isStartMoving is a SyncVar, clients' animators also leave IDLE for OPEN when the
		// server sets it.
		List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>()
		{
			new FSMTransitionMetadata("IDLE", "OPEN", new FSMTransitionCriteria(()=>isStartMoving)),
		};

		rootDoorAnimator.SetTransition(transitions);
	}

	private void OnDestroy()
	{
		interactable.OnInteraction -= HandleInteraction;
		interactable.CheckInteractable -= CheckInteractable;
	}

	private bool CheckInteractable()
	{
		return !isStartMoving;
	}

	/// <summary>
	/// Tracks whether the retry timer has already cleared the flag once, so the next start goes
	/// through the delay branch.
	/// </summary>
	private bool retry = false;
	private void Update()
	{
		if (isServer)
		{
			if (isStartMoving)
			{
				// After the delay timer has finished and no retry is pending, the retry timer
				// runs; when it fires, the flag is cleared and the door becomes interactable
				// again.
				if (delayMoveTimer.Check() && !retry)
				{
					if (retryTimer.Update(Time.deltaTime))
					{
						isStartMoving = false;
						retry = true;
					}
				}
				else
				{
					if (delayMoveTimer.Update(Time.deltaTime))
					{
						retry = false;

						// Only avatars whose isOwned is true on this server instance are asked to
						// move to targetStageName.
						foreach (var conn in NetworkServer.connections)
						{
							var avatar = conn.Value.identity.GetComponent<PlayerAvatar>();
							if (avatar.isOwned)
							{
								avatar.RequestMoveStage(targetStageName);
							}
						}
					}
				}
			}
		}
	}

	private void HandleInteraction(GameObject actor)
	{
		if (isStartMoving)
			return;

		if (actor.TryGetComponent(out PlayerAvatar avatar))
		{
			int count = 0;
			// Example: with three avatars at 4, 8 and 12 units and a radius of 10, count is 2,
			// which is less than 3, so only the actor moves.
			var pAvatars = FindObjectsOfType<PlayerAvatar>();
			foreach (var pAvatar in pAvatars)
			{
				var diff = transform.position - pAvatar.transform.position;
				if (diff.magnitude <= moveTogetherDistance)
					count++;
			}

			// The count includes every player avatar, so one player out of range is enough to block
			// the group opening.
			if (count >= pAvatars.Length)
			{
				if (isServer)
				{
					isStartMoving = true;
				}
				else
				{
					// A client cannot write the SyncVar, so it asks the server through a command
					// that needs no authority.
					CmdStartMoving();
				}
			}
			else
				avatar.RequestMoveStage(targetStageName);
		}
	}

	[Command(requiresAuthority = false)]
	void CmdStartMoving()
	{
		isStartMoving = true;
	}

	[AnimatorEvent]
	public void DispelSeal()
	{
		// Called from the animator at points in the opening animation, like the other
		// AnimatorEvent methods below.
		UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1, 1, 1, 0.2f), 0.2f);
		if (sealDispelSoundEvent)
			sealDispelSoundEvent.Play();
	}

	[AnimatorEvent]
	public void TransformToStoneRoot()
	{
		if (rootTransformSoundEvent)
			rootTransformSoundEvent.Play();
	}

	[AnimatorEvent]
	public void DestroyRoot()
	{
		UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1, 1, 1, 0.5f), 0.5f);
		GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.up * 3, 0.5f, 1);
		if (rootDestroySoundEvent)
			rootDestroySoundEvent.Play();
	}
	[AnimatorEvent]
	public void BeginOpenDoor()
	{
		// From this point the interaction prompt shows the enter text instead of the default
		// description.
		interactable.interactionDescription = interactionText_DoorOpened;
		if (doorBeginOpenSoundEvent)
			doorBeginOpenSoundEvent.Play();
	}
	[AnimatorEvent]
	public void EndOpenDoor()
	{
		GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector2.right * 0.8f, 1f, 1);
		if (doorEndOpenSoundEvent)
			doorEndOpenSoundEvent.Play();
	}
}
