/*
 * Enums classifying damage by element, failure reason, source and kind; the two None members are
 * 0.
 */
using UnityEngine;

public enum EDamageElementalType
{
    Physical,
    Fire,
    Ice,
    Lightning,
    Chaos,

    Normal,
}

public enum EDamageFailType
{
    None = 0,

    Dodge,
    Block,

    Deny,
}

public enum EDamageFromType
{
    None = 0,
    DirectAttack,
    Magic,
    Trap,
}

public enum EDamageType
{
    Slice,
    Projectile,
    ElementalEffectDamage,

    Fall,
}
