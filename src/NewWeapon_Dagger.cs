/*
 * Handles dagger attack stacks: hits raise the stack up to a normal limit, and a parry sets it
 * straight to the higher maximum. A parry also shows an effect and plays a sound. The parry
 * handler is subscribed on activation and removed on deactivation. Update clears the
 * once-per-frame hit guard and removes the parry effect once the stack leaves the maximum.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

public class NewWeapon_Dagger : NewWeapon
{
    [Header("Dagger")]
    public int curDaggerAttackStack;

    /// <summary>
    /// Only a parry reaches this value; normal hits stop at daggerNormalAttackStackLimit.
    /// </summary>
    public int maxDaggerAttackStack = 7;

    public int daggerNormalAttackStackLimit = 5;

    /// <summary>
    /// Lets OnAttack raise the stack at most once between two Update calls, even when one swing
    /// hits several targets.
    /// </summary>
    private bool changeStackValue;

    /// <summary>
    /// Holds the fire id only while the base attack coroutine runs, and -1 otherwise.
    /// </summary>
    private int currentFireId = -1;

    [Header("FX")]
    [SerializeField]
    private GameObject parryFxPrefab;

    private SpriteFx parryFx;

    [SerializeField]
    public StudioEventEmitter parrySoundEvent;

    protected override void OnActivate()
    {
        base.Owner.UnitAvatar.OnParry += OnParry;
    }

    protected override void OnDeactivate()
    {
        base.Owner.UnitAvatar.OnParry -= OnParry;
    }

    private void OnParry(DamageInstance damage)
    {
        curDaggerAttackStack = maxDaggerAttackStack;
        // Spawns the effect and sound only once; a second parry while the effect is still shown
        // only refills the stack.
        if (parryFx == null)
        {
            if (parrySoundEvent != null)
            {
                parrySoundEvent.Play();
            }
            parryFx = SpriteFx.Pool.Spawn(parryFxPrefab, base.Owner.UnitAvatar.transform.position + new Vector3(0f, -0.0001f));
            parryFx.SetParent(base.Owner.UnitAvatar.transform);
            parryFx.SetBodyYPos(base.Owner.UnitAvatar.TopdownActor.CenterYPos);
        }
    }

    private void Update()
    {
        changeStackValue = false;
        // Any change away from the maximum, such as the stack being spent, removes the parry
        // effect.
        if (parryFx != null && curDaggerAttackStack != maxDaggerAttackStack)
        {
            parryFx.Despawn();
            parryFx = null;
        }
    }

    protected override void OnAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        if (!changeStackValue)
        {
            changeStackValue = true;
            // With the defaults, hits in separate frames raise 4 to 5, and the stack then stays at
            // 5 until a parry sets it to 7.
            if (curDaggerAttackStack < daggerNormalAttackStackLimit)
            {
                curDaggerAttackStack++;
            }
        }
    }

    protected override IEnumerator CreateAttackCoroutine(int fireId, Vector3 position, Vector3 rotation, List<CombatBehaviour> sharedTarget, float attackDashScale)
    {
        currentFireId = fireId;
        yield return base.CreateAttackCoroutine(fireId, position, rotation, sharedTarget, attackDashScale);
        currentFireId = -1;
    }

    protected override void RequestCreateAttack(NewWeaponController owner, NewWeaponFireData currentFireData, float damage, Vector3 position, Vector3 aimedPosition, float height, float localHeight, List<CombatBehaviour> sharedTarget, float attackDashScale)
    {
        Vector3 position2 = position - new Vector3(0f, height + localHeight, 0f);
        Vector3 position3 = aimedPosition - new Vector3(0f, height, 0f);
        // Shakes the camera only for attacks with a positive dash scale.
        if (attackDashScale > 0f)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(owner.transform.position, EShakeCameraType.Continous, currentFireData.cameraShakeVelocityOnFire, 0.08f, 0.0625f);
        }
    }
}
