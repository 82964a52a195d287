/*
 * Shows a sign at the target's position with the message and an optional picture, hiding the
 * picture object when none is given.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_SignImage : UIBase
{
    public RectTransform body;
    public TextMeshProUGUI signText;
    public Image signImage;

    public void Open(Transform target, string message, Sprite image, float worldHeight)
    {
        base.Open();

        transform.position = target.position;
        signText.text = message;
        if(image == null)
        {
            signImage.sprite = null;
            signImage.gameObject.SetActive(false);
        }
        else
        {
            signImage.sprite = image;
            signImage.gameObject.SetActive(true);
        }

        // The body is lifted by worldHeight scaled by the root's PPU; worldHeight 1.5 with a PPU
        // of 100 gives 150.
        body.localPosition = new Vector3(0, worldHeight * ParentRoot.PPU, 0);
    }
}
