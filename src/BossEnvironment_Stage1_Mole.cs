/*
 * Marks railcar positions and a separate bomb railcar position, all as offsets from the arena's
 * position.
 */
using UnityEngine;

public class BossEnvironment_Stage1_Mole : BossEnvironment
{
    public Vector2[] railcarPositions;
    public Vector2 bombRailcarPosition;

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        Gizmos.color = Color.red;
        // The bomb railcar is red so it stands out from the white regular railcars.
        Gizmos.DrawWireSphere(transform.position + (Vector3)bombRailcarPosition, 0.2f);

        Gizmos.color = Color.white;
        foreach(var pos in railcarPositions)
            Gizmos.DrawWireSphere(transform.position + (Vector3)pos, 0.2f);
    }
}
