/*
 * Holds one active-skill magic as a charm with its own ammo and cooldown, synced as Mirror
 * SyncVars. In OnUpdate, each time a local timer passes the cycle length, one ammo is added and a
 * new cycle start time is stamped; CooldownRatio reads that start time for display. FireCasting
 * checks CanCast, spends ammo and MP, spawns the skill through CreateMagic, raises OnCreateMagic
 * and may apply a dash. GetCost derives the MP price from the level table, avatar stats and
 * AdditionalCost. OnConnected sets maxAmmo, the first cycle length and the start time.
 */
using System;
using System.Runtime.InteropServices;
using Mirror;
using UnityEngine;
using UnityEngine.Serialization;

public class Charm_Magic : Charm_Basic, IMagicCharm
{
    [SyncVar]
    public int maxAmmo = 1;
    public int NetworkmaxAmmo { get => maxAmmo; set => maxAmmo = value; }

    [Header("마법 장착 정보")]
    public ActiveSkillEntity skill;

    [SyncVar]
    public int currentAmmo;
    public int NetworkcurrentAmmo { get => currentAmmo; set => currentAmmo = value; }

    [SyncVar]
    public float cooldownStartTime;
    public float NetworkcooldownStartTime { get => cooldownStartTime; set => cooldownStartTime = value; }
    /// <summary>
    /// Fraction of the current cycle still to wait, taken from the synced start time and cycle
    /// length. With a 4 s cycle and 1 s elapsed it gives 0.75. It reads 0 while ammo is full or
    /// before the start time.
    /// </summary>
    public float CooldownRatio
    {
        get
        {
            if (currentAmmo >= maxAmmo)
                return 0f;

            // The networked clock is used only when more than one player is listed, matching how
            // the start time is stamped elsewhere in this class.
            var currentTime = PlayerSpawner.MultiplayerList.Count > 1 ? (float)NetworkTime.time : Time.time;
            var elapsed = currentTime - cooldownStartTime;

            return elapsed > 0f ? 1f - elapsed / cooldownTimeInThisCycle : 0f;
        }
    }

    [SyncVar]
    public float cooldownTimeInThisCycle;
    public float NetworkcooldownTimeInThisCycle { get => cooldownTimeInThisCycle; set => cooldownTimeInThisCycle = value; }
    /// <summary>
    /// Local only. It drives the actual recharge, while the synced start time and cycle length
    /// serve CooldownRatio.
    /// </summary>
    float cooldownTimerLocal;

    [Header("Icons")]
    public Sprite bookSprite;
    public ActiveSkillEntity ContainedMagic => skill;

    [Header("마법서 보너스 스탯")]
    [SyncVar]
    public int additionalCost = 0;
    public int NetworkadditionalCost { get => additionalCost; set => additionalCost = value; }
    /// <summary>
    /// Percent points added on top of the avatar's CooldownRecoverySpeed stat in every gradeMul
    /// calculation.
    /// </summary>
    public int AdditionalcooldownRecoverySpeed { get; set; } = 0;

    [Header("퀵슬롯 바인딩 관련")]
    public bool autoBindQuickSlotClientside = true;

    [Header("컴포넌트")]
    private SkillController skillController;

    public int AdditionalCost
    {
        get => additionalCost;
        set => NetworkadditionalCost = value;
    }
    public float AdditionalCoolTime { get; set; } = 0;

