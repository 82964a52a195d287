/*
 * Bundles the kind, element, amount and world position of one hit as a serializable value type;
 * the constructor sets all four fields.
 */
using UnityEngine;

[System.Serializable]
public struct DamageData
{
    public EDamageType          damageType;
    public EDamageElementalType elementalType;

    public float                damage;
    public Vector3              position;

    public DamageData(EDamageType damageType,
        EDamageElementalType elementalType,
        float damage,
        Vector3 position)
    {
        this.damageType = damageType;
        this.elementalType = elementalType;
        
        this.damage = damage;

        this.position = position;
    }
}
