using System.Collections;
using Mirror;
using UnityEngine;

/// <summary>
/// A monster's entrance. ApperanceInitialize (server, before the unit is spawned) hides the unit,
/// makes it untargetable and invulnerable and stops its AI; Appear plays the entrance effect at
/// the unit and, after appearTime, gives the unit back its body, AI and vulnerability.
/// </summary>
public class AvatarSpawn_Apperance : NetworkBehaviour
{
    [Header("Entrance")]
    public GameObject appearFxPrefab;
    public float appearDelay = 0.1f;
    public float appearTime = 0.8f;

    /// <summary>
    /// How long a whole entrance takes, from Appear to the unit being back in action.
    /// </summary>
    public float GetApperanceWaitTime()
    {
        return appearDelay + appearTime;
    }

    [Server]
    public void ApperanceInitialize(UnitAI_NewBasic ai)
    {
        if (!ai)
        {
            return;
        }
        ai.enabled = false;
        ai.Avatar.StartInvulnerable();
        ai.Avatar.NetworkcanBeTarget--;
        SetBodyVisible(ai.Avatar, false);
    }

    [Server]
    public IEnumerator Appear(UnitAI_NewBasic ai)
    {
        yield return new WaitForSeconds(appearDelay);
        if (!ai)
        {
            yield break;
        }

        RpcAppear(ai.Avatar);
        yield return new WaitForSeconds(appearTime);
        if (!ai)
        {
            yield break;
        }

        ai.Avatar.StopInvulnerable();
        ai.Avatar.NetworkcanBeTarget++;
        ai.enabled = true;
    }

    [ClientRpc]
    private void RpcAppear(UnitAvatar avatar)
    {
        if (!avatar)
        {
            return;
        }
        if (appearFxPrefab)
        {
            SpriteFx.Pool.Spawn(appearFxPrefab, avatar.transform.position);
        }
        SetBodyVisible(avatar, true);
    }

    private static void SetBodyVisible(UnitAvatar avatar, bool visible)
    {
        if (avatar.TopdownActor && avatar.TopdownActor.bodyWrapper)
        {
            avatar.TopdownActor.bodyWrapper.gameObject.SetActive(visible);
        }
    }
}
