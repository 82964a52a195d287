/*
 * Great sword whose normal attack is charged by holding. OnNormalAttack starts the charge and a
 * looping effect. Update advances the charge timers while not attacking and, when the charge is
 * full, swaps the swords to their charged sprites with a sound and an effect. OnStopAttack ends
 * the charge and, if it was held long enough, triggers the charge-fire animation and sets the
 * damage multiplier that Fire passes to CreateAttack. EndAttackAnimation restores the default
 * sprites.
 */
using System.Collections.Generic;
using UnityEngine;

public class Weapon_GreatSword_Charging : Weapon_GreatSword
{
	public GameObject chargeCompleteFxPrefab;

	public GameObject chargingLoopFxPrefab;

	public FMODUnity.StudioEventEmitter chargeCompleteSoundEvent;

	[Header("Charging")]
	public Timer chargingTimer = new Timer(3f);

	/// <summary>
	/// Minimum hold of 0.25 seconds; releasing earlier fires nothing.
	/// </summary>
	private Timer minChargingTimer = new Timer(0.25f);

	private bool isCharging;

	private float chargedAttackRatio;

	private SpriteFx chargingFx;

	private static string ChargeRatioAnimationHashString = "ChargeRatio";

	/// <summary>
	/// Shared across all instances. A value of -1 marks it as not yet hashed, and Awake hashes it
	/// once.
	/// </summary>
	private static int ChargeRatioAnimationHash = -1;

	[Header("Twin Sword")]
	public List<SpriteRenderer> swordList = new List<SpriteRenderer>();

	public List<Sprite> swordChargedImageList = new List<Sprite>();

	private List<Sprite> swordDefaultImageList = new List<Sprite>();

	protected override void Awake()
	{
		base.Awake();
		if (ChargeRatioAnimationHash == -1)
		{
			ChargeRatioAnimationHash = Animator.StringToHash(ChargeRatioAnimationHashString);
		}
		// Stores each sword's starting sprite by index. swordChargedImageList must have at least
		// as many entries as swordList.
		for (int i = 0; i < swordList.Count; i++)
		{
			swordDefaultImageList.Add(swordList[i].sprite);
		}
	}

	protected override void Update()
	{
		base.Update();
		if (!isCharging || IsAttacking)
		{
			return;
		}
		minChargingTimer.AddTimer(Time.deltaTime);
		// The completion effects run on a frame where Check still reported the timer as not full
		// and Update on the timer returns true.
		if (!chargingTimer.Check() && chargingTimer.Update(Time.deltaTime))
		{
			ActivateChargedSwordImage();
			if ((bool)chargeCompleteSoundEvent)
			{
				chargeCompleteSoundEvent.Play();
			}
			SpriteFx spriteFx = SpriteFx.Pool.Spawn(chargeCompleteFxPrefab, base.Owner.transform.position + new Vector3(0f, -0.0001f));
			spriteFx.SetParent(base.Owner.transform);
			spriteFx.SetBodyYPos(Owner.UnitAvatar.TopdownActor.CenterYPos);
		}
	}

	protected override void OnNormalAttack()
	{
		_ = (basicAttackSpeedBonus + Owner.UnitAvatar.GetCustomStat(ECustomStat.AttackSpeed) + 100f) / 100f;
		isCharging = true;
		chargingTimer.Ratio = 0f;
		minChargingTimer.Ratio = 0f;
		Owner.animator.SetBool(AnimHashContainer.Instance.IsChargingHash, value: true);
		if ((bool)chargingFx)
		{
			chargingFx.Despawn();
			chargingFx = null;
		}
		// Any leftover loop effect is despawned first, so only one effect follows the avatar.
		chargingFx = SpriteFx.Pool.Spawn(chargingLoopFxPrefab, Avatar.transform.position + new Vector3(0f, -0.0001f));
		chargingFx.SetParent(Avatar.transform);
		chargingFx.SetBodyYPos(Avatar.TopdownActor.CenterYPos);
	}

	protected override void OnStopAttack()
	{
		base.OnStopAttack();
		isCharging = false;
		Owner.animator.SetBool(AnimHashContainer.Instance.IsChargingHash, value: false);
		if ((bool)chargingFx)
		{
			chargingFx.Despawn();
			chargingFx = null;
		}
		// A release before the minimum hold stops the charge without firing, and
		// chargedAttackRatio keeps its previous value.
		if (!minChargingTimer.Check())
		{
			return;
		}
		Owner.animator.SetFloat(ChargeRatioAnimationHash, chargingTimer.Ratio);
		Owner.animator.SetTrigger(AnimHashContainer.Instance.ChargeFireHash);
		// Maps a charge of 0 to 1 onto a damage multiplier of 0.3 to 1. Example: a ratio of 0.5
		// gives 0.3 + 0.7 · 0.5 = 0.65.
		chargedAttackRatio = Mathf.Lerp(0.3f, 1f, chargingTimer.Ratio);
	}

	public override void Fire(int fireId, Vector3 position, List<CombatBehaviour> sharedTarget, float attackDashScale)
	{
		CreateAttack(fireId, position, sharedTarget, attackDashScale, chargedAttackRatio);
	}

	public override void EndAttackAnimation()
	{
		base.EndAttackAnimation();
		InactivateChargedSwordImage();
	}

	public void ActivateChargedSwordImage()
	{
		for (int i = 0; i < swordList.Count; i++)
		{
			swordList[i].sprite = swordChargedImageList[i];
		}
	}

	public void InactivateChargedSwordImage()
	{
		for (int i = 0; i < swordList.Count; i++)
		{
			swordList[i].sprite = swordDefaultImageList[i];
		}
	}
}
