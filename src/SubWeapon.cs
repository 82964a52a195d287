using UnityEngine;

/// <summary>
/// The off-hand part of a weapon (a shield, a twin blade). It is shown on the owner's sub
/// shoulder while its main weapon is active.
/// </summary>
public class SubWeapon : MonoBehaviour
{
    [Header("Renderers")]
    public SpriteRenderer weaponSpriteRenderer;
    public SpriteRenderer weaponStencilRenderer;
    public SpriteRenderer weaponAddon;

    public WeaponBasic MainWeapon { get; private set; }
    public bool IsActivate { get; private set; }

    public void SetMainWeapon(WeaponBasic mainWeapon)
    {
        MainWeapon = mainWeapon;
    }

    /// <summary>
    /// Repeat calls do nothing. The sub weapon is placed on the main weapon owner's sub shoulder
    /// with its local transform reset.
    /// </summary>
    public void Activate()
    {
        if (IsActivate) return;
        IsActivate = true;

        gameObject.SetActive(true);
        if (MainWeapon && MainWeapon.Owner && MainWeapon.Owner.subShoulder)
        {
            transform.SetParent(MainWeapon.Owner.subShoulder.transform);
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;
            transform.localScale = Vector3.one;
        }
    }

    public void Deactivate()
    {
        if (!IsActivate) return;
        IsActivate = false;

        gameObject.SetActive(false);
        if (MainWeapon) transform.SetParent(MainWeapon.transform);
    }
}
