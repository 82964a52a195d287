/*
 * Lays out the active children on a looping carousel arc. Children sit gridX apart, the strip
 * eases toward targetIdx and wraps around, and each child dips along a cosine curve and shrinks
 * with its distance from the centre. Because of ExecuteAlways, this also runs in edit mode.
 */
using UnityEngine;

[ExecuteAlways]
public class UI_CircularScrollRect : MonoBehaviour
{
    private RectTransform rectTransform;
    public int targetIdx = 0;
    private float scrollPosition;

    public int gridX = 26;
    public float radius = 0.6f;
    public float scaleFromDistance = 1f;

    private void OnEnable()
    {
        rectTransform = transform as RectTransform;
        
        // Centre pivots and left-middle anchors make anchoredPosition.x count from the left edge,
        // which LateUpdate offsets by half the width.
        foreach (RectTransform child in transform)
        {
            child.pivot = new Vector2(0.5f, 0.5f);
            child.anchorMin = new Vector2(0f, 0.5f);
            child.anchorMax = new Vector2(0f, 0.5f);
        }
    }

    private void LateUpdate()
    {
        int othersCount = 0;

        foreach (RectTransform child in transform)
        {
            if (child.gameObject.activeInHierarchy)
            {
                othersCount++;
            }
        }

        if (othersCount == 0)
        {
            return;
        }

        // The scroll position is a fraction of one full loop; for example, 4 children with
        // targetIdx 1 give 0.25.
        float targetScrollPosition = targetIdx / (float)othersCount;

        if (othersCount == 1)
        {
            scrollPosition = 0;
        }
        else if (othersCount == 2)
        {
            scrollPosition = Mathf.MoveTowards(scrollPosition, targetScrollPosition, Time.deltaTime * 2.5f);
        }
        else
        {
            // With three or more children, the position is eased as an angle so it takes the
            // shorter way around the loop.
            scrollPosition = Mathf.MoveTowardsAngle(scrollPosition * 360f, targetScrollPosition * 360f, Time.deltaTime * 360 * 2.5f) / 360;
        }

        var totalLength = gridX * othersCount;

        var idx = 0;
        foreach (RectTransform child in transform)
        {
            if (child.gameObject.activeInHierarchy)
            {
                float halfWidth = rectTransform.rect.size.x * 0.5f;

                float totalScroll = totalLength * scrollPosition;

                float posX = gridX * idx - totalScroll;

                // This wraps posX into plus or minus half the loop; for example, gridX 26 with 4
                // children gives a total of 104, so posX 78 becomes -26.
                if (posX > totalLength * 0.5f)
                {
                    posX -= totalLength;
                }
                else if (posX < -totalLength * 0.5f)
                {
                    posX += totalLength;
                }

                float deg = posX / halfWidth ;

                child.anchoredPosition = new Vector2(posX + halfWidth, Mathf.Cos(deg) * radius - radius );

                // The result equals |posX / totalLength| times scaleFromDistance, so at the loop's
                // edge with the default of 1 a child is drawn at half size.
                float scale = Mathf.Abs(posX / totalLength * 0.5f) * 2f * scaleFromDistance;

                child.localScale = new Vector3(1 - scale, 1 - scale, 1);

                idx++;
            }
        }
    }
}
