/*
 * Registers this object's transform as a minimap icon at start when an icon name is set, removes
 * it on destroy, and switches it on or off through MapElementUse.
 */
using UnityEngine;

public class AreaProp : MonoBehaviour
{
    // 미니맵 아이콘 관련
    [Header("Minimap Element")]
    public string minimapElementName = "";

    protected virtual void Start()
    {
        if (UIManager.Instance && !string.IsNullOrEmpty(minimapElementName))
        {
            UIManager.Instance.GetElement<UI_MapPanel>().AddIcon(transform, minimapElementName);
        }
    }

    protected virtual void OnDestroy()
    {
        // Removal runs even when minimapElementName is empty, so RemoveIcon can receive a
        // transform that was never added.
        if (UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_MapPanel>().RemoveIcon(transform);
        }
    }

    public void MapElementUse(bool used)
    {
        if (UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_MapPanel>().UseIcon(transform, used);
        }
    }
}
