/*
 * Marks a quick slot with a number badge that pops larger when its bound magic, active or weapon
 * button changes, then shrinks back to normal scale frame by frame.
 */
using UnityEngine;

public class UI_SkillQuickSlotNumberImage : MonoBehaviour
{
    public int weaponButton = -1;

    public int currentNumber = -1;

    public Charm_Magic magic;

    public IActiveCasting active;

    private RectTransform _rectTransform;

    public RectTransform rectTransform
    {
        get
        {
            if (!_rectTransform)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }

    private void Update()
    {
        // Scale moves toward one at 8 per second, so the 1.75 pop settles in about 0.09 seconds.
        base.transform.localScale = Vector3.MoveTowards(base.transform.localScale, Vector3.one, Time.deltaTime * 8f);
    }

    public void SetParent(Transform parent)
    {
        base.transform.SetParent(parent);
        rectTransform.anchoredPosition = new Vector2(-5f, 5f);
    }

    public void Ping(Charm_Magic m, IActiveCasting a = null, int weaponButton = -1)
    {
        // Repeated pings with the same binding leave the scale alone, so only a real change pops.
        if (m != magic || a != active || weaponButton != this.weaponButton)
        {
            base.transform.localScale = Vector3.one * 1.75f;
        }
        magic = m;
        active = a;
        this.weaponButton = weaponButton;
    }

    public void Clear()
    {
        magic = null;
        active = null;
        weaponButton = -1;
    }
}
