using UnityEngine;

/// <summary>
/// Immersion of the dagger wielder: while it lasts, the dagger in hand turns dash attacks into
/// fury dashes and counts them; the dagger ends the buff after its furyCount dashes.
/// </summary>
public class CharacterBuff_Immersion : CharacterBuff
{
    public string id = "IMMERSION";
    public override string ID => id;

    private Weapon_Dagger dagger;

    protected override void ApplyStatusInner()
    {
        base.ApplyStatusInner();

        var weaponController = NetworkTarget ? NetworkTarget.GetComponent<WeaponController>() : null;
        dagger = weaponController ? weaponController.CurrentWeaponInHand as Weapon_Dagger : null;
        if (dagger)
        {
            dagger.ResetFuryCounter();
            dagger.SetBuff(this);
        }
    }

    protected override void RemoveStatusInner()
    {
        base.RemoveStatusInner();

        if (dagger)
        {
            dagger.SetBuff(null);
            dagger = null;
        }
    }
}
