/*
 * Runs a held-down attack for an aimed weapon. SetOwner, Aim, StartAttack and StopAttack only set
 * state, and Update fires while the attack is on and an owner unit is set. Each time
 * attackInetervalTimer reports a tick, it sets the animator's "Fire" trigger, or fires at once
 * when there is no animator. Fire spawns a pooled bullet from the fire point toward the aimed
 * position. Spawned bullets raise OnFireBullet, and units they hit raise OnAttackTargetViaWeapon.
 */
using System;
using UnityEngine;

/// <summary>
/// A simple aimed weapon (WeaponAimingController): while the attack is held it fires a bullet
/// toward the aimed point every attackInetervalTimer, and reports each shot and each unit hit.
/// </summary>
public class Weapon : MonoBehaviour
{
    [Header("Bullet")]
    public GameObject bulletPrefab;
    public Transform bulletFirePosition;
    public string damageId = "BasicAttack";
    public float damage = 5f;
    public int staggeringLevel = 25;
    public float externalForcePower = 1f;

    [Header("Attack")]
    public Timer attackInetervalTimer = new Timer(0.5f);

    [Header("Animation")]
    public Animator animator;

    [Header("Shake Camera")]
    public EShakeCameraType shakeCameraType;
    public Vector2 shakeVelocity;
    public float shakeTime = 0.1f;

    public event Action<Weapon, UnitAvatar> OnAttackTargetViaWeapon;
    public event Action<Weapon, Bullet> OnFireBullet;

    public bool IsAttacking { get; private set; }

    private UnitAvatar ownerUnit;
    private Vector3 aimedPosition;

    public void SetOwner(DamageApplicable owner)
    {
        ownerUnit = owner ? owner.GetComponent<UnitAvatar>() : null;
        // Losing the owner also cancels, so the weapon stops firing and its interval timer is
        // reset by SetTimer(0f).
        if (!owner) CancelAttack();
    }

    public void Aim(Vector3 position)
    {
        aimedPosition = position;
    }

    public void StartAttack()
    {
        IsAttacking = true;
    }

    public void StopAttack()
    {
        IsAttacking = false;
    }

    public void CancelAttack()
    {
        IsAttacking = false;
        // StopAttack leaves the timer where it is, so a resumed attack carries on from its
        // progress; only a cancel resets it.
        attackInetervalTimer.SetTimer(0f);
    }

    void Update()
    {
        // The timer advances only while both hold, so it pauses rather than runs while the weapon
        // is idle or unowned.
        if (!IsAttacking || !ownerUnit) return;

        if (attackInetervalTimer.Update(Time.deltaTime))
        {
            // With an animator the shot waits for the animation to call FireAnimation, which gives
            // Fire its timing; without one the bullet leaves on the tick.
            if (animator) animator.SetTrigger("Fire");
            else Fire();
        }
    }

    /// <summary>
    /// Animation event: the weapon readies its shot.
    /// </summary>
    public void CastReadyAnimation()
    {
        if (animator) animator.SetTrigger("CastReady");
    }

    /// <summary>
    /// Animation event: the shot leaves the weapon.
    /// </summary>
    public void FireAnimation()
    {
        Fire();
    }

    private void Fire()
    {
        if (!ownerUnit || !bulletPrefab) return;

        Vector3 from = bulletFirePosition ? bulletFirePosition.position : transform.position;
        // The bullet hits only the owner's hostile layers for a direct attack and flies from the
        // fire point toward aimedPosition. OnBulletAttack is handed over as the per-hit callback.
        Bullet bullet = Bullet.Pool.Spawn(bulletPrefab, from, false, EDamageFromType.DirectAttack, damageId, damage, staggeringLevel, externalForcePower,
            ownerUnit, ownerUnit.GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, from, aimedPosition, null, OnBulletAttack);

        if (bullet) OnFireBullet?.Invoke(this, bullet);
    }

    private void OnBulletAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        // Victims that are not UnitAvatar are skipped and raise no event.
        if (victim is UnitAvatar unit)
        {
            OnAttackTargetViaWeapon?.Invoke(this, unit);
        }
    }
}
