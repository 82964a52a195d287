/*
 * A pooled ground-world indicator that follows its unit's position every LateUpdate. It turns to
 * face the unit's looking position, with no offset and no fill.
 */
using UnityEngine;

public class UI_ShieldDefenseRange_Unit : UI_ObjectPoolable
{
    UnitAvatar unit;

    void LateUpdate()
    {
        if (unit)
        {
            transform.position = unit.transform.position;
            transform.eulerAngles = new Vector3(0, 0, BratavexUtility.GetAngle(unit.CurrentLookingPosition, unit.transform.position));
        }
    }

    public void Initialize(UnitAvatar unit)
    {
        this.unit = unit;
    }

    public override EUIObjectPoolingParent GetParent()
    {
        return EUIObjectPoolingParent.GroundWorld;
    }

    public override void OnDespawn()
    {
        // Clearing the unit stops LateUpdate from moving the indicator while it sits in the pool.
        unit = null;
    }

    public override void OnSpawn()
    {
    }

    public void Disconnect()
    {
    }
}
