/*
 * Minimap element type that adds nothing to UI_MinimapElement.
 */
using UnityEngine;

public class UI_MinimapElement_FullyDesignedMap : UI_MinimapElement
{
}
