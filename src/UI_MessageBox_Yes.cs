/*
 * One-button message box whose button can stay disabled for a while after opening. When
 * isDelayButton is set, OnOpened disables the button, and Update advances delayTimer by frame time
 * until it reports done, then re-enables the button.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MessageBox_Yes : UI_MessageBox
{
    public TextMeshProUGUI text;
    public Button yesButton;

    public bool isDelayButton;
    public Timer delayTimer = new Timer(1f);
    private Action yesAction;

    protected override void Awake()
    {
        base.Awake();
        yesButton.onClick.AddListener(ClickYes);
    }

    public override void OnClosed()
    {
        base.OnClosed();
        yesAction = null;
    }

    private void Update()
    {
        if (!isDelayButton)
            return;

        // Once the button is enabled again, the timer stops being advanced.
        if (yesButton.interactable)
            return;

        if (delayTimer.Update(Time.deltaTime))
        {
            yesButton.interactable = true;
        }
    }

    public override void OnOpened()
    {
        base.OnOpened();

        if (isDelayButton)
            yesButton.interactable = false;
    }

    public void Open(string message, Action yes)
    {
        Open();
        // The message text is optional for this box; without it only the callback is stored.
        if (text != null)
        {
            text.text = message;
        }
        yesAction = yes;
    }

    private void ClickYes()
    {
        yesAction?.Invoke();
        Close();
    }
}
