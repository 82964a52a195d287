using UnityEngine;

/// <summary>
/// The unlock condition of a costume, kept on a prefab in Resources "CostumeUnlock": the costume
/// unlocks once the saved counter <see cref="conditionKey"/> reaches <see cref="targetValue"/>
/// (counted from the start of the session when <see cref="sessionOnly"/>). CombatManager makes one
/// copy per locked costume for the current player and checks it at intervals.
/// </summary>
public class CostumeUnlockEntity : MonoBehaviour
{
    public CostumeEntity unlockCostume;

    [Header("Condition")]
    public string conditionKey = "";
    public int targetValue = 1;
    public bool sessionOnly = false;
    public LocalizedString conditionString = new LocalizedString("CostumeUnlock_0000_Condition");

    private PlayerSpawner target;
    private int sessionStartValue = 0;
    private bool unlocked = false;

    private int CurrentValue => SaveManager.Current != null ? SaveManager.Current.GetInt(conditionKey, 0) : 0;
    private int Progress => sessionOnly ? CurrentValue - sessionStartValue : CurrentValue;

    public void SetTarget(PlayerSpawner spawner)
    {
        target = spawner;
        ResetSession();
    }

    public void ClearTarget()
    {
        target = null;
    }

    public void ResetSession()
    {
        sessionStartValue = CurrentValue;
    }

    /// <summary>
    /// Unlocks the costume for good (saved as "Costume_Unlocked_{id}") once the condition holds.
    /// </summary>
    public void UpdateCheck()
    {
        if (unlocked || !target || !unlockCostume || Progress < targetValue) return;
        unlocked = true;
        SaveManager.Current.SetBool($"Costume_Unlocked_{unlockCostume.id}", true);
        CostumeDatabase.UnlockCostume(unlockCostume.id);
    }

    public string GetUnlockConditionString()
    {
        return Loc.Convert(conditionString.ToString(), "VALUE", targetValue.ToString());
    }
}
