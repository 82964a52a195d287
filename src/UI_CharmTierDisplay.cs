using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row of tier pips under a charm's level: one pip per tier from 1 to maxLevel; the pips up to the
/// charm's level are filled, and the tier shown in the tooltip (level paged by virtualLevelOffset)
/// is highlighted.
/// </summary>
public class UI_CharmTierDisplay : MonoBehaviour
{
    public Image pipPrefab;
    public RectTransform pipContainer;

    public Color emptyColor = new Color(0.44f, 0.44f, 0.44f, 1f);
    public Color filledColor = Color.white;
    public Color shownColor = Color.yellow;

    private readonly List<Image> pips = new List<Image>();

    public void SetTier(int maxLevel, int level, int virtualLevelOffset, int shownLevel)
    {
        int shown = Mathf.Clamp(shownLevel, 0, Mathf.Max(0, maxLevel));

        // A paged level beyond the charm's own marks the difference, so only the real level fills.
        int filled = Mathf.Clamp(level - Mathf.Max(0, virtualLevelOffset), 0, Mathf.Max(0, maxLevel));

        while (pipPrefab && pips.Count < maxLevel)
        {
            Image pip = Instantiate(pipPrefab, pipContainer ? pipContainer : (RectTransform)transform);
            pips.Add(pip);
        }

        for (int i = 0; i < pips.Count; i++)
        {
            bool used = i < maxLevel;
            pips[i].gameObject.SetActive(used);

            if (!used)
                continue;

            int tier = i + 1;
            pips[i].color = tier == shown ? shownColor : tier <= filled ? filledColor : emptyColor;
        }
    }
}
