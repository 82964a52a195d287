/*
 * Enhances planet summons in the eight cells around this item. SearchPlanet checks each
 * neighbouring offset. Any item with the PLANET category whose charm is a Charm_SummonGreenBat
 * gets SetEnhancement(true) and is kept in the planets list. ClearPlanet turns enhancement off for
 * every kept summon and empties the list. Enable, disable and refresh all clear first, so a summon
 * that has moved away loses its enhancement before the search runs again.
 */
using System.Collections.Generic;
using UnityEngine;

public class Charm_PlanetModule : Charm_StatusInstance
{
    List<Charm_SummonGreenBat> planets = new List<Charm_SummonGreenBat>();
    /// <summary>
    /// Offsets to the four side neighbours and the four diagonal neighbours. The item's own cell is
    /// not included.
    /// </summary>
    static ItemPosition[] directions = new ItemPosition[]
    {
        new ItemPosition( -1, 0 ),
        new ItemPosition( 1, 0 ),
        new ItemPosition( 0, -1 ),
        new ItemPosition( 0, 1 ),
        new ItemPosition( -1, -1 ),
        new ItemPosition( 1, -1 ),
        new ItemPosition( -1, 1 ),
        new ItemPosition( 1, 1 ),
    };

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        ClearPlanet();
        SearchPlanet();
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        ClearPlanet();
    }

    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();
        ClearPlanet();
        // A refresh can arrive while the effect is off. In that case enhancements stay cleared.
        if (IsEffectEnabled)
            SearchPlanet();
    }

    private void ClearPlanet()
    {
        foreach (Charm_SummonGreenBat planet in planets)
        {
            planet.SetEnhancement(false);
        }
        planets.Clear();
    }

    private void SearchPlanet()
    {
        foreach (ItemPosition direction in directions)
        {
            NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition(Item.XIdx, Item.YIdx) + direction);
            if (newItemOwnInstance != null && newItemOwnInstance.Entity.categories.Contains("PLANET"))
            {
                Charm_Basic charm = newItemOwnInstance.Charm;
                if (charm)
                {
                    Charm_SummonGreenBat planet = charm as Charm_SummonGreenBat;
                    if (planet!=null)
                    {
                        planet.SetEnhancement(true);
                        planets.Add(planet);
                    }
                }
            }
        }
    }
}
