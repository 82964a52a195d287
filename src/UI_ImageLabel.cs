using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An icon with a text beside it, both in one colour (e.g. a faction relation).
/// </summary>
public class UI_ImageLabel : MonoBehaviour
{
    public Image image;
    public TextMeshProUGUI text;

    public void Set(Sprite sprite, string label, Color color)
    {
        if (image)
        {
            image.sprite = sprite;
            image.color = color;
            image.gameObject.SetActive(sprite);
        }

        if (text)
        {
            text.text = label;
            text.color = color;
        }
    }
}
