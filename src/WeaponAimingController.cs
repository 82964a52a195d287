using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Lets one unit drive any number of weapons at once. Aim, attack and animation calls are forwarded
/// to every equipped weapon in equip order, and the flags report on the whole set. Equipping gives
/// the weapon this unit's DamageApplicable as owner and subscribes to its fire and hit events,
/// which can shake the camera and are re-raised through OnAttackTarget; unequipping undoes both.
/// Awake caches the DamageApplicable before Start equips the default weapon, so that weapon gets
/// its owner.
/// </summary>
public class WeaponAimingController : MonoBehaviour, IAimable
{
    /// <summary>
    /// Kept in equip order; each weapon here has this unit as owner and these handlers subscribed.
    /// </summary>
    private List<Weapon> equipped = new List<Weapon>();
    public Weapon defaultWeapon;
    public Vector3 aimingPosition;
    [Header("조준하는 방향 바라보기")]
    public bool changeControllerDirection = false;
    [Header("Shake Camera")]
    public bool shakeCameraOnFire = false;
    public bool shakeCameraOnAttack = false;

    private DamageApplicable damageApplicable;

    public bool IsAnyWeaponEquipped
    {
        get
        {
            return equipped.Count > 0;
        }
    }
    public int WeaponCount
    {
        get
        {
            return equipped.Count;
        }
    }

    public Action<UnitAvatar> OnAttackTarget { get; set; } = null;

    public bool IsAttacking
    {
        get
        {
            // True if any single weapon is mid attack; false when none is equipped.
            foreach (Weapon weapon in equipped)
            {
                if(weapon.IsAttacking)
                {
                    return true;
                }
            }
            return false;
        }
    }

    void Awake()
    {
        damageApplicable = GetComponent<DamageApplicable>();
    }

    private void Start()
    {
        if(defaultWeapon)
        {
            EquipWeapon(defaultWeapon);
        }
    }

    public void Aim(Vector2 position)
    {
        // The Vector2 is stored as a Vector3 with z = 0, then sent to each weapon.
        aimingPosition = position;

        foreach (var weapon in equipped)
        {
            weapon.Aim(aimingPosition);
        }
    }

    public void EquipWeapon(Weapon weapon)
    {
        if (!weapon)
        {
            return;
        }

        // No duplicate check: a weapon equipped twice is listed and subscribed twice, and one
        // UnequipWeapon call removes only one entry.
        equipped.Add(weapon);
        weapon.SetOwner(this.damageApplicable);
        weapon.OnAttackTargetViaWeapon += this.OnAttackTargetViaWeapon;
        weapon.OnFireBullet += this.OnFireBullet;
    }

    public void UnequipWeapon(Weapon weapon)
    {
        if (!weapon)
        {
            return;
        }

        // Weapons not equipped here are ignored, so their owner and handlers stay as they are.
        if (equipped.Contains(weapon))
        {
            weapon.SetOwner(null);
            weapon.OnAttackTargetViaWeapon -= this.OnAttackTargetViaWeapon;
            weapon.OnFireBullet -= this.OnFireBullet;
            equipped.Remove(weapon);
        }
    }

    public void StartAttack()
    {
        foreach (var weapon in equipped)
        {
            weapon.StartAttack();
        }
    }

    public void StopAttack()
    {
        foreach (var weapon in equipped)
        {
            weapon.StopAttack();
        }
    }

    public void CancelAttack()
    {
        foreach (Weapon weapon in equipped)
        {
            weapon.CancelAttack();
        }
    }

    public void CastReadyAnimation()
    {
        foreach (var weapon in equipped)
        {
            weapon.CastReadyAnimation();
        }
    }

    public void FireAnimation()
    {
        foreach (var weapon in equipped)
        {
            weapon.FireAnimation();
        }
    }

    private void OnFireBullet(Weapon weapon, Bullet bullet)
    {
        if (shakeCameraOnFire)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(weapon.bulletFirePosition.position, weapon.shakeCameraType, weapon.shakeVelocity, weapon.shakeTime);
        }
    }

    private void OnAttackTargetViaWeapon(Weapon weapon, UnitAvatar target)
    {
        if (shakeCameraOnAttack)
        {
            // Unit vector from this unit toward the target, used as the shake direction.
            var dir = ((target.transform.position - transform.position)).normalized;
            // Attack interval time clamped to 0.33 to 1: a time of 2 gives 1 and a shake velocity
            // of 0.25 along dir, while 0.1 gives 0.33 and 0.0825.
            var velocity = Mathf.Clamp(weapon.attackInetervalTimer.time, 0.33f, 1f);

            GameCamera.Instance.targetTracker.CreateCameraShaking(target.transform.position, EShakeCameraType.Impact, velocity * 0.25f * dir, 0.3f);
        }

        // Raised whether or not the camera shakes.
        OnAttackTarget?.Invoke(target);
    }
}
