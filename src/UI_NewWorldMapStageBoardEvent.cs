/*
 * Shows one floor event on the world-map stage board: its name, its description, an event-type
 * icon, an optional threat icon, a merchant marker and a cleared state. SetEvent fills all of
 * these from an event entity and a FloorData. Click passes the press on to OnClick subscribers.
 * ActiveWhiteOverlay starts a white flash at 0.3 alpha, and Update fades it out. The visited flag
 * given to SetEvent decides at once whether the button can be pressed, whether the clear screen
 * shows, and the value of IsCleared.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_NewWorldMapStageBoardEvent : MonoBehaviour
{
    private RectTransform _rectTransform;
    
    public UnityEngine.UI.Selectable buttonBase;
    public TextMeshProUGUI eventNameText;
    public TextMeshProUGUI eventDescriptionText;
    
    public Image eventIconImage;
    public Image eventThreatImage;

    [Header("Merchant")]
    public GameObject merchantImage;
    public GameObject redMerchantImage;

    [Header("Clear Screen")]
    public RectTransform clearScreen;
    public Image whiteOverlayImage;
    
    [NonSerialized]
    public FloorData floor;
    
    public RectTransform rectTransform
    {
        get
        {
            // The component is fetched lazily on first access. Unity's bool check also fetches it
            // again if the cached component was destroyed.
            if(!_rectTransform) _rectTransform = GetComponent<RectTransform>();
            return _rectTransform;
        }
    }

    public bool IsCleared
    {
        get;
        private set;
    }

    public event Action<UI_NewWorldMapStageBoardEvent> OnClick;

    private void Update()
    {
        float alpha = whiteOverlayImage.color.a;
        if (alpha > 0f)
        {
            // The fade runs at 2 alpha per second, so a 0.3 flash lasts 0.15 seconds. It is
            // clamped at 0, and once alpha is 0 the outer check stops the color from being
            // rewritten every frame.
            alpha -= Time.deltaTime * 2f;
            if (alpha < 0f)
            {
                alpha = 0f;
            }
            whiteOverlayImage.color = new Color(1f, 1f, 1f, alpha);
        }
    }

    public void SetEvent(GrasslandTownEventEntity eventEntity, EFloorMainEventType mainEventType, EFloorThreatType threatType, FloorData floor, bool isVisited)
    {
        // With no entity, the texts and icons are blanked and their sizes collapsed to zero. The
        // method returns before it touches floor, the merchant markers or the cleared state, so
        // those keep their earlier values.
        if (eventEntity == null)
        {
            eventNameText.text = "";
            eventDescriptionText.text = "";
            eventIconImage.sprite = null;
            eventIconImage.rectTransform.sizeDelta = new Vector2(0, 0);
            eventThreatImage.sprite = null;
            eventThreatImage.rectTransform.sizeDelta = new Vector2(0, 0);
            return;
        }
        
        this.floor = floor;
        
        eventNameText.text = eventEntity.eventName.ToString();
        
        eventDescriptionText.text = eventEntity.eventDescription.ToString();
        
        // The key is built from the enum name, such as "Node_Event_" followed by the value's name.
        // If no entity is found, the icon keeps whatever sprite and size it already had.
        KeywordEntity eventTypeEntity = KeywordDatabase.GetEntity($"Node_Event_{mainEventType}");
        if (eventTypeEntity)
        {
            eventIconImage.sprite = eventTypeEntity.keywordImage;
            eventIconImage.rectTransform.sizeDelta = new Vector2(eventIconImage.sprite.rect.width, eventIconImage.sprite.rect.height);
        }


        // The threat icon is hidden and emptied first, so a reused entry never shows a stale
        // threat. Only HardBattle or MiniBoss, with a matching keyword entity, turns it back on.
        eventThreatImage.gameObject.SetActive(false);
        eventThreatImage.sprite = null;
        
        if (threatType == EFloorThreatType.HardBattle || threatType == EFloorThreatType.MiniBoss)
        {
            KeywordEntity eventTypeEntity2 = KeywordDatabase.GetEntity($"Node_Threat_{threatType}");
            if (eventTypeEntity2)
            {
                eventThreatImage.gameObject.SetActive(true);
                eventThreatImage.sprite = eventTypeEntity2.keywordImage;
                eventThreatImage.rectTransform.sizeDelta = new Vector2(eventThreatImage.sprite.rect.width, eventThreatImage.sprite.rect.height);
            }
        }

        // Blue and Red each show exactly one of the two markers. Any other merchant type hides
        // both.
        if (floor.generateMerchantType == FloorData.GenerateMerchantType.Blue)
        {
            merchantImage.gameObject.SetActive(true);
            redMerchantImage.gameObject.SetActive(false);
        }
        else if (floor.generateMerchantType == FloorData.GenerateMerchantType.Red)
        {
            merchantImage.gameObject.SetActive(false);
            redMerchantImage.gameObject.SetActive(true);
        }
        else
        {
            merchantImage.gameObject.SetActive(false);
            redMerchantImage.gameObject.SetActive(false);
        }
            
        
        // A visited event can't be pressed again and shows the clear screen.
        buttonBase.interactable = !isVisited;
        clearScreen.gameObject.SetActive(isVisited);
        IsCleared = isVisited;
    }

    public void Click()
    {
        OnClick?.Invoke(this);
    }

    public void SetInteractable(bool interactable)
    {
        buttonBase.interactable = interactable;
    }

    public void ActiveWhiteOverlay()
    {
        whiteOverlayImage.color = new UnityEngine.Color(1f, 1f, 1f, 0.3f);
    }
}
