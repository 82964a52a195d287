/*
 * Sets a Steam achievement as achieved and stores it. It does nothing when the id is blank, when
 * no SteamManager singleton object is found, or when the Steam app API is not initialized.
 */
using HeathenEngineering.SteamworksIntegration;
using API = HeathenEngineering.SteamworksIntegration.API;
using UnityEngine;

/// <summary>
/// Steam 업적 활성화
/// </summary>
public static class AchievementManager
{
    public static void UnlockAchievement(string achievementID)
    {
        if (string.IsNullOrWhiteSpace(achievementID))
            return;
        
        var steamManager = SingletonObject.Find("SteamManager");
        if (!steamManager)
            return;
            
        if (!API.App.Initialized) 
            return;
        
        AchievementData iData = achievementID;
        iData.IsAchieved = true;
        iData.Store();            
    }
}
