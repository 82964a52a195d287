using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Demon that throws laser crystals at its target. It keeps at most maxCrystalCount crystals out;
/// a crystal leaves the list when it fires its laser (RemoveCrystal), and the rest are destroyed
/// with the demon.
/// </summary>
public class Unit_CrystalDemon : UnitAvatar
{
    [Header("Crystal")]
    public DemonLaserCrystal crystalPrefab;
    public int maxCrystalCount = 3;
    public float throwSpeed = 5f;
    public float throwPower = 6f;

    private readonly List<DemonLaserCrystal> crystals = new List<DemonLaserCrystal>();

    /// <summary>
    /// Throws one crystal toward the target (server). Does nothing while maxCrystalCount are out.
    /// </summary>
    [Server]
    public void ThrowCrystal(UnitAvatar target)
    {
        if (!crystalPrefab || !target || IsDead || crystals.Count >= maxCrystalCount)
        {
            return;
        }

        var crystal = Instantiate(crystalPrefab, transform.position, Quaternion.identity);
        NetworkServer.Spawn(crystal.gameObject);
        Vector3 direction = (target.transform.position - transform.position).normalized;
        crystal.Initialize(this, target, direction, throwSpeed, throwPower);
        crystals.Add(crystal);
    }

    public void RemoveCrystal(DemonLaserCrystal crystal)
    {
        crystals.Remove(crystal);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (!isServer)
        {
            return;
        }
        foreach (var crystal in crystals)
        {
            if (crystal)
            {
                NetworkServer.Destroy(crystal.gameObject);
            }
        }
        crystals.Clear();
    }
}
