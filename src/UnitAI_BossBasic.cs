using System;
using System.Collections;
using Mirror;
using UnityEngine;

/// <summary>
/// Base of the boss brains. A boss spawner hands it the arena (ActivateDramaticDie); from then on
/// the boss cannot simply die. Each time its hp runs out it loses one of its Life spare lives
/// (OnLifeDecreased) and stays alive under life invincibility; when none is left it enters the
/// deadly state and plays its dramatic death. The spawner's begin callback runs when
/// the dramatic death starts and its end callback once (DramaticDieCompleted); DieTruly lets the
/// body die for real.
/// </summary>
public class UnitAI_BossBasic : UnitAI_NewBasic
{
    [Header("Boss")]
    [SyncVar] public bool hardPatternActivated;

    public bool NetworkhardPatternActivated
    {
        get => hardPatternActivated;
        set => GeneratedSyncVarSetter(value, ref hardPatternActivated, 64uL, null);
    }

    /// <summary>
    /// How many spare lives the boss has: its hp runs out Life times (OnLifeDecreased) before the
    /// next time starts its dramatic death.
    /// </summary>
    public virtual int Life => 0;
    public int CurrentLife { get; private set; }
    public bool IsLifeDecreased { get; private set; }

    public BossEnvironment Environment { get; private set; }
    public bool IsDramaticDieActivated { get; private set; }
    public bool IsDramaticDying { get; private set; }
    public bool IsDramaticDieCompleted { get; private set; }
    public bool IsDiedTruly { get; private set; }

    protected UI_BossHPBar curHpBar;

    private Action beginDramaticDie;
    private Action endDramaticDie;
    private DamageInstance deadlyDamage;

    protected override void Awake()
    {
        base.Awake();
        CurrentLife = Life;
    }

    protected override void OnDestroy()
    {
        if (IsDramaticDieActivated && CombatManager.Instance)
        {
            CombatManager.Instance.OnCreatureApplyDamage -= HandleCreatureApplyDamage;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Called by the boss spawner on the server when the boss is spawned in its arena.
    /// </summary>
    public virtual void ActivateDramaticDie(BossEnvironment environment, Action beginDramaticDie, Action endDramaticDie)
    {
        Environment = environment;
        this.beginDramaticDie = beginDramaticDie;
        this.endDramaticDie = endDramaticDie;
        CurrentLife = Life;

        if (!IsDramaticDieActivated)
        {
            IsDramaticDieActivated = true;
            CombatManager.Instance.OnCreatureApplyDamage += HandleCreatureApplyDamage;
        }
    }

    /// <summary>
    /// Runs right after damage has lowered the boss's hp and before the body checks for death: an
    /// hp of zero or less is lifted back to 1, so the lost life or the dramatic death decides
    /// what happens instead.
    /// </summary>
    private void HandleCreatureApplyDamage(UnitAvatar unit, DamageInstance damage)
    {
        if (unit != Avatar || !isServer || IsDramaticDying || IsDiedTruly || Avatar.hp > 0)
        {
            return;
        }

        Avatar.Networkhp = 1;
        if (!Avatar.IsLifeInvincibleApplied)
        {
            Avatar.StartLifeInvincible();
        }

        if (CurrentLife > 0)
        {
            CurrentLife--;
            IsLifeDecreased = true;
            OnLifeDecreased(CurrentLife);
            return;
        }

        CurrentLife = 0;
        IsDramaticDying = true;
        deadlyDamage = damage;
        CancelAction();
        OnDeadlyState(damage);
        BeginDramaticDie();
    }

    /// <summary>
    /// One life is gone; the boss stays under life invincibility until the subclass lifts it.
    /// </summary>
    protected virtual void OnLifeDecreased(int currentLife)
    {
    }

    /// <summary>
    /// The last life is gone. The boss no longer takes damage and stops its actions.
    /// </summary>
    protected virtual void OnDeadlyState(DamageInstance damage)
    {
        Avatar.NetworkcanBeTarget--;
    }

    protected virtual void BeginDramaticDie()
    {
        beginDramaticDie?.Invoke();
    }

    /// <summary>
    /// Jumps over the rest of the dramatic death; subclasses move to its end state.
    /// </summary>
    public virtual void SkipDramaticDie()
    {
        IsDramaticDying = true;
    }

    /// <summary>
    /// Reports the end of the dramatic death to the spawner, once.
    /// </summary>
    protected void DramaticDieCompleted()
    {
        if (IsDramaticDieCompleted)
        {
            return;
        }

        IsDramaticDieCompleted = true;
        endDramaticDie?.Invoke();
    }

    /// <summary>
    /// The body dies for real: life invincibility is lifted and the avatar dies from the damage
    /// that emptied its last life.
    /// </summary>
    public virtual void DieTruly()
    {
        if (IsDiedTruly)
        {
            return;
        }

        IsDiedTruly = true;
        if (Avatar.IsLifeInvincibleApplied)
        {
            Avatar.StopLifeInvincible();
        }

        if (!Avatar.IsDead)
        {
            Avatar.Networkhp = 0;
            Avatar.Die(5, deadlyDamage);
        }
    }

    /// <summary>
    /// The boss's entrance, run by the spawner on the server while the intro plays. The plain
    /// boss turns to the challenger and holds for a second.
    /// </summary>
    public virtual IEnumerator EnterAction(UnitAvatar challenger, int bossType = 0)
    {
        if (challenger)
        {
            Avatar.Aim(challenger.transform.position);
        }
        yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// The intro was skipped: the boss takes the pose it would have after EnterAction.
    /// </summary>
    public virtual void SkipEnterAction(UnitAvatar challenger)
    {
        if (challenger)
        {
            Avatar.Aim(challenger.transform.position);
        }
    }

    public virtual void SetHpBar(UI_BossHPBar hpBar)
    {
        curHpBar = hpBar;
    }
}
