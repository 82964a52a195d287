using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The button icons of one controller layout, loaded by ControllerManager from
/// Resources/ControllerIconSet (the asset's name is the layout name, "Common" the fallback).
/// </summary>
[CreateAssetMenu(fileName = "New Controller Icon Set", menuName = "UI/Controller Icon Set")]
public class ControllerIconSet : ScriptableObject
{
    [Serializable]
    public class ButtonIcon
    {
        /// <summary>
        /// The control's path as a readable string without the device (e.g. "Button South").
        /// </summary>
        public string path = "";
        public Sprite icon;
    }

    public List<ButtonIcon> buttonIcons = new List<ButtonIcon>();

    /// <summary>
    /// The icon of the control path (case-insensitive), or null when this set has none.
    /// </summary>
    public Sprite FindButtonIcon(string path)
    {
        foreach (ButtonIcon buttonIcon in buttonIcons)
        {
            if (string.Equals(buttonIcon.path, path, StringComparison.OrdinalIgnoreCase))
                return buttonIcon.icon;
        }

        return null;
    }
}
