/*
 * Runs a networked prop that turns to face the nearest player in range, says a random line when a
 * player comes near after a cooldown, and can be decursed by a player's interaction. The
 * interaction sends a command to the server, which clears the synced cursed flag and drops
 * experience pickups once. The sync hook then plays a timed decurse sequence on each client.
 * RandomID seeds the per-instance changes to the cooldown and range when Start runs.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class MolePrisonerAsProp : NetworkBehaviour, IRandomID
{
	public int RandomID { get; private set; }
	public void SetRandomID(int id)
	{
		RandomID = id;
	}
	/// <summary>
	/// The nearest-player scan runs only when updateTimer fires, not every frame.
	/// </summary>
	[Header("Update")]
	public Timer		updateTimer			= new Timer(0.2f);
	public float		ignoreDistance			= 6f;

	[Header("Body")]
	public Transform	body;
	public Interactable	interactable;

	// Base
	private bool		closePlayer				= false;

	// Random Say
	[Header("Random Say")]
	public float		bubbleHeight		= 1.0f;
	public Timer		sayCoolDownTimer	= new Timer(10f);
	public LocalizedString[]	randomSayings		= new LocalizedString[0];
	private UI_SpeechBubble	currentSaying		= null;
	private bool		canSay				= false;
	// Cursed
	[Header("Cursed")]
	[SyncVar(hook = nameof(HandleCursedChanged))]
	public bool isCursed = true;
	public bool NetworkisCursed { get => isCursed; set => GeneratedSyncVarSetter(value, ref isCursed, 1uL, HandleCursedChanged); }
	public LocalizedString[]	removeCurseSayings		= new LocalizedString[0];
	public GameObject decurseFxPrefab;
	private bool isEXPAlreadyDropped = false;

	// Decurse Object
	public GameObject decurseObject;

	// Discourage
	[Header("Discourage")]
	public ElementalParticle	discourageParticle;

	private void Awake()
	{
		interactable.OnInteraction += OnInteraction;
		interactable.CheckInteractable += CheckInteractable;
	}
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(transform.position, ignoreDistance);
	}
	private void OnDestroy()
	{
		interactable.OnInteraction -= OnInteraction;
		interactable.CheckInteractable -= CheckInteractable;
		if(currentSaying)
		{
			currentSaying.Despawn();
			currentSaying = null;
		}
	}
	private void Start()
	{
		// Seeding from RandomID gives the same variation each time for the same ID. For example, a
		// 10s cooldown becomes between 6.5s and 10s, and a 6 range becomes between 3 and 6.
		System.Random random = new System.Random(RandomID);
		sayCoolDownTimer.Ratio			= 1f;
		sayCoolDownTimer.time			*= random.GetFloat(0.65f, 1f);
		ignoreDistance					*= random.GetFloat(0.5f, 1f);

		discourageParticle.SetMatrix(false, transform.position, new Vector2(1f, 1f));
	}
	private void LateUpdate()
	{
		if(updateTimer.Update(Time.deltaTime))
		{
			PlayerSpawner nearestPlayer = null;
			float minDistance = float.MaxValue;
			// Only players closer than ignoreDistance are kept, so nearestPlayer stays null when
			// no one is in range.
			foreach(PlayerSpawner player in PlayerSpawner.MultiplayerList)
			{
				if(player == null) continue;
				float distance = Vector3.Distance(transform.position, player.transform.position);
				if(distance < minDistance && distance < ignoreDistance)
				{
					minDistance = distance;
					nearestPlayer = player;
				}
			}
			// Enable near player
			if(nearestPlayer)
			{
				closePlayer = true;
				Vector3 direction = nearestPlayer.transform.position - transform.position;
				// A negative x scale mirrors the body when the player is to its left. Mathf.Sign
				// returns 1 for zero, so a player straight above or below counts as being on the
				// right.
				body.localScale = new Vector3(Mathf.Sign(direction.x), 1f, 1f);
			}
			else
			{
				closePlayer = false;
			}
		}

		sayCoolDownTimer.AddTimer(Time.deltaTime);
		// canSay is re-armed only after the cooldown has elapsed while no player is near. A player
		// standing by does not get repeated lines; they must leave and come back.
		if(sayCoolDownTimer.Check() && !canSay && !closePlayer)
		{
			canSay = true;
		}

		if(canSay && closePlayer && sayCoolDownTimer.Update(0f))
		{
			canSay = false;
			if(currentSaying)
			{
				currentSaying.Despawn();
				currentSaying = null;
			}
			// The old bubble is cleared either way, but a new line appears only while cursed.
			if(isCursed)
			{
				currentSaying = CreateSpeechBubble(randomSayings.GetRandom().ToString());
			}
		}
	}
	private bool CheckInteractable()
	{
		bool canInteract = true;
		if(GameCamera.Instance && GameCamera.Instance.Observer)
		{
			// Interaction is blocked while the observer's battle counter is above zero, and after
			// the curse is removed.
			canInteract = GameCamera.Instance.Observer.isInBattle <= 0;
		}
		return canInteract && isCursed;
	}
	public UI_SpeechBubble CreateSpeechBubble(string context)
	{
		UI_SpeechBubble bubble = UIManager.Pool.Spawn<UI_SpeechBubble>(transform.position);
		bubble.Initialize(bubbleHeight, "", context, 3f, true);
		bubble.speaker = this.transform;
		return bubble;
	}
	public void DestroySpeechBubble()
	{
		if(currentSaying)
		{
			currentSaying.Despawn();
			currentSaying = null;
		}
	}
	private void OnInteraction(GameObject actor)
	{
		if(actor.GetComponent<PlayerAvatar>())
		{
			// requiresAuthority = false lets any client send this to the server, whether or not it
			// owns the prop.
			CmdRemoveCurse();
		}
    }
	[Command(requiresAuthority = false)]
	private void CmdRemoveCurse()
	{
		// Setting through the property replicates the change and fires HandleCursedChanged.
		NetworkisCursed = false;
		DropEXP(2);
	}
	
	private void HandleCursedChanged(bool oldValue, bool newValue)
	{
		if(newValue)
		{
			discourageParticle.SetMatrix(false, transform.position, new Vector2(1f, 1f));
		}
		else
		{
			StartCoroutine(DecurseCoroutine());
		}
	}
	/// <summary>
	/// Clears the bubble and places the decurse object at once. After 1.5s it plays the effect and
	/// stops the particles, and after a further 0.85s (2.35s in all) it shows a removal line. That
	/// last bubble is not stored in currentSaying.
	/// </summary>
	private IEnumerator DecurseCoroutine()
	{
		DestroySpeechBubble();
		if(decurseObject)
		{
			Instantiate(decurseObject, transform.position, Quaternion.identity);
		}
		yield return new WaitForSeconds(1.5f);
		if(decurseFxPrefab)
		{
			SpriteFx fx = SpriteFx.Pool.Spawn(decurseFxPrefab, transform.position);
			fx.SetBodyYPos(0.5f);
		}
		discourageParticle.Stop();
		yield return new WaitForSeconds(0.85f);
		this.CreateSpeechBubble(removeCurseSayings.GetRandom().ToString());
	}
	[Server]
	private void DropEXP(int expCount)
	{
		// Several clients may send the command, but this server-side flag lets the drop happen
		// only for the first.
		if(isEXPAlreadyDropped)
		{
			return;
		}
		isEXPAlreadyDropped = true;
		
		GameObject prefab = Resources.Load<GameObject>("Exp");
		// Each connection gets expCount pickups worth 100 each. Every pickup targets that
		// connection's UnitAvatar and is owned by it when one exists, otherwise the target and
		// owner are null. For example, 3 connections with expCount 2 give 6 pickups.
		foreach (var player in NetworkServer.connections)
		{
			UnitAvatar target = null;
			if(player.Value.identity)
			{
				target = player.Value.identity.GetComponent<UnitAvatar>();
			}
			for(int i = 0; i < expCount; ++i)
			{
				// The spawn point has its z flattened to 0. A position of exactly zero is used as
				// it is, since its z is already 0.
				GameObject obj		= Instantiate(prefab, transform.position == Vector3.zero ? transform.position :  new Vector3(transform.position.x, transform.position.y, 0f), Quaternion.identity);
				Exp exp				= obj.GetComponent<Exp>();
				exp.target			= target;
				exp.amount			= 100;
				NetworkServer.Spawn(obj, target ? target.gameObject : null);
				exp.AddPhysicalForce(Random.insideUnitCircle * 3f, Random.Range(3.0f, 5.0f));
			}
		}
	}
}
