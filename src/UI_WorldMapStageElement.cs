using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Node of one floor on the world map (made from the floor's node prefab). SetFloor connects it,
/// UpdateData shows the floor's event, threat, merchant and whether the player has been there,
/// Click forwards to OnClick, and a white overlay flashes and fades on its own.
/// </summary>
public class UI_WorldMapStageElement : MonoBehaviour
{
    private RectTransform _rectTransform;

    public Selectable buttonBase;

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
            if (!_rectTransform) _rectTransform = GetComponent<RectTransform>();
            return _rectTransform;
        }
    }

    public bool IsCleared { get; private set; }

    public event Action<UI_WorldMapStageElement> OnClick;

    /// <summary>
    /// Fades the overlay at 2 alpha per second.
    /// </summary>
    private void Update()
    {
        if (!whiteOverlayImage)
            return;

        float alpha = whiteOverlayImage.color.a;
        if (alpha > 0f)
        {
            alpha = Mathf.Max(0f, alpha - Time.deltaTime * 2f);
            whiteOverlayImage.color = new Color(1f, 1f, 1f, alpha);
        }
    }

    public void SetFloor(FloorData floor)
    {
        this.floor = floor;
        UpdateData();
    }

    /// <summary>
    /// Shows the floor's data again; a floor the local player has travelled through shows as cleared.
    /// </summary>
    public void UpdateData()
    {
        if (floor == null)
            return;

        SetKeywordImage(eventIconImage, $"Node_Event_{floor.mainEventType}", true);
        // Only hard battles and mini bosses show a threat badge.
        SetKeywordImage(eventThreatImage, $"Node_Threat_{floor.threatType}",
            floor.threatType == EFloorThreatType.HardBattle || floor.threatType == EFloorThreatType.MiniBoss);

        if (merchantImage)
            merchantImage.SetActive(floor.generateMerchantType == FloorData.GenerateMerchantType.Blue);
        if (redMerchantImage)
            redMerchantImage.SetActive(floor.generateMerchantType == FloorData.GenerateMerchantType.Red);

        PlayerAvatar player = GameCamera.Instance ? GameCamera.Instance.Observer : null;
        IsCleared = player && player.floorTravelHistory.Contains(floor.guid);
        if (clearScreen)
            clearScreen.gameObject.SetActive(IsCleared);
    }

    private static void SetKeywordImage(Image image, string keyword, bool show)
    {
        if (!image)
            return;

        KeywordEntity entity = show ? KeywordDatabase.GetEntity(keyword) : null;
        image.gameObject.SetActive(entity && entity.keywordImage);
        image.sprite = entity ? entity.keywordImage : null;
        if (image.sprite)
            image.rectTransform.sizeDelta = new Vector2(image.sprite.rect.width, image.sprite.rect.height);
    }

    public void Click()
    {
        OnClick?.Invoke(this);
    }

    public void SetInteractable(bool interactable)
    {
        if (buttonBase)
            buttonBase.interactable = interactable;
    }

    /// <summary>
    /// Starts the fade in Update; calling it again restarts from 0.3.
    /// </summary>
    public void ActiveWhiteOverlay()
    {
        if (whiteOverlayImage)
            whiteOverlayImage.color = new Color(1f, 1f, 1f, 0.3f);
    }
}
