using Mirror;
using UnityEngine;

/// <summary>
/// The second chapter's glitched boss body. Its glitch objects (stomps and lasers) deal its
/// standard damage times stompDamage or laserBulletDamage, aim within 7 x 4 units of centerPoint,
/// and switch the warning light of their laser point on and off through FireLaserWarning.
/// </summary>
public class Unit_Askard_Chapter2 : UnitAvatar
{
    [Header("Glitch Attacks")]
    public float stompDamage = 1.5f;
    public float laserBulletDamage = 1f;

    [Header("Arena")]
    [SyncVar] public Vector3 centerPoint;

    [Header("Laser Points")]
    public GameObject[] laserWarningObjects = new GameObject[0];

    public override void OnStartServer()
    {
        base.OnStartServer();
        if (centerPoint == Vector3.zero)
        {
            centerPoint = transform.position;
        }
    }

    /// <summary>
    /// Each call flips the warning light of that laser point: the laser's start turns it on and
    /// its end turns it off.
    /// </summary>
    [Server]
    public void FireLaserWarning(int laserPointIndex)
    {
        RpcFireLaserWarning(laserPointIndex);
    }

    [ClientRpc]
    private void RpcFireLaserWarning(int laserPointIndex)
    {
        if (laserPointIndex < 0 || laserPointIndex >= laserWarningObjects.Length || !laserWarningObjects[laserPointIndex])
        {
            return;
        }
        var warning = laserWarningObjects[laserPointIndex];
        warning.SetActive(!warning.activeSelf);
    }
}
