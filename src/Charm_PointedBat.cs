/*
 * Before each attack by the avatar resolves, rolls a chance to weaken the hit and tells clients to
 * show a MISSED label near the target. The handler is attached in OnEnabledEffect and removed in
 * OnDisabledEffect.
 */
using System;
using static Loc;
using Mirror;
using UnityEngine;

/// <summary>
/// R/D passive effect. 10% chance to make 'MISSED' for attack, 20% decrease for the damage.
/// 10% 확률로 공격이 빗나감. '빗나감' 문구 표시. 빗나가면 데미지20%감소
/// </summary>
public class Charm_PointedBat : Charm_StatusInstance
{
    [Header("Pointed Bat")]
    public float chance = 10;
    public float damageDecreaseRatio = 20;

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        return new KeywordValue[] {
            new KeywordValue("CHANCE", chance.ToString()),
            new KeywordValue("RATIO", damageDecreaseRatio.ToString("-0"), GetNegativeColor(0))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        NetworkAvatar.OnAttackUnitBeforeOperation += OnAttackTarget;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnAttackUnitBeforeOperation -= OnAttackTarget;
    }

    private void OnAttackTarget(UnitAvatar target, DamageInstance damage)
    {
        // Attacks that have already failed are left as they are, so no MISSED label appears for
        // them.
        if (damage.failed != EDamageFailType.None)
            return;

        // chance is a percent, so at 10 the check passes when the roll is 0.1 or less.
        if (UnityEngine.Random.Range(0f, 1f) > chance / 100)
            return;

        // Cuts the damage by damageDecreaseRatio percent, so 50 becomes 40 at 20%.
        damage.damage -= damage.damage * (damageDecreaseRatio / 100f);
        // The jittered position is chosen once here and sent to clients, so every client shows the
        // label in the same place.
        RpcAttackTarget(target.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle);
    }

    [ClientRpc]
    private void RpcAttackTarget(Vector3 position)
    {
        // Shows gray text instead of a number.
        UIManager.Pool.Spawn<UI_DamageParticle>(position).SetDamage("MISSED", new Color(0.7f, 0.7f, 0.7f, 1));
    }
}
