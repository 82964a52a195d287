/*
 * Registers this transform and its marker prefab with the HUD map viewer on start, and removes it
 * on destroy while ignoring any exception.
 */
using UnityEngine;

public class HUDMapCharacter : MonoBehaviour
{
    public UI_HUDMapCharacter uiPrefab;

    void Start()
    {
        if (UIManager.Instance)
            UIManager.Instance.GetElement<UI_HUDMapViewer>().AddCharacter(transform, uiPrefab);
    }

    void OnDestroy()
    {
        try
        {
            if (UIManager.Instance)
                UIManager.Instance.GetElement<UI_HUDMapViewer>().RemoveCharacter(transform);
        }
        catch
        {

        }
    }
}
