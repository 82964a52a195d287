/*
 * A UIBase panel that adds no behaviour of its own.
 */
using UnityEngine;

public class UI_ControlRebindOverlay : UIBase
{
}
