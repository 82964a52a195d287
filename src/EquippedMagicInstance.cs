/*
 * Tracks ammo, recharge and the live skill for one equipped magic charm. Use spends a charge and
 * records the spawned skill. While that skill is spawned, Update skips recharging and only fills
 * the sequence-action cooldown. Once the skill despawns, Update raises OnSkillDespawned and
 * resumes recharging in the same call. SetActive(false) blocks Use and makes the next Update force
 * the live skill to despawn.
 */
using UnityEngine;

public class EquippedMagicInstance
{
    public readonly Charm_Magic MagicCharm;

    public event System.Action OnNotUseAmmoChanceSuccess;
    public event System.Action<ActiveSkill> OnUse;
    public event System.Action<EquippedMagicInstance> OnSkillDespawned;

    public bool IsActivated { get; private set; }

    public Sprite Icon
    {
        get
        {
            // Shows the sequence-action icon while the current skill is spawned and has one;
            // otherwise shows the magic's own icon.
            if (CurrentUsing != null && CurrentUsing.IsSpawned && CurrentUsing.HasSequenceAction)
            {
                return CurrentUsing.SequenceActionIcon;
            }
            else
            {
                return MagicCharm.ContainedMagic.icon;
            }
        }
    }

    public int MaxAmmo { get; private set; }
    public int CurrentAmmo { get; private set; }
    public bool HasAnyAmmo => CurrentAmmo > 0;

    public ActiveSkill CurrentUsing { get; private set; }
    private float cooldownTimer;
    private float sequenceActionCooldownTimer;
    public float CooldownRatio
    {
        get
        {
            return 0;
        }
    }
    public bool SequenceActionCooldownValidation
    {
        get
        {
            return false;
        }
    }

    public float notUseAmmoChance; //탄환 미소모 확률
    public int bonusAmmoCount; //탄환 추가 장전. 유물 효과

    /// <summary>
    /// Added as percentage points to the recharge rate. It starts at 1, grows through
    /// AddCooldownBoost and drops to 0 on each Use.
    /// </summary>
    private float tempCooldownBoost = 1f; //탄환 사용 시 일시적으로 장전 속도를 증가시킴

    public EquippedMagicInstance(Charm_Magic magicCharm)
    {
        this.MagicCharm = magicCharm;
        this.MaxAmmo = magicCharm.ContainedMagic.ammo;
        this.CurrentAmmo = 0;
        // Starting at 9999 means the first recharging Update grants a charge at once whenever
        // cooldownTime is 9999 or less.
        this.cooldownTimer = 9999f;
    }

    public bool Update(int cooldownBonusPercent)
    {
        if (CurrentUsing)
        {
            //아이템 착용이 해제된 경우 강제 로직 수행
            if (!IsActivated)
            {
                ForceDespawnCurrentUsing();
                return false;
            }

            if (!CurrentUsing.IsSpawned)
            {
                OnSkillDespawned?.Invoke(this);
                ResetSequenceActionCooldown();
                CurrentUsing = null;
            }
            else
            {
                //스프라이트 스킬의 쿨다운이 남아있을 경우 쿨다운 수행
                if (CurrentUsing.HasSequenceAction)
                {
                    // Without the BOTH cooldown type the delta stays 0, so the sequence-action
                    // timer never fills.
                    float cooldownDelta = 0;
                    float maxCooldown = 1f;
                    if (MagicCharm.ContainedMagic.cooldownType == Magic.ECooldownType.BOTH)
                    {
                        //쿨다운 보너스 퍼센트 적용
                        float normalized = (100f + tempCooldownBoost + cooldownBonusPercent) / 100f;
                        cooldownDelta = Time.deltaTime * normalized;
                    }

                    sequenceActionCooldownTimer += cooldownDelta;
                    if (sequenceActionCooldownTimer >= maxCooldown)
                    {
                        sequenceActionCooldownTimer = maxCooldown;
                    }
                }
                // No charges are recharged while the skill is still spawned.
                return false;
            }
        }

        if (CurrentAmmo < MaxAmmo)
        {
            float cooldownDeltaTime = 0;
            float maxCooldown = 1;

            if (MagicCharm.ContainedMagic.cooldownType == Magic.ECooldownType.BOTH)
            {
                //쿨다운 보너스 퍼센트 적용
                float normalized = (100f + tempCooldownBoost + cooldownBonusPercent) / 100f;
                // Example: a boost of 0 and a bonus of 20 give a rate of 1.2, so a 6-second
                // cooldownTime takes 5 seconds.
                cooldownDeltaTime = Time.deltaTime * normalized;
                maxCooldown = MagicCharm.ContainedMagic.cooldownTime;
            }

            cooldownTimer += cooldownDeltaTime;

            if (cooldownTimer >= maxCooldown)
            {
                // Adds one charge plus bonusAmmoCount, capped at MaxAmmo; e.g. 1 of 3 with a bonus
                // of 1 becomes 3.
                CurrentAmmo++;

                CurrentAmmo += bonusAmmoCount;
                if (CurrentAmmo >= MaxAmmo)
                {
                    CurrentAmmo = MaxAmmo;
                }

                cooldownTimer = 0;
                // Returns true only on the call that adds charges.
                return true;
            }
        }

        return false;
    }

    public bool Use(ActiveSkill skillObject)
    {
        if (!IsActivated)
        {
            return false;
        }
        if(CurrentAmmo == 0)
        {
            return false;
        }

        CurrentUsing = skillObject;
        OnUse?.Invoke(skillObject);
        tempCooldownBoost = 0f;

        //탄환 미소모 조건이 충족될 경우 탄환을 소모하지 않음 (서버에서 무작위 Invoke)

        if (notUseAmmoChance >= UnityEngine.Random.value)
        {
            // A notUseAmmoChance of 1 or more always takes this branch. The skill still counts as
            // used and the method returns true.
            OnNotUseAmmoChanceSuccess?.Invoke();
            Debug.Log("볼트 탄환 소모 무시됨");
            return true;
        }
        else
        {
            CurrentAmmo--;
        }

        UnityEngine.Debug.Log(CurrentUsing);

        return true;
    }

    public void ForceDespawnCurrentUsing()
    {
        if(CurrentUsing)
        {
            Debug.Log("Force Despawn Current Using : " + CurrentUsing.name);
            if (CurrentUsing.IsSpawned)
            {
                // The skill is despawned only if it is still spawned, but the event and the
                // cooldown reset run either way.
                CurrentUsing.Despawn();
            }
            OnSkillDespawned?.Invoke(this);
            ResetSequenceActionCooldown();
            CurrentUsing = null;
        }
    }

    public void ResetSequenceActionCooldown()
    {
        sequenceActionCooldownTimer = 0f;
    }

    /// <summary>
    /// 외부에서 탄환을 추가로 보충하는 함수
    /// </summary>
    public void AddAmmo(int count)
    {
        CurrentAmmo += count;
        // Any charges above MaxAmmo are discarded.
        if (CurrentAmmo >= MaxAmmo)
        {
            CurrentAmmo = MaxAmmo;
        }
    }

    public void AddCooldownBoost(int bonus)
    {
        tempCooldownBoost += bonus;
    }

    public void SetActive(bool active)
    {
        this.IsActivated = active;
    }
}
