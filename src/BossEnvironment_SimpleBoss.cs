/*
 * Draws each fire start point with a radius-one sphere and an arrow pointing along that point's
 * own up direction.
 */
using UnityEngine;

public class BossEnvironment_SimpleBoss : BossEnvironment
{
    public Transform[] fireStartPoints = new Transform[0];

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        Gizmos.color = Color.red;
        foreach (var startTransform in fireStartPoints) {
            Gizmos.DrawWireSphere(startTransform.position, 1f);
            // The arrow is three units long, following the transform's rotation rather than world
            // up.
            GizmosExtensions.DrawArrowLine(startTransform.position, startTransform.position + startTransform.up * 3f);
        }
    }
}
