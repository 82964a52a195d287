using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the save slots (one <see cref="UI_SaveProfileButton"/> a slot) with a summary of each.
/// Selecting a slot loads its profile and run (or starts them empty); deleting asks first, then
/// removes the slot's files with their backups.
/// </summary>
public class UI_SaveProfilePanel : UIBase
{
    public List<UI_SaveProfileButton> profileButtons = new List<UI_SaveProfileButton>();

    public LocalizedString deleteProfileMessage = new LocalizedString("SaveProfile_DeleteMessage");

    /// <summary>
    /// The slot loaded last through this panel, kept in the options where the game reads it.
    /// </summary>
    public string SelectedSlot => OptionsBinding.Instance.Options.GetString("SelectedProfile", SaveManager.defaultSlotName);

    public override void OnOpened()
    {
        base.OnOpened();

        foreach (UI_SaveProfileButton button in profileButtons)
        {
            Refresh(button);
            button.selectedImage.gameObject.SetActive(button.slotName == SelectedSlot);
        }

        if (profileButtons.Count > 0)
            defaultSelectable = profileButtons[0].gameObject;
    }

    private static void Refresh(UI_SaveProfileButton button)
    {
        if (!SaveData.Exists(button.slotName))
        {
            button.PrintEmpty();
            return;
        }

        SaveData data = new SaveData(true, SaveData.Extension);
        if (data.Load(button.slotName))
            button.InitializeProfile(data, TreeShopItemDatabase.GetAll().ToArray());
        else
            button.PrintLoadError();
    }

    public void SelectProfile(UI_SaveProfileButton button)
    {
        OptionsBinding.Instance.Options.SetString("SelectedProfile", button.slotName);
        OptionsBinding.Instance.Save();

        if (!SaveManager.Load(SelectedSlot))
            SaveManager.CreateNew(SelectedSlot);
        if (!SaveManager.LoadTMP(SelectedSlot))
            SaveManager.CreateNewTMP(SelectedSlot);

        foreach (UI_SaveProfileButton b in profileButtons)
            b.selectedImage.gameObject.SetActive(false);
        button.DoProfileSelectAction();

        Close();
    }

    public void DeleteProfile(UI_SaveProfileButton button)
    {
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(deleteProfileMessage.ToString(), () =>
        {
            SaveManager.DeleteFile(button.slotName, true);
            SaveManager.DeleteFile(button.slotName + "TMP", true);
            Refresh(button);
        }, null, true);
    }
}