    public override void OnStartServer()
    {
        base.OnStartServer();
        // Mirror's syncInterval is the minimum time between sync updates; 0.1 s keeps ammo and
        // cooldown changes close to live on clients.
        syncInterval = 0.1f;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (IsEffectEnabled)
        {
            if (currentAmmo < maxAmmo)
            {
                // The timer only advances while ammo is below max, so it stays at zero while ammo
                // is full.
                cooldownTimerLocal += Time.deltaTime;
                if (cooldownTimerLocal >= cooldownTimeInThisCycle)
                {
                    cooldownTimerLocal = 0;
                    NetworkcurrentAmmo = currentAmmo + 1;
                    if (ContainedMagic)
                    {
                        // Recovery speed is in percent points added to 100. A stat of 25 gives
                        // gradeMul 1.25, so a 10 s cooldown becomes an 8 s cycle. The cycle is
                        // recomputed after each recharge, so stat changes apply from the next
                        // cycle.
                        float gradeMul = (100 + NetworkAvatar.GetCustomStat(ECustomStat.CooldownRecoverySpeed) + AdditionalcooldownRecoverySpeed) * 0.01f;
                        NetworkcooldownTimeInThisCycle = ContainedMagic.cooldownTime / gradeMul;
                    }
                    else
                    {
                        // Without a contained magic, the cycle falls back to 10 s.
                        NetworkcooldownTimeInThisCycle = 10f;
                    }
                    var time = PlayerSpawner.MultiplayerList.Count > 1 ? (float)NetworkTime.time : Time.time;
                    NetworkcooldownStartTime = time;
                }
            }
        }
    }

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);

        if (ContainedMagic)
        {
            NetworkmaxAmmo = ContainedMagic.ammo;
            float gradeMul = (100 + NetworkAvatar.GetCustomStat(ECustomStat.CooldownRecoverySpeed) + AdditionalcooldownRecoverySpeed) * 0.01f;
            NetworkcooldownTimeInThisCycle = ContainedMagic.cooldownTime / gradeMul;
        }
        else
        {
            NetworkcooldownTimeInThisCycle = 10f;
        }

        // Resetting the timer makes a newly connected charm start a full cycle.
        cooldownTimerLocal = 0;

        skillController = NetworkAvatar.GetComponent<SkillController>();

        var time = PlayerSpawner.MultiplayerList.Count > 1 ? (float)NetworkTime.time : Time.time;
        NetworkcooldownStartTime = time;
    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();

        if (skillController)
        {
            skillController = null;
        }
    }

    /// <summary>
    /// MAGICNAME wraps the skill name in a rich-text color tag built from magicLabelColor as RGBA
    /// hex.
    /// </summary>
    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        return new[]
        {
            new Loc.KeywordValue("LV", $"{level}", GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("CLASS", ActiveSkillDatabase.GetMagicTypeName(skill.GetMajorClass()).ToString()),
            new Loc.KeywordValue("MAGICNAME", $"<color=#{ColorUtility.ToHtmlStringRGBA(skill.magicLabelColor)}>{skill.Name}</color>"),
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
    }

    public ECanUseSkillResult CanCast(UnitAvatar avatar)
    {
        if (!IsEffectEnabled)
            return ECanUseSkillResult.Failed_Common;

        if (currentAmmo <= 0)
            return ECanUseSkillResult.Failed_NotYet;

        // 마법 코스트 체크 (0 이상인 경우에만)
        var cost = GetCost(avatar, CurrentLevelToIdx());
        // A cost of zero or less skips the MP check. This covers NOMAGICCOST, where GetCost
        // returns 0.
        if (cost > 0 && avatar.MP < cost)
            return ECanUseSkillResult.Failed_NotEnoughMana;

        return ECanUseSkillResult.Succeeded;
    }

    public ActiveSkill FireCasting(Vector3 motionFrom, Vector3 motionTo, float height, int chargingTier)
    {
        if (CanCast(NetworkAvatar) != ECanUseSkillResult.Succeeded)
            return null;

        NetworkcurrentAmmo = currentAmmo - 1;
        if (currentAmmo < 0) NetworkcurrentAmmo = 0;

        // The clock restarts only when the local timer reads zero, as it does when ammo was full
        // before this cast. A recharge already under way keeps its start time.
        if (cooldownTimerLocal <= 0)
        {
            var time = PlayerSpawner.MultiplayerList.Count > 1 ? (float)NetworkTime.time : Time.time;
            NetworkcooldownStartTime = time;
            if (ContainedMagic)
            {
                NetworkmaxAmmo = ContainedMagic.ammo;
                float gradeMul = (100 + NetworkAvatar.GetCustomStat(ECustomStat.CooldownRecoverySpeed) + AdditionalcooldownRecoverySpeed) * 0.01f;
                NetworkcooldownTimeInThisCycle = ContainedMagic.cooldownTime / gradeMul;
            }
            else
            {
                NetworkcooldownTimeInThisCycle = 10f;
            }
        }

        // A positive NOMAGICCOST stat skips spending MP altogether.
        var customAmmo = NetworkAvatar.GetCustomStatUnsafe("NOMAGICCOST");
        if (customAmmo <= 0)
        {
            NetworkAvatar.UseMp(GetCost(NetworkAvatar, CurrentLevelToIdx()));
        }

        var activeSkill = CreateMagic(motionFrom, motionTo, height, chargingTier);
        OnCreateMagic?.Invoke(this, activeSkill);

        // A dash applies only with a positive dash speed. The angle starts from magicDashAngle.
        // Aimed dashes add the angle between motionTo and motionFrom. Input dashes add the input
        // direction and are skipped when no input was received. Other direction types use
        // magicDashAngle alone.
        if (ContainedMagic.magicDashSpeed > 0)
        {
            var angleOffset = ContainedMagic.magicDashAngle;
            var needDash = true;

            switch (ContainedMagic.magicDashDirectionType)
            {
                case EAttackDashDirectionType.AimedDirection:
                    angleOffset += BratavexUtility.GetAngle((Vector2)motionTo, (Vector2)motionFrom);
                    break;

                case EAttackDashDirectionType.InputDirection:
                    if (!NetworkAvatar.IsInputReceived)
                        needDash = false;
                    angleOffset += BratavexUtility.GetAngleFromVector(NetworkAvatar.Input);
                    break;
            }

            if (needDash)
            {
                var angle = BratavexUtility.GetVector3FromAngle(angleOffset) * ContainedMagic.magicDashSpeed;
                NetworkAvatar.SetAttackDash(angle, ContainedMagic.magicDashCurveType, ContainedMagic.magicDashTime);
            }
        }

        return activeSkill;
    }

    public ActiveSkill CreateMagic(Vector3 motionFrom, Vector3 motionTo, float height, int chargingTier)
    {
        // The pooled instance is placed at motionFrom and receives this charm, the level index,
        // the current cost and the MPSKILLDAMAGE stat before StartMagic runs.
        var activeSkill = ActiveSkill.Pool.Spawn(ContainedMagic.magicPrefab, motionFrom);
        var allStat = NetworkAvatar.GetCustomStatUnsafe("MPSKILLDAMAGE");

        activeSkill.CreateMagic(this, ContainedMagic, CurrentLevelToIdx(), GetCost(NetworkAvatar, CurrentLevelToIdx()),
                                chargingTier, NetworkAvatar, motionFrom, motionTo, height, allStat);
        activeSkill.StartMagic();
        return activeSkill;
    }
    public event Action<IMagicCharm, ActiveSkill> OnCreateMagic;

    public void AddCooldownBonus(float bonusRatio)
    {
        // Moves the cooldown forward by a share of the cycle. With an 8 s cycle and a ratio of
        // 0.25, the local timer gains 2 s and the synced start time moves back 2 s, so the
        // recharge and CooldownRatio advance by the same amount.
        var bonusTime = cooldownTimeInThisCycle * bonusRatio;
        cooldownTimerLocal += bonusTime;
        NetworkcooldownStartTime = cooldownStartTime - bonusTime;
    }

    public override int GetSubIconCount()
    {
        return 1;
    }
    public override Sprite GetSubIconImage(ItemPosition pos, bool isInstance, int index)
    {
        return ContainedMagic.icon;
    }

    public override Vector2 GetSubIconImageOffset(int index)
    {
        return new Vector2(0, 2.5f);
    }
    public int GetCost(UnitAvatar avatar, int idx, bool ignoreAvatarStatus = false)
    {
        // For example, a base of 10 with PARTYBUFF on a buff skill becomes 15, and an
        // AdditionalCost of 20 adds 20% of that, for 18. A missing avatar or ignoreAvatarStatus
        // skips both stat checks, leaving only AdditionalCost.
        var baseValue = (float)ContainedMagic.mpCostsByLevel.SafeRandomAccess(idx);
        if (avatar && !ignoreAvatarStatus)
        {
            if (avatar.GetCustomStatUnsafe("NOMAGICCOST") > 0)
                return 0;

            if (avatar.GetCustomStatUnsafe("PARTYBUFF") > 0 && ContainedMagic.magicPrefab.TryGetComponent<ActiveSkill_Buff>(out _))
                baseValue += baseValue * 0.5f;
        }

        return Mathf.RoundToInt(baseValue + baseValue * (AdditionalCost / 100f));
    }
}
