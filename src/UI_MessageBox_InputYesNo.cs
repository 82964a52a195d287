/*
 * Text-input confirmation dialog. Open fills the prompt, placeholder, starting text and length
 * limit, and stores the yes and no callbacks. The buttons wired in Awake route to ClickYes,
 * ClickNo or ClickRandom. ClickYes cleans the shown text and refuses an empty answer unless empty
 * input was allowed, then hands the text to the yes callback and closes. SetRandomGenerator can
 * add a generator, show the random button and make it the default selection; OnClosed undoes all
 * of that and clears both callbacks, so the next Open starts from the Awake state.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_MessageBox_InputYesNo : UI_MessageBox
{
    public delegate string RandomGenerator();

    public TextMeshProUGUI text;
    public TextMeshProUGUI placeHolder;
    public Button yesButton;
    public Button noButton;
    public Button randomButton;
    public TMP_InputField input;

    private bool allowEmpty;
    public RandomGenerator randomGenerator;
    private GameObject originalDefaultSelectable;

    private event Action<string> YesAction;
    private event Action<string> NoAction;

    protected override void Awake()
    {
        base.Awake();
        yesButton.onClick.AddListener(ClickYes);
        noButton.onClick.AddListener(ClickNo);
        randomButton.onClick.AddListener(ClickRandom);

        // Saved so that OnClosed can restore the default selection after SetRandomGenerator has
        // pointed it at the random button.
        originalDefaultSelectable = defaultSelectable;
    }

    public override void OnClosed()
    {
        base.OnClosed();
        YesAction = null;
        NoAction = null;

        defaultSelectable = originalDefaultSelectable;
        randomGenerator = null;
        randomButton.gameObject.SetActive(false);
    }

    public void Open(string message, Action<string> yes, Action<string> no,
        string defaultInput, string placeHolderText = "", bool allowEmpty = false, int limitLength = 0)
    {
        Open();

        this.allowEmpty = allowEmpty;
        text.text = message;
        if (placeHolder)
        {
            placeHolder.text = placeHolderText;
        }

        input.text = defaultInput;
        // For TMP_InputField a limit of 0 means no limit, which is the default for this parameter.
        input.characterLimit = limitLength;
        YesAction = yes;
        NoAction = no;
    }

    private void ClickYes()
    {
        // Reads the displayed text component rather than input.text, trims surrounding whitespace
        // and then zero-width spaces (U+200B), and writes the result back so the callback and the
        // field agree.
        input.text = input.textComponent.text.Trim().Trim('\u200B');

        // Block empty input
        if (!allowEmpty && string.IsNullOrWhiteSpace(input.text)) return;

        YesAction?.Invoke(input.text);
        Close();
    }

    private void ClickNo()
    {
        NoAction?.Invoke(input.text);
        Close();
    }

    private void ClickRandom()
    {
        if (randomGenerator != null)
        {
            input.text = randomGenerator?.Invoke();
        }
    }

    public void SetRandomGenerator(RandomGenerator generator, bool isDefaultSelectable = false)
    {
        if (generator != null)
        {
            randomGenerator = generator;
            // Showing the button only when a generator exists keeps ClickRandom from being
            // reachable with nothing to call.
            randomButton.gameObject.SetActive(true);
            if (isDefaultSelectable)
            {
                defaultSelectable = randomButton.gameObject;
            }
        }
        else
        {
            randomGenerator = null;
            randomButton.gameObject.SetActive(false);
        }
    }
}
