/*
 * Scroll held in hand. Use spawns a pooled Scroll at the holder's ground height with the item's
 * height as an offset, loads the skill entity, faces the avatar's direction and opens it toward
 * the target. Open does nothing.
 */
using FMODUnity;
using UnityEngine;

public class WieldingScroll : WieldingItem
{
    #region DataField

    [Header("마법")]
    public ActiveSkillEntity entity;
    
    #endregion
        
    public void Open()
    {
        
    }

    public void Use(Vector3 position)
    {
        Vector3 pos = transform.position;
        pos.y = Controller.transform.position.y;
        Scroll scroll = Scroll.Pool.Spawn(pos);
        scroll.Initialize(entity);
        scroll.SetYPos(transform.position.y -  Controller.transform.position.y);
        scroll.SetDirection(Controller.Avatar.TopdownRigidbody.Direction);
        scroll.Open(Controller, position);
    }
}
