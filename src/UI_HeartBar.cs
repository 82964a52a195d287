/*
 * Declares a UIBase subclass that adds no members or behaviour of its own.
 */
using UnityEngine;

public class UI_HeartBar : UIBase
{
}
