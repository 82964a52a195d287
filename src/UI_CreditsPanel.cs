/*
 * Credits panel with no behavior of its own beyond UIBase.
 */
using UnityEngine;

public class UI_CreditsPanel : UIBase
{

}
