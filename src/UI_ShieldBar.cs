/*
 * Moves this UI element to its avatar's world position every frame, and does nothing while no
 * avatar is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_ShieldBar : MonoBehaviour
{
    public Image valueImage;
    public TextMeshProUGUI valueText;

    private UnitAvatar avatar;

    public void SetAvatar(UnitAvatar avatar)
    {
        this.avatar = avatar;
    }

    private void Update()
    {
        if (!avatar)
        {
            return;
        }

        transform.position = avatar.transform.position;
    }
}
