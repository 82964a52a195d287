/*
 * Drives the one weapon a unit wields, on both server and clients. Button input runs on the server
 * directly or reaches it as a command, then goes to the current WeaponSimple; equipping
 * instantiates and spawns the weapon prefab on the server, and the currentWeapon setter reports
 * each change. Animator events call a Begin...AttackAnimation method, then Create...Swing, then
 * EndAttckAnimation, sharing currentWeaponSwing, sharedTargetList and the MP counters for one
 * swing. Animator parameters set on the server reach clients through RPCs that the host skips. As
 * the SkillController's cast behaviour, it keeps the cast callbacks from CastButtonDownServerside
 * and calls them from the MagicEventAnimation_ events, or from Update for casts without animation,
 * until ClearMagicCallbacks drops them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Mirror;

/// <summary>
/// The player's (and weapon-wielding units') weapon controller. It owns the one wielded
/// WeaponSimple, forwards button input to it on the server, receives the animation events
/// (through WeaponControlAnimator) and turns them into swings, and runs weapon-animation magic
/// casting for the SkillController.
/// </summary>
public class WeaponControllerSimple : NetworkBehaviour, IAimable, IAvatarStuckModule, ICastAnimation
{
    /// <summary>
    /// LateUpdate turns it toward the aimed point each frame; its swingPoint is the origin of the
    /// fully manual basic swing, of special swing effects and of magic fire.
    /// </summary>
    [Header("Shoulder")]
    public WeaponShoulder shoulder;
    /// <summary>
    /// Optional: it is only told the aimed side, never rotated.
    /// </summary>
    public WeaponShoulder subShoulder;

    [Header("Weapon Parents")]
    public Transform mainWeaponParent;
    public Transform subWeaponParent;

    /// <summary>
    /// Each method here checks it before use, so a unit without an animator still runs the server
    /// logic.
    /// </summary>
    [Header("Animator")]
    public Animator animator;

    /// <summary>
    /// Cached once in Awake; most server actions return early when it is missing.
    /// </summary>
    public UnitAvatar unitAvatar { get; private set; }

    //----------
    private WeaponSimple _currentWeapon;

    /// <summary>
    /// Set by the weapon's owner hook when it is fitted, and cleared when it stops. Every change
    /// is reported through OnWeaponEquippeedClientside.
    /// </summary>
    public WeaponSimple currentWeapon
    {
        get { return _currentWeapon; }
        set
        {
            // The equality check keeps a repeated assignment from raising the event; null is
            // passed on, so listeners also learn of an unequip.
            if (_currentWeapon == value) return;
            _currentWeapon = value;
            OnWeaponEquippeedClientside?.Invoke(value);
        }
    }

    //----------
    [Header("Aim")]
    /// <summary>
    /// The aimed point, written by the owning side and sent to the server.
    /// </summary>
    public Vector3 aimedPositionClientside;

    /// <summary>
    /// Points from the unit to the aimed point and is not normalized, so its length is the
    /// distance; StartAttackMove and AttackDash normalize it, while the swing methods hand it to
    /// the weapon as it is.
    /// </summary>
    [SyncVar] public Vector3 attackDirection;

    /// <summary>
    /// While true the attack direction follows the aimed point every server frame.
    /// </summary>
    public bool attackDirectionAiming;

    /// <summary>
    /// Equal heights count as aiming upward.
    /// </summary>
    public bool isUpsideAimed => aimedPositionClientside.y >= transform.position.y;

    //----------
    /// <summary>
    /// Index of the running attack animation (basic, dash or special); -1 when none runs.
    /// </summary>
    public int currentWeaponSwing = -1;

    /// <summary>
    /// Name of the input the running animation allows to be buffered ("ATTACK", "DASHATTACK",
    /// "SWEEP"...); empty when none.
    /// </summary>
    public string allowedInputBufferName = "";

    [SyncVar] public float chargingRatioForUI;

    /// <summary>
    /// Wrappers that read and write the SyncVar fields directly.
    /// </summary>
    public float NetworkchargingRatioForUI
    {
        get { return chargingRatioForUI; }
        set { chargingRatioForUI = value; }
    }

    public Vector3 NetworkattackDirection
    {
        get { return attackDirection; }
        set { attackDirection = value; }
    }

    //----------
    public Action<CombatBehaviour, DamageInstance, ProjectileBase> OnBasicAttack;
    public Action<CombatBehaviour, DamageInstance, ProjectileBase> OnDashAttack;
    public Action<CombatBehaviour, DamageInstance, ProjectileBase> OnSpecialAttack;

    public Action<bool, ProjectileBase> OnSwingCreated;
    public Action<ProjectileBase> OnSwingCreated_Dash;
    public Action<ProjectileBase> OnSwingCreated_Special;

    public Action<int> OnBeginAttackAnimation;
    public Action OnBeginDashAttackAnimation;
    public Action<int> OnBeginSpecialAttackAnimation;
    public Action OnEndAttackAnimation;

    /// <summary>
    /// Raised on the server only, after a basic projectile is created, by both the animated and the
    /// fully manual path; dash swings do not raise it.
    /// </summary>
    public Action<int> OnBaisAttackSwing;
    public Action<int> OnSpecialAttackSwing;

    /// <summary>
    /// Raised after a successful equip with the new weapon and after an unequip with null; a failed
    /// lookup or a skipped same-id equip raises nothing.
    /// </summary>
    public Action<WeaponSimple> OnWeaponEquippeedServerside;
    /// <summary>
    /// Raised by the currentWeapon setter on whichever peer assigns it, which in this file is the
    /// server.
    /// </summary>
    public Action<WeaponSimple> OnWeaponEquippeedClientside;

    /// <summary>
    /// Raised by the animation events CustomAnimationRequest and SendAnimationPlayInfo.
    /// </summary>
    public event Action<string> OnCustomAnimationRequest;
    public event Action<string> OnAnimationPlayInfo;

    //----------
    private readonly List<CombatBehaviour> sharedTargetList = new List<CombatBehaviour>();

    /// <summary>
    /// Holds one swing's MP until BeginSwing moves it into mpConsumedInCurrentAttack and zeroes it;
    /// for example a value of 10 is passed to every projectile of the next swing, and
    /// EndAttckAnimation puts the current value back to 0.
    /// </summary>
    private int mpConsumedOnNextAttack;
    private int mpConsumedInCurrentAttack;

    /// <summary>
    /// Lets EndAttckAnimation stop a move that the animation started but did not end.
    /// </summary>
    private bool isAttackMoving;
    /// <summary>
    /// CancelAction stops the guard only when this controller started it.
    /// </summary>
    private bool isGuardStarted;

    /// <summary>
    /// Seconds of parry invincibility left; above zero means it is running, and Update counts it
    /// down on the server.
    /// </summary>
    private float parryInvincibleTimer;
    /// <summary>
    /// Same countdown as the parry timer, but it starts and stops the Dodge invincibility type.
    /// </summary>
    private float furyInvincibleTimer;

    //---------- magic casting
    private Action magicEvent_BeginCast;
    /// <summary>
    /// Set together by CastButtonDownServerside for one cast and nulled together by
    /// ClearMagicCallbacks; every call site uses ?. so events after the clear do nothing.
    /// </summary>
    private Func<EChannelingType> magicEvent_IsChannelingMagic;
    private Action<Vector2> magicEvent_StartFire;
    private Func<bool> magicEvent_IsUsingMagic;
    private Action magicEvent_StopFire;
    private Action magicEvent_EndCast;
    /// <summary>
    /// True between the animation's BeginCast and EndCast events; it decides whether EndCast
    /// reaches the magic.
    /// </summary>
    private bool isCastAnimationRunning;
    /// <summary>
    /// True from an animation-less cast's start until Update sees the magic stop or CancelAction
    /// runs.
    /// </summary>
    private bool isNonAnimationCasting;

    /// <summary>
    /// Counts both kinds of cast, so DoCastValidation refuses a new cast during either.
    /// </summary>
    public bool IsCastAnimationRunning => isCastAnimationRunning || isNonAnimationCasting;


    //----------
    void Awake()
    {
        unitAvatar = GetComponent<UnitAvatar>();

        // The player's casts are played by the weapon animator, so this controller is the cast
        // behaviour of the SkillController beside it unless one was already set.
        var skillController = GetComponent<SkillController>();
        if (skillController && skillController.castBehaviour == null)
        {
            skillController.castBehaviour = this;
        }
    }

    void Update()
    {
        // Only the owning peer samples its looking position; a host already holds it in the field
        // the server reads, so only a remote owner sends a command.
        if (isOwned && unitAvatar)
        {
            Vector3 looking = unitAvatar.CurrentLookingPosition;
            // Sending only on change keeps idle frames free of commands.
            if (looking != aimedPositionClientside)
            {
                aimedPositionClientside = looking;
                if (!isServer) CmdSetAimedPosition(looking);
            }
        }

        if (isServer)
        {
            // CancelAction clears this flag.
            if (attackDirectionAiming)
            {
                SetAttackDirection(aimedPositionClientside);
            }

            // Example: StartParryInvincible(0.3) sets 0.3; about 18 frames at 60 fps later it
            // reaches zero or below, is clamped to 0 and the parry invincibility stops. The clamp
            // keeps the next start's <= 0 test true.
            if (parryInvincibleTimer > 0f)
            {
                parryInvincibleTimer -= Time.deltaTime;
                if (parryInvincibleTimer <= 0f)
                {
                    parryInvincibleTimer = 0f;
                    if (unitAvatar) unitAvatar.StopDodgeInvincible(EDodgeInvincibleType.Parry);
                }
            }

            // Fury uses the Dodge invincibility type, so it starts and stops that type.
            if (furyInvincibleTimer > 0f)
            {
                furyInvincibleTimer -= Time.deltaTime;
                if (furyInvincibleTimer <= 0f)
                {
                    furyInvincibleTimer = 0f;
                    if (unitAvatar) unitAvatar.StopDodgeInvincible(EDodgeInvincibleType.Dodge);
                }
            }

            // A cast without animation has no EndCast event, so it ends on the first frame the
            // magic no longer reports being in use.
            if (isNonAnimationCasting && magicEvent_IsUsingMagic?.Invoke() != true)
            {
                // StopFire runs before EndCast, and the callbacks are dropped last so nothing is
                // called twice.
                isNonAnimationCasting = false;
                magicEvent_StopFire?.Invoke();
                magicEvent_EndCast?.Invoke();
                ClearMagicCallbacks();
            }
        }
    }

    /// <summary>
    /// Runs on every peer after Update, from that peer's own aimedPositionClientside.
    /// </summary>
    void LateUpdate()
    {
        if (shoulder)
        {
            // The shoulder points at the aimed point and shifts toward the aimed side (up or down).
            float aimAngle = BratavexUtility.GetAngle((Vector2)aimedPositionClientside, (Vector2)transform.position);
            shoulder.transform.eulerAngles = new Vector3(0, 0, aimAngle);
            // The shoulder gets the same up or down side as the sub shoulder.
            shoulder.Aim(isUpsideAimed);
            if (subShoulder) subShoulder.Aim(isUpsideAimed);
        }
    }

    /// <summary>
    /// Runs on the server with the owner's aimed point; while attackDirectionAiming is set, Update
    /// turns it into attackDirection.
    /// </summary>
    [Command]
    void CmdSetAimedPosition(Vector3 position)
    {
        aimedPositionClientside = position;
    }

    /// <summary>
    /// Sets only the local value and sends nothing; on an owning peer with a unit avatar, Update
    /// replaces it with the looking position on the next frame unless the two match.
    /// </summary>
    public void Aim(Vector2 position)
    {
        aimedPositionClientside = position;
    }

    public void SetAttackDirection(Vector3 aimedPosition)
    {
        // Example: aimed at (5, 3) from (2, -1) gives (3, 4), length 5.
        attackDirection = aimedPosition - transform.position;
    }


    //---------- equip

    public bool HasWeapon()
    {
        // Compared through the Unity null check, so a destroyed weapon also counts as none.
        return currentWeapon != null;
    }

    /// <summary>
    /// Equips through the server: from a client the request is sent as a command.
    /// </summary>
    public void EquipWeapon(bool sendToServer, int weaponId)
    {
        // Calls the three-argument overload, so its first argument arrives there as force, with
        // showFx true.
        EquipWeapon(sendToServer, weaponId, true);
    }

    /// <summary>
    /// force re-creates the weapon even when the same weapon id is already wielded.
    /// </summary>
    public void EquipWeapon(bool force, int weaponId, bool showFx = true)
    {
        if (isServer)
        {
            ServerEquipWeapon(weaponId, force);
        }
        else
        {
            CmdEquipWeapon(weaponId, force);
        }
    }

    /// <summary>
    /// Runs on the server for the owning client's request.
    /// </summary>
    [Command]
    void CmdEquipWeapon(int weaponId, bool force)
    {
        ServerEquipWeapon(weaponId, force);
    }

    [Server]
    void ServerEquipWeapon(int weaponId, bool force)
    {
        // A missing entity or prefab logs and returns before anything is cancelled, so the current
        // weapon stays.
        WeaponEntity entity = WeaponDatabase.FindWeaponById(weaponId);
        if (!entity || !entity.mainWeaponPrefab)
        {
            Debug.LogError($"Weapon {weaponId} not found");
            return;
        }

        // Wielding the same id again is skipped unless force is set.
        if (!force && currentWeapon && currentWeapon.entityId == weaponId)
            return;

        // Swing, cast and guard state end before the old weapon is destroyed, so none of it is
        // left pointing at a removed weapon.
        CancelAction();
        RemoveCurrentWeapon();

        GameObject obj = Instantiate(entity.mainWeaponPrefab, transform.position, Quaternion.identity);
        WeaponSimple weapon = obj.GetComponent<WeaponSimple>();
        // The prefab lacks the component: the object is destroyed without being spawned, and the
        // unit is left unarmed because the old weapon was already removed.
        if (!weapon)
        {
            Debug.LogError($"Weapon prefab of {weaponId} has no WeaponSimple");
            Destroy(obj);
            return;
        }

        weapon.SetEntity(weaponId);
        weapon.SetOwner(this);

        // A unit without a client connection, such as a server-controlled one, spawns the weapon
        // with no owning client; otherwise that client gets ownership.
        if (connectionToClient != null)
            NetworkServer.Spawn(obj, connectionToClient);
        else
            NetworkServer.Spawn(obj);

        // The setter raises the clientside event first, then the serverside event follows.
        currentWeapon = weapon;
        OnWeaponEquippeedServerside?.Invoke(weapon);
    }

    public void UnequipWeapon()
    {
        if (isServer)
        {
            ServerUnequipWeapon();
        }
        else
        {
            CmdUnequipWeapon();
        }
    }

    [Command]
    void CmdUnequipWeapon()
    {
        ServerUnequipWeapon();
    }

    [Server]
    void ServerUnequipWeapon()
    {
        CancelAction();
        RemoveCurrentWeapon();
        // Null is reported even when nothing was wielded.
        OnWeaponEquippeedServerside?.Invoke(null);
    }

    [Server]
    void RemoveCurrentWeapon()
    {
        WeaponSimple old = currentWeapon;
        if (!old) return;

        // currentWeapon is cleared before the destroy, so the clientside event sees null while the
        // old object still exists.
        currentWeapon = null;
        NetworkServer.Destroy(old.gameObject);
    }

    /// <summary>
    /// 0 means no weapon layer, since layer 0 is never reweighed.
    /// </summary>
    private int weaponAnimationLayer;

    /// <summary>
    /// Weighs in the weapon's own animator layer and out the previous one; the base layer 0
    /// always stays on.
    /// </summary>
    public void SetWeaponAnimationLayer(int layer)
    {
        if (!animator) return;

        // Example: with layer 2 active, a call with 3 sets layer 2 to 0 and layer 3 to 1; a call
        // with 0 only turns layer 2 off.
        if (weaponAnimationLayer > 0) animator.SetLayerWeight(weaponAnimationLayer, 0f);
        weaponAnimationLayer = layer;
        if (weaponAnimationLayer > 0) animator.SetLayerWeight(weaponAnimationLayer, 1f);
    }


    //---------- input (sent to the server, where the weapon runs its logic)

    public void AttackButtonDown(Vector2 direction, int dashAttack = 0)
    {
        // An attack pressed while dashing becomes a dash attack.
        if (dashAttack <= 0 && unitAvatar && unitAvatar.CurrentDashModule && unitAvatar.CurrentDashModule.IsDashing)
            dashAttack = 1;

        // The dash check runs on the calling peer, so the dash flag travels with the command.
        if (isServer) ServerAttackButtonDown(direction, dashAttack);
        else CmdAttackButtonDown(direction, dashAttack);
    }

    [Command]
    void CmdAttackButtonDown(Vector2 direction, int dashAttack)
    {
        ServerAttackButtonDown(direction, dashAttack);
    }

    void ServerAttackButtonDown(Vector2 direction, int dashAttack)
    {
        // A weapon without attack input, or a dead unit, drops the press.
        if (!currentWeapon || !currentWeapon.HasAttackInput) return;
        if (unitAvatar && unitAvatar.IsDead) return;

        // The aimed point is rebuilt as an offset from the server's position; direction (1, 0) at
        // (4, 2) gives (5, 2).
        aimedPositionClientside = transform.position + (Vector3)direction;
        currentWeapon.AttackButtonDown(dashAttack);
    }

    public void AttackButtonUp()
    {
        if (isServer) ServerAttackButtonUp();
        else CmdAttackButtonUp();
    }

    [Command]
    void CmdAttackButtonUp()
    {
        ServerAttackButtonUp();
    }

    void ServerAttackButtonUp()
    {
        // Only the weapon's input flag gates the release.
        if (currentWeapon && currentWeapon.HasAttackInput) currentWeapon.AttackButtonUp();
    }

    public void SubAttackButtonDown(Vector2 direction)
    {
        if (isServer) ServerSubAttackButtonDown(direction);
        else CmdSubAttackButtonDown(direction);
    }

    [Command]
    void CmdSubAttackButtonDown(Vector2 direction)
    {
        ServerSubAttackButtonDown(direction);
    }

    void ServerSubAttackButtonDown(Vector2 direction)
    {
        // Same gates and aim rebuild as the basic attack press, for the weapon's sub attack.
        if (!currentWeapon || !currentWeapon.HasSubAttackInput) return;
        if (unitAvatar && unitAvatar.IsDead) return;

        aimedPositionClientside = transform.position + (Vector3)direction;
        currentWeapon.SubAttackButtonDown();
    }

    public void SubAttackButtonUp()
    {
        if (isServer) ServerSubAttackButtonUp();
        else CmdSubAttackButtonUp();
    }

    [Command]
    void CmdSubAttackButtonUp()
    {
        ServerSubAttackButtonUp();
    }

    void ServerSubAttackButtonUp()
    {
        if (currentWeapon && currentWeapon.HasSubAttackInput) currentWeapon.SubAttackButtonUp();
    }

    public void ReloadButtonDown(Vector2 direction)
    {
        if (isServer) ServerReloadButtonDown(direction);
        else CmdReloadButtonDown(direction);
    }

    [Command]
    void CmdReloadButtonDown(Vector2 direction)
    {
        ServerReloadButtonDown(direction);
    }

    void ServerReloadButtonDown(Vector2 direction)
    {
        // Same gates and aim rebuild as the basic attack press, for reloading.
        if (!currentWeapon || !currentWeapon.HasReloadInput) return;
        if (unitAvatar && unitAvatar.IsDead) return;

        aimedPositionClientside = transform.position + (Vector3)direction;
        currentWeapon.ReloadButtonDown();
    }

    public void ReloadButtonUp()
    {
        if (isServer) ServerReloadButtonUp();
        else CmdReloadButtonUp();
    }

    [Command]
    void CmdReloadButtonUp()
    {
        ServerReloadButtonUp();
    }

    void ServerReloadButtonUp()
    {
        if (currentWeapon && currentWeapon.HasReloadInput) currentWeapon.ReloadButtonUp();
    }


    //---------- animator parameters (set on the server, mirrored to clients)

    public void SetAnimationTrigger(int hash)
    {
        // Applied locally at once; on the server an RPC repeats it on the clients.
        if (animator) animator.SetTrigger(hash);
        if (isServer) RpcSetAnimationTrigger(hash);
    }

    [ClientRpc]
    void RpcSetAnimationTrigger(int hash)
    {
        // A host is server and client at once and has already applied the change, so the RPC is
        // skipped there.
        if (isServer) return;
        if (animator) animator.SetTrigger(hash);
    }

    public void ResetAnimationTrigger(int hash)
    {
        if (animator) animator.ResetTrigger(hash);
        if (isServer) RpcResetAnimationTrigger(hash);
    }

    [ClientRpc]
    void RpcResetAnimationTrigger(int hash)
    {
        if (isServer) return;
        if (animator) animator.ResetTrigger(hash);
    }

    public void SetAnimationInt(int hash, int value)
    {
        if (animator) animator.SetInteger(hash, value);
        if (isServer) RpcSetAnimationInt(hash, value);
    }

    [ClientRpc]
    void RpcSetAnimationInt(int hash, int value)
    {
        if (isServer) return;
        if (animator) animator.SetInteger(hash, value);
    }

    public void SetAnimationBool(int hash, bool value)
    {
        if (animator) animator.SetBool(hash, value);
        if (isServer) RpcSetAnimationBool(hash, value);
    }

    [ClientRpc]
    void RpcSetAnimationBool(int hash, bool value)
    {
        if (isServer) return;
        if (animator) animator.SetBool(hash, value);
    }

    /// <summary>
    /// The MP paid for the attack that the animator starts next; its swings report it as consumed.
    /// </summary>
    public void SetMpConsumedAttackTriggerFromAnimationValue(int mp)
    {
        mpConsumedOnNextAttack = mp;
    }


    //---------- animation events

    public void SendAnimationPlayInfo(string animationName)
    {
        OnAnimationPlayInfo?.Invoke(animationName);
    }

    public void CustomAnimationRequest(string request)
    {
        OnCustomAnimationRequest?.Invoke(request);
    }

    public void ResetSharedTargetList()
    {
        // Clears the list shared by one swing's projectiles apart from BeginSwing.
        sharedTargetList.Clear();
    }

    public void AllowInputBuffer(string bufferName)
    {
        // Null becomes empty so readers can compare without a null check.
        allowedInputBufferName = bufferName ?? "";
    }

    /// <summary>
    /// Common start of every swing; it runs on each peer where the animation event fires and sends
    /// nothing over the network.
    /// </summary>
    private void BeginSwing(int idx)
    {
        currentWeaponSwing = idx;
        // A new swing allows no buffered input until AllowInputBuffer is called again.
        allowedInputBufferName = "";
        sharedTargetList.Clear();

        mpConsumedInCurrentAttack = mpConsumedOnNextAttack;
        mpConsumedOnNextAttack = 0;

        // Set on the local animator only; every peer sets it from its own animation event.
        if (animator) animator.SetBool(AnimHashContainer.Instance.IsAttackingHash, true);
    }

    public void BeginAttackAnimation(int fireId)
    {
        BeginSwing(fireId);
        if (currentWeapon) currentWeapon.StartBasicAttackAnimation(fireId);
        OnBeginAttackAnimation?.Invoke(fireId);
    }

    public void BeginDashAttackAnimation(int fireId)
    {
        BeginSwing(fireId);
        if (currentWeapon) currentWeapon.StartDashAttackAnimation(fireId);
        OnBeginDashAttackAnimation?.Invoke();
    }

    public void BeginSpecialAttackAnimation(int fireId)
    {
        BeginSwing(fireId);
        if (currentWeapon) currentWeapon.StartSpecialAttackAnimation(fireId);
        OnBeginSpecialAttackAnimation?.Invoke(fireId);
    }

    /// <summary>
    /// Manual attack windows, opened and closed by weapons that fire without an animation. They
    /// report to listeners like the animated ones.
    /// </summary>
    public void BeginAttackAnimationFullyManual(int fireId)
    {
        // The manual form calls no weapon start method and leaves the animator's attacking bool
        // alone.
        BeginSwing(fireId);
        OnBeginAttackAnimation?.Invoke(fireId);
    }

    public void BeginSpecialAttackAnimationFullyManual(int fireId)
    {
        BeginSwing(fireId);
        OnBeginSpecialAttackAnimation?.Invoke(fireId);
    }

    public void EndAttackAnimationFullyManual()
    {
        if (currentWeaponSwing == -1) return;

        // Only the swing index and the MP are reset and listeners told; attack move, input buffer
        // name, animator and weapon stay as they are.
        currentWeaponSwing = -1;
        mpConsumedInCurrentAttack = 0;
        OnEndAttackAnimation?.Invoke();
    }

    /// <summary>
    /// The name (with its typo) is the one the animation event calls. Safe to call when no swing
    /// runs.
    /// </summary>
    public void EndAttckAnimation()
    {
        if (currentWeaponSwing == -1) return;

        currentWeaponSwing = -1;
        allowedInputBufferName = "";
        mpConsumedInCurrentAttack = 0;

        // A move started by StartAttackMove ends with the swing.
        if (isAttackMoving) EndAttackMove();

        if (animator) animator.SetBool(AnimHashContainer.Instance.IsAttackingHash, false);
        if (currentWeapon) currentWeapon.EndAttackAnimation();
        OnEndAttackAnimation?.Invoke();
    }

    public void SetSortingOrder_MainWeapon(int order)
    {
        if (currentWeapon) currentWeapon.SetSortingOrder_MainWeapon(order);
    }

    public void SetSortingOrder_SubWeapon(int order)
    {
        if (currentWeapon) currentWeapon.SetSortingOrder_SubWeapon(order);
    }


    //---------- swings

    /// <summary>
    /// The animation event runs on every peer: clients show the swing effect, the server creates
    /// the attack along the attack direction.
    /// </summary>
    public void CreateBasicAttackSwing(int idx)
    {
        // Uses the synced attackDirection, the value the server also turns into the projectile.
        CreateBasicAttackSwing_ManualDirection(idx, attackDirection);
    }

    public void CreateBasicAttackSwing_ManualDirection(int idx, Vector3 direction)
    {
        if (!currentWeapon) return;

        // Clients show the effect and the server creates the projectile; a host does both.
        if (isClient) currentWeapon.CreateBasicAttackSwingFx(idx);
        if (isServer)
        {
            // Scale 1 and the MP of the running swing are passed with the list this swing's
            // projectiles share.
            currentWeapon.CreateBasicAttackProjectile(idx, direction, sharedTargetList, 1f, mpConsumedInCurrentAttack);
            OnBaisAttackSwing?.Invoke(idx);
        }
    }

    public void CreateBasicAttackSwingFullyManual(NewWeaponFireData data, int idx, Vector3 direction, float attackDashScale)
    {
        if (!currentWeapon || !isServer) return;

        // Server only, with no effect, fired from the shoulder's swing point.
        currentWeapon.CreateBasicAttackProjectileFullyManual(data, idx, shoulder.swingPoint.position, direction, sharedTargetList, attackDashScale, mpConsumedInCurrentAttack);
        OnBaisAttackSwing?.Invoke(idx);
    }

    public void CreateDashAttackSwing(int idx)
    {
        if (!currentWeapon) return;

        // Every peer asks the weapon for the position, so effect and projectile start from the
        // same place.
        Vector3 position = currentWeapon.FirePosition_DashAttack();
        if (isClient)
        {
            currentWeapon.CreateDashSwingFx(idx, position, shoulder.transform.eulerAngles);
        }
        if (isServer)
        {
            currentWeapon.CreateDashAttackProjectile(idx, position, attackDirection, sharedTargetList, 1f, 1f, mpConsumedInCurrentAttack);
        }
    }

    public void CreateSpecialAttackSwing(int idx)
    {
        if (!currentWeapon) return;

        Vector3 position = currentWeapon.FirePosition_SpecialAttack();
        if (isClient)
        {
            // The effect starts at the shoulder's swing point, while the projectile starts at the
            // weapon's special fire position.
            currentWeapon.CreateSpecialSwingFx(idx, shoulder.swingPoint.position, shoulder.transform.eulerAngles);
        }
        if (isServer)
        {
            // No bonus damage is added here; the fully manual form takes bonus damage and percent
            // as parameters.
            currentWeapon.CreateSpecialAttackProjectile(idx, position, attackDirection, sharedTargetList, 1f, 0, 0, mpConsumedInCurrentAttack);
            OnSpecialAttackSwing?.Invoke(idx);
        }
    }

    public void CreateSpecialAttackSwingFullyManual(NewWeaponFireData data, Vector3 position, Vector3 direction, List<CombatBehaviour> sharedTarget, float attackDashScale, int bonusDamage, int bonusDamagePercent, int mpConsumed)
    {
        if (!currentWeapon) return;

        // Uses the caller's shared list and MP instead of this swing's.
        currentWeapon.CreateSpecialAttackProjectileFullyManual(data, position, direction, sharedTarget, attackDashScale, bonusDamage, bonusDamagePercent, mpConsumed);
    }

    public void SendMessageToWeapon(string message)
    {
        // Messages are delivered to the weapon only on the server; the clientside form below only
        // on clients.
        if (isServer && currentWeapon) currentWeapon.ReceiveMessage(message);
    }

    public void SendMessageToWeaponClientside(string message)
    {
        if (isClient && currentWeapon) currentWeapon.ReceiveMessageClientside(message);
    }


    //---------- movement events

    /// <summary>
    /// Moves the unit along the attack direction at the given speed until EndAttackMove.
    /// </summary>
    public void StartAttackMove(float speed)
    {
        if (!unitAvatar) return;

        isAttackMoving = true;
        // The direction is normalized first: attackDirection (3, 4) with speed 2 gives (1.2, 1.6).
        unitAvatar.SetAttackMove(((Vector2)attackDirection).normalized * speed);
    }

    public void EndAttackMove()
    {
        isAttackMoving = false;
        if (unitAvatar) unitAvatar.ResetAttackMove();
    }

    /// <summary>
    /// Dashes along the attack direction. The parameter is "speed,time" with an optional third
    /// value "uniform" for a constant speed (deceleration otherwise).
    /// </summary>
    public void AttackDash(string param)
    {
        if (!isServer || !unitAvatar) return;

        // An unreadable parameter makes the whole dash do nothing.
        if (!ParseAttackDash(param, out float speed, out float time, out EAttackDashCurveType curve)) return;

        Vector2 dir = ((Vector2)attackDirection).normalized;
        unitAvatar.SetAttackDash(dir * speed, curve, time);
    }

    /// <summary>
    /// As AttackDash, but along the movement input; nothing happens without input.
    /// </summary>
    public void AttackDash_Input(string param)
    {
        if (!isServer || !unitAvatar) return;
        // Without movement input nothing happens, so no zero vector is normalized.
        if (!unitAvatar.IsInputReceived) return;

        if (!ParseAttackDash(param, out float speed, out float time, out EAttackDashCurveType curve)) return;

        Vector2 dir = unitAvatar.Input.normalized;
        unitAvatar.SetAttackDash(dir * speed, curve, time);
    }

    static bool ParseAttackDash(string param, out float speed, out float time, out EAttackDashCurveType curve)
    {
        speed = 0f;
        time = 0f;
        curve = EAttackDashCurveType.Deceleration;

        if (string.IsNullOrEmpty(param)) return false;

        // Examples: "8.5,0.25" gives speed 8.5, time 0.25, deceleration; "8.5" alone fails;
        // "8,0.2, Uniform" is uniform through Trim and the case-blind compare. The invariant
        // culture makes "." the decimal mark whatever the system locale, and values past the third
        // are ignored.
        string[] parts = param.Split(',');
        if (parts.Length < 2) return false;
        if (!float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out speed)) return false;
        if (!float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out time)) return false;

        if (parts.Length > 2 && parts[2].Trim().Equals("uniform", StringComparison.OrdinalIgnoreCase))
            curve = EAttackDashCurveType.Uniform;

        return true;
    }

    /// <summary>
    /// Hops the body: the upward speed is chosen so that gravity brings the unit back to the
    /// ground after the given time.
    /// </summary>
    public void Jump(float time)
    {
        if (!unitAvatar || !unitAvatar.TopdownRigidbody) return;

        // Example: with a gravity of magnitude 20 and time 0.5 the upward speed is 5, which
        // gravity cancels after 0.25 s, and the fall back takes the other 0.25 s.
        unitAvatar.TopdownRigidbody.SetGravityVelocity(-TopdownRigidbody.Gravity * time * 0.5f);
    }

    public void StartGuard()
    {
        if (!isServer || !unitAvatar) return;

        // The flag lets CancelAction stop only a guard this controller started.
        isGuardStarted = true;
        unitAvatar.ActivateGuard();
    }

    public void StopGuard()
    {
        if (!isServer || !unitAvatar) return;

        isGuardStarted = false;
        unitAvatar.InactivateGuard();
    }

    /// <summary>
    /// Parry invincibility for the given time; a new call while it runs only renews the time.
    /// </summary>
    public void StartParryInvincible(float time)
    {
        if (!isServer || !unitAvatar) return;

        // Only a start from zero calls StartDodgeInvincible; Max keeps a longer time: with 0.4
        // left, 0.2 keeps 0.4 and 0.6 raises it to 0.6.
        if (parryInvincibleTimer <= 0f)
            unitAvatar.StartDodgeInvincible(EDodgeInvincibleType.Parry);
        parryInvincibleTimer = Mathf.Max(parryInvincibleTimer, time);
    }

    public void StartFuryInvincible(float time)
    {
        if (!isServer || !unitAvatar) return;

        if (furyInvincibleTimer <= 0f)
            unitAvatar.StartDodgeInvincible(EDodgeInvincibleType.Dodge);
        furyInvincibleTimer = Mathf.Max(furyInvincibleTimer, time);
    }


    //---------- cancel

    /// <summary>
    /// Called by the unit on the server when its current action is cancelled (stun, hit, equip).
    /// </summary>
    public void CancelAction()
    {
        if (animator)
        {
            // Queued attack triggers are dropped so no attack plays after the cancel; these calls
            // touch only the local animator, with no RPC.
            animator.ResetTrigger(AnimHashContainer.Instance.AttackHash);
            animator.ResetTrigger(AnimHashContainer.Instance.DashAttackHash);
            animator.ResetTrigger(AnimHashContainer.Instance.SweepHash);
            animator.SetBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, false);
            animator.SetBool(AnimHashContainer.Instance.WeaponMagic_IsUsingHash, false);
        }

        attackDirectionAiming = false;
        // EndAttckAnimation returns at once when no swing runs.
        EndAttckAnimation();
        // Reports EndCast only for an animated cast whose BeginCast ran and drops the callbacks;
        // an animation-less cast is just unflagged, with no StopFire or EndCast call.
        MagicEventAnimation_EndCast();
        isNonAnimationCasting = false;

        if (isGuardStarted) StopGuard();

        if (currentWeapon) currentWeapon.CancelWeaponAction();
    }


    //---------- magic casting (ICastAnimation)

    public bool DoCastValidation()
    {
        // Refused while a cast or a swing runs or while the weapon forbids casting; having no
        // weapon allows it.
        if (IsCastAnimationRunning) return false;
        if (currentWeaponSwing != -1) return false;
        if (currentWeapon && !currentWeapon.CanCast) return false;
        return true;
    }

    public void CastButtonDownServerside(SkillController skillController, Charm_Magic magic, Vector2 attackPoint, Action onBeginCast, Func<EChannelingType> isChannelingMagic, Action<Vector2> onStartFire, Func<bool> isUsingMagic, Action onStopFire, Action onEndCast)
    {
        if (!isServer) return;

        magicEvent_BeginCast = onBeginCast;
        magicEvent_IsChannelingMagic = isChannelingMagic;
        magicEvent_StartFire = onStartFire;
        magicEvent_IsUsingMagic = isUsingMagic;
        magicEvent_StopFire = onStopFire;
        magicEvent_EndCast = onEndCast;

        // The cast's target point becomes attackDirection, the vector from the unit to it.
        SetAttackDirection(attackPoint);

        // Animated casts are driven by the MagicEventAnimation_ events; others begin and fire at
        // once and are ended by Update.
        if (magic && magic.ContainedMagic && magic.ContainedMagic.requireCastingAnimation)
        {
            // Set through SetAnimationBool so clients mirror the channeling state.
            SetAnimationBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, true);
        }
        else
        {
            isNonAnimationCasting = true;
            magicEvent_BeginCast?.Invoke();
            // Fire starts at the shoulder's swing point, or at the unit without a shoulder.
            magicEvent_StartFire?.Invoke(shoulder ? (Vector2)shoulder.swingPoint.position : (Vector2)transform.position);
        }
    }

    public void MagicEventAnimation_BeginCast()
    {
        if (!isServer) return;

        isCastAnimationRunning = true;
        magicEvent_BeginCast?.Invoke();
    }

    public void MagicEventAnimation_CheckChannelingMagic()
    {
        if (!isServer) return;

        // A missing callback counts as Cancel, which fires the channeling-failed trigger.
        EChannelingType channeling = magicEvent_IsChannelingMagic?.Invoke() ?? EChannelingType.Cancel;
        // Channeling sets the bool true; Cancel sets it false and fires the failed trigger; any
        // other value only sets it false.
        SetAnimationBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, channeling == EChannelingType.Channeling);
        if (channeling == EChannelingType.Cancel)
            SetAnimationTrigger(AnimHashContainer.Instance.WeaponMagic_ChannelingFailedHash);
    }

    public void MagicEventAnimation_StartFire()
    {
        if (!isServer) return;

        magicEvent_StartFire?.Invoke(shoulder ? (Vector2)shoulder.swingPoint.position : (Vector2)transform.position);
    }

    public void MagicEventAnimation_CheckUsingMagic()
    {
        if (!isServer) return;

        // A missing callback reads as not in use.
        bool isUsing = magicEvent_IsUsingMagic?.Invoke() ?? false;
        SetAnimationBool(AnimHashContainer.Instance.WeaponMagic_IsUsingHash, isUsing);
    }

    public void MagicEventAnimation_StopFire()
    {
        if (!isServer) return;

        magicEvent_StopFire?.Invoke();
    }

    public void MagicEventAnimation_EndCast()
    {
        if (!isServer) return;

        // EndCast is reported only for a cast whose BeginCast ran; the callbacks are cleared
        // either way.
        if (isCastAnimationRunning)
        {
            isCastAnimationRunning = false;
            magicEvent_EndCast?.Invoke();
        }

        // Clearing here also drops the callbacks of a cast that was cancelled before BeginCast.
        ClearMagicCallbacks();
    }

    void ClearMagicCallbacks()
    {
        magicEvent_BeginCast = null;
        magicEvent_IsChannelingMagic = null;
        magicEvent_StartFire = null;
        magicEvent_IsUsingMagic = null;
        magicEvent_StopFire = null;
        magicEvent_EndCast = null;
    }
}
