/*
 * Binds a companion to the HP bar and face chip image, hiding the image when the companion has no
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_CompanionHUD : MonoBehaviour
{
    public Image faceChipImage;
    public UI_HPBar hpBar;
    public void Connect(UnitAvatar companion)
    {
        hpBar.SetTarget(companion);
        faceChipImage.gameObject.SetActive(companion.MiniFaceChipSprite != null);
        faceChipImage.sprite = companion.MiniFaceChipSprite;
    }
}
