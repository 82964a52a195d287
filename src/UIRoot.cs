using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A canvas of the UI (HUD, dynamic HUD, world, ...). It finds the UI elements below it, hands
/// each itself as its root, keeps the pixels-per-unit of the canvas and passes the controls of the
/// UIs opened on it to the <see cref="UIManager"/>'s control stack.
/// </summary>
[DisallowMultipleComponent]
public class UIRoot : MonoBehaviour
{
    [Header("Root")]
    /// <summary>
    /// Which of the UI manager's roots this is (the pool places its elements by it).
    /// </summary>
    public EUIObjectPoolingParent rootType = EUIObjectPoolingParent.None;

    /// <summary>
    /// Canvas pixels per world unit: world sizes are multiplied by it to get UI sizes.
    /// </summary>
    [SerializeField]
    private float pixelsPerUnit = 16f;

    private readonly List<IUIBase> elements = new List<IUIBase>();

    private CanvasGroup canvasGroup;

    public float PPU => pixelsPerUnit;

    /// <summary>
    /// False after MakeVisible(false): the root and everything on it is not shown.
    /// </summary>
    public bool IsVisible { get; private set; } = true;

    public IReadOnlyList<IUIBase> Elements => elements;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        Collect();
    }

    /// <summary>
    /// Finds the UI elements below this root (inactive ones too) and sets this as their root.
    /// </summary>
    public void Collect()
    {
        elements.Clear();

        foreach (IUIBase element in GetComponentsInChildren<IUIBase>(true))
        {
            Register(element);
        }
    }

    private void Register(IUIBase element)
    {
        if (element == null || elements.Contains(element))
            return;

        elements.Add(element);
        element.SetRoot(this);
    }

    /// <summary>
    /// The element of type T on this root that can be searched by its type
    /// (<see cref="IUIBase.CanBeSearchedByTypeHash"/>), or null. An element of exactly T comes
    /// before one of a type derived from T.
    /// </summary>
    public T Find<T>() where T : class
    {
        T derived = null;

        foreach (IUIBase element in elements)
        {
            if (!(element is T found) || !element.CanBeSearchedByTypeHash || (element is Object o && !o))
                continue;

            if (element.GetType() == typeof(T))
                return found;

            if (derived == null)
                derived = found;
        }

        return derived;
    }

    /// <summary>
    /// Shows or hides the whole root. The elements keep their open state.
    /// </summary>
    public void MakeVisible(bool visible)
    {
        IsVisible = visible;

        // A CanvasGroup hides the root without closing what is open on it.
        if (!canvasGroup)
            canvasGroup = gameObject.AddComponent<CanvasGroup>();

        canvasGroup.alpha = visible ? 1f : 0f;
        canvasGroup.blocksRaycasts = visible;
    }

    /// <summary>
    /// An opened UI takes the control (see <see cref="UIManager.AllControlStack"/>).
    /// </summary>
    public void AddControl(UIBase ui)
    {
        if (UIManager.Instance)
            UIManager.Instance.PushControl(ui);
    }

    /// <summary>
    /// A closed UI gives the control back.
    /// </summary>
    public void RemoveControl(UIBase ui)
    {
        if (UIManager.Instance)
            UIManager.Instance.PopControl(ui);
    }
}
