using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Tells the UI which control scheme the local player uses: keyboard and mouse, or a gamepad
/// (which navigates the UI from a default selectable). Raises OnControlsChanged when the
/// PlayerInput's scheme changes.
/// </summary>
[RequireComponent(typeof(PlayerInput))]
public class ControlsChangeHandler : MonoBehaviour
{
    public static ControlsChangeHandler Current { get; private set; }

    public event Action<PlayerInput> OnControlsChanged;

    public PlayerInput PlayerInput { get; private set; }

    public bool IsUsingKeyboardAndMouse =>
        !PlayerInput || PlayerInput.currentControlScheme == PlayerInputController.KeyboardAndMouseScheme;

    /// <summary>Gamepads need a selected UI element to navigate from.</summary>
    public bool UseDefaultSelectable => !IsUsingKeyboardAndMouse;

    private string lastControlScheme;

    private void Awake()
    {
        Current = this;
        PlayerInput = GetComponent<PlayerInput>();
        lastControlScheme = PlayerInput ? PlayerInput.currentControlScheme : null;
    }

    private void OnDestroy()
    {
        if (Current == this)
        {
            Current = null;
        }
    }

    private void Update()
    {
        if (!PlayerInput)
        {
            return;
        }
        string scheme = PlayerInput.currentControlScheme;
        if (scheme != lastControlScheme)
        {
            lastControlScheme = scheme;
            OnControlsChanged?.Invoke(PlayerInput);
        }
    }
}
