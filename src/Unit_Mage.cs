/*
 * A spell-casting monster. When the server starts it, its flat attack value is added as a bonus to
 * physical, fire, ice and lightning damage, and defaultMagicHaste becomes its cooldown recovery
 * speed. Its animations only switch between IDLE and MOVE, depending on whether movement by input
 * is allowed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Unit_Mage : UnitAvatar
{
	SkillController skillController;

	public int defaultMagicHaste;

	protected override void Awake()
	{
		base.Awake();

		skillController = GetComponent<SkillController>();
	}

	public override void OnStartServer()
	{
		base.OnStartServer();

		AddCustomStat(ECustomStat.PhysicalDamage, attack);
		AddCustomStat(ECustomStat.FireDamage, attack);
		AddCustomStat(ECustomStat.IceDamage, attack);
		AddCustomStat(ECustomStat.LightningDamage, attack);
		AddCustomStat(ECustomStat.CooldownRecoverySpeed, defaultMagicHaste);
	}

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> transList = base.SetAnimationTransition();

		transList.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; })));
		transList.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput == false; })));

		return transList;
	}
}
