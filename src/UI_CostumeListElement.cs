/*
 * Shows one costume entry in a list. Initialize fills in the name and icon when the costume may be
 * shown, then picks two background badges from saved clear records. UI select, deselect and click
 * events are passed on as C# events that carry this element, so the list that owns it can react.
 * The rectTransform is cached in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class UI_CostumeListElement : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public UI_BratavexButton button;
    public TextMeshProUGUI nameText;
    public Image iconImage;
    public RectTransform equippedCursor;
    
    public RectTransform rectTransform { get; private set; }

    public CostumeEntity Costume { get; private set; }
    
    [Header("Background")]
    public Image backgroundImage;
    public Sprite silverSprite;
    public Sprite goldSprite;
    public Sprite platinumSprite;
    
    [Header("HardMode")]
    public Image hardModeBackgroundImage;
    public Sprite hardModeGoldSprite;
    public Sprite hardModePlatinumSprite;

    public event System.Action<UI_CostumeListElement> OnClicked;
    public event System.Action<UI_CostumeListElement> OnSelected;
    public event System.Action<UI_CostumeListElement> OnDeselected;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    public void Initialize(CostumeEntity costume)
    {
        Costume = costume;
        
        SetEquipCursor(false);
        
        // Default and Dungreed costumes always show their name and icon. Other types show them
        // only once unlocked; otherwise the name reads "???" in gray and the icon is left
        // untouched.
        if (costume.costumeType == ECostumeUnlockType.Default || costume.costumeType == ECostumeUnlockType.Dungreed || CostumeDatabase.IsUnlocked(costume.id))
        {
            nameText.text = costume.aName.ToString();
            iconImage.sprite = costume.icon;
            // Sizes the icon to the sprite's preferred size.
            iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
        }
        else
        {
            nameText.text = "???";
            nameText.color = Color.gray;
        }

        // A saved value of 1, 2 or 3 picks the silver, gold or platinum background. Zero, or any
        // other value, hides it.
        int clear = SaveManager.Current.GetInt($"CostumeCleared_{costume.id}");
        if (clear == 1)
        {
            backgroundImage.enabled = true;
            backgroundImage.sprite = silverSprite;
        }
        else if (clear == 2)
        {
            backgroundImage.enabled = true;
            backgroundImage.sprite = goldSprite;
        }
        else if (clear == 3)
        {
            backgroundImage.enabled = true;
            backgroundImage.sprite = platinumSprite;
        }
        else
        {
            backgroundImage.enabled = false;
        }

        int hardModeClearedPiont = SaveManager.Current.GetInt($"HardModeClearedHighestPoint_Costume_{costume.id}");
        // The highest saved hard-mode point picks the badge: 30 or more gives platinum, 15 to 29
        // gives gold (for example 20), and anything below 15 hides it.
        if (hardModeClearedPiont >= 30)
        {
            hardModeBackgroundImage.enabled = true;
            hardModeBackgroundImage.sprite = hardModePlatinumSprite;
        }
        else if (hardModeClearedPiont >= 15)
        {
            hardModeBackgroundImage.enabled = true;
            hardModeBackgroundImage.sprite = hardModeGoldSprite;
        }
        else
        {
            hardModeBackgroundImage.enabled = false;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnSelected?.Invoke(this);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        OnDeselected?.Invoke(this);
    }

    public void OnClick()
    {
        OnClicked?.Invoke(this);
    }

    /// <summary>
    /// Initialize always hides this cursor, so callers show it afterwards on the equipped entry.
    /// </summary>
    public void SetEquipCursor(bool active)
    {
        equippedCursor.gameObject.SetActive(active);
    }
}
