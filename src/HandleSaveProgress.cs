/*
 * Each frame in LateUpdate, calls SaveManager.HandleSaveComplete whenever the reported save state
 * is SaveComplete.
 */
using UnityEngine;


public class HandleSaveProgress : MonoBehaviour
{
    private void LateUpdate()
    {
        if (SaveManager.IsSaving == SaveManager.ESaveState.SaveComplete)
        {
            SaveManager.HandleSaveComplete();
        }
    }
    
}
