/*
 * One farm-ability button. Initialize stores the ability and hides the selection cursor. Selecting
 * the button opens the ability tooltip built from saved exp, and OnClick raises OnClicked. The
 * owning panel toggles the cursor through SelectAbility and DeselectAbility.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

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
        // Cached once; OnSelect anchors the tooltip to this transform.
        rectTransform = GetComponent<RectTransform>();
    }

    private void OnDisable()
    {
        Showing = false;
    }
    public void Initialize(FarmAbility prefab)
    {
        selectedCursor.gameObject.SetActive(false);
        this.prefab = prefab;
    }

    public void OnSelect(BaseEventData eventData)
    {
        // The tooltip data is the ability's saved exp, the tier it reached and the next tier's exp (the last
        // one once every tier is reached), with a zero offset.
        int exp = SaveManager.Current.GetInt($"FarmAbility{prefab.id}Exp", 0);
        int tier = prefab.GetTier(exp);
        // With expByTier {10, 30, 60} and tier 3, the index clamps to 2, so maxExp is 60 and
        // currentExp is capped at 60. An empty table gives 0.
        int maxExp = prefab.expByTier.Length == 0 ? 0 : prefab.expByTier[Mathf.Clamp(tier, 0, prefab.expByTier.Length - 1)];
        AbilityTooltip data = new AbilityTooltip { id = prefab.id, tier = tier, currentExp = Mathf.Min(exp, maxExp), maxExp = maxExp };
        UIManager.Instance.GetElement<UI_FarmAbilityTooltip>().Open(this, rectTransform, default, data);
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
