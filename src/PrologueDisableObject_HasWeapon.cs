/*
 * Sets obj active or inactive once, as soon as the observed player exists and either has a weapon
 * or has no WeaponControllerSimple.
 */
using UnityEngine;

public class PrologueDisableObject_HasWeapon : MonoBehaviour
{
    public GameObject obj;
    public bool setActive;

    bool activated = false;

    // Update is called once per frame
    void Update()
    {
        if (activated) return;

        // Waits while there is no camera or observer.
        if (!GameCamera.Instance || !GameCamera.Instance.Observer)
            return;

        WeaponControllerSimple weaponController = GameCamera.Instance.Observer.GetComponent<WeaponControllerSimple>();

        // An observer without a WeaponControllerSimple does not block the change.
        if(weaponController && !weaponController.HasWeapon())
        {
            return;
        }

        activated = true;

        obj.gameObject.SetActive(setActive);
    }
}
