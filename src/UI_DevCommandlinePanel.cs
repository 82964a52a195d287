using TMPro;
using UnityEngine;

/// <summary>
/// Developer command line (test mode only). "weapon ID" equips the weapon of that id on the local
/// player, as a right click on a weapon of the journal does; results go to the game log.
/// </summary>
public class UI_DevCommandlinePanel : UIBase
{
    public TMP_InputField inputField;

    /// <summary>
    /// In test mode, equips the weapon of the id on the local player. False when not done.
    /// </summary>
    public static bool TryEquipWeaponFromJournal(int weaponId)
    {
        if (!ScreenFader.Instance || !ScreenFader.Instance.IsTestMode)
            return false;

        GameObject player = UIManager.Instance ? UIManager.Instance.ConnectedPlayerObject : null;
        WeaponControllerSimple weaponController = player ? player.GetComponent<WeaponControllerSimple>() : null;

        if (!weaponController || WeaponDatabase.FindWeaponById(weaponId) == null)
            return false;

        weaponController.EquipWeapon(true, weaponId);
        return true;
    }

    public override void OnOpened()
    {
        base.OnOpened();

        if (inputField)
        {
            inputField.text = "";
            inputField.onSubmit.AddListener(Execute);
            inputField.ActivateInputField();
        }
    }

    public override void OnClosed()
    {
        base.OnClosed();

        if (inputField)
            inputField.onSubmit.RemoveListener(Execute);
    }

    public void Execute(string command)
    {
        if (string.IsNullOrWhiteSpace(command))
            return;

        string[] words = command.Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        bool done = false;

        if (words[0].ToLowerInvariant() == "weapon" && words.Length > 1 && int.TryParse(words[1], out int id))
            done = TryEquipWeaponFromJournal(id);

        if (GameLogWriter.Instance)
            GameLogWriter.Instance.WriteLog((done ? "> " : "Failed: ") + command, done ? Color.white : Color.red);

        if (inputField)
        {
            inputField.text = "";
            inputField.ActivateInputField();
        }
    }
}
