/*
 * Networked base for a held item, carrying its entity id, visual, throw effect and a synchronized
 * reference to the item controller holding it.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.Serialization;

public class WieldingItem : NetworkBehaviour
{
    #region DataField

    public int entityID;

    public Sprite visual;

    public GameObject throwSwingFx;

    #endregion
    
    #region NetworkField


    [SerializeField, SyncVar]
    public ItemController Controller;
    /// <summary>
    /// Setting through this property goes via Mirror's generated setter with dirty bit 1, so the
    /// change is sent; writing the field directly skips that setter.
    /// </summary>
    public ItemController NetworkController { get => Controller; set => GeneratedSyncVarSetter(value, ref Controller, 1uL, null); }

    #endregion

    public EItemType GetITemType()
    {
        return EItemType.Potion;
    }
}
