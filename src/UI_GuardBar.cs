/*
 * Moves the guard bar to its assigned avatar's position every frame, and does nothing while no
 * avatar is set or it has been destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_GuardBar : MonoBehaviour
{
  public Image valueImage;
  public TextMeshProUGUI valueText;

  UnitAvatar avatar;

  public void SetAvatar(UnitAvatar avatar)
  {
    this.avatar = avatar;
  }

  private void Update()
  {
    if (!avatar)
    {
      return;
    }

    transform.position = avatar.transform.position;
  }
}
