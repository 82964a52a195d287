/*
 * Shows a sign message at the target's world position with an optional image; a null image hides
 * the image object.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_SignMessage : UIBase
{
    public RectTransform body;
    public TextMeshProUGUI signText;
    public Image signImage;

    public void Open(Transform target, string message, Sprite image, float worldHeight)
    {
        base.Open();

        transform.position = target.position;
        signText.text = message;
        if (image == null)
        {
            signImage.sprite = null;
            signImage.gameObject.SetActive(false);
        }
        else
        {
            signImage.sprite = image;
            signImage.gameObject.SetActive(true);
        }

        // worldHeight is turned into a local offset through the root's PPU, so 2 units at 32 PPU
        // lift the body by 64.
        body.localPosition = new Vector3(0, worldHeight * ParentRoot.PPU, 0);
    }
}
