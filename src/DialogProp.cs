using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A prop (a sign, a note, a talking figure...) shown only when its story switches allow it. Props
/// of the same group are alternatives: once a floor is generated, one viewable prop of each group
/// is kept at random (with the floor's seed) and the others are hidden; "NoneGroup" props are all
/// kept. Props register into dialogPropGroup while they exist.
/// </summary>
public class DialogProp : MonoBehaviour
{
    public const string NoneGroup = "NoneGroup";
    public static readonly Dictionary<string, List<DialogProp>> dialogPropGroup = new();

    public string groupName = NoneGroup;

    [Header("Conditions (empty = none)")]
    public string destinySwitch = "";
    public bool destinySwitchValue = true;
    public string runSwitch = "";
    public bool runSwitchValue = true;

    private string registeredGroup;

    private void Awake()
    {
        registeredGroup = string.IsNullOrEmpty(groupName) ? NoneGroup : groupName;
        if (!dialogPropGroup.TryGetValue(registeredGroup, out var list))
        {
            dialogPropGroup[registeredGroup] = list = new List<DialogProp>();
        }
        list.Add(this);
    }

    private void OnDestroy()
    {
        if (registeredGroup != null && dialogPropGroup.TryGetValue(registeredGroup, out var list))
        {
            list.Remove(this);
            if (list.Count == 0) dialogPropGroup.Remove(registeredGroup);
        }
    }

    /// <summary>True when every switch condition set on the prop holds on this client.</summary>
    public bool CanBeViewed()
    {
        if (!string.IsNullOrEmpty(destinySwitch) && SwitchManager.GetDestinySwitch(destinySwitch) != destinySwitchValue) return false;
        if (!string.IsNullOrEmpty(runSwitch) && SwitchManager.GetSwitch(runSwitch) != runSwitchValue) return false;
        return true;
    }
}
