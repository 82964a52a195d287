/*
 * Interacting equips the stand's weapon on the actor unless it is mid-attack, and spawns the
 * optional effect and sound. It records the weapon as the actor's default. For the player the
 * camera observes, it also stores the weapon as StartingWeaponID and writes the save.
 */
using FMODUnity;
using Mirror;
using UnityEngine;

public class TownWeaponStand : Interactable
{
    public WeaponEntity weapon;

    public GameObject equipFxPrefab;
    public StudioEventEmitter equipSoundEvent;

    public override void Interactive(GameObject actor)
    {
        base.Interactive(actor);
        Equip(actor);
    }

    private void Equip(GameObject actor)
    {
        var itemCtrl = actor.GetComponent<ItemController>();
        // An actor without an ItemController is never blocked here.
        if (itemCtrl && itemCtrl.IsAttacking)
            return;

        var wepCtrl = actor.GetComponent<WeaponControllerSimple>();
        wepCtrl.EquipWeapon(true, weapon.id);
        if (equipFxPrefab)
        {
            var fxInst = SpriteFx.Pool.Spawn(equipFxPrefab, transform.position);
            fxInst.SetBodyYPos(TopdownActor.CenterYPos);
        }
        if (actor.TryGetComponent<PlayerLocalDataStorage>(out var localData))
            localData.defaultWeapon = weapon.id;

        //如果是玩家自己的话，则保存数据用于开局武器
        if(actor.gameObject == GameCamera.Instance.Observer.gameObject)
        {
            SaveManager.Current.SetInt("StartingWeaponID", weapon.id);
            SaveManager.Save();
        }
        if(equipSoundEvent)
            equipSoundEvent.Play();
    }
}
