using Mirror;
using UnityEngine;

/// <summary>
/// Networked counterpart of AreaProp: shows its minimap icon while it exists, and marks the icon
/// as used on every client once isMapElementUsed is set (a cleared spawner, an opened chest...).
/// </summary>
public class NetworkAreaProp : NetworkBehaviour
{
    [Header("Minimap Element")]
    public string minimapElementName = "";

    [SyncVar(hook = nameof(HookIsMapElementUsed))]
    public bool isMapElementUsed;

    public bool NetworkisMapElementUsed
    {
        get => isMapElementUsed;
        set => GeneratedSyncVarSetter(value, ref isMapElementUsed, 1uL << 63, HookIsMapElementUsed);
    }

    protected virtual void Start()
    {
        if (UIManager.Instance && !string.IsNullOrEmpty(minimapElementName))
        {
            UIManager.Instance.GetElement<UI_MapPanel>().AddIcon(transform, minimapElementName);
            if (isMapElementUsed) MapElementUse(true);
        }
    }

    protected virtual void OnDestroy()
    {
        if (UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_MapPanel>().RemoveIcon(transform);
        }
    }

    void HookIsMapElementUsed(bool oldValue, bool newValue)
    {
        MapElementUse(newValue);
    }

    public void MapElementUse(bool used)
    {
        if (UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_MapPanel>().UseIcon(transform, used);
        }
    }
}
