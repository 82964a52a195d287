/*
 * A configurable debuff that applies a list of stat changes, set in the add array, to its target.
 * InitializeInner creates one status entity per entry and binds it to the target, so it must run
 * before the status is applied or removed. Applying the status sets each value, scaled by
 * Amplified and the stack count, and removing it undoes that. DestroyInner unbinds the entities
 * and drops them.
 */
using System;

public class CharacterDebuff_StatusInstance : CharacterDebuff
{
	[Serializable]
	public class Status
	{
		[NonSerialized]
		public StatusInstance instance;

		public string id = "DEFENSE";

		public int value = -10;
	}

	public string id = "CUSTOM_";

	public int maxStackCount = 1;

	public Status[] add = new Status[0];

	public override bool DenySameID
	{
		get
		{
			return true;
		}
	}

	public override string ID
	{
		get
		{
			return id;
		}
	}

	public override int MaxStackCount
	{
		get
		{
			return maxStackCount;
		}
	}

	protected override void InitializeInner(UnitAvatar caster, UnitAvatar target, float amplified, float defaultDuration, float durationBonusPercent)
	{
		base.InitializeInner(caster, target, amplified, defaultDuration, durationBonusPercent);
		Status[] array = add;
		foreach (Status status in array)
		{
			// The created instance is stored back on the shared Status entry, so each entry holds
			// at most one live instance.
			status.instance = StatusDatabase.CreateStatusEntity(status.id, status.value);
			status.instance.SetTarget(target);
		}
	}

	protected override void DestroyInner()
	{
		base.DestroyInner();
		Status[] array = add;
		foreach (Status status in array)
		{
			status.instance.ClearTarget();
			status.instance = null;
		}
	}

	protected override void ApplyStatusInner()
	{
		base.ApplyStatusInner();
		Status[] array = add;
		foreach (Status status in array)
		{
			// The scaled value is truncated toward zero by the int cast. For example, -10 × 1.5 ×
			// 2 gives -30, and -10 × 1.25 × 1 gives -12.5, which becomes -12.
			status.instance.SetValue((int)((float)status.value * base.Amplified * CurrentStack));
			status.instance.ApplyStatus(false);
		}
	}

	protected override void RemoveStatusInner()
	{
		base.RemoveStatusInner();
		Status[] array = add;
		foreach (Status status in array)
		{
			status.instance.RemoveStatus();
		}
	}
}
