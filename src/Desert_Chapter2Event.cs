/*
 * Once the local observer has finished loading, marks chapter 2 as cleared and shows the
 * early-access popup once per save during phase 1, then disables itself. The server also sets the
 * dungeon's victory type to 2.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class Desert_Chapter2Event : NetworkBehaviour
{
    private IEnumerator Start()
    {
        while (GameCamera.Instance.Observer == null || GameCamera.Instance.Observer.loadingScreenType != -1)
        {
            yield return null;
        }

        SwitchManager.SetDestinySwitch("Chapter2Clear", true, false);

        yield return new WaitForSeconds(1.5f);

        if (DungeonManager.EAPhase == 1
            && SaveManager.Current.GetBool("EarlyAccessPhase1", false) == false)
        {
            // The flag is saved first, so the popup is not shown again on later loads.
            SaveManager.Current.SetBool("EarlyAccessPhase1", true);
            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenEarlyAccessPopup();
        }

        this.enabled = false;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        DungeonManager.Instance.NetworkvictoryType = 2;
    }
}
