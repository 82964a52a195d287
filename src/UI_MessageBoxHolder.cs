using System;
using UnityEngine;

/// <summary>
/// Opens the message boxes by kind (yes, yes/no, input, paged tutorial images) with the texts and
/// callbacks its callers hand it.
/// </summary>
public class UI_MessageBoxHolder : UIBase
{
    [Header("Boxes")]
    public UI_MessageBox_Yes yesBox;
    public UI_MessageBox_YesNo yesNoBox;
    public UI_MessageBox_YesNo_Negative yesNoNegativeBox;
    public UI_MessageBox_InputYesNo inputYesNoBox;
    public UI_MessageBox_MultiImageYes multiImageYesBox;

    [Header("Shrine Tutorial")]
    public LocalizedString shrineTitle = new LocalizedString("UI_MessageBox_Shrine_Title");

    [Header("Early Access Popup")]
    public LocalizedString earlyAccessTitle = new LocalizedString("UI_MessageBox_EarlyAccess_Title");
    public RectTransform[] earlyAccessImagePrefabs = new RectTransform[0];
    public RectTransform[] earlyAccessTextPrefabs = new RectTransform[0];

    [Header("Hard Mode Tutorial Popup")]
    public LocalizedString hardModeTutorialTitle = new LocalizedString("UI_MessageBox_HardModeTutorial_Title");
    public RectTransform[] hardModeTutorialImagePrefabs = new RectTransform[0];
    public RectTransform[] hardModeTutorialTextPrefabs = new RectTransform[0];

    /// <summary>
    /// A box not set in the holder is looked up by its type on the UI roots.
    /// </summary>
    private T Box<T>(ref T box) where T : UI_MessageBox
    {
        if (!box && UIManager.Instance)
            box = UIManager.Instance.GetElement<T>();

        return box;
    }

    public void OpenYes(string message, Action onYes)
    {
        Box(ref yesBox).Open(message, onYes);
    }

    /// <summary>
    /// Yes/no question; negative uses the box that marks yes as the harmful choice.
    /// </summary>
    public void OpenYesNo(string message, Action onYes, Action onNo = null, bool negative = false)
    {
        if (negative)
            Box(ref yesNoNegativeBox).Open(message, onYes, onNo);
        else
            Box(ref yesNoBox).Open(message, onYes, onNo);
    }

    /// <summary>
    /// Text input with yes/no; the callbacks receive the text entered.
    /// </summary>
    public void OpenInputYesNoPrefab(string message, Action<string> onYes, Action<string> onNo, string defaultInput,
        string placeHolderText, bool allowEmpty)
    {
        Box(ref inputYesNoBox).Open(message, onYes, onNo, defaultInput, placeHolderText, allowEmpty);
    }

    /// <summary>
    /// One page tutorial: an image and a text prefab under a title.
    /// </summary>
    public void OpenImageYes(string title, RectTransform imagePrefab, RectTransform textPrefab, Action onYes = null)
    {
        Box(ref multiImageYesBox).Open(title, new[] { imagePrefab }, new[] { textPrefab }, onYes);
    }

    public void OpenImageYes_Shrine(RectTransform imagePrefab, RectTransform textPrefab, Action onYes)
    {
        OpenImageYes(shrineTitle.ToString(), imagePrefab, textPrefab, onYes);
    }

    public void OpenEarlyAccessPopup()
    {
        Box(ref multiImageYesBox).Open(earlyAccessTitle.ToString(), earlyAccessImagePrefabs, earlyAccessTextPrefabs, null);
    }

    public void OpenHardModeTutorialPopup()
    {
        Box(ref multiImageYesBox).Open(hardModeTutorialTitle.ToString(), hardModeTutorialImagePrefabs, hardModeTutorialTextPrefabs, null);
    }
}
