/*
 * Re-equips the observed player with the weapon id saved under StartingWeaponID during a cut
 * scene. It then waits one frame before MoveNext follows "to".
 */
using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// 컷씬 플레이어에게 저장되어있는 무기를 장착시킴
/// </summary>
[CreateNodeMenu("컷씬 플레이어/컷씬 플레이어 저장된 무기 장착", 1000)]
[NodeWidth(360)]
public class CutSceneEquipSavedWeapon : CutSceneNode
{
    #region CutScene Logics
	[Input(backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
	public CutSceneEmpty from;
	
    [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public bool showFx = false;

    public override IEnumerator DoMicroEvent()
    {
        if (GameCamera.Instance.Observer != null)
        {
            WeaponControllerSimple _weaponController = GameCamera.Instance.Observer.GetComponent<WeaponControllerSimple>();

            if (_weaponController)
            {
	            // The current weapon is removed first, so if WeaponDatabase has no weapon for the
	            // saved id, the player is left with no weapon.
	            _weaponController.UnequipWeapon();
	            
	            // A missing save entry defaults to id 0, which is equipped only if the database
	            // has a weapon with that id.
	            int weaponID = SaveManager.Current.GetInt("StartingWeaponID", 0);
	            if (WeaponDatabase.FindWeaponById(weaponID) != null)
	            {
		            _weaponController.GetComponent<WeaponControllerSimple>().EquipWeapon(true,
			            weaponID, showFx);
	            }
            }
        }
        
        yield return null;
    }
    
    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
            return port.node as CutSceneNode;
        return null;
    }
	#endregion
}
