/*
 * Declares a UI panel type that adds no behavior beyond UIBase.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_CurRoomInfo : UIBase
{

}
