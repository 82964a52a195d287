/*
 * Displays the connected player's sapphire count, rewriting the text only when the value changes.
 * Connect takes the storage and spawner components from the player object and makes the panel
 * visible when the EnableTowntreePortal switch is on. Disconnect drops both components, which
 * stops the updates.
 */
using TMPro;
using UnityEngine;

public class UI_SapphireIndicator : UIBase, IUIPlayerSettable
{
    public TextMeshProUGUI valueText;

    private PlayerLocalDataStorage playerAvatar;
    private PlayerSpawner playerSpawner;
    /// <summary>
    /// Starts at -1, so the first value read normally differs and gets written.
    /// </summary>
    private int lastSapphireValue = -1;

    private CanvasGroup canvasGroup;

    protected override void Awake()
    {
        base.Awake();
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void Update()
    {
        // Both components must be present, although only the storage is read.
        if (playerAvatar == null || playerSpawner == null)
        {
            return;
        }

        int currentValue = playerAvatar.GetSapphire();

        if (currentValue != lastSapphireValue)
        {
            lastSapphireValue = currentValue;
            valueText.text = currentValue.ToString();
        }
    }

    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<PlayerLocalDataStorage>();
        playerSpawner = playerObject.GetComponent<PlayerSpawner>();

        if (SwitchManager.GetDestinySwitch("EnableTowntreePortal", false))
        {
            Show();
        }
    }

    public void Disconnect()
    {
        playerAvatar = null;
        playerSpawner = null;
    }

    public void Show()
    {
        // Visibility is controlled through the CanvasGroup's alpha, which Awake fetched.
        canvasGroup.alpha = 1;
    }
}
