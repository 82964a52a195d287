/*
 * Lets a player trade a share of max HP for a charm reward while a nearby vampire bat owner is
 * alive and out of battle. Update searches for that owner and locks the device once it dies.
 * OnInteract checks HP, fades the screen, deducts HP and starts a coroutine that shows the loss
 * and then spawns the reward, directly on the server or through a command from a client. The
 * isOpen flag drives the animator's open and close states.
 */
using FMOD.Studio;
using FMODUnity;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IronMaiden : NetworkBehaviour, IRandomID
{
	public StudioEventEmitter createRewardSoundEvent;

	public Animator2D_SpriteRenderer animator;

	public Interactable interactable;

	public LocalizedString notEnoughHpMessageString = new LocalizedString();

	public LocalizedString noOwnerMessageString = new LocalizedString();

	/// <summary>
	/// Percent of MaxHp taken per use; it is also substituted into the interaction text as HPCOST.
	/// </summary>
	public int hpCost = 33;

	[Header("Reward")]
	public string sephiritePrefabName = "Sephirite_Charm";

	/// <summary>
	/// Offset from this object where the reward spawns; OnDrawGizmos draws it as a red sphere.
	/// </summary>
	public Vector3 rewardPosition = new Vector3(0f, -2f);

	[Header("Owner Vampier")]
	public Timer searchOwnerTimer = new Timer(1f);

	/// <summary>
	/// Set by a successful interaction or by the owner's death; it blocks interaction and stops
	/// Update.
	/// </summary>
	private bool used;

	private bool isOpen;

	public Unit_VampireBat ownerVampireBat;

	/// <summary>
	/// Owners already rewarded, so repeated server commands for the same player spawn nothing more.
	/// </summary>
	private readonly HashSet<PlayerAvatar> rewardedOwners = new HashSet<PlayerAvatar>();

	public int RandomID { get; set; }

	private void Awake()
	{
		interactable.OnInteraction += OnInteract;
		interactable.InteractionString += GetInteractionString;
		interactable.CheckInteractable += OnCheckInteractable;
	}

	private bool OnCheckInteractable()
	{
		return !used;
	}

	private void Start()
	{
		// isOpen moves IDLE to OPEN and OPEN to CLOSE; CLOSE returns to IDLE unconditionally.
		animator.SetTransition(new List<FSMTransitionMetadata>
		{
			new FSMTransitionMetadata("IDLE", "OPEN", new FSMTransitionCriteria(() => isOpen)),
			new FSMTransitionMetadata("OPEN", "CLOSE", new FSMTransitionCriteria(() => !isOpen)),
			new FSMTransitionMetadata("CLOSE", "IDLE", new FSMTransitionCriteria(() => true), leaveTrigger: true)
		});
	}

	private void Update()
	{
		if (used)
		{
			return;
		}
		// Until an owner is found, each timer tick scans all creatures and takes the first vampire
		// bat within 8 units.
		if (!ownerVampireBat)
		{
			if (searchOwnerTimer.Update(Time.deltaTime))
			{
				foreach (UnitAvatar allCreature in CombatManager.Instance.AllCreatures)
				{
					if (allCreature is Unit_VampireBat unit_VampireBat && Vector3.Distance(base.transform.position, unit_VampireBat.transform.position) < 8f)
					{
						ownerVampireBat = unit_VampireBat;
						break;
					}
				}
			}
		}
		else if (searchOwnerTimer.Update(Time.deltaTime) && ownerVampireBat.IsDead)
		{
			// Once an owner exists, timer ticks check whether it has died, and a dead owner uses
			// up the device for good.
			used = true;
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(base.transform.position + rewardPosition, 0.5f);
	}

	private void OnDestroy()
	{
		interactable.OnInteraction -= OnInteract;
		interactable.InteractionString -= GetInteractionString;
		interactable.CheckInteractable -= OnCheckInteractable;
	}

	public void OnInteract(GameObject player)
	{
		if (!used)
		{
			if (!ownerVampireBat)
			{
				return;
			}
			// A bat that is in battle or dead shows the no-owner message instead of charging HP.
			if (ownerVampireBat.IsInBattle || ownerVampireBat.IsDead)
			{
				UIManager.Instance.GetElement<UI_SystemMessage>().Open(noOwnerMessageString.ToString(), 2.5f);
			}
			else if (player.TryGetComponent<PlayerAvatar>(out var component) && !component.IsInBattle)
			{
				// HP must be strictly above the cost: with MaxHp 120 and hpCost 33 the cost is
				// 39.6, so 39.6 HP or less is refused.
				if (component.hp <= component.MaxHp * ((float)hpCost / 100f))
				{
					UIManager.Instance.GetElement<UI_SystemMessage>().Open(notEnoughHpMessageString.ToString(), 2.5f);
					return;
				}
				// Marked used before the fade starts, so a second interaction during the fade is
				// rejected.
				used = true;
				isOpen = true;
				ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, delegate
				{
					// HP is deducted inside the fade callback; the cost is truncated to an int
					// only for the shown number, so 39.6 displays as 39.
					float num2 = component.MaxHp * ((float)hpCost / 100f);
					component.SetHp(component.hp - num2);
					StartCoroutine(IronMaidenCoroutine(component, (int)num2));
					// Counts uses in the current save.
					SaveManager.Current.SetInt("Used_IronMaiden", SaveManager.Current.GetInt("Used_IronMaiden") + 1);
					isOpen = false;
				});
			}
		}
	}

	[Command(requiresAuthority = false)]
	public void CmdCreateReward(PlayerAvatar owner)
	{
		if (owner == null || rewardedOwners.Contains(owner))
		{
			return;
		}
		LocalCreateReward(owner);
	}

	public void LocalCreateReward(PlayerAvatar owner)
	{
		// The owner is recorded even if the prefab fails to load, so that player gets no second
		// attempt.
		rewardedOwners.Add(owner);
		int randomID = owner.RandomID;
		GameObject original = Resources.Load<GameObject>("Sephirite/" + sephiritePrefabName);
		if (original)
		{
			GameObject obj = Object.Instantiate(original, base.transform.position + rewardPosition, Quaternion.identity);
			Sephirite component = obj.GetComponent<Sephirite>();
			// Seeds the charm with the sum of this device's and the owner's RandomID.
			component.Initialize(RandomID + randomID);
			// Mirror gives the owner's connection authority over the spawned charm.
			NetworkServer.Spawn(obj, owner.gameObject);
		}
		if (createRewardSoundEvent != null)
		{
			createRewardSoundEvent.Play();
		}
	}

	private IEnumerator IronMaidenCoroutine(PlayerAvatar targetAvatar, int value)
	{
		yield return new WaitForSeconds(0.25f);
		UI_DamageParticle obj = UIManager.Pool.Spawn<UI_DamageParticle>(targetAvatar.transform.position + new Vector3(1f, 0.5f));
		obj.SetDamage($"<sprite=\"Keyword\" name=HP>-{value}", Color.red);
		yield return new WaitForSeconds(1f);
		// After a 0.25 s delay, the damage number and a 1 s pause, a server-side avatar spawns the
		// reward directly; otherwise the command asks the server.
		if (targetAvatar.isServer)
		{
			LocalCreateReward(targetAvatar);
		}
		else
		{
			CmdCreateReward(targetAvatar);
		}
	}

	private string GetInteractionString()
	{
		// Substitutes the HP cost into the HPCOST placeholder of the interaction description.
		return Loc.Convert(interactable.interactionDescription.ToString(), "HPCOST", hpCost.ToString(), true);
	}

	public void SetRandomID(int id)
	{
		RandomID = id;
	}
}
