/*
 * Drives a ScrollRect along one axis with a coroutine; Awake takes that axis from the ScrollRect's
 * vertical flag and turns the other axis off. StartAutoScroll stops any running coroutine and can
 * rewind to the top (vertical) or left (horizontal) and wait startDelay. The coroutine then moves
 * toward the far end and, per ScrollMode, stops, reverses or jumps back. A drag stops a running
 * scroll and flags it, and Update restarts it in place once resumeDelay has passed since the last
 * drag begin or end. A non-null scrollCoroutine is what marks scrolling as active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AutoScrollRect : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    [Header("Settings")]
    [SerializeField] private bool isVertical = true;
    [SerializeField] private float scrollSpeed = 50f;
    [SerializeField] private float startDelay = 1f;
    [SerializeField] private float endDelay = 1f;
    public enum ScrollMode { Once, PingPong, Loop }

    [Header("User Interaction")]
    [SerializeField] private bool resumeAfterUserInput = true;
    [SerializeField] private float resumeDelay = 3f;

    private ScrollRect scrollRect;
    private RectTransform content;
    private Coroutine scrollCoroutine;
    [SerializeField] private bool autoScrollOnEnable;
    [SerializeField] private ScrollMode scrollMode;

    private float lastUserInteractionTime;
    private bool wasScrollingBeforeUserInput;

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        // Needs a ScrollRect on the same GameObject; without one this line throws.
        content = scrollRect.content;

        // Set scroll direction based on the ScrollRect
        isVertical = scrollRect.vertical;
        if (isVertical)
        {
            scrollRect.horizontal = false;
        }
        else
        {
            scrollRect.vertical = false;
        }
    }

    void OnDestroy()
    {
        if (scrollRect != null)
        {
            scrollRect.onValueChanged.RemoveAllListeners();
        }
    }

    void Update()
    {
        // Resume auto-scroll after delay if user interacted
        if (resumeAfterUserInput && wasScrollingBeforeUserInput &&
            Time.time - lastUserInteractionTime > resumeDelay)
        {
            // The flag is cleared first so each interruption restarts once; passing false keeps
            // the position the user left and skips startDelay.
            wasScrollingBeforeUserInput = false;
            StartAutoScroll(false);
        }
    }

    // IBeginDragHandler interface
    public void OnBeginDrag(PointerEventData eventData)
    {
        OnUserInteraction();
    }

    // IEndDragHandler interface
    public void OnEndDrag(PointerEventData eventData)
    {
        // Ending a drag pushes the resume timer forward, so resumeDelay counts from when the user
        // lets go.
        lastUserInteractionTime = Time.time;
    }

    private void OnUserInteraction()
    {
        lastUserInteractionTime = Time.time;

        // Only a running scroll is marked for resumption; dragging while idle never starts
        // scrolling later.
        if (scrollCoroutine != null)
        {
            wasScrollingBeforeUserInput = true;
            StopAutoScroll();
        }
    }

    void OnEnable()
    {
        if (autoScrollOnEnable)
        {
            StartAutoScroll();
        }
    }

    void OnDisable()
    {
        // Also clears scrollCoroutine, so later drags do not treat scrolling as active.
        StopAutoScroll();
    }

    public void StartAutoScroll(bool resetPosition = true)
    {
        // Stopping first keeps a single coroutine writing the position.
        StopAutoScroll();

        // Reset scroll position based on direction
        if (resetPosition)
        {
            wasScrollingBeforeUserInput = false;
            // A rewinding start discards any pending resume from an earlier drag.
            lastUserInteractionTime = 0;

            if (isVertical)
            {
                scrollRect.normalizedPosition = new Vector2(0, 1); // Start from top for vertical
            }
            else
            {
                scrollRect.normalizedPosition = new Vector2(0, 0); // Start from left for horizontal
            }

            scrollCoroutine = StartCoroutine(AutoScrollCoroutine(startDelay));
        }
        else
        {
            scrollCoroutine = StartCoroutine(AutoScrollCoroutine(0));
        }
    }

    public void StopAutoScroll(bool resetPosition = false)
    {
        if (scrollCoroutine != null)
        {
            StopCoroutine(scrollCoroutine);
            scrollCoroutine = null;
        }

        if (resetPosition)
        {
            if (isVertical)
            {
                scrollRect.normalizedPosition = new Vector2(0, 1);
            }
            else
            {
                scrollRect.normalizedPosition = new Vector2(0, 0);
            }
        }
    }

    private System.Collections.IEnumerator AutoScrollCoroutine(float startDelay)
    {
        // WaitForSeconds runs on scaled time, and Time.deltaTime below is zero while timeScale is
        // 0, so scrolling stalls while paused.
        yield return new WaitForSeconds(startDelay);

        do
        {
            // Sizes are read before the inner loop, which only leaves via yield break or the Once
            // break, so they are not re-read while it runs.
            float viewportSize = isVertical ? scrollRect.viewport.rect.height : scrollRect.viewport.rect.width;
            float contentSize = isVertical ? content.rect.height : content.rect.width;

            // Calculate scrollable range
            float scrollableRange = contentSize - viewportSize;

            // If content fits in viewport, no need to scroll
            if (scrollableRange <= 0)
            {
                // Clearing the handle marks scrolling inactive, so a later drag schedules no
                // resume.
                scrollCoroutine = null;
                yield break;
            }

            // A vertical ScrollRect's y of 1 is the top, so its end is y 0; a horizontal one ends
            // at x 1.
            bool goingToEnd = true;
            float currentNormalizedPos = isVertical ? scrollRect.normalizedPosition.y : scrollRect.normalizedPosition.x;

            while (true)
            {
                currentNormalizedPos = isVertical ?
                    scrollRect.normalizedPosition.y :
                    scrollRect.normalizedPosition.x;

                // Determine target based on direction and current position
                float target;
                if (goingToEnd)
                {
                    target = isVertical ? 0 : 1;
                }
                else
                {
                    target = isVertical ? 1 : 0;
                }

                // Check if we've reached the target or close to it
                if ((goingToEnd && isVertical && currentNormalizedPos <= 0.02f) ||
                    (goingToEnd && !isVertical && currentNormalizedPos >= 0.98f) ||
                    (!goingToEnd && isVertical && currentNormalizedPos >= 0.98f) ||
                    (!goingToEnd && !isVertical && currentNormalizedPos <= 0.02f))
                {
                    // Arrival uses a 0.02 margin, e.g. a vertical end counts at y ≤ 0.02; endDelay
                    // is then waited once per arrival.
                    yield return new WaitForSeconds(endDelay);

                    switch (scrollMode)
                    {
                        case ScrollMode.Once:
                            scrollCoroutine = null;
                            yield break;
                        case ScrollMode.PingPong:
                            // PingPong flips the target; the next pass reads the current position
                            // and heads back.
                            goingToEnd = !goingToEnd;
                            break;
                        case ScrollMode.Loop:
                            // Reset to start based on direction
                            if (isVertical)
                            {
                                // Loop snaps straight back to the start rather than scrolling
                                // there.
                                scrollRect.normalizedPosition = new Vector2(0, 1);
                            }
                            else
                            {
                                scrollRect.normalizedPosition = new Vector2(0, 0);
                            }
                            goingToEnd = true;
                            break;
                    }

                    // If using Once mode, stop after first cycle
                    if (scrollMode == ScrollMode.Once)
                        break; // Break inner loop to check mode

                    // Re-checks at once without yielding, so the new target applies this same
                    // frame.
                    continue;
                }

                // Calculate scroll amount (normalized based on content size)
                float normalizedScrollSpeed = (scrollSpeed / contentSize) * Time.deltaTime;

                // Create scroll position based on direction
                Vector2 scrollPos = scrollRect.normalizedPosition;
                if (isVertical)
                {
                    // MoveTowards stops exactly at target, never overshooting it.
                    scrollPos.y = Mathf.MoveTowards(currentNormalizedPos, target, normalizedScrollSpeed);
                }
                else
                {
                    scrollPos.x = Mathf.MoveTowards(currentNormalizedPos, target, normalizedScrollSpeed);
                }

                scrollRect.normalizedPosition = scrollPos;

                yield return null;
            }

        } while (scrollMode != ScrollMode.Once);
    }
}
