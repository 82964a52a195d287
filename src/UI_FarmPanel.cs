/*
 * Lists the farm abilities as buttons, Big types in the main zone and Small types in the sub zone,
 * and rebuilds the list on each open. A button is marked when its ability name equals either saved
 * MainFarmAbility or SubFarmAbility. The marks are refreshed after every open and after each click
 * on a button that has an ability.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_FarmPanel : UIBase, IUIPlayerSettable
{
    private FarmAbilityController farmAbilityController;

    public UI_FarmElement elementPrefab;
    List<UI_FarmElement> icons = new();

    public RectTransform mainContentsZone;
    public RectTransform subContentsZone;

    public void Connect(GameObject playerObject)
    {
        farmAbilityController = playerObject.GetComponent<FarmAbilityController>();
    }

    public void Disconnect()
    {
        farmAbilityController = null;
    }

    public override void OnOpened()
    {
        base.OnOpened();

        // Clearing first removes the previous open's buttons and click subscriptions, so reopening
        // doesn't duplicate them.
        Clear();

        var mainDataName = SaveManager.Current.GetString("MainFarmAbility", "");
        var subDataName = SaveManager.Current.GetString("SubFarmAbility", "");

        var mainAbilityList = FarmAbilityDatabase.FindAbilitiesByType(FarmAbility.Type.Big);
        // If the database returns null for a type, that zone gets no buttons.
        if (mainAbilityList != null)
        {
            foreach (var prefab in mainAbilityList)
            {
                var icon = Instantiate(elementPrefab, mainContentsZone);
                icon.Initialize(prefab);
                icon.OnClicked += HandleFarmButtonClicked;
                icons.Add(icon);
            }
        }

        var subAbilityList = FarmAbilityDatabase.FindAbilitiesByType(FarmAbility.Type.Small);
        if (subAbilityList != null)
        {
            foreach (var prefab in subAbilityList)
            {
                var icon = Instantiate(elementPrefab, subContentsZone);
                icon.Initialize(prefab);
                icon.OnClicked += HandleFarmButtonClicked;
                icons.Add(icon);
            }
        }

        UpdateSelectedAbilityIcon();
    }

    private void Clear()
    {
        foreach (var icon in icons)
        {
            // The handler is unsubscribed before the button is destroyed, so the button releases
            // its reference to this panel.
            icon.OnClicked -= HandleFarmButtonClicked;
            Destroy(icon.gameObject);
        }
        icons.Clear();
    }

    private void HandleFarmButtonClicked(UI_FarmElement element)
    {
        // A button without an ability does nothing. For the others, the marks are only reread from
        // save data, which this method does not write.
        if (!element.prefab)
        {
            return;
        }

        UpdateSelectedAbilityIcon();
    }

    private void UpdateSelectedAbilityIcon()
    {
        var mainDataName = SaveManager.Current.GetString("MainFarmAbility", "");
        var subDataName = SaveManager.Current.GetString("SubFarmAbility", "");

        foreach (var icon in icons)
        {
            // The match is by the ability object's name against both saved strings, so every
            // button sharing a saved name is marked.
            if (subDataName == icon.prefab.name || mainDataName == icon.prefab.name)
            {
                icon.SelectAbility();
            }
            else
            {
                icon.DeselectAbility();
            }
        }
    }

}
