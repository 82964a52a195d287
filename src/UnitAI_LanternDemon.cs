/*
 * Makes a support demon stay near its most injured ally instead of the enemy. About every two
 * seconds, or every second while it follows no ally, it rebuilds the list of living non-hostile
 * units and picks the one with the lowest HpRatio. GetPathDestinationOnFoundEnemy then routes the
 * path to that ally. Movement uses a three-state mode with hysteresis: around followAllyDistance
 * when following an ally, and in a 3 to 8 unit band around the enemy when no ally exists. When
 * retreating from the enemy, it aims along its retreat direction.
 */
using Mirror;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitAI_LanternDemon : UnitAI_NewBasic
{
    /// <summary>
    /// Cleared at every refresh and tested with Unity's object truth check, so a destroyed ally
    /// counts as none.
    /// </summary>
    UnitAvatar currentFollowAlly;

    [Header("Lantern Demon")]
    public float followAllyDistance = 3f;
    Timer followAllyTargetUpdateTimer = new Timer(2f);
    List<UnitAvatar> currentAllies = new List<UnitAvatar>();

    Unit_LanternDemon lanternDemon;
    EApproachMovementType currentMovementType = EApproachMovementType.None;

    protected override void Awake()
    {
        base.Awake();
        lanternDemon = GetComponent<Unit_LanternDemon>();
    }

    /// <summary>
    /// While an ally is followed, the path nodes used in the Closer case lead to that ally rather
    /// than to the enemy.
    /// </summary>
    protected override Vector3 GetPathDestinationOnFoundEnemy()
    {
        if (currentFollowAlly)
        {
            return currentFollowAlly.transform.position;
        }
        else
        {
            return base.GetPathDestinationOnFoundEnemy();
        }
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        Vector3 vec;
        // Passing twice the frame time halves the wait while no ally is followed, so the 2 s timer
        // completes in about 1 s.
        if (followAllyTargetUpdateTimer.Update(Time.deltaTime * ((currentFollowAlly == null) ? 2f : 1f)))
        {
            currentFollowAlly = null;

            currentAllies.Clear();
            var allies = CombatManager.Instance.AllCreatures;
            for (int i = 0; i < allies.Count; i++)
            {
                var ally = allies[i];
                // Skips missing units, dead units, hostile units, this unit itself and every other
                // lantern demon. Any relation other than Hostile is kept.
                if (ally == null
                    || ally == Avatar
                    || ally.IsDead
                    || GetRelation(ally) == EUnitRelation.Hostile
                    || ally is Unit_LanternDemon
                    || ally.gameObject == gameObject)
                    continue;

                currentAllies.Add(ally);
            }

            if (currentAllies.Count > 0)
            {
                // OrderBy is stable, so among equal HpRatio values the earliest in AllCreatures
                // wins. With no candidates, currentFollowAlly stays null.
                currentFollowAlly = currentAllies.OrderBy(i => i.HpRatio).ToArray()[0];
            }
        }

        if (currentFollowAlly)
        {
            vec = (Vector2)(currentFollowAlly.transform.position - transform.position);
            var distance = vec.magnitude;
            // With the default followAllyDistance of 3: closer than 1.5, the unit backs off until
            // 3 away; beyond 3, it approaches until within 2.5.
            if (currentMovementType == EApproachMovementType.None)
            {
                if (distance < followAllyDistance - 1.5f)
                {
                    currentMovementType = EApproachMovementType.Farther;
                }
                else if (distance > followAllyDistance)
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
            }
            else if (currentMovementType == EApproachMovementType.Closer)
            {
                if (distance <= followAllyDistance - 0.5f)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
            else if (currentMovementType == EApproachMovementType.Farther)
            {
                if (distance >= followAllyDistance)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
        }
        else
        {
            // With no ally, the enemy band applies: below 3 the unit retreats until 6 away, and at
            // 8 or more it approaches until within 4.
            vec = (Vector2)(CurrentTarget.transform.position - transform.position);
            var distance = vec.magnitude;
            if (currentMovementType == EApproachMovementType.None)
            {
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

        // currentMovementType carries over when the unit switches between following an ally and
        // facing the enemy, so a mode entered under one set of thresholds is ended by the other
        // set's exit rule.
        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                Avatar.Move(-vec);
                if (currentFollowAlly == null)
                {
                    // Only when fleeing the enemy does the unit aim, at a point 5 units away along
                    // its retreat direction.
                    Avatar.Aim((Vector2)(transform.position - vec.normalized * 5f));
                }
                break;
            case EApproachMovementType.Closer:
                if (IsPathAvailable)
                {
                    var vec2 = (Vector2)(CurrentPathNode - transform.position);
                    if (vec2.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(vec2);
                    }
                }
                else
                {
                    Avatar.Move(vec);
                }
                break;
        }
    }
}
