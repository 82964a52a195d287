/*
 * Asset describing one weapon swing: its dash, damage, hit-stop, swing effect and sound. On the
 * server, either CreateAttack overload first checks that NetworkServer is active. It then lets
 * CreateAttack_Before push an attack dash onto the owner, turns used MP into a damage multiplier,
 * and hands everything to the virtual InstantiateProjectile, which subclasses override to spawn
 * the actual hit object. The two overloads differ only in whether the elemental type comes from
 * the caller or from damageElementalType. CreateSwingFx is the client-side counterpart, playing
 * the swing sound and spawning the pooled sprite effect.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using Mirror;
using System;
using Cysharp.Threading.Tasks;

[CreateAssetMenu (fileName = "New Weapon Fire Data", menuName = "Weapon Fire Data (Just Swing)")]
public class NewWeaponFireData : ScriptableObject
{
    [Header("Attack Dash")]
    public EAttackDashDirectionType attackDashDirectionType;
    public EAttackDashCurveType attackDashCurveType;
    public float attackDashSpeed;
    public float attackDashAngle;
    /// <summary>
    /// Dash duration; for Deceleration dashes, speed is also divided by it to get the slow-down
    /// rate.
    /// </summary>
    public float attackDashTime = 1f;

    [Header("Damage")]
    public float damageMultiplier = 1.0f;
    public int staggeringLevel = 1;
    public float externalForcePower = 2.0f;
    /// <summary>
    /// Copied onto the swingId of every object the subclasses spawn.
    /// </summary>
    public string swingID = "";
    [Tooltip("(EMPTY), FIREDAMAGE, ICEDAMAGE, LIGHTNINGDAMAGE, PHYSICALDAMAGE, HIGHEST, LOWEST, AVERAGE, AVERAGEALL")]
    public string relatedStatFormula = "";

    [Header("More Damage Modules")]
    public int addDamagePerUsedMP;

    [Header("Damage Elemental Type")]
    public EDamageElementalType damageElementalType;
    public Color chaosDamageColor = Color.white;

    [Header("Misc")]
    public float hitStopTime = 0.05f;
    public Vector3 cameraShakeVelocityOnFire = Vector3.zero;
    public bool aimSupport;

    [Header("Swing fx")]
    public GameObject swingFxPrefab;
    public EventReference swingSoundEvent;
    public bool attachSwingFxToOwner = true;
    /// <summary>
    /// When false, CreateSwingFx ignores fxScale and keeps the effect at unit size.
    /// </summary>
    public bool relatedToMeleeAttackRangeBonus = true;

    /// <summary>
    /// Deceleration treats speed as falling linearly to zero over attackDashTime, which gives half
    /// the constant-speed distance. Speed 10 and time 0.5 give 5 - 0.5 * 20 * 0.25 = 2.5, against
    /// 10 * 0.5 = 5 for other curve types. attackDashScale is not applied here.
    /// </summary>
    public float CalculateAttackDashDistance()
    {
        if(attackDashCurveType == EAttackDashCurveType.Deceleration)
        {
            float acceleration = attackDashSpeed / attackDashTime;
            return attackDashSpeed * attackDashTime - 0.5f * acceleration * attackDashTime * attackDashTime;
        }
        return attackDashSpeed * attackDashTime;
    }

    /// <summary>
    /// Only the MP bonus is computed here; damageMultiplier is applied by the subclasses. usedMP 3
    /// with addDamagePerUsedMP 20 gives 1 + 60 / 100 = 1.6, and the product is taken in integers
    /// before dividing by 100f.
    /// </summary>
    public float CalculateFinalDamageMultiplier (int usedMP)
    {
        float finalDamageMultiplier = 1f;

        if (addDamagePerUsedMP > 0)
        {
            float MPMultiplier = 1f + usedMP * addDamagePerUsedMP / 100f;

            finalDamageMultiplier *= MPMultiplier;
        }

        return finalDamageMultiplier;
    }

    /// <summary>
    /// Overload whose elemental type is supplied by the caller instead of damageElementalType.
    /// </summary>
    [Server]
    public void CreateAttack(EDamageFromType damageFromType, float damage, string damageId, EDamageElementalType overrideDamageElementalType, bool canBeTransparentOnMultiplayer, UnitAvatar owner, Vector2 motionFrom, Vector2 motionTo, float height, Action<int, ProjectileBase> onCreateAttack, List<CombatBehaviour> sharedTarget = null, float attackDashScale = 1f, Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack = null, bool isIgnoreAttackDash = false, float rangeBonus = 0f, float swingMultiplier = 1f, int usedMP = 0)
    {
        // When the server is not active the call only logs a warning, so no dash is set and
        // nothing spawns.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void NewWeaponFireData::CreateAttack(EDamageFromType,System.Single,System.String,EDamageElementalType,System.Boolean,UnitAvatar,UnityEngine.Vector2,UnityEngine.Vector2,System.Single,System.Action`2<System.Int32,ProjectileBase>,System.Collections.Generic.List`1<CombatBehaviour>,System.Single,System.Action`3<CombatBehaviour,DamageInstance,ProjectileBase>,System.Boolean,System.Single,System.Single,System.Int32)' called when server was not active");
            return;
        }

        // The dash is set on the owner before the hit object is spawned; the MP multiplier is then
        // passed down for the subclass to fold into damage.
        CreateAttack_Before(damageFromType, owner, damageId, motionFrom, motionTo, height, attackDashScale, isIgnoreAttackDash, rangeBonus);
        float finalDamageMultiplier = CalculateFinalDamageMultiplier(usedMP);
        InstantiateProjectile(damageFromType, damage, damageId, canBeTransparentOnMultiplayer, owner, motionFrom, motionTo, height, sharedTarget, onAttack, rangeBonus, overrideDamageElementalType, onCreateAttack, swingMultiplier, finalDamageMultiplier);
    }

    /// <summary>
    /// Overload that always uses the asset's own damageElementalType.
    /// </summary>
    [Server]
    public void CreateAttack (EDamageFromType damageFromType, float damage, string damageId, bool canBeTransparentOnMultiplayer, UnitAvatar owner, Vector2 motionFrom, Vector2 motionTo, float height = 0f, Action<int, ProjectileBase> onCreateAttack = null, List<CombatBehaviour> sharedTarget = null, float attackDashScale = 1f, Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack = null, bool isIgnoreAttackDash = false, float rangeBonus = 0f, float swingMultiplier = 1f, int usedMP = 0)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void NewWeaponFireData::CreateAttack(EDamageFromType,System.Single,System.String,System.Boolean,UnitAvatar,UnityEngine.Vector2,UnityEngine.Vector2,System.Single,System.Action`2<System.Int32,ProjectileBase>,System.Collections.Generic.List`1<CombatBehaviour>,System.Single,System.Action`3<CombatBehaviour,DamageInstance,ProjectileBase>,System.Boolean,System.Single,System.Single,System.Int32)' called when server was not active");
            return;
        }

        CreateAttack_Before(damageFromType, owner, damageId, motionFrom, motionTo, height, attackDashScale, isIgnoreAttackDash, rangeBonus);
        float finalDamageMultiplier = CalculateFinalDamageMultiplier(usedMP);
        InstantiateProjectile(damageFromType, damage, damageId, canBeTransparentOnMultiplayer, owner, motionFrom, motionTo, height, sharedTarget, onAttack, rangeBonus, damageElementalType, onCreateAttack, swingMultiplier, finalDamageMultiplier);
    }

    /// <summary>
    /// Does nothing without an owner, when the speed's magnitude is within float.Epsilon of zero,
    /// or when isIgnoreAttackDash is set. Negative speeds still dash, along the flipped direction.
    /// </summary>
    void CreateAttack_Before (EDamageFromType damageFromType, UnitAvatar owner, string damageId, Vector2 motionFrom, Vector2 motionTo, float height, float attackDashScale, bool isIgnoreAttackDash, float rangeBonus)
    {
        if (owner && Mathf.Abs(attackDashSpeed) > float.Epsilon && !isIgnoreAttackDash)
        {
            bool enable = true;
            float degree = attackDashAngle;

            // For these two types attackDashAngle is an offset from the aim or input angle; any
            // other type uses it as the absolute dash angle.
            switch (attackDashDirectionType)
            {
                case EAttackDashDirectionType.AimedDirection:
                {
                    degree += BratavexUtility.GetAngle(motionTo, motionFrom);
                    break;
                }
                case EAttackDashDirectionType.InputDirection:
                {
                    // Without received input, InputDirection falls back to the same aim angle that
                    // AimedDirection uses.
                    if (owner.IsInputReceived)
                    {
                        degree += BratavexUtility.GetAngleFromVector(owner.Input);
                    }
                    else
                    {
                        degree += BratavexUtility.GetAngle(motionTo, motionFrom);
                    }
                    break;
                }
            }

            if (enable)
            {
                // Speed is multiplied by attackDashScale, so speed 8 at scale 0.5 gives 4; the
                // curve type and duration reach the owner unchanged.
                Vector3 attackDashVelocity = BratavexUtility.GetVector3FromAngle(degree) * (attackDashSpeed * attackDashScale);
                owner.SetAttackDash(attackDashVelocity, attackDashCurveType, attackDashTime);
            }
        }
    }

    /// <summary>
    /// Client-only. Plays the swing sound at position, then spawns the effect; the sound still
    /// plays when no prefab is set.
    /// </summary>
    [Client]
    public void CreateSwingFx (bool canBeTransparentOnMultiplayer, Transform parent, Vector3 position, Vector3 rotation, float fxScale = 1.0f, int ownerIndex = -1, float height = 0)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void NewWeaponFireData::CreateSwingFx(System.Boolean,UnityEngine.Transform,UnityEngine.Vector3,UnityEngine.Vector3,System.Single,System.Int32,System.Single)' called when client was not active");
            return;
        }

        if (!swingSoundEvent.IsNull)
        {
            RuntimeManager.PlayOneShot(swingSoundEvent, position);
        }

        if (!swingFxPrefab)
        {
            return;
        }

        // Spawned without a parent, and attached to parent only when attachSwingFxToOwner is set.
        SpriteFx swingFx = SpriteFx.Pool.Spawn(swingFxPrefab, position, null);
        swingFx.SetTransparentOnMultiplayer(canBeTransparentOnMultiplayer, ownerIndex);
        swingFx.SetRotation(rotation);

        if (attachSwingFxToOwner)
        {
            swingFx.SetParent(parent);
        }

        Vector3 localScale = Vector3.one;
        // parent is read here even when the effect is not attached, so it must not be null. The x
        // sign mirrors a flipped parent: lossyScale.x of -2 with fxScale 1.5 gives (-1.5, 1.5,
        // 1.5).
        localScale.x = Mathf.Sign(parent.lossyScale.x);

        if (relatedToMeleeAttackRangeBonus)
        {
            localScale *= fxScale;
        }
        
        swingFx.SetScale(localScale);
        swingFx.SetBodyYPos(height);
    }

    /// <summary>
    /// Empty in the base class, so an asset of exactly this type only applies the dash.
    /// finalDamageMultiplier carries the MP bonus for overrides to combine with damage and
    /// damageMultiplier.
    /// </summary>
    protected virtual void InstantiateProjectile(EDamageFromType damageFromType, float damage, string damageId, bool canBeTransparentOnMultiplayer, UnitAvatar owner, Vector2 motionFrom, Vector2 motionTo, float height, List<CombatBehaviour> sharedTarget, Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack, float rangeBonus, EDamageElementalType elementalType, Action<int, ProjectileBase> onCreateAttack, float swingMultiplier, float finalDamageMultiplier)
    {
        
    }

    public virtual Vector2 GetProjectileSize (float angle)
    {
        return default;
    }

    /// <summary>
    /// No-op by default; the bullet subclasses draw markers around position.
    /// </summary>
    public virtual void DrawGizmos(Vector3 position)
    {

    }




}
