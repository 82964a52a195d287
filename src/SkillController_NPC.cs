/*
 * Runs an NPC's magic cast on the server as a chain of animation event callbacks, and shows it to
 * clients through synced flags and a synced skill ID. CastButtonDownServerside stores the caller's
 * six callbacks and raises the channeling flag. The MagicEventAnimation_ methods act only on the
 * server: they invoke those callbacks and set the flags that the transitions from
 * GenerateSkillTransitions read to move the animator through the channeling and casting states. A
 * change to the synced skill ID runs HookCastingSkillIDChanged, which spawns area warnings that
 * Update keeps aimed until the spell fires. MagicEventAnimation_EndCast and CancelAction clear the
 * callbacks and reset the ID to -1.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using FMODUnity;

/// <summary>
/// SkillController For Enemy
/// </summary>
public class SkillController_NPC : SkillController, ICastAnimation
{
    public Transform swingPoint;

    [SyncVar]
    public bool isCastingAniRunning = false;
    [SyncVar]
    public bool isChannelingAniRunning = false;
    [SyncVar]
    public bool isUsingAniRunning = false;

    [SyncVar(hook = nameof(HookCastingSkillIDChanged))]
    public int prepareCastingSkillID = -1;
    /// <summary>
    /// Writes go through Mirror's generated setter with dirty bit 16 and the hook, so the change is
    /// replicated and HookCastingSkillIDChanged runs. The casting code writes this property rather
    /// than the field, and -1 means no skill is being prepared.
    /// </summary>
    public int NetworkprepareCastingSkillID { get => prepareCastingSkillID; set => GeneratedSyncVarSetter(value, ref prepareCastingSkillID, 16uL, HookCastingSkillIDChanged); }
    [Header("Attack Warning Wait")]
    public float aoeWarningTimeOffset = 0.5f;
    private TopdownActorRenderingMetadata topdownActor;
    private ActiveSkill prepareCastingPrefab;
    /// <summary>
    /// Warning objects for the prepared skill. The field is null when none are shown, and both
    /// Update and the hook check for that.
    /// </summary>
    private List<UI_ObjectPoolable> aoeWarningObjects = new List<UI_ObjectPoolable>();

    /// <summary>
    /// Per-cast callbacks that CastButtonDownServerside supplies and MagicEventAnimation_EndCast
    /// clears. Each is null outside a cast, so every invocation is null-conditional.
    /// </summary>
    private event System.Action MagicEvent_BeginCast = null;
    private event System.Func<EChannelingType> MagicEvent_IsChannelingMagic = null;
    private event System.Action<Vector2> MagicEvent_StartFire = null;
    private event System.Func<bool> MagicEvent_IsUsingMagic = null;
    private event System.Action MagicEvent_StopFire = null;
    private event System.Action MagicEvent_EndCast = null;

    public event System.Action CastBeginEvent;
    public event System.Action CastEndEvent;
    /// <summary>
    /// When several handlers are subscribed, invoking this Func returns only the last handler's
    /// result.
    /// </summary>
    public event System.Func<bool> CheckCanCast;

    protected override void Awake()
    {
        base.Awake();

        topdownActor = GetComponent<TopdownActorRenderingMetadata>();
        // Registers this component as the base controller's cast behaviour through ICastAnimation.
        castBehaviour = this;
    }

    private void Start()
    {
        // Relies on topdownActor from Awake. Without an actor or an animator, no cast transitions
        // are added, and the cast flags never move the animator.
        if (topdownActor && topdownActor.animator)
            topdownActor.animator.SetTemporaryTransition(GenerateSkillTransitions());
    }

    protected override void Update()
    {
        base.Update();

        if (prepareCastingPrefab && aoeWarningObjects != null)
        {
            // Keeps the warnings anchored at swingPoint and aimed at where the unit is looking,
            // until MagicEventAnimation_StartFire clears these fields.
            prepareCastingPrefab.UpdateAOEWarning(aoeWarningObjects, swingPoint.position, UnitAvatar.CurrentLookingPosition);
        }
    }

    public override void CancelAction()
    {
        base.CancelAction();
        // Runs the end-of-cast step first, so the end callbacks fire only if the cast animation
        // had begun. It then resets every flag, so the transition criteria lead the animator back
        // out to IDLE.
        MagicEventAnimation_EndCast();
        this.isCastingAniRunning = false;
        this.isChannelingAniRunning = false;
        this.isUsingAniRunning = false;
        this.NetworkprepareCastingSkillID = -1;
        this.prepareCastingPrefab = null;
    }
    #region 애니메이션

    /// <summary>
    /// 스킬 캐스팅용 FSM Transition Generator
    /// <para>호출 시점: FSM Controller Start</para>
    /// </summary>
    /// <returns></returns>
    public virtual List<FSMTransitionMetadata> GenerateSkillTransitions()
    {
        List<FSMTransitionMetadata> transitions = new List<FSMTransitionMetadata>();

        // Channeling starts from IDLE or MOVE once isChannelingAniRunning is set. CHANNELING_LOOP
        // holds until MagicEventAnimation_CheckChannelingMagic clears that flag, and CAST_LOOP
        // holds while isUsingAniRunning is true.
        transitions.Add(new FSMTransitionMetadata("IDLE", "CHANNELING_START", new FSMTransitionCriteria(() => isChannelingAniRunning), false));
        transitions.Add(new FSMTransitionMetadata("MOVE", "CHANNELING_START", new FSMTransitionCriteria(() => isChannelingAniRunning), false));

        transitions.Add(new FSMTransitionMetadata("CHANNELING_START", "CHANNELING_LOOP", new FSMTransitionCriteria(() => true), true));

        transitions.Add(new FSMTransitionMetadata("CHANNELING_LOOP", "CAST_START", new FSMTransitionCriteria(() => isChannelingAniRunning == false), false));

        transitions.Add(new FSMTransitionMetadata("CAST_START", "CAST_LOOP", new FSMTransitionCriteria(() => true), true));

        transitions.Add(new FSMTransitionMetadata("CAST_LOOP", "CAST_STOP", new FSMTransitionCriteria(() => isUsingAniRunning == false), false));

        transitions.Add(new FSMTransitionMetadata("CAST_STOP", "IDLE", new FSMTransitionCriteria(() => true), true));

        return transitions;
    }

    public bool DoCastValidation()
    {
        // With no handlers subscribed, casting is allowed.
        if (CheckCanCast == null || CheckCanCast())
            return true;
        else
            return false;
    }

    public void CastButtonDownServerside(SkillController skillController, Charm_Magic magic, Vector2 attackPoint, System.Action onBeginCast, System.Func<EChannelingType> isChannelingMagic, System.Action<Vector2> onStartFire, System.Func<bool> isUsingMagic, System.Action onStopFire, System.Action onEndCast)
    {
        if (isServer)
        {
            MagicEvent_BeginCast = onBeginCast;
            MagicEvent_IsChannelingMagic = isChannelingMagic;
            MagicEvent_StartFire = onStartFire;
            MagicEvent_IsUsingMagic = isUsingMagic;
            MagicEvent_StopFire = onStopFire;
            MagicEvent_EndCast = onEndCast;
            isChannelingAniRunning = true;
            // The warning ID is set only when there is no CombatManager or it reports the warning
            // as visible for this unit. Otherwise the cast goes ahead without warnings.
            if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(UnitAvatar))
                NetworkprepareCastingSkillID = magic.ContainedMagic.id;
        }
    }

    /// <summary>
    /// 애니메이션 이벤트 함수
    /// <para>캐스팅 시작 프레임</para>
    /// </summary>
    public void MagicEventAnimation_BeginCast()
    {
        if (isServer)
        {
            // Marks the cast as begun, which MagicEventAnimation_EndCast requires before it fires
            // the end callbacks.
            isCastingAniRunning = true;
            MagicEvent_BeginCast?.Invoke();
            CastBeginEvent?.Invoke();
        }
    }

    /// <summary>
    /// 애니메이션 이벤트 함수
    /// <para>캐스팅 중 채널링 마법인지 체크</para>
    /// </summary>
    public void MagicEventAnimation_CheckChannelingMagic()
    {
        if (isServer)
        {
            EChannelingType channelingMagic;

            // Without a callback, the cast counts as Cancel. Only Channeling keeps the channeling
            // loop; any other result lets the animator move on to CAST_START.
            if (MagicEvent_IsChannelingMagic != null)
                channelingMagic = MagicEvent_IsChannelingMagic();
            else
                channelingMagic = EChannelingType.Cancel;

            this.isChannelingAniRunning = channelingMagic == EChannelingType.Channeling;
        }
    }

    /// <summary>
    /// 애니메이션 이벤트 함수
    /// <para>공격 시작(마법이 발사)</para>
    /// </summary>
    public void MagicEventAnimation_StartFire()
    {
        if (isServer)
        {
            MagicEvent_StartFire?.Invoke(swingPoint.position);
            // Clearing these stops Update from moving the warnings once the spell has fired.
            this.aoeWarningObjects = null;
            this.prepareCastingPrefab = null;
        }
    }

    /// <summary>
    /// 애니메이션 이벤트 함수
    /// <para>공격 발사 중 유지가능한 마법인지 체크</para>
    /// </summary>
    public void MagicEventAnimation_CheckUsingMagic()
    {
        if (isServer)
        {
            bool isUsingMagic;

            // Without a callback, the using flag turns false, so CAST_LOOP moves on to CAST_STOP.
            if (MagicEvent_IsUsingMagic != null)
                isUsingMagic = MagicEvent_IsUsingMagic();
            else
                isUsingMagic = false;

            this.isUsingAniRunning = isUsingMagic;
        }
    }

    /// <summary>
    /// 애니메이션 이벤트 함수
    /// <para>공격 중지(마법 발사 중지)</para>
    /// </summary>
    public void MagicEventAnimation_StopFire()
    {
        if (isServer)
        {
            MagicEvent_StopFire?.Invoke();
        }
    }

    /// <summary>
    /// 애니메이션 이벤트 함수
    /// <para>캐스팅 끝 프레임</para>
    /// </summary>
    public void MagicEventAnimation_EndCast()
    {
        if (isServer)
        {
            // This guard makes the end callbacks fire once per begun cast, so a later call from
            // CancelAction does not repeat them.
            if (isCastingAniRunning)
            {
                isCastingAniRunning = false;
                MagicEvent_EndCast?.Invoke();
                CastEndEvent?.Invoke();
            }

            // Clearing the callbacks turns any later animation event from this cast into a no-op.
            // Resetting the ID makes the hook remove the warnings.
            MagicEvent_BeginCast = null;
            MagicEvent_IsChannelingMagic = null;
            MagicEvent_StartFire = null;
            MagicEvent_IsUsingMagic = null;
            MagicEvent_StopFire = null;
            MagicEvent_EndCast = null;
            NetworkprepareCastingSkillID = -1;
        }
    }
    #endregion

    /// <summary>
    /// 시전 준비 중인 스킬 ID가 바뀔 때 호출되는 Hook 함수입니다.
    /// </summary>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    private void HookCastingSkillIDChanged(int oldValue, int newValue)
    {
        // Previous warnings are despawned first, so a new ID or -1 never leaves old ones in the
        // scene.
        if (aoeWarningObjects != null)
        {
            foreach (var instance in aoeWarningObjects)
                if (instance.IsSpawned)
                    instance.Despawn();

            aoeWarningObjects = null;
        }

        if (newValue == -1)
            return;
        // For an unknown ID, prepareCastingPrefab and the warnings stay unset.
        var entity = ActiveSkillDatabase.FindSkillById(newValue);

        if (entity)
        {
            prepareCastingPrefab = entity.magicPrefab.GetComponent<ActiveSkill>();
            // The time passed is chargingTime plus aoeWarningTimeOffset; for example, 1.0 + 0.5
            // gives 1.5.
            aoeWarningObjects = prepareCastingPrefab.CreateAOEWarning(swingPoint.position, UnitAvatar.CurrentLookingPosition, entity.chargingTime + aoeWarningTimeOffset, true);
        }
    }
}
