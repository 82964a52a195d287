/*
 * Yes/no box that adds nothing to UI_MessageBox_YesNo and inherits its behavior unchanged.
 */
using UnityEngine;

public class UI_MessageBox_YesNo_Negative : UI_MessageBox_YesNo
{
}
