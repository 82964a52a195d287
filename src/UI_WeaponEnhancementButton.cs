using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One enhancement choice of the weapon enhancement panel: shows the enhanced weapon's icon, name
/// and effects; selecting it reports to the panel (keywords), clicking asks the panel to enhance.
/// </summary>
public class UI_WeaponEnhancementButton : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public Image weaponIconImage;
    public TextMeshProUGUI weaponNameText;

    /// <summary>
    /// The effects of the enhanced weapon; its keyword links are read by the panel.
    /// </summary>
    public TextMeshProUGUI effectText;

    /// <summary>
    /// Where the panel places its keyword viewer for this choice.
    /// </summary>
    public RectTransform keywordTooltipPosition;

    [NonSerialized]
    public EnhancementMetadata enhancementMetadata;

    protected UI_WeaponEnhancementPanel panel;

    public event Action<UI_WeaponEnhancementButton> OnSelect;
    public event Action<UI_WeaponEnhancementButton> OnDeselect;

    /// <summary>
    /// Shows the enhancement offered for the current weapon.
    /// </summary>
    public virtual void SetWeaponMethod(UI_WeaponEnhancementPanel panel, WeaponSimple currentWeapon, EnhancementMetadata metadata)
    {
        this.panel = panel;
        enhancementMetadata = metadata;

        WeaponEntity weapon = metadata != null ? metadata.enhanced : null;
        if (!weapon)
            return;

        if (weaponIconImage)
            weaponIconImage.sprite = weapon.icon;
        if (weaponNameText)
            weaponNameText.text = weapon.Name;

        WeaponSimple prefab = EnhancedWeaponPrefab;
        StringBuilder sb = new StringBuilder();
        if (prefab && prefab.addons != null)
        {
            foreach (WeaponAddon addon in prefab.addons)
            {
                if (addon)
                    sb.AppendLine($"- <indent=10>{addon.GetEffectText()}</indent>");
            }
        }

        effectText.text = sb.ToString().Trim();
    }

    /// <summary>
    /// The weapon component of the enhanced weapon's prefab, or null.
    /// </summary>
    protected WeaponSimple EnhancedWeaponPrefab
    {
        get
        {
            WeaponEntity weapon = enhancementMetadata != null ? enhancementMetadata.enhanced : null;
            return weapon && weapon.mainWeaponPrefab ? weapon.mainWeaponPrefab.GetComponent<WeaponSimple>() : null;
        }
    }

    /// <summary>
    /// Button click: the panel asks to confirm and enhances.
    /// </summary>
    public void Click()
    {
        if (panel && enhancementMetadata != null)
            panel.Enhance(this);
    }

    void ISelectHandler.OnSelect(BaseEventData eventData)
    {
        OnSelect?.Invoke(this);
    }

    void IDeselectHandler.OnDeselect(BaseEventData eventData)
    {
        OnDeselect?.Invoke(this);
    }
}
