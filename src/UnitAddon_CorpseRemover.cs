using System.Collections;
using Mirror;
using UnityEngine;

/// <summary>
/// Removes the unit's corpse from the network removeDelay seconds after it dies (server only).
/// Summons and spawner monsters get it so their bodies do not pile up.
/// </summary>
public class UnitAddon_CorpseRemover : MonoBehaviour
{
    public float removeDelay = 3f;

    private UnitAvatar avatar;

    private void Start()
    {
        avatar = GetComponent<UnitAvatar>();
        if (avatar)
        {
            avatar.OnDie += HandleDie;
            if (avatar.isServer && avatar.IsDead)
            {
                HandleDie(null);
            }
        }
    }

    private void OnDestroy()
    {
        if (avatar)
        {
            avatar.OnDie -= HandleDie;
        }
    }

    private void HandleDie(DamageInstance diedFrom)
    {
        if (avatar.isServer)
        {
            StartCoroutine(RemoveCoroutine());
        }
    }

    private IEnumerator RemoveCoroutine()
    {
        yield return new WaitForSeconds(removeDelay);
        // A unit revived in the meantime keeps its body.
        if (avatar && avatar.IsDead)
        {
            NetworkServer.Destroy(gameObject);
        }
    }
}
