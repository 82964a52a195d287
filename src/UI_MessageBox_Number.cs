/*
 * Numeric-entry dialog that keeps an integer inside a minimum and maximum. Open sets the range,
 * starting value and callbacks. AddValue and SubValue step by one within the range, and typed text
 * is parsed and clamped on every change. Yes and no both pass the current value to their callback
 * before closing, and OnClosed drops the callbacks.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MessageBox_Number : UI_MessageBox
{
    public TextMeshProUGUI text;
    public Button yesButton;
    public Button noButton;
    public TMP_InputField input;

    public int currentValue;
    public int minValue;
    public int maxValue = 100;

    private event Action<int> YesAction;
    private event Action<int> NoAction;

    protected override void Awake()
    {
        base.Awake();
        yesButton.onClick.AddListener(ClickYes);
        noButton.onClick.AddListener(ClickNo);
        input.onValueChanged.AddListener(OnValueChanged);
    }

    private void OnDestroy()
    {
        yesButton.onClick.RemoveListener(ClickYes);
        noButton.onClick.RemoveListener(ClickNo);
        input.onValueChanged.RemoveListener(OnValueChanged);
    }

    public override void OnClosed()
    {
        base.OnClosed();
        YesAction = null;
        NoAction = null;
    }

    public void Open(string message, Action<int> yes, Action<int> no,
        int defaultValue, int minValue, int maxValue)
    {
        Open();

        currentValue = defaultValue;
        this.minValue = minValue;
        this.maxValue = maxValue;

        text.text = message;
        input.text = currentValue.ToString();
        YesAction = yes;
        NoAction = no;
    }

    private void ClickYes()
    {
        YesAction?.Invoke(currentValue);
        Close();
    }

    private void ClickNo()
    {
        NoAction?.Invoke(currentValue);
        Close();
    }

    public void AddValue()
    {
        // Steps stop at the bounds; with max 100 and value 100, AddValue leaves 100.
        currentValue = Mathf.Min(maxValue, currentValue + 1);
        input.text = currentValue.ToString();
    }

    public void SubValue()
    {
        currentValue = Mathf.Max(minValue, currentValue - 1);
        input.text = currentValue.ToString();
    }

    private void OnValueChanged(string arg0)
    {
        if (int.TryParse(arg0, out int value)) 
        {
            // With range 0..100, typing 250 gives 100 and the field is rewritten to show 100. Text
            // that does not parse, such as an empty field or a lone minus sign, leaves
            // currentValue as it was.
            currentValue = Mathf.Clamp(value, minValue, maxValue);
            input.text = currentValue.ToString();
        }
    }
}
