/*
 * Marks a golem head position as an offset from the arena's base position.
 */
using UnityEngine;

public class BossEnvironment_MadArmadillo : BossEnvironment
{
    public Vector3 golemHeadPosition = Vector3.zero;

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        // No colour is set here, so the sphere uses the magenta left by the base.
        Gizmos.DrawWireSphere(transform.position + golemHeadPosition, 0.5f);
    }
}
