/*
 * Two-button confirm dialog. Open shows the message and stores the yes and no callbacks, and each
 * button closes the box first and then runs its callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MessageBox_YesNo : UI_MessageBox
{
    public TextMeshProUGUI text;
    public Button yesButton;
    public Button noButton;

    private event Action YesAction;
    private event Action NoAction;

    protected override void Awake()
    {
        base.Awake();
        yesButton.onClick.AddListener(ClickYes);
        noButton.onClick.AddListener(ClickNo);
    }

    public override void OnClosed()
    {
        base.OnClosed();
        YesAction = null;
        NoAction = null;
    }

    public void Open(string message, Action yes, Action no)
    {
        Open();
        text.text = message;
        YesAction = yes;
        NoAction = no;
    }

    // The box closes before it answers, so an answer may ask its next question in this box.
    private void ClickYes()
    {
        // Copied before Close because OnClosed clears YesAction.
        Action yes = YesAction;
        Close();
        yes?.Invoke();
    }

    private void ClickNo()
    {
        // Copied for the same reason: OnClosed clears NoAction.
        Action no = NoAction;
        Close();
        no?.Invoke();
    }
}
