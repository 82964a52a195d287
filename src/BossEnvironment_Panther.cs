/*
 * Marks a rush box and a clone-shuriken circle, both as 2D offsets from the arena's position.
 */
using UnityEngine;

public class BossEnvironment_Panther : BossEnvironment
{
    public Vector2 rushOffset = new Vector2(-1, 0);
    public Vector2 rushSize = new Vector2(18, 10);
    public Vector2 cloneShurikenCloneAreaOffset;
    public float cloneShurikenCloneAreaRadius = 6.0f;

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        // The position is cut to 2D and the offset added, so z is dropped; by default the 18 by 10
        // box is centred one unit left.
        Gizmos.DrawWireCube((Vector3)((Vector2)transform.position + rushOffset), rushSize);
        Gizmos.DrawWireSphere((Vector3)((Vector2)transform.position + cloneShurikenCloneAreaOffset), cloneShurikenCloneAreaRadius);
    }
}
