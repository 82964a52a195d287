using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A prop (a sign, a note...) that holds a lore entry. Props whose lore names the same dialog prop
/// group are alternatives: once a floor is generated, one viewable prop of each group is kept at
/// random (with the floor's seed) and the others are hidden; props without a group ("NoneGroup")
/// are all kept. Props register into dialogPropGroup while they exist.
/// </summary>
public class DialogProp : MonoBehaviour
{
    public const string NoneGroup = "NoneGroup";
    public static readonly Dictionary<string, List<DialogProp>> dialogPropGroup = new();

    public LoreEntity lore;

    private string registeredGroup;

    private void Awake()
    {
        registeredGroup = lore && !string.IsNullOrEmpty(lore.dialogPropGroupName) ? lore.dialogPropGroupName : NoneGroup;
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

    /// <summary>False when the lore is shown once only and was already viewed on this client.</summary>
    public bool CanBeViewed()
    {
        return !lore || lore.CanBeViewed();
    }
}
