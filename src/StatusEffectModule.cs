/*
 * A timed effect on one unit with an optional pooled icon, along with Stun, Freeze and Airborne
 * variants. Activate and Deactivate act only on a change of state: they call the subclass hooks,
 * handle the icon, and raise onActivate or onDeactivate. Update ticks the timer only while the
 * effect is active. Stun takes its duration from power, Freeze adds invulnerability on top of
 * Stun, and Airborne lets its timer advance only while the unit is grounded.
 */
using UnityEngine;

public class StatusEffectModule
{
    public System.Action onActivate = null;
    public System.Action onDeactivate = null;

    public UnitAvatar UnitAvatar { get; private set; }
    public bool IsActivated { get; private set; }

    protected readonly Timer deactivateTimer = new Timer();

    private Transform iconParent = null;
    private GameObject iconPrefab = null;
    private ObjectPoolable icon;

    public virtual float DefaultDuration { get => 1f; }

    public void Initialize(UnitAvatar unitAvatar)
    {
        this.UnitAvatar = unitAvatar;
    }

    protected virtual void OnUpdate()
    {
        // Deactivates itself once the timer's Update returns true.
        if (deactivateTimer.Update(Time.deltaTime))
            Deactivate();
    }

    protected virtual void OnActivate(float power)
    {
    }

    protected virtual void OnDeactivate()
    {
    }

    public void Activate(float power)
    {
        if (!IsActivated)
        {
            IsActivated = true;
            // The base duration is set before OnActivate so that a subclass such as Stun can
            // replace it.
            SetDuration(DefaultDuration);
            OnActivate(power);
            SpawnIcon();
            onActivate?.Invoke();
        }
    }

    public void Deactivate()
    {
        if (IsActivated)
        {
            IsActivated = false;
            OnDeactivate();
            DespawnIcon();
            onDeactivate?.Invoke();
        }
    }

    public void Update()
    {
        if (IsActivated)
            OnUpdate();
    }

    public void LateUpdate()
    {
        // Copies the parent's position every frame so the icon follows the unit.
        if (icon)
            icon.transform.position = iconParent.transform.position;
    }

    protected void SetDuration(float duration)
    {
        this.deactivateTimer.SetTimer();
        this.deactivateTimer.time = duration;
    }

    public void ConnectIcon(Transform parent, GameObject prefabInPooling)
    {
        this.iconParent = parent;
        this.iconPrefab = prefabInPooling;
    }

    protected void SpawnIcon()
    {
        // Needs ConnectIcon to have run first, since it reads iconParent.
        if (!icon)
            icon = SpriteFx.Pool.Spawn(iconPrefab, iconParent.transform.position);
    }

    protected void DespawnIcon()
    {
        if (icon)
        {
            icon.Despawn();
            icon = null;
        }
    }
}

public class StatusEffectModule_Airborne : StatusEffectModule
{
    protected override void OnActivate(float power)
    {
        base.OnActivate(power);
    }

    protected override void OnUpdate()
    {
        // The base timer advances only on grounded frames, so time in the air does not count
        // toward the duration.
        if (this.UnitAvatar.TopdownRigidbody.IsGrounded)
            base.OnUpdate();
    }
}

public class StatusEffectModule_Freeze : StatusEffectModule_Stun
{
    protected override void OnActivate(float power)
    {
        base.OnActivate(power);
        this.UnitAvatar.StartInvulnerable();
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        this.UnitAvatar.StopInvulnerable();
    }
}

public class StatusEffectModule_Stun : StatusEffectModule
{
    protected override void OnActivate(float power)
    {
        base.OnActivate(power);
        // Here power is the duration: a power of 2.5 replaces the default of 1 with 2.5.
        SetDuration(power);
    }
}
