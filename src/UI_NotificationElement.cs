/*
 * Shows one notification popup. SetNotification copies a Notification's icons, texts and context
 * color into the UI, activates the object, resets the timer and fires the Active trigger. Update
 * fires the Hiding trigger once, when the timer reports that it has elapsed. Hide deactivates the
 * object, and Notification is only a data holder.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_NotificationElement : MonoBehaviour
{
    public Image icon;
    public Image subIcon;
    public TextMeshProUGUI title;
    public TextMeshProUGUI context;

    public Animator animator;
    
    private int animationHash_Active;
    private int animationHash_Hiding;

    /// <summary>
    /// The timer has a 2.5-second setting and is reset with SetTimer(0f) on each SetNotification.
    /// </summary>
    private Timer notificationTimer = new Timer(2.5f);
    
    /// <summary>
    /// This flag stops the Hiding trigger from firing more than once per notification.
    /// SetNotification clears it only after it has reset the timer and fired Active.
    /// </summary>
    private bool isHiding = false;
    
    private void Awake()
    {
        animationHash_Active = Animator.StringToHash("Active");    
        animationHash_Hiding = Animator.StringToHash("Hiding");    
    }

    private void Update()
    {
        if (!isHiding && notificationTimer.Update(Time.deltaTime))
        {
            isHiding = true;
            animator.SetTrigger(animationHash_Hiding);
        }
    }

    public void SetNotification(Notification noti)
    {
        icon.sprite = noti.icon;
        // The icon is sized to the image's preferred size, which follows the new sprite.
        icon.rectTransform.sizeDelta = new Vector2(icon.preferredWidth, icon.preferredHeight);

        subIcon.sprite = noti.subIcon;
        subIcon.rectTransform.anchoredPosition = noti.subIconOffset;
        
        // Without a sub icon, the rect is collapsed to zero so it takes no space.
        if (subIcon.sprite)
        {
            subIcon.rectTransform.sizeDelta = new Vector2(subIcon.preferredWidth, subIcon.preferredHeight);
        }
        else
        {
            subIcon.rectTransform.sizeDelta = new Vector2(0, 0);
        }
        
        title.text = noti.title;
        context.text = noti.context;
        gameObject.SetActive(true);
        
        notificationTimer.SetTimer(0f);
        
        // The title is always yellow. Only the context color comes from the notification.
        SetNotificationTitleColor(Color.yellow);
        SetNotificationContextColor(noti.contextColor);
        animator.SetTrigger(animationHash_Active);

        isHiding = false;
    }

    public void SetNotificationTitleColor(Color color)
    {
        title.color = color;
    }

    
    public void SetNotificationContextColor(Color color)
    {
        context.color = color;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

public class Notification
{
    public string title;
    public string context;
    public Sprite icon;

    public Sprite subIcon;
    public Vector2 subIconOffset;
    
    public Color contextColor;

    /// <summary>
    /// The parameter order differs from the field order: the icon comes first, then title, context
    /// and color, then the sub icon and its offset.
    /// </summary>
    public Notification(Sprite icon, string title, string context, Color contextColor, Sprite subIcon, Vector2 subIconOffset)
    {
        this.icon = icon;
        this.title = title;
        this.context = context;
        this.contextColor = contextColor;

        this.subIcon = subIcon;
        this.subIconOffset = subIconOffset;
    }
}
