using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A blessing prefab: spawned on its owner while held, it may grant items when chosen. Subclasses
/// add their effect in SetOwnerInner and take it back in DestroyInner.
/// </summary>
public class Miracle : MonoBehaviour, ITooltip
{
    public string id = "";
    public MiracleTier tier = MiracleTier.Common;

    [Header("Text")]
    public LocalizedString aName = new LocalizedString("Miracle_0000_Name");
    public LocalizedString effectString = new LocalizedString("");
    public Sprite miracleImage;
    public List<string> categories = new List<string>();

    [Header("Items")]
    [SerializeField] private List<ItemEntity> items = new List<ItemEntity>();

    public UnitAvatar Owner { get; private set; }

    public string Name => aName.ToString();
    public string Context => GetEffectString();
    public IReadOnlyList<ItemEntity> Items => items;

    public virtual string GetEffectString()
    {
        string text = effectString.ToString();
        return string.IsNullOrEmpty(text) ? "" : KeywordDatabase.Convert(text, false, true);
    }

    /// <summary>
    /// The items the miracle grants, with instance IDs drawn from instanceID so a preview and the
    /// later grant match; quantity 1 each (withQuantity false keeps it at 1 too).
    /// </summary>
    public virtual ItemMetadata[] GetItems(bool withQuantity, MiracleController actor, int instanceID)
    {
        if (items.Count == 0) return null;
        var random = new System.Random(instanceID);
        var result = new ItemMetadata[items.Count];
        for (int i = 0; i < items.Count; i++)
        {
            result[i] = new ItemMetadata(ItemDatabase.GenerateInstanceID(random), items[i], 1);
        }
        return result;
    }

    public void SetOwner(UnitAvatar owner)
    {
        Owner = owner;
        SetOwnerInner(owner);
    }

    public void Destroy()
    {
        if (Owner) DestroyInner();
        Owner = null;
        Destroy(gameObject);
    }

    protected virtual void SetOwnerInner(UnitAvatar owner)
    {
    }

    protected virtual void DestroyInner()
    {
    }
}
