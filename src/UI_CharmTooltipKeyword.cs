/*
 * Builds the keyword section of a charm tooltip by cloning one element per distinct keyword name
 * under contentsParent. ClearKeyword destroys the clones and forgets the names so the list can be
 * rebuilt from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_CharmTooltipKeyword : MonoBehaviour
{
    private RectTransform _rectTransform;
    public RectTransform rectTransform
    {
        get
        {
            // The Unity null check also fetches the component again if the cached reference was
            // destroyed.
            if (!_rectTransform)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }

    public VerticalLayoutGroup verticalLayoutGroup;

    public RectTransform contentsParent;
    public UI_CharmTooltipKeywordElement prefab;
    public List<UI_CharmTooltipKeywordElement> instantiated = new List<UI_CharmTooltipKeywordElement>();

    private List<string> registeredKeywords = new List<string>();

    public void ClearKeyword()
    {
        foreach (var c in instantiated)
        {
            Destroy(c.gameObject);
        }
        instantiated.Clear();
        registeredKeywords.Clear();
    }

    public void AddKeyword(string name, string effect)
    {
        // Keywords are deduplicated by name only, so a repeat name with a different effect is
        // ignored until ClearKeyword runs.
        if (registeredKeywords.Contains(name))
        {
            return;
        }
        
        registeredKeywords.Add(name);

        var elem = Instantiate(prefab, contentsParent);
        // The prefab may be inactive, so each clone is switched on explicitly.
        elem.gameObject.SetActive(true);
        elem.Initialize(name, effect);
        instantiated.Add(elem);
    }
}
