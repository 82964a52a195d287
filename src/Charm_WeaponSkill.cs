/*
 * Turns a WeaponSkillEntity into a charm. While enabled, it equips the skill on the avatar's
 * WeaponSkillController, and on disable it unequips the returned handle. OnConnected must run
 * before enabling, because it caches that controller. GetSkillSubActionObject instantiates the
 * skill prefab under the avatar with the current level index. Cost and cooldown come from the
 * entity plus adjustable extras.
 */
using UnityEngine;

public class Charm_WeaponSkill : Charm_Basic
{
	public int AdditionalCost { get; set; }

	public float AdditionalCoolTime { get; set; }

	public int CurrentCost
	{
		get
		{
			return this.skill.cost + this.skill.cost * (this.AdditionalCost / 100);
		}
	}

	public float CurrentCoolDownTime
	{
		get
		{
			// Example: a base cooldown of 8 with AdditionalCoolTime 2 gives 10.
			return this.skill.cooldownTime + this.AdditionalCoolTime;
		}
	}

	public override WeaponSkillEntity ContainsWeaponSkill
	{
		get
		{
			return this.skill;
		}
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);
		this.skillController = base.NetworkAvatar.GetComponent<WeaponSkillController>();
	}

	protected override void OnDisconnected()
	{
		base.OnDisconnected();
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		// LV shows the raw level passed in, not an index; SKILLNAME wraps the name in gray
		// rich-text tags.
		return new Loc.KeywordValue[]
		{
			new Loc.KeywordValue("LV", level.ToString(), Charm_Basic.GetPositiveColor(virtualLevelOffset)),
			new Loc.KeywordValue("SKILLNAME", "<color=#" + ColorUtility.ToHtmlStringRGBA(Color.gray) + ">" + this.skill.Name + "</color>")
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		// The returned handle is kept so OnDisabledEffect unequips exactly that one; null leaves
		// nothing to undo.
		this.equipped = this.skillController.EquipSkill(this, this.Item);
		Debug.Log(this.equipped);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if (this.equipped != null)
		{
			this.skillController.UnequipSkill(this.equipped);
		}
	}

	public WeaponSkillSubAction GetSkillSubActionObject()
	{
		// Returns null while disabled; otherwise each call creates a new object parented to the
		// avatar.
		if (!base.IsEffectEnabled)
		{
			return null;
		}
		WeaponSkillSubAction component = Object.Instantiate<GameObject>(this.skill.skillPrefab, base.NetworkAvatar.transform).GetComponent<WeaponSkillSubAction>();
		component.SetLevel(this.CurrentLevelToIdx());
		return component;
	}

	public EWeaponType GetWeaponType()
	{
		return this.skill.weaponType;
	}

	public override int GetSubIconCount()
	{
		return 1;
	}

	public override Sprite GetSubIconImage(ItemPosition pos, bool isInstance, int index)
	{
		// There is one sub-icon, and it is always the skill's icon whatever the index.
		return this.ContainsWeaponSkill.icon;
	}

	public override Vector2 GetSubIconImageOffset(int index)
	{
		return new Vector2(0f, 0f);
	}

	public WeaponSkillEntity skill;

	private WeaponSkillController skillController;

	private EquippedWeaponSkillInstance equipped;

	[Header("Icons")]
	public Sprite bookSprite;
}
