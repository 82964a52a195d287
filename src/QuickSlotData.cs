/*
 * Holds what one quick slot is bound to: nothing, a magic charm, an active casting, or weapon
 * button 0 to 2. Each setter sets Type, clears all payloads through Reset, then stores its own, so
 * a setter leaves only its own payload set.
 */
using System;

public class QuickSlotData
{
    public IActiveCasting       active;
    public Charm_Magic          magic;
    public int                  weaponButton = -1;

    public QuickSlotType        Type { get; private set; }
    public bool                 IsEmpty => Type == QuickSlotType.Empty;

    public QuickSlotData()
    {
        Clear();
    }

    public void SetMagic(Charm_Magic magic)
    {
        this.Type = QuickSlotType.Magic;
        this.Reset();
        this.magic = magic;
    }

    public void SetActive(IActiveCasting active)
    {
        this.Type = QuickSlotType.Active;
        this.Reset();
        this.active = active;
    }

    public void SetWeapon(int btn)
    {
        // Buttons other than 0, 1 and 2 leave the slot unchanged, Type included.
        if (btn == 0)
        {
            this.Type = QuickSlotType.Weapon_Basic;
            this.Reset();
            this.weaponButton = 0;
        }
        else if (btn == 1)
        {
            this.Type = QuickSlotType.Weapon_Special;
            this.Reset();
            this.weaponButton = 1;
        }
        else if (btn == 2)
        {
            this.Type = QuickSlotType.Weapon_Reload;
            this.Reset();
            this.weaponButton = 2;
        }
    }

    public void Clear()
    {
        this.Type = QuickSlotType.Empty;

        this.Reset();
    }

    /// <summary>
    /// Clears the payloads only; Type is set by the caller.
    /// </summary>
    private void Reset()
    {
        active = null;
        magic = null;
        weaponButton = -1;
    }
}
