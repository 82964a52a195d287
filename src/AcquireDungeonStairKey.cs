using UnityEngine;

/// <summary>
/// A key left on the floor (e.g. by a defeated boss). Picking it up unlocks every stair of the
/// same unlock key, with each stair's unlock effect, and the key disappears.
/// </summary>
[RequireComponent(typeof(Interactable))]
public class AcquireDungeonStairKey : MonoBehaviour
{
    public string unlockKey = "";
    public GameObject acquireFxPrefab;

    private Interactable interactable;

    private void Awake()
    {
        interactable = GetComponent<Interactable>();
        interactable.OnInteraction += Acquire;
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= Acquire;
    }

    private void Acquire(GameObject actor)
    {
        if (!actor.GetComponent<PlayerAvatar>()) return;

        foreach (var stair in FindObjectsOfType<DungeonStair>())
        {
            if (!stair.isLocked || stair.unlockKey != unlockKey) continue;
            stair.isLocked = false;
            if (stair.unlockFxPrefab) Instantiate(stair.unlockFxPrefab, stair.transform.position, Quaternion.identity);
        }

        if (acquireFxPrefab) Instantiate(acquireFxPrefab, transform.position, Quaternion.identity);
        Destroy(gameObject);
    }
}
