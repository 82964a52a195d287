/*
 * Lore display modes: plain text at 0, or an image prefab.
 */
using UnityEngine;

public enum ELoreDisplayType
{
    Text = 0,
    ImagePrefab,
}
