/*
 * Cooldown and readiness of one equipped weapon skill. The owner calls Update each frame, which
 * advances the timer until the skill is ready and reports that frame with true; Use then starts
 * the skill's sub action and clears readiness, so the cooldown begins again. A skill starts not
 * ready, so once equipped it first waits through a full cooldown.
 */
using System;
using UnityEngine;

public class EquippedWeaponSkillInstance
{
    public readonly Charm_WeaponSkill SkillCharm;

    public event Action<WeaponSkillSubAction> OnUse;

    private float cooldownTimer = 0f;

    public float CooldownRatio
    {
        get
        {
            if(!IsReady)
            {
                if(this.SkillCharm.ContainsWeaponSkill.cooldownType == EWeaponSkillCooldownType.Linear)
                {
                    // Fraction of cooldown elapsed, e.g. 3 of 6 seconds gives 0.5.
                    return cooldownTimer / SkillCharm.CurrentCoolDownTime;
                }
                else
                {
                    return cooldownTimer;
                }
            }

            return 1f;
        }
    }

    public Sprite Icon => SkillCharm.ContainsWeaponSkill.icon;

    public EquippedWeaponSkillInstance(Charm_WeaponSkill skillCharm)
    {
        this.SkillCharm = skillCharm;
    }

    public bool IsReady { get; private set; } = false;
    public WeaponSkillSubAction CurrentUsing { get; private set; } = null;

    public bool Update(int cooldownBonusPercent)
    {
        if(this.CurrentUsing != null)
        {
            // No cooldown progress while a sub action is recorded as in use.
            return false;
        }

        if(!IsReady)
        {
            float deltaTime = 0f;
            float cooldownTime = 1f;

            // Only linear cooldowns advance here; other types keep a zero step and a base
            // threshold of 1.
            if(this.SkillCharm.ContainsWeaponSkill.cooldownType == EWeaponSkillCooldownType.Linear)
            {
                deltaTime = Time.deltaTime;
                cooldownTime = this.SkillCharm.ContainsWeaponSkill.cooldownTime;
            }

            // The bonus shortens the threshold: 10 seconds with 20 percent gives 10 - 2 = 8.
            cooldownTime -= cooldownTime * (cooldownBonusPercent / 100f);

            cooldownTimer += deltaTime;

            if(cooldownTimer >= cooldownTime)
            {
                IsReady = true;
                // Reset so the next cooldown after Use starts from zero.
                cooldownTimer = 0f;
                return true;
            }
        }

        return false;
    }

    public bool Use(WeaponController controller, WeaponSkillSubAction skillObject)
    {
        if(!IsReady)
        {
            return false;
        }

        controller.DoWeaponSubAction(skillObject);
        this.CurrentUsing = skillObject;

        this.OnUse?.Invoke(skillObject);
        IsReady = false;

        return true;
    }
}
