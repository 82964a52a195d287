using UnityEngine;

/// <summary>
/// Story switches. A switch lasts for the current run (run save); a destiny switch is kept in the
/// profile for good ("DestinySwitch_" keys) and, when it turns on with notify, the destiny change
/// HUD shows its text from SwitchDatabase.
/// </summary>
public static class SwitchManager
{
    private const string SwitchPrefix = "Switch_";
    private const string DestinySwitchPrefix = "DestinySwitch_";

    public static bool GetSwitch(string name, bool fallback = false)
    {
        if (SaveManager.CurrentRun == null) return fallback;
        return SaveManager.CurrentRun.GetBool(SwitchPrefix + name, fallback);
    }

    public static void SetSwitch(string name, bool value)
    {
        if (SaveManager.CurrentRun == null) return;
        SaveManager.CurrentRun.SetBool(SwitchPrefix + name, value);
    }

    public static bool GetDestinySwitch(string name, bool fallback = false)
    {
        if (SaveManager.Current == null) return fallback;
        return SaveManager.Current.GetBool(DestinySwitchPrefix + name, fallback);
    }

    public static void SetDestinySwitch(string name, bool value = true, bool notify = true)
    {
        if (SaveManager.Current == null) return;
        bool changed = GetDestinySwitch(name) != value;
        SaveManager.Current.SetBool(DestinySwitchPrefix + name, value);

        if (changed && value && notify && UIManager.Instance)
        {
            var pair = SwitchDatabase.GetDestinyPair(name);
            if (pair != null)
            {
                UIManager.Instance.GetElement<UI_DestinyChangeHUD>().Open(pair.value.ToString());
            }
        }
    }
}
