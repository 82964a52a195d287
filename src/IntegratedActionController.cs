/*
 * Keeps the owning player's quick slot bar: eight general slots that can hold magics or actives,
 * and three weapon slots that start as weapon buttons 0, 1 and 2. Cast and CastStop take a slot
 * index (0 to 7, or 100 to 102 for the weapon row) and pass the slot's content to SkillController,
 * the active itself, PlayerAvatar or WeaponControllerSimple. Inventory sync callbacks only raise a
 * dirty flag. Update on the owning client then rebuilds the lists of available magics and actives,
 * drops stale slot contents, auto-places unbound items and notifies listeners. The SetQuickSlot
 * family edits slots as toggles and keeps any one item in at most one slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mirror;

public class IntegratedActionController : NetworkBehaviour
{
    /// <summary>
    /// Looked up once in Awake from the same GameObject and used without null checks afterwards, so
    /// all three components must be present.
    /// </summary>
    private PlayerAvatar playerAvatar;
    private SkillController skillController;
    private WeaponControllerSimple weaponController;

    /// <summary>
    /// Size of the general row; general indices run from 0 to 7.
    /// </summary>
    public const int QUICK_SLOT_COUNT = 8;
    public const int QUICK_SLOT_WEAPON_COUNT = 3;

    /// <summary>
    /// Cast-style indices for the weapon row, placed outside 0 to 7 so they never collide with a
    /// general slot; every index-taking method maps 100, 101 and 102 to quickSlotsWeapon[0], [1]
    /// and [2].
    /// </summary>
    private const int QUICK_SLOT_IDX_WEAPON_BASIC = 100;
    private const int QUICK_SLOT_IDX_WEAPON_SPECIAL = 101;
    private const int QUICK_SLOT_IDX_WEAPON_RELOAD = 102;

    /// <summary>
    /// Awake fills every element with a fresh QuickSlotData, replacing whatever the inspector held.
    /// </summary>
    [Header("Quick Slot")]
    public QuickSlotData[] quickSlots = new QuickSlotData[QUICK_SLOT_COUNT];
    public QuickSlotData[] quickSlotsWeapon = new QuickSlotData[QUICK_SLOT_WEAPON_COUNT];

    /// <summary>
    /// Rebuilt from scratch by RefreshQuickSlot; a slot's magic or active is kept only while it
    /// appears in these lists.
    /// </summary>
    [Header("Total")]
    public List<Charm_Magic> totalMagics = new List<Charm_Magic>();
    public List<IActiveCasting> totalActives = new List<IActiveCasting>();

    /// <summary>
    /// Dirty flag set by OnStartClient and by both inventory callbacks, and consumed in Update, so
    /// several inventory changes in one frame cause a single refresh.
    /// </summary>
    private bool quickSlotUpdateRequest = false;

    /// <summary>
    /// The argument is true only when a refresh leaves no magic or active in either row; the Set,
    /// Reset and Clear methods always pass false.
    /// </summary>
    public event Action<bool> OnUpdatedQuickSlot;
    public event Action OnUpdatedTotalAction;

    void Awake()
    {
        for (int i = 0; i < QUICK_SLOT_COUNT; ++i)
        {
            quickSlots[i] = new QuickSlotData();
        }
        for (int i = 0; i < QUICK_SLOT_WEAPON_COUNT; ++i)
        {
            quickSlotsWeapon[i] = new QuickSlotData();
        }
        // Default weapon row: ActuallySetQuickSlotWeapon treats buttons 0, 1 and 2 as basic
        // attack, special attack and reload.
        quickSlotsWeapon[0].SetWeapon(0);
        quickSlotsWeapon[1].SetWeapon(1);
        quickSlotsWeapon[2].SetWeapon(2);

        playerAvatar = GetComponent<PlayerAvatar>();
        // Subscribed here and removed in OnDestroy; the handlers only set the dirty flag, so no
        // slot work runs inside the sync callback itself.
        playerAvatar.Inventory.charms.Callback += HandleCharmsChanged;
        playerAvatar.Inventory.lastAppliedComboEffects.Callback += HandleComboEffectsChanged;

        skillController = GetComponent<SkillController>();
        weaponController = GetComponent<WeaponControllerSimple>();
    }

    void OnDestroy()
    {
        playerAvatar.Inventory.charms.Callback -= HandleCharmsChanged;
        playerAvatar.Inventory.lastAppliedComboEffects.Callback -= HandleComboEffectsChanged;
        playerAvatar = null;

        skillController = null;
        weaponController = null;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Requests the first refresh so the slots are built from whatever inventory state has
        // already synced.
        quickSlotUpdateRequest = true;
    }

    void Update()
    {
        // Only the owning client refreshes; on every other instance the flag may be set but the
        // slots keep their Awake defaults.
        if (isClient && isOwned)
        {
            if (quickSlotUpdateRequest)
            {
                RefreshQuickSlot();
                quickSlotUpdateRequest = false;
            }
        }
    }

    /// <summary>
    /// Resolves idx to a slot and starts its action. Weapon indices return after their own empty
    /// check, general indices outside 0 to 7 are ignored, and empty slots do nothing.
    /// </summary>
    public void Cast(int idx, Vector3 aimedPosition, UnitAvatar aimedTarget = null)
    {
        if (idx == QUICK_SLOT_IDX_WEAPON_BASIC)
        {
            if (!quickSlotsWeapon[0].IsEmpty)
            {
                ActuallyCast(quickSlotsWeapon[0], aimedPosition, aimedTarget);
            }
            return;
        }
        else if (idx == QUICK_SLOT_IDX_WEAPON_SPECIAL)
        {
            if (!quickSlotsWeapon[1].IsEmpty)
            {
                ActuallyCast(quickSlotsWeapon[1], aimedPosition, aimedTarget);
            }
            return;
        }
        else if (idx == QUICK_SLOT_IDX_WEAPON_RELOAD)
        {
            if (!quickSlotsWeapon[2].IsEmpty)
            {
                ActuallyCast(quickSlotsWeapon[2], aimedPosition, aimedTarget);
            }
            return;
        }

        if (idx >= 0 && idx < QUICK_SLOT_COUNT)
        {
            if (quickSlots[idx].IsEmpty)
                return;
            ActuallyCast(quickSlots[idx], aimedPosition, aimedTarget);
        }
    }

    /// <summary>
    /// Dispatches by slot type. The weapon types pass an unnormalized vector from the weapon
    /// controller's position to the aim point, e.g. aim (5,0,0) with the weapon at (2,0,0) gives
    /// (3,0,0). Any other type reaches the empty default.
    /// </summary>
    private void ActuallyCast(QuickSlotData slotData, Vector3 aimedPosition, UnitAvatar aimedTarget = null)
    {
        switch (slotData.Type)
        {
            case QuickSlotType.Magic:
                {
                    skillController.CastStart(slotData.magic, aimedPosition, aimedTarget);
                    break;
                }
            case QuickSlotType.Active:
                {
                    slotData.active.FireCasting(aimedPosition, aimedTarget);
                    break;
                }
            case QuickSlotType.Weapon_Basic:
                {
                    Vector3 dirVector = aimedPosition - weaponController.transform.position;
                    playerAvatar.AttackButtonDown(dirVector);
                    break;
                }
            case QuickSlotType.Weapon_Special:
                {
                    Vector3 dirVector = aimedPosition - weaponController.transform.position;
                    playerAvatar.SubAttackButtonDown(dirVector);
                    break;
                }
            case QuickSlotType.Weapon_Reload:
                {
                    Vector3 dirVector = aimedPosition - weaponController.transform.position;
                    weaponController.ReloadButtonDown(dirVector);
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// Uses the same index mapping as Cast, so a press and its release on one index reach the same
    /// slot.
    /// </summary>
    public void CastStop(int idx)
    {
        if (idx == QUICK_SLOT_IDX_WEAPON_BASIC)
        {
            if (!quickSlotsWeapon[0].IsEmpty)
            {
                ActuallyCastStop(quickSlotsWeapon[0]);
            }
            return;
        }
        else if (idx == QUICK_SLOT_IDX_WEAPON_SPECIAL)
        {
            if (!quickSlotsWeapon[1].IsEmpty)
            {
                ActuallyCastStop(quickSlotsWeapon[1]);
            }
            return;
        }
        else if (idx == QUICK_SLOT_IDX_WEAPON_RELOAD)
        {
            if (!quickSlotsWeapon[2].IsEmpty)
            {
                ActuallyCastStop(quickSlotsWeapon[2]);
            }
            return;
        }

        if (idx >= 0 && idx < QUICK_SLOT_COUNT)
        {
            if (quickSlots[idx].IsEmpty)
                return;
            ActuallyCastStop(quickSlots[idx]);
        }
    }

    /// <summary>
    /// Active slots have no case here, so releasing one does nothing. Magic calls CastStop with no
    /// argument, which stops whatever SkillController is casting rather than a specific magic.
    /// </summary>
    private void ActuallyCastStop(QuickSlotData slotData)
    {
        switch (slotData.Type)
        {
            case QuickSlotType.Magic:
                {
                    skillController.CastStop();
                    break;
                }
            case QuickSlotType.Weapon_Basic:
                {
                    playerAvatar.AttackButtonUp();
                    break;
                }
            case QuickSlotType.Weapon_Special:
                {
                    playerAvatar.SubAttackButtonUp();
                    break;
                }
            case QuickSlotType.Weapon_Reload:
                {
                    weaponController.ReloadButtonUp();
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// The operation, key and item are ignored; any change to the combo effects marks the slots
    /// dirty.
    /// </summary>
    private void HandleComboEffectsChanged(SyncIDictionary<string, ComboEffectBase>.Operation op, string key, ComboEffectBase item)
    {
        quickSlotUpdateRequest = true;
    }

    /// <summary>
    /// Any change to the charms, whatever the operation, marks the slots dirty.
    /// </summary>
    private void HandleCharmsChanged(SyncIDictionary<ItemPosition, Charm_Basic>.Operation op, ItemPosition key, Charm_Basic item)
    {
        quickSlotUpdateRequest = true;
    }

    /// <summary>
    /// Works in four passes: collect the available actions, clear stale slot contents, auto-place
    /// unbound items, then compute the UI flag and raise the slot event before the total-action
    /// event.
    /// </summary>
    private void RefreshQuickSlot()
    {
        // Stays true unless the final scan finds a magic or an active in some slot.
        bool clearQuickSlotSaveInfo = true;

        // 전체 action 수집.
        {
            totalMagics.Clear();
            totalActives.Clear();
            // charm
            foreach (var iter in playerAvatar.Inventory.charms.Values)
            {
                // Checked as Charm_Magic first, and continue keeps any charm in at most one list;
                // a charm of neither type is skipped.
                Charm_Magic magic = iter as Charm_Magic;
                if (magic != null)
                {
                    totalMagics.Add(magic);
                    continue;
                }

                Charm_Active active = iter as Charm_Active;
                if (active != null)
                {
                    totalActives.Add(active);
                    continue;
                }
            }
            // 곡예(combo effect)
            foreach (var comboEffect in playerAvatar.Inventory.lastAppliedComboEffects.Values)
            {
                // Each applied combo effect may supply several actives, or null for none.
                IActiveCasting[] actives2 = comboEffect.RequestActiveCastingSkills();
                if (actives2 != null)
                {
                    totalActives.AddRange(actives2);
                }
            }
        }

        // Any slot whose magic or active is no longer in the totals is cleared; slots holding
        // neither are left as they are.
        for (int i = 0; i < quickSlots.Length; ++i)
        {
            var iter = quickSlots[i];
            if (iter.magic != null)
            {
                if (totalMagics.Contains(iter.magic) == false)
                {
                    iter.Clear();
                }
            }
            else if (iter.active != null)
            {
                if (totalActives.Contains(iter.active) == false)
                {
                    iter.Clear();
                }
            }
        }

        // Same check for the weapon row, which SetQuickSlot can also fill with magics or actives.
        for (int i = 0; i < quickSlotsWeapon.Length; ++i)
        {
            var iter = quickSlotsWeapon[i];
            if (iter.magic != null)
            {
                if (totalMagics.Contains(iter.magic) == false)
                {
                    iter.Clear();
                }
            }
            else if (iter.active != null)
            {
                if (totalActives.Contains(iter.active) == false)
                {
                    iter.Clear();
                }
            }
        }

        // 퀵슬롯 설정이 되지 않은 액션들 자동 배치
        {
            // slotIdx is shared by both loops and never moves back, so actives only fill slots at
            // or after the last one a magic used, and once it reaches 8 nothing more is placed.
            // Example: slots 0 and 2 are filled and two new magics arrive; the first lands in 1,
            // and the second rechecks 1, skips 2 and lands in 3.
            int slotIdx = 0;

            foreach (var iter in totalMagics)
            {
                // Only items flagged for auto-binding are placed; ActuallySetQuickSlot turns this
                // flag off when the player toggles an item out, so the next refresh does not put
                // it back.
                if (iter.autoBindQuickSlotClientside)
                {
                    // 이미 존재하는 magic은 패스
                    bool skip = false;
                    // An item already in either row keeps its current slot and is not placed
                    // again.
                    for (int i = 0; i < quickSlots.Length; ++i)
                    {
                        if (quickSlots[i].magic == iter)
                        {
                            skip = true;
                            break;
                        }
                    }
                    for (int i = 0; i < quickSlotsWeapon.Length; ++i)
                    {
                        if (quickSlotsWeapon[i].magic == iter)
                        {
                            skip = true;
                            break;
                        }
                    }
                    if (skip)
                    {
                        continue;
                    }

                    // After a placement the loop breaks without advancing, so the next item
                    // rechecks that same, now filled, slot and then moves on.
                    while (slotIdx < QUICK_SLOT_COUNT)
                    {
                        if (quickSlots[slotIdx].IsEmpty)
                        {
                            // 빈 슬롯 발견, magic 세팅.
                            quickSlots[slotIdx].SetMagic(iter);
                            break;
                        }

                        // 현재 슬롯은 이미 점유중, 다음슬롯으로 전진해본다.
                        ++slotIdx;
                    }
                }
            }

            // Actives go through the same procedure as magics, continuing from the slotIdx the
            // magics left.
            foreach (var iter in totalActives)
            {
                if (iter.autoBindQuickSlotClientside)
                {
                    // 이미 존재하는 active는 패스
                    bool skip = false;
                    for (int i = 0; i < quickSlots.Length; ++i)
                    {
                        if (quickSlots[i].active == iter)
                        {
                            skip = true;
                            break;
                        }
                    }
                    for (int i = 0; i < quickSlotsWeapon.Length; ++i)
                    {
                        if (quickSlotsWeapon[i].active == iter)
                        {
                            skip = true;
                            break;
                        }
                    }
                    if (skip)
                    {
                        continue;
                    }

                    while (slotIdx < QUICK_SLOT_COUNT)
                    {
                        if (quickSlots[slotIdx].IsEmpty)
                        {
                            // 빈 슬롯 발견, active 세팅.
                            quickSlots[slotIdx].SetActive(iter);
                            break;
                        }

                        // 현재 슬롯은 이미 점유중, 다음슬롯으로 전진해본다.
                        ++slotIdx;
                    }
                }
            }
        }

        // Stops at the first slot holding a magic or an active; slots with weapon buttons alone
        // leave the flag true.
        for (int i = 0; i < quickSlots.Length; ++i)
        {
            // magic이 하나라도 존재한다면, 일단 퀵슬롯에 뭔가가 있다고 인정해준다.
            if (quickSlots[i].magic != null)
            {
                clearQuickSlotSaveInfo = false;
                break;
            }
            else if (quickSlots[i].active != null)
            {
                clearQuickSlotSaveInfo = false;
                break;
            }
        }
        for (int i = 0; i < quickSlotsWeapon.Length; ++i)
        {
            // magic이 하나라도 존재한다면, 일단 퀵슬롯에 뭔가가 있다고 인정해준다.
            if (quickSlotsWeapon[i].magic != null)
            {
                clearQuickSlotSaveInfo = false;
                break;
            }
            else if (quickSlotsWeapon[i].active != null)
            {
                clearQuickSlotSaveInfo = false;
                break;
            }
        }

        // Notify to UI
        OnUpdatedQuickSlot?.Invoke(clearQuickSlotSaveInfo);

        OnUpdatedTotalAction?.Invoke();
    }

    /// <summary>
    /// Places the magic in the slot at idx using the Cast index mapping; an out-of-range idx
    /// changes nothing but still notifies listeners with false.
    /// </summary>
    [Client]
    public void SetQuickSlot(int idx, Charm_Magic magic)
    {
        if (idx == QUICK_SLOT_IDX_WEAPON_BASIC)
        {
            ActuallySetQuickSlot(quickSlotsWeapon[0], magic);
        }
        else if (idx == QUICK_SLOT_IDX_WEAPON_SPECIAL)
        {
            ActuallySetQuickSlot(quickSlotsWeapon[1], magic);
        }
        else if (idx == QUICK_SLOT_IDX_WEAPON_RELOAD)
        {
            ActuallySetQuickSlot(quickSlotsWeapon[2], magic);
        }
        else if (idx >= 0 && idx < QUICK_SLOT_COUNT)
        {
            ActuallySetQuickSlot(quickSlots[idx], magic);
        }
        // Notify to UI
        OnUpdatedQuickSlot?.Invoke(false);
    }

    /// <summary>
    /// Works as a toggle: giving a slot the magic it already holds empties it and turns off the
    /// magic's auto-bind flag. Otherwise the magic is first removed from every other slot in both
    /// rows, so it ends up in exactly this slot.
    /// </summary>
    private void ActuallySetQuickSlot(QuickSlotData currentSlot, Charm_Magic magic)
    {
        // 이미 설정되어 있다면 CLEAR
        if (currentSlot.Type == QuickSlotType.Magic && currentSlot.magic == magic)
        {
            // Clear
            magic.autoBindQuickSlotClientside = false;
            currentSlot.Clear();
            return;
        }

        // 중복 방지
        for (int i = 0; i < QUICK_SLOT_COUNT; ++i)
        {
            var iter = quickSlots[i];
            if (currentSlot != iter
                && iter.Type == QuickSlotType.Magic && iter.magic == magic)
            {
                iter.Clear();
            }
        }
        // Weapon도 비교
        for (int i = 0; i < QUICK_SLOT_WEAPON_COUNT; ++i)
        {
            var iter = quickSlotsWeapon[i];
            if (currentSlot != iter
                && iter.Type == QuickSlotType.Magic && iter.magic == magic)
            {
                iter.Clear();
            }
        }

        // set
        currentSlot.SetMagic(magic);
    }

    /// <summary>
    /// Same as the magic overload, for actives.
    /// </summary>
    [Client]
    public void SetQuickSlot(int idx, IActiveCasting active)
    {
        if (idx == QUICK_SLOT_IDX_WEAPON_BASIC)
        {
            ActuallySetQuickSlot(quickSlotsWeapon[0], active);
        }
        else if (idx == QUICK_SLOT_IDX_WEAPON_SPECIAL)
        {
            ActuallySetQuickSlot(quickSlotsWeapon[1], active);
        }
        else if (idx == QUICK_SLOT_IDX_WEAPON_RELOAD)
        {
            ActuallySetQuickSlot(quickSlotsWeapon[2], active);
        }
        else if (idx >= 0 && idx < QUICK_SLOT_COUNT)
        {
            ActuallySetQuickSlot(quickSlots[idx], active);
        }
        // Notify to UI
        OnUpdatedQuickSlot?.Invoke(false);
    }

    /// <summary>
    /// Same toggle and de-duplication as the magic version, matched on QuickSlotType.Active and the
    /// active's reference.
    /// </summary>
    private void ActuallySetQuickSlot(QuickSlotData currentSlot, IActiveCasting active)
    {
        // 이미 설정되어 있다면 CLEAR
        if (currentSlot.Type == QuickSlotType.Active && currentSlot.active == active)
        {
            // Clear
            active.autoBindQuickSlotClientside = false;
            currentSlot.Clear();
            return;
        }

        // 중복 방지
        for (int i = 0; i < QUICK_SLOT_COUNT; ++i)
        {
            var iter = quickSlots[i];

            if (currentSlot != iter
                && iter.Type == QuickSlotType.Active && iter.active == active)
            {
                iter.Clear();
            }
        }
        // Weapon도 비교
        for (int i = 0; i < QUICK_SLOT_WEAPON_COUNT; ++i)
        {
            var iter = quickSlotsWeapon[i];
            if (currentSlot != iter
                && iter.Type == QuickSlotType.Active && iter.active == active)
            {
                iter.Clear();
            }
        }

        // set
        currentSlot.SetActive(active);
    }

    /// <summary>
    /// Overwrites the weapon row with buttons 0, 1 and 2, replacing any magic or active placed
    /// there, then clears every general slot whose weaponButton is not -1 and notifies listeners.
    /// </summary>
    [Client]
    public void ResetQuickSlotWeapon()
    {
        {
            quickSlotsWeapon[0].SetWeapon(0);
            quickSlotsWeapon[1].SetWeapon(1);
            quickSlotsWeapon[2].SetWeapon(2);
        }
        for (int i = 0; i < QUICK_SLOT_COUNT; ++i)
        {
            var iter = quickSlots[i];
            // weapon 슬롯은 제외
            if (iter.weaponButton != -1)
            {
                iter.Clear();
            }
        }
        // Notify to UI
        OnUpdatedQuickSlot?.Invoke(false);
    }

    /// <summary>
    /// Returns the save token for the slot at idx, or an empty string for an index outside both
    /// ranges.
    /// </summary>
    public string GetQuickSlotSaveString(int idx)
    {
        if (idx == QUICK_SLOT_IDX_WEAPON_BASIC)
        {
            return GetSaveString(quickSlotsWeapon[0]);
        }
        else if (idx == QUICK_SLOT_IDX_WEAPON_SPECIAL)
        {
            return GetSaveString(quickSlotsWeapon[1]);
        }
        else if (idx == QUICK_SLOT_IDX_WEAPON_RELOAD)
        {
            return GetSaveString(quickSlotsWeapon[2]);
        }
        else if (idx >= 0 && idx < QUICK_SLOT_COUNT)
        {
            return GetSaveString(quickSlots[idx]);
        }

        return "";
    }

    /// <summary>
    /// Tokens are WEAPON/0, WEAPON/1 or WEAPON/2 by weapon type, MAGIC/ followed by the item's
    /// InstanceID, or ACTIVE/ for actives. A magic whose Item is null, an empty slot or any other
    /// type yields an empty string.
    /// </summary>
    private string GetSaveString(QuickSlotData slot)
    {
        if (slot.Type == QuickSlotType.Weapon_Basic)
        {
            return "WEAPON/0";
        }
        else if (slot.Type == QuickSlotType.Weapon_Special)
        {
            return "WEAPON/1";
        }
        else if (slot.Type == QuickSlotType.Weapon_Reload)
        {
            return "WEAPON/2";
        }
        else if (slot.Type == QuickSlotType.Magic)
        {
            NewItemOwnInstance item = slot.magic.Item;

            if (item != null)
            {
                return "MAGIC/" + item.InstanceID;
            }
        }
        else if (slot.Type == QuickSlotType.Active)
        {
            return "ACTIVE/";
        }
        return "";
    }

    public void LoadQuickSlotFromSaveString(int idx, string saveString)
    {
    }

    /// <summary>
    /// Accepts only strings of the form WEAPON/n; anything else is ignored, and int.Parse throws
    /// FormatException if n is not a number. widx goes through SetQuickSlotWeapon's mapping, so 100
    /// to 102 address the weapon row and 0 to 7 the general row. Because that setter toggles,
    /// loading WEAPON/0 into a slot that already holds the basic attack empties it.
    /// </summary>
    public void LoadQuickSlotWeaponFromSaveString(int widx, string saveString)
    {
        string[] array = saveString.Split('/');
        if (array.Length > 1 && array[0] == "WEAPON")
        {
            SetQuickSlotWeapon(widx, int.Parse(array[1]));
        }
    }

    /// <summary>
    /// Places weapon button btn in the slot at idx; listeners are notified even when idx or btn
    /// matches nothing.
    /// </summary>
    [Client]
    public void SetQuickSlotWeapon(int idx, int btn)
    {
        if (idx == QUICK_SLOT_IDX_WEAPON_BASIC)
        {
            ActuallySetQuickSlotWeapon(quickSlotsWeapon[0], btn);
        }
        else if (idx == QUICK_SLOT_IDX_WEAPON_SPECIAL)
        {
            ActuallySetQuickSlotWeapon(quickSlotsWeapon[1], btn);
        }
        else if (idx == QUICK_SLOT_IDX_WEAPON_RELOAD)
        {
            ActuallySetQuickSlotWeapon(quickSlotsWeapon[2], btn);
        }
        else if (idx >= 0 && idx < QUICK_SLOT_COUNT)
        {
            ActuallySetQuickSlotWeapon(quickSlots[idx], btn);
        }
        // Notify to UI
        OnUpdatedQuickSlot?.Invoke(false);
    }

    /// <summary>
    /// Buttons 0, 1 and 2 each run the same toggle-then-deduplicate steps for basic attack, special
    /// attack and reload; any other value changes nothing. Example: SetQuickSlotWeapon(3, 0) while
    /// weapon slot 0 holds the basic attack clears that weapon slot and puts the basic attack in
    /// general slot 3.
    /// </summary>
    private void ActuallySetQuickSlotWeapon(QuickSlotData currentSlot, int btn)
    {
        // 이미 설정되어 있다면 CLEAR
        if (btn == 0)
        {
            if (currentSlot.Type == QuickSlotType.Weapon_Basic && currentSlot.weaponButton == btn)
            {
                // Clear
                currentSlot.Clear();
                return;
            }

            // 중복 방지
            for (int i = 0; i < quickSlots.Length; ++i)
            {
                var iter = quickSlots[i];

                if (currentSlot != iter
                    && iter.Type == QuickSlotType.Weapon_Basic && iter.weaponButton == btn)
                {
                    iter.Clear();
                }
            }

            // Weapon도 비교
            for (int i = 0; i < quickSlotsWeapon.Length; ++i)
            {
                var iter = quickSlotsWeapon[i];
                if (currentSlot != iter
                    && iter.Type == QuickSlotType.Weapon_Basic && iter.weaponButton == btn)
                {
                    iter.Clear();
                }
            }

            // set
            currentSlot.SetWeapon(btn);
        }
        else if (btn == 1)
        {
            if (currentSlot.Type == QuickSlotType.Weapon_Special && currentSlot.weaponButton == btn)
            {
                // Clear
                currentSlot.Clear();
                return;
            }

            // 중복 방지
            for (int i = 0; i < quickSlots.Length; ++i)
            {
                var iter = quickSlots[i];

                if (currentSlot != iter
                    && iter.Type == QuickSlotType.Weapon_Special && iter.weaponButton == btn)
                {
                    iter.Clear();
                }
            }

            // Weapon도 비교
            for (int i = 0; i < quickSlotsWeapon.Length; ++i)
            {
                var iter = quickSlotsWeapon[i];
                if (currentSlot != iter
                    && iter.Type == QuickSlotType.Weapon_Special && iter.weaponButton == btn)
                {
                    iter.Clear();
                }
            }

            // set
            currentSlot.SetWeapon(btn);
        }
        else if (btn == 2)
        {
            if (currentSlot.Type == QuickSlotType.Weapon_Reload && currentSlot.weaponButton == btn)
            {
                // Clear
                currentSlot.Clear();
                return;
            }

            // 중복 방지
            for (int i = 0; i < quickSlots.Length; ++i)
            {
                var iter = quickSlots[i];

                if (currentSlot != iter
                    && iter.Type == QuickSlotType.Weapon_Reload && iter.weaponButton == btn)
                {
                    iter.Clear();
                }
            }

            // Weapon도 비교
            for (int i = 0; i < quickSlotsWeapon.Length; ++i)
            {
                var iter = quickSlotsWeapon[i];
                if (currentSlot != iter
                    && iter.Type == QuickSlotType.Weapon_Reload && iter.weaponButton == btn)
                {
                    iter.Clear();
                }
            }

            // set
            currentSlot.SetWeapon(btn);
        }
    }

    /// <summary>
    /// Only general slots 0 to 7 can be cleared here; weapon-row indices return early without
    /// notifying listeners.
    /// </summary>
    [Client]
    public void ClearQuickSlot(int idx)
    {
        if (idx < 0 || idx >= QUICK_SLOT_COUNT)
            return;

        quickSlots[idx].Clear();

        // Notify to UI
        OnUpdatedQuickSlot?.Invoke(false);
    }
}
