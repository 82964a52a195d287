/*
 * Magic classes; Unknown sits between Curse and Lightning, at value 6.
 */
using UnityEngine;

public enum EMagicClass
{
    Fire = 0,
    Water,
    Earth,
    Air,
    Necro,
    Curse,

    Unknown,
    Lightning,
    Ice,
    Normal,
}
