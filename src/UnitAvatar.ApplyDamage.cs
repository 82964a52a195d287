/*
 * Resolves one incoming hit on the server and reports how it ended. The checks run in a fixed
 * order: gates that reject the hit outright, then the attacker relationship and faction, then
 * protection, counter, parry, hit invincibility, dash dodge, guard, hook-set failures and a random
 * evasion roll. Only a hit that passes all of them reaches the damage pipeline. The pipeline adds
 * bonuses and crits, subtracts reduction, toughness, shield, MP shield and super armor, then
 * writes HP. After that come hooks, debuffs, lifesteal, knockback, revive or death and thorns.
 * Popup messages are collected in one list and sent to clients in a single RPC just before the
 * result is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class UnitAvatar : CombatBehaviour, IRandomID
{
    /// <summary>
    /// The return value is Success only when the hit reached the damage pipeline. Early gates
    /// return Fail_Absolute at once. Later checks only overwrite result, and each step after that
    /// is skipped once result is no longer Success.
    /// </summary>
    [Server]
    public override EApplyDamageResult ApplyDamage(DamageInstance damage)
    {
        // Mirror's isServer flag: on a client nothing is applied and the call reports an absolute
        // failure.
        if (!isServer)
            return EApplyDamageResult.Fail_Absolute; // 서버쪽 에러

        // Dummy units ignore peace mode, so they can still be hit while every other unit is
        // shielded by it.
        if(this.monsterType != EMonsterType.Dummy) {
            if (CombatManager.Instance.PeaceMode)
                return EApplyDamageResult.Fail_Absolute; // 피스 모드
        }

        // The gates below return before any feedback is queued, so these rejections show nothing
        // on clients.
        if (IsDead)
            return EApplyDamageResult.Fail_Absolute; // 이미 죽은 상태

        if (IsInvulnerable)
            return EApplyDamageResult.Fail_Absolute; // 전투무적 상태

        if (isLifeInvincibleApplied)
            return EApplyDamageResult.Fail_Absolute; // 생명 무적 상태


        // While the rigidbody is falling into a pit, only Fall damage gets through.
        if (this.TopdownRigidbody && this.TopdownRigidbody.IsPitFalling && damage.damageType != EDamageType.Fall)
            return EApplyDamageResult.Fail_Absolute; //  추락 중 일 때

        // 공격 결과 변수
        var result = EApplyDamageResult.Success;

        // 메시지 리스트 //
        var feedbacks = new List<DamageFeedback>();

        // attacker is set only when the origin is a UnitAvatar. For any other origin it stays
        // null, and every attacker-dependent step below (relationship checks, stat bonuses, hooks,
        // lifesteal, debuffs, thorns) is skipped.
        var attacker = default(UnitAvatar);
        if (damage.origin is UnitAvatar originUnit)
        {
            //대미지 발생원 : 일반 무기 대미지 등
            attacker = originUnit;
        }

        // The victim is set before any hook runs, so every handler invoked later sees this unit as
        // the target.
        damage.victim = this; //허수아비 기능을 위한 목표 지정 :  유닛 대상 대미지의 대상은 무조건 유닛, root는 해당 유닛을 맵핑해줬기에 root가 대미지 대상

        // These relationship checks do not return. They only mark result as failed, and execution
        // falls through to the end, where the collected feedback is still sent.
        if (attacker)
        {
            if (result == EApplyDamageResult.Success)
            {
                // A unit cannot be damaged by its own leader.
                if (NetworkLeader == attacker)
                    result = EApplyDamageResult.Fail_Absolute; //공격당한 유닛이 지금 공격하고 있는 유닛(자신)의 리더일 경우
            }

            if (result == EApplyDamageResult.Success)
            {
                // A leader cannot be damaged by one of its own followers.
                if (followers.Contains(attacker))
                    result = EApplyDamageResult.Fail_Absolute; //공격당한 유닛이 지금 공격하고 있는 유닛(자신)의 팔로워일 경우
            }

            if (result == EApplyDamageResult.Success) // 허수아비는 스루
            {
                if(this.monsterType != EMonsterType.Dummy) {
                    // The attacking faction mask must include this unit's faction. Dummies skip
                    // this test so any faction can hit them.
                    if (!CombatManager.ContainsAttackableFaction(damage.targetFactionLayers, faction))
                    {
                        result = EApplyDamageResult.Fail_Absolute;
                    }
                }
            }

            if (result == EApplyDamageResult.Success)
            {
                if (attacker.isForcedChaosDamage)
                {
                    // Recolors the popup only. The damage value itself is untouched here.
                    damage.SetCustomColor(true, chaosDamageColor);
                }
            }
        }

        if (result == EApplyDamageResult.Success)
        {
            if (damage.fromType == EDamageFromType.Trap)
            {
                // Trap damage is cut by TrapDamageReduction as a percent. For example, a stat of
                // 25 turns 100 damage into 75.
                damage.damage -= damage.damage * (GetCustomStat(ECustomStat.TrapDamageReduction) / 100f);
            }

            // Runs before the protection, dodge, guard and evasion checks, so its handlers get the
            // damage instance even when the hit is later blocked.
            if (attacker)
                attacker.OnAttackUnitBeforeOperation?.Invoke(this, damage);

            // 받는 대미지가 원소 상태대미지가 아니고, 준비 상태일 때
            if (damage.damageType != EDamageType.ElementalEffectDamage &&
                IsProtected)
            {
                // Protection blocks every type except elemental-effect damage and returns at once,
                // so none of the later checks, hooks or damage steps run.
                feedbacks.Add(new DamageFeedback(transform.position, DamageFeedback.EMsgType.Block, 0, new Color(1f, 0f, 1f, 1f), 0, true, this, attacker));

                if(protectedSoundEvent)
                    protectedSoundEvent.Play();

                return EApplyDamageResult.Fail_Block; // 상대를 무력화
            }
        }



        // 일반 대미지만 (지형 대미지, 상태이상 대미지 제외)
        if (
            result == EApplyDamageResult.Success &&
            damage.damageType != EDamageType.ElementalEffectDamage &&
            damage.damageType != EDamageType.Fall
            )
        {
            // 회피 무적 상태
            if (result == EApplyDamageResult.Success)
            {
                // An active counter window blocks the hit and fires OnCounter. Projectiles
                // additionally get the dodge effect and OnDodge. Both branches end in Fail_Block.
                if (isCounterInvincibleApplied > 0)
                {
                    feedbacks.Add(new DamageFeedback(transform.position, DamageFeedback.EMsgType.Block, 0, new Color(0.796f, 0.894f, 0.251f, 1f), 0, true, this, attacker));

                    OnCounter?.Invoke(damage);

                    if (damage.damageType == EDamageType.Projectile)
                    {
                        RpcDodgeInvincibleFeedback(transform.position, TopdownActor ? TopdownActor.CenterYPos : 0);
                        OnDodge?.Invoke();
                        result = EApplyDamageResult.Fail_Block;
                    }
                    else
                    {
                        result = EApplyDamageResult.Fail_Block;
                    }
                }
            }

            //패링 체크
            if (result == EApplyDamageResult.Success)
            {
                // A parry blocks the hit and restarts the parry bonus timer on every parry.
                // StartInvulnerable runs only when the bonus flag was not already set, so repeated
                // parries do not restart invulnerability.
                if (parryInvincibleApplied > 0)
                {
                    RpcCreateParryFx(damage.damagePoint, BratavexUtility.GetAngleFromVector(damage.direction));

                    OnParry?.Invoke(damage);

                    parrySuccessBonusTimer.SetTimer(0);
                    if(!parrySuccessBonus)
                    {
                        parrySuccessBonus = true;
                        StartInvulnerable();
                    }
                    
                    result = EApplyDamageResult.Fail_Block;
                }
            }
            
            // This flag is raised at the end of a successful hit further down, so hits landing
            // during that window fail silently with no popup.
            if (result == EApplyDamageResult.Success && isHitInvincibleEnabled) // 피격 무적
                result = EApplyDamageResult.Fail_Absolute;

            //회피
            if (result == EApplyDamageResult.Success && isDodgeInvincibleApplied.IsTrue()) // 대쉬 무적
            {
                // The dodge effect always plays during dash invincibility. The Evade popup and
                // OnEvade only happen when the DASHEVASION stat is positive.
                RpcDodgeInvincibleFeedback(transform.position, TopdownActor ? TopdownActor.CenterYPos : 0);

                if (GetCustomStatUnsafe("DASHEVASION") > 0) {
                    feedbacks.Add(new DamageFeedback(transform.position, DamageFeedback.EMsgType.Evade, 0, new Color(0.4882f, 1f, 0.7411f, 1f), damageFontSize_ArmorBreak, true, this, attacker));

                    OnEvade?.Invoke(damage);

                }

                result = EApplyDamageResult.Fail_Dodge;
            }

            // 가드
            if (result == EApplyDamageResult.Success && isGuardEnabled)
            {
                // The guard faces from the unit toward the position it is currently looking at.
                var colliderDirection = CurrentLookingPosition - (Vector2)transform.position; //공격 데미지가 발생한주체의 위치를 구함
                if (Mathf.Abs(guardAngleOffset) > float.Epsilon)
                {
                    // A non-zero offset rotates that facing by guardAngleOffset before the cone
                    // test.
                    colliderDirection = BratavexUtility.GetVector2FromAngle(BratavexUtility.GetAngleFromVector(colliderDirection.normalized) + guardAngleOffset); //가드 중심각을 가드 각도만큼 옮겨주는 이유는 각도가 돌아가기때문임
                }

                // damage.direction is the way the attack travels, so a hit coming straight at the
                // guard points against the facing and gives the most negative dot.
                var dotValue = Vector2.Dot(colliderDirection.normalized, damage.direction.normalized);
                // The threshold is the dot of the facing with a direction turned half the guard
                // angle away from the reversed facing. It marks the edge of the guard cone.
                var guardToDotValue = Vector2.Dot(colliderDirection.normalized, BratavexUtility.GetVector2FromAngle(BratavexUtility.GetAngleFromVector(-colliderDirection.normalized) + guardAngle * 0.5f)); //가드 가능한 최대 각도

                // The guard holds when the attack direction is nearly zero length, or when its dot
                // is below the cone edge (more head-on than the edge).
                if (damage.direction.sqrMagnitude < 0.02f || dotValue < guardToDotValue) // 내적 결과가 최대 각도와 비교하여 작음(더 각도가 클 경우)
                {
                    // Guarding costs 10 MP, reduced by GuardResist as a percent and floored at 0.
                    // For example, a GuardResist of 30 makes the cost 7, and 120 makes it 0.
                    var guardDamage = 10f;

                    guardDamage -= guardDamage * GetCustomStat(ECustomStat.GuardResist) / 100f;
                    if (guardDamage < 0)
                    {
                        guardDamage = 0;
                    }

                    // The guard counts as perfect when it started less than PerfectGuardTime ago,
                    // with perfectGuardLatencyBonus subtracted from the elapsed time. A perfect
                    // guard halves the cost and pushes guardStartTimer back below zero by half the
                    // perfect window.
                    var isPerfectGuard = isPerfectGuardAvailable && (guardStartTimer - perfectGuardLatencyBonus) < PerfectGuardTime;
                    if (isPerfectGuard)
                    {
                        guardStartTimer = -perfectGuardTime * 0.5f;
                        guardDamage *= 0.5f;
                    }

                    // Marks the instance as blocked so later listeners such as OnGuardSucceeded
                    // see the failure.
                    damage.failed = EDamageFailType.Block;

                    if (TopdownRigidbody)
                    {
                        // Guard knockback applies only to bodies of mass 10 or less and is divided
                        // by mass. A mass of 2 gets half the push of a mass of 1.
                        if (TopdownRigidbody.mass <= 10f)
                            TopdownRigidbody.SetExternalForce(damage.direction * damage.externalForcePower / TopdownRigidbody.mass);
                    }

                    OnGuardSucceeded?.Invoke(damage, isPerfectGuard);
                    if (isPerfectGuard)
                    {
                        feedbacks.Add(new DamageFeedback(transform.position, DamageFeedback.EMsgType.PerfectGuard, 0, new Color(0f, 1f, 1f, 1f), damageFontSize_PerfectGuard, true, this, attacker));
                        RpcPerfectGuardFx(damage.damagePoint, BratavexUtility.GetAngleFromVector(damage.direction));
                    }
                    else
                    {
                        RpcGuardFx(damage.damagePoint, BratavexUtility.GetAngleFromVector(damage.direction));
                    }

                    if (OnCalculateDurabilityDamage != null)
                    {
                        // Each durability handler receives the previous handler's output. A plain
                        // delegate call would keep only the last return value, so the list is
                        // walked by hand to chain them.
                        foreach (var invocation in OnCalculateDurabilityDamage.GetInvocationList().Cast<CalculateDurabilityDamage>())
                        {
                            guardDamage = invocation(guardDamage);
                        }
                    }

                    // The cost is truncated to int before spending. The guard breaks once MP
                    // reaches 0, unless INFINITYMP is positive.
                    UseMp((int)guardDamage);
                    if (GetCustomStatUnsafe("INFINITYMP") <= 0 && mp <= 0)
                    {

                        // On a guard break the guard is marked unavailable and a restore timer is
                        // started. Effects and temporary invulnerability follow, and
                        // InactivateGuard runs after the break hooks.
                        isAvailableGuard = false;
                        OnGuardAvailabilityChanged?.Invoke(false);
                        guardAvailabilityRestoreTimer.SetTimer(0);
                        CreateEffectHUD("GUARDBREAK", "GuardBreak");

                        if(guardBreakFxPrefab != null)
                            SpriteFx.Pool.Spawn(guardBreakFxPrefab, transform.position).SetBodyYPos(TopdownActor.CenterYPos);
                        
                        if (guardBreakSoundEvent)
                            guardBreakSoundEvent.Play();
                        
                        StartTempInvulnerable();
                        
                        OnGuardBroken?.Invoke();
                        feedbacks.Add(new DamageFeedback(transform.position, DamageFeedback.EMsgType.GuardBreak, 0, Color.red, damageFontSize_GuardBreak, true, this, attacker));
                        InactivateGuard();
                    }


                    // The stagger length depends on staggeringLevel: 10 or less gives 0.2s, 11 to
                    // 30 gives 0.33s, anything higher gives 0.46s. For example, a level of 25
                    // gives 0.33s.
                    guardStaggerTimer.SetTimer(0f);
                    if (damage.staggeringLevel <= 10)
                        guardStaggerTimer.time = .2f;
                    else if (damage.staggeringLevel <= 30)
                        guardStaggerTimer.time = 0.33f;
                    else
                        guardStaggerTimer.time = 0.46f;

                    // The movement-block counter goes up only when a guard stagger begins, so
                    // further blocked hits during the stagger do not raise it again.
                    if (!guardStagger)
                    {
                        guardStagger = true;
                        NetworkblockMoveByInput = (sbyte)(blockMoveByInput + 1);
                    }

                    if (attacker)
                        attacker.OnAttackUnitFailed?.Invoke(this, damage);

                    result = EApplyDamageResult.Fail_Block;
                }
            }

            // 회피 무적 도 아니고 가드도 아닐 때
            if (result == EApplyDamageResult.Success)
            {
                // OnCalculateDamage handlers can cancel the hit by setting damage.failed. Dodge
                // maps to Fail_Dodge, Deny to Fail_Absolute, and every other value to Fail_Block.
                OnCalculateDamage?.Invoke(damage);

                if (damage.failed != EDamageFailType.None)
                {
                    if (attacker)
                        attacker.OnAttackUnitFailed?.Invoke(this, damage);

                    if (damage.failed == EDamageFailType.Dodge)
                        result = EApplyDamageResult.Fail_Dodge;
                    else if (damage.failed == EDamageFailType.Deny)
                        result = EApplyDamageResult.Fail_Absolute;
                    else
                        result = EApplyDamageResult.Fail_Block;
                }
            }

            if (result == EApplyDamageResult.Success)
            {
                // Evasion is capped at 10000 and mapped to a percent by 80·ln(stat/6200+1). For
                // example, 6200 gives about 55.5% and the cap gives about 76.8%.
                float evasionRate = GetCustomStat(ECustomStat.Evasion);

                if (evasionRate > 10000)
                    evasionRate = 10000;

                var resultEvasionRate = 100 * Mathf.Log(evasionRate / 6200 + 1) * 0.8f;
                // Flat ABSOLUTEEVASION and the hit's own absoluteEvasionPercent are added after
                // the curve. A negative total is clamped to 0, and a total of 100 or more always
                // evades.
                resultEvasionRate += GetCustomStatUnsafe("ABSOLUTEEVASION") + damage.absoluteEvasionPercent;
                if (resultEvasionRate < 0)
                    resultEvasionRate = 0;
                if (resultEvasionRate >= Random.Range(0, 100f))
                {
                    feedbacks.Add(
                        new DamageFeedback(
                            transform.position,
                            DamageFeedback.EMsgType.Evade,
                            0,
                            new Color(0.4882f, 1f, 0.7411f, 1f),
                            damageFontSize_ArmorBreak,
                            true,
                            this,
                            attacker

                        )
                    );

                    OnEvade?.Invoke(damage);

                    // Random evasion reports Fail_Block, not Fail_Dodge.
                    result = EApplyDamageResult.Fail_Block;
                }
            }
        }


        if (result == EApplyDamageResult.Success)
        {
            {
                // 공격 유닛에 의한 추가 대미지 계산
                var inflictedDamage = damage.damage;
                // True damage is kept separate and added only after defense reduction, so defense
                // never shrinks it.
                var addedDamage = 0;
                var criticalHitDesignatedChance = damage.criticalChancePercent;

                var ignoreDefense = damage.ignoreDefense;

                // Percent bonuses come from the attacker and, when it has a leader, from that
                // leader as well.
                var allDamageBonus = 0;
                var followerCritical = 0;
                if (attacker)
                {
                    allDamageBonus = attacker.GetCustomStat(ECustomStat.AllDamageBonus);

                    var networkLeader = attacker.NetworkLeader;

                    // 팔로워 ~% 대미지
                    float followerDamage;

                    // 팔로워 협상 대미지
                    float followerNegotiationDamage;

                    if (networkLeader)
                    {
                        // FOLLOWERCRITICAL is divided by 100 before being added to the crit chance
                        // percent.
                        criticalHitDesignatedChance = criticalHitDesignatedChance + networkLeader.GetCustomStat("FOLLOWERCRITICAL") / 100f;
                        
                        followerCritical = networkLeader.GetCustomStatUnsafe("FOLLOWERCRITICALCONTRIBUTE");
                        if (followerCritical > 0)
                        {
                            // A share of the leader's CRITICAL stat is passed to the follower. For
                            // example, CRITICAL 2000 with a contribution of 50 gives
                            // 2000·50·0.01/100 = 10 extra crit points.
                            var rateGap = networkLeader.GetCustomStatUnsafe("CRITICAL") * followerCritical * 0.01f / 100f;
                            if (Mathf.Abs(rateGap) > Mathf.Epsilon)
                            {
                                Debug.Log("플레이어 스탯 일부 반영되어 추가된 크리티컬 보너스 (%) : " + rateGap);
                            }
                            
                            criticalHitDesignatedChance += rateGap;
                        }
                        
                        // 팔로워 ~% 대미지 계산
                        followerDamage = damage.damage * networkLeader.GetCustomStatUnsafe("FOLLOWERDAMAGE") / 100f;

                        // The leader's Negotiation stat adds damage only when ADVANCED_NEGOTIATION
                        // is at least 1.
                        if (networkLeader.GetCustomStat(ECustomStat.ADVANCED_NEGOTIATION) >= 1)
                        {
                            followerNegotiationDamage = damage.damage * (networkLeader.GetCustomStat(ECustomStat.Negotiation) / 100f);
                        }
                        else
                        {
                            followerNegotiationDamage = 0f;
                        }


                        allDamageBonus += networkLeader.GetCustomStat(ECustomStat.AllDamageBonus);
                    }
                    else
                    {
                        followerDamage = 0f;
                        followerNegotiationDamage = 0f;
                    }

                    // Every bonus is a percent of the base damage.damage, so bonuses add rather
                    // than compound. For example, base 100 with AllDamageBonus 20 and
                    // FOLLOWERDAMAGE 10 gives 130.
                    var resultAllDamageBonus = damage.damage * (allDamageBonus / 100f);

                    var eliteDamage = 0f;
                    // ELITEDAMAGE applies only against Boss and Miniboss units.
                    if(this.monsterType == EMonsterType.Boss || this.monsterType == EMonsterType.Miniboss) {
                        eliteDamage += damage.damage * attacker.GetCustomStatUnsafe("ELITEDAMAGE") / 100f;
                    }

                    // 최종 추가 대미지
                    inflictedDamage += resultAllDamageBonus + followerDamage + followerNegotiationDamage + eliteDamage;
                    if (damage.damageType == EDamageType.ElementalEffectDamage)
                    {
                        // Any elemental-effect damage gets POISONDEBUFFDAMAGEBONUS as a percent of
                        // the total after the other bonuses.
                        var poisonedDebuffAdditionalDamage = inflictedDamage * attacker.GetCustomStatUnsafe("POISONDEBUFFDAMAGEBONUS") / 100f;
                        inflictedDamage += poisonedDebuffAdditionalDamage;
                    }

                    addedDamage = attacker.GetCustomStat(ECustomStat.TrueDamage);

                    ignoreDefense += attacker.GetCustomStatUnsafe("IGNOREDEFENSE");
                }

                // Crit chance is in percent. Execution is possible only with a positive EXECUTION
                // stat, and its chance is whatever exceeds 100, clamped to 0–100. For example, a
                // chance of 130 gives a 30% execution roll; if that fails, the crit roll against
                // 130 always succeeds.
                if (criticalHitDesignatedChance > 0)
                {
                    var isExecutionAttack = attacker && attacker.GetCustomStat(ECustomStat.EXECUTION) > 0;

                    //리더가 크리티컬 스탯을 갖고 있을시 리더 스탯 적용
                    if(followerCritical > 0) {
                        // When the follower draws crit from its leader, the leader's EXECUTION
                        // stat decides execution instead of the attacker's own.
                        isExecutionAttack = attacker.NetworkLeader.GetCustomStat(ECustomStat.EXECUTION) > 0;
                    }

                    if (isExecutionAttack) {
                        float executionChance = Mathf.Clamp(criticalHitDesignatedChance - 100, 0, 100);
                        if (Random.Range(0f, 100f) < executionChance)
                            damage.isExecutionAttack = true;
                    }

                    // These flags are only ever set here, never cleared, so an instance that
                    // arrives already flagged keeps its flag.
                    if (!damage.isExecutionAttack && Random.Range(0f, 100f) < criticalHitDesignatedChance)
                        damage.isCriticalAttack = true;
                }
                
                var criticalDamageRate = damage.criticalDamageRate;
                if (followerCritical > 0)
                {
                    // The leader's CriticalDamageBonus is scaled by the contribution percent and
                    // truncated to int before being added.
                    var rateGap = attacker.NetworkLeader.GetCustomStat(ECustomStat.CriticalDamageBonus) * followerCritical * 0.01f;
                    if (Mathf.Abs(rateGap) > Mathf.Epsilon)
                    {
                        Debug.Log("플레이어 스탯 일부 반영되어 추가된 크리티컬 대미지 보너스 (%) : " + rateGap);
                    }

                    criticalDamageRate += (int)rateGap;
                }
                
                // Execution adds the crit bonus twice. For example, with rate 50 and 200 damage, a
                // crit gives 300 and an execution gives 400.
                if (damage.isExecutionAttack)
                    inflictedDamage += inflictedDamage * (criticalDamageRate / 100f) * 2;
                else if (damage.isCriticalAttack)
                    inflictedDamage += inflictedDamage * (criticalDamageRate / 100f);

                // The stun is applied whatever damage finally lands, even if it ends up absorbed.
                if (damage.stun)
                    StartStun(1.25f);


                var shieldDiff = 0f;

                // Defense curve: reduction is damage·ln(stat/40+1)·0.445, capped at the damage.
                // For example, a stat of 40 removes about 30.8%. FOLLOWERDEFENSE from this unit's
                // own leader is added to the stat first.
                if (inflictedDamage > 0)
                {
                    // 자신의 각종 데미지경감 스탯을 계산
                    float damageReductionStatUnsafe = GetCustomStat(ECustomStat.DamageReduction);
                    if(NetworkLeader) {
                        damageReductionStatUnsafe += NetworkLeader.GetCustomStatUnsafe("FOLLOWERDEFENSE");
                    }

                    var damageReduction = 0f;
                    if (damageReductionStatUnsafe > 0)
                    {
                        damageReduction = inflictedDamage * Mathf.Log(damageReductionStatUnsafe / 40 + 1) * 0.445f;
                        if (damageReduction > inflictedDamage)
                            damageReduction = inflictedDamage;
                    }
                    else if (damageReductionStatUnsafe < 0)
                    {
                        // A negative stat turns the reduction negative, which raises damage. For
                        // example, -20 adds 20%.
                        damageReduction = inflictedDamage * damageReductionStatUnsafe / 100;
                    }
                    else
                    {
                        damageReduction = 0;
                    }

                    if (ignoreDefense > 0)
                    {
                        // ignoreDefense is a percent of the reduction to cancel, so 100 removes
                        // all of it. It scales negative reductions the same way.
                        damageReduction = damageReduction * (1 - ignoreDefense / 100f);
                    }

                    inflictedDamage -= damageReduction;
                    inflictedDamage += addedDamage;

                    var toughness = GetCustomStatUnsafe("TOUGHNESS");
                    // Toughness is subtracted as a flat amount. The result is floored at 1, so any
                    // hit reaching this point deals at least 1 before shield.
                    inflictedDamage -= toughness;
                    if (inflictedDamage < 1)
                    {
                        inflictedDamage = 1;
                    }

                    if (Shield > 0)
                    {
                        var beforeShield = Shield;

                        // UseShield returns the damage left after the shield. The amount absorbed
                        // is measured from Shield before and after the call, not from the return
                        // value.
                        inflictedDamage = UseShield(inflictedDamage);

                        var afterShield = Shield;

                        shieldDiff = beforeShield - afterShield;
                    }
                }

                // With MPSHIELD, MP absorbs damage. If MP is short, it drops to 0, its regen timer
                // restarts and the rest goes through. Otherwise MP pays the whole amount and
                // nothing reaches HP. OnDamagedMP reports the MP actually lost.
                if(GetCustomStatUnsafe("MPSHIELD") > 0) {
                    int temporaryMp = mp;
                    if(mp < inflictedDamage) {
                        inflictedDamage -= mp;
                        
                        Networkmp = 0;

                        mpJustUsed = true;
                        mpPeaceRegenTimer.SetTimer(0);
                    } else {
                        UseMp((int)inflictedDamage);
                        inflictedDamage = 0;
                    }

                    if(temporaryMp > mp) {
                        OnDamagedMP?.Invoke(temporaryMp - mp);
                    }
                }

                // Stagger is checked only when no super armor is left before this hit. variation
                // is staggeringLevel minus staggerResist, less another 100 in the Fire attack
                // phase.
                if (remainingSuperArmor <= 0)
                {
                    var variation = damage.staggeringLevel - staggerResist;
                    if(this.attackPhase == EMonsterAttackPhase.Fire) {
                        variation -= 100;
                    }
                    if (variation >= minStaggerResponseCut)
                    {
                        // 피격 상태 (밀쳐지는 느낌)
                        var additionalDamageAccelType = 0;
                        var percentage = 0f;

                        // Tiers: 5–49 is a stagger scaled by (v-5)/40, 50–99 a break scaled by
                        // (v-50)/50, and 100 or more a down scaled by (v-100)/60. For example,
                        // v=70 gives type 2 at 0.4. Values under 5 start nothing, even if they
                        // pass minStaggerResponseCut.
                        if(variation >= 5) {
                            if (variation < 50)
                            { // 경직
                                additionalDamageAccelType = 1;
                                percentage = (variation - 5) / 40f;
                            }
                            else if (variation < 100)
                            { // 브레이크
                                additionalDamageAccelType = 2;
                                percentage = (variation - 50) / 50f;
                            }
                            else
                            { // 다운 
                                additionalDamageAccelType = 3;
                                percentage = (variation - 100) / 60f;
                            }
                        }

                        if (additionalDamageAccelType > 0)
                            StartHitFeedback(additionalDamageAccelType, percentage);
                    }
                }

                if (shieldDiff > 0)
                    AddReceivedShieldDamage(shieldDiff);


                // 대미지 알림
                if (inflictedDamage > 0)
                {
                    // Super Armor 계산
                    if (remainingSuperArmor > 0)
                    {
                        // Armor loses the damage plus IGNORESUPERARMOR percent of it. The HP
                        // damage that still goes through is cut to 50% when the hard-mode
                        // ENHANCEDSUPERARMOR value is positive, and to 65% otherwise. For example,
                        // 100 damage with IGNORESUPERARMOR 50 takes 150 armor and 65 HP.
                        var destroyArmorDamage = inflictedDamage;
                        if (attacker)
                            destroyArmorDamage += inflictedDamage * attacker.GetCustomStatUnsafe("IGNORESUPERARMOR") / 100f;
                        
                        NetworkremainingSuperArmor = remainingSuperArmor - destroyArmorDamage;

                        if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("ENHANCEDSUPERARMOR", out int hpValue))
                        {
                            if (hpValue > 0)
                                inflictedDamage *= 0.5f;
                            else
                                inflictedDamage *= 0.65f;
                        }
                        else
                        {
                            inflictedDamage *= 0.65f;
                        }

                        // When this hit empties the armor, super armor is turned off and the heavy
                        // hit reaction and break effect play.
                        if (remainingSuperArmor <= 0)
                        {
                            TurnOffSuperArmor();

                            //피격상태
                            StartHitFeedback(5);

                            RpcCreateSuperArmorBreakFx(transform.position, TopdownActor.CenterYPos);

                            if (!UIManager.Instance.IsHidden)
                                feedbacks.Add(new DamageFeedback(transform.position, DamageFeedback.EMsgType.GuardBreak, 0, new Color(0.7f, 1f, 0.7f, 1f), damageFontSize_ArmorBreak, false, null, null));
                        }
                    }

                    // Capping at current HP keeps damageResult and the recorded damage equal to
                    // the HP actually lost.
                    if (inflictedDamage > hp)
                        inflictedDamage = hp;


                    // damageResult is truncated to int. The popup below shows this value, not the
                    // float that was subtracted.
                    damage.damageResult = (int)inflictedDamage;

                    Networkhp = hp - inflictedDamage;

                    // System damage changes HP but is left out of the received-damage record.
                    if(!damage.isSystemDamage)
                        AddReceivedDamage(inflictedDamage);


                    // 대미지 HP바 표시 여부 갱신
                    if (showHPBarWhenDamaged && showHPBar != 1) // 공격을 당하면 체력 바가 표시되는 객체 일시 체력 바를 표시
                        NetworkshowHPBar = 1;
                    
                    OnHpChangedServerside?.Invoke(hp);

                    CombatManager.Instance.SendCreatureApplyDamage(this, damage);
                }

                if (damage.showDamage && !damage.isSystemDamage && !UIManager.Instance.IsHidden)
                {
                    // The popup colour comes from the element unless a custom colour was set, for
                    // example the chaos colour above.
                    var color = CombatManager.Instance.GetElementalDamageColor(damage.elementalType);
                    if (damage.useCustomColor)
                        color = damage.color;

                    var msgType = DamageFeedback.EMsgType.Normal;
                    if (damage.isExecutionAttack)
                        msgType = DamageFeedback.EMsgType.Execution;
                    else if (damage.isCriticalAttack)
                        msgType = DamageFeedback.EMsgType.Critical;

                    if (inflictedDamage > 0)
                    {
                        feedbacks.Add(
                            new DamageFeedback(
                                damage.damagePoint,
                                msgType,
                                Mathf.RoundToInt(damage.damageResult),
                                color,
                                damageFontSize,
                                true,
                                this,
                                attacker
                            )
                        );
                    }

                    // Shield absorption gets a second popup in grey with font size 0.
                    if (shieldDiff > 0)
                    {
                        color = new Color(0.7f, 0.7f, 0.7f);

                        feedbacks.Add(
                            new DamageFeedback(
                                damage.damagePoint,
                                msgType,
                                Mathf.RoundToInt(shieldDiff),
                                color,
                                0,
                                true,
                                this,
                                attacker
                            )
                        );
                    }
                }

                // 각종 훅킹
                if (inflictedDamage > 0)
                {
                    // OnDamagedServerside fires only when HP was actually lost, so a hit fully
                    // absorbed by shield or MP does not trigger it.
                    OnDamagedServerside?.Invoke(damage);
                }

                // Clients are told about the hit when HP or shield changed.
                if (inflictedDamage > 0 || shieldDiff > 0)
                    RpcApplyDamage(new DamageData(damage.damageType, damage.elementalType, inflictedDamage, damage.damagePoint));

                if (attacker)
                {
                    // OnAttackUnit fires for every hit that reached the pipeline, even one fully
                    // absorbed by MP.
                    attacker.OnAttackUnit?.Invoke(this, damage);

                    if (attacker.NetworkLeader)
                        attacker.NetworkLeader.OnAttackUnitAsLeader?.Invoke(this, attacker, damage);

                    // 디버프 버프 처리 (직접 공격만: 디버프 자신의 피해가 디버프를 다시 걸지 않도록)
                    if (CombatManager.Instance && damage.fromType == EDamageFromType.DirectAttack)
                    {
                        // 화상
                        {
                            // Each debuff has its own independent percent roll, so a single direct
                            // attack can apply burn, frostbite and electric together.
                            var chance = attacker.GetCustomStatUnsafe("DIRECTATTACKBURN");
                            if (chance > 0 && Random.Range(0f, 100f) <= chance)
                            {
                                var prefab = CombatManager.Instance.burnDebuffPrefab;
                                if (prefab)
                                    ApplyDebuff(prefab, attacker);
                            }
                        }

                        // 동상
                        {
                            var chance = attacker.GetCustomStatUnsafe("DIRECTATTACKFROSTBITE");
                            if (chance > 0 && Random.Range(0f, 100f) <= chance)
                            {
                                var prefab = CombatManager.Instance.frostbiteDebuffPrefab;
                                if (prefab)
                                    ApplyDebuff(prefab, attacker);
                            }
                        }

                        // 감전
                        {
                            var chance = attacker.GetCustomStatUnsafe("DIRECTATTACKELECTRIC");
                            if (chance > 0 && Random.Range(0f, 100f) <= chance)
                            {
                                var prefab = CombatManager.Instance.electricDebuffPrefab;
                                if (prefab)
                                    ApplyDebuff(prefab, attacker);
                            }
                        }
                    }
                }

                if (inflictedDamage > 0 && attacker) // 피격 유닛이 공격 유닛 HP 관련 스킬
                {
                    // Against dummies, HP steal is skipped but MP steal still applies.
                    if(this.monsterType != EMonsterType.Dummy) { //허수아비 타격시 체력 흡수 스킬 적용 방지
                        var hp = 0f;
                        var hpStatUnsafe = attacker.GetCustomStat(ECustomStat.HPSteal);
                        if (hpStatUnsafe > 0)
                        {
                            // Steal rates are per mille. For example, an HPSteal of 50 on 200
                            // damage heals 10; the stat and the hit's own hpSteal add together.
                            hp += inflictedDamage * (hpStatUnsafe / 1000f);
                        }

                        if (damage.hpSteal > 0)
                        {
                            hp += inflictedDamage * (damage.hpSteal / 1000f);
                        }
                        

                        if (hp > 0f)
                            attacker.Heal(hp);
                    }

                    var mpStatUnsafe = attacker.GetCustomStat(ECustomStat.MPSteal);
                    if (mpStatUnsafe > 0)
                    {
                        var mp = inflictedDamage * (mpStatUnsafe / 1000f);
                        attacker.HealMp(mp);
                    }
                }

                // Knockback applies only to bodies of mass 10 or less, scaled by 1/mass.
                if (Mathf.Abs(damage.externalForcePower) > float.Epsilon && TopdownRigidbody)
                {
                    if (TopdownRigidbody.mass <= 10f)
                        TopdownRigidbody.SetExternalForce(damage.direction * damage.externalForcePower / TopdownRigidbody.mass);
                }

                // HP 확인후 사망처리
                if (hp <= 0)
                {
                    // Each spare life revives the unit at 60% of MaxHp, clears super armor and
                    // grants revive invulnerability. Die runs only once every spare life has been
                    // used.
                    if (additionalLifeUsed < additionalLife)
                    {
                        StartHitFeedback(5);
                        NetworkremainingSuperArmor = 0.0f;
                        StartReviveInvulnerable();
                        NetworkadditionalLifeUsed = (sbyte)(additionalLifeUsed + 1);
                        RpcCreateAdditionalLifeFx();

                        Networkhp = MaxHp * 0.6f;
                        OnHpChangedServerside?.Invoke(hp);

                        WriteLog("Player Revived!", Color.white);
                    }
                    else
                    {
                        Die(5, damage);
                    }
                }

                if (inflictedDamage > 0 || shieldDiff > 0)
                {
                    // 가시 처리
                    if (!IsDead && attacker)
                    {
                        // Thorns equal DamageReduction times Thorns over 100. For example, 40 and
                        // 25 give 10.
                        var thorns = GetCustomStat(ECustomStat.DamageReduction) * GetCustomStat(ECustomStat.Thorns) / 100f; // 피격유닛의 방어력(get_actual_def_rate) * 가시

                        if (thorns > 0)
                        {
                            // Thorns come back as a fresh instance from this unit with
                            // EDamageFromType.None. Run through the attacker's own ApplyDamage,
                            // they go through all of that unit's checks but cannot trigger the
                            // direct-attack debuffs.
                            var abilityDmg = DamageInstance.GetDamage(this, "Ability_Thorns", transform.position, 0xffffffff, thorns, EDamageType.Slice, EDamageFromType.None, default, 0);

                            // Guard에 대한 재계산은 거치지 않음. (굳이 Miss 판정이 필요하다고 생각하지 않음)
                            attacker.ApplyDamage(abilityDmg);
                        }
                    }
                }

                // 히트 무적
                if (hasHitInvincible && damage.damageType != EDamageType.ElementalEffectDamage)
                {
                    // Hit invincibility follows any non-elemental hit, including falls, and
                    // records whether the hit was a fall.
                    if (damage.damageType == EDamageType.Fall)
                        invincibleType = EInvincibleType.Fall;
                    else
                        invincibleType = EInvincibleType.Normal;
                    invincibleTimer = 0;
                    isHitInvincibleEnabled = true;
                }

                // 히트모션 처리
                if (damage.damageType != EDamageType.ElementalEffectDamage &&
                    damage.damageType != EDamageType.Fall)
                {
                    if (hasHitInvincible)
                    {
                        invincibleTimer = 0;
                        isHitInvincibleEnabled = true;
                    }

                    var position = transform.position;
                    // The hit effect spawns at the impact point only when useRealHitPositionFx is
                    // set; otherwise it spawns at the unit.
                    if (useRealHitPositionFx)
                        position = damage.damagePoint;

                    if (inflictedDamage > 0)
                    {
                        // Blood spawns only when HP was lost and is rotated to match the attack
                        // direction.
                        var bloodFx = ParticleFx.Pool.Spawn("Blood", position + new Vector3(0, 0.0001f), null);
                        bloodFx.SetBodyYPos(TopdownActor.CenterYPos);
                        bloodFx.SetRotation(new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(damage.direction)));
                    }
                }

                // The base class runs last, after HP, death and reactions are settled.
                base.ApplyDamage(damage);
            }
        }

        // 메세지 전송
        RpcShowAllDamageParticles(feedbacks.ToArray());

        // Failed hits also reach this point, so their Block, Evade and GuardBreak popups are still
        // sent.
        return result;
    }
}
