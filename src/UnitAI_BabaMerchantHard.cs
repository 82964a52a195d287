/*
 * Runs the hard Baba Merchant's AI. It keeps the unit's networked battleMode flag in step with
 * whether an enemy is found, fires a pair of spears on a fixed timer, and rotates through melee
 * and laser attacks in a fixed order. When the unit is idle it also runs a three-phase
 * wall-evasion routine: detect nearby tiles, dash toward the most open of four sampled directions,
 * then stop after a short time. Any non-idle state from the unit stops movement and skips both
 * evasion and attacks, but spears still fire before that check.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class UnitAI_BabaMerchantHard : UnitAI_NewBasic
{
    public Unit_BabaMerchantHard unitBabaMerchantHard;
    public Timer tryAttackTimer = new Timer(0.5f);
    public Timer spearTimer = new Timer(6);

    [Header("Evade Wall")]
    public int currentEvadeWallPhase = 0;
    public Timer evadeWallTimer = new Timer(3);
    public Timer evadeWallDirectionTimer = new Timer(0.5f);
    public Vector2 evadeWallDirection = Vector2.zero;

    /// <summary>
    /// Queue of attack ids rotated front to back; filled once and never emptied afterwards.
    /// </summary>
    private List<int> patternRoundRobin = new();

    protected override void OnAIUpdate_PeacefulState()
    {
        base.OnAIUpdate_PeacefulState();

        if (unitBabaMerchantHard.battleMode)
        {
            // Written through the networked setter so the change reaches clients, and only when
            // the value differs.
            unitBabaMerchantHard.NetworkbattleMode = false;
        }
    }

    private RaycastHit2D[] tileHits = new RaycastHit2D[3];

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if (!unitBabaMerchantHard.battleMode)
        {
            unitBabaMerchantHard.NetworkbattleMode = true;
        }

        // Spear pattern
        if (spearTimer.Update(Time.deltaTime))
        {
            unitBabaMerchantHard.FireSpear(CurrentTarget.transform.position);
            // The second spear aims at the target shifted vertically by an integer from -10 to 9,
            // as the int overload of Random.Range excludes 10.
            unitBabaMerchantHard.FireSpear(CurrentTarget.transform.position + new Vector3(0, Random.Range(-10,10),0));
        }

        // Spears are handled above this return, so they keep firing while the unit is busy in
        // another state.
        if (unitBabaMerchantHard.state != Unit_BabaMerchantHard.EState.Idle)
        {
            Avatar.Stop();
            return;
        }

        // Evade Wall
        if (currentEvadeWallPhase == 0)
        {
            if (evadeWallTimer.Update(Time.deltaTime))
            {
                // A zero-length circle cast of radius 1.5 acts as an overlap test: any tile
                // collider within 1.5 units of the unit starts evasion.
                int findWallCount = Physics2D.CircleCastNonAlloc(unitBabaMerchantHard.transform.position, 1.5f, Vector2.zero, tileHits, 0, CombatManager.TileLayerMask);
                if (findWallCount > 0)
                {
                    currentEvadeWallPhase = 1;
                }
            }

            Vector2 direction = (Vector2)CurrentTarget.transform.position - (Vector2)transform.position;

            // Chases only beyond 5 units and otherwise holds still, so the unit keeps some
            // distance from its target.
            if (direction.magnitude > 5)
            {
                if (IsPathAvailable)
                {
                    Vector3 pathDirection = CurrentPathNode - transform.position;
                    if (pathDirection.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(pathDirection);
                    }
                }
                else
                {
                    Avatar.Move(direction);
                }
            }
            else
            {
                Avatar.Stop();
            }
        }
        else if (currentEvadeWallPhase == 1)
        {
            float maxDistance = 0f;
            float bestAngle = 0f;
            // Samples one random angle in each 90-degree quadrant and keeps the one whose 10-unit
            // ray travels farthest before hitting a tile; if every ray hits at distance 0,
            // bestAngle stays 0 and the unit moves along +x.
            for (int i = 0; i < 4; i++)
            {
                // 무작위 방향 선택
                float angle = Random.Range(i * 90f, (i + 1) * 90f) * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                RaycastHit2D hit = Physics2D.Raycast(unitBabaMerchantHard.transform.position, dir, 10f, CombatManager.TileLayerMask);

                // 전방에 벽이 없으면 최대 거리, 있으면 벽까지 거리
                float distance = hit.collider != null ? hit.distance : 10f;
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    bestAngle = angle * Mathf.Rad2Deg; // 다시 각도로 변환
                }
            }
            // 각도를 라디안으로 변환하여 Vector2로 만들기
            Vector2 direction = new Vector2(Mathf.Cos(bestAngle * Mathf.Deg2Rad), Mathf.Sin(bestAngle * Mathf.Deg2Rad));
            currentEvadeWallPhase = 2;
            // Move is issued once here; phase 2 does not call Move again and only waits for
            // evadeWallDirectionTimer before stopping.
            Avatar.Move(direction);
        }
        else if (currentEvadeWallPhase == 2)
        {
            if (evadeWallDirectionTimer.Update(Time.deltaTime))
            {
                Avatar.Stop();
                currentEvadeWallPhase = 0;
            }
        }


        if (tryAttackTimer.Update(Time.deltaTime))
        {
            // First fill only: ids 0, 1 and 2, plus a second 2 when Random.Range(0,3) returns 1 or
            // 2, a two-in-three chance decided once for the unit's lifetime.
            if(patternRoundRobin.Count == 0)
            {
                patternRoundRobin.Add(0);
                patternRoundRobin.Add(1);
                patternRoundRobin.Add(2);

                int rand = Random.Range(0,3);
                if(rand != 0)
                    patternRoundRobin.Add(2);
            }

            int pattern = patternRoundRobin[0];
            patternRoundRobin.RemoveAt(0);
            // Rotates the queue instead of consuming it; for [0,1,2,2] the order repeats Stomp,
            // RotateLaser, BasicAttack, BasicAttack.
            patternRoundRobin.Add(pattern);

            switch(pattern)
            {
                case 0:
                    unitBabaMerchantHard.Stomp();
                    break;
                case 1:
                    unitBabaMerchantHard.RotateLaser();
                    break;
                case 2:
                    unitBabaMerchantHard.BasicAttack();
                    break;
                default:
                    break;
            }
        }  
    }
}
