using System.Collections.Generic;
using HeathenEngineering.SteamworksIntegration;
using UnityEngine;

/// <summary>
/// Lives on the SteamManager object and collects the workshop mods the player subscribed to,
/// so the localization can load their files. Without an initialized Steam client the list stays
/// empty.
/// </summary>
public class SteamWorkshopLoader : MonoBehaviour
{
    public List<WorkshopItem> loadedModList = new List<WorkshopItem>();

    private void Start()
    {
        if (!HeathenEngineering.SteamworksIntegration.API.App.Initialized)
        {
            return;
        }
        UgcQuery query = UgcQuery.GetSubscribed();
        if (query == null)
        {
            return;
        }
        query.SetReturnMetadata(true);
        query.Execute(HandleQueryResults);
    }

    private void HandleQueryResults(UgcQuery results)
    {
        loadedModList.Clear();
        foreach (WorkshopItem item in results.ResultsList)
        {
            if (item.IsInstalled)
            {
                loadedModList.Add(item);
            }
        }
        Debug.Log($"워크샵 모드 {loadedModList.Count}개 로드");
    }
}
