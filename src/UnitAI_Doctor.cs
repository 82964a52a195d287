/*
 * Steers a healer that either stays near the most hurt ally and heals it, or keeps its distance
 * from the enemy when no ally qualifies. A periodic scan fills currentAllies and sets
 * currentHealing, which also changes the destination returned by GetPathDestinationOnFoundEnemy.
 * Movement is a None/Closer/Farther state kept between frames. Each state switches at distances
 * with a gap between start and stop, so it does not flip every frame. tryAttackTimer decides both
 * the spacing kept from the ally and when StartHeal is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class UnitAI_Doctor : UnitAI_NewBasic
{
    [Header("Doctor")]
    public Timer tryAttackTimer = new Timer(3);

    // 타겟이 될 다른 캐릭터 정보를 갱신하는 타이머
    private Timer healingTargetUpdateTimer = new Timer(2f);
    // 자신을 제외한 아군 Avatar
    private List<UnitAvatar> currentAllies = new List<UnitAvatar>();
    // 힐 중인 아군
    private UnitAvatar currentHealing;


    private Unit_Doctor doctor;
    private EApproachMovementType currentMovementType;
    protected override void Awake()
    {
        base.Awake();
        doctor = GetComponent<Unit_Doctor>();
        // Each instance starts its heal timer with a random Ratio between 0 and 0.7.
        tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.7f);
    }

    protected override Vector3 GetPathDestinationOnFoundEnemy()
    {
        // Unity's object bool test is false for a destroyed ally as well as for null, so the path
        // then falls back to the enemy.
        if (currentHealing)
        {
            // 힐 중인 아군 방문
            return currentHealing.transform.position;
        }

        // 적 방문
        return base.GetPathDestinationOnFoundEnemy();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        float attackSpeedRatio = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedRatio);

        // 아군 찾기
        if (healingTargetUpdateTimer.Update(Time.deltaTime * (currentHealing == null ? 2f : 1f)))
        {
            // Cleared before the scan so an ally that no longer qualifies is dropped; it stays
            // null when no ally passes the filter.
            currentHealing = null;
            currentAllies.Clear();
            foreach (var avatar in CombatManager.Instance.GetAllCreatureInFaction(doctor.faction))
            {
                // Kept allies are alive and not this unit. The leader is excluded when
                // isIgnoreLeader is set, and other doctors when isIgnoreOtherDoctor is set.
                if (avatar && !avatar.IsDead
                    && (!doctor.isIgnoreLeader || Avatar.NetworkLeader == null || Avatar.NetworkLeader != avatar)
                    && (!doctor.isIgnoreOtherDoctor || (avatar as Unit_Doctor) == null)
                    && avatar.gameObject != gameObject)
                {
                    currentAllies.Add(avatar);
                }
            }
            if (currentAllies.Count > 0)
                currentHealing = (currentAllies.OrderBy(i => i.HpRatio).ToArray())[0];
        }

        Vector3 d;
        float distance;
        if (currentHealing)
        {
            // distance를 힐러와 아군간의 거리로 설정
            d = (Vector2)(currentHealing.transform.position - transform.position);
            distance = d.magnitude;

            // 거리에 따른 무브먼트 타입 결정
            if (currentMovementType == EApproachMovementType.None)
            {
                // While the heal is not ready, the doctor holds 2 to 6 units from the ally: it
                // backs off under 2 until it reaches 3, and closes in beyond 6 until it reaches 2.
                if (!tryAttackTimer.Check()) // 보호를 필요로하는 대상이 있는 상태의 근-원거리 분기
                {
                    if (distance < 2f)
                    {
                        currentMovementType = EApproachMovementType.Farther;
                    }
                    else if (distance > 6f)
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }
                }
                else
                {
                    // Once the heal is ready, it closes in beyond 1.33 until within 0.9, and backs
                    // off only when closer than 0.1, until it reaches 1.5.
                    if (distance < 0.1f)
                    {
                        currentMovementType = EApproachMovementType.Farther;
                    }
                    else if (distance > 1.33f)
                    {
                        currentMovementType = EApproachMovementType.Closer;
                    }
                }
            }
            else if (currentMovementType == EApproachMovementType.Closer)
            {

                if (!tryAttackTimer.Check())
                {
                    if (distance <= 2f)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
                else
                {
                    if (distance <= 0.9f)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
            }
            else if (currentMovementType == EApproachMovementType.Farther)
            {
                if (!tryAttackTimer.Check())
                {
                    if (distance >= 3f)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
                else
                {
                    if (distance >= 1.5f)
                    {
                        currentMovementType = EApproachMovementType.None;
                    }
                }
            }

            // 어택 조건 : 공격 가능 && 보호가 필요한 대상 존재
            if (distance < 1.33f && tryAttackTimer.Update(0))
            {
                // After a heal, the next one starts from a random Ratio between 0 and 0.3, a
                // narrower range than the 0 to 0.7 used at spawn.
                tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);
                doctor.StartHeal();
            }
        }
        else
        {
            // distance를 힐러와 타겟의 거리로 설정
            d = (Vector2)(CurrentTarget.transform.position - transform.position);
            distance = d.magnitude;

            // 거리에 따른 무브먼트 타입 결정
            if (currentMovementType == EApproachMovementType.None)
            {
                // Without an ally the doctor kites the enemy: it backs off under 3 until it
                // reaches 6, and closes in from 8 until it reaches 4.
                if (distance < 3f)
                {
                    currentMovementType = EApproachMovementType.Farther;
                }
                else if (distance >= 8f)
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
            }
            else if (currentMovementType == EApproachMovementType.Closer)
            {

                if (distance <= 4f)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
            else if (currentMovementType == EApproachMovementType.Farther)
            {
                if (distance >= 6f)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
        }



        // 무브먼트 타입에 따른 모빌리티 조정
        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                // d points toward the ally or the enemy, so -d moves straight away from it.
                Avatar.Move(-d);    //멀어지게
                // currenthealmng 없으면 현재 target의 어그로를 끄는 쪽으로 바라보며 뒤로 물러남
                if (currentHealing == null)
                    Avatar.Aim(transform.position - (Vector3)(d.normalized * 5));
                break;
            case EApproachMovementType.Closer:
                // A path node within 0.5 units is advanced and the frame ends without a Move.
                if (IsPathAvailable)
                {
                    Vector2 movePos = (Vector2)(CurrentPathNode - transform.position);
                    if (movePos.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                        return;
                    }
                    Avatar.Move((Vector2)movePos);
                }
                else
                {
                    Avatar.Move((Vector2)d);
                }
                break;

        }
    }
}
