/*
 * During the special attack, fires one extra fire projectile from a unit hit by a "FURY" swing, at
 * most once per 0.25 s. The weapon controller's special-attack hit event drives the spawn, and the
 * update loop re-enables it once the short cooldown elapses. Damage scales the avatar's FireDamage
 * stat by a level-based percentage.
 */
using Cysharp.Threading.Tasks;
using static Loc;
using UnityEngine;

public class Charm_FlamePlantRoot : Charm_StatusInstance
{
	[Header("Flame Plant Root")]
	public string damageId = "Charm_FlamePlantRoot";
	public GameObject bulletPrefab;
	public int[] fireDamageRatioByLevel = new int[]
	{
		50,
		100,
		160
	};
	/// <summary>
	/// Throttle between spawns. It ticks only after a spawn has cleared isAvailable.
	/// </summary>
	private Timer cooldownTimer = new Timer(0.25f);
	private bool isAvailable = true;
	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (!isAvailable && cooldownTimer.Update(Time.deltaTime))
		{
			isAvailable = true;
		}
	}

	public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string item;
		if (!showAllLevel)
		{
			item = fireDamageRatioByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			item = fireDamageRatioByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + fireDamageRatioByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
		}
		return new KeywordValue[]
		{
			new KeywordValue("FIREDAMAGE", item, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		this.WeaponController.OnSpecialAttack += CreateFlame;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		this.WeaponController.OnSpecialAttack -= CreateFlame;
	}

	private void CreateFlame(CombatBehaviour behaviour, DamageInstance instance, ProjectileBase projectile)
	{
		if (!(bool)NetworkAvatar || NetworkAvatar.IsDead)
		{
			return;
		}
		if (!isAvailable)
		{
			return;
		}
		// Hits from other swings neither spawn a projectile nor use up the cooldown.
		if (projectile.swingId == "FURY")
		{
			Debug.Log("FURY and Flame Plant Root");
			// The ratio is a percentage, e.g. 160 gives 1.6, so FireDamage 30 yields 48 damage.
			float num = (float)fireDamageRatioByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) / 100f;
			float value = NetworkAvatar.GetCustomStat(ECustomStat.FireDamage) * num;
			// The projectile starts at the hit unit's position and is given the avatar's position
			// and current aim point.
			Bullet.Pool.Spawn(bulletPrefab, (Vector2)behaviour.transform.position, isClient: true, EDamageFromType.None, damageId, value, 0, 0f, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(), NetworkAvatar.TopdownActor.CenterYPos, NetworkAvatar.transform.position, this.WeaponController.aimedPositionClientside, null, null, 0f, EDamageElementalType.Fire, sendReportToServer: true);
			isAvailable = false;
		}
	}
}
