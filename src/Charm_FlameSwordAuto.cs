/*
 * Slowly refills the FLAMESWORD combo's swords. While that combo is enabled and not full, elapsed
 * time builds up, and one sword is added each time a level-based interval is reached. On clients
 * the charm object also trails the avatar every frame.
 */
using Cysharp.Threading.Tasks;
using static Loc;
using UnityEngine;

public class Charm_FlameSwordAuto : Charm_StatusInstance
{
	public float[] restoreFlameSwordTimeByLevel = new float[]
	{
		7f,
		6f,
		5f,
		4f,
		3f
	};
	private float restoreTimer;
	private void LateUpdate()
	{
		if (base.isClient)
		{
			if ((bool)NetworkAvatar)
			{
				// The object follows a point 0.125 units above the avatar.
				Vector3 vector = NetworkAvatar.transform.position + new Vector3(0f, 0.125f);
				Vector3 vector2 = vector - base.transform.position;
				// A gap over 10 units (squared 100) snaps into place. Smaller gaps close by 20 *
				// deltaTime of the distance per frame, which eases in.
				if (vector2.sqrMagnitude > 100f)
				{
					base.transform.position = vector;
				}
				else
				{
					base.transform.position += vector2 * 20f * Time.deltaTime;
				}
			}
			else
			{
				// With no avatar, the object is parked far away.
				base.transform.position = new Vector3(-3000f, 0f, 0f);
			}
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (!NetworkAvatar || NetworkAvatar.IsDead || !NetworkAvatar.Inventory)
		{
			return;
		}
		ComboEffectBase comboEffectBase = NetworkAvatar.Inventory.FindComboEffect("FLAMESWORD");
		if ((bool)comboEffectBase && comboEffectBase is ComboEffect_FlameSword comboEffect_FlameSword && comboEffect_FlameSword.isFlameSwordEnabled && !comboEffect_FlameSword.IsMax())
		{
			restoreTimer += Time.deltaTime;
			// The interval comes from the level, e.g. level index 2 adds a sword every 5 s.
			if (restoreTimer >= restoreFlameSwordTimeByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp))
			{
				restoreTimer = 0f;
				comboEffect_FlameSword.AddSword(1);
			}
		}
	}

	public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string item;
		if (!showAllLevel)
		{
			// "#.#" drops a zero fraction, so 5 shows as "5" and 4.5 as "4.5".
			item = restoreFlameSwordTimeByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("#.#");
		}
		else
		{
			item = restoreFlameSwordTimeByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("#.#") + "→" + restoreFlameSwordTimeByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString("#.#");
		}
		return new KeywordValue[]
		{
			new KeywordValue("TIME", item, GetPositiveColor(virtualLevelOffset))
		};
	}
}
