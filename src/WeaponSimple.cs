/*
 * Drives a networked weapon that attaches to a WeaponControllerSimple owner. When the owner is
 * set, Initialize moves the main and sub weapon models under the owner's weapon parents, sets up
 * the owner's shoulders and animator, enables addons on the server and registers the weapon as
 * owner.currentWeapon. This can happen through SetOwner and Networkowner, the SyncVar hook, or
 * OnStartClient. There are three kinds of attack, basic combo, dash and special, each read by
 * index from its own NewWeaponFireData array. Server-only Create...Projectile methods turn the
 * owner's custom stats into a damage multiplier and range, then hand them to the fire data's
 * CreateAttack with callbacks that re-raise creation and hit events on the weapon and the owner.
 * Client-only Create...SwingFx methods play the matching visual swing, and OnStopClient undoes
 * Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Mirror;

/// <summary>
/// Base for concrete weapons; most virtual members below are empty or return fixed defaults meant
/// to be overridden.
/// </summary>
public class WeaponSimple : NetworkBehaviour, ITooltip
{
    [Header("Entity")]
    public EWeaponType weaponType;

    [SyncVar] public float attackSpeedAmplify;

    /// <summary>
    /// Stays -1 until SetEntity assigns an id; as a SyncVar, a value set on the server is sent to
    /// clients.
    /// </summary>
    [SyncVar] public int entityId = -1;



    [Header("Actions")]
    public MicroActionInformation[] actions = new MicroActionInformation[0];


    [Header("Owner")]
    [SyncVar(hook = nameof(Initialize))] public WeaponControllerSimple owner;

    /// <summary>
    /// Passed to the owner's SetWeaponAnimationLayer on equip; unequipping sets layer 0 instead.
    /// </summary>
    public int animatorLayer;


    /// <summary>
    /// Written to the owner's animator under AttackMoveSetHash during Initialize.
    /// </summary>
    public int attackMoveSet;

    //----------

    [Header("Attack Weight")]
    public float attackWeightPerSwing = 0.33f;
    /// <summary>
    /// Virtual so subclasses can compute the weight instead of using the serialized field.
    /// </summary>
    public virtual float AttackWeightPerSwing
    {
        get
        {
            return attackWeightPerSwing;
        }
    }

    [Header("Addon")]
    public WeaponAddon[] addons = new WeaponAddon[0];


    [Header("Swing")]
    public float swingYOffset = 1.0f;


    [Header("Swing")]
    public NewWeaponFireData[] basicComboAttacks = new NewWeaponFireData[0];
    public NewWeaponFireData[] dashAttacks = new NewWeaponFireData[0];
    public NewWeaponFireData[] specialAttacks = new NewWeaponFireData[0];

    /// <summary>
    /// Basic swings with this index are reported to owner.OnSwingCreated with true; with the
    /// default 2 and indices starting at 0, the third combo swing counts as final.
    /// </summary>
    public int finalComboIdx = 2;


    public int isDashAttackAvailable = 1;

    /// <summary>
    /// Applied to owner.shoulder through SetPosition on equip, together with mainWeaponAxis;
    /// subShoulderOffset and subWeaponAxis go to owner.subShoulder the same way.
    /// </summary>
    public Vector3 mainShoulderOffset=new Vector3(.15625f, .4375f, 0);
    public Vector3 subShoulderOffset = new Vector3(-0.2f, 0.2f, 0);
    public WeaponShoulder.EAxisType mainWeaponAxis;
    public WeaponShoulder.EAxisType subWeaponAxis = WeaponShoulder.EAxisType.XAxis;




    [Header("WeaponComponents")]
    public Transform mainWeapon;
    public Transform subWeapon;
    public SortingGroup mainWeaponRenderer;
    public SortingGroup subWeaponRenderer;
    public NewWeaponBody mainWeaponBody;
    public NewWeaponBody subWeaponBody;

    public bool isRangedWeapon;



    /// <summary>
    /// Going through Networkowner instead of the field runs Initialize right away on the calling
    /// side, not only through the SyncVar hook.
    /// </summary>
    public virtual void SetOwner(WeaponControllerSimple owner)
    {
        Networkowner = owner;
    }

    /// <summary>
    /// Weaver-made setter of owner: stores the value and runs the Initialize hook on a change.
    /// </summary>
    public WeaponControllerSimple Networkowner
    {
        get { return owner; }
        set
        {
            WeaponControllerSimple oldValue = owner;
            // An equal value returns before Initialize, so setting the same owner twice does not
            // reparent models or re-enable addons.
            if (oldValue == value) return;
            owner = value;
            Initialize(oldValue, value);
        }
    }






    /// <summary>
    /// World position of the swing point lowered by the shoulder's Position.y; a swing point at y
    /// 2.0 with a shoulder y of 0.5 gives y 1.5. The projectile methods pass the shoulder height
    /// separately as injectedShoulderYValue.
    /// </summary>
    public virtual Vector3 FirePosition()
    {
        return owner.shoulder.swingPoint.position - new Vector3(0, owner.shoulder.Position.y, 0);
    }
    public virtual Vector3 FirePosition_DashAttack()
    {
        return FirePosition();
    }
    /// <summary>
    /// Special attacks start at the owner's own position by default, without the shoulder offset.
    /// </summary>
    public virtual Vector3 FirePosition_SpecialAttack()
    {
        return owner.transform.position;
    }









    //----------
    public virtual NewWeaponFireData GetBasicAttack(int idx)
    {
        // The index comes straight from the caller; the three getters differ only in which array
        // they read.
        return basicComboAttacks.SafeRandomAccess(idx);
    }

    public virtual NewWeaponFireData GetDashAttack(int idx)
    {
        return dashAttacks.SafeRandomAccess(idx);
    }

    public virtual NewWeaponFireData GetSpecialAttack(int idx)
    {
        return specialAttacks.SafeRandomAccess(idx);
    }





    //----------
    public event Action<int> OnStartAttackServerside;





    /// <summary>
    /// Raised from BasicAttackCreated and OnDashAttackCreated once CreateAttack reports a
    /// projectile, before the owner's own swing events.
    /// </summary>
    public event Action<int, ProjectileBase> onBasicAttackCreated;
    public event Action<int, ProjectileBase> onDashAttackCreated;





    public string Name { get { return ""; } }
    public string Context { get { return ""; } }
    /// <summary>
    /// Defaults to true; subclasses override it to block casting.
    /// </summary>
    public virtual bool CanCast { get { return true; } }




    //----------
    protected virtual void Awake()
    {
        // One delegate per swing index, 0 to 14, is built once here and reused by every basic
        // attack through GetBasicAttackCreatedCallback.
        basicAttackCreatedCallbacks = new Action<int, ProjectileBase>[MAX_SWING_ID];

        for (int i = 0; i < MAX_SWING_ID; i++)
        {
            // Copy of the loop variable: a C# for-loop variable is shared by all iterations, so
            // capturing i directly would make every callback see 15 after the loop ends.
            int capturedIdx = i;
            basicAttackCreatedCallbacks[i] = new Action<int, ProjectileBase>((projIdx, proj) =>
            {
                // The projectile index that CreateAttack passes is ignored; the swing index fixed
                // here is reported instead.
                BasicAttackCreated(capturedIdx, proj);
            });
        }
    }

    protected virtual void OnDestroy()
    {
        basicAttackCreatedCallbacks = null;

        // Destroyed here as well because Initialize reparented them onto the owner; the Unity null
        // checks skip objects that are already destroyed.
        if (mainWeapon) Destroy(mainWeapon.gameObject);
        if (subWeapon) Destroy(subWeapon.gameObject);


        // Stencil renderers were reparented on their own in Initialize, so they need their own
        // destroy.
        if (mainWeaponBody && mainWeaponBody.weaponStencilRenderer) Destroy(mainWeaponBody.weaponStencilRenderer.gameObject);
        if (subWeaponBody && subWeaponBody.weaponStencilRenderer) Destroy(subWeaponBody.weaponStencilRenderer.gameObject);
    }



    /// <summary>
    /// Valid swing indices are 0 to 14; GetBasicAttackCreatedCallback rejects the rest.
    /// </summary>
    const int MAX_SWING_ID = 15;

    private Action<int, ProjectileBase>[] basicAttackCreatedCallbacks;
    private Action<int, ProjectileBase> GetBasicAttackCreatedCallback(int idx)
    {
        // An out-of-range index logs an error and returns null, which CreateAttack then receives
        // as its creation callback.
        if (idx >= 0 && idx < MAX_SWING_ID)
        {
            return basicAttackCreatedCallbacks[idx];
        }
        else
        {
            Debug.LogError($"Invalid swing index: {idx}");
            return null;
        }
    }


    /// <summary>
    /// Mirror's Server attribute limits the body to an active server; subclasses handle the message
    /// in OnServerReceivedMessage.
    /// </summary>
    [Server]
    public void ReceiveMessage(string message)
    {
        OnServerReceivedMessage(message);
    }

    /// <summary>
    /// Mirror's Client attribute limits the body to an active client; subclasses handle the message
    /// in OnClientsideReceivedMessage.
    /// </summary>
    [Client]
    public void ReceiveMessageClientside(string message)
    {
        OnClientsideReceivedMessage(message);
    }

    protected virtual void OnServerReceivedMessage(string message)
    {
    }

    protected virtual void OnClientsideReceivedMessage(string message)
    {
    }



    //----------

    public override void OnStartClient()
    {
        base.OnStartClient();


        // Attaches to whatever owner is already synced when the client starts, passing null as the
        // old value.
        Initialize(null, owner);
    }

    public override void OnStopClient()
    {
        base.OnStopClient();


        // Models sit under the owner after Initialize, so stopping the client has to destroy them
        // explicitly.
        if (mainWeapon) Destroy(mainWeapon.gameObject);
        if (subWeapon) Destroy(subWeapon.gameObject);


        if (mainWeaponBody && mainWeaponBody.weaponStencilRenderer) Destroy(mainWeaponBody.weaponStencilRenderer.gameObject);
        if (subWeaponBody && subWeaponBody.weaponStencilRenderer) Destroy(subWeaponBody.weaponStencilRenderer.gameObject);


        // On a host, where isServer is also true, addons are disabled here. Each one runs in its
        // own try, so a throwing addon does not stop the rest from being disabled.
        if (isServer)
        {
            foreach (var i in addons)
            {
                try
                {
                    i.DisableAddon();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }


        // Null as the new value takes Initialize's else branch, which resets the owner's weapon
        // animation layer to 0, and then calls OnInitialized(null).
        Initialize(owner, null);


        // Clears the owner's current weapon only if it still points here, so a weapon equipped in
        // the meantime is kept.
        if (owner && owner.currentWeapon == this) owner.currentWeapon = null;
    }


    /// <summary>
    /// Overrides the move set Initialize wrote from attackMoveSet; it needs a non-null owner.
    /// </summary>
    public void SetAttackMoveSet(int moveSet)
    {
        owner.animator.SetInteger(AnimHashContainer.Instance.AttackMoveSetHash, moveSet);
    }

    public virtual void ChangeWeaponFormOnServer(string formName)
    {
    }

    public void SetEntity(int entityId)
    {
        this.entityId = entityId;
    }

    /// <summary>
    /// Attaches to newValue when it is non-null; otherwise, when only oldValue exists, it just
    /// resets that controller's animation layer. OnInitialized runs in every case, and newValue may
    /// be null.
    /// </summary>
    void Initialize(WeaponControllerSimple oldValue, WeaponControllerSimple newValue)
    {
        if (newValue)
        {
            //----------
            if (mainWeapon)
            {
                // SetParent keeps the world pose by default, so local rotation, scale and position
                // are reset afterwards to sit exactly on the parent's pivot.
                mainWeapon.SetParent(newValue.mainWeaponParent);

                mainWeapon.localEulerAngles = Vector3.zero;
                mainWeapon.localScale = Vector3.one;
                mainWeapon.localPosition = Vector3.zero;

                if (mainWeaponBody && mainWeaponBody.weaponStencilRenderer)
                {
                    mainWeaponBody.weaponStencilRenderer.transform.SetParent(newValue.mainWeaponParent);

                    mainWeaponBody.weaponStencilRenderer.transform.localEulerAngles = Vector3.zero;
                    mainWeaponBody.weaponStencilRenderer.transform.localScale = Vector3.one;
                    mainWeaponBody.weaponStencilRenderer.transform.localPosition = Vector3.zero;
                }
            }


            if (subWeapon)
            {
                subWeapon.SetParent(newValue.subWeaponParent);

                subWeapon.localEulerAngles = Vector3.zero;
                subWeapon.localScale = Vector3.one;
                subWeapon.localPosition = Vector3.zero;

                if (subWeaponBody && subWeaponBody.weaponStencilRenderer)
                {
                    subWeaponBody.weaponStencilRenderer.transform.SetParent(newValue.subWeaponParent);

                    subWeaponBody.weaponStencilRenderer.transform.localEulerAngles = Vector3.zero;
                    subWeaponBody.weaponStencilRenderer.transform.localScale = Vector3.one;
                    subWeaponBody.weaponStencilRenderer.transform.localPosition = Vector3.zero;
                }
            }


            // Shoulder setup has to happen on equip because FirePosition and every swing fx read
            // owner.shoulder.swingPoint.
            newValue.shoulder.axis = mainWeaponAxis;
            newValue.shoulder.SetPosition(mainShoulderOffset);
            newValue.shoulder.swingPoint.localPosition = new Vector3(0, swingYOffset, 0);

            newValue.subShoulder.axis = subWeaponAxis;
            newValue.subShoulder.SetPosition(subShoulderOffset);


            //----------
            owner.animator.SetInteger(AnimHashContainer.Instance.AttackMoveSetHash, attackMoveSet);

            // Addons are enabled only on the server, each guarded so one throwing addon still lets
            // the others enable; OnStopClient disables them the same way.
            if (isServer)
            {
                foreach (var i in addons)
                {
                    try
                    {
                        i.EnableAddon();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
            }

            newValue.SetWeaponAnimationLayer(animatorLayer);


            // Set last, after models and animator are configured; OnStopClient clears it again.
            owner.currentWeapon = this;
        }
        else if (oldValue)
        {
            // With no new owner, only the old owner's animation layer is reset; the models stay
            // where they are until destroyed.
            oldValue.SetWeaponAnimationLayer(0);
        }


        // Subclass hook, reached from both branches.
        OnInitialized(newValue);
    }

    protected virtual void OnInitialized(WeaponControllerSimple controller)
    {
    }


    //----------
    public virtual bool HasAttackInput
    {
        get
        {
            return true;
        }
    }

    public virtual bool HasSubAttackInput
    {
        get
        {
            return true;
        }
    }

    public virtual bool HasReloadInput
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Input hooks are empty here; dashAttack is passed through for subclasses to use.
    /// </summary>
    public virtual void AttackButtonDown(int dashAttack)
    {

    }

    public virtual void AttackButtonUp()
    {

    }

    public virtual void SubAttackButtonDown()
    {

    }

    public virtual void SubAttackButtonUp()
    {

    }

    public virtual void ReloadButtonDown()
    {

    }

    public virtual void ReloadButtonUp()
    {

    }

    //----------

    public void SetSortingOrder_MainWeapon(int order)
    {
        // Null-checked so weapons without a SortingGroup ignore sorting calls.
        if (mainWeaponRenderer)
        {
            mainWeaponRenderer.sortingOrder = order;
        }
    }

    public void SetSortingOrder_SubWeapon(int order)
    {
        if (subWeaponRenderer)
        {
            subWeaponRenderer.sortingOrder = order;
        }
    }



    //----------

    public virtual void CancelWeaponAction()
    {
        
    }


    //----------

    public virtual void StartBasicAttackAnimation(int idx)
    {
        // The event fires only on the server; overrides must call base to keep it.
        if (isServer)
        {
            OnStartAttackServerside?.Invoke(idx);
        }
    }

    public virtual void StartDashAttackAnimation(int idx)
    {
    }

    public virtual void StartSpecialAttackAnimation(int idx)
    {
    }

    public virtual void EndAttackAnimation()
    {
    }



    [Client]
    public void CreateBasicAttackSwingFx(int idx)
    {
        // Only this fx method returns early when the owner or its avatar is missing; the other fx
        // methods read owner.unitAvatar without checks.
        if (!owner) return;
        if (!owner.unitAvatar) return;
        
        // Range scale is 1 plus the WeaponRange percent: WeaponRange 25 gives 1.25.
        float _basicAttackRange = 1 + owner.unitAvatar.GetCustomStat(ECustomStat.WeaponRange) / 100.0f;
        
        NewWeaponFireData data = GetBasicAttack(idx);
        

        bool ownerIsAStronomicalObject = false;
        int localPlayerDecision = -1;
        // Looks for a player entry that is the owner itself or the owner's NetworkLeader. On a
        // match the decision is 1 if that player is owned by this client and 0 if not. With no
        // match it stays -1 and the first flag passed to CreateSwingFx stays false.
        foreach (var _player in PlayerSpawner.MultiplayerList)
        {
            if (_player)
            {
                if (owner.gameObject == _player.gameObject || (owner.unitAvatar.NetworkLeader && owner.unitAvatar.NetworkLeader.gameObject == _player.gameObject) )
                {
                    ownerIsAStronomicalObject = true;
                    localPlayerDecision = _player.isOwned ? 1 : 0;
                    break;
                }
            }
        }

        bool yourOwnFuckingCars = false;

        if (ownerIsAStronomicalObject)
            yourOwnFuckingCars = true;
        
        data.CreateSwingFx( yourOwnFuckingCars, owner.transform, owner.shoulder.swingPoint.position, owner.shoulder.transform.eulerAngles,
            _basicAttackRange,
            localPlayerDecision
        );
    }
    [Client]
    public void CreateBasicAttackSwingFxFullyManual(NewWeaponFireData data)
    {
        // Same as CreateBasicAttackSwingFx but with caller-given fire data and no null checks. It
        // matches only the owner itself, and its last argument uses owner.isOwned rather than the
        // matched player's isOwned.
        float _basicAttackRange = 1 + owner.unitAvatar.GetCustomStat(ECustomStat.WeaponRange) / 100.0f;

        NewWeaponFireData _data = data;

        bool ownerIsAStronomicalObject = false;
        foreach (var _player in PlayerSpawner.MultiplayerList)
        {
            if (_player)
            {
                if (owner.gameObject == _player.gameObject)
                {
                    ownerIsAStronomicalObject = true;
                    break;
                }
            }
        }

        bool yourOwnFuckingCars = false;

        if (ownerIsAStronomicalObject)
            yourOwnFuckingCars = true;

        _data.CreateSwingFx(yourOwnFuckingCars, owner.transform, owner.shoulder.swingPoint.position, owner.shoulder.transform.eulerAngles,
            _basicAttackRange,
            ownerIsAStronomicalObject ? (owner.isOwned ? 1 : 0) : -1
        );
    }

    [Client]
    public void CreateDashSwingFx(int idx, Vector3 position, Vector3 eulerAngles)
    {
        float _basicAttackRange = 1 + owner.unitAvatar.GetCustomStat(ECustomStat.WeaponRange) / 100.0f;
        NewWeaponFireData data = GetDashAttack(idx);

        bool ownerIsAStronomicalObject = false;
        foreach (var _player in PlayerSpawner.MultiplayerList)
        {
            if (_player)
            {
                if (owner.gameObject == _player.gameObject)
                {
                    ownerIsAStronomicalObject = true;
                    break;
                }
            }
        }

        bool yourOwnFuckingCars = false;

        if (ownerIsAStronomicalObject)
            yourOwnFuckingCars = true;



        // Adds the shoulder's y height, the same amount FirePosition subtracts from the swing
        // point, before the fx plays at the given position.
        position = position + new Vector3(0, owner.shoulder.Position.y, 0);
        data.CreateSwingFx(yourOwnFuckingCars, owner.transform, position, eulerAngles,
            _basicAttackRange,
            ownerIsAStronomicalObject ? (owner.isOwned ? 1 : 0) : -1
        );
    }
    
    [Client]
    public void CreateSpecialSwingFx(int idx, Vector3 position, Vector3 eulerAngles)
    {
        // Special fx add SpecialAttackRange on top: WeaponRange 20 and SpecialAttackRange 30 give
        // 1 + 0.2 + 0.3 = 1.5.
        float _basicAttackRange = 1 + owner.unitAvatar.GetCustomStat(ECustomStat.WeaponRange) / 100.0f + owner.unitAvatar.GetCustomStat(ECustomStat.SpecialAttackRange) / 100.0f;
        NewWeaponFireData data = GetSpecialAttack(idx);

        bool ownerIsAStronomicalObject = false;
        foreach (var _player in PlayerSpawner.MultiplayerList)
        {
            if (_player)
            {
                if (owner.gameObject == _player.gameObject)
                {
                    ownerIsAStronomicalObject = true;
                    break;
                }
            }
        }

        bool yourOwnFuckingCars = false;

        if (ownerIsAStronomicalObject)
            yourOwnFuckingCars = true;

        data.CreateSwingFx(yourOwnFuckingCars, owner.transform, position, eulerAngles,
            _basicAttackRange,
            ownerIsAStronomicalObject ? (owner.isOwned ? 1 : 0) : -1
        );
    }


    /// <summary>
    /// The fire position and shoulder height are read before the data check, so
    /// OnCreateBasicAttackServerside still gets a position when no fire data exists for idx.
    /// </summary>
    [Server]
    public void CreateBasicAttackProjectile(int idx, Vector3 aimedDelta, List<CombatBehaviour> sharedTarget, float attackDashScale, int mpConsumed)
    {
        Vector3 firePosition = FirePosition();
        float injectedShoulderYValue = owner.shoulder.Position.y;


        NewWeaponFireData data = GetBasicAttack(idx);
        if (data)
        {
            // Base multiplier from the owner's elemental stats, chosen by
            // GetRelatedStatMultiplier.
            float _relatedStatMultiplier = GetRelatedStatMultiplier(owner.unitAvatar, data.damageElementalType, data.relatedStatFormula);

            float _weaponTypeDamageBonusInPercent = 0;

            // The percent bonus is taken from the base before MP and final-damage scaling, so
            // those later steps don't scale it. Base 100 with WeaponDamageBonus 20 and
            // BasicAttackDamageBonus 10 gives a bonus of 100 * 30 / 100 = 30. MPSKILLDAMAGE 50
            // with mpConsumed above 0 raises the base to 150, and FinalWeaponDamage 10 raises it
            // to 165. CreateAttack then receives 165 + 30 = 195.
            float _weaponTypeDamageBonus = owner.unitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus) +
                owner.unitAvatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus);

            // Clamping at -100 keeps the bonus from going below minus the whole base: a summed
            // bonus of -150 becomes -100, so base 100 gets a bonus of -100.
            if (_weaponTypeDamageBonus < -100) _weaponTypeDamageBonus = -100;

            _weaponTypeDamageBonusInPercent += _relatedStatMultiplier * _weaponTypeDamageBonus / 100.0f;

            // The MP skill bonus applies only when the attack spent MP.
            if (mpConsumed > 0)
                _relatedStatMultiplier = _relatedStatMultiplier + ( _relatedStatMultiplier * (owner.unitAvatar.GetCustomStatUnsafe("MPSKILLDAMAGE") / 100.0f) );



            _relatedStatMultiplier = _relatedStatMultiplier + (_relatedStatMultiplier * (owner.unitAvatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100.0f));



            // Camera shake plays only for attacks with a positive dash scale.
            if (attackDashScale > 0)
            {
                GameCamera.Instance.targetTracker.CreateCameraShaking(owner.transform.position, EShakeCameraType.Continous, data.cameraShakeVelocityOnFire, 0.08f, 0.0625f);
            }

            // Unlike the swing fx, no 1 is added to this range: WeaponRange 25 gives 0.25.
            float _basicAttackRange = owner.unitAvatar.GetCustomStat(ECustomStat.WeaponRange) / 100.0f;

            // Creation reports go through the per-index callback to BasicAttackCreated, and hits
            // go to OnAttack_Basic. data.damageMultiplier is passed separately from the computed
            // multiplier.
            data.CreateAttack(
                EDamageFromType.DirectAttack, _relatedStatMultiplier + _weaponTypeDamageBonusInPercent,
                "Weapon_BasicAttack", true,
                owner.unitAvatar, firePosition, firePosition + aimedDelta, injectedShoulderYValue, GetBasicAttackCreatedCallback(idx), sharedTarget, attackDashScale, OnAttack_Basic, false, _basicAttackRange,
                data.damageMultiplier, mpConsumed);
        }


        // Runs even when data is missing, as a subclass hook.
        OnCreateBasicAttackServerside(idx, firePosition, aimedDelta);
    }

    [Server]
    public void CreateBasicAttackProjectileFullyManual(NewWeaponFireData data, int idx, Vector3 position, Vector3 aimedDelta, List<CombatBehaviour> sharedTarget, float attackDashScale, int mpConsumed)
    {
        // Same damage steps as CreateBasicAttackProjectile, but the fire data and position come
        // from the caller instead of basicComboAttacks and FirePosition.
        float injectedShoulderYValue = owner.shoulder.Position.y;


        NewWeaponFireData _data = data;
        if (_data)
        {
            float _relatedStatMultiplier = GetRelatedStatMultiplier(owner.unitAvatar, _data.damageElementalType, _data.relatedStatFormula);

            float _weaponTypeDamageBonusInPercent = 0;

            float _weaponTypeDamageBonus = owner.unitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus) +
                owner.unitAvatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus);

            if (_weaponTypeDamageBonus < -100) _weaponTypeDamageBonus = -100;

            _weaponTypeDamageBonusInPercent += _relatedStatMultiplier * _weaponTypeDamageBonus / 100.0f;


            if (mpConsumed > 0)
                _relatedStatMultiplier = _relatedStatMultiplier + (_relatedStatMultiplier * (owner.unitAvatar.GetCustomStatUnsafe("MPSKILLDAMAGE") / 100.0f));



            _relatedStatMultiplier = _relatedStatMultiplier + (_relatedStatMultiplier * (owner.unitAvatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100.0f));



            if (attackDashScale > 0)
            {
                GameCamera.Instance.targetTracker.CreateCameraShaking(owner.transform.position, EShakeCameraType.Continous, _data.cameraShakeVelocityOnFire, 0.08f, 0.0625f);
            }

            // Lowers the given position by the shoulder height, as FirePosition does for the swing
            // point, so callers pass a position at swing height.
            Vector3 subPosition = position - new Vector3(0, injectedShoulderYValue, 0);
            float _basicAttackRange = owner.unitAvatar.GetCustomStat(ECustomStat.WeaponRange) / 100.0f;

            _data.CreateAttack(
                EDamageFromType.DirectAttack, _relatedStatMultiplier + _weaponTypeDamageBonusInPercent,
                "Weapon_BasicAttack", true,
                owner.unitAvatar, subPosition, subPosition + aimedDelta, injectedShoulderYValue, GetBasicAttackCreatedCallback(idx), sharedTarget, attackDashScale, OnAttack_Basic, false, _basicAttackRange,
                data.damageMultiplier, mpConsumed);
        }


        // Receives the caller's position before lowering.
        OnCreateBasicAttackServerside(idx, position, aimedDelta);
    }



    /// <summary>
    /// Compares the captured swing index with finalComboIdx and passes the result to the owner as
    /// OnSwingCreated's boolean.
    /// </summary>
    protected virtual void BasicAttackCreated(int idx, ProjectileBase projectile)
    {
        onBasicAttackCreated?.Invoke(idx, projectile);

        if (owner)
        {
            if (idx == finalComboIdx)
            {
                owner.OnSwingCreated?.Invoke(true, projectile);
            }
            else
            {
                owner.OnSwingCreated?.Invoke(false, projectile);
            }
        }
    }

    protected virtual void OnCreateBasicAttackServerside(int idx, Vector3 position, Vector3 aimedDelta)
    {
    }







    /// <summary>
    /// Dash attacks use DashAttackDamageBonus in place of BasicAttackDamageBonus and use the
    /// caller's firePosition unchanged.
    /// </summary>
    [Server]
    public void CreateDashAttackProjectile(int idx, Vector3 firePosition, Vector3 aimedDelta, List<CombatBehaviour> sharedTarget, float attackDashScale, float damageMultiplier, int mpConsumed)
    {
        Vector3 position = firePosition;
        float injectedShoulderYValue = owner.shoulder.Position.y;

        NewWeaponFireData data = GetDashAttack(idx);
        if (data)
        {
            float _relatedStatMultiplier = GetRelatedStatMultiplier(owner.unitAvatar, data.damageElementalType, data.relatedStatFormula);

            float _weaponTypeDamageBonusInPercent = 0;

            float _weaponTypeDamageBonus = owner.unitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus) +
                owner.unitAvatar.GetCustomStat(ECustomStat.DashAttackDamageBonus);

            if (_weaponTypeDamageBonus < -100) _weaponTypeDamageBonus = -100;

            _weaponTypeDamageBonusInPercent += _relatedStatMultiplier * _weaponTypeDamageBonus / 100.0f;


            if (mpConsumed > 0)
                _relatedStatMultiplier = _relatedStatMultiplier + (_relatedStatMultiplier * (owner.unitAvatar.GetCustomStatUnsafe("MPSKILLDAMAGE") / 100.0f));



            _relatedStatMultiplier = _relatedStatMultiplier + (_relatedStatMultiplier * (owner.unitAvatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100.0f));



            if (attackDashScale > 0)
            {
                GameCamera.Instance.targetTracker.CreateCameraShaking(owner.transform.position, EShakeCameraType.Continous, data.cameraShakeVelocityOnFire, 0.08f, 0.0625f);
            }

            float _basicAttackRange = owner.unitAvatar.GetCustomStat(ECustomStat.WeaponRange) / 100.0f;

            // The caller's damageMultiplier scales the whole sum, bonus included: a sum of 195
            // with multiplier 1.5 gives 292.5.
            data.CreateAttack(
                EDamageFromType.DirectAttack, (_relatedStatMultiplier + _weaponTypeDamageBonusInPercent) * damageMultiplier,
                "Weapon_DashAttack", true,
                owner.unitAvatar, position, position + aimedDelta, injectedShoulderYValue, OnDashAttackCreated, sharedTarget, attackDashScale, OnAttack_Dash, false, _basicAttackRange,
                data.damageMultiplier, mpConsumed);
        }


        OnCreateDashAttackServerside(idx, firePosition, aimedDelta);
    }

    /// <summary>
    /// Forwards to this weapon's dash event, then to the owner's OnSwingCreated_Dash.
    /// </summary>
    protected virtual void OnDashAttackCreated(int idx, ProjectileBase projectile)
    {
        onDashAttackCreated?.Invoke(idx, projectile);

        if (owner)
        {
            owner.OnSwingCreated_Dash?.Invoke(projectile);
        }
    }

    protected virtual void OnCreateDashAttackServerside(int idx, Vector3 position, Vector3 aimedDelta)
    {
    }







    /// <summary>
    /// Extra percent added to a special attack's bonus in CreateSpecialAttackProjectile; subclasses
    /// can vary it by index.
    /// </summary>
    public virtual int GetAdditionalSpecialAttackDamagePercent(int idx)
    {
        return 0;
    }

    


    [Server]
    public void CreateSpecialAttackProjectile(int idx, Vector3 position, Vector3 aimedDelta, List<CombatBehaviour> sharedTarget, float attackDashScale, int bonusDamage, int bonusDamagePercent, int mpConsumed)
    {
        Vector3 firePosition = position;
        float injectedShoulderYValue = owner.shoulder.Position.y;

        NewWeaponFireData data = GetSpecialAttack(idx);
        if (data)
        {
            float _relatedStatMultiplier = GetRelatedStatMultiplier(owner.unitAvatar, data.damageElementalType, data.relatedStatFormula);
            // The flat bonus is added to the base before the percent bonus is computed, so the
            // percent also applies to it: base 100 plus 20 with a 50 percent bonus gives 120 + 60.
            _relatedStatMultiplier += bonusDamage;

            float _weaponTypeDamageBonusInPercent = 0;

            float _weaponTypeDamageBonus = owner.unitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus) +
                owner.unitAvatar.GetCustomStat(ECustomStat.SpecialAttackDamageBonus) +
                GetAdditionalSpecialAttackDamagePercent(idx) +
                bonusDamagePercent;

            if (_weaponTypeDamageBonus < -100) _weaponTypeDamageBonus = -100;

            _weaponTypeDamageBonusInPercent += _relatedStatMultiplier * _weaponTypeDamageBonus / 100.0f;



            if (mpConsumed > 0)
                _relatedStatMultiplier = _relatedStatMultiplier + (_relatedStatMultiplier * (owner.unitAvatar.GetCustomStatUnsafe("MPSKILLDAMAGE") / 100.0f));



            _relatedStatMultiplier = _relatedStatMultiplier + (_relatedStatMultiplier * (owner.unitAvatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100.0f));



            if (attackDashScale > 0)
            {
                GameCamera.Instance.targetTracker.CreateCameraShaking(owner.transform.position, EShakeCameraType.Continous, data.cameraShakeVelocityOnFire, 0.08f, 0.0625f);
            }



            // Both range stats are summed without the 1 the fx uses: WeaponRange 20 and
            // SpecialAttackRange 30 give 0.5.
            float _basicAttackRange = owner.unitAvatar.GetCustomStat(ECustomStat.WeaponRange) / 100.0f;
            float _spBasicAttackRange = owner.unitAvatar.GetCustomStat(ECustomStat.SpecialAttackRange) / 100.0f;

            // No Serverside subclass hook follows a special attack, unlike basic and dash attacks.
            data.CreateAttack(
                EDamageFromType.DirectAttack, _relatedStatMultiplier + _weaponTypeDamageBonusInPercent,
                "Weapon_SpecialAttack", true,
                owner.unitAvatar, firePosition, firePosition + aimedDelta, injectedShoulderYValue, OnSpecialAttackCreated, sharedTarget, attackDashScale, OnAttack_Special, false, _basicAttackRange + _spBasicAttackRange,
                data.damageMultiplier, mpConsumed);
        }
    }

    /// <summary>
    /// Not marked Server; the isServer check makes the whole body do nothing on a client. Its bonus
    /// sum leaves out GetAdditionalSpecialAttackDamagePercent.
    /// </summary>
    public void CreateSpecialAttackProjectileFullyManual(NewWeaponFireData data, Vector3 position, Vector3 aimedDelta, List<CombatBehaviour> sharedTarget, float attackDashScale, int bonusDamage, int bonusDamagePercent, int mpConsumed)
    {
        if (isServer)
        {
            Vector3 firePosition = position;
            float injectedShoulderYValue = owner.shoulder.Position.y;

            NewWeaponFireData _data = data;
            if (_data)
            {
                float _relatedStatMultiplier = GetRelatedStatMultiplier(owner.unitAvatar, _data.damageElementalType, _data.relatedStatFormula);
                _relatedStatMultiplier += bonusDamage;

                float _weaponTypeDamageBonusInPercent = 0;

                float _weaponTypeDamageBonus = owner.unitAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus) +
                    owner.unitAvatar.GetCustomStat(ECustomStat.SpecialAttackDamageBonus) +
                    bonusDamagePercent;

                if (_weaponTypeDamageBonus < -100) _weaponTypeDamageBonus = -100;

                _weaponTypeDamageBonusInPercent += _relatedStatMultiplier * _weaponTypeDamageBonus / 100.0f;



                if (mpConsumed > 0)
                    _relatedStatMultiplier = _relatedStatMultiplier + (_relatedStatMultiplier * (owner.unitAvatar.GetCustomStatUnsafe("MPSKILLDAMAGE") / 100.0f));



                _relatedStatMultiplier = _relatedStatMultiplier + (_relatedStatMultiplier * (owner.unitAvatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100.0f));



                if (attackDashScale > 0)
                {
                    GameCamera.Instance.targetTracker.CreateCameraShaking(owner.transform.position, EShakeCameraType.Continous, _data.cameraShakeVelocityOnFire, 0.08f, 0.0625f);
                }



                float _basicAttackRange = owner.unitAvatar.GetCustomStat(ECustomStat.WeaponRange) / 100.0f;
                float _spBasicAttackRange = owner.unitAvatar.GetCustomStat(ECustomStat.SpecialAttackRange) / 100.0f;

                _data.CreateAttack(
                    EDamageFromType.DirectAttack, _relatedStatMultiplier + _weaponTypeDamageBonusInPercent,
                    "Weapon_SpecialAttack", true,
                    owner.unitAvatar, firePosition, firePosition + aimedDelta, injectedShoulderYValue, OnSpecialAttackCreated, sharedTarget, attackDashScale, OnAttack_Special, false, _basicAttackRange + _spBasicAttackRange,
                    data.damageMultiplier, mpConsumed);
            }
        }
    }

    /// <summary>
    /// Forwards each created special projectile to the owner's OnSwingCreated_Special while an
    /// owner exists.
    /// </summary>
    protected virtual void OnSpecialAttackCreated(int idx, ProjectileBase projectile)
    {
        if (owner)
        {
            owner.OnSwingCreated_Special?.Invoke(projectile);
        }
    }


    /// <summary>
    /// Hit callbacks re-raise each hit on the owner's matching event; nothing happens once the
    /// owner is gone.
    /// </summary>
    protected virtual void OnAttack_Basic(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        if (owner)
        {
            owner.OnBasicAttack?.Invoke(victim, damage, projectile);
        }
    }

    protected virtual void OnAttack_Dash(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        if (owner)
        {
            owner.OnDashAttack?.Invoke(victim, damage, projectile);
        }
    }

    protected virtual void OnAttack_Special(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
    {
        if (owner)
        {
            owner.OnSpecialAttack?.Invoke(victim, damage, projectile);
        }
    }



    /// <summary>
    /// Returns a base multiplier for a fire data. An empty formula reads the stat of the elemental
    /// type, or gives 1 for other types. Otherwise the formula is either one stat name or a keyword
    /// before an optional '/': HIGHEST, LOWEST, AVERAGE or AVERAGEALL. Anything else gives 1. The
    /// parameter owner hides the field and is the avatar.
    /// </summary>
    private float GetRelatedStatMultiplier(UnitAvatar owner, EDamageElementalType elementalType, string relatedStatFormula)
    {
        if (string.IsNullOrEmpty(relatedStatFormula))
        {
            switch (elementalType)
            {
                case EDamageElementalType.Fire:
                    return owner.GetCustomStatUnsafe("FIREDAMAGE");
                case EDamageElementalType.Ice:
                    return owner.GetCustomStatUnsafe("ICEDAMAGE");
                case EDamageElementalType.Lightning:
                    return owner.GetCustomStatUnsafe("LIGHTNINGDAMAGE");
                case EDamageElementalType.Physical:
                    return owner.GetCustomStatUnsafe("PHYSICALDAMAGE");
            }

            return 1;
        }
        else
        {
            // A bare stat name is read directly, before any '/' parsing.
            if (relatedStatFormula == "FIREDAMAGE" || relatedStatFormula == "ICEDAMAGE" || relatedStatFormula == "LIGHTNINGDAMAGE" || relatedStatFormula == "PHYSICALDAMAGE")
            {
                return owner.GetCustomStatUnsafe(relatedStatFormula);
            }

            var _split = relatedStatFormula.Split('/');
            // Keyword comparison is exact and case-sensitive.
            if (_split[0] == "HIGHEST")
            {
                int f = owner.GetCustomStatUnsafe("FIREDAMAGE");
                int i = owner.GetCustomStatUnsafe("ICEDAMAGE");
                int l = owner.GetCustomStatUnsafe("LIGHTNINGDAMAGE");
                int p = owner.GetCustomStatUnsafe("PHYSICALDAMAGE");

                // Largest of the four elemental stats: 30, 50, 20 and 40 give 50.
                return Mathf.Max(f, i, l, p);
            }
            else if (_split[0] == "LOWEST")
            {
                int f = owner.GetCustomStatUnsafe("FIREDAMAGE");
                int i = owner.GetCustomStatUnsafe("ICEDAMAGE");
                int l = owner.GetCustomStatUnsafe("LIGHTNINGDAMAGE");
                int p = owner.GetCustomStatUnsafe("PHYSICALDAMAGE");

                // Smallest of the four elemental stats: 30, 50, 20 and 40 give 20.
                return Mathf.Min(f, i, l, p);
            }
            else if (_split[0] == "AVERAGE")
            {
                // Reads the comma list after '/' and keeps only the four known stat names:
                // FIREDAMAGE and ICEDAMAGE at 30 and 50 average to 40, and any other name in the
                // list is skipped.
                var _sub = _split[1].Split(',');

                List<float> _floats = new List<float>();

                foreach (var i in _sub)
                {
                    if (i == "FIREDAMAGE" || i == "ICEDAMAGE" || i == "LIGHTNINGDAMAGE" || i == "PHYSICALDAMAGE")
                    {
                        _floats.Add( owner.GetCustomStatUnsafe(i) );
                    }
                }

                return _floats.Average();
            }
            else if (_split[0] == "AVERAGEALL")
            {
                int f = owner.GetCustomStatUnsafe("FIREDAMAGE");
                int i = owner.GetCustomStatUnsafe("ICEDAMAGE");
                int l = owner.GetCustomStatUnsafe("LIGHTNINGDAMAGE");
                int p = owner.GetCustomStatUnsafe("PHYSICALDAMAGE");

                // Integer division truncates: 10, 11, 12 and 14 sum to 47 and give 11, not 11.75.
                return (f + i + l + p) / 4;
            }



            return 1;
        }
    }






	/// <summary>
	/// Returns 0 for any state name; subclasses override it.
	/// </summary>
	public virtual int GetWeaponParameter(string state)
	{
        return 0;
    }
}
