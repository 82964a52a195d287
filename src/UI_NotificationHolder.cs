/*
 * A single-slot holder. Each AddNotification rewrites the same element and returns it, so only the
 * latest notification is visible.
 */
using UnityEngine;
using TMPro;
using Cysharp.Threading.Tasks;

public class UI_NotificationHolder : UIBase
{
    public UI_NotificationElement elementObject;

    public UI_NotificationElement AddNotification(Notification noti)
    {
        elementObject.SetNotification(noti);
        return elementObject;
    }
}
