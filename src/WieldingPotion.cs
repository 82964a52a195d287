/*
 * Potion held in hand. Start, stop and drink forward to its PotionEffect with the holder's avatar,
 * and Drink also records the inventory instance id and reports whether the item is used up.
 */
using FMODUnity;
using UnityEngine;

public class WieldingPotion : WieldingItem
{
    public float       potionDrinkingTime = 1f;
    public GameObject  drinkFxPrefab;
    public PotionEffect effect;

    public int itemInstanceID;
        
    public void StartDrink()
    {
        if (drinkFxPrefab)
        {
            // Spawns the effect at the avatar's ground height and passes the gap as a body offset:
            // a potion at y 1.2 with the avatar at 0.5 gives spawn y 0.5 and offset 0.7.
            Vector3 pos = transform.position;
            pos.y = Controller.Avatar.transform.position.y;
            SpriteFx fx = SpriteFx.Pool.Spawn(drinkFxPrefab, pos, null);
            fx.SetBodyYPos(transform.position.y - Controller.Avatar.transform.position.y);
        }
            
        effect.OnStartDrink(Controller.Avatar);
    }

    public void StopDrink()
    {
        effect.OnStopDrink(Controller.Avatar);
    }

    public void Drink(out bool itemDecreased, int instanceID)
    {
        itemInstanceID = instanceID;
            
        // Read before the effect is created, then returned through the out parameter.
        bool decreased = effect.DecreaseItemOnDrink;

        effect.CreateEffect_OnDrink(Controller.Avatar);
            
        itemDecreased = decreased;
    }
}
