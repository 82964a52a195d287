/*
 * Keeps the list of miracles a unit holds. AddMiracle looks the prefab up in MiracleDatabase,
 * spawns a copy under this object and hands it the unit as owner. RemoveMiracle and ClearMiracle
 * take a miracle out of the list before destroying it, so its effect is withdrawn.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The miracles a unit holds, each spawned from its prefab as a child that applies its effect to the unit.
/// </summary>
public class MiracleController : NetworkBehaviour
{
    public readonly List<Miracle> miracles = new List<Miracle>();

    private UnitAvatar unitAvatar;

    public UnitAvatar UnitAvatar
    {
        get
        {
            // The cached component is fetched again whenever the field is null or the component
            // has been destroyed.
            if (!unitAvatar) unitAvatar = GetComponent<UnitAvatar>();
            return unitAvatar;
        }
    }

    public void AddMiracle(string id)
    {
        var prefab = MiracleDatabase.FindMiracle(id);
        // An unknown or null id adds nothing.
        if (!prefab) return;
        var miracle = Instantiate(prefab, transform);
        miracles.Add(miracle);
        miracle.SetOwner(UnitAvatar);
    }

    public void RemoveMiracle(int index)
    {
        if (index < 0 || index >= miracles.Count) return;
        var miracle = miracles[index];
        miracles.RemoveAt(index);
        // An entry already destroyed elsewhere is only dropped from the list.
        if (miracle) miracle.Destroy();
    }

    public void ClearMiracle()
    {
        while (miracles.Count > 0) RemoveMiracle(miracles.Count - 1);
    }

    public void CloseMiraclePanel()
    {
        var panel = UIManager.Instance ? UIManager.Instance.GetElement<UI_MiraclePanel>() : null;
        if (panel && panel.IsOpened) panel.Close();
    }
}
