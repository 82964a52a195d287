/*
 * Keeps at most one active effect module per status effect entry on a unit, and creates each
 * module from the type the database gives for an ID. Update ticks every module and removes
 * finished ones after its loop, LateUpdate lets modules move their icons, and the unit's death
 * deactivates them all. A counter-backed CC armor flag blocks new stuns and strips active effects
 * while it is on.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;

public class StatusEffectController : MonoBehaviour
{
    private readonly Dictionary<StatusEffectEntity, StatusEffectModule> activated = new Dictionary<StatusEffectEntity, StatusEffectModule>();
    private readonly List<StatusEffectEntity> deleteList = new List<StatusEffectEntity>();

    private int ccArmorCount;

    public bool IsCCArmorActivated
    {
        // Works as a counter, so several sources can each turn armor on and off. Setting true
        // twice and false once leaves the count at 1, so armor is still active.
        get => ccArmorCount > 0;
        set => ccArmorCount += value ? 1 : -1;
    }

    private Transform statusEffectContainer;
    private UnitAvatar unitAvatar;

    //스턴 등으로 스턴된 상황을 추적하는 변수
    private int stuckCounter;

    private void Awake()
    {
        unitAvatar = GetComponent<UnitAvatar>();
        unitAvatar.OnDie += OnDie;
    }

    private void OnDestroy()
    {
        unitAvatar.OnDie -= OnDie;
    }

    // Start is called before the first frame update
    private void Start()
    {
        // Also called from ApplyAbsoluteStatusEffect when an effect arrives before Start has run.
        // The early return keeps a second container from being made.
        if (statusEffectContainer)
            return;

        var go = new GameObject("SEC");
        statusEffectContainer = go.transform;
        statusEffectContainer.SetParent(transform);
        statusEffectContainer.localPosition = Vector3.zero;
        statusEffectContainer.localEulerAngles = Vector3.zero;
    }

    // Update is called once per frame
    private void Update()
    {
        foreach (var kvp in activated)
        {
            kvp.Value.Update();

            // Removal waits for deleteList because changing the dictionary inside the foreach
            // would throw. While CC armor is on, every active effect is queued for removal.
            if (!kvp.Value.IsActivated || IsCCArmorActivated)
                deleteList.Add(kvp.Key);
        }

        if (deleteList.Count > 0)
        {
            foreach (var item in deleteList)
            {
                if (item.controlType == EStatusEffectControlType.Stun)
                    stuckCounter--;

                // Effects removed because of CC armor are still active, so they are deactivated
                // before removal.
                if (activated[item].IsActivated)
                    activated[item].Deactivate();

                activated.Remove(item);
            }

            deleteList.Clear();
        }
    }

    private void LateUpdate()
    {
        foreach (var kvp in activated)
        {
            kvp.Value.LateUpdate();
        }
    }

    public void ApplyAbsoluteStatusEffect(string effectId, float power)
    {
        var entity = StatusEffectDatabase.FindStatusById(effectId);

        if (!entity)
        {
            Debug.LogError($"{effectId} : 해당하는 상태효과가 존재하지 않습니다.");
            return;
        }

        // Reapplying an entity restarts it with the new power. Activate does nothing on an active
        // module, so the module must be deactivated first.
        if (activated.ContainsKey(entity))
        {
            //같은 이펙트를 다시 시전
            activated[entity].Deactivate();
            activated[entity].Activate(power);
            return;
        }

        // Compiles and calls a constructor expression for the database type, cast to
        // StatusEffectModule. The type needs a parameterless constructor.
        var effectClass = Expression.Lambda<Func<StatusEffectModule>>(
            Expression.Convert(
                Expression.New(StatusEffectDatabase.FindStatusClassById(effectId)), typeof(StatusEffectModule))
            ).Compile()();

        // Initialize and ConnectIcon must run before Activate, because Activate uses the unit and
        // spawns the icon at the connected parent.
        effectClass.Initialize(unitAvatar);

        if (!statusEffectContainer)
            Start();

        if (statusEffectContainer)
        {
            effectClass.ConnectIcon(statusEffectContainer, entity.headFxPrefab);
        }
        else
            Debug.LogError("FX Container가 NULL입니다.", gameObject);

        // The count rises only when a new module is added; a reapplied stun leaves it as it is.
        // Update decrements it on removal.
        if (entity.controlType == EStatusEffectControlType.Stun)
            stuckCounter++;

        effectClass.Activate(power);
        activated.Add(entity, effectClass);
    }

    public void ApplyStatusEffect(string effectId, float power)
    {
        if (unitAvatar.IsDead)
            return;

        var entity = StatusEffectDatabase.FindStatusById(effectId);

        // Dead units get nothing, and an armored unit ignores stun-type effects. All other effects
        // still go through.
        if (IsCCArmorActivated && entity.controlType == EStatusEffectControlType.Stun)
            return;

        ApplyAbsoluteStatusEffect(effectId, power);
    }

    public void ClearAllStatusEffect()
    {
        // Modules are only deactivated here. Update removes them on its next pass because they are
        // no longer active.
        foreach (var kvp in activated)
        {
            kvp.Value.Deactivate();
        }
    }

    //죽으면 자동으로 모든 상태이상 삭제
    private void OnDie(DamageInstance diedFrom)
    {
        foreach (var kvp in activated)
        {
            kvp.Value.Deactivate();
        }
    }
}
