/*
 * Green Gi charm: while enabled it listens to the avatar's evade event and, for each evade,
 * creates an attack just outside the avatar pointing at whatever caused the dodged damage. The
 * direction picks one of eight fire data entries by 45° sector, and damage is a flat base plus
 * physical damage scaled by a per-level percent; BuildKeywords shows the same numbers for
 * tooltips.
 */
using System;
using UnityEngine;

public class Charm_GreenGi : Charm_StatusInstance
{
	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string damageText;
		if (!showAllLevel)
		{
			// A single level shows that level's percent; showAllLevel shows the first and last
			// table entries joined by an arrow, such as 50→280.
			float percent = this.damagePercentByLevel.SafeRandomAccess(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp);
			damageText = percent.ToString("#.#");
		}
		else
		{
			float percent = this.damagePercentByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp);
			string minText = percent.ToString("#.#");
			string arrow = "→";
			percent = this.damagePercentByLevel.SafeRandomAccess(this.maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
			damageText = minText + arrow + percent.ToString();
		}
		// Without an avatar, or when its stats are ignored, DAMAGE falls back to the flat default
		// damage.
		bool showAvatarDamage = avatar && !ignoreAvatarStatus;
		Loc.KeywordValue[] result;
		if (showAvatarDamage)
		{
			float damage = this.defaultDamage + avatar.GetCustomStat(ECustomStat.PhysicalDamage) * (this.damagePercentByLevel.SafeRandomAccess(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp) / 100f);
			result = new Loc.KeywordValue[]
			{
				new Loc.KeywordValue("DEF_DMG", this.defaultDamage.ToString("#.#")),
				new Loc.KeywordValue("DMG", damageText, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
				new Loc.KeywordValue("DAMAGE", damage.ToString("#"), Charm_Basic.GetPositiveColor(virtualLevelOffset))
			};
		}
		else
		{
			result = new Loc.KeywordValue[]
			{
				new Loc.KeywordValue("DEF_DMG", this.defaultDamage.ToString("#.#")),
				new Loc.KeywordValue("DMG", damageText, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
				new Loc.KeywordValue("DAMAGE", this.defaultDamage.ToString("#"), Charm_Basic.GetPositiveColor(virtualLevelOffset))
			};
		}
		return result;
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.OnEvade += this.Avatar_OnEvade;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.OnEvade -= this.Avatar_OnEvade;
	}

	private void Avatar_OnEvade(DamageInstance damage)
	{
		bool noWeaponController = !this.WeaponController;
		if (!noWeaponController)
		{
			// The direction starts random and is replaced by the direction to the damage origin,
			// or failing that to the damage object.
			Vector2 direction = UnityEngine.Random.insideUnitCircle.normalized;
			bool hasOrigin = damage.origin != null;
			if (hasOrigin)
			{
				Vector3 toOrigin = damage.origin.transform.position - NetworkAvatar.transform.position;
				direction = toOrigin.normalized;
			}
			else
			{
				bool hasDamageObject = damage.damageObject != null;
				if (hasDamageObject)
				{
					direction = (damage.damageObject.transform.position - NetworkAvatar.transform.position).normalized;
				}
			}
			// Sectors are 45° wide around multiples of 45°; angles in (337.5, 22.5] keep index 0.
			// Example: a −30° direction becomes 330° and lands in sector 1, while 90° gives 6.
			int fireIndex = 0;
			float angle = BratavexUtility.GetAngle(direction);
			bool isNegative = angle < 0f;
			if (isNegative)
			{
				angle += 360f;
			}
			bool inSector7 = angle > 22.5f && angle <= 67.5f;
			if (inSector7)
			{
				fireIndex = 7;
			}
			bool inSector6 = angle > 67.5f && angle <= 112.5f;
			if (inSector6)
			{
				fireIndex = 6;
			}
			bool inSector5 = angle > 112.5f && angle <= 157.5f;
			if (inSector5)
			{
				fireIndex = 5;
			}
			bool inSector4 = angle > 157.5f && angle <= 202.5f;
			if (inSector4)
			{
				fireIndex = 4;
			}
			bool inSector3 = angle > 202.5f && angle <= 247.5f;
			if (inSector3)
			{
				fireIndex = 3;
			}
			bool inSector2 = angle > 247.5f && angle <= 292.5f;
			if (inSector2)
			{
				fireIndex = 2;
			}
			bool inSector1 = angle > 292.5f && angle <= 337.5f;
			if (inSector1)
			{
				fireIndex = 1;
			}
			// The attack starts attackCreateRadius units from the avatar along the direction, with
			// an aim point only 0.1 above it.
			Vector2 attackPosition = (Vector2)NetworkAvatar.transform.position + direction.normalized * this.attackCreateRadius;
			// With the defaults, 40 physical damage at level index 2 gives 10 + 40 × 1.4 = 66.
			float damageAmount = this.defaultDamage + NetworkAvatar.GetCustomStat(ECustomStat.PhysicalDamage) * (this.damagePercentByLevel.SafeRandomAccess(this.CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) / 100f);
			this.fireData[fireIndex].CreateAttack(EDamageFromType.None, damageAmount, this.damageId, true, NetworkAvatar, attackPosition, attackPosition + Vector2.up * 0.1f, 0f, null, null, 1f, null, false, 0f, 1f, 0);
		}
	}

	[Header("Green Gi")]
	public NewWeaponFireData[] fireData;

	[Header("Damage")]
	public string damageId = "Charm_GreenGi";

	public float defaultDamage = 10f;

	public float[] damagePercentByLevel = new float[]
	{
		50f,
		90f,
		140f,
		200f,
		280f
	};

	public float attackCreateRadius = 1f;
}
