/*
 * Picks one charm from the item database whose category list includes the configured group,
 * seeding the choice from the item's instance ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Identificable_CharmGroup : IdentifiableItem
{
    public string targetCharmGroup = "BOLTMAGIC";

    public override ItemEntity RequestItem()
    {
        // A fresh generator with the same instance ID as its seed is created on every call.
        var random = new System.Random(Item.InstanceID);

        var allItem = ItemDatabase.GetAllCharm();

        List<ItemEntity> charmItems = new List<ItemEntity>();
        foreach(var itemEntity in allItem)
        {
            // The prefab null check comes first so GetComponent is never called on a missing
            // prefab.
            if(itemEntity.resourcePrefab && itemEntity.resourcePrefab.GetComponent<Charm_Basic>() && itemEntity.categories.Contains(targetCharmGroup)) 
            {
                charmItems.Add(itemEntity);
            }
        }

        return charmItems.GetRandom(random);
    }
}
