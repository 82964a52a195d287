/*
 * Client-side wings visuals for the owner of this status charm. Start creates one object per
 * prefab, parked far away at (-999, 0). While the effect is enabled the wings follow the owner on
 * each client update, and more of them become visible as the charm level rises. A client-side
 * teleport of the owner snaps them to the new spot instead of letting them glide there.
 */
using System.Collections.Generic;
using UnityEngine;

public class Charm_SwordOfLight : Charm_StatusInstance
{
    [Header("SwordOfLight")]
    public List<GameObject> wingsPrefabs = new List<GameObject>();
    public float localPosition = 0.375f;

    /// <summary>
    /// wingsObjects, wingsObjectBodys and targetPoss are filled together in Start and share
    /// indices.
    /// </summary>
    List<GameObject> wingsObjects = new List<GameObject>();
    List<Transform> wingsObjectBodys = new List<Transform>();
    List<Vector3> targetPoss = new List<Vector3>();

    UnitAvatar attached;

    private void Start()
    {
        foreach (GameObject prefab in wingsPrefabs)
        {
            GameObject wings = GameObject.Instantiate(prefab, new Vector3(-999, 0), Quaternion.identity);

            wingsObjects.Add(wings);
            targetPoss.Add(Vector3.zero);
            wingsObjectBodys.Add(wings.transform.GetChild(0));
        }
    }

    private void OnDestroy()
    {
        foreach (GameObject wings in wingsObjects)
        {
            // The wings are created without a parent, so they are destroyed here along with this
            // component.
            GameObject.Destroy(wings);
        }

        wingsObjects.Clear();
        wingsObjectBodys.Clear();
        targetPoss.Clear();
    }

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);
        NetworkAvatar.OnSetPositionClientside += HandleTeleport;
    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();
        NetworkAvatar.OnSetPositionClientside -= HandleTeleport;
    }

    private void HandleTeleport(Vector3 position, bool teleport)
    {
        if (teleport)
        {
            if (wingsObjects.Count > 0)
            {
                if (attached)
                {
                    for (int i = 0; i < wingsObjects.Count; i++)
                    {
                        // Snaps each wing to the new position, each one 0.0625 higher than the
                        // previous by index.
                        wingsObjects[i].transform.position = targetPoss[i] = position + Vector3.up * localPosition + Vector3.up * 0.0625f * i;
                    }
                }
            }
        }
    }

    protected override void Update_Client()
    {
        base.Update_Client();

        UnitAvatar avatar = NetworkAvatar;
        if (!IsEffectEnabled)
        {
            avatar = null;
        }

        // Runs when the effect is toggled or the avatar changes: the wings are placed and shown
        // according to level, or parked and hidden.
        if (attached != avatar)
        {
            attached = avatar;

            for (int i = 0; i < wingsObjects.Count; i++)
            {
                if (attached)
                {
                    wingsObjects[i].transform.position = targetPoss[i] = attached.transform.position + Vector3.up * localPosition + Vector3.up * 0.0625f * i;

                    // Share of wings shown by level: with 4 wings and maxLevel 3, index 1 gives
                    // round(3 × 1/3) = 1, so wings 0 and 1 are active.
                    int endLevel = Mathf.RoundToInt((wingsObjects.Count - 1) * ((float)CurrentLevelToIdx() / maxLevel));
                    wingsObjects[i].SetActive(i <= endLevel);
                }
                else
                {
                    wingsObjects[i].transform.position = new Vector3(-999, 0);
                    wingsObjects[i].SetActive(false);
                }
            }

            
        }

        for (int i = 0; i < wingsObjects.Count; i++)
        {
            if (wingsObjects[i] && attached)
            {
                targetPoss[i] = attached.transform.position + Vector3.up * localPosition;
                Vector3 targetOffset = targetPoss[i] - wingsObjects[i].transform.position;
                // Moves 18 × deltaTime of the remaining gap each frame, about 30 percent at 60
                // frames per second, so the wings ease toward the owner's position without the
                // per-index offset.
                wingsObjects[i].transform.position += targetOffset * 18f * Time.deltaTime;
                // The inner body's vertical offset copies the owner's TopdownActor.YPos.
                wingsObjectBodys[i].localPosition = new Vector3(0, attached.TopdownActor.YPos);
            }
        }
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        for (int i = 0; i < wingsObjects.Count; i++)
        {
            int endLevel = Mathf.RoundToInt((wingsObjects.Count - 1) * ((float)LevelToIdx(newLevel) / maxLevel));
            wingsObjects[i].SetActive(i <= endLevel);
        }
    }
}
