using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

/// <summary>
/// The game's UI actions beside the Input System's UI module (tab paging, item throw/rotate,
/// tablet engraving, scroll, detail tooltip). <see cref="current"/> is the enabled one;
/// <see cref="currentModule"/> is the UI input module next to it (move, submit, middle click).
/// </summary>
[DisallowMultipleComponent]
public class UIInputModule : MonoBehaviour
{
    public static UIInputModule current { get; private set; }

    /// <summary>
    /// The Input System UI module of the current UI input module.
    /// </summary>
    public static InputSystemUIInputModule currentModule => current ? current.inputModule : null;

    [SerializeField]
    private InputSystemUIInputModule inputModule;

    [Header("Tab")]
    public InputActionReference prevTabAction;
    public InputActionReference nextTabAction;
    public InputActionReference prevTabUIAction;
    public InputActionReference nextTabUIAction;

    [Header("Item")]
    public InputActionReference throwItemControlAction;
    public InputActionReference rotateItemControlAction;
    public InputActionReference engraveTabletAction;

    [Header("View")]
    public InputActionReference rightStickScrollAction;
    public InputActionReference showDetailTooltipAction;

    private void Awake()
    {
        if (!inputModule)
            inputModule = GetComponent<InputSystemUIInputModule>();
    }

    private void OnEnable()
    {
        current = this;
    }

    private void OnDisable()
    {
        if (current == this)
            current = null;
    }
}
