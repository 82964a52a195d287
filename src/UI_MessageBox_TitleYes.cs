/*
 * One-button notice with a title and a message. The yes button, wired in Awake, runs the stored
 * callback and then closes, and OnClosed drops the callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MessageBox_TitleYes : UI_MessageBox
{
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI text;
    public Button yesButton;

    private event Action YesAction;

    protected override void Awake()
    {
        base.Awake();
        yesButton.onClick.AddListener(ClickYes);
    }

    public override void OnClosed()
    {
        base.OnClosed();
        YesAction = null;
    }

    public void Open(string title, string message, Action yes)
    {
        Open();

        titleText.text = title;
        text.text = message;
        YesAction = yes;
    }

    private void ClickYes()
    {
        // The callback runs before Close, while the box is still open.
        YesAction?.Invoke();
        Close();
    }
}
