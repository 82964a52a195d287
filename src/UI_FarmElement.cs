using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One selectable farm-ability icon; a click is forwarded to its owner through OnClicked.
/// </summary>
public class UI_FarmElement : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
    public Image image;
    public RectTransform selectedCursor;

    public FarmAbility prefab;
    RectTransform rectTransform;

    public event Action<UI_FarmElement> OnClicked;

    public bool Showing { get; set; } = false;

    public UI_BaseTooltip LastTooltip { get; set; }

    private void Awake()
    {
        // Cached here; OnSelect relies on Awake having run first.
        rectTransform = GetComponent<RectTransform>();
    }

    private void OnDisable()
    {
        Showing = false;
    }
    /// <summary>
    /// Always starts unselected; the panel marks the chosen icons afterwards.
    /// </summary>
    public void Initialize(FarmAbility prefab)
    {
        selectedCursor.gameObject.SetActive(false);
        this.prefab = prefab;
    }

    public void OnSelect(BaseEventData eventData)
    {
        // The FarmAbility is passed as the tooltip data with a zero offset.
        UIManager.Instance.GetElement<UI_FarmAbilityTooltip>().Open(this, rectTransform, default, prefab);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Showing = false;
    }

    public void OnClick()
    {
        OnClicked?.Invoke(this);
    }

    public void SelectAbility()
    {
        selectedCursor.gameObject.SetActive(true);
    }

    public void DeselectAbility()
    {
        selectedCursor.gameObject.SetActive(false);
    }
}
