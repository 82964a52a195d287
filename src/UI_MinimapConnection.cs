/*
 * Minimap connection element with no members of its own beyond UIBase.
 */
using UnityEngine;

public class UI_MinimapConnection : UIBase
{
}
