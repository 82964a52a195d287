/*
 * Drives a melee ghost that must both be within tryAttackRange of its looking position and have an
 * unblocked line to it before it attacks. A raycast against tile and pit layers runs about six
 * times a second, and its result is cached in canAttack between casts. While the line is blocked
 * or the target is too far, the ghost follows path nodes or moves straight at the target. Once it
 * can attack, it stops and swings each time the attack timer completes. While an attack is
 * playing, the whole update is skipped, so no timers advance and no movement changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UnitAI_LibraryGhost_Melee : UnitAI_NewBasic
{
    [Header("Ghost Melee")]
    public float tryAttackRange = 4f;
    public Timer tryAttackTimer = new Timer(2f);
    /// <summary>
    /// Spaces out raycasts; canAttack keeps the last cast's result between them.
    /// </summary>
    private Timer raycastTimer = new Timer(0.166f);

    [Header("랜덤 움직임")]
    public bool enabledRandomPatrol = false;
    private bool randomPatrol = false;
    public Timer randomPatrolStartTimer = new Timer(4f);
    public Timer randomPatrolTimer = new Timer(1.5f);

    /// <summary>
    /// Starts false, so until the first raycast completes the ghost treats the target as
    /// unreachable and keeps chasing.
    /// </summary>
    private bool canAttack;

    private Unit_LibraryGhost_Melee melee;

    protected override void Awake()
    {
        base.Awake();
        melee = GetComponent<Unit_LibraryGhost_Melee>();

        tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.7f);
    }
    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        // Returning here also freezes the attack and patrol timers until the swing ends.
        if (melee.IsAttacking) return;

        // Bonus attack speed is a percentage; a bonus of 20 gives a multiplier of 1.2.
        float multiply = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        tryAttackTimer.AddTimer(Time.deltaTime * multiply);

        //Analyse
        Vector2 vectorToTarget = Avatar.CurrentLookingPosition - (Vector2)transform.position;

        if (raycastTimer.Update(Time.deltaTime))
        {
            // Casts from the ghost's position toward the target for exactly the distance between
            // them, so a wall or pit lying beyond the target does not block the attack.
            var hit = Physics2D.Raycast((Vector2)transform.position, vectorToTarget.normalized, vectorToTarget.magnitude, CombatManager.TileLayerMask | CombatManager.PitLayerMask);
            if (hit)
            {
                canAttack = false;
            }
            else
            {
                canAttack = true;
            }
        }

        if (randomPatrol)
        {
            if (randomPatrolTimer.Update(Time.deltaTime))
            {
                EndRandomPatrol();
            }
        }
        else
        {
            // A blocked line sends the ghost along the path even when it is already within range,
            // so it can walk around the obstacle.
            if (!canAttack || vectorToTarget.magnitude > tryAttackRange)
            {
                if (IsPathAvailable)
                {
                    Vector2 direction = CurrentPathNode - transform.position;
                    if (direction.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(direction);
                    }
                }
                else
                {
                    Avatar.Move(vectorToTarget);
                }
            }
            else if (randomPatrolStartTimer.Update(Time.deltaTime))
            {
                // Only reached with a clear line and within range; the attack step below stops the
                // ghost again in the same frame.
                Avatar.Move(UnityEngine.Random.insideUnitCircle);
                randomPatrol = true;
            }
            else
            {
                Avatar.Stop();
            }
        }

        //Action
        if (canAttack && vectorToTarget.magnitude <= tryAttackRange)
        {
            // Clears any patrol and holds still before testing the attack timer, so the ghost
            // never swings while moving.
            EndRandomPatrol();
            Avatar.Stop();

            // A zero update only checks progress added by AddTimer; after a swing the timer
            // restarts at a random Ratio of 0 to 0.3.
            if (tryAttackTimer.Update(0))
            {
                tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);
                melee.Attack();
            }
        }
    }
    /// <summary>
    /// Resets patrol state and randomizes both patrol timers' Ratios so patrol timing varies
    /// between uses.
    /// </summary>
    private void EndRandomPatrol()
    {
        Avatar.Stop();

        //여기서 안멈추면 멈추는데 시간이 조금 걸려서 방향 적용이 늦어지기 때문에 멈추는 함수를 넣는것

        randomPatrol = false;
        randomPatrolStartTimer.Ratio = UnityEngine.Random.Range(0f, 0.5f);
        randomPatrolTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);
    }
}
