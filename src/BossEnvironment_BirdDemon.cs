/*
 * Marks the outer and inner tornado rectangles, each set by two corner transforms, and holds the
 * area-attack pattern sets.
 */
using UnityEngine;

public class BossEnvironment_BirdDemon : BossEnvironment
{
    [Header("Outer Tornato")]
    public Transform outLB;
    public Transform outRT;
    public Transform innerLB;
    public Transform innerRT;

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        Gizmos.color = Color.red;
        // Centre is the corners' midpoint and size their difference, so the corners must be placed
        // as left-bottom and right-top.
        Gizmos.DrawWireCube((outLB.position + outRT.position) * 0.5f, outRT.position - outLB.position);

        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube((innerLB.position + innerRT.position) * 0.5f, innerRT.position - innerLB.position);
    }

    [Header("Area Attack")]
    public GameObject[] areaAttackPatterns = new GameObject[0];
    public GameObject[] areaAttackPatterns_Hard = new GameObject[0];
}
