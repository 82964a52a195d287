/*
 * Info card for one selected unit, showing its name, face sprite, faction and relation to the
 * player. Connect supplies the player's avatar and SetCharacter supplies the unit; both are needed
 * before Open fills the card. Close only clears the unit and the flag, after which Update fades
 * the card out and deactivates it. While active, the card also rewrites the faction and unit names
 * when the language changes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_SingleUnitSelectionInformation : MonoBehaviour, IUIBase, IUIPlayerSettable
{
    private RectTransform _rectTransform;
    private Vector2 defaultPosition = Vector2.zero;
    /// <summary>
    /// Lazily caches the transform as a RectTransform on first access.
    /// </summary>
    public RectTransform rectTransform
    {
        get
        {
            if (!_rectTransform)
            {
                _rectTransform = transform as RectTransform;
            }
            return _rectTransform;
        }
    }

    public Image avatarImage;
    public TextMeshProUGUI avatarNameText;
    public UI_ImageLabel factionImageLabel;
    public Image factionImage;
    public TextMeshProUGUI factionNameText;
    public LocalizedString allyString = new LocalizedString("Faction_System_Ally");

    public bool IsOpened { get; private set; }
    CanvasGroup canvasGroup;

    UnitAvatar playerAvatar;
    UnitAI_NewBasic character;

    public bool CanBeSearchedByTypeHash { get { return true; } }

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        // The anchored position set in the scene is kept as the rest point for the slide in
        // Update.
        defaultPosition = rectTransform.anchoredPosition;
    }

    void OnEnable()
    {
        LocalizationManager.Instance.OnLanguageChanged += OnLanguageChanged;
    }

    private void OnDisable()
    {
        // Pairs with OnEnable, so a card deactivated by its fade-out no longer reacts to language
        // changes.
        LocalizationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    void Update()
    {
        if (IsOpened)
        {
            float value = canvasGroup.alpha;
            // Fading runs at 3 alpha per second, so a full fade takes about a third of a second.
            value += Time.deltaTime * 3f;
            if (value > 1f)
                value = 1f;
            canvasGroup.alpha = value;
        }
        else
        {
            float value = canvasGroup.alpha;
            value -= Time.deltaTime * 3f;
            canvasGroup.alpha = value;
            if (value <= 0f)
            {
                gameObject.SetActive(false);
            }
        }

        // The card slides with its opacity: at alpha 0.5 it sits 5 units left of its rest point,
        // and at full alpha 10 units.
        rectTransform.anchoredPosition = defaultPosition + new Vector2(-10f * canvasGroup.alpha, 0f);
    }

    public void Open()
    {
        // Without a unit set through SetCharacter, Open does nothing.
        if(!character)
        {
            return;
        }

        IsOpened = true;
        gameObject.SetActive(true);
        // Alpha restarts at 0 so Update fades the card in from nothing.
        canvasGroup.alpha = 0f;

        rectTransform.anchoredPosition = defaultPosition;

        var faction = FactionDatabase.FindFactionByName(character.Avatar.faction);
        if(faction != null)
        {
            factionImage.sprite = faction.icon;
            // A unit of the player's own faction shows the localized ally label instead of the
            // faction name.
            if(character.Avatar.faction == playerAvatar.faction)
            {
                factionNameText.text = allyString.ToString();
            }
            else
            {
                factionNameText.text = faction.aName.ToString();
            }
        }
        else
        {
            factionImage.sprite = null;
            factionNameText.text = "";
        }
        // The faction icon object is shown only when a sprite was found.
        factionImage.gameObject.SetActive(factionImage.sprite);

        avatarNameText.text = character.Avatar.Name;
        avatarImage.sprite = character.Avatar.FaceChipSprite;
        if(avatarImage.sprite)
        {
            var sprite = avatarImage.sprite;

            avatarImage.rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            // Sprite pivots are in pixels, so dividing by the rect size normalizes them: a 32×48
            // sprite with pivot (16, 0) gives (0.5, 0).
            avatarImage.rectTransform.pivot = (sprite.pivot / sprite.rect.size);
            avatarImage.rectTransform.anchoredPosition = Vector2.zero;
        }
        else
        {
            avatarImage.rectTransform.sizeDelta = new Vector2(0,0);
        }

        {
            // The relation tier between the unit's and the player's factions picks the label's
            // icon, text and color.
            var tier = RuntimeFactionManager.Instance.GetRelationTier(character.Avatar.faction, playerAvatar.faction);

            var image = RuntimeFactionManager.Instance.GetRelationTierIcon(tier);
            var text = RuntimeFactionManager.Instance.GetRelationText(tier);
            var color = RuntimeFactionManager.Instance.GetRelationColor(tier);
            factionImageLabel.Set(image, text.ToString(), color);
        }
    }

    public void Close()
    {
        character = null;
        IsOpened = false;
    }

    public void SetRoot(UIRoot parent)
    { 
        
    }

    public void Connect(GameObject playerObject)
    {
        this.playerAvatar = playerObject.GetComponent<UnitAvatar>();
    }

    public void Disconnect()
    {

    }

    public void SetCharacter(UnitAI_NewBasic character)
    {
        this.character = character;
    }

    void OnLanguageChanged(string cultureAndLanguage)
    {
        if(IsOpened && character)
        {
            var faction = FactionDatabase.FindFactionByName(character.Avatar.faction);
            if (faction != null)
            {
                factionNameText.text = faction.aName.ToString();
            }
            else
            {
                factionNameText.text = "";
            }

            avatarNameText.text = character.Avatar.Name;
        }
    }
}
