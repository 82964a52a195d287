/*
 * Minimap area button with no members of its own beyond UIBase.
 */
using UnityEngine;

public class UI_MinimapAreaButton : UIBase
{
}
