/*
 * Defines a boss arena as a rectangle of side offsets measured from the object's position, with
 * derived corners, centre and a Rect for code to query. Subclasses add arena-specific markers and
 * extend OnDrawGizmos, calling the base version first so the zone outline is always drawn under
 * their own shapes.
 */
using UnityEngine;

public class BossEnvironment : MonoBehaviour
{
    [Header("Boss Battle Area")]
    public float bossZoneLeftSide = -4;
    public float bossZoneRightSide = 4;
    public float bossZoneTopSide = 4;
    public float bossZoneBottomSide = -4;

    [Header("Additional Camera Offset")]
    public float leftCameraOutbound = 1;
    public float rightCameraOutbound = 1;
    public float topCameraOutbound = 4;
    public float bottomCameraOutbound = 1;

    public Vector3 BasePosition => transform.position;
    public Vector3 BossZoneBottomLeft => BasePosition + new Vector3(bossZoneLeftSide, bossZoneBottomSide);
    public Vector3 BossZoneTopRight => BasePosition + new Vector3(bossZoneRightSide, bossZoneTopSide);
    public Vector3 BossZoneCenter => (BossZoneBottomLeft + BossZoneTopRight) / 2;
    /// <summary>
    /// With the defaults and the base at (10, 2): bottom-left (6, -2), top-right (14, 6), giving
    /// Rect(6, -2, 8, 8). If a left value exceeds its right value, the width goes negative.
    /// </summary>
    public Rect BossZone
    {
        get
        {
            Vector3 bottomLeft = BossZoneBottomLeft;
            Vector3 topRight = BossZoneTopRight;

            return new Rect(bottomLeft.x, bottomLeft.y, topRight.x - bottomLeft.x, topRight.y - bottomLeft.y);
        }
    }

    protected virtual void OnDrawGizmos()
    {
        var pivotPos = transform.position;

        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(pivotPos + new Vector3(bossZoneLeftSide, bossZoneTopSide), pivotPos + new Vector3(bossZoneRightSide, bossZoneTopSide));
        Gizmos.DrawLine(pivotPos + new Vector3(bossZoneLeftSide, bossZoneTopSide), pivotPos + new Vector3(bossZoneLeftSide, bossZoneBottomSide));
        Gizmos.DrawLine(pivotPos + new Vector3(bossZoneRightSide, bossZoneTopSide), pivotPos + new Vector3(bossZoneRightSide, bossZoneBottomSide));
        Gizmos.DrawLine(pivotPos + new Vector3(bossZoneLeftSide, bossZoneBottomSide), pivotPos + new Vector3(bossZoneRightSide, bossZoneBottomSide));

        // Gizmos.color stays magenta after this method, so subclasses that draw without setting a
        // colour inherit it.
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(pivotPos + new Vector3(bossZoneLeftSide, bossZoneTopSide + topCameraOutbound), pivotPos + new Vector3(bossZoneRightSide, bossZoneTopSide + topCameraOutbound));
        Gizmos.DrawLine(pivotPos + new Vector3(bossZoneLeftSide - leftCameraOutbound, bossZoneTopSide + topCameraOutbound), pivotPos + new Vector3(bossZoneLeftSide - leftCameraOutbound, bossZoneBottomSide - bottomCameraOutbound));
        Gizmos.DrawLine(pivotPos + new Vector3(bossZoneRightSide + rightCameraOutbound, bossZoneTopSide + topCameraOutbound), pivotPos + new Vector3(bossZoneRightSide  + rightCameraOutbound, bossZoneBottomSide - bottomCameraOutbound));
        Gizmos.DrawLine(pivotPos + new Vector3(bossZoneLeftSide, bossZoneBottomSide - bottomCameraOutbound), pivotPos + new Vector3(bossZoneRightSide, bossZoneBottomSide - bottomCameraOutbound));
    }
}
