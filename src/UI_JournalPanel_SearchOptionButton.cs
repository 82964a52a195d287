/*
 * An option button carrying a string data value; Awake wires the Button to OnClick, which passes
 * this button to the callback given in Initialize, and OnDestroy unwires it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_JournalPanel_SearchOptionButton : MonoBehaviour
{
	public string data = "";
    public Button button;
    public Image image;
    public Image selectedImage;
    public GameObject iconSlot;
    public Image iconImage;
    public TextMeshProUGUI text;
    
    private System.Action<UI_JournalPanel_SearchOptionButton> onButtonClick;

    public void Awake()
    {
        button.onClick.AddListener(OnClick);
    }

    public void OnDestroy()
    {
        button.onClick.RemoveListener(OnClick);
    }
    
    public void Initialize(string showText, string data, System.Action<UI_JournalPanel_SearchOptionButton> onButtonClick, Color color = default, Sprite icon = null)
    {
	    this.data = data;
        this.onButtonClick = onButtonClick;

        if (image != null)
        {
	        // With no color argument this is default(Color), all zeros, so the image becomes fully
	        // transparent.
	        image.color = color;
        }

        // The icon slot is only shown here, when all three references and an icon exist.
        if (icon != null && iconImage != null && iconSlot != null)
        {
	        iconSlot.SetActive(true);
	        iconImage.sprite = icon;
        }
        
        UpdateShowText(showText);
    }

    public void SetSelected(bool isSelected)
    {
		selectedImage.gameObject.SetActive(isSelected);
    }
    
    public void OnClick()
    {
	    onButtonClick?.Invoke(this);
    }

    public void UpdateShowText(string showText)
    {
        text.text = showText;
    }
}
