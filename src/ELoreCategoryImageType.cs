/*
 * Lore category image styles: Normal at 0, MainQuest, or Tree.
 */
using UnityEngine;

public enum ELoreCategoryImageType
{
    Normal = 0,
    MainQuest,
    Tree,
}
