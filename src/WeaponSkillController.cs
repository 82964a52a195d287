/*
 * Holds a unit's equipped weapon skills as ordered slots, tracks the selected slot and casts it.
 * Update advances a shared one-second global cooldown and each slot's own cooldown, reporting
 * slots that just turned ready. OnWeaponSkillButtonDown checks the cast gate, readiness, global
 * cooldown, mana and weapon, then spends mana, runs the skill through its slot and starts the
 * global cooldown. EquipSkill and UnequipSkill add and remove slots and keep each slot's owning
 * item in a table.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class WeaponSkillController : MonoBehaviour
{
    [Header("스킬 장착")]
    private List<EquippedWeaponSkillInstance> skillSlot = new List<EquippedWeaponSkillInstance>();
    private Dictionary<EquippedWeaponSkillInstance, NewItemOwnInstance> relatedItemTable = new Dictionary<EquippedWeaponSkillInstance, NewItemOwnInstance>();
    private WeaponController weaponController;

    public UnitAvatar UnitAvatar { get; private set; }
    public WeaponController WeaponController => weaponController;

    public event Action<int, bool> OnSkillSlotSelected;
    public int SkillSlotCount => skillSlot.Count;
    public int CurrentSkillSlotIdx { get; private set; } = -1;

    [Header("쿨다운")]
    public int cooldownBonusPercent = 0;

    [Header("사용")]
    public GameObject useSkillFx;
    public StudioEventEmitter useSkillEvent;

    [Header("현재 선택된 스킬 슬롯")]
    public StudioEventEmitter selectSkillSlotEvent;

    Timer globalCooldownTimer = new Timer(1f);

    int currentCost;

    protected virtual void Awake()
    {
        UnitAvatar = GetComponent<UnitAvatar>();
        weaponController = GetComponent<WeaponController>();
    }

    void Update()
    {
        if(IsInGlobalCooldown)
        {
            if (globalCooldownTimer.Update(Time.deltaTime))
            {
                IsInGlobalCooldown = false;
            }
        }

        for(int i = 0; i < skillSlot.Count; i++)
        {
            // Index i is raised only on the frame that slot turns ready.
            if(skillSlot[i] != null && skillSlot[i].Update(cooldownBonusPercent))
            {
                OnRestoredCooldown?.Invoke(i);
            }
        }
    }

    public EquippedWeaponSkillInstance GetEquippedSkill(int slot)
    {
        // No bounds check; an index outside the list throws ArgumentOutOfRangeException.
        return skillSlot[slot];
    }

    public int IndexOf(NewItemOwnInstance charm)
    {
        for(int i = 0; i < skillSlot.Count; i++)
        {
            // Compares each slot's item with charm by Equals and returns the first match, or -1 if
            // none matches.
            if(skillSlot[i].SkillCharm.Item.Equals(charm))
            {
                return i;
            }
        }
        return -1;
    }

    public void SelectSkillSlot(int idx)
    {
        // While casting is blocked the call is dropped with no event.
        if(!CanCast)
        {
            return;
        }

        // An invalid index clears the selection, and the event below still fires, carrying -1.
        if(skillSlot.Count == 0 || (idx < 0 || skillSlot.Count <= idx))
        {
            Debug.LogWarning("Weapon Skill Slot Out Of Idx");
            this.CurrentSkillSlotIdx = -1;
        }
        else
        {
            if (selectSkillSlotEvent)
            {
                this.selectSkillSlotEvent.Play();
            }
            this.CurrentSkillSlotIdx = idx;
        }
        this.OnSkillSlotSelected?.Invoke(CurrentSkillSlotIdx, true);
    }

    /// <summary>
    /// 무기 스킬 장착
    /// </summary>
    public EquippedWeaponSkillInstance EquipSkill(Charm_WeaponSkill skillCharm, NewItemOwnInstance related)
    {
        EquippedWeaponSkillInstance inst = new EquippedWeaponSkillInstance(skillCharm);
        // Appended, so the new skill's slot index is the previous count.
        skillSlot.Add(inst);

        if(related != null)
        {
            relatedItemTable.Add(inst, related);
        }
        
        OnAcquiredSkill?.Invoke(inst);

        return inst;
    }

    /// <summary>
    /// 무기 스킬 제거
    /// </summary>
    public void UnequipSkill(EquippedWeaponSkillInstance instance)
    {
        // Removing a slot shifts later indices; a selection past the end is cleared.
        skillSlot.Remove(instance);
        // Example: with three slots and slot 2 selected, removing slot 0 leaves a count of 2, so
        // the selection is cleared; with slot 1 selected it stays 1, now the skill that was slot
        // 2.
        if (CurrentSkillSlotIdx >= skillSlot.Count)
        {
            CurrentSkillSlotIdx = -1;
        }

        OnRemovedSkill?.Invoke(instance);

        if(relatedItemTable.TryGetValue(instance, out NewItemOwnInstance value))
        {
            relatedItemTable.Remove(instance);
        }
    }

    public event Action<EquippedWeaponSkillInstance> OnAcquiredSkill;
    public event Action<EquippedWeaponSkillInstance> OnRemovedSkill;
    public event Action<ECanUseSkillResult> OnUsedSkill;
    public event Action<int> OnRestoredCooldown;

    public bool IsInGlobalCooldown { get; private set; } = false;
    public float GlobalCooldownRatio { get => 1f - globalCooldownTimer.Ratio; }

    int canCast = 0;
    /// <summary>
    /// Blocking counter: false decrements, true increments, and casting is allowed at 0 or above.
    /// Two blocks give -2, one release gives -1 and still blocks, and the second restores 0.
    /// </summary>
    public bool CanCast 
    {
        get
        {
            return canCast >= 0;
        }
        set
        {
            if (value)
            {
                canCast++;
            }
            else
            {
                canCast--;
            }
        }
    }

    public bool CheckWeapon()
    {
        if (CurrentSkillSlotIdx == -1)
        {
            return false;
        }

        EquippedWeaponSkillInstance slot = skillSlot[CurrentSkillSlotIdx];
        // All must hold: controller present, no sub action running, not attacking, and the current
        // weapon type matching the skill's weapon type.
        return this.weaponController != null && !this.weaponController.IsDoingSubAction && !this.weaponController.IsAttacking && this.WeaponController.CheckCurrentWeaponType(slot.SkillCharm.GetWeaponType());
    }

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure; only the cast gate, readiness and
    /// mana failures raise OnUsedSkill, while a missing slot, the global cooldown and a weapon
    /// mismatch return false silently.
    /// </summary>
    public bool OnWeaponSkillButtonDown()
    {
        if (CurrentSkillSlotIdx == -1)
        {
            return false;
        }

        EquippedWeaponSkillInstance instance = this.skillSlot[CurrentSkillSlotIdx];
        if (instance == null)
        {
            return false;
        }

        if (!CanCast)
        {
            OnUsedSkill?.Invoke(ECanUseSkillResult.Failed_Common);
            return false;
        }

        if (!instance.IsReady)
        {
            OnUsedSkill?.Invoke(ECanUseSkillResult.Failed_NotYet);
            return false;
        }

        if(IsInGlobalCooldown)
        {
            return false;
        }

        int currentCost = instance.SkillCharm.CurrentCost;
        if (UnitAvatar.MP < currentCost)
        {
            OnUsedSkill?.Invoke(ECanUseSkillResult.Failed_NotEnoughMana);
            return false;
        }

        if (!CheckWeapon())
        {
            return false;
        }

        // Mana is spent only after every check passes, and the cost is kept in the field.
        this.currentCost = currentCost;
        UnitAvatar.UseMp(this.currentCost);

        WeaponSkillSubAction action = this.skillSlot[this.CurrentSkillSlotIdx].SkillCharm.GetSkillSubActionObject();

        // Use cannot fail here because readiness was checked above; it also clears readiness,
        // starting this slot's cooldown.
        this.skillSlot[CurrentSkillSlotIdx].Use(this.weaponController, action);
        IsInGlobalCooldown = true;

        OnUsedSkill?.Invoke(ECanUseSkillResult.Succeeded);

        if(this.useSkillFx)
        {
            SpriteFx.Pool.Spawn(useSkillFx, transform.position + Vector3.down * 0.0001f);
        }

        if(this.useSkillEvent)
        {
            this.useSkillEvent.Play();
        }

        return true;
    }
}
