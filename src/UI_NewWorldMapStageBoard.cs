/*
 * Represents a town's quest board. It lazily caches its RectTransform, exposes content as the
 * parent for event entries, and rebuilds a row of cleared and uncleared markers on demand.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_NewWorldMapStageBoard : MonoBehaviour
{
    RectTransform _rectTransform;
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

    public RectTransform content;

    [Header("Event")]
    public RectTransform eventCountParent;
    public GameObject eventUnclearPrefab, eventClearPrefab;

    List<GameObject> eventObjects = new List<GameObject>();


    /// <summary>
    /// Destroys the old markers, then creates maxEventCount new ones, the first visitedEventCount
    /// of them cleared. The arguments 3 and 1 give cleared, uncleared, uncleared.
    /// </summary>
    public void SetVisitedEventCount(int maxEventCount, int visitedEventCount)
    {
        foreach (var o in eventObjects)
        {
            if (o)
            {
                Destroy(o);
            }
        }
        eventObjects.Clear();

        for (int i = 0; i < maxEventCount; i++)
        {
            if (i < visitedEventCount)
            {
                var o = Instantiate(eventClearPrefab, eventCountParent);
                eventObjects.Add(o);
            }
            else
            {
                var o = Instantiate(eventUnclearPrefab, eventCountParent);
                eventObjects.Add(o);
            }
        }
    }
}
