/*
 * When no "Managers" singleton exists, loads or creates the default save slot and its temporary
 * data, flags a brand-new save with FakeTitle, and spawns the network manager; otherwise it
 * disables itself.
 */
using UnityEngine;

public class FastGameStarter : MonoBehaviour
{
    public BratavexNetworkManager networkManagerPrefab;

    void Awake()
    {
        if (!SingletonObject.ContainsKey("Managers"))
        {
            string slotName = SaveManager.defaultSlotName;

            // Checked before Load so a slot created just below still counts as new.
            bool isNewGame = SaveData.Exists(slotName) == false;

            if (!SaveManager.Load(slotName))
            {
                SaveManager.CreateNew(slotName);
            }

            if (!SaveManager.LoadTMP(slotName))
            {
                SaveManager.CreateNewTMP(slotName);
            }

            if (isNewGame)
            {
                SaveManager.CurrentRun.SetBool("FakeTitle", true);
            }

            Instantiate(networkManagerPrefab);
        }
        else
        {
            enabled = false;
        }
    }
}
