/*
 * Paged dialog that shows one image prefab and one text prefab per page, with a page counter and a
 * confirm button. Open stores the prefab arrays, counts pages by the text array and shows page 0.
 * Update turns left and right UI move input into page changes and forwards submit presses to the
 * delayed confirm button. UpdateScene destroys the current page objects, clamps the index, spawns
 * the new pair and keeps the counter and button drawn on top. The confirm button appears at open
 * when there is at most one page, otherwise only once the last page is reached; ClickYes runs the
 * callback and closes.
 */
using FMODUnity;
using System;
using TMPro;
using UnityEngine;

public class UI_MessageBox_MultiImageYes : UI_MessageBox
{
    public TextMeshProUGUI titleText;
    private int numberOfContext;

    public RectTransform progressArea;
    public TextMeshProUGUI progressText;

    public RectTransform panelZone;
    public RectTransform imageZone;

    /// <summary>
    /// Starts at -1 and is set only by UpdateScene; closing the box does not reset it.
    /// </summary>
    private int currentScene = -1;

    private RectTransform[] imagePrefabs;
    public RectTransform imageObject;

    private RectTransform[] textPrefabs;
    public RectTransform textObject;

    /// <summary>
    /// Gates both the confirm button's visibility and the submit forwarding in Update.
    /// </summary>
    private bool closeable;

    public StudioEventEmitter nextPageSound;
    public UI_DelayedButtonClickAction confirmButton;

    private event Action YesAction;

    private void Update()
    {
        if (PlayerInputController.Instance.uiInputModule.move.action.WasPressedThisFrame())
        {
            var moveVec = PlayerInputController.Instance.uiInputModule.move.action.ReadValue<Vector2>();
            if (moveVec.x > 0)
            {
                UpdateScene(currentScene + 1, true);
            }
            else if (moveVec.x < 0)
            {
                UpdateScene(currentScene - 1, true);
            }
        }

        if (CanvasGroup.interactable && closeable)
        {
            // Press and release are forwarded separately, so the delayed button receives both
            // halves of a submit.
            if (PlayerInputController.Instance.uiInputModule.submit.action.WasPressedThisFrame())
            {
                confirmButton.OnDown();
            }
            else if (PlayerInputController.Instance.uiInputModule.submit.action.WasReleasedThisFrame())
            {
                confirmButton.OnUp();
            }
        }
    }

    public override void OnClosed()
    {
        base.OnClosed();
        YesAction = null;
    }

    public void Open(string title, RectTransform[] imagePrefabs, RectTransform[] textPrefabs, Action yes = null)
    {
        Open();

        this.imagePrefabs = imagePrefabs;
        this.textPrefabs = textPrefabs;
        // Page count follows the text array; the image array is read with the Clamp access type at
        // the same index.
        numberOfContext = textPrefabs.Length;

        closeable = numberOfContext <= 1;

        confirmButton.gameObject.SetActive(closeable);

        titleText.text = title;
        UpdateScene(0);
        YesAction = yes;
    }

    public void ClickYes()
    {
        YesAction?.Invoke();
        Close();
    }

    private void UpdateScene(int sceneIdx, bool playSound = false)
    {
        // Delete exsiting objects
        if (imageObject)
        {
            Destroy(imageObject.gameObject);
            imageObject = null;
        }
        if (textObject)
        {
            Destroy(textObject.gameObject);
            textObject = null;
        }

        // Spawn new instance
        if (numberOfContext > 0)
        {
            var prevScene = currentScene;
            // With 3 pages, moving right on page 2 clamps back to 2, so the index is unchanged and
            // no page sound plays.
            currentScene = Mathf.Clamp(sceneIdx, 0, numberOfContext - 1);
            if (playSound && (prevScene != currentScene) && nextPageSound) nextPageSound.Play();

            imageObject = Instantiate(imagePrefabs.SafeRandomAccess(sceneIdx,
                ArrayExtensions.ERandomAccessType.Clamp), imageZone);
            textObject = Instantiate(textPrefabs.SafeRandomAccess(sceneIdx,
                ArrayExtensions.ERandomAccessType.Clamp), panelZone);
        }

        // Update progress text
        if (progressText)
        {
            // Moved to last sibling so the counter draws above the page objects spawned just
            // before.
            progressArea.SetAsLastSibling();
            if (numberOfContext > 1)
            {
                progressArea.gameObject.SetActive(true);
                progressText.text = $"{currentScene + 1} / {numberOfContext}";
            }
            else
            {
                progressArea.gameObject.SetActive(false);
            }
        }

        // Update confirm button
        confirmButton.transform.SetAsLastSibling();
        // Reaching the last page unlocks closing for the rest of this opening; paging back does
        // not hide the button again.
        if (currentScene >= numberOfContext - 1)
        {
            closeable = true;
            confirmButton.gameObject.SetActive(closeable);
        }
    }
}
