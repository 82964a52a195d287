using System;
using System.Collections.Generic;
using Steamworks;
using Mirror;
using UnityEngine;

public class ComboEffect_Debuff : ComboEffectBase
{
    /// <summary>
    /// Builds the keyword table for the effect description, e.g. TIME formats 2f as "2" and 1.5f as
    /// "1.5", VALUE turns 100 into "100%", and ELEMENTAL with Fire becomes
    /// "&lt;tag=Elemental_Fire&gt;".
    /// </summary>
    public override Loc.KeywordValue[] BuildDefaultEffectKeyword()
    {
        Loc.KeywordValue[] keywords = new Loc.KeywordValue[] {
            new Loc.KeywordValue("EFFECTNAME", debuffActivateEffectNameString.ToString()),
            new Loc.KeywordValue("TIME", debuffActivateCooldownTime.ToString("0.#")),
            new Loc.KeywordValue("VALUE", $"{debuffHastePercent}%"),
            new Loc.KeywordValue("ELEMENTAL", $"<tag=Elemental_{damageElementalTargetType}>"),
            new Loc.KeywordValue("DEBUFF", $"<tag={debuffName}>"),
        };
        return keywords;
    }
    /// <summary>
    /// Adds one description row per combo threshold (activate, then haste), each localized with the
    /// same keywords and then passed through KeywordDatabase for tag expansion.
    /// </summary>
    protected override void OnRequestComboData(UnitAvatar avatar, List<ComboEffectElement> elements)
    {
        base.OnRequestComboData(avatar, elements);

        Loc.KeywordValue[] keywords = new Loc.KeywordValue[] {
            new Loc.KeywordValue("EFFECTNAME", debuffActivateEffectNameString.ToString()),
            new Loc.KeywordValue("TIME", debuffActivateCooldownTime.ToString("0.#")),
            new Loc.KeywordValue("VALUE", $"{debuffHastePercent}%"),
            new Loc.KeywordValue("ELEMENTAL", $"<tag=Elemental_{damageElementalTargetType}>"),
            new Loc.KeywordValue("DEBUFF", $"<tag={debuffName}>"),
        };

        elements.Add(new ComboEffectElement() {
            comboCount = debuffActivateComboCount,
            effectName = KeywordDatabase.Convert(Loc.Convert(debuffActivateEffectString.ToString(), keywords), false, true),
        });
        elements.Add(new ComboEffectElement() {
            comboCount = debuffHasteComboCount,
            effectName = KeywordDatabase.Convert(Loc.Convert(debuffHasteEffectString.ToString(), keywords), false, true),
        });
    }
    /// <summary>
    /// Once the combo reaches debuffActivateComboCount, the avatar's attack event is hooked and
    /// that threshold is returned as the remaining count; below it, the base result passes through
    /// unchanged.
    /// </summary>
    protected override int OnEnableEffect(int comboCount, int oldComboCount)
    {
        int remainCount = base.OnEnableEffect(comboCount, oldComboCount);
        if (comboCount >= debuffActivateComboCount)
        {
            remainCount = debuffActivateComboCount;

            Networkavatar.OnAttackUnit += OnAttackUnit;
        }

        return remainCount;
    }
    protected override void OnDisableEffect()
    {
        base.OnDisableEffect();
        // The avatar may already be destroyed when the effect is disabled, so unsubscribing only
        // happens while the Unity object still exists.
        if (Networkavatar)
        {
            Networkavatar.OnAttackUnit -= OnAttackUnit;
        }
    }

    /// <summary>
    /// Applies the debuff to a hit target unless the attacker or target is dead, the hit is
    /// ElementalEffectDamage, the element does not match, or the target is still on cooldown.
    /// </summary>
    private void OnAttackUnit(UnitAvatar avatar, DamageInstance instance)
    {
        if (!Networkavatar || Networkavatar.IsDead) { return; }
        if (!avatar || avatar.IsDead ) { return; }
        if (instance.damageType == EDamageType.ElementalEffectDamage) { return; }
        if (!instance.IsSameElementalType(damageElementalTargetType)) { return; }

        bool flag = false;
        // A target already listed in cooldownInfos is skipped, so each target gets the debuff at
        // most once per cooldown window.
        foreach (CooldownInfo item in cooldownInfos)
        {
            if (item.avatar == avatar)
            {
                flag = true; break;
            }
        }

        if (flag) { return; }
        cooldownInfos.Add(new CooldownInfo() {
            avatar = avatar,
            cooldownTimer = debuffActivateCooldownTime,
        });

        avatar.ApplyDebuff(debuffPrefab, Networkavatar);
    }
    /// <summary>
    /// Per-target cooldown entry; the timer counts down in Update and the entry is dropped at zero.
    /// </summary>
    public class CooldownInfo
    {
        public float cooldownTimer = 0f;
        public UnitAvatar avatar = null;
    }

    [Header("Combo (Activate)")]
    public int debuffActivateComboCount = 2;
    public LocalizedString debuffActivateEffectNameString = new LocalizedString("ComboEffect_???_DebuffActivateName");
    public LocalizedString debuffActivateEffectString = new LocalizedString("ComboEffect_???_DebuffActivate");
    public float debuffActivateCooldownTime = 2f;
    public CharacterDebuff debuffPrefab = null;
    public EDamageElementalType damageElementalTargetType = EDamageElementalType.Fire;

    /// <summary>
    /// Filled by OnAttackUnit and drained by Update; with the default 2-second cooldown a target
    /// can be debuffed again about two seconds after its last application.
    /// </summary>
    [Header("Cooldown")]
    public List<CooldownInfo> cooldownInfos = new List<CooldownInfo>();
    /// <summary>
    /// Used only to build the DEBUFF tag in the description text.
    /// </summary>
    public string debuffName = "Frostbite";

    [Header("Combo (Haste)")]
    public int debuffHasteComboCount = 10;
    public int debuffHastePercent = 100;
    public LocalizedString debuffHasteEffectString = new LocalizedString("ComboEffect_???_DebuffHaste");
    void Update()
    {
        // Cooldowns only tick on the server, so clients never drain this list.
        if (isServer)
        {
            // Iterating backwards keeps RemoveAt from shifting unvisited entries, so none are
            // skipped when one expires.
            for (int i = cooldownInfos.Count - 1; i >= 0; i--)
            {
                cooldownInfos[i].cooldownTimer -= Time.deltaTime;
                if (cooldownInfos[i].cooldownTimer <= 0f)
                {
                    cooldownInfos.RemoveAt(i);
                }
            }
        }
    }
}
