/*
 * Ties LocalizationManager's lifetime to this component: it is initialized in Awake and destroyed
 * in OnDestroy.
 */
using UnityEngine;

public class InitializeLocalization : MonoBehaviour
{
    private void Awake()
    {
        LocalizationManager.Instance.Initialize();
    }

    private void OnDestroy()
    {
        LocalizationManager.Instance.Destroy();
    }
}
