/*
 * Lets follower attacks of elementalType, made while the owner leads, trigger extra clouds from
 * the owner's DARKCLOUD combo effect. Each follower that triggers clouds gets a short cooldown in
 * timerByUnitId, which OnUpdate counts down and clears. Until that cooldown expires, further
 * same-element hits from that follower are ignored. Disabling the effect unhooks the event and
 * drops all cooldowns.
 */
using static Loc;
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class Charm_CompanionCloud : Charm_StatusInstance
{
    public int[] cloudCountByLevel = new int[] { 1, 1, 1, 2 };//저주받은 방울요정 강화은 2개 생성
    public EDamageElementalType elementalType = EDamageElementalType.Lightning;
    public float minCooldown = 0.1f;

    /// <summary>
    /// Remaining cooldown in seconds for each follower. A follower with no entry, or with a value
    /// at or below float.Epsilon, may trigger again.
    /// </summary>
    private Dictionary<UnitAvatar, float> timerByUnitId = new Dictionary<UnitAvatar, float>();
    private List<UnitAvatar> keysToRemove = new List<UnitAvatar>();

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string count;

        if (!showAllLevel)
            count = cloudCountByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
        else
            count = cloudCountByLevel.SafeRandomAccess(0).ToString() + "→" + cloudCountByLevel.SafeRandomAccess(maxLevel).ToString();

        List<KeywordValue> list = new List<KeywordValue>();
        list.Add(new KeywordValue("ELEMENTAL", string.Format("<tag=Elemental_{0}>", elementalType.ToString())));
        list.Add(new KeywordValue("CLOUD", count));
        list.Add(new KeywordValue("COOLDOWN", minCooldown.ToString("0.#")));

        // This charm's own keywords come first, followed by any from the base class.
        var baseKeywords = base.BuildKeywords(avatar, level, virtualLevelOffset, showAllLevel, ignoreAvatarStatus);

        if (baseKeywords != null)
        {
            list.AddRange(baseKeywords);
        }

        return list.ToArray();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (timerByUnitId.Count == 0)
            return;

        // Removals are collected first so the dictionary is not changed while it is being
        // enumerated.
        keysToRemove.Clear();

        // 제거할 항목 수집
        foreach (var kvp in timerByUnitId)
        {
            // An entry whose time would run out during this frame is dropped rather than going to
            // zero or below. With a 0.1 cooldown and 0.016-second frames, it is removed on the
            // seventh update.
            if (kvp.Value <= Time.deltaTime)
            {
                keysToRemove.Add(kvp.Key);
            }
        }

        // 제거할 항목 삭제
        foreach (var key in keysToRemove)
        {
            timerByUnitId.Remove(key);
        }

        // 나머지 항목 타이머 갱신
        if (keysToRemove.Count < timerByUnitId.Count)
        {
            // Loops over a copy of the keys so the values can be written during the loop.
            foreach (var key in new List<UnitAvatar>(timerByUnitId.Keys))
            {
                timerByUnitId[key] -= Time.deltaTime;
            }
        }
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnAttackUnitAsLeader += HandleAttackUnitAsLeader;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnAttackUnitAsLeader -= HandleAttackUnitAsLeader;

        //Clear all current tracked units) 
        timerByUnitId.Clear();
    }

    private void HandleAttackUnitAsLeader(UnitAvatar follower, UnitAvatar target, DamageInstance instance)
    {
        if (!instance.IsSameElementalType(elementalType))
            return;

        //아직 팔로워가 공격할 수 없으면 무시
        if (timerByUnitId.TryGetValue(follower, out var timer) && timer > float.Epsilon)
            return;

        //Not exist 'NetworkAvatar' or exist but inventory is nothing (just add dependency nothing..)
        if (NetworkAvatar == null || NetworkAvatar.Inventory == null || NetworkAvatar.IsDead)
            return;

        var comboEffect = NetworkAvatar.Inventory.FindComboEffect("DARKCLOUD") as ComboEffect_DarkCloud;

        if (comboEffect != null && comboEffect.isEnabled)
        {
            // The number of clouds per trigger comes from the current level, for example 2 at
            // index 3.
            int cnt = cloudCountByLevel.SafeRandomAccess(CurrentLevelToIdx());
            for (int i = 0; i < cnt; ++i)
            {
                comboEffect.UseCloud(true);
            }

            // The cooldown starts only when clouds were actually used, so a missing or disabled
            // combo effect never blocks the follower.
            timerByUnitId[follower] = minCooldown;
        }
    }

}
