using System;
using UnityEngine;

/// <summary>
/// A quest object that answers the hammer magic: when a hammer trigger of its element is cast
/// while the observed player stands within range, its switch turns on and its effect plays.
/// </summary>
public class QuestObject_MagicHammer : MonoBehaviour
{
    /// <summary>Raised by ActiveSkill_HammerTrigger with the element of the cast.</summary>
    public static Action<EDamageElementalType> onMagic;

    public EDamageElementalType requiredType = EDamageElementalType.Physical;
    public float range = 5f;
    public string switchName = "";
    public GameObject activatedFxPrefab;

    private void OnEnable()
    {
        onMagic += HandleMagic;
    }

    private void OnDisable()
    {
        onMagic -= HandleMagic;
    }

    private void HandleMagic(EDamageElementalType type)
    {
        if (type != requiredType) return;
        var observer = GameCamera.Instance ? GameCamera.Instance.Observer : null;
        if (!observer || Vector2.Distance(observer.transform.position, transform.position) > range) return;
        if (!string.IsNullOrEmpty(switchName) && SwitchManager.GetSwitch(switchName)) return;

        if (!string.IsNullOrEmpty(switchName)) SwitchManager.SetSwitch(switchName, true);
        if (activatedFxPrefab) Instantiate(activatedFxPrefab, transform.position, Quaternion.identity);
    }
}
