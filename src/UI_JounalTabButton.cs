/*
 * Swaps a journal tab between its active and inactive visual groups and hides the button image
 * while active.
 */
using UnityEngine;

public class UI_JounalTabButton : UI_TabButton
{
  public GameObject tabActiveGroup;
  public GameObject tabInactiveGroup;

  public override void UpdateSprite()
  {
    butttonImage.enabled = !IsActivated;
    tabActiveGroup.SetActive(IsActivated);
    tabInactiveGroup.SetActive(!IsActivated);
  }
}
