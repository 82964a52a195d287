/*
 * Variant of the boss HP bar that gives each root part its own fill bar and eye. SetRootParts
 * replaces the tracked parts. The UpdateHP override syncs each bar with its part's hp-to-MaxHp
 * ratio and plays a hit effect when the bar drops. Parts are paired with rootBarImages and
 * rootEyeImages by index, in the order SetRootParts received them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_RootDemonBossHPBar : UI_BossHPBar
{
    [Header("Root Demon")]
    private List<Unit_RootDemonPart> rootAvatars = new List<Unit_RootDemonPart>();

    public Image[] rootBarImages = new Image[3];
    public Image[] rootEyeImages = new Image[3];

    public void SetRootParts(Unit_RootDemonPart[] roots)
    {
        rootAvatars.Clear();
        rootAvatars.AddRange(roots);
    }

    protected override void UpdateHP()
    {
        for (int i = 0; i < rootAvatars.Count; i++)
        {
            var avatar = rootAvatars[i];
            float newFill = avatar.hp / avatar.MaxHp;

            // Only a falling fill triggers effects. A rise just sets the new fill.
            if (rootBarImages[i].fillAmount > newFill)
            {
                float lostFill = rootBarImages[i].fillAmount - newFill;
                SpawnLostBarFx(rootBarImages[i].rectTransform, newFill, lostFill);

                // Losing more than 0.05 of the bar plays the big effect, and smaller losses play
                // the normal one. The effect is moved to the bar, then shifted right by the bar
                // width times the new fill. A 200-wide bar at 0.4 fill, for example, shifts it by
                // 80.
                if (lostFill > 0.05f)
                {
                    if (!hpLostBigFx.gameObject.activeSelf)
                        hpLostBigFx.gameObject.SetActive(true);

                    hpLostBigFx.transform.position = rootBarImages[i].rectTransform.position;

                    if (hpLostBigFx.transform is RectTransform rT)
                        rT.anchoredPosition += new Vector2(rootBarImages[i].rectTransform.sizeDelta.x * newFill, 0);

                    hpLostBigFx.SetEntryState();
                }
                else
                {
                    if (!hpLostFx.gameObject.activeSelf)
                        hpLostFx.gameObject.SetActive(true);

                    hpLostFx.transform.position = rootBarImages[i].rectTransform.position;

                    if (hpLostFx.transform is RectTransform rT)
                        rT.anchoredPosition += new Vector2(rootBarImages[i].rectTransform.sizeDelta.x * newFill, 0);

                    hpLostFx.SetEntryState();
                }
            }

            rootBarImages[i].fillAmount = newFill;
            rootEyeImages[i].gameObject.SetActive(avatar.IsEyeOpened);
        }
    }
}
