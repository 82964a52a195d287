/*
 * Holds area-attack patterns for normal and hard play, both starting empty.
 */
using UnityEngine;

public class BossEnvironment_LizardDemon : BossEnvironment
{
    [Header("Area Attack")]
    public GameObject[] areaAttackPatterns = new GameObject[0];
    public GameObject[] areaAttackPatterns_Hard = new GameObject[0];
}
