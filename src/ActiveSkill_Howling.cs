/*
 * Holds bullet, damage and ally range settings; casting runs only the base ActiveSkill behaviour.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class ActiveSkill_Howling : ActiveSkill
{
    public GameObject howlingBulletPrefab = null;
    public float damage = 50f;
    public float allyRange = 5f;

    protected override void OnStartMagic()
    {
        base.OnStartMagic();
    }
}
