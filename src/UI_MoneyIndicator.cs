/*
 * Shows the connected unit's money and hides it when there is nothing to show. Connect subscribes
 * to OnMoneyChanged and draws the current amount at once. Disconnect unsubscribes and passes -1 so
 * the indicator fades out.
 */
using TMPro;
using UnityEngine;

public class UI_MoneyIndicator : UIBase, IUIPlayerSettable
{
    public TextMeshProUGUI valueText;

    UnitAvatar unitAvatar;
    CanvasGroup canvasGroup;
    protected override void Awake()
    {
        base.Awake();

        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void Connect(GameObject playerObject)
    {
        unitAvatar = playerObject.GetComponent<UnitAvatar>();
        unitAvatar.OnMoneyChanged += OnMoneyChanged;

        OnMoneyChanged(unitAvatar.Money);
    }
    public void Disconnect()
    {
        unitAvatar.OnMoneyChanged -= OnMoneyChanged;
        unitAvatar = null;

        OnMoneyChanged(-1);
    }

    void OnMoneyChanged(int money)
    {
        // Zero and negative values, including the -1 from Disconnect, set alpha to 0. The text is
        // still written.
        if(money <= 0)
        {
            canvasGroup.alpha = 0f;
        }
        else
        {
            canvasGroup.alpha = 1f;
        }

        valueText.text = money.ToString();
    }
}
