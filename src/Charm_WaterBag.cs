/*
 * Grants stacking max-MP on the server: each MP use with a positive amount, made while the
 * cooldown is ready, adds one stack up to the level cap and restarts a 5-second cooldown. The
 * stacks are applied as one MAX_MP status whose size is the stack count. UpdateStatus rebuilds
 * that status from scratch each time. The count is saved to the current run after each MP use and
 * loaded under a key built from the item instance ID. The HUD shows the stack count and a cooldown
 * fill.
 */
using Mirror;
using UnityEngine;

public class Charm_WaterBag : Charm_Basic
{
	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (showAllLevel)
		{
			text = this.mpStackByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("0.#") + "→" + this.mpStackByLevel.SafeRandomAccess(base.maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		else
		{
			text = this.mpStackByLevel.SafeRandomAccess(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("0.#");
		}
		return new Loc.KeywordValue[]
		{
			new Loc.KeywordValue("MP", text, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// The cooldown only advances on the server, where OnMpChangedServerside reads it.
		if (!base.isServer)
		{
			return;
		}
		if (!this.coolTime.Check())
		{
			this.coolTime.AddTimer(Time.deltaTime);
		}
		// The fill is 1 - Ratio: it is 1 right after a stack is gained (Ratio 0) and falls to 0 as
		// the cooldown completes.
		NetworkAvatar.SetEffectHUDFillAmount(this.GetCharmHUDID(), 1f - this.coolTime.Ratio);
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);
		this.coolTime.Ratio = 1f;
	}

	protected override void OnDisconnected()
	{
		base.OnDisconnected();
		// With the stack at 0, UpdateStatus only removes any existing status and applies nothing
		// new.
		this.currentStack = 0;
		this.UpdateStatus();
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.OnMpUsedServerside += this.OnMpChangedServerside;
		NetworkAvatar.SetEffectHUDValue(this.GetCharmHUDID(), this.currentStack.ToString());
		this.UpdateStatus();
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.OnMpUsedServerside -= this.OnMpChangedServerside;
		// Stacks survive a disable; OnEnabledEffect reapplies them through UpdateStatus.
		if (this.instance != null)
		{
			this.instance.RemoveStatus();
			this.instance.ClearTarget();
		}
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		this.UpdateStatus();
	}

	public override void SaveItemOnServer(ISaveData saveData)
	{
		base.SaveItemOnServer(saveData);
		// Putting the InstanceID in the key gives each water bag its own count; LoadItemOnServer
		// reads the same key and defaults to 0.
		saveData.SetInt(string.Format("CharmSaveData_WaterBag_{0}_Stack", this.Item.InstanceID), this.currentStack);
	}

	public override void LoadItemOnServer(ISaveData saveData)
	{
		base.LoadItemOnServer(saveData);
		this.currentStack = saveData.GetInt(string.Format("CharmSaveData_WaterBag_{0}_Stack", this.Item.InstanceID), 0);
	}

	private void OnMpChangedServerside(int value)
	{
		if (NetworkAvatar.IsDead)
		{
			return;
		}
		if (value <= 0)
		{
			return;
		}
		if (!this.coolTime.Check())
		{
			return;
		}
		int num = this.mpStackByLevel.SafeRandomAccess(this.CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
		// At the cap, no stack is added and the cooldown is not restarted, but the save and the
		// status still refresh.
		if (this.currentStack < num)
		{
			this.currentStack++;
			this.RpcCreateFx();
			NetworkAvatar.SetEffectHUDValue(this.GetCharmHUDID(), this.currentStack.ToString());
			NetworkAvatar.SetEffectHUDFlash(this.GetCharmHUDID());
			this.coolTime.Ratio = 0f;
		}
		this.SaveItemOnServer(SaveManager.CurrentRun);
		this.UpdateStatus();
	}

	private void UpdateStatus()
	{
		if (this.instance != null)
		{
			this.instance.RemoveStatus();
			this.instance.ClearTarget();
			this.instance = null;
		}
		if (this.currentStack <= 0)
		{
			return;
		}
		int num = this.mpStackByLevel.SafeRandomAccess(this.CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
		// The clamp matters when the level drops or a loaded count exceeds the cap: a stack of 22
		// at index 0 applies MAX_MP 10 and keeps 22 stored.
		int num2 = Mathf.Clamp(this.currentStack, 0, num);
		this.instance = StatusDatabase.CreateStatusEntity("MAX_MP", num2);
		this.instance.SetTarget(NetworkAvatar);
		this.instance.ApplyStatus(true);
	}

	[ClientRpc]
	private void RpcCreateFx()
	{
		if (this.fxPrefab)
		{
			// Spawns the effect at a random offset within 0.5 units of the avatar.
			SpriteFx.Pool.Spawn(this.fxPrefab, base.NetworkAvatar.transform.position + (Vector3)Random.insideUnitCircle * 0.5f, null);
		}
	}

	public int[] mpStackByLevel = new int[]
	{
		10,
		22,
		35
	};

	/// <summary>
	/// This is a 5-second cooldown between stack gains.
	/// </summary>
	public Timer coolTime = new Timer(5f, true, false);

	private int currentStack;

	public GameObject fxPrefab;

	private StatusInstance instance;
}
