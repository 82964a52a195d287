/*
 * Draws editor markers for the placement references that an Askard fight reads from the scene.
 * Each reference is drawn only when it is set, so a partly set-up arena still renders its other
 * markers. Every marker is sized in world units at its transform's position.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossEnvironment_Askard : BossEnvironment
{
    [Header("Barrier")]
    public AskardRootRoomBarrier barrierPrefab;
    public Transform barrierCreatePoint;

    [Header("Darkness Point")]
    public Transform darknessPoint;

    [Header("Teleport")]
    public Transform teleportCenterPoint;
    /// <summary>
    /// Drawn as red spheres, separate from the white centre point.
    /// </summary>
    public List<Transform> teleportPoints;

    [Header("Tentacle Lines")]
    public List<Transform> tentacleLines;
    /// <summary>
    /// Horizontal lanes drawn as 22 by 1.75 boxes.
    /// </summary>
    public List<Transform> tentacleLines_H;

    [Header("Remain Area")]
    public Transform remainArea_lb;
    public Transform remainArea_rt;

    [Header("Corner")]
    public List<Transform> cornerPoints;

    [Header("Cave Door")]
    public Transform caveDoor;
    public Transform bloodRainLeftsidePoint;
    public Transform bloodRainRightsidePoint;

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        if (darknessPoint != null) {
            Gizmos.color = Color.black;
            Gizmos.DrawWireSphere(darknessPoint.position, 1.0f);
        }

        if(teleportCenterPoint != null) {
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(teleportCenterPoint.position, 0.25f);
        }

        if (teleportPoints != null)
        {
            Gizmos.color = Color.red;
            foreach (var teleportPoint in teleportPoints)
            {
                Gizmos.DrawWireSphere(teleportPoint.position, 0.25f);
            }
        }

        if (cornerPoints != null) {
            Gizmos.color = Color.magenta;
            foreach (var cornerPoint in cornerPoints) {
                Gizmos.DrawWireSphere(cornerPoint.position, 0.25f);
            }
        }

        if (tentacleLines != null) {
            for(int i = 0; i < tentacleLines.Count; ++i) {
                Gizmos.color = i % 2 == 0 ? Color.green : Color.blue;

                var line = tentacleLines[i];
                Gizmos.DrawWireCube(line.position, new Vector3(1.75f, 10f, 1.0f));
            }
        }

        if (tentacleLines_H != null) {
            for (int i = 0; i < tentacleLines_H.Count; ++i) {
                Gizmos.color = i % 2 == 0 ? Color.red : Color.yellow;

                var line = tentacleLines_H[i];
                Gizmos.DrawWireCube(line.position, new Vector3(22f, 1.75f, 1.0f));
            }
        }

        if (remainArea_lb && remainArea_rt) {
            Gizmos.color = Color.white;

            // With lb at (0, 0) and rt at (4, 2), the box is centred on (2, 1) with size (4, 2,
            // 1).
            var dif = remainArea_rt.position - remainArea_lb.position;
            var size = new Vector3(dif.x, dif.y, 1.0f);

            Gizmos.DrawWireCube((remainArea_lb.position + remainArea_rt.position) / 2, size);
        }

        // Each side point is drawn as a thin 1 by 13 column.
        if (bloodRainLeftsidePoint) {
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(bloodRainLeftsidePoint.position, new Vector3(1.0f, 13.0f, 1.0f));
        }
        if (bloodRainRightsidePoint) {
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(bloodRainRightsidePoint.position, new Vector3(1.0f, 13.0f, 1.0f));
        }
    }
}
