/*
 * On cast, passes its elemental type to the magic hammer's onMagic callback, then despawns at
 * once.
 */
using UnityEngine;

public class ActiveSkill_HammerTrigger : ActiveSkill
{
	protected override void OnStartMagic()
	{
		base.OnStartMagic();
		QuestObject_MagicHammer.onMagic?.Invoke(this.type);
		Despawn();
	}

	public EDamageElementalType type;
}
