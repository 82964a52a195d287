/*
 * Draws a software cursor that follows the mouse and hides the system pointer while the
 * application has focus. Awake publishes the instance through Current. Start builds the animator
 * transitions that play the action animation when actionTrigger fires. LateUpdate pins the rect to
 * the mouse each frame and calls Click on left-button release, which fires the trigger only while
 * the normal image is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;


public class UI_Cursor : MonoBehaviour
{
    public static UI_Cursor Current { get; private set; }
    Trigger actionTrigger = new Trigger();

    Camera targetCamera;

    int cursorType;

    public CanvasGroup group;

    public Image image;
    public Image battleImage;

    [HideInInspector]
    public RectTransform rectTransform;

    public Animator2D_Basic animator;

    private void Awake()
    {
        Current = this;
        rectTransform = transform as RectTransform;
    }

    private void Start()
    {
        Cursor.lockState = CursorLockMode.Confined;
        Cursor.visible = false;

        // ACTION has an always-true exit to IDLE and a trigger-gated self-transition; IDLE enters
        // ACTION on the trigger.
        var actionTable = new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata(
                entry: AnimationNames.ACTION.ToString(),
                exit: AnimationNames.IDLE.ToString(),
                criteria: new FSMTransitionCriteria(() => true),
                leaveTrigger: true
            ),
            new FSMTransitionMetadata(
                entry: AnimationNames.ACTION.ToString(),
                exit: AnimationNames.ACTION.ToString(),
                criteria: new FSMTransitionCriteria(() => actionTrigger.IsTriggered()),
                leaveTrigger: false
            ),
            new FSMTransitionMetadata(
                entry: AnimationNames.IDLE.ToString(),
                exit: AnimationNames.ACTION.ToString(),
                criteria: new FSMTransitionCriteria(() => actionTrigger.IsTriggered()),
                leaveTrigger: false
            )
        };

        animator.SetTransition(actionTable);
    }


    private void LateUpdate()
    {
        // The main camera is looked up again whenever the cached one is missing; without any
        // camera the cursor stays where it is.
        if (!targetCamera)
        {
            targetCamera = Camera.main;
        }

        if (!targetCamera)
        {
            return;
        }

        var mousePos = Mouse.current.position.ReadValue();

        var viewportPos = targetCamera.ScreenToViewportPoint(mousePos);

        // Both anchors go to the viewport point with a zero offset, e.g. a mouse at (960,540) on
        // 1920x1080 gives anchors (0.5,0.5).
        rectTransform.anchorMin = viewportPos;
        rectTransform.anchorMax = viewportPos;

        rectTransform.anchoredPosition = Vector2.zero;

        if (Mouse.current.leftButton.wasReleasedThisFrame)
        {
            Click();
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }
        // The system pointer is visible only while focus is lost.
        Cursor.visible = !focus;
    }

    public void ShowCursor()
    {
        group.alpha = 1f;
    }

    public void HideCursor()
    {
        group.alpha = 0f;
    }

    /// <summary>
    /// UICursor is the normal pointer (0), InGameCursor the battle one (1).
    /// </summary>
    public enum ECursorType { UICursor = 0, InGameCursor = 1 }

    public void SetCursorType(ECursorType type)
    {
        SetCursorType((int)type);
    }

    public void SetCursorType(int type)
    {
        if (image == null || battleImage == null)
        {
            return;
        }

        // cursorType starts at 0, so a first call with 0 leaves the images as the scene set them.
        // Types other than 0 or 1 change no image but are still stored.
        if (cursorType == type)
        {
            return;
        }

        if (type == 0)
        {
            image.enabled = true;
            battleImage.enabled = false;
        }
        else if (type == 1)
        {
            battleImage.enabled = true;
            image.enabled = false;
        }

        cursorType = type;
    }

    public void Click()
    {
        if (image.enabled == true)
        {
            actionTrigger.SetValue(true);
        }
    }
}
