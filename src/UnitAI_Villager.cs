/*
 * Moves a unit relative to its found target without attacking, using a three-state mode with
 * hysteresis. None stops, Farther backs straight away, and Closer follows path nodes when a path
 * exists or heads straight at the target otherwise. Separate enter and leave distances keep the
 * mode from flickering at a boundary, and the selection gizmo draws all four radii.
 */
using UnityEngine;
using Mirror;

/// <summary>
/// 전투 없는 단순 유닛 AI워닝
/// </summary>
public class UnitAI_Villager : UnitAI_NewBasic
{
    [Header("Distance")]
    public float distanceNoneToFartherForIdle = 0.66f;
    public float distanceFartherToNoneForIdle = 2.2f;
    public float distanceNoneToCloserForIdle = 6f;
    public float distanceCloserToNoneForIdle = 4f;

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, distanceFartherToNoneForIdle);
        Gizmos.DrawWireSphere(transform.position, distanceNoneToFartherForIdle);

        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, distanceNoneToCloserForIdle);
        Gizmos.DrawWireSphere(transform.position, distanceCloserToNoneForIdle);
    }

    /// <summary>
    /// Persists between updates so the paired thresholds act as hysteresis; it starts at the enum's
    /// zero value.
    /// </summary>
    EApproachMovementType currentMovementType;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // Positions are flattened to 2D; dir points from this unit to the target.
        var dir = (Vector2)CurrentTarget.transform.position - (Vector2)transform.position;
        float dist = dir.magnitude;

        // With the defaults, None switches to Farther below 0.66 and to Closer above 6. Farther
        // returns to None at 2.2 or more and Closer at 4 or less, so an idle unit between 0.66 and
        // 6 stays put.
        if (currentMovementType == EApproachMovementType.None)
        {
            if (dist < distanceNoneToFartherForIdle)
            {
                currentMovementType = EApproachMovementType.Farther;
            }
            else if (dist > distanceNoneToCloserForIdle)
            {
                currentMovementType = EApproachMovementType.Closer;
            }
        }
        else if (currentMovementType == EApproachMovementType.Closer)
        {
            if (dist <= distanceCloserToNoneForIdle)
            {
                currentMovementType = EApproachMovementType.None;
            }
        }
        else if (currentMovementType == EApproachMovementType.Farther)
        {
            if (dist >= distanceFartherToNoneForIdle)
            {
                currentMovementType = EApproachMovementType.None;
            }
        }

        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                {
                    Avatar.Stop();
                    break;
                }
            case EApproachMovementType.Farther:
                {
                    Avatar.Move(-dir);
                    break;
                }
            case EApproachMovementType.Closer:
                {
                    if (IsPathAvailable)
                    {
                        Vector2 dirToPathNode = CurrentPathNode - transform.position;

                        // A node within 0.5 units counts as reached; the unit advances to the next
                        // node and does not move this update.
                        if (dirToPathNode.magnitude < 0.5f)
                        {
                            MoveNextPathNode();
                        }
                        else
                        {
                            Avatar.Move(dirToPathNode);
                        }
                    }
                    else
                    {
                        // Without a path it heads straight at the target.
                        Avatar.Move(dir);
                    }
                    break;
                }
        }
    }
}
