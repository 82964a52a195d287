/*
 * Has two independent parts. The first turns attack speed into an all-damage bonus: one bonus
 * point per full level "unit" of attack speed, times statMultiplier, refreshed every 0.5 s by
 * removing and re-adding it. Example: attack speed 45 at index 1 (unit 20) gives (int)(45 / 20) =
 * 2, times 1 = +2. The second is a client-side wing visual, a separate object created in Start. It
 * is parented to the avatar's body while the effect is enabled, parked at (-999, 0) otherwise, and
 * reordered in front of or behind the body by shoulder facing. OnDestroy destroys that object.
 */
using System;
using UnityEngine;

public class Charm_Wings : Charm_StatusInstance
{
	private void Start()
	{
		// The wings start far off-screen until Update_Client attaches them.
		this.wingsObject = UnityEngine.Object.Instantiate<GameObject>(this.wingsPrefab, new Vector3(-999f, 0f), Quaternion.identity);
		this.wingsObjectRenderer = this.wingsObject.GetComponentInChildren<SpriteRenderer>();
	}

	private void OnDestroy()
	{
		if (this.wingsObject)
		{
			UnityEngine.Object.Destroy(this.wingsObject);
			this.wingsObject = null;
		}
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (showAllLevel)
		{
			text = this.attackSpeedUnitByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + this.attackSpeedUnitByLevel.SafeRandomAccess(base.maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		else
		{
			text = this.attackSpeedUnitByLevel.SafeRandomAccess(this.LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[]
		{
			new Loc.KeywordValue("UNIT", text, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
			new Loc.KeywordValue("ADD", this.statMultiplier.ToString())
		};
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// The stat is refreshed periodically to follow attack-speed changes; RemoveStat comes
		// first because AddStat returns early while added is true.
		this.statUpdateTimer += Time.deltaTime;
		if (this.statUpdateTimer > 0.5f)
		{
			this.statUpdateTimer = 0f;
			this.RemoveStat();
			this.AddStat();
		}
	}

	protected override void Update_Client()
	{
		base.Update_Client();
		UnitAvatar unitAvatar = base.NetworkAvatar;
		if (!base.IsEffectEnabled)
		{
			unitAvatar = null;
		}
		// The parent changes only when the target changes (an enabled avatar or null); without a
		// wings object nothing happens.
		if (this.attached != unitAvatar && this.wingsObject)
		{
			this.attached = unitAvatar;
			if (this.attached)
			{
				this.weapon = this.attached.GetComponent<WeaponControllerSimple>();
				// With worldPositionStays false, the local offset set next is relative to the
				// body.
				this.wingsObject.transform.SetParent(this.attached.TopdownActor.body, false);
				this.wingsObject.transform.localPosition = new Vector3(0f, this.localPosition);
			}
			else
			{
				this.weapon = null;
				this.wingsObject.transform.SetParent(null, false);
				this.wingsObject.transform.localPosition = new Vector3(-999f, 0f);
			}
		}
		if (this.weapon)
		{
			// When the shoulder is not in front, the wings sit at localPosition and draw behind
			// (order -1); otherwise they drop 0.125 and draw in front (order 1).
			if (!this.weapon.shoulder.IsFront)
			{
				this.wingsObject.transform.localPosition = new Vector3(0f, this.localPosition);
				this.wingsObjectRenderer.sortingOrder = -1;
				return;
			}
			this.wingsObject.transform.localPosition = new Vector3(0f, this.localPosition - 0.125f);
			this.wingsObjectRenderer.sortingOrder = 1;
		}
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		this.statUpdateTimer = 0f;
		this.AddStat();
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		this.RemoveStat();
	}

	private void RemoveStat()
	{
		// The added flag makes removal a no-op when nothing was added, and addedStatValue
		// subtracts exactly what was added even if attack speed has since changed.
		if (this.added)
		{
			try
			{
				NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, -this.addedStatValue);
				this.addedStatValue = 0;
			}
			catch (Exception ex)
			{
				Debug.LogError("Error in RemoveStat: " + ex.Message);
			}
			this.added = false;
		}
	}

	private void AddStat()
	{
		if (this.added)
		{
			return;
		}
		this.added = true;
		try
		{
			int customStat = NetworkAvatar.GetCustomStat(ECustomStat.AttackSpeed);
			// Attack speed of zero or below adds no bonus.
			if (customStat > 0)
			{
				this.addedStatValue = (int)((float)customStat / this.attackSpeedUnitByLevel.SafeRandomAccess(this.CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp)) * this.statMultiplier;
				NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, this.addedStatValue);
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Error in AddStat: " + ex.Message);
		}
	}

	public GameObject wingsPrefab;

	public GameObject wingsObject;

	public float localPosition = 0.375f;

	/// <summary>
	/// A smaller unit means fewer attack-speed points per bonus point.
	/// </summary>
	public float[] attackSpeedUnitByLevel = new float[]
	{
		30f,
		20f,
		10f
	};

	public int statMultiplier = 1;

	private SpriteRenderer wingsObjectRenderer;

	private UnitAvatar attached;

	private WeaponControllerSimple weapon;

	private float statUpdateTimer;

	private int addedStatValue;

	private bool added;
}
