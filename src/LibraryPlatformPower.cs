/*
 * Swaps between an up and a down platform collider from a synced flag that a lever sets through
 * IPower: on raises it, off lowers it.
 */
using Mirror;
using UnityEngine;

public class LibraryPlatformPower : NetworkBehaviour, IPower
{
    public GameObject upPlatformCollider;
    public GameObject downPlatformCollider;

    [SyncVar(hook = nameof(HookActivatedValue))]
    public bool platformUp = true;
    /// <summary>
    /// Setting through this property marks dirty bit 1 and runs the hook, so the change is synced.
    /// </summary>
    public bool NetworkplatformUp { get => platformUp; set => GeneratedSyncVarSetter(value, ref platformUp, 1uL, HookActivatedValue); }

    void Start()
    {
        // Calls the hook by hand so the colliders match the current value at start.
        HookActivatedValue(!platformUp, platformUp);
    }

    public void SetPowerByLever(bool value)
    {
        NetworkplatformUp = value;
    }

    private void HookActivatedValue(bool oldValue, bool newValue) {
        if (upPlatformCollider) {
            upPlatformCollider.SetActive(newValue);
        }

        if (downPlatformCollider) {
            downPlatformCollider.SetActive(!newValue);
        }
    }
}
