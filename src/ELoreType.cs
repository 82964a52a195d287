/*
 * Lore source kinds: a prop at 0, or a monologue.
 */
using UnityEngine;

public enum ELoreType
{
    Prop = 0,
    Monologue,
}
