/*
 * Ammo display whose widths are measured in ammo units. The magazine frame is capacity plus 0.5,
 * the fill is the rounds left, the extra bar adds 1.5 per spare magazine, and a reload bar grows
 * across the frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mirror;
using FMODUnity;

public class UI_ReloadBar : MonoBehaviour
{
    public float reloadRatio;
    public RectTransform maxAmmoBar;
    public RectTransform ammoBar;
    public RectTransform reloadBar;
    public RectTransform extraAmmoBar;
    public RectTransform extraAmmoBarFill;

    private void Update()
    {
        if (reloadBar.gameObject.activeSelf)
        {
            // The width is the reload ratio times the frame width, rounded. A ratio of 0.5 on a
            // 30.5 frame gives 15. The bar hides in the first Update that sees the ratio at 1 or
            // more.
            reloadBar.sizeDelta = new Vector2(Mathf.RoundToInt(reloadRatio * maxAmmoBar.sizeDelta.x), reloadBar.sizeDelta.y);
            if (reloadRatio >= 1.0f)
            {
                reloadBar.gameObject.SetActive(false);
            }
        }
    }

    public void SetMagazineCapacity(int ammoCount)
    {
        int ammo = ammoCount;
        // A capacity of 30 gives a frame 30.5 wide.
        maxAmmoBar.sizeDelta = new Vector2(ammo + 0.5f, maxAmmoBar.sizeDelta.y);
    }

    public void SetMagazineCount(int magazineCount)
    {
        // Counts the current magazine too. Three magazines show two spares: the bar is 3.5 wide
        // and its fill 3.
        extraAmmoBar.gameObject.SetActive(magazineCount > 1);
        if (extraAmmoBar.gameObject.activeSelf)
        {
            int extraAmmo = magazineCount - 1;
            extraAmmoBar.sizeDelta = new Vector2(extraAmmo * 1.5f + 0.5f, extraAmmoBar.sizeDelta.y);
            extraAmmoBarFill.sizeDelta = new Vector2(extraAmmo * 1.5f, extraAmmoBarFill.sizeDelta.y);
        }
    }

    public void SetAmmoInCurrentMagazine(int remainingAmmo)
    {
        ammoBar.sizeDelta = new Vector2(remainingAmmo, ammoBar.sizeDelta.y);
    }

    public void SetReloading(bool reloading, float ratio)
    {
        reloadBar.gameObject.SetActive(reloading);
        // reloadRatio is public, so other code can keep updating it for the bar to grow.
        reloadRatio = ratio;
    }
}
