/*
 * An options panel. On open, it makes the first tab the default selection and turns on
 * worldwideModeObjects if any command-line argument matches "-worldwide". On every close, it
 * writes the input binding overrides as JSON into the options and saves them. ResetKeybindings
 * asks yes or no, and on yes it removes all overrides and stores an empty string in their place.
 */
using Mirror;
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class UI_OptionsPanel : UIBase
{
    public UI_Tab tab;
    public InputActionAsset actions;
    
    public GameObject[] worldwideModeObjects = new GameObject[0];

    public LocalizedString resetKeybindingsMsg = new LocalizedString("UI_Options_ResetKeybindings");
    
    public override void OnOpened()
    {
        base.OnOpened();

        // SelectTab returns the chosen button, which becomes the panel's default selectable.
        // SelectTab(int) does the same for any index.
        tab.SelectTab(0, out var tabButton);

        defaultSelectable = tabButton;

        var args = System.Environment.GetCommandLineArgs();
        if (args != null)
        {
            foreach (var arg in args)
            {
                // The match ignores case, so "-WorldWide" also counts. A repeated argument only
                // activates the same objects again.
                if (arg.ToLower() == "-worldwide")
                {
                    foreach (var o in worldwideModeObjects)
                    {
                        o.SetActive(true);
                    }
                }
            }
        }
    }

    public override void OnClosed()
    {
        base.OnClosed();
        
        // Saving on each close makes rebinds made in the panel persist even without an explicit
        // apply.
        string json = actions.SaveBindingOverridesAsJson();
        OptionsBinding.Instance.Options.SetString("KeyRebinds", json);
        OptionsBinding.Instance.Save();
    }

    public void SelectTab(int i)
    {
        tab.SelectTab(i, out var tabButton);

        defaultSelectable = tabButton;
    }

    public void ResetKeybindings()
    {
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(resetKeybindingsMsg.ToString(), () =>
        {
            Debug.Log("키 바인딩 초기화");
            // The overrides are removed from the live asset first. The stored JSON is then
            // emptied, so the next load finds no rebinds.
            actions.RemoveAllBindingOverrides();

            OptionsBinding.Instance.Options.SetString("KeyRebinds", "");
            OptionsBinding.Instance.Options.Save();
        }, null, false);
    }
}
